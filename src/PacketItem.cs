using System.Collections.Generic;

namespace TalvoVia {
    public class PM_Item
    {
        public string uid;
        public string dataId;
        public int quantity; // 아이템 수량
    }

    public class PM_ShopItem
    {
        public string        id;            // ShopItem 자체의 고유 ID.
        public int           subCategory;   // 서브 카테고리
        public string        itemId;        // Item Bundle Data ID
        public int           order;         // 순서
        public eResourceType priceType;     // 결재 타입
        /// <summary>
        /// The final price after any sale has been applied, so the client does not apply sale to it
        /// again.
        /// </summary>
        public int           price;         // 최종 결재 가격.
        public float         bonus;         // 보너스 재화.
        public float         sale;          // 할인.
        public int           freeMax;       // 최대 무료 획득 수
        public int           freeChargeTime;// 무과금 충전 시간
        public string        stringValue;   // 건물이나 영웅처럼 특정 리소스 ID가 필요한 경우.
    }

    // Chest는 확률적인 정보가 포함되므로 요청한 클라에서도 최대한 쓰지 않도록 한다.
    public class PM_ChestContents
    {
        public eUseItemResult result;

        public Dictionary<eResourceType, int> resources;
        public PM_Hero[] heroes;
        public PM_Item[] items;

        // 가챠로 받는 영웅이 이미 있을 경우 배열에 여기에 담김
        public string[] errorHeroIds;
    }

    public class PM_Mail
    {
        public string uid;
        public string sendName;
        public string message;
        public System.DateTime sendTime;
        /// <summary>
        /// How long the mail stays valid, counted from sendTime.
        /// </summary>
        public int durationTime; // 메일 유효 기간.
        public PM_Item[] items;
        /// <summary>
        /// Matched by index with items; each flag says whether that item has been received.
        /// </summary>
        public bool[] isReceives;
    }
}
