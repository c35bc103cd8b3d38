namespace TalvoVia.C2S
{
    #region Request
    #region Class
    /// <summary>
    /// 무덤 도굴 - 전투 종료 요청
    /// </summary>
    public class TombRaidBattleFinishRequest
    {
        /// <summary>
        /// 전투 결과
        /// </summary>
        public eBattleResult battleResult;
        /// <summary>
        /// 포기 여부
        /// </summary>
        public bool isGiveUp;
        /// <summary>
        /// 분노 조각 사용 개수
        /// </summary>
        public float rageCount;
        /// <summary>
        /// 영웅들 SN리스트
        /// </summary>
        public string[] heroIds;
        /// <summary>
        /// 영웅 HP 비율 리스트
        /// </summary>
        public float[] heroHpRates;
        /// <summary>
        /// 몬스터 HP 비율 리스트
        /// </summary>
        public float[] enemyHpRates;
    }
    #endregion
    #endregion

    #region Response
    #region Class
    /// <summary>
    /// 무덤 도굴 - 전투 종료
    /// </summary>
    public class TombRaidBattleFinishResponse
    {
        /// <summary>
        /// 처리 결과
        /// </summary>
        public bool result;
        /// <summary>
        /// 유적 보유량
        /// </summary>
        public int relic;
    }
    #endregion
    #endregion
}
