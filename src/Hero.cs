/*
 * Runs a battle hero unit. Init loads its data and model, builds its state machine and path
 * smoothing, and OnComplete_LoadCharacter then settles the decoy model that IsLoadedAllAssets
 * waits on. During battle the hero ticks its minions and owns its decoys, pets and pawns, placing
 * each on a path node found near a slot around itself. GetTargets gathers candidates by skill
 * target type, narrows them through FilterTargets, orders them and caps their number. Skill
 * functions applied to the hero spawn companions, change cooldowns and attack power, swap its
 * model, or arm trigger skills keyed as name_index that Damage and OnTriggerActiveSkills later
 * fire.
 */
#region

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Core.PathCore;
using DG.Tweening.Plugins.Options;
using Pathfinding;
using UnityEngine;
using Vectrosity;
using Path = Pathfinding.Path;

#endregion

namespace TalvoVia
{
    public class Hero : Unit
    {
        #region Variables

        /// <summary>
        /// Container object that CreateMinions makes beside the hero, under the same parent;
        /// Destroy removes it together with the hero.
        /// </summary>
        public GameObject goMinions;

        protected HeroData mData;
        /// <summary>
        /// Becomes true once the decoy model this hero needs is loaded or known to be unneeded; for
        /// every hero but "Dummy", IsLoadedAllAssets stays false until then.
        /// </summary>
        public bool checkCompleteDecoyPrefab;

        /// <summary>
        /// Handle of the running ProcessGoToHome coroutine, kept so a repeated GoToHome can stop
        /// the earlier one first.
        /// </summary>
        protected Coroutine mGoToHomeCoroutine;
        #endregion

        /// <summary>
        /// Skills armed by ActiveSkill_Trigger, keyed as trigger name plus index ("HP40P_0",
        /// "HP40P_1", ...) so several skills can wait on one trigger; OnTriggerActiveSkills walks
        /// these indices from zero.
        /// </summary>
        public Dictionary<string, ActiveSkill> triggerActiveSkills = new Dictionary<string, ActiveSkill>();
        /// <summary>
        /// Support skills that ApplySkillFunction compares by reference; a trigger coming from one
        /// of them is built as an AidSkill rather than a plain ActiveSkill.
        /// </summary>
        public AidSkill[] aidSkills;
        #region Properties

        public HeroData data
        {
            get { return mData; }
            set
            {
                // The setter also writes characterData, so the base class follows every swap of
                // the data, including the decoyData swap in Init.
                mData = value;

                characterData = value;
            }
        }

        public string uid
        {
            get { return info != null ? info.uid : string.Empty; }
        }

        public override int level
        {
            // Without a cache the hero reports level 1, while GetLevel falls back to mLevel
            // instead.
            get { return info != null ? info.level : 1; }
        }

        public string name
        {
            get { return data != null ? data.fullName : string.Empty; }
        }

        /// <summary>
        /// Running total of the raw damage values received from Hero attackers, added after base
        /// damage is applied; damage from any other attacker is not counted.
        /// </summary>
        public int enduredDamage { get; set; }
        /// <summary>
        /// Init sets this to an empty array, so the minion loops in DoFixedUpdate, ProcessGoToHome
        /// and IsLoadedAllAssets do nothing until CreateMinions runs.
        /// </summary>
        public Minion[] minions { get; protected set; }
        /// <summary>
        /// Decoys and pets share this list; DestroyDecoys kills its members and clears it.
        /// </summary>
        public List<Hero> decoys { get; protected set; }
        /// <summary>
        /// Pawns stay in this list after death so CreatePawn can revive them instead of making new
        /// ones.
        /// </summary>
        public List<Hero> pawns { get; protected set; }
        /// <summary>
        /// Set on decoys, pets and pawns to the hero that spawned them and null on a genuine hero;
        /// PrepareBattle, ShowBattleHUD and the trigger level choice use that difference.
        /// </summary>
        public Hero ownerHero { get; protected set; }
        public HeroCache info { get; protected set; }
        public bool isDeployed { get; set; }
        public GameObject goLocation { get; set; }
        /// <summary>
        /// Holds the hero's own model while TransformSkill shows a copy of another hero's model;
        /// RestoreOrigialEntity swaps it back and clears it.
        /// </summary>
        public GameObject goEntityOrginal { get; set; }
        #endregion

        #region Implementations

        /// <summary>
        /// Returns false only when no hero data exists for cache.dataId, and stops there with the
        /// hero only partly set up. A decoy cache replaces the data with the hero's decoyData, so
        /// data.id then names the decoy. The model load starts before SetFSM, and the active skill
        /// is built only once data is final.
        /// </summary>
        public bool Init(HeroCache cache, eRaceType race, eEntityFSM fsmState, Vector3 position, eBattleSide battleSide = eBattleSide.None)
        {
            info = cache;
            data = DataManager.GetHeroData(cache.dataId);
            if (data == null)
                return false;

            if (info.isDecoy && data.decoyData != null)
                data = data.decoyData;

            // Companion collections are rebuilt on each Init, so nothing from an earlier setup is
            // kept.
            minions = new Minion[0];
            decoys = new List<Hero>();
            pawns = new List<Hero>();

            this.race = race;
            side = battleSide;

            ResetEntityObject();
            cachedTransform.position = position;

            // Decoys never load their own bundle; they reuse the prefab their genuine hero stored
            // in decoyPrefabs under the plain id, so an id such as "X_Decoy" is looked up as "X".
            // The genuine hero therefore has to pass through OnComplete_LoadCharacter first.
            if (info.isDecoy)
            {
                string key = data.id.Replace("_Decoy", string.Empty);
                GameObject goValue;
                if (CharacterManager.Instance.decoyPrefabs.TryGetValue(key, out goValue))
                    OnLoaded_Assetbundle(goValue, OnComplete_LoadCharacter);
                else
                    Debug.LogErrorFormat("{0} Decoy prefab not found!", data.id);
            }
            else
                LoadCharacter(OnComplete_LoadCharacter);

            SetFSM(fsmState);

            // An active skill exists only when the cache carries one, and it is built from data.id
            // at the cached skill level.
            if (info != null && info.activeSkill != null)
            {
                activeSkill = new ActiveSkill();
                activeSkill.Init(data.id, info.activeSkill.level, this);
            }

            // Air units switch to the next waypoint at a distance of 2 and look 0.5 ahead; ground
            // units get one smoothing iteration on their paths.
            var radiusModifier = aiPath.gameObject.AddComponent<SimpleSmoothModifier>();
            if (unitData.isAirUnit)
            {
                aiPath.pickNextWaypointDist = 2;
                aiPath.forwardLook = 0.5f;
            }
            else
            {
                radiusModifier.iterations = 1;
            }

            return true;
        }

