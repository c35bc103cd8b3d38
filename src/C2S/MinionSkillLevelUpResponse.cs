namespace TalvoVia.C2S
{
    #region Request
    #region Class
    /// <summary>
    /// 미니언 스킬 레벨 업 - 요청
    /// </summary>
    public class MinionSkillLevelUpRequest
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
    /// 미니언 스킬 레벨 업 - 요청에 대한 답
    /// </summary>
    public class MinionSkillLevelUpResponse
    {
        /// <summary>
        /// 스킬 강화 결과
        /// </summary>
        public bool result;
        /// <summary>
        /// 남은 캔디
        /// </summary>
        public int candy;
    }
    #endregion
    #endregion
}
