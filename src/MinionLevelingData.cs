namespace TalvoVia
{
    /// <summary>
    /// Candy needed for each minion level.
    /// </summary>
    public class MinionLevelingData : Data
    {
        public int level;

        /// <summary>
        /// 레벨 업에 필요한 아이템 개수(필요 사탕)
        /// </summary>
        public int candyNextLevel;
    }
}
