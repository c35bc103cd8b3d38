/*
 * Describes a throne opponent: level, names, race, model asset and heroes, plus throne definitions
 * holding a retain time, a building HP buff and a throne value.
 */
using UnityEngine;

namespace TalvoVia
{
	public class GameOfThroneData : Data
	{
		public string id;
		public int level;
		public string name;
		public string guildName;
		public eRaceType race;
		public string assetBundleName;
		public string assetName;
		public string[] heroes;

		public ThroneDef[] throneDefs;

		public class ThroneDef
		{
			public int retainTime;
			public float buffHPBuildings;
			public int throneValue;
		}
	}
}
