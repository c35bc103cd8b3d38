using System.Collections.Generic;

namespace TalvoVia.C2S
{
    #region Request
    #region Class
    /// <summary>
    /// 무덤 도굴 편성 설정 요청
    /// </summary>
    public class TombRaidFormationSetRequest
    {
        /// <summary>
        /// 설정 단계 key 값, 설정 영웅 sn 배열 value 값
        /// </summary>
        public Dictionary<int, string[]> formations;
    }
    #endregion
    #endregion

    #region Response
    #region Class
    /// <summary>
    /// 무덤 도굴 편성 설정 응답
    /// </summary>
    public class TombRaidFormationSetResponse
    {
        /// <summary>
        /// 처리 결과
        /// </summary>
        public bool result;
    }
    #endregion
    #endregion
}
