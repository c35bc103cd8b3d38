// The prefabs' part that placeholders can't guess: how many placeholders an array or list field gets, field by field, as
// the code that reads it needs; and the buttons that a prefab wires to its UI's click handlers.
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace GameStart
{
	static class Prefabs
	{
		public static void Apply ()
		{
			Placeholders.Created = BuildingParts;
			Placeholders.Filled = c =>
			{
				// A quest slot's receive mark is the button that claims the reward (shown when the quest is done).
				if (c is TalvoVia.UIQuestSlot questSlot) questSlot.receiveSprite.name = "QuestReceiveRequest";
				GuildButtonNames (c);
				WireClickHandlers (c);
				GuildParts (c);
				if (c is TalvoVia.TitleUI title) TitleParts (title);
				if (c is TalvoVia.PopupOption option) OptionTabs (option);
				if (c is TalvoVia.PlayerCreationUI creation) foreach (UIToggle t in creation.raceToggles) t.group = 1306;
				// The building popup's price button confirms the upgrade or purchase that its code puts on the feature button.
				if (c is TalvoVia.PopupBuildingManagement building)
					EventDelegate.Add (building.priceButton.onClick, new EventDelegate (() => EventDelegate.Execute (UIButton.current.GetComponentInParent<TalvoVia.PopupBuildingManagement> ().featureButton.onClick)));
				// The portal map's AR view (its second mode, shown when a portal is tapped) holds the place's parts and its buttons.
				if (c is TalvoVia.PortalMapUI map)
					foreach (Component part in new Component[] { map.arPlaceNameLabel, map.arDebugTextLabel, map.arPlaceFarObj.transform, map.arPlacePhotoTexture, map.arBattleStartButton, map.transform.Find ("ARViewClose") })
						part.transform.SetParent (map.modeWidgets[1].transform, false);
				if (c is TalvoVia.QuestUI quest) CategoryTab (quest.categoryGrid, quest.categoryObj);
				if (c is TalvoVia.RankingUI ranking) CategoryTab (ranking.categoryGrid, ranking.categoryObj);
				if (c is TalvoVia.TopFrameUI top) ResourceRows (top);
				if (c is TalvoVia.HeroInfoUI heroInfo) HeroInfoTabs (heroInfo);
				if (c is TalvoVia.UIHeroList heroList) HeroListCells (heroList);
				if (c is TalvoVia.HeroFormationUI formation) CategoryTab (formation.locationGrid, formation.locationObj);
				if (c is TalvoVia.CampaignUI campaign) CampaignStages (campaign);
				if (c is TalvoVia.BattleUI battle) BattleHeroSlots (battle);
				if (c is TalvoVia.UIBattleInfoHUD info) BattleInfoTexts (info);
				ArenaAndTombParts (c);
				// A hero view's class icon sits in a frame of its own, which the view shows and hides.
				if (c is TalvoVia.UIHeroView hv && hv.classSprite != null && hv.classSprite.transform.parent == hv.transform)
					hv.classSprite.transform.SetParent (Child (hv.gameObject, "classFrame").transform, false);
				if (c is TalvoVia.ShopUI shop) ShopRows (shop);
				if (c is TalvoVia.UICommandBar bar) bar.gameObject.AddComponent<CommandNames> ();
				if (c is TalvoVia.PopupShopItemPurchase purchase) PurchaseButtons (purchase);
				if (c is TalvoVia.PopupHeroHireResult hire) HireResultButtons (hire);
				if (c is TalvoVia.MagicUI magic) MagicSlots (magic);
				if (c is TalvoVia.BattleUI battleMagic) BattleMagicSlots (battleMagic);
				if (c is TalvoVia.MailUI mail) MailParts (mail);
				if (c is TalvoVia.EveryplayUI recording) RecordingMenu (recording);
				if (c is TalvoVia.RaidOpponentSelectUI raid) RaidOpponentParts (raid);
				if (c is TalvoVia.BattleResultUI result) LootRows (result);
				// The defence result's enemy slots are widgets (their list fades them in).
				if (c is TalvoVia.BattleResultUI defenceResult) defenceResult.defenceEnemySlot.AddComponent<UIWidget> ();
				if (c is TalvoVia.UIStageProfile profile) for (int i = 0; i < 3; i++) Child (profile.starTable.gameObject, "Star" + i);
			};
			Placeholders.Counts["UIRaidReportSlot.starSprites"] = 3;
			Placeholders.Counts["UIRaidReportSlot.resultObjs"] = 2;
			Placeholders.Counts["RaidOpponentSelectUI.playerInfos"] = 2;
			Placeholders.Counts["BattleResultUI.lootResources"] = 3;
			Placeholders.Counts["CampaignUI.capters"] = 1;
			Placeholders.Counts["CampaignUI.campaignRewards"] = 3;
			Placeholders.Counts["UIStageSlot.stageRewards"] = 3;
			Placeholders.Counts["PortalMapUI.modeWidgets"] = 2;
			Placeholders.Counts["BattleUI.tables"] = 2;
			Placeholders.Counts["BattleUI.playerInfo"] = 2;
			Placeholders.Counts["BattleUI.starSprites"] = 3;
			Placeholders.Counts["BattleUI.defenceStarSprites"] = 3;
			Placeholders.Counts["UIBattleHeroSlot.slotObjs"] = 2;
			Placeholders.Counts["BattleResultUI.starSprites"] = 3;
			Placeholders.AnimatorController = ModelController;
			Placeholders.Counts["TopFrameUI.resourceInfo"] = 5;
			Placeholders.Counts["UIFormationSlot.aidHeroViews"] = 2;
			Placeholders.Counts["UIShopItemView.descLabels"] = 3;
			Placeholders.Counts["UIShopItemView.salePriceLabels"] = 2;
			Placeholders.Counts["UIShopItemView.heroGradeSprites"] = 2;
			Placeholders.Counts["UIShopItemView.heroGradeLabels"] = 2;
			Placeholders.Counts["PopupHeroHireResult.purchaseButtons"] = 2;
			Placeholders.Counts["PopupHeroHireResult.shopItemViews"] = 2;
			Placeholders.Counts["PopupHeroHireResult.heroSlotTargets"] = 3;
			Placeholders.Counts["HeroGachaEffectControl.gradeEffects"] = 5;
			Placeholders.Counts["ArenaBattleResultUI.resultObjs"] = 4;
			Placeholders.Counts["PlayerCreationUI.raceToggles"] = 3;
			Placeholders.Counts["PopupBuildingManagement.descLabels"] = 3;
			Placeholders.Counts["PopupOption.tabs"] = 3;
			Placeholders.Counts["OtherTownUI.playerProfiles"] = 2;
			Placeholders.Counts["OtherTownUI.trophyLabels"] = 2;
			Placeholders.Counts["ProductionStorage.progress"] = 4;
		}

		/// <summary>
		/// The models' animator controller (characters and buildings): the battle's idle, attack, skill, spawn, stun and death
		/// states and the siege-mode ones, entered by the triggers and bools the game sets. The attack clip sends the attack
		/// event (hit from the model itself, full power) halfway, the skill clip its one skill event, the spawn clip the
		/// spawn event; attack, skill and spawn go back to idle at their end. An override controller, as the game's models
		/// have, over these clips.
		/// </summary>
		static RuntimeAnimatorController ModelController ()
		{
			const string battle = "Base Layer.BATTLE.", siege = "Base Layer.BATTLE-SIEGEMODE.";
			var c = new RuntimeAnimatorController ();
			void State (string path, string tag, string clip, string next = null, string evt = null)
			{
				c.states.Add (new AnimatorState { path = path, tag = tag, clip = clip, next = next });
				var a = new AnimationClip { name = clip };
				if (evt != null) a.events = new[] { new AnimationEvent { functionName = evt, time = Animator.ClipLength * 0.5f } };
				c.animationClips = c.animationClips.Append (a).ToArray ();
			}
			void On (string parameter, string state, bool value = true) { c.transitions.Add (new AnimatorTransition { parameter = parameter, state = state, value = value }); }
			State (battle + "IDLE", "IDLE", "Idle");
			State (battle + "ATTACK", "ATTACK", "Attack", battle + "IDLE", "OnAttack");
			State (battle + "SKILL.SKILL", "SKILL", "Skill", battle + "IDLE", "OnSkill");
			State (battle + "SKILL.SKILL_LOOP", "SKILL", "SkillLoop");
			State (battle + "SPAWN", "SPAWN", "Spawn", battle + "IDLE", "OnSpawn");
			State (battle + "STUN", null, "Stun");
			State (battle + "DEATH", "DEATH", "Death");
			State (siege + "SIEGE_IDLE", "IDLE", "SiegeIdle");
			State (siege + "SIEGE_STUN", null, "SiegeStun");
			State (siege + "SIEGE_DEATH", "DEATH", "SiegeDeath");
			On ("AttackTrigger", battle + "ATTACK");
			On ("SkillTrigger", battle + "SKILL.SKILL");
			On ("IdleTrigger", battle + "IDLE");
			On ("RebirthTrigger", battle + "IDLE");
			On ("SkillLoop", battle + "SKILL.SKILL_LOOP");
			On ("SkillLoop", battle + "IDLE", false);
			On ("SiegeMode", siege + "SIEGE_IDLE");
			On ("SiegeMode", battle + "IDLE", false);
			return new AnimatorOverrideController (c);
		}

		/// <summary> The top frame's resource table holds a row per resource (scroll, candy, relic, gold, gem) with its label. </summary>
		/// <summary>
		/// The title's login providers sit in their table inside the login part, and its start button in the start part; both
		/// parts are hidden until the title shows them.
		/// </summary>
		static void TitleParts (TalvoVia.TitleUI ui)
		{
			ui.providerTable.transform.SetParent (ui.loginObj.transform, false);
			foreach (UIButton b in new[] { ui.facebookButton, ui.kakaoButton, ui.googleButton, ui.gameCenterButton, ui.guestButton })
				b.transform.SetParent (ui.providerTable.transform, false);
			ui.transform.Find ("GameStartButton").SetParent (ui.gameStartObj.transform, false);
			ui.loginObj.SetActive (false);
			ui.gameStartObj.SetActive (false);
		}

		static void ResourceRows (TalvoVia.TopFrameUI top)
		{
			string[] names = { "Scroll", "Candy", "Relic", "Gold", "Gem" };
			for (int i = 0; i < names.Length; i++)
				top.resourceInfo[i].label.transform.SetParent (Child (top.resourceTable.gameObject, names[i]).transform, false);
		}

		/// <summary>
		/// The campaign's chapter map has a point per stage; the stage entries (grid and map) are toggles that select the stage
		/// on the campaign UI they are under.
		/// </summary>
		static void CampaignStages (TalvoVia.CampaignUI ui)
		{
			for (int i = 0; i < ui.capters.Length; i++)
				for (int s = 0; s < TalvoVia.CampaignUI.GetStageCount (i); s++) Child (ui.capters[i].gameObject, "Stage" + s);
			StageToggle (ui.stagePrefab, t => t.GetComponentInParent<TalvoVia.CampaignUI> ().OnClick_StageSelect ());
			StageToggle (ui.stageMapPrefab, t => t.GetComponentInParent<TalvoVia.CampaignUI> ().OnClick_StageMapSelect ());
		}

		/// <summary>
		/// The battle bar's hero grid starts with its template slot, whose button calls the battle UI's OnClickHeroSlot.
		/// </summary>
		static void BattleHeroSlots (TalvoVia.BattleUI ui)
		{
			ui.myHeroObj.transform.SetParent (ui.myHeroGrid.transform, false);
			var slot = ui.myHeroObj.AddComponent<TalvoVia.UIBattleHeroSlot> ();
			EventDelegate.Add (slot.button.onClick, new EventDelegate (() => UIButton.current.GetComponentInParent<TalvoVia.BattleUI> ().OnClickHeroSlot ()));
		}

		/// <summary>
		/// The arena's and the tomb raid's lists: each template slot is the first child of its grid or table (reused as entry 0),
		/// with the parts its code reads (a slot's widget, a difficulty's toggle and two labels, a tier's item view).
		/// </summary>
		static void ArenaAndTombParts (Component c)
		{
			switch (c)
			{
			case TalvoVia.ArenaUI ui:
				Under (ui.listSlot, ui.listGrid).AddComponent<UIWidget> ();
				ui.listSlot.AddComponent<TalvoVia.UIArenaOpponentSlot> ();
				break;
			case TalvoVia.PopupArenaOpponentDetail ui: Under (ui.heroSlot.gameObject, ui.heroGrid); break;
			case TalvoVia.PopupArenaTierReward ui: Child (Under (ui.rewardSlot.gameObject, ui.rewardGrid), "item").AddComponent<TalvoVia.UIItemView> (); break;
			case TalvoVia.TombRaidUI ui:
				Under (ui.difficultyObj, ui.difficultyGrid).AddComponent<UIToggle> ().group = 1;
				Child (ui.difficultyObj, "name").AddComponent<UILabel> ();
				Child (ui.difficultyObj, "desc").AddComponent<UILabel> ();
				Under (ui.myHeroObj, ui.myHeroesTable);
				Under (ui.tombHeroObj, ui.tombHeroesTable);
				Under (ui.stepObj, ui.stepGrid).AddComponent<TalvoVia.UITombStepSlot> ();
				break;
			case TalvoVia.PopupTombFormation ui: Under (ui.heroObj, ui.heroGrid); break;
			case TalvoVia.PopupTombCalculate ui: Under (ui.heroObj, ui.heroTable); break;
			case TalvoVia.PopupTombHeroInfo ui: Under (ui.heroObj, ui.heroTable); break;
			case TalvoVia.PopupSpecialShop ui: Under (ui.itemObj, ui.itemTable).AddComponent<TalvoVia.UISpecialShopItemView> (); break;
			}
		}

		/// <summary>
		/// The mail screen: its first category tab (a toggle of a group, with its label) is in the category grid, the tabs named
		/// Category0..; the first mail slot and the add-more row are in the mail grid; the report slots, copies of the hidden
		/// template, are named Report0.. and followed by their add-more row; both add-more rows page the open list; the
		/// empty-list text is on the empty-list mark.
		/// </summary>
		static void MailParts (TalvoVia.MailUI ui)
		{
			CategoryTab (ui.categoryGrid, ui.categoryObj);
			ui.categoryGrid.gameObject.AddComponent<RowNames> ().prefix = "Category";
			Under (ui.mailObj, ui.mailGrid).GetComponent<TalvoVia.UIMailSlot> ();
			Under (ui.mailAddObj, ui.mailGrid);
			ui.reportObj.GetComponent<TalvoVia.UIRaidReportSlot> ();
			ui.reportObj.SetActive (false);
			var reportRows = ui.reportGrid.gameObject.AddComponent<RowNames> ();
			reportRows.prefix = "Report";
			reportRows.addRow = Under (ui.reportAddObj, ui.reportGrid);
			ui.reportAddObj.GetComponent<UIButton> ().onClick.AddRange (ui.mailAddObj.GetComponent<UIButton> ().onClick);
			ui.emptyListLabel.transform.SetParent (ui.emptyListObj.transform, false);
		}

		/// <summary>
		/// The ranking raid screen: the player's panel (Me) and the opponent's (Opponent) hold their parts, each hero grid starting
		/// with its template slot; the opponent's panel has the stakes and the challenge button; the list's rows (copies of
		/// the template, a widget) are named Row0.. .
		/// </summary>
		static void RaidOpponentParts (TalvoVia.RaidOpponentSelectUI ui)
		{
			for (int i = 0; i < ui.playerInfos.Length; i++)
			{
				TalvoVia.RaidOpponentSelectUI.PlayerInfo info = ui.playerInfos[i];
				info.gameObject.name = i == 0 ? "Me" : "Opponent";
				foreach (Component part in new Component[] { info.profile, info.rankLabel, info.trophyLabel, info.heroGrid })
					part.transform.SetParent (info.gameObject.transform, false);
				Under (info.heroSlot.gameObject, info.heroGrid);
			}
			foreach (Component part in new Component[] { ui.rewardTrophyLabel, ui.rewardCandyLabel, ui.challengeButton, ui.remainChallengeCountLabel })
				part.transform.SetParent (ui.playerInfos[1].gameObject.transform, false);
			ui.listGrid.transform.SetParent (ui.listObj.transform, false);
			ui.listSlot.AddComponent<UIWidget> ();
			ui.listGrid.gameObject.AddComponent<RowNames> ().prefix = "Row";
		}

		/// <summary>
		/// The recording menu: its sprite holds the table of the start, share, edit and save buttons (the menu and stop buttons
		/// stay outside). The face-cam toggle is turned by its handler alone, not by its own click.
		/// </summary>
		static void RecordingMenu (TalvoVia.EveryplayUI ui)
		{
			ui.menuTable.transform.SetParent (ui.menuSprite.transform, false);
			foreach (UIButton b in new[] { ui.startRecordingButton, ui.shareVideoButton, ui.editVideoButton, ui.saveVideoButton })
				b.transform.SetParent (ui.menuTable.transform, false);
			ui.faceCamToggleButton.enabled = false;
		}

		/// <summary> The battle result's loot rows (gold, trophy, candy) are in its loot part, each with its amount's label. </summary>
		static void LootRows (TalvoVia.BattleResultUI ui)
		{
			string[] names = { "lootGold", "lootTrophy", "lootCandy" };
			for (int i = 0; i < ui.lootResources.Length; i++)
			{
				ui.lootResources[i].gameObject.name = names[i];
				ui.lootResources[i].gameObject.transform.SetParent (ui.lootingObj.transform, false);
				ui.lootResources[i].label.transform.SetParent (ui.lootResources[i].gameObject.transform, false);
			}
		}

		/// <summary>
		/// The guild screens. A button field named after a click handler (dropOutButton: OnClick_DropOut) is that handler's
		/// button. The guild UI's tab parts carry their tab UIs, and every slot its slot UI, all pointing at that guild UI; a
		/// template row is the first child of its table or grid, the rows named after their place (Member0, Guild0, Mark0...).
		/// </summary>
		static void GuildButtonNames (Component c)
		{
			if (!(c.GetType ().Namespace == "TalvoVia" && c.GetType ().Name.Contains ("Guild"))) return;
			foreach (MethodInfo m in c.GetType ().GetMethods (BindingFlags.Instance | BindingFlags.Public))
			{
				if (!m.Name.StartsWith ("OnClick") || m.GetParameters ().Length > 0) continue;
				string name = m.Name.Substring ("OnClick".Length).TrimStart ('_');
				string field = name == "Upgrade" && c is TalvoVia.GuildUI ? "guildUpgradeButton" : name == "GuildMark" && c is TalvoVia.GuildUI ? "guildMarkCollider" : name.Replace ("_", "") + "Button";
				FieldInfo f = c.GetType ().GetFields ().FirstOrDefault (x => string.Equals (x.Name, field, System.StringComparison.OrdinalIgnoreCase));
				if (f?.GetValue (c) is Component button && button.transform.parent == c.transform) button.name = name;
			}
		}

		static void GuildParts (Component c)
		{
			switch (c)
			{
			// Only the prefab itself: the guild UI placeholders made for the slots' guildUI fields are dropped below.
			case TalvoVia.GuildUI ui when ui.transform.parent == null:
				Tabs (ui.categoryObj, ui.categoryGrid, "Tab", 1301);
				// The guild's own view: its card, member and applicant lists and its buttons.
				foreach (Component part in new Component[] { ui.guildSlot, ui.scrollView, ui.waitScrollView, ui.initButton, ui.settingButton, ui.waitListButton,
					ui.memberButton, ui.rankingButton, ui.guildUpgradeButton, ui.guildJoinButton, ui.guildNoticeButton, ui.guildMarkCollider })
					part.transform.SetParent (ui.guildObj.transform, false);
				ui.guildMemberObj.transform.SetParent (ui.scrollView.transform, false);
				ui.guildTempMemberObj.transform.SetParent (ui.waitScrollView.transform, false);
				ui.memberTable.transform.SetParent (ui.guildMemberObj.transform, false);
				ui.waitMemberTable.transform.SetParent (ui.guildTempMemberObj.transform, false);
				MemberRows (ui, ui.memberObj, ui.memberTable, "Member");
				MemberRows (ui, ui.waitMemberObj, ui.waitMemberTable, "Wait");
				InGuild (ui.guildSlot, ui);
				ui.guildSlot.transform.Find ("GuildInfo").gameObject.SetActive (false);
				ui.guildSlot.transform.Find ("JoinRequest").gameObject.SetActive (false);
				var join = ui.joinObj.AddComponent<TalvoVia.UIGuildJoin> ();
				InGuild (join, ui);
				InGuild (join.waitGuildSlot, ui);
				GuildRows (ui, join.guildObj, join.guildTable);
				var search = ui.searchObj.AddComponent<TalvoVia.UIGuildSearch> ();
				InGuild (search, ui);
				GuildRows (ui, search.guildObj, search.guildTable);
				InGuild (ui.createObj.AddComponent<TalvoVia.UIGuildCreate> (), ui);
				break;
			case TalvoVia.UIGuildJoin ui:
				foreach (Transform t in new[] { ui.scrollView.transform, ui.guildTable.transform, ui.transform.Find ("Refresh"), ui.addObj.transform })
					t.SetParent (ui.recommendObj.transform, false);
				foreach (Transform t in new[] { ui.waitGuildSlot.transform, ui.requestTimeLabel.transform, ui.transform.Find ("JoinCancel") })
					t.SetParent (ui.waitObj.transform, false);
				break;
			case TalvoVia.PopupGuildUpgrade ui: Tabs (ui.categoryObj, ui.categoryGrid, "UpgradeTab", 1302); break;
			case TalvoVia.PopupGuildSetting ui: ui.joinRoleToggle.group = ui.joinRoleAppToggle.group = 1305; break;
			case TalvoVia.PopupGuildMark ui:
				MarkToggles (ui.markObj, ui.markGrid, "Mark", 1303);
				MarkToggles (ui.bgObj, ui.bgGrid, "Bg", 1304);
				break;
			}
		}

		/// <summary> Points a slot (or a tab part) at the guild UI, dropping the placeholder guild UI it was given. </summary>
		static void InGuild (Component part, TalvoVia.GuildUI ui)
		{
			FieldInfo f = part.GetType ().GetField ("guildUI");
			if (f.GetValue (part) is TalvoVia.GuildUI stray && stray != ui) Object.DestroyImmediate (stray.gameObject);
			f.SetValue (part, ui);
		}

		static void Tabs (GameObject template, UIGrid grid, string prefix, int group)
		{
			Under (template, grid).AddComponent<UIToggle> ().group = group;
			Child (template, "label").AddComponent<UILabel> ();
			Child (template, "labelOn").AddComponent<UILabel> ();
			grid.gameObject.AddComponent<RowNames> ().prefix = prefix;
		}

		/// <summary> A member's row has its member buttons, an applicant's row its approve and turn-down buttons (both visit the town). </summary>
		static void MemberRows (TalvoVia.GuildUI ui, GameObject template, UITable table, string prefix)
		{
			var slot = Under (template, table).AddComponent<TalvoVia.UIGuildMemberSlot> ();
			InGuild (slot, ui);
			bool applicant = prefix == "Wait";
			foreach (Component part in new Component[] { slot.dropOutButton, slot.dropOutLabel, slot.impeachButton, slot.rankUpButton, slot.rankDownButton, slot.delegateButton })
				part.gameObject.SetActive (!applicant);
			foreach (Component part in new Component[] { slot.okButton, slot.cancelButton, slot.requestTimeLabel })
				part.gameObject.SetActive (applicant);
			table.gameObject.AddComponent<RowNames> ().prefix = prefix;
		}

		static void GuildRows (TalvoVia.GuildUI ui, GameObject template, UITable table)
		{
			InGuild (Under (template, table).AddComponent<TalvoVia.UIGuildSlot> (), ui);
			table.gameObject.AddComponent<RowNames> ().prefix = "Guild";
		}

		/// <summary>
		/// The emblem's five icons or backgrounds (the template first): toggles of a group, the first one on; a choice the player
		/// taps tells the popup (the popup's own selection as it opens does not).
		/// </summary>
		static void MarkToggles (GameObject template, UIGrid grid, string prefix, int group)
		{
			for (int i = 0; i < 5; i++)
			{
				GameObject choice = i == 0 ? Under (template, grid) : Child (grid.gameObject, prefix + i);
				choice.AddComponent<UISprite> ();
				var toggle = choice.AddComponent<UIToggle> ();
				toggle.group = group;
				toggle.Set (i == 0, false);
				EventDelegate.Add (toggle.onChange, new EventDelegate (() =>
				{
					if (UICamera.isOverUI) UIToggle.current.GetComponentInParent<TalvoVia.PopupGuildMark> ().OnChange_GuildMark ();
				}));
			}
			grid.gameObject.AddComponent<RowNames> ().prefix = prefix;
		}

		static GameObject Under (GameObject template, Component parent)
		{
			template.transform.SetParent (parent.transform, false);
			return template;
		}

		/// <summary>
		/// The shop's tab template is a toggle of its own group with its name and count labels, its row template is a shop
		/// item view (both templates hidden); tabs and rows are named after their place (Tab0, Item0...).
		/// </summary>
		static void ShopRows (TalvoVia.ShopUI ui)
		{
			Child (ui.subCategoryObj, "nameLabel").AddComponent<UILabel> ();
			Child (ui.subCategoryObj, "countLabel").AddComponent<UILabel> ();
			ui.subCategoryObj.AddComponent<UIToggle> ().group = 12;
			ui.itemObj.GetComponent<TalvoVia.UIShopItemView> ();
			ui.subCategoryObj.SetActive (false);
			ui.itemObj.SetActive (false);
			ui.subCategoryGrid.gameObject.AddComponent<RowNames> ().prefix = "Tab";
			ui.itemGrid.gameObject.AddComponent<RowNames> ().prefix = "Item";
		}

		/// <summary> The purchase popup's pay button (money) and purchase button (resources) are in their panels and buy the item. </summary>
		static void PurchaseButtons (TalvoVia.PopupShopItemPurchase popup)
		{
			popup.payButton.transform.SetParent (popup.payObj.transform, false);
			popup.purchaseButton.transform.SetParent (popup.purchaseObj.transform, false);
			EventDelegate.Add (popup.payButton.onClick, new EventDelegate (() => UIButton.current.GetComponentInParent<TalvoVia.PopupShopItemPurchase> ().OnClick_Purchase ()));
		}

		/// <summary> The hire result's buy-again buttons call its purchase handler. </summary>
		static void HireResultButtons (TalvoVia.PopupHeroHireResult popup)
		{
			foreach (UIButton b in popup.purchaseButtons)
				EventDelegate.Add (b.onClick, new EventDelegate (() => UIButton.current.GetComponentInParent<TalvoVia.PopupHeroHireResult> ().OnClick_Purchase ()));
		}

		/// <summary>
		/// The magic screen's first category tab (a toggle of the shop tabs' group, with its label) is in the category grid,
		/// and the first equip slot and magic list slot are in their grids; the upgrade and cast parts are in their panels, the
		/// instant price and button in theirs; the grids' slots are named after their place.
		/// </summary>
		static void MagicSlots (TalvoVia.MagicUI ui)
		{
			ui.categoryObj.transform.SetParent (ui.categoryGrid.transform, false);
			Child (ui.categoryObj, "label").AddComponent<UILabel> ();
			ui.categoryObj.AddComponent<UIToggle> ().group = 12;
			ui.castMagicSlot.transform.SetParent (ui.castMagicGrid.transform, false);
			ui.magicListSlot.transform.SetParent (ui.magicListGrid.transform, false);
			foreach (Component part in new Component[] { ui.upgradeMagicSlot, ui.upgradeMagicGrid, ui.currentMagicTable, ui.nextMagicTable, ui.transform.Find ("MagicUpgrade") })
				part.transform.SetParent (ui.upgradeObj.transform, false);
			foreach (Component part in new Component[] { ui.castCountLabel, ui.castMagicGrid, ui.magicListGrid, ui.selectObj.transform, ui.instantObj.transform })
				part.transform.SetParent (ui.castObj.transform, false);
			foreach (Component part in new Component[] { ui.instantPriceLabel, ui.castTimeLabel, ui.transform.Find ("Instant") })
				part.transform.SetParent (ui.instantObj.transform, false);
			ui.upgradeMagicGrid.gameObject.AddComponent<RowNames> ().prefix = "Magic";
			ui.magicListGrid.gameObject.AddComponent<RowNames> ().prefix = "Magic";
			ui.castMagicGrid.gameObject.AddComponent<RowNames> ().prefix = "Slot";
		}

		/// <summary>
		/// The battle bar's magic table, in its panel, starts with its template slot (copied for the others): a magic's icon, a
		/// toggle with its level label; a click on it (after the toggle turned) tells the battle UI the magic chosen
		/// (OnClick_PlayerMagic). The slots are named Magic0.. .
		/// </summary>
		static void BattleMagicSlots (TalvoVia.BattleUI ui)
		{
			ui.magicTable.transform.SetParent (ui.playerMagicObj.transform, false);
			ui.magicTable.gameObject.AddComponent<RowNames> ().prefix = "Magic";
			ui.magicObj.AddComponent<UISprite> ();
			ui.magicObj.AddComponent<BoxCollider2D> ();
			Child (ui.magicObj, "levelLabel").AddComponent<UILabel> ();
			ui.magicObj.AddComponent<UIToggle> ();
			var click = ui.magicObj.AddComponent<UIEventTrigger> ();
			EventDelegate.Add (click.onClick, new EventDelegate (() => UIEventTrigger.current.GetComponentInParent<TalvoVia.BattleUI> ().OnClick_PlayerMagic ()));
			ui.magicObj.transform.SetParent (ui.magicTable.transform, false);
		}

		/// <summary>
		/// A building's placement grid with its four arrows (z-, z+, x-, x+) and its attack ranges (minimum, maximum) are the
		/// children of their prefabs.
		/// </summary>
		static void BuildingParts (GameObject go)
		{
			if (go.name.StartsWith ("GridArrows_"))
			{
				Child (go, "Grid");
				GameObject arrows = Child (go, "Arrows");
				foreach (string arrow in new[] { "ZMinus", "ZPlus", "XMinus", "XPlus" }) Child (arrows, arrow);
			}
			else if (go.name == "AttackRange")
			{
				Child (go, "Min");
				Child (go, "Max");
			}
		}

		/// <summary> The command bar's buttons are named after what they show (Info, Upgrade...), so a click can tell them apart. </summary>
		sealed class CommandNames : MonoBehaviour
		{
			void LateUpdate ()
			{
				for (int i = 0; i < transform.childCount; i++)
				{
					// (GetComponents: GetComponent would give any placeholder child one.)
					var item = transform.GetChild (i).GetComponents<TalvoVia.UICommandItem> ().FirstOrDefault ();
					if (item != null && item.nameLabel != null) item.name = string.IsNullOrEmpty (item.nameLabel.text) ? "Command" + i : item.nameLabel.text;
				}
			}
		}

		/// <summary> Names the children of a grid after their place (prefix and index), so the copies of a template differ; its add-more row keeps its name. </summary>
		sealed class RowNames : MonoBehaviour
		{
			public string prefix;
			internal GameObject addRow;

			void LateUpdate ()
			{
				for (int i = 0, n = 0; i < transform.childCount; i++)
					if (transform.GetChild (i).gameObject != addRow) transform.GetChild (i).name = prefix + n++;
			}
		}

		/// <summary> The texts of the numbers that pop over a unit in battle (a missing text id shows as itself). </summary>
		static void BattleInfoTexts (TalvoVia.UIBattleInfoHUD hud)
		{
			hud.normalAttackSetting.localization = hud.normalDamagedSetting.localization = hud.skillSetting.localization = "{0}";
			hud.criticalAttackSetting.localization = hud.criticalDamagedSetting.localization = "{0}!";
			hud.healSetting.localization = "+{0}";
			hud.dodgeSetting.localization = "Miss";
		}

		static void StageToggle (GameObject prefab, System.Action<UIToggle> onChange)
		{
			prefab.AddComponent<TalvoVia.UIStageProfile> ();
			var toggle = prefab.AddComponent<UIToggle> ();
			EventDelegate.Add (toggle.onChange, new EventDelegate (() => onChange (UIToggle.current)));
		}

		/// <summary>
		/// The option popup's tabs, toggles of a group: the game settings (open first), the account links and the account info;
		/// its test button is the one that calls OnClick_TestOption.
		/// </summary>
		static void OptionTabs (TalvoVia.PopupOption option)
		{
			for (int i = 0; i < option.tabs.Length; i++)
			{
				option.tabs[i].toggle.group = 1307;
				option.tabs[i].toggle.Set (i == 0, false);
				option.tabs[i].contents.SetActive (i == 0);
			}
			foreach (UIToggle t in new[] { option.soundToggle, option.effectToggle, option.cameraRotationToggle })
				t.transform.SetParent (option.tabs[0].contents.transform, false);
			option.tabs[1].contents.AddComponent<TalvoVia.UIOptionAccount> ();
			option.tabs[2].contents.AddComponent<TalvoVia.UIOptionInfo> ();
			option.m_TestOptionButtonObj = option.transform.Find ("TestOption").gameObject;
		}

		/// <summary> The hero screen's tabs (Info, Minion) show the panel of each. </summary>
		static void HeroInfoTabs (TalvoVia.HeroInfoUI ui)
		{
			CategoryTab (ui.categoryGrid, ui.categoryObj);
			ui.categoryObj.AddComponent<UISprite> ();
			ui.categoryObjectList = new[] { ui.uiHeroInfo.gameObject, ui.uiMinionInfo.gameObject };
		}

		/// <summary> A hero list shows 2 rows of 4 cells; a cell shows the hero's name and level, and its used and lock marks. </summary>
		static void HeroListCells (TalvoVia.UIHeroList list)
		{
			list.poolSize = new Int2 (4, 2);
			Object.DestroyImmediate (list.goCell);
			list.goCell = Child (list.gameObject, "Hero");
			var view = list.goCell.AddComponent<TalvoVia.UIHeroView> ();
			view.nameLabel = Child (list.goCell, "name").AddComponent<UILabel> ();
			view.levelLabel = Child (list.goCell, "level").AddComponent<UILabel> ();
			view.usedSprite = Child (list.goCell, "used").AddComponent<UISprite> ();
			view.lockSprite = Child (list.goCell, "lock").AddComponent<UISprite> ();
		}

		/// <summary> A list screen's category tab: the first of its grid, a toggle with its label. </summary>
		static void CategoryTab (UIGrid grid, GameObject tab)
		{
			tab.transform.SetParent (grid.transform, false);
			tab.AddComponent<UIToggle> ().group = 1;
			Child (tab, "label").AddComponent<UILabel> ();
		}

		static GameObject Child (GameObject parent, string name)
		{
			var go = new GameObject (name);
			go.transform.SetParent (parent.transform, false);
			return go;
		}

		/// <summary>
		/// A screen's own button (or toggle) for a click handler where the names differ: the one its code shows, hides or enables
		/// around that handler. Empty: the code puts the handler on a button itself (the building popup's feature button).
		/// </summary>
		static readonly System.Collections.Generic.Dictionary<string, string> OwnButtons = new System.Collections.Generic.Dictionary<string, string>
		{
			["PopupBuildingManagement.SetBuildingLevel"] = "setLevelButton", ["PopupBuildingManagement.Upgrade"] = "", ["PopupBuildingManagement.Purchase"] = "",
			["PortalMapUI.BattleStart"] = "arBattleStartButton", ["UISpecialShopItemView.Slot"] = "purchaseButton", ["EveryplayUI.SaveRecFile"] = "saveVideoButton",
			["BattleResultUI.ReturnButton"] = "townReturnButton", ["ArenaBattleResultUI.ReturnButton"] = "townReturnButton",
			["HeroFormationUI.ActiveFormation"] = "formationActToggle", ["PlayerCreationUI.Finish"] = "selectButton", ["TombRaidUI.Formation"] = "teamButton",
			["BattleUI.Research"] = "changeButton", ["HeroInfoUI.ShowList"] = "showButton", ["PopupChestItemBox.ShowReward"] = "shoRewardButton",
			["UIMinionInfo.MinionLevelUp"] = "levelUpButton", ["UIMinionInfo.SkillLevelUp"] = "skillUpButton",
			["UIGuildJoin.AddSlot"] = "addObj", ["UIGuildSearch.AddSlot"] = "addObj", ["MailUI.AddSlot"] = "mailAddObj",
			["DefenceUI.NextStage"] = "nextButton", ["DefenceUI.PrevStage"] = "prevButton", ["GameOfThroneUI.NextStage"] = "nextButton", ["GameOfThroneUI.PrevStage"] = "prevButton",
		};

		/// <summary>
		/// A prefab's buttons call its UI's click handlers: each public OnClick method without parameters sits on the screen's own
		/// button for it (OnClick_OpenMenu: openMenuButton, OnClick_BattleStart: arBattleStartButton), else on a blank button
		/// named after it (OnClick_Lucia: "Lucia", OnClickGameStartButton: "GameStartButton"). A toggle turns before its handler runs.
		/// </summary>
		static void WireClickHandlers (Component owner)
		{
			foreach (MethodInfo m in owner.GetType ().GetMethods (BindingFlags.Instance | BindingFlags.Public))
			{
				if (!m.Name.StartsWith ("OnClick", System.StringComparison.OrdinalIgnoreCase) || m.GetParameters ().Length > 0 || m.DeclaringType.Assembly == typeof (UIButton).Assembly) continue;
				string name = m.Name.Substring ("OnClick".Length).TrimStart ('_');
				if (name.Length == 0) continue;
				// The screen's own button (or toggle): the field's placeholder of that name, with or without "Button" (any case),
				// or the one named in OwnButtons; else a new one.
				OwnButtons.TryGetValue (owner.GetType ().Name + "." + name, out string own);
				if (own == string.Empty) continue;
				Transform existing = owner.transform.Cast<Transform> ().FirstOrDefault (t => new[] { name, name + "Button", own }.Any (n => string.Equals (t.name, n, System.StringComparison.OrdinalIgnoreCase)));
				var button = existing != null ? existing.GetComponent<UIButton> () : (UIButton)Placeholders.Child (owner, name, typeof (UIButton));
				MethodInfo handler = m;
				System.Type type = owner.GetType ();
				// Run on the clicked copy's UI (an instance of the prefab), the first above the button that is clicked.
				EventDelegate.Add (button.onClick, new EventDelegate (() => handler.Invoke (UIButton.current.transform.parent.gameObject.GetComponentInParent (type), null)));
			}
		}
	}
}
