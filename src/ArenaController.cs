/*
 * Runs the arena and tomb-raid battle scene on top of the town controller. Awake adds a Battle
 * component with two player slots. Start loads the map, then both zones' buildings and heroes for
 * the current Battle.mode, and sets isLoadingCompleted only once the deploy boundary prefab
 * exists. After that, battle status changes drive the flow: Ready shows the boundary, StartRequest
 * either sends an arena start packet or starts a tomb raid locally, and Finish reports the result
 * and either shows the result UI or returns to town. Zone 0 holds the local player's side and zone
 * 1 the opponent's, and picking is limited to zone 0 buildings.
 */
#pragma warning disable 618
#pragma warning disable 114

namespace TalvoVia
{
    using UnityEngine;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using DG.Tweening;

	public class ArenaController : TownController
    {
        /// <summary>
        /// Either reused from UIManager or created asynchronously in Start, which waits until it is
        /// set before using it.
        /// </summary>
        BattleUI mBattleUI;
        /// <summary>
        /// Created asynchronously and hidden at once; it is shown only when a finish response
        /// arrives that is not a defeat.
        /// </summary>
        ArenaBattleResultUI mBattleResultUI;

        /// <summary>
        /// Instantiated from an asset bundle in Start, and isLoadingCompleted waits for it.
        /// ShowUnitDeployBoundary does nothing while it is null.
        /// </summary>
        GameObject mUnitDeployBoundaryObj;

        /// <summary>
        /// Set when the server sent zone 0 with at least one unplaced building. The start request
        /// then resends the positions of every zone 0 building, not just the unsynced ones.
        /// </summary>
        bool mIsNeedPosUpdate;

        /// <summary>
        /// Subscribing here means every status change of the battle reaches OnBattleStatusChanged.
        /// Slot 0 is the local avatar, and slot 1 is filled in Start depending on the mode.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            var battle = gameObject.AddComponent<Battle>();
            battle.onStatusChanged += this.OnBattleStatusChanged;

            Battle.Instance.players = new Player[2];
            Battle.Instance.players[0] = Avatar.Instance;
        }