        /// <summary>
        /// Runs once the model is ready: parents it under the hero, tags it "Hero", then settles
        /// checkCompleteDecoyPrefab if that is still false.
        /// </summary>
        protected void OnComplete_LoadCharacter()
        {
            if (goEntity != null)
            {
                var tr = goEntity.transform;
                tr.SetParent(gameObject.transform);
                goEntity.tag = "Hero";
            }

            if (!checkCompleteDecoyPrefab)
            {
                // In the default battle mode no decoy model is needed, so loading counts as done.
                if (Battle.mode == default(eBattleMode))
                    checkCompleteDecoyPrefab = true;
                else if (!info.isDecoy && data.hasDecoy)
                {
                    // A null placeholder goes in before the load starts, so another hero with the
                    // same id finds the key and starts no second load; that hero marks itself
                    // complete at once, while the one that started the load waits for its
                    // callback.
                    if (!CharacterManager.Instance.decoyPrefabs.ContainsKey(data.id))
                    {
                        CharacterManager.Instance.decoyPrefabs.Add(data.id, null);
                        Singleton<AssetBundleManager>.Instance.StartCoroutine(AssetBundleManager.GetAssetAsync<GameObject>(GetAssetBundleName(), "Model_Decoy",
                            prefab =>
                            {
                                CharacterManager.Instance.decoyPrefabs[data.id] = prefab;
                                checkCompleteDecoyPrefab = true;
                            }));
                    }
                    else
                        checkCompleteDecoyPrefab = true;
                }
                else
                    checkCompleteDecoyPrefab = true;
            }
        }

        /// <summary>
        /// Kills this hero's decoys, and when it is itself a decoy removes it from its owner's
        /// list, before the minion container and the hero object are destroyed immediately.
        /// </summary>
        public void Destroy()
        {
            DestroyDecoys();
            if (ownerHero != null)
                ownerHero.decoys.Remove(this);

            if (goMinions)
                DestroyImmediate(goMinions);

            DestroyImmediate(gameObject);
        }

        protected override string GetAssetBundleName()
        {
            // A bundleName "b" gives "character/hero/b"; PreloadSounds derives the sound bundle
            // from this string.
            return "character/hero/" + data.bundleName;
        }

        protected override string GetPrefabName()
        {
            // Chooses among four prefabs: the full model or its LOD1 variant by useOriginalModel,
            // each with a decoy counterpart when the cache is a decoy.
            return GameSetting.Instance.useOriginalModel ?
                info.isDecoy ? "Model_Decoy" : "Model" :
                info.isDecoy ? "Model_Decoy_LOD1" : "Model_LOD1";
        }

        public override bool IsLoadedAllAssets()
        {
            // The "Dummy" hero skips its own model and decoy checks and waits only on its minions.
            if (dataId == "Dummy")
                return minions.All(m => m.IsLoadedAllAssets());

            return base.IsLoadedAllAssets() && checkCompleteDecoyPrefab && minions.All(m => m.IsLoadedAllAssets());
        }

        public void Spawn(Vector3 vTarget)
        {
            cachedTransform.position = Ground.Instance.GetSpawnPosition(vTarget);
        }

        public override void PreloadSounds()
        {
            if (dataId == "Dummy")
                return;

            // Swaps "character/" for "sound/" and lowercases the result, so "character/hero/B"
            // becomes "sound/hero/b"; the asset inside the bundle is named after data.id.
            var assetBundleName = GetAssetBundleName().Replace("character/", "sound/").ToLower();

            // Loading happens once per data.id; the first call creates the list and then goes on
            // to load.
            if (LoadedSoundBundleNames == null)
                LoadedSoundBundleNames = new List<string>();
            else if (LoadedSoundBundleNames.Contains(data.id))
                return;

            LoadedSoundBundleNames.Add(data.id);

            Singleton<AssetBundleManager>.Instance.StartCoroutine(AssetBundleManager.GetAssetAsync<GameObject>(assetBundleName, data.id, prefab =>
            {
                // The loaded prefab is instantiated and the instance is not kept here.
                if (prefab != null)
                    Instantiate(prefab);
            }));
        }

        public override int GetLevel()
        {
            return info != null ? info.level : mLevel;
        }

        public override void SetFSM(eEntityFSM fsmState)
        {
            // Captured before the machine is replaced, so Idle is set only when a machine is
            // assigned for the first time; later switches keep whatever state the base class
            // leaves.
            var isFirst = stateMachine == null;

            switch (fsmState)
            {
                case eEntityFSM.Peace:
                    stateMachine = new HeroPeaceFSM();
                    break;
                case eEntityFSM.Battle:
                    stateMachine = new HeroBattleFSM();
                    break;
                default:
                    // Any value other than Peace or Battle clears the machine before the base
                    // call.
                    stateMachine = null;
                    break;
            }

            base.SetFSM(fsmState);

            if (isFirst && stateMachine != null)
                SetState(eEntityState.Idle);
        }

        public override void DoFixedUpdate()
        {
            // Minions and the active skill advance from the hero's own fixed tick, after the base
            // update.
            base.DoFixedUpdate();

            for (int i = 0; i < minions.Length; i++)
                minions[i].DoFixedUpdate();

            if (activeSkill != null)
                activeSkill.DoFixedUpdate();
        }

        public override int GetLevelMax()
        {
            // The level cap comes from the hero's grade together with the medal held in the cache.
            return DataManager.GetHeroCurrentMaxLevel(data.grade, info.medal);
        }

        public override void PrepareBattle()
        {
            base.PrepareBattle();
            // Only genuine heroes with a ground attack skill preload its effects; that skill
            // object is built at level 1 with its label hidden and is not kept.
            if (ownerHero == null && !string.IsNullOrEmpty(data.groundAttackSkillId))
            {
                var ass = new ActiveSkill { showLabel = false };
                if (ass.Init(data.groundAttackSkillId, 1, this))
                    ass.PreloadEffects();
            }
        }

        /// <summary>
        /// Stops any pending trip home, then acts only when the target building sits on a different
        /// tile than before: the building's area in the path graph is retagged and the hero and
        /// minions are sent back.
        /// </summary>
        public void GoToHome()
        {
            if (mGoToHomeCoroutine != null)
            {
                StopCoroutine(mGoToHomeCoroutine);
                mGoToHomeCoroutine = null;
            }

            if (targetBuilding != null && targetBuilding.tilePos != targetBuilding.tilePosOld && targetBuilding != null)
            {
                Ground.Instance.UpdateBuildingAStarTag(targetBuilding, 1, 4);
                // With no pathfinding threads the trip starts now; otherwise it starts from the
                // OnGraphsUpdated callback, which clears itself on entry so it fires just once.
                if (AstarData.active.threadCount == ThreadCount.None)
                    mGoToHomeCoroutine = StartCoroutine(ProcessGoToHome(targetBuilding));
                else
                {
                    AstarPath.OnGraphsUpdated = (path) =>
                    {
                        AstarPath.OnGraphsUpdated = null;
                        mGoToHomeCoroutine = StartCoroutine(ProcessGoToHome(targetBuilding));
                    };
                }
            }
        }

