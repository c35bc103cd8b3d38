namespace TalvoVia.C2S
{
    #region Request
    #region Class
    /// <summary>
    /// 아레나 시즌 누적 보상 수령 여부 요청
    /// </summary>
    public class ArenaSeasonIsRewardsRequest
    {

    }
    #endregion
    #endregion

    #region Response
    #region Class
    /// <summary>
    /// 아레나 시즌 누적 보상 수령 여부 응답
    /// </summary>
    public class ArenaSeasonIsRewardsResponse
    {
        /// <summary>
        /// 요청 결과
        /// </summary>
        public peArenaBattleResult result;
        /// <summary>
        /// 보상 수령 여부
        /// </summary>
        public bool[] isRewards;
    }
    #endregion
    #endregion
}
