/*
 * Buys one shop item by id. The response returns a peShopItemPurchaseResult, the items, heroes and
 * resources granted, gold, gem and scroll values, and shield data.
 */
using System.Collections.Generic;
using System;

namespace TalvoVia.C2S
{
    ////////////////////////////////////////////////////////////////////////////
    public class ShopItemPurchaseRequest
    {
        public string shopItemId;
    }

    public class ShopItemPurchaseResponse
    {
        public peShopItemPurchaseResult result;
        public List<PM_Item> getItems;
        public List<PM_Hero> getHeroes;
        public Dictionary<eResourceType, int> getResources;
        /// <summary>
        /// This field is nullable and so may hold no value, unlike shieldStartTime, which is a
        /// plain DateTime.
        /// </summary>
        public DateTime? freePurchaseTime;     // 무료 구매 가능 시점 (무료 상품 구매에서만 유효) 
        public int gold;
        public int gem;
        public int scroll;

        public int shield;                     // 보호막
        public DateTime shieldStartTime;       // 보호막 생성일
    }
}
