/*
 * Holds a per-id table of armor level entries, each with a level, a price and a point value.
 * GetDefine maps a 1-based level to an entry and clamps levels above the table to its last entry.
 */
using Newtonsoft.Json;
using UnityEngine;

namespace TalvoVia
{
    public class BuildingArmorData : Data
    {
        public class LevelDef
        {
            public int level;

            public int armorPrice;                    // 비용 코스트 , 갑옷장착 비용

            public int armorPoint;                    // 갑옷장착을 통한 증가 체력
        }

        public string id;

        public LevelDef[] levelDefs;

        [JsonIgnore]
        public int levelDefCount
        {
            get
            {
                return levelDefs.Length;
            }
        }

        public LevelDef GetDefine(int level)
        {
            // Level 1 maps to index 0. Levels past the end clamp to the last index, so level 9 on
            // a 3-entry array returns index 2. Level 0 or below, or an empty array, gives null.
            int id = Mathf.Min(level - 1, levelDefs.Length - 1);
            if (levelDefs.Length > 0 && id > -1)
            {
                return levelDefs[id];
            }

            return null;
        }

        public LevelDef GetLastDefine()
        {
            // Passing the count as the level reaches the last entry, or null when the array is
            // empty.
            return GetDefine(levelDefCount);
        }
    }
}