        /// <summary>
        /// Sends every minion to the building's yard and the hero to the building's center, with
        /// search and movement enabled. It yields nothing before finishing, so all path requests go
        /// out on its first step.
        /// </summary>
        private IEnumerator ProcessGoToHome(Building targetBuilding)
        {
            foreach (var minion in minions)
            {
                minion.comebackHome = true;
                minion.aiPath.canSearch = true;
                minion.aiPath.Request(ePathRequestType.BuildingYard, targetBuilding);
            }

            RefreshPositionY();

            comebackHome = true;
            aiPath.canSearch = true;
            aiPath.canMove = true;
            aiPath.Request(ePathRequestType.BuildingCenter2, targetBuilding);
            mGoToHomeCoroutine = null;
            yield break;
        }

        /// <summary>
        /// After the base placement, the height is corrected for standing in a hall and each minion
        /// is placed by the hero's current target.
        /// </summary>
        public override void SetPositionByTarget(Entity target)
        {
            base.SetPositionByTarget(target);
            RefreshPositionY();

            if (targetEntity != null)
            {
                foreach (var minion in minions)
                    minion.SetPositionByTarget(targetEntity);
            }
        }

        public void RefreshPositionY()
        {
            // Only when the target is a HeroHall linked to this hero and the hero stands on that
            // same hall does it take the race-specific hall height; race values start at 1, so
            // race 1 reads index 0. Every other case puts the hero at height 0.
            if (targetBuilding != null && targetBuilding.dataId == "HeroHall" && ((HeroHall)targetBuilding).linkedHero == this && targetBuilding == Ground.Instance.GetBuildingByPosition(cachedTransform.localPosition))
                SetPositionY(Const.POS_Y_HERO_IN_HALL[(int)race - 1]);
            else
                SetPositionY(0);
        }

        public void SetPositionY(float y)
        {
            cachedTransform.localPosition = new Vector3(cachedTransform.localPosition.x, y, cachedTransform.localPosition.z);
        }

        #endregion

        #region Minion related

        /// <summary>
        /// Does nothing without minion info in the cache or minion data for data.minionId. Creates
        /// info.minion.count minions in a new container, each named minionId followed by its index,
        /// initialized and placed at position right away, while their shared model loads once
        /// asynchronously and is instantiated into every minion when it arrives.
        /// </summary>
        public void CreateMinions(eEntityFSM fsmState, Vector3 position)
        {
            if (info.minion == null)
                return;

            var minionData = DataManager.GetMinionData(data.minionId);
            if (minionData == null)
                return;

            GameObject goMinions = new GameObject();
            goMinions.transform.SetParent(cachedTransform.parent);
            this.goMinions = goMinions;

            minions = new Minion[info.minion.count];
            for (int i = 0; i < info.minion.count; ++i)
            {
                GameObject goMinion = new GameObject(data.minionId + i.ToString());
                goMinion.transform.SetParent(goMinions.transform);
                Minion minion = goMinion.AddComponent<Minion>();
                minion.data = minionData;
                minion.Init(this, info.minion, fsmState);
                minion.cachedTransform.position = position;
                minions[i] = minion;
            }

            Singleton<AssetBundleManager>.Instance.StartCoroutine(AssetBundleManager.GetAssetAsync<GameObject>
                ("character/minion/" + minionData.bundleName, GameSetting.Instance.useOriginalModel ? "Model" : "Model_LOD1", prefab =>
                {
                    for (int i = 0; i < info.minion.count; i++)
                    {
                        minions[i].InstantiatePrefab(prefab);
                        minions[i].goEntity.tag = "Minion";
                    }
                }));
        }

        /// <summary>
        /// Each minion is first parked at height -10, below the ground, until the coroutine on
        /// CharacterManager places the minions one by one.
        /// </summary>
        public void SpawnMinions(Vector3 vTarget, eEntityFSM fsmState, bool playDeployEffect = false)
        {
            for (int i = 0; i < minions.Length; ++i)
                minions[i].cachedTransform.localPosition = new Vector3(0, -10f, 0);

            CharacterManager.Instance.StartCoroutine(ProcessSpawnMinions(fsmState, playDeployEffect));
        }

        private IEnumerator ProcessSpawnMinions(eEntityFSM fsmState, bool playSpawnEffect)
        {
            // The formation starts after one second of fixed updates.
            yield return Util.WaitForFixedUpdateTime(1);

            // For 10 minions, 10 / (10 * 0.2) gives 5, so maxUnitPerLine is 5, and x starts at
            // -(0.5 + (2 - 1) * 1) = -1.5.
            int maxUnitPerLine = Mathf.Min(minions.Length, Mathf.CeilToInt(minions.Length / (minions.Length * 0.2f)));
            float offset = 1;
            float x = -(offset * 0.5f + (((int)(maxUnitPerLine * 0.5f)) - 1) * offset);
            var right = cachedTransform.forward;
            var initPos = cachedTransform.position;

            int i = 0, j = 0, line = 1;
            while (i < minions.Length)
            {
                // j resets on reaching maxUnitPerLine - 1, so with maxUnitPerLine 5 each row holds
                // four minions at x offsets -1.5, -0.5, 0.5 and 1.5, and rows start 2.5 behind the
                // hero and step back by 0.5 per row.
                if (j == maxUnitPerLine - 1)
                {
                    j = 0;
                    line++;
                }

                Minion minion = minions[i];
                Vector3 spawnPos = initPos + cachedTransform.rotation * new Vector3(x + offset * j, 0, -(2 + line * 0.5f));
                // Slot coordinates are rounded to two digits before the node search.
                spawnPos.x = Util.RoundTwoDigits(spawnPos.x);
                spawnPos.z = Util.RoundTwoDigits(spawnPos.z);
                // Each minion lands on the first node found near its slot, or on the hero's
                // position when the search returns nothing complete; its state machine is set only
                // then, followed by the optional drop effect.
                aiPath.RequestRangeNodes(spawnPos, 5000, (p) =>
                {
                    var constPath = p as ConstantPath;
                    Vector3 vPos = cachedTransform.position;
                    if (constPath != null && constPath.CompleteState == PathCompleteState.Complete && constPath.allNodes.Count > 0)
                        vPos = (Vector3)constPath.allNodes[0].position;

                    minion.cachedTransform.position = vPos;
                    minion.cachedTransform.rotation = cachedTransform.rotation;
                    minion.PreloadEffects();
                    minion.SetFSM(fsmState);
                    if (playSpawnEffect)
                        EffectPool.Play("DropMinion", vPos);
                });
                // Minions are placed 0.1 seconds apart.
                yield return StartCoroutine(Util.WaitForFixedUpdateTime(0.1f));
                ++i;
                ++j;
            }
        }

