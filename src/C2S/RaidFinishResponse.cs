namespace TalvoVia.C2S
{
    #region Request
    #region Class
    /// <summary>
    /// 죽림 레이드 - 완료 요청
    /// </summary>
    public class RaidFinishRequest : RaidUpdateRequest
    {
        /// <summary>
        /// 전투 결과
        /// </summary>
        public eBattleResult result;
        /// <summary>
        /// 사용한 매직 리스트
        /// </summary>
        public System.Collections.Generic.List<PM_Magic> magics;
        /// <summary>
        /// 전투 리플레이 데이터
        /// </summary>
        public PM_Replay replayData;
    }

    #endregion
    #endregion

    #region Response
    #region Class
    /// <summary>
    /// 죽림 레이드 - 완료
    /// </summary>
    public class RaidFinishResponse
    {
        /// <summary>
        /// 획득한 골드
        /// </summary>
        public int lootGold;
        /// <summary>
        /// 획득한 트로피
        /// </summary>
        public int rewardTrophy;
        /// <summary>
        /// 획득한 캔디
        /// </summary>
        public int rewardCandy;
        /// <summary>
        /// 오픈된 상자 탐색 ID
        /// </summary>
        public string chestDataId;
        /// <summary>
        /// 오픈된 상자 내용물
        /// </summary>
        public PM_ChestContents[] chestContents;
        /// <summary>
        /// 보유중인 골드
        /// </summary>
        public int gold;
        /// <summary>
        /// 보유중인 캔디
        /// </summary>
        public int candy;
        /// <summary>
        /// 보유중인 지혜의 서
        /// </summary>
        public int scroll;
        /// <summary>
        /// 보유중인 마나
        /// </summary>
        public int gem;
        /// <summary>
        /// 보유중인 트로피
        /// </summary>
        public int trophy;
    }
    #endregion
    #endregion
}
