/*
 * Sets up and runs a battle scene on top of the town controller for campaign, raid, portal,
 * GameOfThrone and defence modes, chosen by Battle.mode. Awake adds the Battle component and seeds
 * player slot 0. The Start coroutine then loads the battle UI, the defending side (map, buildings,
 * heroes, gold), the attacking side, and finally the result UI and deploy boundary before setting
 * isLoadingCompleted. Taps in OnPressEnd cast magic or deploy heroes through ReplayManager. Battle
 * status changes drive the rest: Wartime sends each mode's start request, and Finish halts units,
 * sends the finish request and shows a result or returns to town. Mode data comes from
 * GameMain.Instance.modeParams by index, and slots 1 and 2 hold different types in each mode.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using TalvoVia;
using TalvoVia.C2S;
using UnityEngine;

namespace TalvoVia
{
[ScriptExecutionOrder(eScriptExecutionOrder.CampainController)]
public class CampaignController : TownController
{
	/// <summary>
	/// Can still be null after Start's first stage when the UI is created asynchronously, which is
	/// why later stages poll until the creation callback assigns it.
	/// </summary>
	private BattleUI mBattleUI;
	/// <summary>
	/// Created only for non-replay battles. While it is null, ShowBattleResult leaves for the town
	/// instead of showing a result.
	/// </summary>
	private BattleResultUI mBattleResultUI;
	/// <summary>
	/// Instantiated from the "UnitDeployBoundary" prefab only in non-replay battles.
	/// ShowUnitDeployBoundary does nothing while this is null.
	/// </summary>
	private GameObject mUnitDeployBoundaryObj;

	/// <summary>
	/// Battle is added and subscribed here, before Start runs, so every later status change reaches
	/// OnBattleStatusChanged. Slot 0 starts as the local avatar. Start fills slot 1 with the
	/// defender for the mode and replaces slot 0 with the recorded attacker in replays.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();

		var battle = gameObject.AddComponent<Battle>();
		battle.onStatusChanged += OnBattleStatusChanged;
		Battle.Instance.players = new Player[2];
		Battle.Instance.players[0] = Avatar.Instance;
	}

	/// <summary>
	/// Runs as four try/finally stages. An exception ends the coroutine, and that stage's finally
	/// logs its error because success was never set. The last finally forces isLoadingCompleted to
	/// true, so the flag ends up set even when a step throws.
	/// </summary>
	IEnumerator Start()
	{
		// 전투 UI 
		var success = false;
		// Reuses an existing BattleUI after re-initialising it, or requests a new one
		// asynchronously. In the async case the callback may arrive later, so each mode branch
		// below waits for mBattleUI before touching it.
		try
		{
			isLoadingCompleted = false;
			mBattleUI = UIManager.Instance.GetUI<BattleUI>();
			if (mBattleUI != null)
			{
				mBattleUI.Init();
			}
			else
			{
				UIManager.Instance.CreateAsync<BattleUI>((ui, parms) => mBattleUI = ui);
			}
			success = true;
		}
		finally
		{
			if (!success)
			{
				Debug.LogError("!!!!!!!!!!!!!!!!!!!!!! Campaign UI ERROR !!!!!!!!!!!!!!!!!!!");
			}
			// Reset so the next stage's finally judges only its own block.
			success = false;
		}


		// 미리 저장된 난이도, 캠페인 정보 로드
		try
		{
			// Added before any mode branch because later code reaches ReplayManager.Instance for
			// replay setup, magic casts and hero deploys.
			gameObject.AddComponent<ReplayManager>();
			if (Battle.mode == eBattleMode.Campaign)
			{
				// In campaign mode, modeParams[1] holds the campaign id string.
				var campaign_id = (string) GameMain.Instance.modeParams[1];
				var campaignData = DataManager.GetCampaignData(campaign_id);
				if (campaignData == null)
				{
					PopupMessageBox.Show("ERROR", "CAMPAIGN DATA NOT FOUND", eMessageBoxType.OK, () =>
							{
								TownMain.Instance.Leave(() =>
										{
											GameMain.Instance.SetMode(eGameMode.Town);
										});
							});
				}
				// TownMain.Owner points at the defender, so the loaders and race lookups below
				// build the defending side.
				Battle.Instance.players[1] = new Player();
				TownMain.Owner = Battle.Instance.players[1];
				Battle.Instance.useMagics = Avatar.Instance.magics;

				// Yields until the preset base is loaded, so Ground already holds its buildings
				// when the HeroHall lookup below runs.
				yield return StartCoroutine(LoadPreset(campaignData.assetBundleName, campaignData.assetName));

				while (mBattleUI == null)
				{
					yield return Const.WAIT_FOR_END_OF_FRAME;
				}

				mBattleUI.InitCampaign(campaignData);

				// Spreads the campaign's gold across the base's storages by capacity.
				Ground.Instance.DistributeByCapacity(eResourceType.Gold, campaignData.gold);

				Ground.Instance.SetProtectedAreaColor(Const.PROTECED_AREA_COLOR_ENEMY);
				Ground.Instance.SetProtectedArea();

			






						// Hero i is attached to hall i. Heroes beyond the number of halls are
						// skipped: with 4 heroes and 3 halls, heroes 0 to 2 are placed and hero 3
						// is dropped. A hero is added to the list only when AddHeroPreset returns
						// non-null.
						var halls = Ground.Instance.GetBuildingsByDataId("HeroHall");
						var enemyHeroes = new List<Hero>();
						for (var i = 0; i < campaignData.heroes.Length; i++)
						{
							var heroDataId = campaignData.heroes[i];
							if (i < halls.Count)
							{
								var hero = CharacterManager.Instance.AddHeroPreset(heroDataId, TownMain.Owner.race,
										eEntityFSM.None,
										Vector3.zero, halls[i].uid, eBattleSide.Defense);

								if (hero != null)
								{
									enemyHeroes.Add(hero);
								}
							}
						}

// Current and maximum lootable gold both equal the campaign gold, so the lootable amount starts
// full.
Battle.Instance.lootableGold.SetValueImmadiate(campaignData.gold);
Battle.Instance.lootableGoldMax = campaignData.gold;
			}

			else if (Battle.mode == eBattleMode.Raid || Battle.mode == eBattleMode.Portal)
			{
				// 상대방 정보
				var raidInfo = (RaidBattleResponse) GameMain.Instance.modeParams[1];
				// The same parameter is read both as RaidBattleResponse and, in replays, as
				// RaidReplayResponse, so a replay response must be usable through both casts.
				Battle.Instance.isReplay = GameMain.Instance.modeParams[1] is RaidReplayResponse;
				Battle.Instance.players[1] = Player.FromPacket(raidInfo.playerInfo);
				TownMain.Owner = Battle.Instance.players[1];
			

				// A replay substitutes the recorded attacker and its magics for the local avatar
				// in slot 0.
				if (Battle.Instance.isReplay)
				{
					var replayInfo = (RaidReplayResponse) GameMain.Instance.modeParams[1];
					Battle.Instance.players[0] = Player.FromPacket(replayInfo.attacker);
					Battle.Instance.useMagics = replayInfo.attacker.magics;
				}
				else
				{
					Battle.Instance.useMagics = Avatar.Instance.magics;
				}

				// The background path is built from the defender's race. Only Portal mode passes
				// true as the last LoadHeroes argument.
				yield return StartCoroutine(LoadBackground("map/town/" + raidInfo.playerInfo.race));
				yield return StartCoroutine(LoadBuildings(TownMain.Owner.race, raidInfo.buildings));
				yield return StartCoroutine(LoadHeroes(TownMain.Owner.race, raidInfo.heroes,
						raidInfo.playerInfo.formation, raidInfo.playerInfo.heroHallIds,
						eEntityFSM.None, eBattleSide.Defense, Battle.mode == eBattleMode.Portal
				));

				while (mBattleUI == null)
				{
					yield return Const.WAIT_FOR_END_OF_FRAME;
				}

				var enemyHeroes = CharacterManager.Instance.GetHeroes(eBattleSide.Defense);

				// Storages are filled from storageGold. Lootable gold is set separately and only
				// for gold battles below, so otherwise lootableGold is left as it was.
				Ground.Instance.DistributeByCapacity(eResourceType.Gold, raidInfo.storageGold);
				Ground.Instance.SetProtectedAreaColor(Const.PROTECED_AREA_COLOR_ENEMY);
				Ground.Instance.SetProtectedArea();
				mBattleUI.InitRaid(raidInfo);
				
				if (raidInfo is RaidGoldBattleResponse)
				{
					var goldBattleResponse = (RaidGoldBattleResponse) raidInfo;
					Battle.Instance.lootableGold.SetValueImmadiate(goldBattleResponse.lootableGold);
					Battle.Instance.lootableGoldMax = goldBattleResponse.lootableGold;
				}
		}
			else if (Battle.mode == eBattleMode.GameOfThrone)
			{
				// In this mode, slot 1 holds the throne index and slot 2 holds the battle
				// response, which is a GameOfThroneReplayResponse in replays.
				var throneIndex = (int) GameMain.Instance.modeParams[1];
				var throneInfo = (GameOfThroneBattleResponse) GameMain.Instance.modeParams[2];
				Battle.Instance.isReplay = GameMain.Instance.modeParams[2] is GameOfThroneReplayResponse;
				if(Battle.Instance.isReplay)
				{
					Battle.Instance.players[0] = Player.FromPacket(((GameOfThroneReplayResponse)GameMain.Instance.modeParams[2]).attacker);
					Battle.Instance.useMagics = ((GameOfThroneReplayResponse)GameMain.Instance.modeParams[2]).attacker.magics;
				}
				else
				{
					Battle.Instance.useMagics = Avatar.Instance.magics;
				}
				
				// if playerInfo exists
				if(throneInfo.playerInfo != null)
				{
					Battle.Instance.players[1] = Player.FromPacket(throneInfo.playerInfo);
					TownMain.Owner = Battle.Instance.players[1];

					yield return StartCoroutine(LoadBackground("map/town/" + throneInfo.playerInfo.race));
					yield return StartCoroutine(LoadBuildings(TownMain.Owner.race, throneInfo.buildings));
					yield return StartCoroutine(LoadHeroes(TownMain.Owner.race, throneInfo.heroes,
						throneInfo.playerInfo.formation, throneInfo.playerInfo.heroHallIds,
						eEntityFSM.None, eBattleSide.Defense, false
					));
				}
				else
				{
					var data = DataManager.gameOfThroneData[throneIndex];
				
					if (data == null)
					{
						PopupMessageBox.Show("ERROR", "GAMEOFTHRONE DATA NOT FOUND", eMessageBoxType.OK, () =>
							{
								TownMain.Instance.Leave(() =>
								{
									GameMain.Instance.SetMode(eGameMode.Town);
								});
							});
					}
					
					var enemy = new Player();
					enemy.level = data.level;
					enemy.name = Localization.GetText(data.name);
					enemy.guildName = Localization.GetText(data.guildName);
					enemy.race = data.race;
					
					Battle.Instance.players[1] = enemy;
					TownMain.Owner = Battle.Instance.players[1];
					
					yield return StartCoroutine(LoadPreset(data.assetBundleName, data.assetName));

					// Attaches heroes to halls in the same way as the campaign branch: hero i goes
					// to hall i, and extra heroes are skipped.
					var halls = Ground.Instance.GetBuildingsByDataId("HeroHall");
					var enemyHeroes = new List<Hero>();
					for (var i = 0; i < data.heroes.Length; i++)
					{
						var heroDataId = data.heroes[i];
						if (i < halls.Count)
						{
							var hero = CharacterManager.Instance.AddHeroPreset(heroDataId, TownMain.Owner.race,
								eEntityFSM.None,
								Vector3.zero, halls[i].uid, eBattleSide.Defense);

							if (hero != null)
							{
								enemyHeroes.Add(hero);
							}
						}
					}
				}

				while (mBattleUI == null)
				{
					yield return Const.WAIT_FOR_END_OF_FRAME;
				}

				// Receives the defender and the damage already dealt by this player, taken from
				// the response.
				mBattleUI.InitGameOfThrone(Battle.Instance.players[1], throneInfo.myTotalDamage);
				

				// No gold is distributed to storages in this mode.
				Ground.Instance.DistributeByCapacity(eResourceType.Gold, 0);

				Ground.Instance.SetProtectedAreaColor(Const.PROTECED_AREA_COLOR_ENEMY);
				Ground.Instance.SetProtectedArea();
			}

			else if (Battle.mode == eBattleMode.Defence)
			{
				// Roles swap here: the local player in slot 0 owns and defends the town, and slot
				// 1 is the monster attacker of race Abyss.
				TownMain.Owner = Battle.Instance.players[0];

				Battle.Instance.players[1] = new Player();
				Battle.Instance.players[1].race = eRaceType.Abyss;	// 몬스터는 심연 종족

				// In defence mode, modeParams[1] holds the player's own building list.
				var myBuildings = (List<PM_Building>) GameMain.Instance.modeParams[1];
				yield return StartCoroutine(LoadBackground("map/town/" + Avatar.Instance.race));
				yield return StartCoroutine(LoadBuildings(TownMain.Owner.race, myBuildings));
				yield return StartCoroutine(LoadMyHeroes(eFormationGroup.TownDefense, eEntityFSM.None, eBattleSide.Defense, false));

				while (mBattleUI == null)
				{
					yield return Const.WAIT_FOR_END_OF_FRAME;
				}

				// The Where is deferred, so the UI receives a query over the manager's current
				// hero list, filtered to the defence side.
				var myHeroes = CharacterManager.Instance.heroes.Where(h => h.side == eBattleSide.Defense);
				mBattleUI.SetMyHeroList(myHeroes, true);
				mBattleUI.InitDefence();
			}
			success = true;
		}
		finally
		{
			if (!success)
			{
				Debug.LogError("!!!!!!!!!!!!!!!!!!!!!! DEFENSE DATA ERROR !!!!!!!!!!!!!!!!!!!");
			}
			success = false;
		}

		// 공격측 유닛 로딩
		try
		{
			// Loads the attacking side. In every mode except Defence this is either the recorded
			// replay heroes or the player's own heroes. In Defence it is the scripted enemy waves.
			if (Battle.mode != eBattleMode.Defence)
			{
				// 리플레이인 경우엔 리스트에 올라온 유닛으로만 출격된다
				if (Battle.Instance.isReplay)
				{
					if (Battle.mode == eBattleMode.Raid)
					{
						var replayInfo = GameMain.Instance.modeParams[1] as RaidReplayResponse;
						ReplayManager.Instance.replayResponse = replayInfo;
						ReplayManager.Instance.replayCache = replayInfo.replayData;
						// All offense heroes are placed 100 units below the ground plane.
						yield return StartCoroutine(LoadHeroes(replayInfo.playerInfo.race, replayInfo.attackerHeroes,
								replayInfo.attacker.formation,
								eEntityFSM.None, eBattleSide.Offense,
								new Vector3(0f, -100f, 0f), true
						));
					}
					else if (Battle.mode == eBattleMode.GameOfThrone)
					{
						var replayInfo = GameMain.Instance.modeParams[2] as GameOfThroneReplayResponse;
						ReplayManager.Instance.gameOfThroneReplayResponse = replayInfo;
						ReplayManager.Instance.replayCache = replayInfo.replayData;
						// Starts as Abyss, then takes the real defender's race or the data entry's
						// race, matching how the defender was loaded earlier.
						var race = eRaceType.Abyss;
						if(replayInfo.playerInfo != null)
						{
							race = replayInfo.playerInfo.race;
						}
						else
						{
							var throneIndex = (int) GameMain.Instance.modeParams[1];
							var data = DataManager.gameOfThroneData[throneIndex];
							race = data.race;
						}
						yield return StartCoroutine(LoadHeroes(race, replayInfo.attackerHeroes,
								replayInfo.attacker.formation,
								eEntityFSM.None, eBattleSide.Offense,
								new Vector3(0f, -100f, 0f), true
						));
					}
				}

				// 본인의 유닛 로딩. forceLoad는 로딩 스킵 되는 옵션을 무시하겠다는 뜻
				else
				{
					yield return StartCoroutine(LoadMyHeroes(eFormationGroup.CampaignAndPlayerBattle, eEntityFSM.None, eBattleSide.Offense, new Vector3(0f, -100f, 0f), true));
				}

				// This query is deferred and is enumerated again at each use below, so it reflects
				// the hero list as it stands at that moment. In Raid, offense heroes whose
				// info.isRevive is false are removed from the manager, and the query is narrowed
				// to match.
				var myHeroes = CharacterManager.Instance.heroes.Where(h => h.side == eBattleSide.Offense);
				if (Battle.mode == eBattleMode.Raid)
				{
					CharacterManager.Instance.heroes.RemoveAll(h => h.side == eBattleSide.Offense && !h.info.isRevive);
					myHeroes = myHeroes.Where(h => h.info.isRevive);
				}

				mBattleUI.SetMyHeroList(myHeroes, false);

				// Yields a single frame when any hero's assets are still loading.
				if (myHeroes.Any(h => !h.IsLoadedAllAssets()))
				{
					yield return null;
				}

				foreach (var h in myHeroes)
				{
					h.PrepareBattle();
				}
// Adds five villagers, which the Wartime handler later switches to battle behaviour.
CharacterManager.Instance.CreateVillager(5);
			}
			else
			{
				// In defence mode, modeParams[2] holds the stage index. Every wave's heroes are
				// preloaded on the offense side with their wave index i and slot j. DefenceWave
				// later finds them by the uid "{dataId}_wave{i}_{j}" built from these same
				// indices.
				var stageIdx = (int) GameMain.Instance.modeParams[2];
				var stageData = DataManager.GetDefenceData(stageIdx);
				for (var i = 0; i < stageData.waveDefs.Length; i++)
				{
					var waveData = stageData.waveDefs[i];
					for (var j = 0; j < waveData.heroes.Length; j++)
					{
						CharacterManager.Instance.AddHeroPreset(waveData.heroes[j], Battle.Instance.players[1].race, eEntityFSM.None, new Vector3(0f, -100f, 0f), i, j, eBattleSide.Offense);
					}
				}

				var enemyHeroes = CharacterManager.Instance.heroes.Where(h => h.side == eBattleSide.Offense);
				if (enemyHeroes.Any(h => !h.IsLoadedAllAssets()))
				{
					yield return null;
				}
			}
			success = true;
		}
		finally
		{
			if (!success)
			{
				Debug.LogError("!!!!!!!!!!!!!!!!!!!!!! OFFENSE DATA ERROR !!!!!!!!!!!!!!!!!!!");
			}
		}

		try
		{
			// Only heroes already spawned get battle preparation and a HUD here. Defence enemies
			// are prepared when their wave spawns.
			foreach (var h in CharacterManager.Instance.heroes.Where(h => h.isSpawned))
			{
				h.PrepareBattle();
				h.ShowBattleHUD(true);
			}

			Battle.Instance.Prepare();

			if (!Battle.Instance.isReplay)
			{
				// The result UI is created hidden. ShowBattleResult activates it once a finish
				// response arrives.
				UIManager.Instance.CreateAsync<BattleResultUI>((ui, parms) => { mBattleResultUI = ui; mBattleResultUI.gameObject.SetActive(false); });
				StartCoroutine(AssetBundleManager.GetAssetAsync<GameObject>("prefab", "UnitDeployBoundary", prefab =>
				{
					mUnitDeployBoundaryObj = Instantiate(prefab);
				}));

				// Loading is not marked complete until the boundary exists. Replays skip both the
				// result UI and the boundary.
				while (mUnitDeployBoundaryObj == null)
				{
					yield return Const.WAIT_FOR_END_OF_FRAME;
				}
			}

			isLoadingCompleted = true;
		}
		finally
		{
			if (!isLoadingCompleted)
			{
				Debug.LogError("!!!!!!!!!!!!!!!!!!!!!! SOMETHING ERROR !!!!!!!!!!!!!!!!!!!");
				isLoadingCompleted = true;
			}
		}
	}




	/// <summary>
	/// Moves the battle into Ready and shows the protected area and deploy boundary for 30 seconds.
	/// A replay also switches the camera and starts playback.
	/// </summary>
	public override void OnReady()
	{
		base.OnReady();
		Battle.Instance.status = eBattleStatus.Ready;
		Battle.Instance.OnTownReadied();

		Ground.Instance.ShowProtectedArea(30f);
		ShowUnitDeployBoundary(true, 30f);

		if (Battle.Instance.isReplay)
		{
			RtsCamera.Instance.OnVRCamera(true, false);
			ReplayManager.Instance.Play();
		}
	}

	/// <summary>
	/// Util.Random is replaced with a new System.Random, so the shared generator used by
	/// GetSpawnPosition does not carry over from the battle. The UI fade takes 0.2 seconds, and the
	/// UIs are destroyed only after an equal wait.
	/// </summary>
	public override IEnumerator Finish()
	{
		if (Battle.Instance.isReplay)
		{
			RtsCamera.Instance.OnVRCamera(false, true);
		}
		Util.Random = new System.Random();
		mBattleUI.Fade(false, 0.2f);
		yield return new WaitForSeconds(0.2f);

		UIManager.Instance.Destroy(mBattleUI);
		UIManager.Instance.Destroy(mBattleResultUI);
	}

	/// <summary>
	/// Taps are ignored while dragging and in Defence mode, where the player does not deploy
	/// attackers. The screen point is projected onto TownMain's xz plane to find a map cell.
	/// </summary>
	public override void OnPressEnd()
	{
		if (TownMain.Instance.isDragging || Battle.mode == eBattleMode.Defence)
		{
			return;
		}

		var ray = RtsCamera.Instance.cachedCamera.ScreenPointToRay(Input.mousePosition);
		float distance;
		TownMain.Instance.xzPlane.Raycast(ray, out distance);
		var hitPos = ray.GetPoint(distance);

		// A null cell means the tap fell outside the grid. That is reported only when a hero is
		// selected for deployment.
		var mapCoord = Ground.Instance.GetCell(hitPos);
		if (mapCoord != null)
		{
			// 마법
			if (TownMain.MagicIndex >= 0)
			{
				ReplayManager.Instance.UsePlayerMagic(TownMain.MagicIndex, Ground.Instance.GetSpawnPosition(hitPos));
			}

			//배치 금지 구역
			else if (mapCoord.isProtected || mapCoord.building != null)
			{
				if (!string.IsNullOrEmpty(TownMain.DeployHeroIndex))
				{
					SystemMessageUI.Show(Localization.GetText("UI_BATTLE_DEPLOY_PROTECTED_AREA"));
					
					// During Ready, OnReady has already shown the area for 30 seconds. After that,
					// a rejected deploy shows it again for the enemy show time.
					if (Battle.Instance.status != eBattleStatus.Ready)
					{
						Ground.Instance.ShowProtectedArea(Const.PROTECED_AREA_SHOW_TIME_ENEMY);
						ShowUnitDeployBoundary(true, Const.PROTECED_AREA_SHOW_TIME_ENEMY);
					}
				}
			}

			// 배치
			else if (!string.IsNullOrEmpty(TownMain.DeployHeroIndex))
			{
				ReplayManager.Instance.DeployHero(TownMain.DeployHeroIndex, Ground.Instance.GetSpawnPosition(hitPos));
			}
		}
		else
		{
			if (!string.IsNullOrEmpty(TownMain.DeployHeroIndex))
			{
				SystemMessageUI.Show(Localization.GetText("UI_BATTLE_DEPLOY_OUT_OF_AREA"));
				
				if (Battle.Instance.status != eBattleStatus.Ready)
				{
					Ground.Instance.ShowProtectedArea(Const.PROTECED_AREA_SHOW_TIME_ENEMY);
					ShowUnitDeployBoundary(true, Const.PROTECED_AREA_SHOW_TIME_ENEMY);
				}
			}
		}
	}

	void OnBattleStatusChanged()
	{
		// Ready only sets the start timer. Wartime starts the battle in a way that depends on the
		// mode. Finish halts units and sends the result.
		switch (Battle.Instance.status)
		{
			case eBattleStatus.Ready:
				mBattleUI.SetTimer("UI_BATTLE_TIMER_START");
				break;
			// On Wartime, every mode hides the deploy restrictions and switches villagers to
			// battle behaviour before the mode-specific start.
			case eBattleStatus.Wartime:

				// 배치 제한 구역 치우기
				Ground.Instance.HideProtectedArea(0.1f);
				ShowUnitDeployBoundary(false, 0f);

				// 주민들 싸락싸락 하는 모드로 변환
				CharacterManager.Instance.villagers.ForEach(v => v.SetFSM(eEntityFSM.Battle));

				if (Battle.mode == eBattleMode.Campaign)
				{
					var request = new CampaignKeyUpdateRequest();
					var campaign_id = (string) GameMain.Instance.modeParams[1];
					var campaignData = DataManager.GetCampaignData(campaign_id);
					request.isReset = false;
					// Spends the campaign's key cost as a negative delta, so a cost of 5 sends key
					// = -5. On success the avatar takes the server's key values and the battle UI
					// starts. On failure, ShowBattleResult receives null and therefore returns to
					// town.
					request.key = -campaignData.campaignKey;
					Singleton<Network>.Instance.SendPacketAsync<CampaignKeyUpdateRequest, CampaignKeyUpdateResponse>(request,
							(req, response) =>
							{
								if (response.result)
								{
									Avatar.Instance.key = response.key;
									Avatar.Instance.keyUsedTime = response.keyUsedTime;

									mBattleUI.SetTimer("UI_BATTLE_TIMER_FINISH");
									mBattleUI.OnBattleStarted();
								}
								else
								{
									SystemMessageUI.Show(Localization.GetText("UI_INSUFFICIENT_CAMPAIGN_KEY"));
									ShowBattleResult((RaidFinishResponse) null);
								}
							}, PacketSendType.Default
					);
				}
				else if (Battle.mode == eBattleMode.GameOfThrone)
				{
					// The start request is sent only for live battles, and its response is
					// ignored. The UI starts at once rather than waiting for the reply.
					if (!Battle.Instance.isReplay)
					{
						var request = new GameOfThroneBattleStartRequest();
						Singleton<Network>.Instance.SendPacketAsync<GameOfThroneBattleStartRequest, GameOfThroneBattleStartResponse>(request,
							(req, response) => { }, PacketSendType.Default
						);
					}

					mBattleUI.SetTimer("UI_BATTLE_TIMER_FINISH");
					mBattleUI.OnBattleStarted();
				}
				else if (Battle.mode == eBattleMode.Defence)
				{
					// The UI and the wave coroutine start only when the server accepts entry. When
					// response.result is false, the callback does nothing.
					var stageIdx = (int) GameMain.Instance.modeParams[2];
					var request = new DefenceEnterRequest();
					request.stageIdx = stageIdx;
					Singleton<Network>.Instance.SendPacketAsync<DefenceEnterRequest, DefenceEnterResponse>(request,
							(req, response) =>
							{
								if (response.result)
								{
									Avatar.Instance.gold.value = response.gold;
									mBattleUI.statusLabel.gameObject.SetActive(false);
									mBattleUI.OnBattleStarted();
									StartCoroutine(DefenceWave(stageIdx));
								}
							}, PacketSendType.Default
					);
				}
				else
				{
					mBattleUI.SetTimer("UI_BATTLE_TIMER_FINISH");
					mBattleUI.OnBattleStarted();

					// Raid and Portal battles start their timers immediately. Only live raids send
					// periodic progress updates.
					if (Battle.mode == eBattleMode.Raid && !Battle.Instance.isReplay)
					{
						StartCoroutine(RepeatSendBattleUpdatePacket());
					}
				}
				break;
			case eBattleStatus.Finish:
				{
					// Every living hero returns to battle idle, and so does every living minion,
					// including minions of dead heroes.
					mBattleUI.EndFollowCamera();

					foreach (var h in CharacterManager.Instance.heroes)
					{
						if (!h.isDead)
						{
							h.cachedAnimator.Play(Const.ANIMATOR_STATE_BATTLE_IDLE);
							h.SetState(eEntityState.Idle);
						}

						foreach (var m in h.minions)
						{
							if(m.isDead == false)
							{
								m.SetState(eEntityState.Idle);
							}
						}
					}

					UITargetFollow.ReleaseAll();

					mBattleUI.ClearTimer();
					mBattleUI.Fade(false, 0.2f);

					ReplayManager.Instance.StopRecording();

					if (Battle.mode == eBattleMode.Campaign)
					{
						// Stops this component's coroutines, such as the raid update loop or the
						// defence waves, before the finish request is sent.
						StopAllCoroutines();

						var request = new CampaignFinishRequest();
						// With a Pending result, the request goes out with default fields, and
						// OnCampaignFinishResponse then ignores the reply and leaves.
						if (Battle.Instance.result != eBattleResult.Pending)
						{
							request.result = Battle.Instance.result;

							var campaign_id = (string) GameMain.Instance.modeParams[1];
							request.stageDataIdx = DataManager.GetCampaignDataIndex(campaign_id);

							// The client's loot is the difference between the two gold values,
							// each cast to int. For example, 1500 minus 1200 gives 300.
							request.lootGold = (int) Battle.Instance.lootGold - (int) Avatar.Instance.gold;
							request.starNum = Battle.Instance.GetStarNum();
						}

						Singleton<Network>.Instance.SendPacketAsync<CampaignFinishRequest, RaidFinishResponse>(request, OnCampaignFinishResponse, PacketSendType.Default);
					}
					else if (Battle.mode == eBattleMode.Raid)
					{
						StopAllCoroutines();

						if (!Battle.Instance.isReplay)
						{
							RaidFinishRequest request;
							// With a Pending result an empty request is sent. Otherwise the
							// request carries the progress snapshot plus the result, the used
							// magics and any cached replay data.
							if (Battle.Instance.result == eBattleResult.Pending)
							{
								request = new RaidFinishRequest();
							}
							else
							{
								request = MakeRaidUpdatePacket<RaidFinishRequest>();
								request.result = Battle.Instance.result;
								request.magics = Battle.Instance.magicDataList;
								if (ReplayManager.Instance.replayCache != null)
								{
									request.replayData = ReplayManager.Instance.replayCache;
								}
							}

							Singleton<Network>.Instance.SendPacketAsync<RaidFinishRequest, RaidFinishResponse>(request, OnRaidFinishResponse, PacketSendType.Default);
							
						}
						else
						{
							// A replay sends nothing and only opens the replay result UI.
							ShowBattleReplayResult();
						}
					}
					else if (Battle.mode == eBattleMode.Portal)
					{
						StopAllCoroutines();

						PortalBattleFinishRequest request;
						if (Battle.Instance.result == eBattleResult.Pending)
						{
							request = new PortalBattleFinishRequest();
						}
						else
						{
							request = MakeRaidUpdatePacket<PortalBattleFinishRequest>();
							request.result = Battle.Instance.result;
						}

						Singleton<Network>.Instance.SendPacketAsync<PortalBattleFinishRequest, PortalBattleFinishResponse>(request, OnRaidFinishResponse, PacketSendType.Default);
					}
					else if (Battle.mode == eBattleMode.GameOfThrone)
					{
						StopAllCoroutines();
						
						if (!Battle.Instance.isReplay)
						{
							var request = new GameOfThroneBattleFinishRequest();
							if (Battle.Instance.result != eBattleResult.Pending)
							{
								request.isGiveUp = Battle.Instance.isGiveUp;
								request.battleResult = Battle.Instance.result;
								request.throneIndex = (int) GameMain.Instance.modeParams[1];
								// Damage is the defenders' maximum building HP scaled by the
								// current destroy rate and truncated: 200000 × 0.35 gives 70000.
								request.damage = (long) (Battle.Instance.defenseBuildingsHPMax * Battle.Instance.destroyRate.currentValue);
								
								// throneDefIndex and seasonEndTime are echoed back from the
								// response that started this battle.
								var response		= (GameOfThroneBattleResponse) GameMain.Instance.modeParams[2];
								request.throneDefIndex	= response.throneDefIndex;
								request.seasonEndTime	= response.seasonEndTime;
								request.magics = Battle.Instance.magicDataList;
								if (ReplayManager.Instance.replayCache != null)
								{
									request.replayData = ReplayManager.Instance.replayCache;
								}
							}

							Singleton<Network>.Instance.SendPacketAsync<GameOfThroneBattleFinishRequest, GameOfThroneBattleFinishResponse>(request, OnGameOfThroneFinishResponse, PacketSendType.Default);
						}
						else
						{
							ShowBattleReplayResult();
						}
					}

					else // 디펜스 전이거나 방어성공/방어실패
					{
						// Defence and any other mode have no finish request. An empty response is
						// enough to show the result UI when the result is decided.
						ShowBattleResult(new RaidFinishResponse());
					}
				}
				break;
		}
	}

	/// <summary>
	/// A Pending result carries no result data, so the player leaves for town. Otherwise the
	/// response goes to the result screen.
	/// </summary>
	void OnGameOfThroneFinishResponse(GameOfThroneBattleFinishRequest request, GameOfThroneBattleFinishResponse response)
	{
		// 패산는 정보가 없다
		if (Battle.Instance.result == eBattleResult.Pending)
		{
			ShowBattleResult((GameOfThroneBattleFinishResponse) null);
			return;
		}
		
		ShowBattleResult(response);
	}
	
	
	/// <summary>
	/// A Pending result leaves for town. Otherwise the avatar's currencies take the server's values
	/// before the result is shown.
	/// </summary>
	void OnCampaignFinishResponse(CampaignFinishRequest request, RaidFinishResponse response)
	{
		// 패산는 정보가 없다
		if (Battle.Instance.result == eBattleResult.Pending)
		{
			ShowBattleResult((RaidFinishResponse) null);
			return;
		}

		Avatar.Instance.gold.value = response.gold;
		Avatar.Instance.candy.value = response.candy;
		Avatar.Instance.scroll.value = response.scroll;
		Avatar.Instance.gem.value = response.gem;
		Avatar.Instance.trophy.value = response.trophy;

		ShowBattleResult(response);
	}

	/// <summary>
	/// Follows the same pattern as the campaign handler and also serves Portal finishes. The log
	/// line compares the server's loot with the client's gold difference.
	/// </summary>
	void OnRaidFinishResponse(RaidFinishRequest request, RaidFinishResponse response)
	{
		// 패산는 정보가 없다
		if (Battle.Instance.result == eBattleResult.Pending)
		{
			ShowBattleResult((RaidFinishResponse) null);
			return;
		}

		// UI 보일떄까지 딜레이 해야할 수도 있으니깐 레퍼런스로 먹여두고 확인
		Avatar.Instance.gold.value = response.gold;
		Avatar.Instance.candy.value = response.candy;
		Avatar.Instance.scroll.value = response.scroll;
		Avatar.Instance.gem.value = response.gem;
		Avatar.Instance.trophy.value = response.trophy;

		Debug.Log("[Raid loot gold] Server : " + response.lootGold + ", Client : " + ((int) Battle.Instance.lootGold - (int) Avatar.Instance.gold));

		ShowBattleResult(response);
	}

	/// <summary>
	/// Keeps at most one update in flight. The loop checks every 10 seconds and sends only after
	/// the previous callback has set responseReceived. It ends when the status leaves Wartime or
	/// when StopAllCoroutines runs at Finish.
	/// </summary>
	IEnumerator RepeatSendBattleUpdatePacket()
	{
		var responseReceived = true;
		while (Battle.Instance.status == eBattleStatus.Wartime)
		{
			if (responseReceived)
			{
				responseReceived = false;
				var request = MakeRaidUpdatePacket<RaidUpdateRequest>();
				Singleton<Network>.Instance.SendPacketAsync<RaidUpdateRequest, RaidUpdateResponse>(request,
						(req, response) =>
						{
							responseReceived = true;
						}, PacketSendType.Silent);
			}

			yield return new WaitForSeconds(10f);
		}
	}

	/// <summary>
	/// Builds the progress snapshot shared by update and finish requests, so T must derive from
	/// RaidUpdateRequest. Only heroes that started on the offense side and were deployed are
	/// counted, and the dead ones are listed again in deadHeroIds. A destroy rate of 0.457 is sent
	/// as 45.
	/// </summary>
	T MakeRaidUpdatePacket<T>() where T : RaidUpdateRequest, new()
	{
		var result = new T();
		var units = CharacterManager.Instance.heroes
			.Where(h => h.originalSide == eBattleSide.Offense && h.isDeployed);
		result.heroIds = units.Select(h => h.uid).ToList();
		result.deadHeroIds = units.Where(h => h.isDead).Select(h => h.uid).ToList();
		result.star = Battle.Instance.GetStarNum();
		result.destroyRate = (int) (Battle.Instance.destroyRate.value * 100f);

		// Gold mine HP is keyed by building uid. ToDictionary throws if two buildings share a uid.
		result.goldMineHps = Ground.Instance.Buildings
			.Where(b => b.dataId == "MakeGold")
			.ToDictionary(b => b.uid, b => b.hp);

		result.reaminGoldStroageHpTotal = Ground.Instance.Buildings.Where(b => b.dataId == "SaveGold").Sum(b => b.hp);

		return result;
	}

	/// <summary>
	/// The result UI is shown only when it exists, the response is non-null and the result is
	/// decided. In every other case the player leaves for town. Callers pass a cast null to choose
	/// this overload.
	/// </summary>
	void ShowBattleResult(RaidFinishResponse response)
	{
		if (mBattleResultUI != null && response != null && Battle.Instance.result != eBattleResult.Pending)
		{
			mBattleResultUI.visibleNextRaidButton = mBattleUI.isGoldBttale;
			mBattleResultUI.gameObject.SetActive(true);
			mBattleResultUI.SetResult(response);
		}
		else
		{
			if (Battle.mode == eBattleMode.Portal)
			{
				TownMain.Instance.Leave(() =>
						{
							GameMain.Instance.SetMode(eGameMode.Town);
						});
			}
			else
			{
				TownMain.Instance.Leave(() =>
						{
							GameMain.Instance.SetMode(eGameMode.Town);
						});
			}
		}
	}
	
	/// <summary>
	/// Works the same way as the raid overload, but for GameOfThrone finish responses.
	/// </summary>
	void ShowBattleResult(GameOfThroneBattleFinishResponse response)
	{
		if (mBattleResultUI != null && response != null && Battle.Instance.result != eBattleResult.Pending)
		{
			mBattleResultUI.visibleNextRaidButton = mBattleUI.isGoldBttale;
			mBattleResultUI.gameObject.SetActive(true);
			mBattleResultUI.SetResult(response);
		}
		else
		{
			if (Battle.mode == eBattleMode.Portal)
			{
				TownMain.Instance.Leave(() =>
						{
							GameMain.Instance.SetMode(eGameMode.Town);
						});
			}
			else
			{
				TownMain.Instance.Leave(() =>
						{
							GameMain.Instance.SetMode(eGameMode.Town);
						});
			}
		}
	}

	void ShowBattleReplayResult()
	{
		UIManager.Instance.CreateAsync<BattleReplayResultUI>();
	}

	/// <summary>
	/// DOKill cancels running tweens so that show and hide calls do not overlap. Show raises the
	/// boundary to y 0 over half a second, waits for duration, then sinks it to -5. With duration
	/// 30, it stays up about 30 seconds. Hide sinks it at once.
	/// </summary>
	void ShowUnitDeployBoundary(bool show, float duration)
	{
		if (mUnitDeployBoundaryObj)
		{
			var t = mUnitDeployBoundaryObj.transform;
			t.DOKill();
			if (show)
			{
				t.DOLocalMoveY(0f, .5f, false)
						.OnComplete(() =>
						{
							t.DOLocalMoveY(-5f, .5f, false).SetDelay(duration);
						});
			}
			else
			{
				t.DOLocalMoveY(-5f, .5f, false);
			}
		}
	}

	/// <summary>
	/// Registers each defense-side hero with the UI and switches it and its minions to battle
	/// behaviour. It is called only at the start of DefenceWave.
	/// </summary>
	void BattleStart()
	{
		foreach (var hero in CharacterManager.Instance.GetHeroes(eBattleSide.Defense))
		{
			mBattleUI.OnDeployed(hero);
			hero.SetFSM(eEntityFSM.Battle);
			foreach (var minion in hero.minions)
			{
				minion.SetFSM(eEntityFSM.Battle);
			}
		}
	}

	/// <summary>
	/// Returns a point on a 23-unit square around the origin. For R, x is picked from -23, 0 or 23.
	/// When x is 0, z is ±23; otherwise z is -23, 0 or 23, so the origin never comes up. Named
	/// spawns flip or zero the axes: N gives (-23,0,-23), NE gives (-23,0,0), SE gives (0,0,23),
	/// and a value not listed keeps (23,0,23).
	/// </summary>
	Vector3 GetSpawnPosition(eSpawnPosition spawn)
	{
		var result = new Vector3(23, 0, 23);
		if (spawn == eSpawnPosition.R)
		{
			result.x *= Util.Random.Next(-1, 2);
			if (result.x == 0)
			{
				result.z = Util.Random.Next(0, 2) > 0 ? result.z : -result.z;
			}
			else
			{
				result.z *= Util.Random.Next(-1, 2);
			}
		}
		else
		{
			if (spawn == eSpawnPosition.SE || spawn == eSpawnPosition.NW)
			{
				result.x = 0;
			}
			else if (spawn == eSpawnPosition.N || spawn == eSpawnPosition.E || spawn == eSpawnPosition.NE)
			{
				result.x = -result.x;
			}

			if (spawn == eSpawnPosition.NE || spawn == eSpawnPosition.SW)
			{
				result.z = 0;
			}
			else if (spawn == eSpawnPosition.N || spawn == eSpawnPosition.W || spawn == eSpawnPosition.NW)
			{
				result.z = -result.z;
			}
		}
		return result;
	}

	/// <summary>
	/// Runs only after the server accepts defence entry. It builds one progress toggle per wave,
	/// then runs each wave: wait, portal effects, a five-second countdown, and spawning the
	/// preloaded heroes.
	/// </summary>
	IEnumerator DefenceWave(int stageIdx)
	{
		BattleStart();

		var wait = new WaitForSeconds(1f);

		var stageData = DataManager.GetDefenceData(stageIdx);
		if (stageData == null || stageData.waveDefs.Length == 0)
		{
			Debug.LogWarningFormat("DefenceData is Null (StageIdx : {0})", stageIdx);
			yield break;
		}

		var enemyHeroes = CharacterManager.Instance.heroes.Where(h => h.side == eBattleSide.Offense).ToList();

		// create wave toggles
		var toggles = new List<UIToggle>();
		// maxCount leaves out the last wave, so the bar reaches 1 when the last wave starts. With
		// waves of 3, 4 and 5 heroes, maxCount is 7, the single middle toggle sits at 3/7, and
		// wave 3 starts at 7/7.
		var length = stageData.waveDefs.Length - 1;
		var maxCount = enemyHeroes.Count - stageData.waveDefs[length].heroes.Length;
		toggles.Add(mBattleUI.waveFirstToggle);
		{
			var start_x = mBattleUI.waveFirstToggle.transform.localPosition.x;
			var diff_x = mBattleUI.waveLastToggle.transform.localPosition.x - start_x;
			var waveCount = 0;
			for (var i = 1; i < length; i++)
			{
				waveCount += stageData.waveDefs[i - 1].heroes.Length;
				var rate = (float) waveCount / (float) maxCount;
				var curr_x = diff_x * rate + start_x;

				var obj = NGUITools.AddChild(mBattleUI.waveProgressBar.gameObject, mBattleUI.waveLastToggle.gameObject);
				obj.transform.localPosition = new Vector3(curr_x, mBattleUI.waveLastToggle.transform.localPosition.y, 0);
				var toggle = obj.GetComponent<UIToggle>();
				toggles.Add(toggle);
			}
		}
		toggles.Add(mBattleUI.waveLastToggle);

		// start waves
		var curWaveHeroes = new List<Hero>();
		var enemyCount = 0;
		var curWaveIdx = 0;
		while (curWaveIdx < stageData.waveDefs.Length)
		{
			var curWaveData = stageData.waveDefs[curWaveIdx];

			// Elapsed seconds are counted from a remaining time that starts at 86400; 86390
			// remaining means 10 elapsed. The wait then ticks one second per loop instead of
			// re-reading the clock.
			var elapsedTime = Mathf.CeilToInt(86400f - Battle.Instance.remianTime);
			while (elapsedTime < curWaveData.spawnTime)
			{
				// Adds the enemies of earlier waves to those of the current wave whose hero and
				// all minions are dead. With 7 sent so far, 4 in this wave and 1 of them cleared,
				// the count is 4.
				var stageCount = enemyCount - curWaveHeroes.Count + curWaveHeroes.Count(h => h.isDead && h.minions.All(m => m.isDead));
				mBattleUI.waveProgressBar.value = (float) stageCount / (float) maxCount;

				// 소환된 유닛이 다죽으면 다음 웨이브 진행해준다
				if (enemyHeroes.Where(h => h.isSpawned).All(h => h.isDead && h.minions.All(m => m.isDead)))
				{
					break;
				}

				yield return wait;
				elapsedTime++;
			}

			mBattleUI.waveProgressBar.value = (float) enemyCount / (float) maxCount;
			toggles[curWaveIdx].value = true;

			mBattleUI.curWaveLabel.text = Localization.GetTextFormat("UI_DEFENCE_WAVE_INFO", curWaveIdx + 1, stageData.waveDefs.Length);

			var vTargets = new List<Vector3>();
			for (var i = 0; i < curWaveData.heroes.Length; i++)
			{
				var pos = GetSpawnPosition((eSpawnPosition) curWaveData.spawns[i]);
				// Each portal sits 1.08 times farther out than its spawn point, at height 3.5,
				// facing the spawn point at the same height. For (23,0,-23) it sits at
				// (24.84,3.5,-24.84).
				var vPortalPos = pos * 1.08f;
				var vLookAt = pos;
				vPortalPos.y = 3.5f;
				vLookAt.y = vPortalPos.y;

				var vPortal = EffectPool.Play("HeroPortal", vPortalPos);
				vPortal.transform.LookAt(vLookAt);

				vTargets.Add(pos);
			}

			mBattleUI.waveStartObj.gameObject.SetActive(curWaveIdx == 0);

			// Counts down from 5 to 1, showing sprites "text_5" to "text_1" for one second each.
			var waitCount = 5;
			while (waitCount > 0)
			{
				mBattleUI.waveWaitCountSprite.spriteName = string.Format("text_{0}", waitCount--);
				mBattleUI.waveWaitCountSprite.MakePixelPerfect();
				mBattleUI.waveWaitCountSprite.gameObject.SetActive(true);
				yield return wait;
			}
			mBattleUI.waveWaitCountSprite.gameObject.SetActive(false);
			mBattleUI.waveStartObj.gameObject.SetActive(false);

			curWaveHeroes.Clear();
			enemyCount += curWaveData.heroes.Length;
			for (var i = 0; i < curWaveData.heroes.Length; i++)
			{
				// A hero missing from the preloaded list is skipped, and vTargets[i] still matches
				// heroes[i]. A hero with dataId "Dummy" spawns without the drop effect and without
				// switching to battle behaviour.
				var uid = string.Format("{0}_wave{1}_{2}", curWaveData.heroes[i], curWaveIdx, i);
				var hero = enemyHeroes.Find(h => h.uid == uid);
				if (hero)
				{
					hero.Spawn(vTargets[i]);
					hero.SpawnMinions(vTargets[i], eEntityFSM.Battle, true);

					if (hero.dataId != "Dummy")
					{
						// A. create effect after spawning
						EffectPool.Play("DropHero", hero.cachedTransform.position);

						hero.SetFSM(eEntityFSM.Battle);
						hero.PrepareBattle();
					}

					curWaveHeroes.Add(hero);
				}
			}

			curWaveIdx++;
		}

		// After the last wave, this polls every second until every preloaded enemy and its minions
		// are dead. It exits early if the battle has already been finished elsewhere.
		while (!enemyHeroes.All(h => h.isDead && h.minions.All(m => m.isDead)))
		{
			if (Battle.Instance.status == eBattleStatus.Finish)
			{
				yield break;
			}

			yield return wait;
		}

		Battle.Instance.status = eBattleStatus.Finish;
	}
}
}