        /// <summary>
        /// Coroutine that builds the whole battle. isLoadingCompleted stays false until the scene,
        /// heroes and deploy boundary are all ready.
        /// </summary>
        IEnumerator Start()
        {
            isLoadingCompleted = false;

            // An existing BattleUI is re-initialised. Otherwise it is created asynchronously and
            // assigned in the callback.
            mBattleUI = Singleton<UIManager>.Instance.GetUI<BattleUI>();
            if (mBattleUI != null)
            {
                mBattleUI.Init();
            }
            else
            {
                Singleton<UIManager>.Instance.CreateAsync<BattleUI>((ui, parms)=>
                    { mBattleUI = ui; });
            }

            Singleton<UIManager>.Instance.CreateAsync<ArenaBattleResultUI>((ui, parms)=>
                {
                    mBattleResultUI = ui;
                    mBattleResultUI.gameObject.SetActive(false);
                });

            yield return StartCoroutine(LoadBackground("map/arena"));

            // BattleUI may still be coming from CreateAsync; both mode branches below, Prepare and
            // the status handlers dereference it.
            while (mBattleUI == null)
                yield return Const.WAIT_FOR_END_OF_FRAME;

            // In arena mode, modeParams[1] carries the server's prepare response, with one
            // building list per zone.
            if (Battle.mode == eBattleMode.Arena)
            {
                C2S.ArenaBattlePrepareResponse arenaInfo = (C2S.ArenaBattlePrepareResponse)Singleton<GameMain>.Instance.modeParams[1];
                for (int zoneIndex = 0; zoneIndex < arenaInfo.buildings.Length; ++zoneIndex)
                {
                    List<PM_Building> buildings = arenaInfo.buildings[zoneIndex];

                    // A coordinate of -1 marks an unplaced building, and then the whole zone is
                    // laid out from a template. The template is picked by HeroHall count: 3 halls
                    // read arenaZoneTempleteData[2]. This assumes at least one HeroHall.
                    if (buildings.Any(b => b.x == -1 || b.z == -1))
                    {
                        // Only zone 0 needs the flag, because only the local zone's positions are
                        // sent back in the start request.
                        if(zoneIndex == 0)
                        {
                            mIsNeedPosUpdate = true;
                        }

                        int heroHallCount = buildings.Count(b => b.dataId == "HeroHall");
                        ArenaZoneTempleteData data = DataManager.arenaZoneTempleteData[heroHallCount - 1];
                        if (data != null)
                        {
                            int heroHallIndex = 0;
                            for (int index = 0; index < buildings.Count; ++index)
                            {
                                ArenaZoneTempleteData.Placement p;
                                if (buildings[index].dataId == "HeroHall")
                                {
                                    // HeroHalls are matched in list order to placements
                                    // "HeroHall_0", "HeroHall_1" and so on. Other buildings match
                                    // their dataId directly. A building with no matching placement
                                    // keeps its coordinates.
                                    p = data.placements.Find(_p => _p.id == string.Format("{0}_{1}", buildings[index].dataId, heroHallIndex));
                                    heroHallIndex++;
                                }
                                else
                                {
                                    p = data.placements.Find(_p => _p.id == buildings[index].dataId);
                                }

                                if (p != null)
                                {
                                    buildings[index].x = p.x;
                                    buildings[index].z = p.z;
                                }
                            }
                        }
                    }
                }

                Battle.Instance.players[1] = Player.FromPacket(arenaInfo.playerInfo);
                // The owner and active zone index are set before each load, so the buildings and
                // heroes loaded next belong to zone i and player i.
                for (int i = 0; i < arenaInfo.buildings.Length; ++i)
                {
                    TownMain.Owner = Battle.Instance.players[i];
                    Ground.Instance.activeZoneIndex = i;

                    yield return StartCoroutine(LoadBuildings(TownMain.Owner.race, arenaInfo.buildings[i]));
                    if (i == 0)
                    {
                        // Zone 0 gets the local heroes from the Arena formation group as Offense.
                        // Zone 1 gets the opponent's heroes from the packet as Defense.
                        yield return StartCoroutine(LoadMyHeroes(eFormationGroup.Arena, eEntityFSM.Peace, eBattleSide.Offense, true));

                        IEnumerable<Hero> myHeroes = CharacterManager.Instance.GetHeroes(eBattleSide.Offense);
                        for (int j = 0; j < myHeroes.Count(); ++j)
                        {
                            Hero hero = myHeroes.ElementAt(j);
                            hero.PrepareBattle();

                            foreach (Minion minion in hero.minions)
                            {
                                minion.PreloadEffects();
                            }
                        }
                        mBattleUI.SetMyHeroList(myHeroes);
                    }
                    else if(i == 1)
                    {
                        yield return StartCoroutine(LoadHeroes(TownMain.Owner.race, arenaInfo.heroes, arenaInfo.playerInfo.formation, arenaInfo.playerInfo.heroHallIds,
                            eEntityFSM.Peace, eBattleSide.Defense, true));

                        IEnumerable<Hero> enemyHeroes = CharacterManager.Instance.GetHeroes(eBattleSide.Defense);
                        for (int j = 0; j < enemyHeroes.Count(); ++j)
                        {
                            Hero hero = enemyHeroes.ElementAt(j);
                            hero.PrepareBattle();

                            foreach (Minion minion in hero.minions)
                            {
                                minion.PreloadEffects();
                            }
                        }
                    }
                }

                mBattleUI.InitArena(arenaInfo);
            }
            else if(Battle.mode == eBattleMode.TombRaid)
            {
                // In tomb-raid mode, modeParams[1] is the raid state and modeParams[2] is the
                // formation, which may contain empty slots.
                PM_TombRaid tombRaid = (PM_TombRaid)Singleton<GameMain>.Instance.modeParams[1];
                string[] formation = (string[])Singleton<GameMain>.Instance.modeParams[2];
                // Starting rage is capped at 10: a stored rageCount of 14 begins the battle at 10.
                Battle.Instance.SetRage(0, Mathf.Min(tombRaid.rageCount, 10f));

                List<string> heroIds = new List<string>();
                // Empty formation slots are dropped, so heroIds keeps only filled slots in their
                // original order.
                for (int i = 0; i < formation.Length; ++i)
                {
                    if(!string.IsNullOrEmpty(formation[i]))
                    {
                        heroIds.Add(formation[i]);
                    }
                }

                // Difficulty is 1-based while clearStep is used directly as the index of the step
                // to fight.
                TombRaidData tombRaidData = DataManager.tombRaidData[tombRaid.difficulty - 1];
                TombRaidData.StepDef stepData = tombRaidData.stepDefs[tombRaid.clearStep];

                Player enemyPlayer = new Player();
                // The synthetic enemy uid joins the raid data id and the step index, so each step
                // gets its own identity.
                enemyPlayer.uid = string.Format("{0}_{1}", tombRaidData.id, tombRaid.clearStep);
                enemyPlayer.level = stepData.level;
                enemyPlayer.name = tombRaidData.id;
                enemyPlayer.race = stepData.race;
                Battle.Instance.players[1] = enemyPlayer;

                // The enemy zone template is chosen by enemy hero count: 3 heroes read template
                // index 2. Placement 0 becomes the ArenaHall and every later placement a HeroHall,
                // with uids such as "Enemy_HeroHall_1".
                ArenaZoneTempleteData enemyZoneData = DataManager.arenaZoneTempleteData[stepData.heroes.Length - 1];
                List<PM_Building> enemyBuildings = new List<PM_Building>();
                for (int i = 0; i < enemyZoneData.placements.Count; ++i)
                {
                    PM_Building building = new PM_Building();
                    building.dataId = (i == 0) ? "ArenaHall" : "HeroHall";
                    building.level = 1;
                    building.x = enemyZoneData.placements[i].x;
                    building.z = enemyZoneData.placements[i].z;
                    building.uid = string.Format("{0}_{1}_{2}", "Enemy", building.dataId, i);
                    enemyBuildings.Add(building);
                }

                // The local side uses the template for the number of filled formation slots. At
                // least one hero is required, otherwise the index would be -1.
                ArenaZoneTempleteData myZoneData = DataManager.arenaZoneTempleteData[heroIds.Count - 1];
                List<PM_Building> myBuildings = new List<PM_Building>();
                for (int i = 0; i < myZoneData.placements.Count; ++i)
                {
                    PM_Building building = new PM_Building();
                    building.dataId = (i == 0) ? "ArenaHall" : "HeroHall";
                    building.level = 1;
                    building.x = myZoneData.placements[i].x;
                    building.z = myZoneData.placements[i].z;
                    building.uid = string.Format("{0}_{1}_{2}", "My", building.dataId, i);
                    myBuildings.Add(building);
                }

                TownMain.Owner = Battle.Instance.players[0];
                Ground.Instance.activeZoneIndex = 0;
                yield return StartCoroutine(LoadBuildings(TownMain.Owner.race, myBuildings));
                for (int i = 0; i < heroIds.Count; ++i)
                {
                    // Hero i is housed in building i + 1 because building 0 is the ArenaHall. The
                    // template must therefore have at least heroIds.Count + 1 placements.
                    CharacterManager.Instance.AddHero(heroIds[i], TownMain.Owner.race, eEntityFSM.Peace, Vector3.zero, myBuildings[i + 1].uid, eBattleSide.Offense, true);
                }

                List<Hero> myHeroes = CharacterManager.Instance.GetHeroes(eBattleSide.Offense).ToList();
                for (int i = 0; i < myHeroes.Count; ++i)
                {
                    myHeroes[i].PrepareBattle();

                    foreach (Minion minion in myHeroes[i].minions)
                    {
                        minion.PreloadEffects();
                    }
                }
                mBattleUI.SetMyHeroList(myHeroes);

                TownMain.Owner = Battle.Instance.players[1];
                Ground.Instance.activeZoneIndex = 1;
                yield return StartCoroutine(LoadBuildings(TownMain.Owner.race, enemyBuildings));
                for (int i = 0; i < stepData.heroes.Length; ++i)
                {
                    // Enemy heroes come from the step's preset definitions rather than
                    // player-owned hero ids, and they are housed the same way in HeroHalls 1..n.
                    CharacterManager.Instance.AddHeroPreset(stepData.heroes[i], TownMain.Owner.race, eEntityFSM.Peace, Vector3.zero, enemyBuildings[i + 1].uid, eBattleSide.Defense);
                }

                List<Hero> enemyHeroes = CharacterManager.Instance.GetHeroes(eBattleSide.Defense).ToList();
                for (int i = 0; i < enemyHeroes.Count; ++i)
                {
                    enemyHeroes[i].PrepareBattle();

                    foreach (Minion minion in enemyHeroes[i].minions)
                    {
                        minion.PreloadEffects();
                    }
                }

                mBattleUI.InitTombRaid(enemyPlayer);
            }

            // Runs for both modes, so every hero on both sides ends up prepared with its battle
            // HUD visible.
            CharacterManager.Instance.heroes.ForEach(hero =>
            {
                hero.PrepareBattle();
                hero.ShowBattleHUD(true);
            });

            // Reset to the local zone after loading zone 1, so later interaction targets the
            // player's own buildings.
            Ground.Instance.activeZoneIndex = 0;

            Battle.Instance.Prepare();

            // The boundary sits at z = -19.5. The wait loop below keeps loading incomplete until
            // the asynchronous instantiate has run.
            StartCoroutine(AssetBundleManager.GetAssetAsync<GameObject>("prefab", "UnitDeployBoundary_arena", prefab =>
                {
                    mUnitDeployBoundaryObj = Object.Instantiate<GameObject>(prefab);
                    mUnitDeployBoundaryObj.transform.localPosition = new Vector3(0, 0, -19.5f);
                }));

            while (mUnitDeployBoundaryObj == null)
                yield return Const.WAIT_FOR_END_OF_FRAME;

            isLoadingCompleted = true;
        }

