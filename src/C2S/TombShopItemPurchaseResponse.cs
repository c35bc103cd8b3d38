using System.Collections.Generic;

namespace TalvoVia.C2S
{
    #region Request
    #region Class
    /// <summary>
    /// 스페셜 상점 - 아이템 구매
    /// </summary>
    public class TombShopItemPurchaseRequest
    {
        /// <summary>
        /// 상점 아이템 인덱스
        /// </summary>
        public int itemIndex;
    }
    #endregion
    #endregion

    #region Response
    #region Class
    /// <summary>
    /// 스페셜 상점 - 아이템 구매
    /// </summary>
    public class TombShopItemPurchaseResponse
    {
        /// <summary>
        /// 처리 결과
        /// </summary>
        public peShopItemPurchaseResult result;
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
        /// 보유중인 마나
        /// </summary>
        public int gem;
        /// <summary>
        /// 보유중인 유적
        /// </summary>
        public int relic;
    }
    #endregion
    #endregion
}
