namespace TalvoVia.C2S
{
    #region Request
    #region Class
    /// <summary>
    /// 아레나 대전 횟수 구입 요청
    /// </summary>
    public class ArenaChallengeBuyRequest
    {

    }
    #endregion
    #endregion

    #region Response
    #region Class
    /// <summary>
    /// 아레나 대전 횟수 구입
    /// </summary>
    public class ArenaChallengeBuyResponse
    {
        /// <summary>
        /// 처리 결과
        /// </summary>
        public peArenaBattleResult result;
        /// <summary>
        /// 보유중인 보석
        /// </summary>
        public int gem;
    }
    #endregion
    #endregion
}
