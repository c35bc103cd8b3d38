using System;
using System.Collections.Generic;

namespace TalvoVia.C2S
{
    #region Request
    #region Class
    /// <summary>
    /// 영웅 부활 시간 요청
    /// </summary>
    public class GetHeroRevivalTimeRequest
    {
        /// <summary>
        /// 영웅 SN
        /// </summary>
        public List<string> heroIds;
    }
    #endregion
    #endregion

    #region Response
    #region Class
    /// <summary>
    /// 영웅 부활 시간 요청에 대한 답
    /// </summary>
    public class GetHeroRevivalTimeResponse
    {
        /// <summary>
        /// 영웅 부활 시간
        /// </summary>
        public List<DateTime> revivalTime;
    }
    #endregion
    #endregion
}
