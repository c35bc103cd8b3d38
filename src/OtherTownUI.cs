/*
 * Screen for visiting another player's town: it shows both players' profiles and trophies and
 * returns to the home town on exit.
 */
using UnityEngine;

namespace TalvoVia
{
	public class OtherTownUI : SceneUI
	{
		public UIPlayerProfile[] playerProfiles;
		public UILabel[] trophyLabels;

		public override void Init(params object[] parms)
		{
			base.Init(parms);
			UICommandBar.Create(this);
		}

		public void InitProfile(PM_Player player, int trophy)
		{
			// Slot 0 always holds the local avatar and slot 1 the visited player.
			playerProfiles[0].Init(Avatar.Instance, true);
			trophyLabels[0].text = Localization.GetNumberText(Avatar.Instance.trophy);
			playerProfiles[1].Init(player, true);
			trophyLabels[1].text = Localization.GetNumberText(trophy);
		}

		public void OnClick_Exit()
		{
			// The mode switches only in Leave's completion callback.
			TownMain.Instance.Leave(() => { Singleton<GameMain>.Instance.SetMode(eGameMode.Town); });
		}
	}
}
