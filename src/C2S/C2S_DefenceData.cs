namespace TalvoVia.C2S
{
    // 수호 던전 진행 상태 요청, 응답 
    public class DefenceDataRequest
    {
    }

    public class DefenceDataResponse
    {
        /// <summary>
        /// Stars per defence stage, read from the server.
        /// </summary>
        public int[] defenceStars;   // 유저 로컬의 캐시 파일 데이터에서 정보를 읽어 왔으나 관련 암호화로 인해 서버에 있는 값을 넘겨주는걸로 구조변경
    }
}