        /// <summary>
        /// Gathers candidates for the target type, filters them (EnemyHeroPriority filters as it
        /// goes), orders them by targetOrder, moves marked enemy heroes to the front and trims to
        /// targetCount, which is raised to at least 1.
        /// </summary>
        public List<Entity> GetTargets(eSkillTarget targetType, eSkillTargetFilter targetFilter, eSkillTargetOrder targetOrder, eAttackRangeType rangeType, List<Entity> excepts = null, bool checkInvisible = true, bool checkAddDistance = true, bool checkValidAttackDistance = false, float validAttackDistanceMultiplier = 1.0f, int targetCount = 3)
        {
            targetCount = Mathf.Max(targetCount, 1);
            List<Entity> targets = new List<Entity>();
            switch (targetType)
            {
                case eSkillTarget.OwnerHero:
                    if ((ownerHero != null && ownerHero.dataId == "Dummy") || !isDead)
                        targets.Add(ownerHero);
                    break;
                case eSkillTarget.CurrentTarget:
                    if (targetEntity != null && !targetEntity.isDead)
                        targets.Add(targetEntity);
                    break;
                case eSkillTarget.Caster:
                    if (dataId == "Dummy" || !isDead)
                        targets.Add(this);
                    break;
                case eSkillTarget.CasterMelee:
                    if (!isDead && data.attackRange == eAttackRange.Melee)
                        targets.Add(this);
                    break;
                case eSkillTarget.CasterRanged:
                    if (!isDead && data.attackRange == eAttackRange.Ranged)
                        targets.Add(this);
                    break;
                case eSkillTarget.CasterMinions:
                    if (minions.Length > 0)
                        targets.AddRange(minions.Where(m => !m.isDead).ToArray());
                    break;
                case eSkillTarget.CasterDecoys:
                case eSkillTarget.CasterPet:
                    if (decoys.Count > 0)
                        targets.AddRange(decoys.Where(d => !d.isDead).Select(d => d));
                    break;
                case eSkillTarget.MyHeroes:
                    targets.AddRange(CharacterManager.Instance.GetHeroes(side).Select(hero => hero));

                    break;
                case eSkillTarget.MyHeroesExceptCaster:
                    targets.AddRange(CharacterManager.Instance.GetHeroes(side).Where(hero => hero != this).Select(hero => hero));
                    break;
                case eSkillTarget.MyGenuineHeroes:
                    targets.AddRange(CharacterManager.Instance.GetHeroes(side).Where(hero => hero.isDeployed).Select(hero => hero));
                    break;
                case eSkillTarget.MyGenuineHeroesExceptCaster:
                    targets.AddRange(CharacterManager.Instance.GetHeroes(side).Where(hero => hero.isDeployed && hero != this).Select(hero => hero));
                    break;
                case eSkillTarget.MyDeadHeroes:
                    // Dead heroes are included here, minus decoys, for the dead-time orders below.
                    targets.AddRange(CharacterManager.Instance.GetHeroes(side, true).Where(hero => !hero.info.isDecoy).Select(hero => hero));
                    break;
                case eSkillTarget.MyMinions:
                    targets.AddRange(CharacterManager.Instance.GetMinions(side).Select(minion => minion));
                    break;
                case eSkillTarget.MyAllMinions:
                    targets.AddRange(CharacterManager.Instance.GetAllMinions(side).Select(minion => minion));
                    break;
                case eSkillTarget.MyPawns:
                    targets.AddRange(CharacterManager.Instance.GetPawns(side).Select(pawn => pawn));
                    break;
                case eSkillTarget.MyUnits:
                    targets.AddRange(CharacterManager.Instance.GetHeroes(side).Select(hero => hero));
                    targets.AddRange(CharacterManager.Instance.GetMinions(side).Select(minion => minion));
                    break;
                case eSkillTarget.MyBuildings:
                    // Own buildings are all buildings outside the enemy zone that are alive and
                    // not walls.
                    targets.AddRange(Ground.Instance.Buildings.Where(building => building.zoneIndex != enemyZoneIndex && !building.isDead && building.type != eBuildingType.Wall).Select(building => building));
                    break;
                case eSkillTarget.EnemyHeroes:
                    targets.AddRange(CharacterManager.Instance.GetHeroes(enemySide).Select(hero => hero));
                    break;
                case eSkillTarget.EnemyGenuineHeroes:
                    targets.AddRange(CharacterManager.Instance.GetHeroes(enemySide).Where(hero => hero.ownerHero == null).Select(hero => hero));
                    break;

                case eSkillTarget.EnemyMinions:
                    targets.AddRange(CharacterManager.Instance.GetMinions(enemySide).Select(minion => minion));
                    break;
                case eSkillTarget.EnemyUnits:
                    targets.AddRange(CharacterManager.Instance.GetHeroes(enemySide).Select(hero => hero));
                    targets.AddRange(CharacterManager.Instance.GetMinions(enemySide).Select(minion => minion));
                    break;
                case eSkillTarget.Enemy:
                    targets.AddRange(CharacterManager.Instance.GetHeroes(enemySide).Select(hero => hero));
                    targets.AddRange(CharacterManager.Instance.GetMinions(enemySide).Select(minion => minion));
                    targets.AddRange(Ground.Instance.Buildings.Where(building => building.zoneIndex == enemyZoneIndex && !building.isDead).Select(building => building));
                    break;
                case eSkillTarget.EnemyExceptWall:
                    targets.AddRange(CharacterManager.Instance.GetHeroes(enemySide).Select(hero => hero));
                    targets.AddRange(CharacterManager.Instance.GetMinions(enemySide).Select(minion => minion));
                    targets.AddRange(Ground.Instance.Buildings.Where(building => building.zoneIndex == enemyZoneIndex && !building.isDead && building.type != eBuildingType.Wall).Select(building => building));
                    break;
                // Fills from heroes first and adds minions, then non-wall buildings, only while
                // the filtered count is below targetCount; with targetCount 3 and one hero
                // passing, minions are added and the whole list is filtered again.
                case eSkillTarget.EnemyHeroPriority:
                    targets.AddRange(CharacterManager.Instance.GetHeroes(enemySide).Select(hero => hero));
                    targets = FilterTargets(targetFilter, targets, rangeType, checkInvisible, checkAddDistance, checkValidAttackDistance, validAttackDistanceMultiplier, excepts);
                    if (targets.Count < targetCount)
                    {
                        targets.AddRange(CharacterManager.Instance.GetMinions(enemySide).Select(minion => minion));
                        targets = FilterTargets(targetFilter, targets, rangeType, checkInvisible, checkAddDistance, checkValidAttackDistance, validAttackDistanceMultiplier, excepts);
                    }
                    if (targets.Count < targetCount)
                    {
                        targets.AddRange(Ground.Instance.Buildings.Where(building => building.zoneIndex == enemyZoneIndex && !building.isDead && building.type != eBuildingType.Wall).Select(building => building));
                        targets = FilterTargets(targetFilter, targets, rangeType, checkInvisible, checkAddDistance, checkValidAttackDistance, validAttackDistanceMultiplier, excepts);
                    }
                    break;
                case eSkillTarget.EnemyBuildings:
                    targets.AddRange(Ground.Instance.Buildings.Where(building => building.zoneIndex == enemyZoneIndex && !building.isDead && building.type != eBuildingType.Wall).Select(building => building));
                    break;
                case eSkillTarget.EnemyWalls:
                    targets.AddRange(Ground.Instance.Buildings.Where(building => building.zoneIndex == enemyZoneIndex && !building.isDead && building.type == eBuildingType.Wall).Select(building => building));
                    break;
                case eSkillTarget.EnemyArenaHall:
                    targets.AddRange(Ground.Instance.Buildings.Where(building => building.zoneIndex == enemyZoneIndex && !building.isDead && building.dataId == "ArenaHall").Select(building => building));
                    break;
            }

            // An empty list skips filtering, ordering and trimming.
            if (targets.Count > 0)
            {
                if (targetType != eSkillTarget.EnemyHeroPriority)
                    targets = FilterTargets(targetFilter, targets, rangeType, checkInvisible, checkAddDistance, checkValidAttackDistance, validAttackDistanceMultiplier, excepts);

                switch (targetOrder)
                {
                    case eSkillTargetOrder.HPAsc:
                        targets.Sort((x, y) => x.hp.CompareTo(y.hp));
                        break;
                    case eSkillTargetOrder.HPDesc:
                        targets.Sort((x, y) => y.hp.CompareTo(x.hp));
                        break;
                    case eSkillTargetOrder.DistAsc:
                        targets.Sort((x, y) => Vector3.Distance(cachedTransform.position, x.cachedTransform.position).CompareTo(Vector3.Distance(cachedTransform.position, y.cachedTransform.position)));
                        break;
                    case eSkillTargetOrder.DistDesc:
                        targets.Sort((x, y) => Vector3.Distance(cachedTransform.position, y.cachedTransform.position).CompareTo(Vector3.Distance(cachedTransform.position, x.cachedTransform.position)));
                        break;
                    case eSkillTargetOrder.DeadTimeAsc:
                        // The dead-time orders drop every target whose state machine is not a
                        // UnitBattleFSM, since deadTime is read from that machine.
                        targets = targets.FindAll(t => t.stateMachine is UnitBattleFSM);
                        targets.Sort((x, y) => ((UnitBattleFSM)x.stateMachine).deadTime.CompareTo(((UnitBattleFSM)y.stateMachine).deadTime));
                        break;
                    case eSkillTargetOrder.DeadTimeDesc:
                        targets = targets.FindAll(t => t.stateMachine is UnitBattleFSM);
                        targets.Sort((x, y) => ((UnitBattleFSM)y.stateMachine).deadTime.CompareTo(((UnitBattleFSM)x.stateMachine).deadTime));
                        break;
                }

                // For enemy-facing target types, enemy heroes carrying the Mark function are
                // listed nearest first; the sort below ranks each target by its index in that list
                // and every other target as int.MaxValue, so marked heroes lead, nearest first.
                List<Entity> vips = new List<Entity>();
                switch (targetType)
                {
                    case eSkillTarget.EnemyHeroes:
                    case eSkillTarget.EnemyUnits:
                    case eSkillTarget.Enemy:
                    case eSkillTarget.EnemyHeroPriority:
                        vips = CharacterManager.Instance.GetHeroes(enemySide, eSkillFunction.Mark).Select(h => (Entity)h).ToList();
                        if (vips.Count > 1)
                            vips.Sort((x, y) => Vector3.Distance(cachedTransform.position, x.cachedTransform.position).CompareTo(Vector3.Distance(cachedTransform.position, y.cachedTransform.position)));
                        break;

                }

                if (vips.Count > 0)
                {
                    targets.Sort(
                        (x, y) =>
                        {
                            var indxX = vips.FindIndex(t => t == x);
                            var indxY = vips.FindIndex(t => t == y);
                            if (indxX < 0) indxX = int.MaxValue;
                            if (indxY < 0) indxY = int.MaxValue;
                            return indxX.CompareTo(indxY);
                        });
                }

                // Keeps the first targetCount entries; with targetCount 3 and 7 targets, 4 are
                // removed from index 3 on.
                if (targets.Count > targetCount)
                    targets.RemoveRange(targetCount, targets.Count - targetCount);
            }

            return targets;
        }

