/*
 * Shows guild level, experience and this player's donation state, with one tab per eGuildUpgrade
 * value. Init stores the guild and looks up the player's donate count, then SetCategory switches
 * the visible page and refreshes the donate labels. Gold and gem donations ask for confirmation
 * first. GuildDonateRequest then replaces the stored guild with the server's copy and redraws. A
 * successful donation sets isUpgrade, so closing the popup reloads GuildUI.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using static TalvoVia.Data;
using TalvoVia.C2S;

namespace TalvoVia
{
	public class PopupGuildUpgrade : PopupUI
	{
		public UIGrid categoryGrid;
		public GameObject categoryObj;
		public GameObject levelUpObj;
		public GameObject skillObj;
		public UILabel guildLevelLabel;
		public UILabel guildExpLabel;
		public UIProgressBar guildExpProgressBar;
		public UILabel donateGoldValueLabel;
		public UILabel donateGoldLabel;
		public UILabel donateGemValueLabel;
		public UILabel donateGemLabel;
		public UILabel donateCountLabel;

		protected eGuildUpgrade mCategory;
		protected PM_Guild mGuild;
		/// <summary>
		/// This is the player's donation count, taken from the member whose uid matches the avatar;
		/// it stays 0 if no member matches.
		/// </summary>
		protected int donateCount;
		bool isUpgrade;

		protected override void Awake()
		{
			base.Awake();

			var count = Enum.GetNames(typeof(eGuildUpgrade)).Length;
			for (int i = 0; i < count; i++)
			{
				GameObject obj;
				// The template itself becomes the first tab, so the grid holds one child per enum
				// value, in enum order.
				if (i == 0)
					obj = categoryObj;
				else
					obj = NGUITools.AddChild(categoryGrid.gameObject, categoryObj);
				eGuildUpgrade category = (eGuildUpgrade)i;

				var eventTrigger = NGUITools.AddMissingComponent<UIEventTrigger>(obj);
				EventDelegate.Set(eventTrigger.onClick, delegate ()
				{
					this.SetCategory(category);
				});

				var label = obj.GetComponentsInChildren<UILabel>();
				// The key is built from the enum name, so LEVEL_UP gives UI_GUILD_LEVEL_UP; the
				// first two labels in the tab get the same text.
				label[0].text = Localization.GetText(string.Format("UI_GUILD_{0}", category).ToUpper());
				label[1].text = label[0].text;
			}
		}

		public override void Init(params object[] parms)
		{
			base.Init(parms);

			mGuild = (PM_Guild)parms[0];

			int donateCount = 0;
			for (int i = 0; i < mGuild.members.Length; i++)
			{
				if (mGuild.members[i].uid == Avatar.Instance.uid)
				{
					donateCount = mGuild.members[i].donateCount;
					break;
				}
			}
			this.donateCount = donateCount;

			isUpgrade = false;

			var category = eGuildUpgrade.LEVEL_UP;

			this.SetCategory(category);
		}

		void SelectToggle(UIGrid grid, int childIndex)
		{
			var child = grid.GetChild(childIndex);
			if (child)
			{
				var toggle = child.GetComponent<UIToggle>();
				if (toggle)
				{
					// instantTween is on only for this call, so the selection jumps without
					// animating.
					toggle.instantTween = true;
					toggle.Set(true, true);
					toggle.instantTween = false;
				}
			}
		}

		public void SetCategory(eGuildUpgrade category)
		{
			categoryGrid.gameObject.SetActive(true);
			int index = (int)category;
			// This relies on the grid's child order matching the enum values; index 0 shows the
			// level-up page and index 1 the skill page.
			SelectToggle(categoryGrid, index);

			levelUpObj.SetActive(index == 0);
			skillObj.SetActive(index == 1);

			switch (category)
			{
				case eGuildUpgrade.LEVEL_UP:
					SetDonateLabel();
					break;

				case eGuildUpgrade.SKILL:
					break;
			}

			mCategory = category;
		}

		void SetDonateLabel()
		{
			// Guild level is 1-based, so level 3 reads guildLevelData[2]. Example: expNextLevel
			// 500 against an exp of 2000 gives a bar value of 0.25.
			int nextLevelExp = DataManager.guildLevelData[mGuild.level - 1].exp;
			guildLevelLabel.text = Localization.GetTextFormat("UI_MIN_PER_MAX",
				mGuild.level, DataManager.guildLevelData.Length);
			guildExpLabel.text = Localization.GetTextFormat("UI_MIN_PER_MAX_PERCENT",
				mGuild.expNextLevel.ToString("#,##0"), nextLevelExp.ToString("#,##0"), (float)mGuild.expNextLevel / nextLevelExp);
			guildExpProgressBar.value = (float)mGuild.expNextLevel / nextLevelExp;

			int donateCount = this.donateCount;
			// The remaining count uses the unclamped count, while the price lookup is clamped to
			// the last row. With 5 price rows and 5 donations, remain is 0 and the price shown is
			// row 4's.
			int remainCount = DataManager.guildDonateGoldData.Length - this.donateCount;

			if (donateCount >= DataManager.guildDonateGoldData.Length)
				donateCount = DataManager.guildDonateGoldData.Length - 1;

			int goldValue = DataManager.guildDonateGoldData[donateCount].price;

			donateGoldValueLabel.text = 6.ToString("EXP+0");
			donateGoldLabel.text = goldValue.ToString("#,##0");
			donateGoldLabel.color = Avatar.Instance.gold < goldValue ? Color.red : Color.white;

			donateGemValueLabel.text = 200.ToString("EXP+0");
			donateGemLabel.text = 200.ToString("#,##0");
			// The gem price is the literal 200 here and in OnClick_DonateGem, so both must change
			// together.
			donateGemLabel.color = Avatar.Instance.gem < 200 ? Color.red : Color.white;

			donateCountLabel.text = Localization.GetTextFormat("UI_REMAIN_COUNT",
				remainCount, DataManager.guildDonateGoldData.Length);
		}

		public void GuildDonateRequest(eResourceType resType)
		{
			var request = new GuildDonateRequest();
			request.resType = resType;
			Network.Instance.SendPacketAsync<GuildDonateRequest, GuildDonateResponse>(request,
				(GuildDonateRequest _request, GuildDonateResponse response) =>
				{
					if (response.result)
					{
						// Gold, gem and guild are taken from the response, not computed locally,
						// so the labels match the server.
						Avatar.Instance.gold.value = response.gold;
						Avatar.Instance.gem.value = response.gem;

						mGuild = response.guild;

						int donateCount = 0;
						for (int i = 0; i < mGuild.members.Length; i++)
						{
							if (mGuild.members[i].uid == Avatar.Instance.uid)
							{
								donateCount = mGuild.members[i].donateCount;
								break;
							}
						}
						this.donateCount = donateCount;

						SetDonateLabel();
						// OnClick_CloseButton checks this flag to reload GuildUI once after
						// donating.
						this.isUpgrade = true;
						SystemMessageUI.Show(Localization.GetText("UI_DONATE_DONE"));
					}
					else
					{
						SystemMessageUI.Show(Localization.GetText("UI_CANT_DONATE_GOLD"));
					}
				});
		}

		public override void OnClick_CloseButton()
		{
			base.OnClick_CloseButton();

			if (isUpgrade)
			{
				GuildUI guildUi = TopFrameUI.current.GetCurrentMenu<GuildUI>();
				if (guildUi)
				{
					guildUi.SetGuild(Avatar.Instance.guildName, true);
				}
				isUpgrade = false;
			}
		}

		public void OnClick_DonateGold()
		{
			// This uses the same clamp as SetDonateLabel, so the price checked is the price shown.
			int i = donateCount >= DataManager.guildDonateGoldData.Length ? DataManager.guildDonateGoldData.Length - 1
				: donateCount;

			var nextLevelGoldData = DataManager.guildDonateGoldData[i];

			if (!Avatar.Instance.IsEnoughResource(eResourceType.Gold, nextLevelGoldData.price, true))
			{
				Close();
				return;
			}

			PopupMessageBox.Show(string.Empty,
				Localization.GetText("UI_QUESTION_DONATE_GOLD"),
				eMessageBoxType.OK_CANCEL, delegate ()
				{
					GuildDonateRequest(eResourceType.Gold);
				});
		}

		public void OnClick_DonateGem()
		{
			if (!Avatar.Instance.IsEnoughResource(eResourceType.Gem, 200, true))
				return;

			PopupMessageBox.Show(string.Empty,
				Localization.GetText("UI_QUESTION_DONATE_GEM"),
				eMessageBoxType.OK_CANCEL, delegate ()
				{
					GuildDonateRequest(eResourceType.Gem);
				});
		}
	}
}
