/*
 * A snapshot used to overwrite an account: level, hero slot count, race, and lists of nested
 * Building and Hero records. Buildings store data id, levels and grid x/z; heroes store data id,
 * level, medal and skill levels.
 */
namespace TalvoVia
{
    public class PM_AccountOverwrite
    {
        public int level;
        public int heroSlotNum;
        public eRaceType race;
        public System.Collections.Generic.List<Building> buildings;
        public System.Collections.Generic.List<Hero> heroes;

        // 배치된 건물
        public class Building
        {
            public string dataId;
            public int level;
            public int armorLevel;
            public int x;
            public int z;
        }

        // 영웅
        public class Hero
        {
            public string dataId;
            public int level;
            public int medal;

            public int minionLevel;
            public int minionSkillLevel;
            public int activeSkillLevel;
        }
    }
}
