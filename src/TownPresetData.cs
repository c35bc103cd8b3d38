/*
 * Town layout record with a map bundle name, a race, and arrays of buildings and heroes, each
 * placed by integer x and z.
 */
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace TalvoVia
{
    public class TownPresetData : Data
    {
        public string mapAssetBundleName;

        /// <summary>
        /// StringEnumConverter reads and writes race by its enum name instead of a number.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public eRaceType race;

        public BuildingInfo[] buildings;

        public HeroInfo[] heros;

        /// <summary>
        /// Each building entry also carries a level and an armor level beside its grid position.
        /// </summary>
        public class BuildingInfo
        {
            public string id;

            public int level;

            public int armorLevel;

            public int x;

            public int z;
        }

        public class HeroInfo
        {
            public string id;

            public int level;

            public int x;

            public int z;
        }
    }
}