        /// <summary>
        /// Reacts to every status change of the Battle component. Arena mode round-trips to the
        /// server at start and finish, while tomb raid starts locally and reports only at the end.
        /// </summary>
        void OnBattleStatusChanged()
        {
            switch (Battle.Instance.status)
            {
            case eBattleStatus.Ready:
                RtsCamera.Instance.OnVRCamera(true, true);
                mBattleUI.SetTimer("UI_BATTLE_TIMER_START");
                break;
            case eBattleStatus.Wartime:
                ShowUnitDeployBoundary(false, 0f);
                break;
            case eBattleStatus.StartRequest:
                // A selected building is deselected before the battle begins, so no selection
                // stays active during wartime.
                if (TownMain.BuildingSelected)
                    TownMain.Instance.SelectBuilding();

                if (Battle.mode == eBattleMode.Arena)
                {
                    C2S.ArenaBattleStartRequest req = new C2S.ArenaBattleStartRequest();
                    // If the flag is set, all zone 0 buildings are sent. Otherwise only those
                    // whose tile position is not synced are sent. If neither applies,
                    // updateBuildings is left unset. The 2D tilePos.y becomes the packet's z.
                    IEnumerable<Building> myBuildings = Ground.Instance.Buildings.Where(b => b.zoneIndex == 0);
                    if (mIsNeedPosUpdate || myBuildings.Any(b=>!b.isTilePosSynced))
                    {
                        if(!mIsNeedPosUpdate)
                        {
                            myBuildings = myBuildings.Where(b=>!b.isTilePosSynced);
                        }

                        req.updateBuildings = new List<PM_BuildingMini>(myBuildings.Count());
                        foreach (Building b in myBuildings)
                        {
                            PM_BuildingMini mini = new PM_BuildingMini();
                            mini.uid = b.uid;
                            mini.x = b.tilePos.x;
                            mini.z = b.tilePos.y;
                            req.updateBuildings.Add(mini);
                        }
                    }

                    // The battle does not start here; BattleStart runs only when the response
                    // reports OK.
                    Singleton<Network>.Instance.SendPacketAsync<C2S.ArenaBattleStartRequest, C2S.ArenaBattleStartResponse>(req, OnArenaBattleStartResponse);
                }
                else if (Battle.mode == eBattleMode.TombRaid)
                {
                    // Tomb raid needs no start request and goes straight to wartime, then hero HP
                    // rates are applied.
                    BattleStart();

                    Battle.Instance.SetHeroHpRate();
                }
                break;
            case eBattleStatus.Finish:
                RtsCamera.Instance.OnVRCamera(false, true);
                mBattleUI.EndFollowCamera();

                if (Battle.mode == eBattleMode.Arena)
                {
                    C2S.ArenaBattleFinishRequest req = new C2S.ArenaBattleFinishRequest();
                    req.battleResult = Battle.Instance.result;

                    Singleton<Network>.Instance.SendPacketAsync<C2S.ArenaBattleFinishRequest, C2S.ArenaBattleFinishResponse>(req, OnArenaBattleFinishResponse);
                }
                else if (Battle.mode == eBattleMode.TombRaid)
                {
                    // Collects the ids and HP rates of Offense heroes and the HP rates of Defense
                    // heroes, in CharacterManager's hero order.
                    List<string> heroIds = new List<string>();
                    List<float> heroHpRates = new List<float>();
                    List<float> enemyHpRates = new List<float>();
                    for (int i = 0; i < CharacterManager.Instance.heroes.Count; ++i)
                    {
                        Hero hero = CharacterManager.Instance.heroes[i];
                        if(hero.side == eBattleSide.Offense)
                        {
                            heroIds.Add(hero.uid);
                            heroHpRates.Add(hero.hpRate);
                        }
                        else if(hero.side == eBattleSide.Defense)
                        {
                            enemyHpRates.Add(hero.hpRate);
                        }
                    }

                    C2S.TombRaidBattleFinishRequest req = new C2S.TombRaidBattleFinishRequest();
                    req.battleResult = Battle.Instance.result;
                    req.isGiveUp = Battle.Instance.isGiveUp;
                    req.rageCount = Battle.Instance.offenseRageCount;
                    req.heroIds = heroIds.ToArray();
                    req.heroHpRates = heroHpRates.ToArray();
                    req.enemyHpRates = enemyHpRates.ToArray();
                    Singleton<Network>.Instance.SendPacketAsync<C2S.TombRaidBattleFinishRequest, C2S.TombRaidBattleFinishResponse>(req, TombRaidBattleFinishResponse);
                }
                else
                {
                    // Any other mode has nothing to report and returns to town immediately.
                    Leave();
                }
                break;
            }
        }

