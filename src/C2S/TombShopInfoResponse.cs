namespace TalvoVia.C2S
{
    #region Request
    #region Class
    /// <summary>
    /// 도굴 상점 진입 점검용 요청
    /// </summary>
    public class TombShopInfoRequest
    {
        /// <summary>
        /// 광고 갱신 여부
        /// </summary>
        public bool isRenewal;
    }
    #endregion
    #endregion

    #region Response
    #region Class
    /// <summary>
    /// 도굴 상점 진입 시 요청하는 응답
    /// </summary>
    public class TombShopInfoResponse
    {
        /// <summary>
        /// 처리 결과
        /// </summary>
        public bool result;
        /// <summary>
        /// 상점 정보
        /// </summary>
        public PM_SpecialShopInfo shopInfo;
        /// <summary>
        /// 보유한 마나
        /// </summary>
        public int gem;
    }
    #endregion
    #endregion
}
