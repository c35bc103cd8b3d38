/*
 * Edits the guild's join rule and join-limit step. Init takes the current values, and the toggles
 * and arrow buttons change local copies. OnClick_Setting sends a GuildSettingRequest only when
 * something differs, and the response pushes the new values into the open GuildUI.
 */
using UnityEngine;
using UnityEngine.UI;
using static TalvoVia.Data;
using TalvoVia.C2S;

namespace TalvoVia
{
	public class PopupGuildSetting : PopupUI
	{
		public UIToggle joinRoleToggle;
		public UIToggle joinRoleAppToggle;
		public UIButton joinLimitLeftButton;
		public UIButton joinLimitRightButton;
		public UILabel joinLimitLabel;
		public UISprite joinLimitSprite;

		/// <summary>
		/// This is an index into DataManager.guildJoinLimitData, and the arrow handlers keep it
		/// between 0 and Length - 1.
		/// </summary>
		protected int joinLimitIdx = 0;

		private bool curJoinRole;
		private int curLimitIdx;

		protected override void Awake()
		{
			base.Awake();

			joinLimitIdx = 0;
		}

		void OnDestroy()
		{
			Util.SetTownRtsCamera(true);
		}

		public override void Init(params object[] parms)
		{
			base.Init(parms);

			// parms[0] must be a bool and parms[1] an int that is a valid index into
			// guildJoinLimitData, or the casts or SetJoinLimit throw.
			curJoinRole = (bool)parms[0];
			curLimitIdx = (int)parms[1];

			joinRoleToggle.value = curJoinRole;
			// The two toggles are kept as opposites, so only joinRoleToggle is read when sending.
			joinRoleAppToggle.value = !curJoinRole;

			joinLimitIdx = curLimitIdx;

			SetJoinLimit();
		}

		private void SetJoinLimit()
		{
			// At either end of the table that arrow is disabled and gets the other sprite; with
			// one entry, both arrows are off.
			joinLimitLeftButton.enabled = (joinLimitIdx > 0);

			var spr = joinLimitLeftButton.GetComponent<UISprite>();

			spr.spriteName = joinLimitLeftButton.enabled ? "btn_1s" : "btn_3s";

			joinLimitRightButton.enabled = (joinLimitIdx < DataManager.guildJoinLimitData.Length - 1);

			spr = joinLimitRightButton.GetComponent<UISprite>();

			spr.spriteName = joinLimitRightButton.enabled ? "btn_1s" : "btn_3s";

			int point = DataManager.guildJoinLimitData[joinLimitIdx].point;
			// A point of 0 shows the localized nothing text and hides the point icon.
			joinLimitLabel.text = point > 0 ? point.ToString() : Localization.GetText("UI_NOTHING");
			joinLimitSprite.gameObject.SetActive(point > 0);
		}

		void GuildSettingResponse(GuildSettingRequest request, GuildSettingResponse response)
		{
			if (response.result)
			{
				SystemMessageUI.Show(Localization.GetText("UI_CHANGED"));

				var guildUi = TopFrameUI.current.GetCurrentMenu<GuildUI>();

				if (guildUi)
				{
					guildUi.guildSlot.SetGuildSetting(request.joinRoleInstant, request.joinLimitIndex);
				}
			}

			// The popup closes whether or not the server accepted the change; GuildUI is updated
			// only on success and only if it is the current menu.
			this.Close(true);
		}

		public void OnClick_Setting()
		{
			if (curJoinRole != joinRoleToggle.value || curLimitIdx != joinLimitIdx)
			{
				var request = new GuildSettingRequest();
				request.joinRoleInstant = joinRoleToggle.value;
				request.joinLimitIndex = joinLimitIdx;
				Network.Instance.SendPacketAsync<GuildSettingRequest, GuildSettingResponse>(request, GuildSettingResponse);
			}
			else
			{
				this.Close(true);
			}
		}

		public void OnClick_JoinLimit_Left()
		{
			if (joinLimitIdx > 0)
			{
				joinLimitIdx -= 1;
				SetJoinLimit();
			}
		}

		public void OnClick_JoinLimit_Right()
		{
			if (joinLimitIdx < DataManager.guildJoinLimitData.Length - 1)
			{
				joinLimitIdx += 1;
				SetJoinLimit();
			}
		}
	}
}
