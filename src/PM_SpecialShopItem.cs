namespace TalvoVia
{
    // 유적 특가 상점 아이템 정보 
    public class PM_SpecialShopItem
    {
        public string itemId;           // 아이템 ID
        public eResourceType priceType;      // 가격 타입
        public int price;               // 가격
        public int value;               // 보상 값
        /// <summary>
        /// Set once this item has been bought in the current renewal.
        /// </summary>
        public bool shopIsPurchase;     // 구입 여부
    }

}
