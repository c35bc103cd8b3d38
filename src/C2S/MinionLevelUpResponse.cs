namespace TalvoVia.C2S
{
    #region Request
    #region Class
    /// <summary>
    /// 미니언 강화 요청
    /// </summary>
    public class MinionLevelUpRequest
    {
        /// <summary>
        /// SN
        /// </summary>
        public string uid;
    }
    #endregion
    #endregion

    #region Response
    #region Class
    /// <summary>
    /// 미니언 강화 요청에 대한 답
    /// </summary>
    public class MinionLevelUpResponse
    {
        /// <summary>
        /// 강화 처리 결과
        /// </summary>
        public bool result;
        /// <summary>
        /// 미니언 정보
        /// </summary>
        public PM_Hero hero;
        /// <summary>
        /// 보유한 캔디의 양
        /// </summary>
        public int candy;
    }
    #endregion
    #endregion
}
