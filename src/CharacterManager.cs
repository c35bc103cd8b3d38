/*
 * Keeps the scene's builders, villagers and heroes in lists owned by one CharacterManager and
 * drives their per-frame work from its own FixedUpdate and Update. Builders and villagers are new
 * GameObjects placed under the active zone's character root. Heroes are built from a HeroCache,
 * which comes from the inventory, a decoy owner or preset data, and every path ends in one AddHero
 * overload that either registers the hero or destroys it. The query methods filter the hero list,
 * and each hero's minions and pawns, by side, life state, spawn or deploy flag, buff and distance.
 * Billboard3D separately turns an object toward the main camera every frame.
 */
using UnityEngine;
using System.Collections.Generic;
using Pathfinding;
using System.Linq;
using System;
using DG.Tweening;

namespace TalvoVia
{
	/// <summary>
	/// Turns its GameObject every frame so it faces the camera that was Camera.main when Start ran.
	/// </summary>
	public class Billboard3D : MonoBehaviour
	{
		/// <summary>
		/// When true, the object is aimed along the line from the camera to itself. When false, it
		/// copies the camera's rotation, so all such objects stay parallel to the view plane.
		/// </summary>
		public bool UsePosition = false;

		private Camera cam;

		void Start()
		{
			cam = Camera.main;
		}
		
		void Update()
		{
			if (UsePosition) {
				Vector3 view = cam.transform.position - transform.position;
				view.Normalize();

				// view points from the object to the camera, so negating it makes the object's
				// forward axis point away from the camera, the same way the camera's own forward
				// points.
				transform.rotation = Quaternion.LookRotation(-view);
			} else {
				transform.rotation = cam.transform.rotation;
			}
		}		
	}

	/// <summary>
	/// Sets where this script runs in Unity's execution order, using the project's
	/// eScriptExecutionOrder value.
	/// </summary>
	[ScriptExecutionOrderAttribute(eScriptExecutionOrder.CharacterManager)]
	public class CharacterManager : MonoBehaviour
	{
        /// <summary>
        /// Assigned in Awake, so other scripts can read it only after this component has woken; if
        /// there are several managers, the last one to wake wins.
        /// </summary>
        public static CharacterManager Instance = null;

        /// <summary>
        /// Raised after the builder list changes. CreateWorker raises it once for the whole batch
        /// instead of once per builder.
        /// </summary>
        public System.Action onRefreshBuilderCount;

        List<Builder> mBuilders = new List<Builder>();
        List<Hero> mHeroes = new List<Hero>();
        List<ActiveSkillHost> mHosts = new List<ActiveSkillHost>();
		List<Villager> mVillagers = new List<Villager>();

		/// <summary>
		/// These properties return the live lists, not copies, so anything a caller adds or removes
		/// changes the set this manager updates and searches.
		/// </summary>
		public List<Builder> builders { get { return mBuilders; } }
        public List<Hero> heroes { get { return mHeroes; } }
        public List<ActiveSkillHost> hosts { get { return mHosts; } }
		public List<Villager> villagers { get { return mVillagers; } }

        public Dictionary<string, GameObject> decoyPrefabs = new Dictionary<string, GameObject>();

		#region Mono
		private void Awake()
		{
			Instance = this;
		}

		void Start()
		{

		}

		/// <summary>
		/// Physics-step driver: builders, then villagers, then heroes. Update below drives only
		/// builders and heroes, so villagers get no per-frame call from here.
		/// </summary>
		void FixedUpdate()
		{
			// Count is read on every pass, so a builder added during the loop is updated in the
			// same step.
			for (int i = 0; i < mBuilders.Count; i++)
				mBuilders[i].DoFixedUpdate();
			for (int i = 0; i < mVillagers.Count; i++)
                mVillagers[i].DoFixedUpdate();
            for (int i = 0; i < mHeroes.Count; i++)
                mHeroes[i].DoFixedUpdate();
		}

        void Update()
        {
            for (int i = 0; i < mBuilders.Count; i++)
                mBuilders[i].DoUpdate();
            for (int i = 0; i < mHeroes.Count; i++)
                mHeroes[i].DoUpdate();
        }
		#endregion
		
		#region Builder
        /// <summary>
        /// Clears the builder list and adds _Count builders with the callback held back, then fires
        /// it once. A count of zero or less leaves the list empty and still fires.
        /// </summary>
        public void CreateWorker(int _Count)
        {
            mBuilders.Clear();

            for (int i = 0; i < _Count; i++)
                AddWorker(false);

            if (onRefreshBuilderCount != null)
                onRefreshBuilderCount();
        }

