using System;
using System.Collections.Generic;

namespace TalvoVia.C2S
{
    public class WallLineUpgradeRequest
    {
        /// <summary>
        /// All walls in one line upgraded in a single request.
        /// </summary>
        public List<string> wallIds;
        public eResourceType priceType;           // 업그레이드 비용 재화 타입
        public int price;              // 업그레이드 할 금액
        public DateTime dateTime;     // 클라이언트 요청 시간
    }

    public class WallLineUpgradeResponse
    {
        public peBuildingResult result;
        public int gold;
        public int gem;
    }
}
