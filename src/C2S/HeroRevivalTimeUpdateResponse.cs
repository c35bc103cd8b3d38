using System;
using System.Collections.Generic;

namespace TalvoVia.C2S
{
    #region Request
    #region Class
    /// <summary>
    /// 영웅 부활 시간 변경 요청
    /// </summary>
    public class HeroRevivalTimeUpdateRequest
    {
        /// <summary>
        /// 영웅 SN
        /// </summary>
        public List<string> heroIds;
        /// <summary>
        /// 즉시부활 요청 여부
        /// </summary>
        public bool isInstantRevive;
        /// <summary>
        /// 즉시 부활 비용
        /// </summary>
        public int price;
    }
    #endregion
    #endregion

    #region Response
    #region Class
    /// <summary>
    /// 영웅 부활 시간 변경 요청에 대한 답
    /// </summary>
    public class HeroRevivalTimeUpdateResponse
    {
        /// <summary>
        /// 영웅들의 부활 시간
        /// </summary>
        public List<DateTime> revivalTime;
        /// <summary>
        /// 보유중인 보석 수
        /// </summary>
        public int gem;
    }
    #endregion
    #endregion
}
