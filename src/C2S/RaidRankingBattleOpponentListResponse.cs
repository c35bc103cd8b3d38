namespace TalvoVia.C2S
{
    #region Request
    #region Class
    /// <summary>
    /// 죽림 레이드 랭킹전 - 상대 목록 살펴보기 요청
    /// </summary>
    public class RaidRankingBattleOpponentListRequest
    {
        /// <summary>
        /// 새로고침 여부
        /// </summary>
        public bool refresh;
    }
    #endregion
    #endregion

    #region Response
    #region Class
    /// <summary>
    /// 죽림 레이드 랭킹전 - 상대 목록 살펴보기
    /// </summary>
    public class RaidRankingBattleOpponentListResponse
    {
        /// <summary>
        /// 처리 결과
        /// </summary>
        public peRaidBattleResult result;
        /// <summary>
        /// 보유한 마나
        /// </summary>
        public int gem;
        /// <summary>
        /// 플레이어 랭킹
        /// </summary>
        public int myRank;
        /// <summary>
        /// 대결할 상대 플레이어들
        /// </summary>
        public PM_RaidPlayer[] opponents;
    }
    #endregion
    #endregion
}