        public void AddWorker(bool invokeCallback = true)
        {
            // Every builder of the same race gets the same name, which also serves as its Init id.
            string workerId = TownMain.Owner.race + "Builder";
            GameObject instance = new GameObject(workerId);
            instance.transform.SetParent(Ground.Instance.activeZone.characterRoot, false);

            // Random.Range with ints excludes the maximum, so randomIdx falls in 0..Length-1. The
            // grid graph must therefore hold at least one node. The node position is cast to a
            // world-space Vector3 for the spawn point.
            int randomIdx = UnityEngine.Random.Range(0, AstarPath.active.astarData.gridGraph.nodes.Length);
            Vector3 position = (Vector3)AstarPath.active.astarData.gridGraph.nodes[randomIdx].position;

            Builder builder = instance.AddComponent<Builder>();
            builder.Init(workerId, position);
            mBuilders.Add(builder);


            if (invokeCallback && onRefreshBuilderCount != null)
                onRefreshBuilderCount();
        }

        /// <summary>
        /// Gives the building to the first idle builder in list order. If every builder is busy,
        /// nothing is assigned and the caller is not told.
        /// </summary>
        public void SetWorker(Building building)
        {
            for (int i = 0; i < mBuilders.Count; i++)
            {
                if (!mBuilders[i].HasWork())
                {
                    mBuilders[i].StartWork(building);
                    return;
                }
            }
        }

        // 물길 찾기 포기 등등의 건물 리스폰을 해야하는 경우 사용
        public void SearchPathWorker(Building building)
        {
            // Every builder aimed at this building searches again, not just the first one found.
            for (int i = 0; i < mBuilders.Count; i++)
            {
                if (mBuilders[i].targetBuilding == building)
                    mBuilders[i].SearchPathForWork();
            }
        }

        /// <summary>
        /// Ends work for every builder whose target is this building.
        /// </summary>
        public void ReleaseWorker(Building building)
        {
            for (int i = 0; i < mBuilders.Count; i++)
            {
                if (mBuilders[i].targetBuilding == building)
                    mBuilders[i].EndWork();
            }
        }

        /// <summary>
        /// WorkerAvailable, GetAvailableWorker and GetAvailableWorkerCount all use the same HasWork
        /// test. GetAvailableWorker therefore returns the builder that SetWorker would pick.
        /// </summary>
        public bool WorkerAvailable()
        {
            for (int i = 0; i < mBuilders.Count; i++)
            {
                if (!mBuilders[i].HasWork())
                    return true;
            }

            return false;
        }

        public Builder GetAvailableWorker()
        {
            for (int i = 0; i < mBuilders.Count; i++)
            {
                if (!mBuilders[i].HasWork())
                    return mBuilders[i];
            }

            return null;
        }

        public int GetAvailableWorkerCount()
        {
            int count = 0;
            for (int i = 0; i < mBuilders.Count; i++)
            {
                if (!mBuilders[i].HasWork())
                    count++;
            }

            return count;
        }
		#endregion

		#region Villager
		/// <summary>
		/// Resets the villager list and adds count villagers, by default Const.VILLAGER_NUM_MAX.
		/// </summary>
		public void CreateVillager(int count = Const.VILLAGER_NUM_MAX)
		{
			mVillagers.Clear();

			for (int i = 0; i < count; i++)
				AddVillager();
		}

		public void AddVillager()
		{
			// The suffix is the list size before the add, so after CreateVillager clears the list
			// the names start again at Villager_0.
			string motionId = "Villager_" + mVillagers.Count;
			GameObject instance = new GameObject(motionId);
			instance.transform.SetParent(Ground.Instance.activeZone.characterRoot, false);

			Villager script = instance.AddComponent<Villager>();
			script.Init();
			mVillagers.Add(script);
		}
		#endregion

		#region Hero
		/// <summary>
		/// Returns null when the inventory has no hero with this uid; otherwise it hands the cache
		/// to the overload below.
		/// </summary>
		public Hero AddHero(string uid, eRaceType race, eEntityFSM fsmState, Vector3 position, string hallId = null, eBattleSide battleSide = eBattleSide.None, bool isCreateMinion = true)
		{
			HeroCache cache = Inventory.GetHero(uid);
			if (cache == null)
				return null;

			return AddHero(cache, race, fsmState, position, hallId, battleSide, isCreateMinion);
		}

