namespace TalvoVia
{
    /// <summary>
    /// 영웅 레벨업 관련
    /// </summary>
    public class HeroLevelingData : Data
    {
        public int level;

        public int expNextLevel;

        public int revivalTime;

        /// <summary>
        /// 헬프 요청 보상 배율
        /// </summary>
        public float aidValue;
    }
}