        /// <summary>
        /// Applies its steps in order: listed exceptions, invisibility, ground or air, add
        /// distance, valid attack distance, the named filter and finally the Arena rule, each step
        /// producing a new list.
        /// </summary>
        private List<Entity> FilterTargets(eSkillTargetFilter targetFilter, List<Entity> targets, eAttackRangeType rangeType, bool checkInvisible, bool checkAddDistance, bool checkValidAttackDistance, float validAttackDistanceMultiplier, List<Entity> excepts)
        {
            if (targets.Count < 1)
                return targets;

            if (excepts != null && excepts.Count > 0)
                targets = targets.Except(excepts).ToList();

            // Buildings always pass; units pass only when not invisible; the hero's
            // ignoreTargetInvisible skips this step.
            if (checkInvisible && !ignoreTargetInvisible)
                targets = targets.Where(target => target is Building || (target is Unit && !((Unit)target).invisible)).ToList();

            // Air keeps only air units, Ground keeps buildings and ground units, and
            // BothGroundAndAir skips this step.
            if (rangeType != eAttackRangeType.BothGroundAndAir)
            {
                targets = targets.Where(target => target is Building && rangeType != eAttackRangeType.Air ||
                    target is Unit && ((rangeType == eAttackRangeType.Air && ((Unit)target).unitData.isAirUnit) || (rangeType == eAttackRangeType.Ground && !((Unit)target).unitData.isAirUnit))).ToList();
            }

            // Drops dead targets and any farther from the hero than GetAddDistance.
            if (checkAddDistance)
                targets = targets.Where(target => !target.isDead && Vector3.Distance(target.cachedTransform.position, cachedTransform.position) <= GetAddDistance()).ToList();

            if (checkValidAttackDistance)
            {
                // The attack distance is scaled first, so 4 with a multiplier of 1.5 allows 6, and
                // the path component decides whether each target lies within it.
                var attackDistance = GetAttackDistance() * validAttackDistanceMultiplier;
                targets = targets.Where(target => !target.isDead && aiPath.IsValidDistance(target, attackDistance)).ToList();
            }

            switch (targetFilter)
            {
                case eSkillTargetFilter.BoundCollision:
                    targets = targets.FindAll(target => bounds.Intersects(target.bounds));
                    break;
                case eSkillTargetFilter.MinionWarrior:
                    // The minion filters match by id prefix, so any minion id starting with
                    // "Warrior" counts here.
                    targets = targets.FindAll(target => target is Minion && target.dataId.StartsWith("Warrior"));
                    break;
                case eSkillTargetFilter.MinionArcher:
                    targets = targets.FindAll(target => target is Minion && target.dataId.StartsWith("Archer"));
                    break;
                case eSkillTargetFilter.MinionMage:
                    targets = targets.FindAll(target => target is Minion && target.dataId.StartsWith("Mage"));
                    break;
                case eSkillTargetFilter.MinionFly:
                    targets = targets.FindAll(target => target is Minion && target.dataId.StartsWith("Fly"));
                    break;
                case eSkillTargetFilter.PawnDarkLady:
                    targets = targets.FindAll(target => target is Hero && target.dataId.StartsWith("DarkLady_"));
                    break;
                case eSkillTargetFilter.MainHall:
                    targets = targets.FindAll(target => target is Building && target.dataId == "MainHall");
                    break;
                case eSkillTargetFilter.HeroHall:
                    targets = targets.FindAll(target => target is Building && target.dataId == "HeroHall");
                    break;
                case eSkillTargetFilter.MyHeroHall:
                    targets = targets.FindAll(target => target is Building && target.dataId == "HeroHall" && ((Building)target).linkedHero == this);
                    break;
                case eSkillTargetFilter.Defense:
                    targets = targets.FindAll(target => target is Building && ((Building)target).type == eBuildingType.Defense);
                    break;
            }

            // In Arena mode HeroHall buildings are removed, whatever filter was asked for.
            if (Battle.mode == eBattleMode.Arena)
                targets.RemoveAll(target => target.dataId == "HeroHall");

            return targets;
        }

