/*
 * Describes a tomb raid unlocked at a level, as steps each with level, race, heroes and rewards.
 */
namespace TalvoVia
{
	public class TombRaidData : Data
	{
		public string id;
		public int unlockLevel;
		public StepDef[] stepDefs;

		public class StepDef
		{
			public int level;
			public eRaceType race;
			public string[] heroes;
			public int rewardExp;
			public int rewardRelic;
			public string rewardBox;
		}
	}
}
