/*
 * Holds one arena tier's point value, refresh price and reward item.
 */
namespace TalvoVia
{
	public class ArenaTierData : Data
	{
		public int point;
		public int refreshPrice;
		public string rewardItemId;
		public int rewardQuantity;
	}
}