        /// <summary>
        /// Registers decoyNum decoys parked below the ground, then, when the hero has a path
        /// component, places them in a row spawnZOffset along its facing, 0.1 seconds apart. Each
        /// decoy's battle setup, spawn state and drop effect happen inside its node-search
        /// callback. The list is replaced, so earlier decoys are no longer reachable from it.
        /// </summary>
        public IEnumerator CreateDecoys(int decoyNum, float spawnZOffset)
        {
            decoys = new List<Hero>(decoyNum);
            for (int i = 0; i < decoyNum; ++i)
            {
                Hero decoy = CharacterManager.Instance.AddHeroDecoy(this, i, eEntityFSM.None, new Vector3(0, -10, 0));
                decoy.ownerHero = this;
                decoys.Add(decoy);
            }

            if (aiPath != null)
            {
                float offset = 2;
                // With offset 2 and 4 decoys, x starts at -(1 + (2 - 1) * 2) = -3, giving slots
                // -3, -1, 1 and 3 across the hero's facing.
                float x = -(offset * 0.5f + (((int)(decoys.Count * 0.5f)) - 1) * offset);

                for (int i = 0; i < decoys.Count; ++i)
                {
                    Hero decoy = decoys[i];

                    Vector3 spawnPos = cachedTransform.position + cachedTransform.rotation * new Vector3(x + offset * i, 0, spawnZOffset);
                    aiPath.RequestRangeNodes(spawnPos, 500, (p) =>
                    {
                        var constPath = p as ConstantPath;
                        Vector3 vPos = cachedTransform.position;
                        if (constPath != null && constPath.CompleteState == PathCompleteState.Complete && constPath.allNodes.Count > 0)
                            vPos = (Vector3)constPath.allNodes[0].position;

                        decoy.cachedTransform.position = vPos;
                        decoy.cachedTransform.rotation = cachedTransform.rotation;
                        decoy.PrepareBattle();
                        decoy.PreloadEffects();
                        decoy.SetFSM(eEntityFSM.Battle);
                        decoy.SetState(eEntityState.Spawn);
                        EffectPool.Play("DropHero", decoy.cachedTransform.position);
                    });
                    yield return CharacterManager.Instance.StartCoroutine(Util.WaitForFixedUpdateTime(0.1f));
                }
            }

            yield return Const.WAIT_FOR_FIXED_UPDATE;
        }

        /// <summary>
        /// Sets each decoy's hp to 0 and forces the Die state, then empties the list; the objects
        /// are not destroyed here.
        /// </summary>
        public void DestroyDecoys()
        {
            for (int i = 0; i < decoys.Count; ++i)
            {
                decoys[i].hp = 0;
                decoys[i].SetStateForce(eEntityState.Die);
            }

            decoys.Clear();
        }

        /// <summary>
        /// Spawns one pet as the only member of decoys, waits for a skill event, then shows it at a
        /// third of full size at the "FX_POINT_00" dummy and tweens it over 0.5 seconds to full
        /// scale, the hero's rotation and a ground point spawnZOffset ahead.
        /// </summary>
        public IEnumerator CreatePet(float spawnZOffset)
        {
            decoys = new List<Hero>(1);
            Hero decoy = CharacterManager.Instance.AddHeroDecoy(this, 0, eEntityFSM.None, new Vector3(0, -10, 0));
            decoy.ownerHero = this;
            decoys.Add(decoy);

            // The pet stays hidden while skillEventIndex remains zero.
            while (skillEventIndex == 0)
                yield return Const.WAIT_FOR_FIXED_UPDATE;

            decoy.cachedTransform.position = GetDummy("FX_POINT_00", true).position;
            decoy.cachedTransform.localScale = new Vector3(0.3f, 0.3f, 0.3f);
            Vector3 spawnPos = cachedTransform.position + cachedTransform.localRotation * new Vector3(0, 0, spawnZOffset);
            // The callback replaces spawnPos with the first node found, or with the hero's
            // position when no complete result comes back.
            aiPath.RequestRangeNodes(spawnPos, 500, (p) =>
            {
                var constPath = p as ConstantPath;
                spawnPos = cachedTransform.position;
                if (constPath != null && constPath.CompleteState == PathCompleteState.Complete && constPath.allNodes.Count > 0)
                    spawnPos = (Vector3)constPath.allNodes[0].position;
            });
            decoy.PrepareBattle();
            decoy.PreloadEffects();
            decoy.PreloadSounds();
            decoy.SetFSM(eEntityFSM.Battle);
            decoy.SetState(eEntityState.Spawn);
            EffectPool.Play("DropHero", decoy.cachedTransform.position);
            decoy.cachedTransform.DOScale(1, 0.5f);
            decoy.cachedTransform.DOLocalRotateQuaternion(cachedTransform.localRotation, 0.5f);
            // The arc's middle point lies halfway to the landing spot and 0.5 above the start
            // height, and the Catmull-Rom path curves through all three points.
            Vector3 y_max = Vector3.Lerp(decoy.cachedTransform.position, spawnPos, 0.5f);
            y_max.y = decoy.cachedTransform.position.y + 0.5f;
            Vector3[] path = new Vector3[] { decoy.cachedTransform.position, y_max, spawnPos };
            // Reparented to the hero's parent before the path tween starts.
            decoy.cachedTransform.SetParent(cachedTransform.parent);
            decoy.cachedTransform.DOPath(path, 0.5f, PathType.CatmullRom, PathMode.Full3D).SetEase(Ease.Linear);

            yield return Const.WAIT_FOR_FIXED_UPDATE;
        }

