namespace TalvoVia.C2S
{
    #region Request
    #region Class
    /// <summary>
    /// 영웅 스킬 레벨 업 요청
    /// </summary>
    public class HeroSkillLevelUpRequest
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
    /// 영웅 스킬 레벨 업 요청에 대한 답
    /// </summary>
    public class HeroSkillLevelUpResponse
    {
        /// <summary>
        /// 처리 결과
        /// </summary>
        public bool result;
        /// <summary>
        /// 영웅 정보
        /// </summary>
        public PM_Hero hero;
        /// <summary>
        /// 남은 티끌의 양
        /// </summary>
        public int scroll;
    }
    #endregion
    #endregion
}
