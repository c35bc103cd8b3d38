using System;

namespace TalvoVia.C2S
{
    ////////////////////////////////////////////////////////////////////////////
    // 캠페인 열쇠 보충 요청,응답 
    ////////////////////////////////////////////////////////////////////////////
    public class CampaignKeyUpdateRequest
    {
        /// <summary>
        /// True resets the key count; false refills to key.
        /// </summary>
        public bool isReset;                          // true: 리셋, false: 갱신
        public int key;                               // 갱신할 열쇠 수량
        public int price;                             // 열쇠 보충 비용
    }

    public class CampaignKeyUpdateResponse
    {
        public bool result;
        public int key;                              // 갱신된 열쇠 수량
        /// <summary>
        /// Server time at which the keys were used.
        /// </summary>
        public DateTime keyUsedTime;                 // 사용 일시    // 서버 시간
        public int gem;                              // 보유 재화 Blue stone
    }
}