        /// <summary>
        /// On failure the message key is "UI_" plus the upper-cased result name, and confirming the
        /// box leaves the battle.
        /// </summary>
        void OnArenaBattleStartResponse(C2S.ArenaBattleStartRequest request, C2S.ArenaBattleStartResponse response)
        {
            if (response.result == C2S.peArenaBattleResult.OK)
            {
                BattleStart();
            }
            else
            {
                PopupMessageBox.Show(string.Empty, Localization.GetText("UI_" + response.result.ToString().ToUpper()), eMessageBoxType.OK, Leave);
            }
        }

        /// <summary>
        /// Sets wartime, switches every hero and minion to the Battle state, and sends each one
        /// toward the opposing ArenaHall.
        /// </summary>
        void BattleStart()
        {
            Battle.Instance.status = eBattleStatus.Wartime;
            mBattleUI.SetTimer("UI_BATTLE_TIMER_FINISH");
            mBattleUI.OnBattleStarted();

            foreach (Hero hero in CharacterManager.Instance.heroes)
            {
                mBattleUI.OnDeployed(hero);
                hero.SetFSM(eEntityFSM.Battle);

                foreach (Minion minion in hero.minions)
                {
                    minion.SetFSM(eEntityFSM.Battle);
                }
            }

            // Index 0 holds zone 1's hall and index 1 holds zone 0's hall, so a hero with
            // sideIndex 0 attacks the opponent's hall. If a zone has no ArenaHall, its entry is
            // null.
            Building[] allTargets = new Building[]{ 
                Ground.Instance.Buildings.Where(b => b.zoneIndex == 1 && b.dataId == "ArenaHall").FirstOrDefault(), 
                Ground.Instance.Buildings.Where(b => b.zoneIndex == 0 && b.dataId == "ArenaHall").FirstOrDefault() };
            foreach (Hero hero in CharacterManager.Instance.heroes)
            {
                Building target = allTargets[hero.sideIndex];
                hero.aiPath.Request(ePathRequestType.BattleTarget, target, 0.1f);
                foreach (Minion minion in hero.minions)
                {
                    minion.aiPath.Request(ePathRequestType.BattleTarget, target, 0.1f);
                }
            }
        }

