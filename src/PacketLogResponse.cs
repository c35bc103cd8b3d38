/*
 * Response bodies for log requests: three per-kind replies carry only a success flag, and
 * LogResponse adds a string that gives the failure reason.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace TalvoVia
{
    // =======================================================================================================
    // UserBehaviourResponse
    // UserItemBehaviourResponse
    // UserBattleBehaviourResponse
    // =======================================================================================================
    public class UserBehaviourResponse { public bool isSuccess; }
    /// <summary>
    /// Same shape as UserBehaviourResponse; only the type tells these replies apart.
    /// </summary>
    public class UserItemBehaviourResponse { public bool isSuccess; }
    public class UserBattleBehaviourResponse { public bool isSuccess; }

    // =======================================================================================================
    // LogResponse
    // 
    // =======================================================================================================
    public class LogResponse
    {
        /// <summary>
        /// When this is false, exceptionReason holds the reason; on success it may be left null.
        /// </summary>
        public bool isSuccess;
        // 실패 했을 때, 실패한 이유
        public string exceptionReason;
    }
}
