using System;
using System.Collections.Generic;

namespace TalvoVia.C2S
{
    ////////////////////////////////////////////////////////////////////////////
    public class ShopItemListRequest
    {
        public eShopCategory category;
    }

    public class ShopItemListResponse
    {
        public List<PM_ShopItem> items;
        /// <summary>
        /// Keyed by shop item id; holds when a free item may next be bought.
        /// </summary>
        public Dictionary<string, DateTime> freePurchaseTimes;    // key: ShopItem.id    // 무료 구매 가능 시점 (무료 상품 구매에서만 유효)
    }
}
