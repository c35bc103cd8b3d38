namespace TalvoVia.C2S
{
    #region Request
    #region Class
    /// <summary>
    /// 무덤 도굴 입장
    /// </summary>
    public class TombRaidEnterRequest
    {
        /// <summary>
        /// 진행 난이도
        /// </summary>
        public int difficulty;
        /// <summary>
        /// 선택한 영웅 SN 리스트
        /// </summary>
        public string[] heroIds;
    }
    #endregion
    #endregion

    #region Response
    #region Class
    /// <summary>
    /// 무덤 도굴 입장 요청에 대한 답
    /// </summary>
    public class TombRaidEnterResponse
    {
        /// <summary>
        /// 처리 결과
        /// </summary>
        public bool result;
        /// <summary>
        /// 무덤 도굴 데이터
        /// </summary>
        public PM_TombRaid tombRaid;
    }
    #endregion
    #endregion
}
