namespace TalvoVia.C2S
{
    ////////////////////////////////////////////////////////////////////////////
    // 캠페인(모험) 진행 상태 요청, 응답 
    ////////////////////////////////////////////////////////////////////////////
    public class CampaignDataRequest
    {

    }

    public class CampaignDataResponse
    {
        /// <summary>
        /// Stars per campaign stage, read from the server instead of the local cache.
        /// </summary>
        public int[] campaignStars;   // 유저 로컬의 캐시 파일 데이터에서 정보를 읽어 왔으나 관련 암호화로 인해 서버에 있는 값을 넘겨주는걸로 구조변경
    }
}