        /// <summary>
        /// Living pawns are capped: for an ActiveSkillHost by the first value of its active skill,
        /// and in every case no new pawn comes once more than 24 are alive, so at most 25 live at
        /// once.
        /// </summary>
        public void CreatePawn(float spawnZOffset, string stringValue = null)
        {
            if (this is ActiveSkillHost)
            {
                if (pawns.Count(p => !p.isDead) >= (int)activeSkill.values[0][0])
                    return;
            }

            if (pawns.Count(p => !p.isDead) > 24)
                return;

            bool isRecycle = true;

            // A dead pawn is revived before a new one is made; a new pawn takes the current list
            // count as its index.
            var pawn = pawns.FirstOrDefault(p => p.isDead);
            if (pawn == null)
            {
                isRecycle = false;
                pawn = CharacterManager.Instance.AddHeroDecoy(this, pawns.Count, eEntityFSM.None, new Vector3(0, -10, 0), stringValue);
                // Pawns made by an ActiveSkillHost belong to that host's owner, all others to this
                // hero.
                pawn.ownerHero = this is ActiveSkillHost ? ownerHero : this;
                pawns.Add(pawn);
            }

            if (aiPath != null)
            {
                // The landing slot takes a random sideways offset from Util.Random.Next(-5, 5) and
                // spawnZOffset forward, then snaps to the first node found.
                Vector3 spawnPos = cachedTransform.position + cachedTransform.rotation * new Vector3(Util.Random.Next(-5, 5), 0, spawnZOffset);
                aiPath.RequestRangeNodes(spawnPos, 500, (p) =>
                {
                    var constPath = p as ConstantPath;
                    Vector3 vPos = cachedTransform.position;
                    if (constPath != null && constPath.CompleteState == PathCompleteState.Complete && constPath.allNodes.Count > 0)
                        vPos = (Vector3)constPath.allNodes[0].position;

                    pawn.cachedTransform.position = vPos;
                    pawn.cachedTransform.rotation = cachedTransform.rotation;
                    pawn.PrepareBattle();
                    // New pawns get full setup and start Idle; revived ones only restart the
                    // battle idle animation and enter Rebirth.
                    if (!isRecycle)
                    {
                        pawn.PreloadEffects();
                        pawn.PreloadSounds();
                        pawn.SetFSM(eEntityFSM.Battle);
                        pawn.SetState(eEntityState.Idle);
                    }
                    else
                    {
                        pawn.cachedAnimator.Play(Const.ANIMATOR_STATE_BATTLE_IDLE);
                        pawn.SetState(eEntityState.Rebirth);
                    }
                    PlayEffect(eEffectType.AttackFire, pawn.cachedTransform, true);
                });
            }
        }

        /// <summary>
        /// Arena and replays force the HUD off, and nothing happens while UIRoot.list is empty.
        /// Genuine heroes get the hero HUD and companions the entity HUD; hiding removes both
        /// kinds.
        /// </summary>
        public void ShowBattleHUD(bool show)
        {
            if (Battle.mode == eBattleMode.Arena || Battle.Instance.isReplay)
                show = false;

            if (UIRoot.list.Count > 0)
            {
                if (show)
                {
                    if (ownerHero == null)
                        UITargetFollow.Show<UIBattleHeroHUD>(cachedTransform, this, false);
                    else
                        UITargetFollow.Show<UIBattleEntityHUD>(cachedTransform, this, false);
                }
                else
                {
                    UITargetFollow.Hide<UIBattleEntityHUD>(cachedTransform);
                    UITargetFollow.Hide<UIBattleHeroHUD>(cachedTransform);
                }
            }
        }

        public void ShowLocation(bool show)
        {
            // Does nothing when no location marker is assigned.
            if (goLocation)
                goLocation.SetActive(show);
        }

        /// <summary>
        /// Fires trigger skills around the base damage: "PrevDeath" goes first whenever the value
        /// reaches current hp, and each 80, 60, 40 and 20 percent mark fires once when hpRate
        /// crosses it from above. A drop from 0.85 to 0.35 fires HP80P, HP60P and HP40P in that
        /// order.
        /// </summary>
        public override void Damage(Entity attacker, int value, bool armorPointFirst = true)
        {
            if (value >= hp)
                OnTriggerActiveSkills("PrevDeath");

            var oldHpRate = hpRate;

            base.Damage(attacker, value, armorPointFirst);

            if (attacker is Hero)
                enduredDamage += value;

            if (oldHpRate >= 0.8f && hpRate < 0.8f)
                OnTriggerActiveSkills("HP80P");

            if (oldHpRate >= 0.6f && hpRate < 0.6f)
                OnTriggerActiveSkills("HP60P");

            if (oldHpRate >= 0.4f && hpRate < 0.4f)
                OnTriggerActiveSkills("HP40P");

            if (oldHpRate >= 0.2f && hpRate < 0.2f)
                OnTriggerActiveSkills("HP20P");
        }

        public override bool IsApplicableSkillFunction(eSkillFunction function)
        {
            // Adds the hero-only functions to those the base accepts.
            var ret = base.IsApplicableSkillFunction(function);
            if (!ret)
            {
                switch (function)
                {
                    case eSkillFunction.ActiveSkill_Cooldown_P:
                    case eSkillFunction.ActiveSkill_Cooldown_N:
                    case eSkillFunction.ActiveSkill_Trigger:
                    case eSkillFunction.ActiveSkill_Silence:
                    case eSkillFunction.MakeDecoy:
                    case eSkillFunction.MakePawn:
                    case eSkillFunction.MakePet:
                    case eSkillFunction.Transform:
                    case eSkillFunction.AttackPower_HeroCount_Diff_P:
                        return true;
                }
            }
            return ret;
        }

        public override bool UnapplySkillFunction(eSkillFunction function, string stringValue)
        {
            // Undo resets the cooldown and attack multipliers to neutral and reports success;
            // removing decoys or pets keeps the base result.
            var ret = base.UnapplySkillFunction(function, stringValue);

            switch (function)
            {
                case eSkillFunction.AttackPower_HeroCount_Diff_P:
                    attackPowerHeroCountDiffMultiplier = 1;
                    ret = true;
                    break;
                case eSkillFunction.MakeDecoy:
                case eSkillFunction.MakePet:
                    DestroyDecoys();
                    break;
                case eSkillFunction.ActiveSkill_Cooldown_P:
                    cooldownTimeMultoplier = 1;
                    ret = true;
                    break;
                case eSkillFunction.ActiveSkill_Cooldown_N:
                    cooldownTimeAddValue = 0;
                    ret = true;
                    break;
            }

            return ret;
        }

