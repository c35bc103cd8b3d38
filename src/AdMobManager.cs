// Stand-in for the ad service (AdMob is not rebuilt): its calls run and show nothing.
namespace TalvoVia
{
	public class AdMobManager : SA.Common.Pattern.Singleton<AdMobManager>
	{
		public void RequestBanner()
		{
		}

		public void RequestBannerDestroy()
		{
		}

		public void RequestInterstitial()
		{
		}

		public void ShowInterstitial()
		{
		}
	}
}
