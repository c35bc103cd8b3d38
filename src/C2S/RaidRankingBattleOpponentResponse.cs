namespace TalvoVia.C2S
{
    #region Request
    #region Class
    /// <summary>
    /// 죽림 레이드 랭킹전 - 상대 보기 요청
    /// </summary>
    public class RaidRankingBattleOpponentRequest
    {
        /// <summary>
        /// 플레이어 ID
        /// </summary>
        public string uid;
        /// <summary>
        /// 대전할 플레이어의 트로피 수
        /// </summary>
        public int trophy;
    }
    #endregion
    #endregion

    #region Response
    #region Class
    /// <summary>
    /// 죽림 레이드 랭킹전 - 상대 보기
    /// </summary>
    public class RaidRankingBattleOpponentResponse
    {
        /// <summary>
        /// 플레이어 랭킹
        /// </summary>
        public int rank;
        /// <summary>
        /// 플레이어 영웅 정보들
        /// </summary>
        public PM_HeroMini[] heroes;
        /// <summary>
        /// 보상 받을 트로피 수
        /// </summary>
        public int rewardTrophy;
        /// <summary>
        /// 보상 받을 캔디 수
        /// </summary>
        public int rewardCandy;
        /// <summary>
        /// 잔여 도전 횟수
        /// </summary>
        public int remainChallengeCount;
    }
    #endregion
    #endregion
}
