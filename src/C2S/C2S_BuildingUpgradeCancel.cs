using System;

namespace TalvoVia.C2S
{
    public class BuildingUpgradeCancelRequest
    {
        public string uid;
        public eResourceType priceType;           // 업그레이드 비용 재화 타입
        /// <summary>
        /// Refund basis for the cancelled upgrade.
        /// </summary>
        public int price;              // 업그레이드 할 금액
    }

    public class BuildingUpgradeCancelResponse
    {
        public peBuildingResult result;

        public DateTime updateTime;   // 업그레이드 완료 일시, 
        public int gold;
        public int gem;

    }
}
