/*
 * Shows the local player's profile. After the nickname popup's callback, it refreshes both this
 * profile and the town UI's profile, if the town UI exists, so the new name appears in both.
 */
using UnityEngine;
using System.Collections;using TalvoVia;using TalvoVia.C2S;

namespace TalvoVia
{
	public class PopupProfile : PopupUI
	{
		public UIPlayerProfile profile;

		public override void Init (params object[] parms)
		{
			base.Init (parms);
			profile.Init (Avatar.Instance);
		}

		public void OnClick_NickNameButton ()
		{
			PopupUI.CreateAsync<PopupNickname> (new EventDelegate (delegate {
				profile.Init(Avatar.Instance);

				TownUI ui = UIManager.Instance.GetUI<TownUI>();
				if(ui) ui.playerProfile.Init(Avatar.Instance);
			}));
		}
	}
}