        /// <summary>
        /// A failed response, or a defeat, leaves immediately. Otherwise the result UI shows the
        /// relic gain.
        /// </summary>
        void TombRaidBattleFinishResponse(C2S.TombRaidBattleFinishRequest request, C2S.TombRaidBattleFinishResponse response)
        {
            if(response.result)
            {
                if(Battle.Instance.result == eBattleResult.Defeat)
                {
                    Leave();
                }
                else
                {
                    mBattleResultUI.gameObject.SetActive(true);
                    // The gain must be computed before the avatar's relic is overwritten: a new
                    // total of 120 against a current 100 shows 20.
                    mBattleResultUI.SetResult(response.relic - (int)Avatar.Instance.relic);
                    Avatar.Instance.relic.value = response.relic;
                }
            }
            else
            {
                Leave();
            }
        }

        /// <summary>
        /// Mirrors the tomb-raid handling: OK with a non-defeat result shows the result UI and
        /// stores the new arena points. A non-OK result shows the localized error and leaves.
        /// </summary>
        void OnArenaBattleFinishResponse(C2S.ArenaBattleFinishRequest request, C2S.ArenaBattleFinishResponse response)
        {
            if (response.result == C2S.peArenaBattleResult.OK)
            {
                if(Battle.Instance.result == eBattleResult.Defeat)
                {
                    Leave();
                }
                else
                {
                    mBattleResultUI.gameObject.SetActive(true);
                    mBattleResultUI.SetResult(response);
                    Avatar.Instance.arenaPoint = response.arenaPoint;
                }
            }
            else
            {
                PopupMessageBox.Show(string.Empty, Localization.GetText("UI_" + response.result.ToString().ToUpper()), eMessageBoxType.OK, Leave);
            }
        }

