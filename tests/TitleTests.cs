using System.Reflection;
using TalvoVia;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class TitleTests
	{
		[Fact]
		public void BootShowsTheTitleScreenAndPointsTheNetworkAtServerList ()
		{
			GameFixture.Boot ();
			Engine.Run (3f);

			string screen = GameFixture.Screen ();
			Assert.Contains ("TitleUI(Clone)/versionLabel: \"1.0.0 debug\"", screen);
			Assert.Contains ("TitleUI(Clone)/statusLabel:", screen);

			object webApi = typeof (Network).GetField ("mWebApi", BindingFlags.Instance | BindingFlags.NonPublic).GetValue (Network.Instance);
			object uri = webApi.GetType ().GetField ("mServerUri", BindingFlags.Instance | BindingFlags.NonPublic).GetValue (webApi);
			Assert.Equal ("http://127.0.0.1:5080/api/", uri.ToString ());
		}
	}
}
