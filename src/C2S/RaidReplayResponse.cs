namespace TalvoVia.C2S
{
    #region Request
    #region Class
    /// <summary>
    /// 죽림 레이드 리플레이 요청
    /// </summary>
    public class RaidReplayRequest
    {
        /// <summary>
        /// 플레이어 ID
        /// </summary>
        public string uid;
        /// <summary>
        /// 전투 시간
        /// </summary>
        public string raidTime;
    }
    #endregion
    #endregion

    #region Response
    #region Class
    /// <summary>
    /// 죽림 레이드 리플레이 응답
    /// </summary>
    public class RaidReplayResponse : RaidBattleResponse
    {
        /// <summary>
        /// 리플레이 조회 요청 결과
        /// </summary>
        public peRaidReplayResult result;
        /// <summary>
        /// 공격자 플레이어 정보
        /// </summary>
        public PM_RaidPlayer attacker;
        /// <summary>
        /// 상대 영웅 정보(공격 영웅)
        /// </summary>
        public System.Collections.Generic.List<PM_Hero> attackerHeroes;
        /// <summary>
        /// 전투 리플레이 데이터
        /// </summary>
        public PM_Replay replayData;
    }
    #endregion
    #endregion
}
