namespace TalvoVia
{
	/// <summary>
	/// Gem prices shared with the server: the cost of skipping time and of buying gold.
	/// </summary>
	public static class SharedUtil
	{
		// One gem for each started minute, and one for each started hundred gold.
		public const int SecondsPerGem = 60;
		public const int GoldPerGem = 100;

		public static int TimeToGem(int seconds)
		{
			return seconds <= 0 ? 0 : (seconds + SecondsPerGem - 1) / SecondsPerGem;
		}

		public static int GoldToGem(int gold)
		{
			return gold <= 0 ? 0 : (gold + GoldPerGem - 1) / GoldPerGem;
		}
	}
}
