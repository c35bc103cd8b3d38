/*
 * Data record naming a hero id with its level and medal, plus a minion id, level and count.
 */
using Newtonsoft.Json;

namespace TalvoVia
{
    public class HeroPresetData : Data
    {
        public string id;

        public string heroId;

        public int level;

        public int medal;

        public int minionLevel;

        public int minionCount;

        public string minionId;
    }
}
