/*
 * Describes a defence stage with its level, price and rewards, plus waves that each give an index,
 * spawn time, heroes and spawn values.
 */
namespace TalvoVia
{
	public class DefenceData : Data
	{
		public string id;
		public int recommendLevel;
		public int goldPrice;
		public int stageIndex;
		public string[] rewardItemIds;
		public int[] rewardQuantities;
		public WaveDef[] waveDefs;

		public class WaveDef
		{
			public int waveIndex;
			public int spawnTime;
			public string[] heroes;
			public int[] spawns;
		}
	}
}
