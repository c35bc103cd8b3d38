namespace TalvoVia
{
    // 유적 특가 상점 정보 
    public class PM_SpecialShopInfo
    {
        /// <summary>
        /// Item slot meaning by position: 0 shop item, 1 chocolate bar, 2 hero bonus.
        /// </summary>
        public System.Collections.Generic.List<PM_SpecialShopItem> items;      // 판매 아이템 정보 ( 0: 상점 아이템 , 1: 초코바 , 2: 영웅 보너스 )
        public System.DateTime shopRenewalTime;         // 상점 아이템 정보 갱신 일시
        /// <summary>
        /// How many more renewals are allowed before the shop can no longer be refreshed.
        /// </summary>
        public int renewalRemainCount;                  // 갱신 가능한 횟수.
        public int renewalPrice;                        // 갱신 가격
    }

}
