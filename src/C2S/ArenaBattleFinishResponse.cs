namespace TalvoVia.C2S
{
    #region Request
    #region Class
    /// <summary>
    /// 아레나 대전 종료 요청
    /// </summary>
    public class ArenaBattleFinishRequest
    {
        /// <summary>
        /// 전투 결과
        /// </summary>
        public eBattleResult battleResult;
    }
    #endregion
    #endregion

    #region Response
    #region Class
    /// <summary>
    /// 아레나 대전 종료 요청에 대한 답
    /// </summary>
    public class ArenaBattleFinishResponse
    {
        /// <summary>
        /// 종료 처리 결과
        /// </summary>
        public peArenaBattleResult result;
        /// <summary>
        /// 아레나 포인트
        /// </summary>
        public int arenaPoint;
        /// <summary>
        /// 획득한 아레나 포인트
        /// </summary>
        public int rewardPoint;
    }
    #endregion
    #endregion
}
