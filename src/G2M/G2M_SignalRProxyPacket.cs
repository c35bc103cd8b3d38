/*
 * Packets for SignalR all derive from SignalRPacketBase, which holds a success flag, a connection
 * id and exception text. The base turns any packet into a PacketCore: the name is the full name of
 * the runtime type and the data is the Newtonsoft JSON of the whole object. Subclasses only add
 * fields, so calling ToPacketCore on a derived instance also serializes those fields.
 */
using System.Collections.Generic;

namespace TalvoVia.G2M
{
    public class SignalRPacketBase
    {
        /// <summary>
        /// Starts as false, and nothing in this class sets it to true.
        /// </summary>
        public bool isSuccess = false;

        public string connectionID = string.Empty;
        public string exceptionMessage = string.Empty;

        /// <summary>
        /// GetType() returns the runtime subclass, so for an MTAP_CopyPlayerRequest the name is
        /// TalvoVia.G2M.MTAP_CopyPlayerRequest. SerializeObject also writes that subclass's fields,
        /// using PacketUtil.json_ops settings, and Formatting.None means no indentation.
        /// </summary>
        public PacketCore ToPacketCore()
        {
            return new PacketCore
            {
                name = this.GetType().FullName,
                data = Newtonsoft.Json.JsonConvert.SerializeObject(this, Newtonsoft.Json.Formatting.None, TalvoVia.PacketUtil.json_ops)
            };
        }
    }

    /// Game-data 요청 패킷
    public class MTAP_GameDataRequest : SignalRPacketBase
    {
        /// <summary>
        /// Created empty, so a newly built packet serializes an empty collection rather than null.
        /// </summary>
        public Dictionary<string, string> gameDataClassName = new Dictionary<string, string>();
    }

    /// Game-data 응답 패킷
    public class MTAP_GameDataResponse : SignalRPacketBase { }

    /// Game-Config  요청 패킷
    public class MTAP_GameConfigRequest : SignalRPacketBase
    {
        public string GameConfigData;
    }

    /// Game-Config  응답 패킷
    public class MTAP_GameConfigResponse : SignalRPacketBase { }




    public class MTAP_UserForceLogoutRequest : SignalRPacketBase
    {
        public eLogoutReason logoutReason;

        public List<string> accountID = new List<string>();
        public bool allForceLogout = false;
    }

    public class MTAP_UserForceLogoutResponse : SignalRPacketBase { }



    public class MTAP_PastAccountRemoveRequest : SignalRPacketBase
    {
        public string dateOffSet;
        public List<string> identityID = new List<string>();
        public List<string> accountID = new List<string>();
    }

    public class MTAP_PastAccountRemoveResponse : SignalRPacketBase { }

    public class MTAP_CopyPlayerRequest : SignalRPacketBase
    {
        public Dictionary<string, string> fromPIDtoAccountID = new Dictionary<string, string>();
    }

    public class MTAP_CopyPlayerResponse : SignalRPacketBase
    {
        public List<string> CompleteUser = new List<string>();
    }


    public class MTAP_UserItemDecreaseRequest : SignalRPacketBase
    {
        public eResourceType itemType;
        public int itemCount;
        public string accountID;
    }
    public class MTAP_UserItemDecreaseResponse : SignalRPacketBase { }



    // 플레이어 로그인
    public class ATMP_AccountIDLoginRequest : SignalRPacketBase
    {
        public string accountID;
        public string playerID;
    }


    // 플레이어 로그아웃
    public class ATMP_AccountIDLogoutRequest : SignalRPacketBase
    {
        public string accountID;
        public string playerID;

    }
}
