/*
 * Describes one campaign stage: its asset, chapter and stage position, level, gold, key, heroes
 * and reward item ids and quantities.
 */
namespace TalvoVia
{
	public class CampaignData : Data
	{
		public string id;
		public string assetBundleName;
		public string assetName;
		public int capterIndex;
		public int stageIndex;
		public int level;
		public int gold;
		public int campaignKey;
		public string[] heroes;
		public string instantReward;
		public string[] rewardItemIds;
		public int[] rewardQuantities;
	}
}