		public Hero AddHero(HeroCache cache, eRaceType race, eEntityFSM fsmState, Vector3 position, string hallId = null, eBattleSide battleSide = eBattleSide.None, bool isCreateMinion = true)
		{
            // A uid that is already present returns the existing hero after its tweens and
            // coroutines are stopped. The race, state, position, side and hall arguments are
            // ignored in that case.
            Hero hero = mHeroes.Find(h => h.uid == cache.uid);
            if (hero != null)
            {
                if (hero.goEntity)
                    hero.goEntity.transform.DOKill();
                hero.StopAllCoroutines(); //deploy hero 에서 종종 코루틴 멈춰야 하는거야!!!
                return hero;
            }

			GameObject instance = new GameObject(cache.dataId + "_" + cache.uid);
			instance.transform.SetParent(Ground.Instance.activeZone.characterRoot, false);

			Hero script = instance.AddComponent<Hero>();
			// If Init fails, control drops to the cleanup at the end and null is returned.
			if (script.Init(cache, race, fsmState, position, battleSide))
            {
                if (!cache.isDecoy)
                    script.isDeployed = position.y >= 0 || Mathf.Approximately(position.y, 0.0f);
				mHeroes.Add(script);

                if (isCreateMinion)
                {
                    // && binds tighter than ||, so minions are made when the hero revives or when
                    // the mode is neither Normal nor Raid. For example, a Raid hero that does not
                    // revive gets none.
                    if(script.info.isRevive || Battle.mode != eBattleMode.Normal && Battle.mode != eBattleMode.Raid)
                        script.CreateMinions(fsmState, position);
                }

                //fx
                if (battleSide != eBattleSide.None && script.dataId != "Dummy")
                {
                    // The player's side is Right in Defence mode and Left in every other mode;
                    // this choice picks the friendly or the enemy ring effect. The prefab loads
                    // asynchronously, so goLocation stays null until the callback runs, and it is
                    // created inactive.
                    eBattleSide sideForMe = Battle.mode != eBattleMode.Defence ? eBattleSide.Left : eBattleSide.Right;

                    script.StartCoroutine(AssetBundleManager.GetAssetAsync<GameObject>("fx/hero/common", battleSide == sideForMe ? "FX_Location_Circle_MyUnit" : "FX_Location_Circle_EnemyUnit", (locationPrefab) =>
                    {
                        script.goLocation = GameObject.Instantiate(locationPrefab);
                        script.goLocation.transform.SetParent(script.cachedTransform, false);
                        script.goLocation.SetActive(false);
                    }));
                }

				// With a hall id, the hero is kept only if Ground attaches it; on failure it is
				// removed and destroyed below.
				if (!string.IsNullOrEmpty(hallId))
				{
					if (Ground.Instance.AttachHero(script, hallId))
						return script;
				}
				else
				{
					return script;
				}
			}

			// Undoes the registration made after a successful Init and destroys the GameObject at
			// once rather than at the end of the frame.
			if (script != null)
				mHeroes.Remove(script);

			GameObject.DestroyImmediate(instance);

			return null;
		}

		/// <summary>
		/// The decoy uid is the owner uid plus the index, so reusing an index returns the existing
		/// decoy through AddHero's duplicate check. The data id comes from stringValue if given,
		/// else from the active skill's decoy id, else from the owner's own data id. Decoys get the
		/// owner's side and never create minions.
		/// </summary>
		public Hero AddHeroDecoy(Hero owner, int decoyIndex, eEntityFSM fsmState, Vector3 position, string stringValue = null)
        {
			if(owner == null) return null;

            HeroCache cache = new HeroCache();
			cache.uid = string.Format("{0}_Decoy_{1}", owner.uid, decoyIndex);
            cache.dataId = string.IsNullOrEmpty(stringValue) ? owner.activeSkill != null ? owner.activeSkill.GetDecoyId () : owner.data.id : stringValue;
            cache.level = owner.level;
            cache.medal = owner.info.medal;
            cache.isDecoy = true;

            return AddHero(cache, owner.race, fsmState, position, null, owner.side, false);
        }