        /// <summary>
        /// Hero-specific work runs first and the base function is applied after it. Nested routines
        /// are stepped with MoveNext, with one fixed-update wait per step.
        /// </summary>
        public override IEnumerator ApplySkillFunction(eSkillFunction function, float value, string stringValue, Entity caster, ActiveSkill skill, int actionIndex, int funcIndex)
        {
            switch (function)
            {
                case eSkillFunction.MakeDecoy:
                    var decoyEnumerator = CreateDecoys((int)value, -3.0f);
                    while (decoyEnumerator.MoveNext())
                        yield return Const.WAIT_FOR_FIXED_UPDATE;
                    break;
                case eSkillFunction.MakePet:
                    var petEnumerator = CreatePet(3.0f);
                    while (petEnumerator.MoveNext())
                        yield return Const.WAIT_FOR_FIXED_UPDATE;
                    break;
                case eSkillFunction.MakePawn:
                    CreatePawn(3.0f, stringValue);
                    break;
                case eSkillFunction.Faint:
                case eSkillFunction.Fetter:
                    break;
                case eSkillFunction.Transform:
                    if (caster is Hero)
                    {
                        // The caster, not this hero, takes on this hero's model.
                        var transformEnumerator = ((Hero)caster).TransformSkill(this);
                        while (transformEnumerator.MoveNext())
                            yield return Const.WAIT_FOR_FIXED_UPDATE;
                    }
                    break;
                case eSkillFunction.AttackPower_HeroCount_Diff_P:
                    // Outside the default battle mode, living spawned heroes other than "Dummy"
                    // are counted per side, and a lead for the hero's side raises the multiplier
                    // by value per hero. Defense side, 3 defenders, 1 attacker and value 0.1 give
                    // diff 2 and 1.2; no lead gives 1.
                    if (Battle.mode != default(eBattleMode))
                    {
                        var defHeroCnt = CharacterManager.Instance.heroes.Count(h => h.dataId != "Dummy" && h.side == eBattleSide.Defense && h.isSpawned && !h.isDead);
                        var atkHeroCnt = CharacterManager.Instance.heroes.Count(h => h.dataId != "Dummy" && h.side == eBattleSide.Offense && h.isSpawned && !h.isDead);
                        var diff = side == eBattleSide.Defense ? defHeroCnt - atkHeroCnt : atkHeroCnt - defHeroCnt;
                        attackPowerHeroCountDiffMultiplier = diff > 0 ? 1.0f + (diff * value) : 1.0f;
                    }
                    break;
                case eSkillFunction.ActiveSkill_Cooldown_P:
                    // Stacks multiplicatively: two applications of 0.1 give 1.1 * 1.1 = 1.21.
                    cooldownTimeMultoplier *= 1.0f + value;
                    break;
                case eSkillFunction.ActiveSkill_Cooldown_N:
                    cooldownTimeAddValue += value;
                    break;
                case eSkillFunction.ActiveSkill_Trigger:
                    var tas = new ActiveSkill { showLabel = false };
                    // A trigger from a skill other than the hero's own, when aidSkills exist,
                    // becomes an AidSkill only if it matches one of them by reference, and is
                    // dropped otherwise. Any other case builds a plain ActiveSkill at the owner's
                    // skill level for companions or at the hero's own level.
                    if (this.activeSkill != skill && this.aidSkills != null)
                    {
                        var hasAidSkill = false;
                        for (int i = 0; i < aidSkills.Length; i++)
                        {
                            if (aidSkills[i] == skill)
                            {
                                tas = new AidSkill { showLabel = false };
                                // The trigger skill id joins skill id, trigger name and value, so
                                // "S", "HP40P" and 1 give "S_HP40P_1".
                                if (tas.Init(string.Format("{0}_{1}_{2}", skill.id, stringValue, value), skill.level, this, aidSkills[i].heroId))
                                {
                                    tas.PreloadEffects();
                                    hasAidSkill = true;
                                }
                            }
                        }

                        if (!hasAidSkill)
                            tas = null;
                    }
                    else if (tas.Init(string.Format("{0}_{1}_{2}", skill.id, stringValue, value), ownerHero != null ? ownerHero.activeSkill.level : activeSkill.level, this))
                        tas.PreloadEffects();
                    else
                        tas = null;

                    if (tas != null)
                    {
                        // The first free index is taken, so a second skill armed on "HP40P" is
                        // stored as "HP40P_1".
                        var index = 0;
                        var key = string.Format("{0}_{1}", stringValue, index);
                        while (triggerActiveSkills.ContainsKey(key))
                            key = string.Format("{0}_{1}", stringValue, ++index);
                        triggerActiveSkills[key] = tas;
                    }
                    break;
            }

            var baseEnumerator = base.ApplySkillFunction(function, value, stringValue, caster, skill, actionIndex, funcIndex);
            while (baseEnumerator.MoveNext())
                yield return Const.WAIT_FOR_FIXED_UPDATE;
        }

        /// <summary>
        /// Runs on the caster: builds the target hero's active skill at the caster's level and,
        /// unless that skill has a Transform function of its own, hides the caster's model, shows a
        /// copy of the target's, casts the borrowed skill, waits, and restores the original.
        /// </summary>
        private IEnumerator TransformSkill(Hero target)
        {
            if (target != null && target.goEntity != null)
            {
                var targetActiveSkill = new ActiveSkill();
                targetActiveSkill.Init(target.dataId, activeSkill.level, this);
                if (!targetActiveSkill.HasFunction(eSkillFunction.Transform))
                {
                    activeSkill.linkedSkill = targetActiveSkill;
                    goEntityOrginal = goEntity;
                    goEntityOrginal.SetActive(false);
                    goEntity = Instantiate(target.goEntity, cachedTransform);
                    goEntity.transform.localPosition = Vector3.zero;
                    CachingComoponets(false);
                    // The HUD height is refreshed because the visible model changed.
                    var targetHeroHud = UITargetFollow.Get<UIBattleHeroHUD>(cachedTransform);
                    if (targetHeroHud)
                        targetHeroHud.RefreshPosY();
                    cachedAnimator.Play(Const.ANIMATOR_STATE_BATTLE_IDLE);
                    yield return Util.WaitForFixedUpdateTime(0.5f);
                    yield return CharacterManager.Instance.StartCoroutine(targetActiveSkill.Invoke());
                    // In siege mode it waits for siege mode to end and the animator to reach
                    // battle idle again; otherwise it waits half a second.
                    if (siegeMode)
                    {
                        while (siegeMode) yield return Const.WAIT_FOR_FIXED_UPDATE;
                        while (cachedAnimator.GetCurrentAnimatorStateInfo(0).fullPathHash != Const.ANIMATOR_STATE_BATTLE_IDLE) yield return Const.WAIT_FOR_FIXED_UPDATE;
                    }
                    else
                        yield return Util.WaitForFixedUpdateTime(0.5f);
                    RestoreOrigialEntity();
                    activeSkill.linkedSkill = null;
                }
            }
        }

        public void RestoreOrigialEntity()
        {
            // Acts only while a swap is in effect: the copy is destroyed, the original reactivated
            // and its components cached again.
            if (goEntityOrginal != null && goEntity != goEntityOrginal)
            {
                DestroyImmediate(goEntity);
                goEntity = goEntityOrginal;
                goEntity.SetActive(true);
                CachingComoponets(false);
                goEntityOrginal = null;
                if (cachedAnimator)
                    cachedAnimator.Play(Const.ANIMATOR_STATE_BATTLE_IDLE);
                var targetHeroHud = UITargetFollow.Get<UIBattleHeroHUD>(cachedTransform);
                if (targetHeroHud)
                    targetHeroHud.RefreshPosY();
            }
        }

        /// <summary>
        /// Starts every skill stored under stringValue_0, stringValue_1 and onward, stopping at the
        /// first missing index; with onlyOnce each one is removed after it starts, so it fires a
        /// single time.
        /// </summary>
        public void OnTriggerActiveSkills(string stringValue, bool onlyOnce = true)
        {
            var index = 0;
            var key = string.Format("{0}_{1}", stringValue, index);
            while (triggerActiveSkills.ContainsKey(key))
            {
                CharacterManager.Instance.StartCoroutine(triggerActiveSkills[key].Invoke());
                if (onlyOnce)
                    triggerActiveSkills.Remove(key);
                key = string.Format("{0}_{1}", stringValue, ++index);
            }
        }
        #endregion
    }
}
