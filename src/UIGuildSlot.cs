/*
 * Builds one guild entry in a guild list or detail panel and sends the player's join request for
 * that guild. Init fills the labels from a guild packet, then calls SetGuildMark and
 * SetGuildSetting, which redraw their widgets and write the values back into mGuild. mGuild is the
 * shared state: the button handlers read its name to open the guild or to ask to join. Each widget
 * field is optional, and a null one is skipped.
 */
using UnityEngine;

namespace TalvoVia
{
	public class UIGuildSlot : MonoBehaviour
	{
		public GuildUI guildUI;
		public UILabel guildNameLabel;
		public UILabel guildLevelLabel;
		public UILabel guildCountLabel;
		public UILabel guildPointLabel;
		public UISprite guildMarkSprite;
		public UISprite guildBGSprite;
		public UITable guildJoinTable;
		public UILabel guildJoinLimitLabel;
		public UISprite guildJoinLimitSprite;
		public UILabel guildJoinRoleLabel;
		public UIProgressBar guildExpProgressBar;
		public UILabel guildExpLabel;
		public UILabel guildRankingLabel;

		/// <summary>
		/// The guild this slot shows. It must be set before SetGuildMark or SetGuildSetting runs,
		/// because both write into it.
		/// </summary>
		public PM_GuildMini mGuild;

		public void Init(PM_GuildMini guildInfo, bool isMini = true)
		{
			// This assignment comes first because the two setter calls at the end of Init write
			// their values into mGuild.
			mGuild = guildInfo;

			if (guildNameLabel != null)
			{
				guildNameLabel.text = guildInfo.name;
			}

			if (guildLevelLabel != null)
			{
				guildLevelLabel.text = "Lv." + guildInfo.level;
			}

			if (guildCountLabel != null)
			{
				// The compact list slot and the detail view use different localized formats for
				// the same member count.
				string key = isMini ? "UI_MIN_PER_MAX" : "UI_GUILD_MEMBER_COUNT";
				guildCountLabel.text = Localization.GetTextFormat(key, guildInfo.count, 50);
			}

			if (guildPointLabel != null)
			{
				// Formats with thousands separators, so 1234567 shows as "1,234,567".
				guildPointLabel.text = guildInfo.point.ToString("#,##0");
			}

			SetGuildMark(guildInfo.mark);

			SetGuildSetting(guildInfo.joinRoleInstant, guildInfo.joinLimitIndex);
		}

		/// <summary>
		/// Splits one mark number into two digits: the ones digit picks the emblem icon and the
		/// rest picks the background. For example, mark 23 gives "guildemblem_icon3" on
		/// "guildemblem_bg2".
		/// </summary>
		public void SetGuildMark(int markNum)
		{
			if (guildMarkSprite != null)
			{
				guildMarkSprite.spriteName = "guildemblem_icon" + (markNum % 10);
			}

			if (guildBGSprite != null)
			{
				guildBGSprite.spriteName = "guildemblem_bg" + (markNum / 10);
			}

			mGuild.mark = markNum;
		}

		public void SetGuildSetting(bool joinRoleInstant, int joinLimitIndex)
		{

			if (guildJoinRoleLabel != null)
			{
				string roleStr = joinRoleInstant ? Localization.GetText("UI_GUILD_JOIN_INSTANT") : Localization.GetText("UI_GUILD_JOIN_APPROVAL");
				guildJoinRoleLabel.text = roleStr;
			}

			if (guildJoinLimitLabel != null)
			{
				// joinLimitIndex indexes the join-limit table directly, so it must be a valid
				// index into guildJoinLimitData.
				int limitPoint = DataManager.guildJoinLimitData[joinLimitIndex].point;
				guildJoinLimitLabel.text = limitPoint.ToString("#,##0") + " " + Localization.GetText("UI_AND_OVER");
				// A limit of zero hides both the label and its sprite.
				guildJoinLimitLabel.gameObject.SetActive(limitPoint > 0);
				if (guildJoinLimitSprite != null)
					guildJoinLimitSprite.gameObject.SetActive(limitPoint > 0);
			}

			mGuild.joinRoleInstant = joinRoleInstant;
			mGuild.joinLimitIndex = joinLimitIndex;

			// The table is told to lay out again because the entries above may have been shown or
			// hidden.
			if (guildJoinTable != null)
				guildJoinTable.repositionNow = true;
		}