		/// <summary>
		/// Builds a hero from preset data with the uid "&lt;id&gt;_&lt;hallId&gt;". A minion entry
		/// is added only when the preset minion level is above zero and the hero data names a
		/// minion that exists; its count comes from the table for that level. The active skill
		/// always starts at level 1.
		/// </summary>
		public Hero AddHeroPreset(string id, eRaceType race, eEntityFSM fsmState, Vector3 position, string hallId, eBattleSide battleSide = eBattleSide.None)
		{
			HeroPresetData data = DataManager.GetHeroPresetData(id);
            if (data == null)
                return null;
            HeroCache cache = new HeroCache();
            cache.uid = string.Format("{0}_{1}", id, hallId);
            cache.level = data.level;
            cache.medal = data.medal;
			
			HeroData heroData = DataManager.GetHeroData(data.heroId);
            if (heroData == null)
                return null;
            cache.dataId = heroData.id;

			if (data.minionLevel > 0 && !string.IsNullOrEmpty (heroData.minionId)) {
                MinionData md = DataManager.GetMinionData(heroData.minionId);
				if (md != null) {
					cache.minion = new PM_Minion () {
						level = data.minionLevel,
						count = DataManager.GetMinionCount (heroData.minionCountId, data.minionLevel)
					};
				}
			}

			cache.activeSkill = new PM_ActiveSkill(){level = 1};

			return AddHero(cache, race, fsmState, position, hallId, battleSide);
		}

		/// <summary>
		/// Same as above, but the uid is made from the wave and slot. For example, id "P", wave 2
		/// and hero 0 give "P_wave2_0". No hall is attached.
		/// </summary>
		public Hero AddHeroPreset(string id, eRaceType race, eEntityFSM fsmState, Vector3 position, int waveIdx, int heroIdx, eBattleSide battleSide = eBattleSide.None)
		{
			HeroPresetData data = DataManager.GetHeroPresetData(id);
			if (data == null)
				return null;
			HeroCache cache = new HeroCache();
			cache.uid = string.Format("{0}_wave{1}_{2}", id, waveIdx, heroIdx);
			cache.level = data.level;
			cache.medal = data.medal;

			HeroData heroData = DataManager.GetHeroData(data.heroId);
			if (heroData == null)
				return null;
			cache.dataId = heroData.id;

            // A Dummy preset takes its minion level, count and id straight from the preset and
            // returns null if the level or count is zero or less. It adds the hero with minion
            // creation off, then sets minionId and creates the minions itself.
            if (data.heroId == "Dummy")
            {
                if (data.minionLevel <= 0 || data.minionCount <= 0)
                    return null;

                cache.minion = new PM_Minion()
                {
                    level = data.minionLevel,
                    count = data.minionCount,
                };

                Hero hero = AddHero(cache, race, fsmState, position, null, battleSide, false);
                if (hero != null)
                {
                    hero.data.minionId = data.minionId;
                    hero.CreateMinions(fsmState, position);
                    return hero;
                }
            }
            else
            {
                if (data.minionLevel > 0 && !string.IsNullOrEmpty(heroData.minionId))
                {
                    MinionData md = DataManager.GetMinionData(heroData.minionId);
                    if (md != null)
                    {
                        cache.minion = new PM_Minion()
                        {
                            level = data.minionLevel,
                            count = DataManager.GetMinionCount(heroData.minionCountId, data.minionLevel)
                        };
                    }
                }

				cache.activeSkill = new PM_ActiveSkill() { level = 1 };

                return AddHero(cache, race, fsmState, position, null, battleSide);
            }

			// Reached only when the Dummy hero could not be added.
			return null;
		}

		/// <summary>
		/// Destroys the hero only if it was in the list, so a stray or repeated call returns false
		/// and does nothing.
		/// </summary>
		public bool RemoveHero(Hero hero)
		{
			if (mHeroes.Remove(hero))
			{
				hero.Destroy();
				return true;
			}

			return false;
		}

		public bool RemoveHero(string uid)
		{
			// An unknown uid makes GetHero return null, and removing null from the list returns
			// false.
			return RemoveHero(GetHero(uid));
		}

		public Hero GetHero(string uid)
		{
			return heroes.Find(h => h.uid == uid);
		}