        /// <summary>
        /// Leaves the town scene first, then switches the game mode to Town in the completion
        /// callback.
        /// </summary>
        void Leave()
        {
            TownMain.Instance.Leave(() =>
                    Singleton<GameMain>.Instance.SetMode(eGameMode.Town));
        }

        /// <summary>
        /// Entering Ready shows the deploy boundary for 180 seconds, or until the Wartime status
        /// hides it.
        /// </summary>
        public override void OnReady()
        {
            base.OnReady();

            Battle.Instance.status = eBattleStatus.Ready;

            ShowUnitDeployBoundary(true, 180f);
        }

        /// <summary>
        /// Fades the battle UI out, waits 0.2 seconds for the fade, then destroys both battle UIs.
        /// </summary>
        public override IEnumerator Finish()
        {
            mBattleUI.Fade(false);
            yield return new WaitForSeconds(0.2f);

            Singleton<UIManager>.Instance.Destroy(mBattleUI);
            Singleton<UIManager>.Instance.Destroy(mBattleResultUI);
        }

        /// <summary>
        /// DOKill stops running tweens on the boundary, so a hide also cancels the delayed drop
        /// queued by an earlier show. Showing raises it to y = 0 in 0.5 seconds, then lowers it to
        /// y = -5 after the given duration.
        /// </summary>
        void ShowUnitDeployBoundary(bool show, float duration)
        {
            if (mUnitDeployBoundaryObj)
            {
                Transform trans = mUnitDeployBoundaryObj.transform;
                trans.DOKill();
                if (show)
                {
                    trans.DOLocalMoveY(0f, 0.5f).OnComplete(() => trans.DOLocalMoveY(-5f, 0.5f).SetDelay(duration));
                }
                else
                {
                    trans.DOLocalMoveY(-5f, 0.5f);
                }
            }
        }

        #region Pick & Drag

        /// <summary>
        /// Building moves can only begin while the battle is in Ready, which is the deployment
        /// phase before the start request.
        /// </summary>
        public override void OnPressStart()
        {
            if (Battle.Instance.status == eBattleStatus.Ready)
            {
                OnBuildingMoveStart();
            }
        }

        public override void OnPress(float pressTime)
        {
            OnBuildingPress(pressTime);
        }

        /// <summary>
        /// When a drag happened, the drag-end handler finishes the move instead, so the move is not
        /// ended twice.
        /// </summary>
        public override void OnPressEnd()
        {
            if (!TownMain.Instance.isDragging)
            {
                OnBuildingMoveEnd();
            }
        }

        public override void OnDragStart()
        {
            OnBuildingDragStart();
        }

        public override void OnDrag()
        {
            OnBuildingDrag();
        }

        public override void OnDragEnd()
        {
            OnBuildingDragEnd();
        }

        /// <summary>
        /// Only a clicked building in zone 0 can be picked, so the opponent's zone stays fixed.
        /// </summary>
        public override bool IsPickable() 
        {
            if (mBuildingClicked != null && mBuildingClicked.zoneIndex == 0)
            {
                return true;
            }
            return false;
        }

        #endregion
    }
}
