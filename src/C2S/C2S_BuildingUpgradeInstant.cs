using System;

namespace TalvoVia.C2S
{
    public class BuildingUpgradeInstantRequest
    {
        public string uid;
        /// <summary>
        /// Paid in gems, as the response reports the gem balance.
        /// </summary>
        public int price;             // 업그레이드 할 가격
        public DateTime dateTime;     // 클라이언트 요청 시간
    }

    public class BuildingUpgradeInstantResponse
    {
        public peBuildingResult result;
        public int gem;    // 즉시 업그레이드 잔액 보고
    }
}
