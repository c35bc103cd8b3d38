using System;

namespace TalvoVia.C2S
{
    public class BuildingProductCollectRequest
    {
        public string uid;
        /// <summary>
        /// Resource produced by the building and the amount collected.
        /// </summary>
        public eResourceType productType;        // 수급 재료 타입
        public int production;          // 건물 생산품 수량
        public DateTime dateTime;     // 클라이언트 요청 시간
    }

    public class BuildingProductCollectResponse
    {
        public peBuildingResult result;

        public DateTime updateTime;   // 수급 완료 일시, 
        public int gold;
        public int gem;
    }
}