		public void Init(PM_Guild guildInfo)
		{
			// The detail view reuses the compact setup, with isMini false to get the longer
			// member-count text.
			Init((PM_GuildMini)guildInfo, false);

			if (guildExpProgressBar != null)
			{
				// Guild levels start at 1, so level - 1 is the row for the current level. For
				// example, 300 of 1200 exp gives a progress of 0.25.
				int guildExp = DataManager.guildLevelData[guildInfo.level - 1].exp;
				float progress = (float)guildInfo.expNextLevel / (float)guildExp;
				guildExpProgressBar.value = progress;

				if (guildExpLabel != null)
					guildExpLabel.text = Localization.GetTextFormat("UI_MIN_PER_MAX_PERCENT", guildInfo.expNextLevel, guildExp, progress);
			}

			if (guildRankingLabel != null)
			{
				guildRankingLabel.text = string.Empty;
			}
		}

		void GuildInfoRequest()
		{
			guildUI.SetGuild(mGuild.name, false);
		}

		void GuildJoinRequest()
		{
			// The request carries the player's id, current join state and trophy count taken from
			// the Avatar.
			C2S.GuildJoinRequest req = new C2S.GuildJoinRequest();
			req.guildName = mGuild.name;
			req.playerId = Avatar.Instance.uid;
			req.joinState = Avatar.Instance.guildJoinState;
			req.trophy = (int)Avatar.Instance.trophy;
			req.isMember = false;

			Singleton<Network>.Instance.SendPacketAsync<C2S.GuildJoinRequest, C2S.GuildJoinResponse>(
				req, (request, response) =>
				{
					if (response.result == C2S.peGuildJoinResult.SUCCESS)
					{
						// On success the Avatar takes the guild name from the request it sent,
						// along with the join state and mark the server returns.
						Avatar.Instance.guildName = request.guildName;
						Avatar.Instance.guildJoinState = (eGuildJoinState)response.joinState;
						Avatar.Instance.guildMark = response.guildMark;

						if (response.joinState == eGuildJoinState.Join)
						{
							SystemMessageUI.Show(Localization.GetText("UI_GUILD_JOIN_DONE"));
							// An immediate join rebuilds the whole guild UI. A pending request
							// switches the view to the JOIN category.
							guildUI.Init();
						}
						else if (response.joinState == eGuildJoinState.Wait)
						{
							SystemMessageUI.Show(Localization.GetText("UI_GUILD_JOIN_REQUEST_DONE"));
							guildUI.SetCategory(eGuildCategory.JOIN);
						}
					}
					else if (response.result == C2S.peGuildJoinResult.JOIN_WAIT)                // 가입 신청중, 신청가능한 길드 1개
					{
						SystemMessageUI.Show(Localization.GetText("UI_CANT_GUILD_JOIN"));
						guildUI.SetCategory(eGuildCategory.JOIN);
					}
					else if (response.result == C2S.peGuildJoinResult.REJOIN_WAIT)              // 재가입 신청중
					{
						SystemMessageUI.Show(Localization.GetText("UI_CANT_GUILD_REJOIN"));
					}
					else if (response.result == C2S.peGuildJoinResult.UNGRATIFIED_TROPHY)        // 트로피 부족
					{
						SystemMessageUI.Show(Localization.GetText("UI_CANT_GUILD_JOIN_LIMIT"));
					}
					else if (response.result == C2S.peGuildJoinResult.MEMBER_OVER)               // 길드 인원 초과
					{
						SystemMessageUI.Show(Localization.GetText("UI_CANT_GUILD_JOIN_MAX"));
					}
				});
		}

		public void OnClick_GuildInfo()
		{
			GuildInfoRequest();
		}

		public void OnClick_JoinRequest()
		{
			// Asks the player to confirm first, and sends the join request only from the OK
			// callback.
			PopupMessageBox.Show(string.Empty, Localization.GetText("UI_QUESTION_JOIN"), eMessageBoxType.OK_CANCEL, () =>
			{
				GuildJoinRequest();
			});
		}
	}
}
