/*
 * Drives the battle-screen HUD for several battle modes. An Init method per mode sets which panels
 * are visible and binds labels to Battle values, OnBattleStarted switches the layout when combat
 * begins, and LateUpdate polls Battle.Instance every frame to refresh stars, destruction rate,
 * rage, hero skill cooldowns, lootable gold and keyboard or joystick shortcuts. Hero slots built
 * by SetMyHeroList are kept in mBattleHeroSlots, and their order is the index used both by the
 * shortcut keys and by OnDeployed's pick of the next hero. Choosing a hero to deploy clears the
 * magic selection held in TownMain.MagicIndex. A one-second coroutine renders the remaining time,
 * and the camera button cycles a follow camera across the player's own heroes.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using TalvoVia.C2S;
using UnityEngine;

namespace TalvoVia
{
	public class BattleUI : SceneUI
	{
		/// <summary>
		/// Widgets for one player panel. The Init methods treat playerInfo[0] as the attacking or
		/// local player and playerInfo[1] as the opponent.
		/// </summary>
		[System.Serializable]
		public class PlayerInfo
		{
			public GameObject gameObject;
			public UIPlayerProfile profile;
			public GameObject trophyObj;
			public UILabel trophyLabel;
			public UIArenaProfile arenaProfile;
		}

		/// <summary>
		/// Only tables[0] and tables[1] are used. They are flagged for reposition after every
		/// layout change, so a shorter array breaks each Init method.
		/// </summary>
		public UITable[] tables;

		public GameObject myGoldObj;
		public UILabel myGoldLabel;
		public UILabel AddGoldLabel;

		public PlayerInfo[] playerInfo;

		public GameObject campaignInfo;
		public UILabel stageNameLabel;

		public GameObject lootableGoldObj;
		public UIProgressBar lootableGoldProgressBar;
		public UILabel lootableGoldMaxLabel;

		public GameObject rankingBattleWinObj;
		public GameObject rankingBattleLoseObj;
		public UILabel rankingBattleWinTrophyLabel;
		public UILabel rankingBattleWinCandyLabel;
		public UILabel rankingBattleLoseTrophyLabel;

		public GameObject arenaWinObj;
		public UILabel arenaWinPointLabel;

		public GameObject monitoringBoard;
		public UILabel destroyRateLabel;
		public GameObject starObj;
		/// <summary>
		/// Non-defence stars. A star is revealed when Battle's star count reaches its position, so
		/// star n uses element n-1.
		/// </summary>
		public UISprite[] starSprites;
		public UIProgressBar destroyRateProgressBar;
		/// <summary>
		/// Defence mode reads exactly elements 0 to 2, which are driven by destruction rate and
		/// star count in LateUpdate.
		/// </summary>
		public UISprite[] defenceStarSprites;

		public UITable topTable;
		public UIButton exitButton;
		public UILabel exitLabel;

		public UILabel statusLabel;

		public UIButton changeButton;
		public UILabel changeCostLabel;

		public UISprite waveWaitCountSprite;

		public GameObject waveStartObj;
		public GameObject defenceWaveObj;
		public UILabel curWaveLabel;
		public UIProgressBar waveProgressBar;
		public UIToggle waveFirstToggle;
		public UIToggle waveLastToggle;
		
		public UISprite languageChallengerSprite;
		public UISprite languageChampionSprite;

		public UIGrid damageGrid;

		public GameObject totalDamageObj;
		public GameObject currentDamageObj;
		public UILabel totalDamageLabel;
		public UILabel currentDamageLabel;

		public GameObject throneStateObj;
		public UILabel throneValueLabel;
		public UILabel throneBuffLabel;

		public UIGrid enemyHeroGrid;
		public UISprite enemyHeroBackgroundSprite;
		public GameObject enemyHeroObj;
		
		public UIGrid myHeroGrid;
		public GameObject myHeroObj;
		
		public GameObject rageObj;
		public UIProgressBar rageProgressBar;
		public UILabel rageLabel;

		public UILabel cameraFollowLabel;
		public GameObject cameraFollowObj;

		public UIButton startButton;
		public GameObject bottomObj;

		public GameObject playerMagicObj;
		public GameObject magicObj;
		public UITable magicTable;

		/// <summary>
		/// Handle of the running UpdateTimer coroutine, or null when no timer is running. SetTimer
		/// uses it to stop an older timer first.
		/// </summary>
		Coroutine mTimerCoroutine;
		/// <summary>
		/// Filled in the same order as the heroes passed to SetMyHeroList. Shortcut indices and the
		/// next-to-deploy search both depend on that order.
		/// </summary>
		List<UIBattleHeroSlot> mBattleHeroSlots = new List<UIBattleHeroSlot>();
		/// <summary>
		/// Star count seen last frame. A star animation plays only when Battle's count differs from
		/// this value.
		/// </summary>
		int mStarNum;

		[System.NonSerialized]
		public bool isGoldBttale;

		/// <summary>
		/// Hides the follow-camera indicator until a follow starts, and gives both title sprites
		/// the atlas for the current language.
		/// </summary>
		void Awake()
		{
			cameraFollowObj.SetActive(false);
			UIAtlas languageAtlas = UIManager.Instance.GetLanguageAtlas();
			languageChallengerSprite.atlas = languageAtlas;
			languageChampionSprite.atlas = languageAtlas;
		}

		/// <summary>
		/// Polls battle state every frame instead of reacting to events, so every value shown here
		/// lags the simulation by at most one frame.
		/// </summary>
		void LateUpdate()
		{
			int starNum = Battle.Instance.GetStarNum();

			// Defence shows the remaining structure as a bar that empties as destruction rises,
			// for example rate 0.3 gives a bar value of 0.7.
			if (Battle.mode == eBattleMode.Defence)
			{
				float rate = Battle.Instance.destroyRate.currentValue;

				destroyRateProgressBar.value = 1f - rate;

				bool isStar50 = rate < 0.5f;
				bool isStar100 = rate < 1f;
				// Traced: rate 0.3 with 3 stars shows all three defence stars. Rate 0.7 with 2
				// stars hides the first and shows the second and third. Rate 1.0 hides all three.
				bool byHeroStar = isStar100 && ((isStar50 && starNum > 2) || (isStar50 == false && starNum > 1));

				defenceStarSprites[0].gameObject.SetActive(isStar50);
				defenceStarSprites[1].gameObject.SetActive(isStar100);
				defenceStarSprites[2].gameObject.SetActive(byHeroStar);
			}
			else if(mStarNum != starNum)
			{
				mStarNum = starNum;

				if (mStarNum > 0 && mStarNum <= starSprites.Length)
				{
					Transform starTransform = starSprites[mStarNum - 1].cachedTransform;

					starTransform.gameObject.SetActive(true);
					// Starts near zero scale so the tween to 1 over one second with OutBack
					// overshoots slightly before settling.
					starTransform.localScale = new Vector3(0.01f, 0.01f, 0.01f);
					starTransform.DOScale(1f, 1f).SetEase(Ease.OutBack);

					exitLabel.text = Localization.GetText("UI_BATTLE_EXIT_END_WAR");
				}
			}

			if (Battle.mode == eBattleMode.GameOfThrone)
			{
				float rate = Battle.Instance.destroyRate.currentValue;
				// Current damage is destruction rate times the buildings' max HP, truncated to
				// long. For example 200000 max HP at rate 0.25 shows "50,000".
				currentDamageLabel.text = ((long)(Battle.Instance.defenseBuildingsHPMax * rate)).ToString("#,##0");
			}

			if (Battle.Instance.isReplay == false)
			{
				// The rage pool is the offense side's in every mode except Defence. The meter is
				// scaled against a cap of 10, so 7.5 fills the bar to 0.75 and reads "7.5 / 10".
				float rage = Battle.mode != eBattleMode.Defence ? Battle.Instance.offenseRageCount : Battle.Instance.deffenseRageCount;

				rageProgressBar.value = rage / 10f;
				rageLabel.text = string.Format("{0:F1} / {1}", rage, 10);

				// Skill widgets update only once the battle has left the None and Ready states,
				// and only for slots whose hero is deployed and has an active skill.
				if (Battle.Instance.status != eBattleStatus.None
					&& Battle.Instance.status != eBattleStatus.Ready)
				{
					for (int i = 0, max = mBattleHeroSlots.Count; i < max; i++)
					{
						UIBattleHeroSlot heroSlot = mBattleHeroSlots[i];

						if (heroSlot.isDeployed && heroSlot.deployedHero != null && heroSlot.deployedHero.activeSkill != null)
						{
							bool isSkillCoolTime = heroSlot.deployedHero.activeSkill.remainCooldownTime > 0f;

							if (isSkillCoolTime)
							{
								// The fill shows the fraction of cooldown still left. For example
								// 3.2 seconds remaining of 8 gives 0.4.
								heroSlot.skillCooltimeSprite.fillAmount = heroSlot.deployedHero.activeSkill.remainCooldownTime / heroSlot.deployedHero.activeSkill.totalCooldownTime;

								// Above one second the label rounds up to whole seconds, so 3.2
								// shows "4". Below that it shows one decimal, so 0.63 shows "0.6".
								if (heroSlot.deployedHero.activeSkill.remainCooldownTime > 1f)
								{
									heroSlot.skillCooltimeLabel.text = Mathf.CeilToInt(heroSlot.deployedHero.activeSkill.remainCooldownTime).ToString();
								}
								else
								{
									heroSlot.skillCooltimeLabel.text = string.Format("{0:F1}", heroSlot.deployedHero.activeSkill.remainCooldownTime);
								}
							}
							else
							{
								heroSlot.skillCooltimeSprite.fillAmount = 0f;
								heroSlot.skillCooltimeLabel.text = string.Empty;
							}

							// Faint, knockback, silence or charm each block the skill. Each raises
							// its own overlay independently of the cooldown overlay.
							bool isSkillRestrict = heroSlot.deployedHero.faint
								|| heroSlot.deployedHero.knockBack
								|| heroSlot.deployedHero.HasBuff(eSkillFunction.ActiveSkill_Silence)
								|| heroSlot.deployedHero.HasBuff(eSkillFunction.Charm);

							heroSlot.skillCooltimeIconSprite.cachedGameObject.SetActive(isSkillCoolTime);
							heroSlot.skillRestrictSprite.cachedGameObject.SetActive(isSkillRestrict);

							// The slot is marked usable only when no restriction or cooldown
							// applies, the hero is not returning home, and Battle's skill
							// condition check passes.
							heroSlot.OnSkill(isSkillRestrict == false && isSkillCoolTime == false
								&& heroSlot.deployedHero.comebackHome == false && Battle.Instance.CheckActiveSkillCondition(heroSlot.deployedHero, false, false));

							heroSlot.siegeModeSprite.cachedGameObject.SetActive(heroSlot.deployedHero.siegeMode);

							// The bullet label is written only while a limit exists. Without one
							// it keeps whatever text it had before.
							if (heroSlot.deployedHero.attackCountLimit.HasValue)
							{
								heroSlot.bulletLabel.text = Localization.GetTextFormat("UI_BULLET_NUM", heroSlot.deployedHero.attackCountLimit);
							}
						}
					}
				}
			}

			if (Battle.Instance.lootableGoldMax > 0)
			{
				// The bar moves halfway toward its target each frame, so a bar at 1.0 heading for
				// 0.5 reads 0.75, then 0.625. The label shows the remaining lootable amount.
				lootableGoldProgressBar.value = Mathf.Lerp(lootableGoldProgressBar.value, Battle.Instance.lootableGold.value / Battle.Instance.lootableGoldMax, 0.5f);
				lootableGoldMaxLabel.text = ((int)Battle.Instance.lootableGold.value).ToString("#,##0;#,##0");
			}

			if (Battle.Instance.isReplay == false)
			{
				// Keyboard keys fire on the press frame only. The joystick checks use GetKey, so
				// they fire every frame while held.
				if (startButton.gameObject.activeSelf && (Input.GetKeyDown(KeyCode.F8) || Input.GetKey(KeyCode.JoystickButton10)))
				{
					OnClick_Start();
				}

				// F1 to F5 map to hero slots 0 to 4. The else-if chain lets only one skill
				// shortcut act per frame.
				if (Input.GetKeyDown(KeyCode.F1) || Input.GetKey(KeyCode.JoystickButton0))
				{
					InvokeSkill(0);
				}

				else if (Input.GetKeyDown(KeyCode.F2) || Input.GetKey(KeyCode.JoystickButton1))
				{
					InvokeSkill(1);
				}

				else if (Input.GetKeyDown(KeyCode.F3) || Input.GetKey(KeyCode.JoystickButton2))
				{
					InvokeSkill(2);
				}

				else if (Input.GetKeyDown(KeyCode.F4) || Input.GetKey(KeyCode.JoystickButton3))
				{
					InvokeSkill(3);
				}

				else if (Input.GetKeyDown(KeyCode.F5) || Input.GetKey(KeyCode.JoystickButton5))
				{
					InvokeSkill(4);
				}
			}
			else
			{
				// In replays the shortcuts zoom the camera instead, with R zooming by -1 and F by
				// +1.
				if (Input.GetKeyDown(KeyCode.R) || Input.GetKey(KeyCode.JoystickButton4))
				{
					var control = RtsCamera.Instance.GetComponent<RtsCameraInputController>();
					control.OnZoomInOut(-1f);
				}
				else if (Input.GetKeyDown(KeyCode.F) || Input.GetKey(KeyCode.JoystickButton6))
				{
					var control = RtsCamera.Instance.GetComponent<RtsCameraInputController>();
					control.OnZoomInOut(1f);
				}
			}
		}

		/// <summary>
		/// Shortcut handler for slot index. An index past the slot count is ignored. A deployed
		/// hero whose skill is not already invoking casts it. An undeployed hero becomes the deploy
		/// selection.
		/// </summary>
		void InvokeSkill(int index)
		{
			if(index >= mBattleHeroSlots.Count)
				return;

			if (Battle.Instance.isReplay)
				return;

			UIBattleHeroSlot heroSlot = mBattleHeroSlots[index];

			if (heroSlot != null)
			{
				if (heroSlot.isDeployed)
				{
					Hero hero = CharacterManager.Instance.GetHero(heroSlot.uid);

					if (hero && hero.activeSkill != null && hero.activeSkill.isInvoking == false)
					{
						// Goes through ReplayManager when an instance exists, otherwise straight
						// to Battle. The click path does the same with false as the second
						// argument instead of true.
						if (ReplayManager.Instance != null)
						{
							ReplayManager.Instance.UseActiveSkill(heroSlot.uid, true);
						}
						else
						{
							Battle.Instance.InvokeActiveSkill(heroSlot.uid, true);
						}
					}

				}
				else
				{
					// Making a hero the deploy target clears any selected magic, so the two
					// selections do not stay active together.
					TownMain.DeployHeroIndex = heroSlot.uid;
					DeselectMagic();
				}
			}
		}

		/// <summary>
		/// Follows the deployed hero in the given slot. The index must be within mBattleHeroSlots,
		/// because there is no range check here.
		/// </summary>
		void FollowCamera(int index)
		{
			UIBattleHeroSlot heroSlot = mBattleHeroSlots[index];

			if (heroSlot != null && heroSlot.isDeployed)
			{
				Hero hero = CharacterManager.Instance.GetHero(heroSlot.uid);

				if (hero)
				{
					FollowCamera(hero);
				}
			}
		}

		/// <summary>
		/// Campaign layout shows gold, lootable gold, rage and stage info. The second player panel
		/// is shown without profile or trophy.
		/// </summary>
		public void InitCampaign(CampaignData campaignData)
		{
			myGoldObj.SetActive(true);
			lootableGoldObj.SetActive(true);
			rankingBattleWinObj.SetActive(false);
			rankingBattleLoseObj.SetActive(false);
			arenaWinObj.SetActive(false);
			rageObj.SetActive(true);
			monitoringBoard.SetActive(false);
			exitButton.gameObject.SetActive(true);
			changeButton.gameObject.SetActive(false);
			startButton.gameObject.SetActive(false);
			defenceWaveObj.gameObject.SetActive(false);
			campaignInfo.SetActive(true);
			playerMagicObj.SetActive(false);

			for (int i = 0; i < starSprites.Length; ++i)
			{
				starSprites[i].cachedGameObject.SetActive(false);
			}

			destroyRateProgressBar.gameObject.SetActive(false);

			playerInfo[0].gameObject.SetActive(true);
			// Profile, trophy and the later gold bindings all come from the local avatar, which is
			// always the attacker in campaign.
			playerInfo[0].profile.Init(Avatar.Instance, true);
			playerInfo[0].trophyObj.SetActive(true);
			playerInfo[0].trophyLabel.text = Localization.GetNumberText(Avatar.Instance.trophy);

			playerInfo[1].gameObject.SetActive(true);
			playerInfo[1].profile.gameObject.SetActive(false);
			playerInfo[1].trophyObj.SetActive(false);

			damageGrid.gameObject.SetActive(false);

			throneStateObj.SetActive(false);
			languageChallengerSprite.gameObject.SetActive(false);
			languageChampionSprite.gameObject.SetActive(false);
			
			languageChallengerSprite.MakePixelPerfect();
			languageChampionSprite.MakePixelPerfect();
			
			// Chapter and stage indices are zero-based in the data. For example chapter 0, stage 2
			// produces the title "1-3" followed by the stage name.
			int capterIndex = campaignData.capterIndex + 1;
			int stageIndex = campaignData.stageIndex + 1;

			stageNameLabel.text = Localization.GetTextFormat("{0}-{1} {2}", capterIndex, stageIndex, Localization.GetText(campaignData.id));

			// Binds Battle's gold counters to this screen's labels. Looted gold starts from the
			// avatar's current gold, and the lootable pool starts at the stage's gold reward.
			Battle.Instance.lootGold.uiLabel = myGoldLabel;
			Battle.Instance.lootGold.value = Avatar.Instance.gold.value;
			Battle.Instance.lootableGold.value = campaignData.gold;

			Battle.Instance.destroyRate.uiLabel = destroyRateLabel;

			lootableGoldMaxLabel.text = campaignData.gold.ToString("#,##0;#,##0");
			// The lootable bar starts full when the stage has any gold, and LateUpdate then eases
			// it down as gold is taken.
			lootableGoldProgressBar.value = campaignData.gold > 0 ? 1f : 0f;
			AddGoldLabel.gameObject.SetActive(Battle.mode == eBattleMode.Campaign);

			// Free storage is total capacity minus current gold, clamped at 0. For example
			// capacity 50000 with 48000 gold shows 2000 in green. Full storage shows 0 in red.
			int canGainGold = Mathf.Max(Avatar.Instance.capacityTotal - (int)Avatar.Instance.gold, 0);
			AddGoldLabel.text = string.Format(Localization.GetText("UI_GET_AVAILABLE_RESOURCE"), canGainGold.ToString("#,##0;#,##0"));
			AddGoldLabel.color = canGainGold < 1 ? Color.red : Color.green;

			exitLabel.text = Localization.GetText("UI_BATTLE_EXIT_READY");

			// Flags the NGUI tables for reposition so they re-lay out after the visibility changes
			// above.
			tables[0].repositionNow = true;
			tables[1].repositionNow = true;
			topTable.repositionNow = true;
		}

		/// <summary>
		/// Raid layout. Which extras appear depends on the response subtype: gold battles add gold
		/// and lootable panels and the change button, and ranking battles add trophy and candy
		/// reward panels.
		/// </summary>
		public void InitRaid(RaidBattleResponse raidInfo)
		{
			myGoldObj.SetActive(false);
			lootableGoldObj.SetActive(false);
			changeButton.gameObject.SetActive(false);
			rankingBattleWinObj.SetActive(false);
			rankingBattleLoseObj.SetActive(false);
			rageObj.SetActive(true);
			monitoringBoard.SetActive(false);
			exitButton.gameObject.SetActive(true);
			exitLabel.text = Localization.GetText("UI_BATTLE_EXIT_READY");
			startButton.gameObject.SetActive(false);
			defenceWaveObj.gameObject.SetActive(false);
			campaignInfo.SetActive(false);
			arenaWinObj.SetActive(false);
			playerMagicObj.SetActive(false);

			for (int i = 0; i < starSprites.Length; ++i)
			{
				starSprites[i].cachedGameObject.SetActive(false);
			}

			destroyRateProgressBar.gameObject.SetActive(false);

			Player attackPlayer = Avatar.Instance;
			int attackTrophy = (int)Avatar.Instance.trophy;

			// For a replay the attacker panel shows the recorded attacker and trophy instead of
			// the local avatar.
			if (raidInfo is RaidReplayResponse)
			{
				RaidReplayResponse replayResponse = (RaidReplayResponse)raidInfo;

				attackPlayer = Player.FromPacket(replayResponse.attacker);
				attackTrophy = replayResponse.attacker.trophy;
			}

			playerInfo[0].gameObject.SetActive(true);
			playerInfo[0].profile.Init(attackPlayer, true);
			playerInfo[0].trophyObj.SetActive(true);
			playerInfo[0].trophyLabel.text = Localization.GetNumberText(attackTrophy);

			playerInfo[1].gameObject.SetActive(true);
			playerInfo[1].profile.Init(raidInfo.playerInfo, true);
			playerInfo[1].trophyObj.SetActive(true);
			playerInfo[1].trophyLabel.text = Localization.GetNumberText(raidInfo.playerInfo.trophy);

			damageGrid.gameObject.SetActive(false);

			throneStateObj.SetActive(false);
			languageChallengerSprite.gameObject.SetActive(false);
			languageChampionSprite.gameObject.SetActive(false);

			languageChallengerSprite.MakePixelPerfect();
			languageChampionSprite.MakePixelPerfect();

			Battle.Instance.lootGold.uiLabel = myGoldLabel;
			// Sets the looted-gold counter at once to the avatar's gold, unlike campaign, which
			// assigns value.
			Battle.Instance.lootGold.SetValueImmadiate(Avatar.Instance.gold.value);

			Battle.Instance.destroyRate.uiLabel = destroyRateLabel;

			AddGoldLabel.gameObject.SetActive(Battle.mode == eBattleMode.Raid);

			int canGainGold = Mathf.Max(Avatar.Instance.capacityTotal - (int)Avatar.Instance.gold, 0);
			AddGoldLabel.text = string.Format(Localization.GetText("UI_GET_AVAILABLE_RESOURCE"), canGainGold.ToString("#,##0;#,##0"));
			AddGoldLabel.color = canGainGold < 1 ? Color.red : Color.green;

			if (raidInfo is RaidGoldBattleResponse)
			{
				// The flag is written only in the gold and ranking branches. Any other response
				// subtype leaves the previous value in place.
				isGoldBttale = true;
				myGoldObj.SetActive(true);
				// The change button is hidden during replays. Its cost is fixed at 100 and is
				// tinted as unavailable when the avatar holds less than 100 gold.
				changeButton.gameObject.SetActive(!Battle.Instance.isReplay);
				lootableGoldObj.SetActive(true);
				changeCostLabel.text = Localization.GetNumberText(100);
				changeCostLabel.color = (int)Avatar.Instance.gold < 100 ? Const.UI_LABEL_COLOR_UNABLE : Color.white;

				RaidGoldBattleResponse goldBattleResponse = (RaidGoldBattleResponse)raidInfo;

				lootableGoldMaxLabel.text = goldBattleResponse.lootableGold.ToString("#,##0;#,##0");
				lootableGoldProgressBar.value = goldBattleResponse.lootableGold > 0 ? 1f : 0f;
			}
			else if (raidInfo is RaidRankingBattleResponse)
			{
				isGoldBttale = false;
				rankingBattleWinObj.SetActive(true);
				rankingBattleLoseObj.SetActive(true);

				RaidRankingBattleResponse rankingBattleResponse = (RaidRankingBattleResponse)raidInfo;

				// The "+#;-#;0" format gives a sign to each non-zero value, so a reward of 25
				// shows "+25". Loss is negated first, so a loss of 12 shows "-12".
				rankingBattleWinTrophyLabel.text = rankingBattleResponse.rewardTrophy.ToString("+#;-#;0");
				rankingBattleWinCandyLabel.text = rankingBattleResponse.rewardCandy.ToString("+#;-#;0");
				rankingBattleLoseTrophyLabel.text = (-rankingBattleResponse.lossTrophy).ToString("+#;-#;0");
			}

			tables[0].repositionNow = true;
			tables[1].repositionNow = true;
			topTable.repositionNow = true;
			
			// Replays hide the whole bottom bar, including hero slots and controls.
			if (Battle.Instance.isReplay == true)
			{
				bottomObj.SetActive(false);
			}
		}

		/// <summary>
		/// Throne-battle layout. Both profiles are shown without trophies along with the challenger
		/// and champion titles and the total-damage panel. Stage and throne data come from
		/// GameMain.modeParams.
		/// </summary>
		public void InitGameOfThrone(Player player, long totalDamage)
		{
			myGoldObj.SetActive(false);
			lootableGoldObj.SetActive(false);
			changeButton.gameObject.SetActive(false);
			rankingBattleWinObj.SetActive(false);
			rankingBattleLoseObj.SetActive(false);
			rageObj.SetActive(true);
			monitoringBoard.SetActive(false);
			exitButton.gameObject.SetActive(true);
			exitLabel.text = Localization.GetText("UI_BATTLE_EXIT_READY");
			startButton.gameObject.SetActive(false);
			defenceWaveObj.gameObject.SetActive(false);
			campaignInfo.SetActive(false);
			arenaWinObj.SetActive(false);
			playerMagicObj.SetActive(false);

			for (int i = 0; i < starSprites.Length; ++i)
			{
				starSprites[i].cachedGameObject.SetActive(false);
			}

			destroyRateProgressBar.gameObject.SetActive(false);

			playerInfo[0].gameObject.SetActive(true);
			playerInfo[0].profile.Init(Battle.Instance.players[0], true);
			playerInfo[0].trophyObj.SetActive(false);

			playerInfo[1].gameObject.SetActive(true);
			playerInfo[1].profile.Init(player, true);
			playerInfo[1].trophyObj.SetActive(false);

			languageChallengerSprite.gameObject.SetActive(true);
			languageChampionSprite.gameObject.SetActive(true);

			damageGrid.gameObject.SetActive(true);
			totalDamageObj.SetActive(true);
			currentDamageObj.SetActive(false);
			damageGrid.repositionNow = true;

			throneStateObj.SetActive(true);

			totalDamageLabel.text = totalDamage.ToString("#,##0");

			// Both the event stage id and the battle response are read from GameMain.modeParams by
			// enum index. A missing or wrong-typed entry throws here.
			int eventStageID = (int)Singleton<GameMain>.Instance.modeParams[(int)GameMain.GameMainMambers.EventStageID];

			stageNameLabel.text = Localization.GetText(DataManager.gameOfThroneData[eventStageID].id);

			GameOfThroneBattleResponse battleInfo = (GameOfThroneBattleResponse)Singleton<GameMain>.Instance.modeParams[(int)GameMain.GameMainMambers.GoTBattleResopnse];

			float throneBuff = DataManager.gameOfThroneData[eventStageID].throneDefs[battleInfo.throneDefIndex].buffHPBuildings;
			int throneValue = DataManager.gameOfThroneData[eventStageID].throneDefs[battleInfo.throneDefIndex].throneValue;

			// The sign is chosen explicitly and the value shown as an absolute percent. For
			// example -0.15 shows "-15%" and 0.2 shows "+20%".
			string buffFormat = throneBuff < 0f ? "-{0:P0}" : "+{0:P0}";

			throneBuffLabel.text = string.Format(buffFormat, Mathf.Abs(throneBuff));
			throneValueLabel.text = Localization.GetNumberText(throneValue);

			Battle.Instance.destroyRate.uiLabel = destroyRateLabel;

			tables[0].repositionNow = true;
			tables[1].repositionNow = true;
			topTable.repositionNow = true;

			if (Battle.Instance.isReplay == true)
			{
				bottomObj.SetActive(false);
			}
		}

		/// <summary>
		/// Defence layout. Rage, stars and the second player panel are hidden and the start button
		/// is shown. The hero grids are moved off screen until OnBattleStarted brings them back.
		/// </summary>
		public void InitDefence()
		{
			myGoldObj.SetActive(false);
			lootableGoldObj.SetActive(false);
			rankingBattleWinObj.SetActive(false);
			rankingBattleLoseObj.SetActive(false);
			arenaWinObj.SetActive(false);
			rageObj.SetActive(false);
			monitoringBoard.SetActive(false);
			starObj.SetActive(false);
			exitButton.gameObject.SetActive(true);
			changeButton.gameObject.SetActive(false);
			startButton.gameObject.SetActive(true);
			defenceWaveObj.gameObject.SetActive(false);
			campaignInfo.SetActive(false);
			arenaWinObj.SetActive(false);
			playerMagicObj.SetActive(false);

			// The destruction-rate label is bound now even though the board stays hidden until the
			// battle starts.
			Battle.Instance.destroyRate.uiLabel = destroyRateLabel;

			destroyRateProgressBar.gameObject.SetActive(false);

			playerInfo[0].gameObject.SetActive(true);
			playerInfo[0].profile.Init(Avatar.Instance, true);
			playerInfo[0].trophyObj.SetActive(false);

			playerInfo[1].gameObject.SetActive(false);

			damageGrid.gameObject.SetActive(false);

			throneStateObj.SetActive(false);
			languageChallengerSprite.gameObject.SetActive(false);
			languageChampionSprite.gameObject.SetActive(false);

			cameraFollowObj.SetActive(false);

			SetHeroInfoVisible(false);

			tables[0].repositionNow = true;
			tables[1].repositionNow = true;
			topTable.repositionNow = true;
		}

		/// <summary>
		/// Arena layout. Every player panel shows its arena profile: the avatar's arena points at
		/// index 0 and the opponent's score elsewhere. The win-point reward is shown before start.
		/// </summary>
		public void InitArena(ArenaBattlePrepareResponse arenaInfo)
		{
			myGoldObj.SetActive(false);
			lootableGoldObj.SetActive(false);
			rageObj.SetActive(false);
			monitoringBoard.SetActive(false);
			exitButton.gameObject.SetActive(true);
			exitLabel.text = Localization.GetText("UI_BATTLE_EXIT_READY");
			startButton.gameObject.SetActive(true);
			defenceWaveObj.gameObject.SetActive(false);
			campaignInfo.SetActive(false);
			arenaWinObj.SetActive(true);
			arenaWinPointLabel.text = Localization.GetTextFormat("UI_ARENA_WIN_POINT", arenaInfo.rewardPoint);
			playerMagicObj.SetActive(false);

			// Index 0 is the local avatar, and every other index is filled from the opponent in
			// the prepare response.
			for (int i = 0, max = playerInfo.Length; i < max; i++)
			{
				playerInfo[i].gameObject.SetActive(true);
				playerInfo[i].trophyObj.SetActive(false);
				playerInfo[i].arenaProfile.gameObject.SetActive(true);

				if (i == 0)
				{
					playerInfo[i].profile.Init(Avatar.Instance, true);
					playerInfo[i].arenaProfile.Init(Avatar.Instance.arenaPoint, false);
				}
				else
				{
					playerInfo[i].profile.Init(arenaInfo.playerInfo, true);
					playerInfo[i].arenaProfile.Init(arenaInfo.playerInfo.score, false);
				}
			}

			damageGrid.gameObject.SetActive(false);

			throneStateObj.SetActive(false);
			languageChallengerSprite.gameObject.SetActive(false);
			languageChampionSprite.gameObject.SetActive(false);
			changeButton.gameObject.SetActive(false);
			rankingBattleWinObj.SetActive(false);
			rankingBattleLoseObj.SetActive(false);

			SetHeroInfoVisible(false);

			tables[0].repositionNow = true;
			tables[1].repositionNow = true;
			topTable.repositionNow = true;

			// Adds the command bar for this screen. Arena and TombRaid are the only Init paths
			// here that do so.
			UICommandBar.Create(this);
		}

		/// <summary>
		/// TombRaid layout. It mirrors Arena without arena profiles or reward display, with the
		/// given player as the opponent.
		/// </summary>
		public void InitTombRaid(Player player)
		{
			myGoldObj.SetActive(false);
			lootableGoldObj.SetActive(false);
			rageObj.SetActive(false);
			monitoringBoard.SetActive(false);
			exitButton.gameObject.SetActive(true);
			exitLabel.text = Localization.GetText("UI_BATTLE_EXIT_READY");
			startButton.gameObject.SetActive(true);
			defenceWaveObj.gameObject.SetActive(false);
			campaignInfo.SetActive(false);
			arenaWinObj.SetActive(false);
			playerMagicObj.SetActive(false);

			for (int i = 0, max = playerInfo.Length; i < max; i++)
			{
				playerInfo[i].gameObject.SetActive(true);
				playerInfo[i].trophyObj.SetActive(false);

				if (i == 0)
				{
					playerInfo[i].profile.Init(Avatar.Instance, true);
				}
				else
				{
					playerInfo[i].profile.Init(player, true);
				}
			}

			damageGrid.gameObject.SetActive(false);

			throneStateObj.SetActive(false);
			languageChallengerSprite.gameObject.SetActive(false);
			languageChampionSprite.gameObject.SetActive(false);
			changeButton.gameObject.SetActive(false);
			rankingBattleWinObj.SetActive(false);
			rankingBattleLoseObj.SetActive(false);

			SetHeroInfoVisible(false);

			tables[0].repositionNow = true;
			tables[1].repositionNow = true;
			topTable.repositionNow = true;

			UICommandBar.Create(this);
		}
		
		/// <summary>
		/// Moves both hero grids 700 units up when true and down when false. The offset is
		/// relative, so hide and show calls must pair, or the grids drift 700 units per unmatched
		/// call.
		/// </summary>
		public void SetHeroInfoVisible(bool value)
		{
			int factor = value ? 1 : -1;
			myHeroGrid.transform.localPosition += Vector3.up * factor * 700f;
			enemyHeroGrid.transform.localPosition += Vector3.up * factor * 700f;
		}

		/// <summary>
		/// Rebuilds the enemy hero strip. Existing children are hidden rather than destroyed, and
		/// new clones are added from the enemyHeroObj template for each hero except the "Dummy"
		/// entries. Replays skip this.
		/// </summary>
		public void SetEnemyHeroList(IEnumerable<Hero> enemyHeroes)
		{
			if (Battle.Instance.isReplay)
				return;

			if (enemyHeroes == null || enemyHeroes.Count() == 0)
			{
				List<Transform> transforms = enemyHeroGrid.GetChildList();
				
				for (int i = 0, max = transforms.Count; i < max; ++i)
				{
					transforms[i].gameObject.SetActive(false);
				}

                enemyHeroBackgroundSprite.cachedGameObject.SetActive(false);
			}
			else
			{
				int enemyHeroCount = enemyHeroes.Count();

				List<Transform> childeren = enemyHeroGrid.GetChildList();

				for (int i = 0, max = childeren.Count; i < max; ++i)
				{
					childeren[i].gameObject.SetActive(false);
				}

				// The template is activated only while cloning, so each copy starts active. It is
				// deactivated again afterwards, so the template itself never shows.
				enemyHeroObj.SetActive(true);

				for (int i = 0; i < enemyHeroCount; ++i)
				{
					Hero enemyHero = enemyHeroes.ElementAt(i);

					if (enemyHero.dataId == "Dummy")
						continue;

					GameObject heroObj = NGUITools.AddChild(enemyHeroGrid.gameObject, enemyHeroObj);
					
					UIHeroView heroView = heroObj.GetComponentInChildren<UIHeroView>();
					if (heroView)
					{
						heroView.Init(enemyHero.info);
					}
					
					UIEntityHP hp = heroObj.GetComponentInChildren<UIEntityHP>();
					if(hp)
					{
						hp.Init(enemyHero);
					}
				}

				enemyHeroObj.SetActive(false);
			}

			enemyHeroGrid.repositionNow = true;
		}

		/// <summary>
		/// Builds one slot per hero by cloning myHeroObj. This needs the grid to already hold the
		/// template as a child, since count-1 clones are added and children 0 to count-1 are then
		/// read by index.
		/// </summary>
		public void SetMyHeroList(IEnumerable<Hero> myHeroes, bool isDeployed = false)
		{
			if (Battle.Instance.isReplay)
				return;

			if (myHeroes == null || myHeroes.Count() == 0)
			{
				myHeroObj.SetActive(false);
			}
			else
			{
				int myHeroCount = myHeroes.Count();

				myHeroObj.SetActive(true);

				for (int i = 1; i < myHeroCount; ++i)
				{
					NGUITools.AddChild(myHeroGrid.gameObject, myHeroObj);
				}

				for (int i = 0; i < myHeroCount; ++i)
				{
					GameObject heroObj = myHeroGrid.GetChild(i).gameObject;
					Hero myHero = myHeroes.ElementAt(i);

					UIBattleHeroSlot slot = heroObj.GetComponentInChildren<UIBattleHeroSlot>();
					if (slot != null)
					{
						slot.Init(myHero.info);

						if(isDeployed)
						{
							slot.SetDeployed(myHero);
						}

						mBattleHeroSlots.Add(slot);

						// Each hero collects the buff grids of the slots showing it, so its buffs
						// can be drawn into this slot's grid.
						if(myHero.buffGrids == null)
						{
							myHero.buffGrids = new List<UIGrid>();
						}
						myHero.buffGrids.Add(slot.buffGrid);
					}

					// In Defence every hero starts deployed, so each one is passed through
					// OnDeployed as it is built.
					if (Battle.mode == eBattleMode.Defence)
					{
						OnDeployed(myHero);
					}
				}
			}

			myHeroGrid.repositionNow = true;

			// The first slot becomes the default deploy target once slots exist, which also clears
			// any magic selection.
			if (mBattleHeroSlots.Count > 0)
			{
				mBattleHeroSlots[0].isDeploySelected = true;
				TownMain.DeployHeroIndex = mBattleHeroSlots[0].uid;
				DeselectMagic();
			}
		}

		/// <summary>
		/// Marks the hero's slot deployed, then moves the deploy target to the first slot that has
		/// a uid and is not yet deployed. When all are deployed, DeployHeroIndex becomes empty.
		/// </summary>
		public void OnDeployed(Hero hero)
		{
			if (Battle.Instance.isReplay)
				return;

			UIBattleHeroSlot slot = mBattleHeroSlots.Find(s => s.uid == hero.uid);

			if (slot != null)
			{
				slot.SetDeployed(hero);
			}

			UIBattleHeroSlot deploySelectSlot = mBattleHeroSlots.Find(s => !string.IsNullOrEmpty(s.uid) && s.isDeployed == false);

			if (deploySelectSlot != null)
			{
				deploySelectSlot.isDeploySelected = true;
				TownMain.DeployHeroIndex = deploySelectSlot.uid;
				DeselectMagic();
			}
			else
			{
				TownMain.DeployHeroIndex = string.Empty;
			}
		}

		/// <summary>
		/// Stops any running timer before starting a new one, so only one coroutine writes
		/// statusLabel.
		/// </summary>
		public void SetTimer(string localizationID)
		{
			if (mTimerCoroutine != null)
			{
				ClearTimer();
			}

			mTimerCoroutine = StartCoroutine(UpdateTimer(localizationID));
		}

		public void ClearTimer()
		{
			if (mTimerCoroutine != null)
			{
				StopCoroutine(mTimerCoroutine);
				mTimerCoroutine = null;
			}
		}

		/// <summary>
		/// Rewrites the status text once per second while remaining time is non-negative. For
		/// example 125.7 seconds becomes "02:05" in the localized format's first placeholder. The
		/// handle is cleared when time runs out.
		/// </summary>
		IEnumerator UpdateTimer(string localizationID)
		{
			var waitForOneSecond = new WaitForSeconds(1f);

			while (Battle.Instance.remianTime >= 0f)
			{
				float time = Battle.Instance.remianTime;
				statusLabel.text = string.Format(Localization.GetText(localizationID), string.Format("{0:D2}:{1:D2}", (int)(time / 60f), (int)(time % 60f)));

				yield return waitForOneSecond;
			}

			mTimerCoroutine = null;
		}

		/// <summary>
		/// Switches from the pre-battle layout to the combat layout for each mode. Arena, TombRaid
		/// and Defence reverse the SetHeroInfoVisible(false) done in their Init methods.
		/// </summary>
		public void OnBattleStarted()
		{
			switch (Battle.mode)
			{
				case eBattleMode.Campaign:
					monitoringBoard.SetActive(true);

					playerInfo[1].gameObject.SetActive(false);
					campaignInfo.SetActive(false);
					break;
				case eBattleMode.Raid:
					monitoringBoard.SetActive(true);

					playerInfo[1].gameObject.SetActive(false);
					break;
				case eBattleMode.GameOfThrone:
					monitoringBoard.SetActive(true);

					playerInfo[1].gameObject.SetActive(false);
					currentDamageObj.SetActive(true);

					damageGrid.repositionNow = true;
					break;
				case eBattleMode.Arena:
				case eBattleMode.TombRaid:
					rageObj.SetActive(true);
					myHeroGrid.gameObject.SetActive(true);

					SetHeroInfoVisible(true);
					break;
				case eBattleMode.Defence:
					rageObj.SetActive(true);
					monitoringBoard.SetActive(true);

					SetHeroInfoVisible(true);
					defenceWaveObj.gameObject.SetActive(true);
					destroyRateProgressBar.gameObject.SetActive(true);
					break;
			}

			// Start and change buttons are hidden in every mode once combat begins.
			startButton.gameObject.SetActive(false);
			changeButton.gameObject.SetActive(false);

			// Outside replays the exit button becomes surrender and the magic bar is built.
			if (Battle.Instance.isReplay == false)
			{
				exitLabel.text = Localization.GetText("UI_BATTLE_EXIT_SURRENDER");
			}

			if (Battle.Instance.isReplay == false)
			{
				SetMagic();
			}

			tables[0].repositionNow = true;
			tables[1].repositionNow = true;
			topTable.repositionNow = true;
		}
		
		/// <summary>
		/// Click handler for a hero slot, found by matching the pressed button. A deployed hero
		/// casts its skill when Battle's condition check allows it. An undeployed hero becomes the
		/// deploy target.
		/// </summary>
		public void OnClickHeroSlot()
		{
			if (UIButton.current)
			{
				UIBattleHeroSlot slot = mBattleHeroSlots.Find(s => s.button == UIButton.current);
				
				if (slot != null)
				{
					if (slot.isDeployed)
					{
						if (Battle.Instance.CheckActiveSkillCondition(slot.deployedHero, false, true))
						{
							if (ReplayManager.Instance != null)
							{
								ReplayManager.Instance.UseActiveSkill(slot.uid, false);
							}
							else
							{
								Battle.Instance.InvokeActiveSkill(slot.uid, false);
							}
						}
					}
					else
					{
						TownMain.DeployHeroIndex = slot.uid;
						DeselectMagic();
					}
				}
			}
		}

		/// <summary>
		/// Fills four fixed magic slots for Campaign, Raid, Portal and GameOfThrone. Existing
		/// children are reused and missing ones cloned from magicObj. Slots beyond the battle's
		/// magic count are hidden, so two magics on an empty table create four objects and show
		/// two.
		/// </summary>
		void SetMagic()
		{
			if(Battle.Instance.useMagics == null || Battle.Instance.useMagics.Count == 0)
			{
				return;
			}

			switch (Battle.mode)
			{
				case eBattleMode.Campaign:
				case eBattleMode.Raid:
				case eBattleMode.Portal:
				case eBattleMode.GameOfThrone:

					playerMagicObj.SetActive(true);

					List<Transform> childeren = magicTable.GetChildList();

					for (int i = 0; i < 4; i++)
					{
						GameObject go;

						if (i >= childeren.Count)
						{
							go = NGUITools.AddChild(magicTable.gameObject, magicObj);
						}
						else
						{
							go = childeren[i].gameObject;
						}

						UISprite sprite = go.GetComponent<UISprite>();
						UILabel label = go.GetComponentInChildren<UILabel>();

						if (i < Battle.Instance.useMagics.Count)
						{
							sprite.cachedGameObject.SetActive(true);

							sprite.spriteName = Battle.Instance.useMagics[i].id.ToLower();

							// A magic still casting is greyed out with its collider disabled and
							// no level label, so it cannot be clicked again until the cast end
							// time passes.
							float remainTime = GameTime.GetRemainTime(Battle.Instance.useMagics[i].castEndTime);
							bool isMagicCasting = remainTime > 0f;

							go.GetComponent<BoxCollider2D>().enabled = !isMagicCasting;
							sprite.color = isMagicCasting ? Color.gray : Color.white;
							label.text = isMagicCasting ? string.Empty : string.Format("Lv.{0}", Battle.Instance.useMagics[i].level);
						}
						else
						{
							sprite.cachedGameObject.SetActive(false);
							label.text = string.Empty;
						}
					}

					magicTable.repositionNow = true;

					break;
			}
		}

		/// <summary>
		/// Clears and hides the toggle of the magic just used, then resets the selection. The
		/// hidden toggle drops out of later GetComponentsInChildren calls, so the remaining indices
		/// shift down.
		/// </summary>
		public void UsedMagic()
		{
			if(TownMain.MagicIndex < 0)
			{
				return;
			}

			UIToggle[] toggles = magicTable.GetComponentsInChildren<UIToggle>();
			if(toggles.Length > TownMain.MagicIndex)
			{
				toggles[TownMain.MagicIndex].value = false;
				toggles[TownMain.MagicIndex].gameObject.SetActive(false);
			}

			TownMain.MagicIndex = -1;

			magicTable.repositionNow = true;
		}

		/// <summary>
		/// Unchecks every active magic toggle and sets MagicIndex to -1, meaning no magic is
		/// selected.
		/// </summary>
		public void DeselectMagic()
		{
			UIToggle[] toggles = magicTable.GetComponentsInChildren<UIToggle>();

			for (int i = 0, max = toggles.Length; i < max; i++)
			{
				toggles[i].value = false;
			}

			TownMain.MagicIndex = -1;
		}

		/// <summary>
		/// Stores the position of the first checked toggle among the active ones, or -1 when none
		/// is checked.
		/// </summary>
		public void SelectMagic()
		{
			UIToggle[] toggles = magicTable.GetComponentsInChildren<UIToggle>();

			bool hasSelected = false;

			for (int i = 0, max = toggles.Length; i < max; i++)
			{
				if (toggles[i].value == true)
				{
					TownMain.MagicIndex = i;
					hasSelected = true;
					break;
				}
			}

			if(hasSelected == false)
			{
				TownMain.MagicIndex = -1;
			}
		}

		public void OnClick_PlayerMagic()
		{
			SelectMagic();
		}

		/// <summary>
		/// Arena and TombRaid only request a start through the status. Defence enters wartime
		/// directly. Other modes ignore the button.
		/// </summary>
		public void OnClick_Start()
		{
			switch (Battle.mode)
			{
				case eBattleMode.Arena:
				case eBattleMode.TombRaid:
					Battle.Instance.status = eBattleStatus.StartRequest;
					break;

				case eBattleMode.Defence:
					Battle.Instance.status = eBattleStatus.Wartime;
					break;
			}
		}

		/// <summary>
		/// Exits at once before the battle starts or during replays. During combat, Defence,
		/// TombRaid and GameOfThrone first ask for confirmation and end only when OK is pressed.
		/// Every other mode ends immediately.
		/// </summary>
		public void OnClick_Exit()
		{
			if (Battle.Instance.status == eBattleStatus.Ready || Battle.Instance.isReplay == true)
			{
				Battle.Instance.ForceEnd();
			}
			else
			{
				switch (Battle.mode)
				{
					case eBattleMode.Defence:
					case eBattleMode.TombRaid:
					case eBattleMode.GameOfThrone:

						string exitMessage = string.Empty;

						if (Battle.mode == eBattleMode.Defence)
						{
							exitMessage = Localization.GetText("UI_DEFENCE_GIVE_UP");
						}
						else if (Battle.mode == eBattleMode.TombRaid)
						{
							exitMessage = Localization.GetText("UI_TOMBRAID_GIVE_UP");
						}
						else
						{
							exitMessage = Localization.GetText("UI_GAME_OF_THRONE__GIVE_UP");
						}

						PopupMessageBox.Show(string.Empty, exitMessage, eMessageBoxType.OK_CANCEL, () =>
						{
							Battle.Instance.ForceEnd();
						});

						break;

					default:

						Battle.Instance.ForceEnd();
						break;
				}
			}
		}

		/// <summary>
		/// Sends a new raid gold battle request only while a Raid is still in the Ready state.
		/// Otherwise it does nothing.
		/// </summary>
		public void OnClick_Research()
		{
			if(Battle.Instance.status == eBattleStatus.Ready)
			{
				if (Battle.mode == eBattleMode.Raid)
				{
					Network.Instance.RaidGoldBattleRequest(null);
				}
			}

		}

		/// <summary>
		/// Each call follows the next hero on the player's side, which is Right except in Defence.
		/// Once past the last hero the index resets and following ends. With two heroes, clicks
		/// follow hero 0, then hero 1, then stop, then hero 0 again.
		/// </summary>
		void FollowCamera()
		{
			eBattleSide mySide = Battle.mode != eBattleMode.Defence ? eBattleSide.Right : eBattleSide.Left;
			List<Hero> mySideHeroes = CharacterManager.Instance.heroes.Where(h => h.originalSide == mySide).ToList();

			if (mCurrentCameraIndex >= mySideHeroes.Count || mCurrentCameraIndex < 0)
			{
				mCurrentCameraIndex = 0;
				EndFollowCamera();
				return;
			}
			
			var hero = mySideHeroes[mCurrentCameraIndex++];
			if (hero)
			{
				FollowCamera(hero);
			}
			else
			{
				cameraFollowLabel.text = string.Empty;
			}
		}

		/// <summary>
		/// Aims the look-at height at the renderer's bounds centre, or 1.5 without a renderer.
		/// Camera limits, zoom and input are configured only when a follow begins, and each follow
		/// picks a random side angle within 70 degrees.
		/// </summary>
		void FollowCamera(Hero followTarget)
		{
			if (followTarget)
			{
				var camera = TownMain.Instance.rtsCamera;
				var cameraInput = TownMain.Instance.rtsCameraInput;

				if (followTarget.cachedRenderer != null)
				{
					camera.LookAtHeightOffset = followTarget.cachedRenderer.bounds.center.y;
				}
				else
				{
					camera.LookAtHeightOffset = 1.5f;
				}

				if (camera.IsFollowing == false)
				{
					TweenFOV.Begin(RtsCamera.Instance.cachedCamera.gameObject, 0.5f, 60f);
					camera.Tilt = 20f;
					camera.MinDistance = 7f;
					camera.MaxDistance = 50f;
					camera.Distance = 10f;
					camera.MoveDampening = 500f;
					cameraInput.AllowRotate = true;
					cameraInput.AllowTilt = true;
					cameraInput.AllowPan = false;
					cameraInput.AllowZoomTilt = false;

					SystemMessageUI.Show(Localization.GetText("UI_HERO_FOLLOW_ON"));
				}

				camera.FollowRotationOffset = Random.Range(-70f, 70f);
				camera.Follow(followTarget.cachedTransform, false);
				camera.ForceFollowBehind();

				cameraFollowLabel.text = Localization.GetTextFormat("UI_HERO_FOLLOW_ING", Localization.GetText(followTarget.dataId));
			}
		}

		/// <summary>
		/// Acts only while following. It restores the 30 degree field of view and the look-at
		/// height, clears the label and runs TownMain's camera-out coroutine.
		/// </summary>
		public void EndFollowCamera()
		{
			var camera = TownMain.Instance.rtsCamera;
			
			if (camera.IsFollowing)
			{
				TweenFOV.Begin(RtsCamera.Instance.cachedCamera.gameObject, 0.5f, 30f);
				camera.EndFollow();
				camera.LookAtHeightOffset = 0f;
				cameraFollowLabel.text = string.Empty;
				SystemMessageUI.Show(Localization.GetText("UI_HERO_FOLLOW_OFF"));

				StartCoroutine(TownMain.Instance.CameraInOut(true));
			}
		}

		public void OnClick_Camera()
		{
			FollowCamera();
		}

		/// <summary>
		/// Position in the own-side hero list that FollowCamera will follow next. It advances after
		/// each follow and resets to 0 when it runs past the end.
		/// </summary>
		protected int mCurrentCameraIndex = 0;
	}
}
