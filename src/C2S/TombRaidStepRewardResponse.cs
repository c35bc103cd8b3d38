namespace TalvoVia.C2S
{
    #region Request
    #region Class
    /// <summary>
    /// 진행 보상을 받기위한 요청
    /// </summary>
    public class TombRaidStepRewardRequest
    {
        /// <summary>
        /// 난이도
        /// </summary>
        public int difficulty;
        /// <summary>
        /// 보상 받을 단계
        /// </summary>
        public int step;
    }
    #endregion
    #endregion

    #region Response
    #region Class
    /// <summary>
    /// 진행 보상을 받기위한 요청에 대한 답
    /// </summary>
    public class TombRaidStepRewardResponse
    {
        /// <summary>
        /// 처리 결과
        /// </summary>
        public bool result;
        /// <summary>
        /// 단계별 보상 수령 여부 배열
        /// </summary>
        public bool[] isStepRewards;
        /// <summary>
        /// 보상 상자 데이터 ID
        /// </summary>
        public string chestDataId;
        /// <summary>
        /// 획득한 상자 보상
        /// </summary>
        public PM_ChestContents[] chestContents;
        /// <summary>
        /// 보유중인 골드
        /// </summary>
        public int gold;
        /// <summary>
        /// 보유중인 마나
        /// </summary>
        public int gem;
        /// <summary>
        /// 보유중인 지혜의 서
        /// </summary>
        public int scroll;
        /// <summary>
        /// 보유중인 캔디
        /// </summary>
        public int candy;
    }
    #endregion
    #endregion
}