        /// <summary>
        /// Spawn state is not checked here. Because the comparison is strict, the first hero found
        /// wins a tie. Returns null if no living hero of that side is within maxDistance.
        /// </summary>
        public Hero GetNearestHero(Entity entity, eBattleSide battleSide, float maxDistance)
		{
			Hero ret = null;
			float best_distance = float.MaxValue;

            IEnumerable<Hero> selectedHeroes = heroes.Where(h => h.side == battleSide && !h.isDead);
            foreach (Hero hero in selectedHeroes)
			{
				float distance = Vector3.Distance(hero.cachedTransform.position, entity.cachedTransform.position);
				if (distance <= maxDistance && distance < best_distance)
				{
					best_distance = distance;
					ret = hero;
				}
			}			

			return ret;
		}

        /// <summary>
        /// Searches heroes and their minions together, with distance limits at both ends and an air
        /// or ground filter. The minions of a dead hero are still searched.
        /// </summary>
        public Unit GetNearestUnit(Entity entity, eBattleSide battleSide, float minDistance, float maxDistance, eAttackRangeType atkRangeType)
        {
            Unit ret = null;
            float best_distance = float.MaxValue;

            IEnumerable<Hero> selectedHeroes = heroes.Where(h => h.side == battleSide);
            foreach (Hero hero in selectedHeroes)
            {
                if (!hero.isDead && (atkRangeType == eAttackRangeType.All || (atkRangeType == eAttackRangeType.Air && hero.unitData.isAirUnit) || (atkRangeType == eAttackRangeType.Ground && !hero.unitData.isAirUnit)))
                {
                    float distance = Vector3.Distance(hero.cachedTransform.position, entity.cachedTransform.position);
                    if (distance >= minDistance && distance <= maxDistance && distance < best_distance)
                    {
                        best_distance = distance;
                        ret = hero;
                    }
                }

                foreach (Minion minion in hero.minions)
                {
                    if (!minion.isDead && (atkRangeType == eAttackRangeType.All || (atkRangeType == eAttackRangeType.Air && minion.unitData.isAirUnit) || (atkRangeType == eAttackRangeType.Ground && !minion.unitData.isAirUnit)))
                    {
                        float distance = Vector3.Distance(minion.cachedTransform.position, entity.cachedTransform.position);
                        if (distance >= minDistance && distance <= maxDistance && distance < best_distance)
                        {
                            best_distance = distance;
                            ret = minion;
                        }
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// These overloads return deferred LINQ queries, so they are evaluated when enumerated and
        /// see the list as it is then. Changing mHeroes while the result is being enumerated
        /// throws.
        /// </summary>
        public IEnumerable<Hero> GetHeroes(eBattleSide battleSide)
        {
            return heroes.Where(h => h.side == battleSide && h.isSpawned);
        }

        public IEnumerable<Hero> GetHeroes(eBattleSide battleSide, bool isDead)
        {
            return heroes.Where(h => h.side == battleSide && h.isSpawned && h.isDead == isDead);
        }

        public IEnumerable<Hero> GetHeroes(eBattleSide battleSide, eSkillFunction buffFunction, bool isDead = false)
        {
            return heroes.Where(h => h.side == battleSide && h.isSpawned && h.HasBuff(buffFunction) && h.isDead == isDead);
        }

        public IEnumerable<Hero> GetHeroes(Unit unit, eBattleSide battleSide, float maxDistance)
        {
            return heroes.Where(h => h.side == battleSide && h.isSpawned && !h.isDead && Vector3.Distance(h.cachedTransform.position, unit.cachedTransform.position) <= maxDistance);
        }

        /// <summary>
        /// Takes living minions of deployed heroes whether or not they have spawned. GetMinions
        /// below also requires isSpawned.
        /// </summary>
        public IEnumerable<Minion> GetAllMinions(eBattleSide battleSide)
        {
            List<Minion> ret = new List<Minion>();
            IEnumerable<Hero> selectedHeroes = heroes.Where(h => h.side == battleSide && h.isDeployed);
            foreach (Hero hero in selectedHeroes)
            {
                ret.AddRange(hero.minions.Where(m => !m.isDead));
            }
            return ret;
        }

        public IEnumerable<Minion> GetMinions(eBattleSide battleSide)
        {
			List<Minion> ret = new List<Minion>();
			IEnumerable<Hero> selectedHeroes = heroes.Where(h => h.side == battleSide && h.isDeployed);
			foreach (Hero hero in selectedHeroes)
			{
                ret.AddRange(hero.minions.Where(m => !m.isDead && m.isSpawned));
			}
			return ret;
        }

        public List<Minion> GetMinions(Unit unit, eBattleSide battleSide, float maxDistance)
        {
            List<Minion> ret = new List<Minion>();
            IEnumerable<Hero> selectedHeroes = heroes.Where(h => h.side == battleSide && h.isDeployed);
            foreach (Hero hero in selectedHeroes)
            {
                ret.AddRange(hero.minions.Where(m => !m.isDead && m.isSpawned && Vector3.Distance(m.cachedTransform.position, unit.cachedTransform.position) <= maxDistance));
            }
            return ret;
        }

        /// <summary>
        /// Pawns are filtered by their own side, not their hero's, so deployed heroes on any side
        /// can contribute. Hosts are included only if spawned and holding a pawn list.
        /// </summary>
        public IEnumerable<Hero> GetPawns(eBattleSide battleSide)
        {
            List<Hero> ret = new List<Hero>();
			IEnumerable<Hero> selectedHeroes = heroes.Where(h => h.isDeployed);
			foreach (Hero hero in selectedHeroes)
			{
                ret.AddRange(hero.pawns.Where(p => p.side == battleSide && p.isSpawned && !p.isDead));
			}

            IEnumerable<ActiveSkillHost> selectedHosts = hosts.Where(h => h.isSpawned && h.pawns != null);
            foreach (ActiveSkillHost host in selectedHosts)
            {
                ret.AddRange(host.pawns.Where(p => p.side == battleSide && p.isSpawned && !p.isDead));
            }

			return ret;
        }

		/// <summary>
		/// Minions are checked even when their hero is dead. With frontOnly, a unit counts only if
		/// IsFront accepts it.
		/// </summary>
		public List<Unit> GetUnits(Transform t, eBattleSide battleSide, float minDistance, float maxDistance, bool frontOnly = false)
		{
			List<Unit> ret = new List<Unit>();
			IEnumerable<Hero> selectedHeroes = heroes.Where(h => h.side == battleSide && h.isSpawned);
            foreach (Hero hero in selectedHeroes)
			{
                if (!hero.isDead)
                {
                    if (frontOnly)
                    {
                        if (!IsFront(t, hero.cachedTransform))
                            continue;
                    }

                    float distance = Vector3.Distance(hero.cachedTransform.position, t.position);
                    if (distance >= minDistance && distance <= maxDistance)
                        ret.Add(hero);
                }

                foreach (Minion minion in hero.minions)
                {
                    if (!minion.isDead)
                    {
                        if (frontOnly)
                        {
                            if (!IsFront(t, minion.cachedTransform))
                                continue;
                        }

                        float distance = Vector3.Distance(minion.cachedTransform.position, t.position);
                        if (distance >= minDistance && distance <= maxDistance)
                            ret.Add(minion);
                    }
                }
			}

			return ret;
		}

		/// <summary>
		/// Collects living heroes and minions on that side that carry the buff; the minions of a
		/// dead hero are included.
		/// </summary>
		public List<Unit> GetUnitsBySkillFunction(eBattleSide battleSide, eSkillFunction function)
		{
			List<Unit> ret = new List<Unit>();
			IEnumerable<Hero> selectedHeroes = heroes.Where(h => h.side == battleSide && h.isSpawned);
			foreach (Hero hero in selectedHeroes)
			{
                if(!hero.isDead && hero.HasBuff(function))
                    ret.Add(hero);
                
                foreach (Minion minion in hero.minions)
                {
                    if (!minion.isDead && minion.HasBuff(function))
                        ret.Add(minion);
                }
			}

			return ret;
		}
		
		/// <summary>
		/// Turns the unsigned angle into a signed one using which side of src's up axis the target
		/// lies on, then wraps it into 0..360. A target 30° to either side gives 30 or 330 and
		/// passes; one at 90° gives 90 or 270 and fails. So only targets within 45° of forward
		/// count as front.
		/// </summary>
		public bool IsFront(Transform src, Transform target)
		{
			Vector3 fwd = src.TransformDirection(Vector3.forward);
			Vector3 upward = src.TransformDirection(Vector3.up);
			Vector3 dir = target.position - src.position;
			
			float ang = Vector3.Angle(fwd, dir);
			float factor = Mathf.Sign(Vector3.Dot(upward, Vector3.Cross(fwd, dir)));
			float cross = ang * factor;
			
			float num2 = (cross + 360f) % 360f;
			if (num2 > 315f || num2 < 45f)
				return true;
			
			return false;
		}
		#endregion
	} //	public class CharacterManager : MonoBehaviour
} //	namespace TalvoVia
