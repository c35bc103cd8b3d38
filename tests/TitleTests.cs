/*
 * Boots the game, checks the title screen's version and status labels after one second of engine
 * time, then waits for the login offer and expects no message box.
 */
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class TitleTests
	{
		[Fact]
		public void BootShowsTheTitleScreenThenThePatchOffersTheLogin ()
		{
			GameFixture.Boot ();
			Engine.Run (1f);

			string screen = GameFixture.Screen ();
			Assert.Contains ("TitleUI(Clone)/versionLabel: \"1.0.0 debug\"", screen);
			Assert.Contains ("TitleUI(Clone)/statusLabel:", screen);

			screen = GameFixture.RunUntilLoginOffered ();
			Assert.DoesNotContain ("PopupMessageBox", screen);
		}
	}
}
