using System;

namespace TalvoVia.C2S
{
    public class BuildingUpgradeRequest
    {
        /// <summary>
        /// Client sends its own price and time; the server reports the result and new balances.
        /// </summary>
        public string uid;
        public eResourceType priceType;           // 업그레이드 비용 재화 타입
        public int price;              // 업그레이드 할 금액
        public DateTime dateTime;     // 클라이언트 요청 시간
    }

    public class BuildingUpgradeResponse
    {
        public peBuildingResult result;

        /// <summary>
        /// Valid only when the result is success.
        /// </summary>
        public DateTime updateTime;   // 업그레이드 완료 일시, result == peBuildingResult_Success일 경우
        public int gold;
        public int gem;
    }
}
