using System.Collections.Generic;

namespace TalvoVia.C2S
{
    #region Request
    #region Class
    /// <summary>
    /// 아레나 시즌 누적 보상 수령 요청
    /// </summary>
    public class ArenaSeasonRewardRequest
    {
        /// <summary>
        /// 보상 인덱스
        /// </summary>
        public int rewardIdx;
        /// <summary>
        /// 리소스 타입
        /// </summary>
        public eResourceType resourceType;
    }
    #endregion
    #endregion

    #region Response
    #region Class
    /// <summary>
    /// 아레나 시즌 누적 보상 수령 응답
    /// </summary>
    public class ArenaSeasonRewardResponse
    {
        /// <summary>
        /// 획득한 아이템
        /// </summary>
        public List<PM_Item> getItems;
        /// <summary>
        /// 획득한 영웅
        /// </summary>
        public List<PM_Hero> getHeroes;
        /// <summary>
        /// 획득한 리소스
        /// </summary>
        public Dictionary<eResourceType, int> getResources;
        /// <summary>
        /// 보유중인 골드
        /// </summary>
        public int gold;
        /// <summary>
        /// 보유중인 마나
        /// </summary>
        public int gem;
        /// <summary>
        /// 보유중인 티끌의 서
        /// </summary>
        public int scroll;
        /// <summary>
        /// 보유중인 캔디
        /// </summary>
        public int candy;
    }
    #endregion
    #endregion
}
