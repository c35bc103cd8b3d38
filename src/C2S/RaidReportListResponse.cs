namespace TalvoVia.C2S
{
    #region Request
    #region Class
    /// <summary>
    /// 죽림 레이드 - 리포트 리스트 조회 요청
    /// </summary>
    public class RaidReportListRequest
    {
        /// <summary>
        /// 리포트 카테고리
        /// </summary>
        public eMailCategory category;
        /// <summary>
        /// 마지막 리포트 키
        /// </summary>
        public string lastKey;
    }
    #endregion
    #endregion

    #region Response
    #region Class
    /// <summary>
    /// 죽림 레이드 - 리포트 리스트 조회
    /// </summary>
    public class RaidReportListResponse
    {
        /// <summary>
        /// 레이드 리포트 리스트
        /// </summary>
        public System.Collections.Generic.List<PM_RaidReport> reports;
        /// <summary>
        /// 요청해서 받아온 최종 리포트 키
        /// </summary>
        public string lastKey;
    }
    #endregion
    #endregion
}
