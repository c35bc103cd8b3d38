namespace TalvoVia.C2S
{
    #region Request
    #region Class

    /// <summary>
    /// 무덤 도굴 정보
    /// </summary>
    public class TombRaidDataRequest
    {
    }

    #endregion
    #endregion

    #region Response
    #region Class

    /// <summary>
    /// 무덤 도굴 정보
    /// </summary>
    public class TombRaidDataResponse
    {
        /// <summary>
        /// 처리 결과
        /// </summary>
        public bool result;
        /// <summary>
        /// 제단 레벨
        /// </summary>
        public int ruinsLevel;
        /// <summary>
        /// 무덤 도굴 데이터
        /// </summary>
        public PM_TombRaid tombRaid;
    }

    #endregion
    #endregion
}
