/*
 * Runs one battle as a singleton component, moving it through the statuses Ready, Wartime and
 * Finish with rules that depend on the static mode. Prepare must run once the town and heroes
 * exist, because it preloads assets, applies the aid, race and buff stat bonuses, and then records
 * the building HP totals that later serve as denominators. Update counts down remianTime, fills
 * both sides' rage and decides when to change status. Each status change resets the timer through
 * GetTimeMax and runs OnStatusChanged, which in Wartime starts a per-frame coroutine that
 * recomputes destroyRate and loot and fires enemy skills. The result property and GetStarNum both
 * read destroyRate, while deploying heroes, using skills and casting player magic spend rage or
 * change the magic lists.
 */
using UnityEngine;
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using TalvoVia.C2S;
using System;
using System.Linq;
using Spine;
using Spine.Unity;

namespace TalvoVia
{
	public class Battle : MonoBehaviour
	{
		/// <summary>
		/// Instance is set in Awake. Prepare and nearly every other method branch on the static
		/// mode, so mode must hold the battle's mode before Prepare runs.
		/// </summary>
		public static Battle Instance;
		public static eBattleMode mode;
		/// <summary>
		/// Drawn once in Awake and used on the first deployment to seed Util.Random, so every draw
		/// from Util.Random after that point follows from this single value.
		/// </summary>
		public static int randomSeed;

		/// <summary>
		/// Keeps the status that was active before the last change, so result can still judge a
		/// battle after it has moved from Wartime to Finish.
		/// </summary>
		eBattleStatus mStatusPrev;
		eBattleStatus mStatus;
		/// <summary>
		/// Rage per side, with index 0 for offense and index 1 for defense, as offenseRageCount and
		/// deffenseRageCount read them.
		/// </summary>
		float[] mRageCounts = new float[2];
		public Player[] players;
		public NumberUtil lootGold;
		public NumberUtil lootableGold;
		public NumberUtil destroyRate;
		/// <summary>
		/// Both totals are captured in Prepare after the bonus steps and serve as denominators in
		/// UpdateDestroyRate, which skips its ratio while a total is zero.
		/// </summary>
		public double defenseBuildingsHPMax;
		public float goldResourceBuildingsHPMax;
		/// <summary>
		/// The gold that would be looted once every gold building is destroyed; UpdateDestroyRate
		/// scales it by the lost share of gold-building HP.
		/// </summary>
		public int lootableGoldMax;
		/// <summary>
		/// Collects frame time until it passes 0.5 seconds, and is then subtracted from remianTime
		/// all at once.
		/// </summary>
		protected float mPeriodDelta;
		public Action onStatusChanged;

		public List<PM_Magic> useMagics;
		public List<PM_Magic> magicDataList;
		List<ActiveSkill> magicSkillList;
		GameObject playerMagicObj;

		/// <summary>
		/// Filled by OnTownReadied and hidden when Wartime begins.
		/// </summary>
		List<GameObject> mHallSignEffects = new List<GameObject>();
		bool mFirstDeploy = true;

		/// <summary>
		/// Only Raid and GameOfThrone battles return true.
		/// </summary>
		public static bool IsSupportReplay()
		{
			switch (mode)
			{
				case eBattleMode.Raid:
				case eBattleMode.GameOfThrone:
					return true;
			}
			return false;
		}

		#region Public Properties

		/// <summary>
		/// Setting the same value does nothing. Otherwise the previous status is stored, the timer
		/// is reset for the new status, and only then are OnStatusChanged and the external callback
		/// run. GetTimeMax reads status, so the assignment must come first; for Finish it returns
		/// the truncated leftover time, so 12.7 seconds left becomes 12.
		/// </summary>
		public eBattleStatus status
		{
			get
			{
				return mStatus;
			}
			set
			{
				if (mStatus == value)
				{
					return;
				}
				mStatusPrev = mStatus;
				mStatus = value;
				remianTime = GetTimeMax();
				OnStatusChanged();
				if (onStatusChanged != null)
				{
					onStatusChanged();
				}
			}
		}

		/// <summary>
		/// This stays None unless the battle is in Wartime or reached Finish from Wartime. Arena
		/// and TombRaid check side 0 and then side 1: a side loses when all its heroes and minions
		/// are dead or its ArenaHall is dead. A loss by side 0 gives Lose and a loss by side 1
		/// gives Win, so if both fall together the result is Lose. All on an empty sequence is
		/// true, so a side with no heroes counts as wiped out.
		/// </summary>
		public eBattleResult result
		{
			get
			{
				if (status is eBattleStatus.Wartime || (status is eBattleStatus.Finish && mStatusPrev is eBattleStatus.Wartime))
				{
					switch (mode)
					{
						case eBattleMode.Arena:
						case eBattleMode.TombRaid:
							for (int i = 0; i < 2; i++)
							{
								if (CharacterManager.Instance.heroes.Where(h => h.originalSideIndex == i).All(h => h.isDead && h.minions.All(m => m.isDead)))
								{
									return i > 0 ? eBattleResult.Win : eBattleResult.Lose;
								}
								Building building = Ground.Instance.GetBuildingByDataId("ArenaHall", i);
								if (building.isDead)
								{
									return i > 0 ? eBattleResult.Win : eBattleResult.Lose;
								}
							}
							// Once neither side is wiped out, running out of time, or giving up in
							// TombRaid, counts as a loss.
							if (remianTime <= 0.0f || (isGiveUp && mode == eBattleMode.TombRaid))
							{
								return eBattleResult.Lose;
							}

							return eBattleResult.None;
						// In Defence the stars are counted for the defender, so any star is a win
						// unless the player gave up.
						case eBattleMode.Defence:
							if (isGiveUp)
							{
								return eBattleResult.Lose;
							}
							return GetStarNum() > 0 ? eBattleResult.Win : eBattleResult.Lose;
						// GameOfThrone needs the full three stars, while other attack modes need
						// only one.
						case eBattleMode.GameOfThrone:
							return GetStarNum() >= 3 ? eBattleResult.Win : eBattleResult.Lose;
						default:
							return GetStarNum() > 0 ? eBattleResult.Win : eBattleResult.Lose;
					}
				}
				return eBattleResult.None;
			}
		}

		public bool isReplay
		{
			get;
			set;
		}

		public bool isGiveUp
		{
			get;
			set;
		}

		/// <summary>
		/// Reset by the status setter and lowered by Update, so it can drop below zero before the
		/// timeout checks react.
		/// </summary>
		public float remianTime
		{
			get;
			private set;
		}

		public float offenseRageCount
		{
			get
			{
				return mRageCounts[0];
			}
		}

		public float deffenseRageCount
		{
			get
			{
				return mRageCounts[1];
			}
		}

		public IEnumerable<Hero> enemyHeroes
		{
			get;
			set;
		}

		public int[] enemyZoneIndex
		{
			get;
			set;
		}

		#endregion

		#region Mono

		/// <summary>
		/// Seeds over the full int range; Random.Range with ints excludes the upper bound. The
		/// counters are created here so that Update can tick them from the first frame.
		/// </summary>
		void Awake()
		{
			Instance = this;
			randomSeed = UnityEngine.Random.Range(int.MinValue, int.MaxValue);

			lootGold = new NumberUtil(0.0f, eNumberFormat.Value, 0.0f, 22000000);
			lootableGold = new NumberUtil(0.0f, eNumberFormat.Value, 0.0f, 22000000);
			destroyRate = new NumberUtil(0.0f, eNumberFormat.Percent, 0.0f, 1.0f);
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// The order matters. First come effects and the battle FSM for buildings, then the cached
		/// enemy heroes, which are the Offense side in Defence mode and the Defence side otherwise.
		/// Then come sounds, player magic and the four bonus steps. The HP totals are read after
		/// the bonus steps, and the wall penalty, zone indices and DOTween update type are set
		/// last.
		/// </summary>
		public void Prepare()
		{
			EffectPool.Preload("DestroyArea1", 5);
			EffectPool.Preload("Damaged1", 5);

			if (mode != eBattleMode.Arena && mode != eBattleMode.TombRaid)
			{
				EffectPool.Preload("SaveGold_Loot1", 1);
				EffectPool.Preload("SaveGold_Loot2", 1);
				EffectPool.Preload("DropHero", 5);
				EffectPool.Preload("DropMinion", 5);
				EffectPool.Preload("HeroHall_Sign", 1);
				if (mode == eBattleMode.Defence)
				{
					EffectPool.Preload("HeroPortal", 1);
				}
			}

			foreach (var iter in Ground.Instance.Buildings)
			{
				iter.PreloadEffects();
				iter.SetFSM(eEntityFSM.Battle);
			}

			var side = mode == eBattleMode.Defence ? eBattleSide.Offense : eBattleSide.Defence;
			enemyHeroes = CharacterManager.Instance.GetHeroes(side);

			foreach (var hero in CharacterManager.Instance.heroes)
			{
				hero.PreloadEffects();
			}


			// Grouping by dataId preloads sounds once for each kind of defense building rather
			// than once for each instance.
			foreach (var building in Ground.Instance.Buildings.Where(e => e.data.type is eBuildingType.Defense).GroupBy(e => e.dataId))
			{
				building.First().PreloadSounds();
			}
			if (Unit.LoadedSoundBundleNames != null)
			{
				Unit.LoadedSoundBundleNames.Clear();
			}

			// Heroes are also grouped by dataId, so sounds are preloaded once for each hero kind.
			foreach (var hero in CharacterManager.Instance.heroes.GroupBy(e => e.dataId))
			{
				hero.First().PreloadSounds();
			}

			StartCoroutine(AssetBundleManager.GetAssetAsync<GameObject>("sound/building/common", "common", (GameObject prefab) =>
			{
				Instantiate(prefab);
			}));

			SetPlayerMagic();

			ApplyAidHeroProperty();
			ApplyRaceProperty();
			ApplyBuffProperty();
			SetHeroHpRate();

			defenseBuildingsHPMax = GetBuildingHPAPAll();
			goldResourceBuildingsHPMax = GetGoldResourceBuildingHPAll();

			Ground.Instance.SetPenaltyAllWalls();

			// With two zones the enemy zone indices are {1, 0}; with a single zone they are {0,
			// -1}.
			if (Ground.Instance.zone.Length > 1)
			{
				enemyZoneIndex = new int[] { 1, 0 };
			}
			else
			{
				enemyZoneIndex = new int[] { 0, -1 };
			}

			// Tweens advance on the fixed update during battle; OnStatusChanged switches them back
			// to Normal on Finish.
			DOTween.defaultUpdateType = UpdateType.Fixed;

			UIBattleBuffIcon.Init();
		}

		/// <summary>
		/// Places a sign effect on every side-0 HeroHall in the modes where Prepare preloaded it,
		/// and keeps each effect so that it can be hidden once Wartime starts.
		/// </summary>
		public void OnTownReadied()
		{
			if (mode != eBattleMode.Arena && mode != eBattleMode.TombRaid)
			{
				var buildings = Ground.Instance.GetBuildingsByDataId("HeroHall", 0);
				for (var i = 0; i < buildings.Count; i++)
				{
					var building = buildings[i];
					var effect = EffectPool.Play("HeroHall_Sign", building.cachedTransform.position);
					mHallSignEffects.Add(effect);
				}
			}
		}

		/// <summary>
		/// isGiveUp is set before the status changes, so OnStatusChanged, result and GetStarNum all
		/// see the give-up.
		/// </summary>
		public void ForceEnd()
		{
			isGiveUp = true;
			status = eBattleStatus.Finish;
		}

		/// <summary>
		/// Runs after every status change, once the new status and timer are already stored.
		/// </summary>
		private void OnStatusChanged()
		{
			switch (status)
			{
				case eBattleStatus.Wartime:
					foreach (var iter in mHallSignEffects)
					{
						iter.SetActive(false);
					}

					// The battle mode is turned into a music mode through its enum name, and
					// Enum.Parse throws if eMusicMode has no member of that name. GameOfThrone
					// then uses the Raid music, Portal and Defence use the Campaign music, and
					// TombRaid uses the Arena music. The zero value plays nothing.
					var musicMode = (eMusicMode)Enum.Parse(typeof(eMusicMode), mode.ToString());
					if (musicMode == eMusicMode.GameOfThrone)
					{
						musicMode = eMusicMode.Raid;
					}
					if (musicMode == eMusicMode.Portal || musicMode == eMusicMode.Defence)
					{
						musicMode = eMusicMode.Campaign;
					}
					if (musicMode == eMusicMode.TombRaid)
					{
						musicMode = eMusicMode.Arena;
					}
					if (musicMode != 0)
					{
						GameMain.Instance.PlayMusic(musicMode);
					}
					StartCoroutine(LazyUpdateInWartime());
					break;
				// Surviving heroes and minions are idled and stop path searching. Dead offense
				// heroes that were deployed and not owned by another hero are collected, and in a
				// live Raid their uids are sent for a revival time update.
				case eBattleStatus.Finish:
					DOTween.defaultUpdateType = UpdateType.Normal;
					Character.waitForLoad = true;
					var release = new List<string>();
					foreach (var hero in CharacterManager.Instance.heroes)
					{
						if (hero.isDead == false)
						{
							hero.cachedAnimator.Play(Const.ANIMATOR_STATE_BATTLE_IDLE);
							hero.SetState(eEntityState.None);
							hero.aiPath.canSearch = false;
						}
						else if (hero.originalSide is eBattleSide.Offense && hero.ownerHero == null && hero.isDeployed)
						{
							release.Add(hero.uid);
						}
						foreach (var minion in hero.minions)
						{
							if (minion.isDead == false)
							{
								minion.SetState(eEntityState.None);
								minion.aiPath.canSearch = false;
							}
						}
					}

					UITargetFollow.ReleaseAll();
					var battleUI = UIManager.Instance.GetUI<BattleUI>();
					if (battleUI)
					{
						battleUI.ClearTimer();
						battleUI.Fade(false);
					}

					if (mode == eBattleMode.Raid &&
						release.Count > 0 &&
						isReplay == false)
					{
						Network.Instance.HeroRevivalTimeUpdateRequest(release, false);
					}
					break;
			}
		}

		/// <summary>
		/// Only Campaign, Raid, Portal and GameOfThrone get a caster: an Offense-side Hero built
		/// from the "Dummy" data under the active zone. Each entry in useMagics is copied into a
		/// new PM_Magic and kept only if its skill initializes. Outside replays it is also appended
		/// to magicDataList.
		/// </summary>
		private void SetPlayerMagic()
		{
			if (useMagics == null ||
				useMagics.Count == 0)
			{
				return;
			}

			switch (mode)
			{
				case eBattleMode.Campaign:
				case eBattleMode.Raid:
				case eBattleMode.Portal:
				case eBattleMode.GameOfThrone:
					playerMagicObj = new GameObject(string.Format("Magic_{0}", Avatar.Instance.uid));
					playerMagicObj.transform.SetParent(Ground.Instance.activeZone.characterRoot);
					playerMagicObj.transform.localPosition = Vector3.zero;
					playerMagicObj.transform.localRotation = Quaternion.identity;

					var hero = playerMagicObj.AddComponent<Hero>();
					hero.data = DataManager.GetHeroData("Dummy");
					hero.side = eBattleSide.Offense;

					magicSkillList = new List<ActiveSkill>();
					for (int i = 0; i < useMagics.Count; i++)
					{
						var magicData = new PM_Magic();
						magicData.id = useMagics[i].id;
						magicData.level = useMagics[i].level;

						var skill = new ActiveSkill();
						if (skill.Init(magicData.id, magicData.level, hero, null))
						{
							magicSkillList.Add(skill);
							skill.PreloadEffects();
							if (isReplay == false)
							{
								if (magicDataList == null)
								{
									magicDataList = new List<PM_Magic>();
								}
								magicDataList.Add(magicData);
							}
						}
					}
					break;

			}
		}

		/// <summary>
		/// Runs two passes over formations, and each pass adds stat boosts and aid skills to the
		/// main heroes. The first pass reads the server response for the mode. The second reads the
		/// attacker in a replay, or the player's own formation otherwise. TombRaid skips both
		/// passes.
		/// </summary>
		private void ApplyAidHeroProperty()
		{
			if (mode == eBattleMode.TombRaid)
				return;

			var heroes = new List<PM_Hero>();
			var formationInfo = new PM_FormationInfo();
			if (mode == eBattleMode.Raid ||
				mode == eBattleMode.Portal)
			{
				// The mode parameters hold the response at index 1 for Raid, Portal and Arena, and
				// at index 2 for GameOfThrone, where a response without playerInfo leaves the
				// lists empty.
				var resp = (RaidBattleResponse)Singleton<GameMain>.Instance.modeParams[1];
				heroes = resp.heroes;
				formationInfo = resp.playerInfo.formation;
			}
			else if (mode == eBattleMode.GameOfThrone)
			{
				var resp = (GameOfThroneBattleResponse)Singleton<GameMain>.Instance.modeParams[2];
				if (resp.playerInfo != null)
				{
					heroes = resp.heroes;
					formationInfo = resp.playerInfo.formation;
				}
			}
			else if (mode == eBattleMode.Arena)
			{
				var resp = (ArenaBattlePrepareResponse)Singleton<GameMain>.Instance.modeParams[1];
				heroes = resp.heroes;
				formationInfo = resp.playerInfo.formation;
			}


			// In each formation entry, Value[0] is the main hero uid and the later slots are aid
			// hero uids. Slot 1 adds HP, slot 2 adds attack power, and slot 3 adds half of each.
			// With a value of 0.2, a baseHP of 1000 and an attackPower of 200, slot 1 gives +200
			// HP, slot 2 gives +40 AP and slot 3 gives +100 HP and +20 AP.
			foreach (var pair in formationInfo)
			{
				if (pair.Value.Length > 1)
				{
					var hero = CharacterManager.Instance.GetHero(pair.Value[0]);
					if (hero)
					{
						hero.PrepareBattle();

						int addHp = 0;
						int addAp = 0;
						var count = pair.Value.Length;
						for (var i = 1; i < count; i++)
						{
							if (string.IsNullOrEmpty(pair.Value[i]) == false)
							{
								var h = heroes.Find(_ => _.uid == pair.Value[i]);
								if (h != null)
								{
									float value = DataManager.GetHeroAddValue(h.level);
									if (i == 1)
									{
										addHp += (int)(hero.baseHP * value);
									}
									else if (i == 2)
									{
										addAp += (int)(hero.attackPower * value);
									}
									else if (i == 3)
									{
										value *= 0.5f;
										addHp += (int)(hero.baseHP * value);
										addAp += (int)(hero.attackPower * value);
									}
									if (hero.aidSkills == null)
									{
										// The array is sized to the entry length so that the slot
										// index i can be used directly, which leaves index 0
										// unused.
										hero.aidSkills = new AidSkill[count];
									}
									var dataId = string.Format("Aid_{0}", h.dataId);
									var skillData = DataManager.GetActiveSkillData(dataId);
									if (skillData != null)
									{
										var level = DataManager.GetHeroSkillUpgradeData(h.activeSkill.level).aidSkillLevel;
										hero.aidSkills[i] = new AidSkill();
										hero.aidSkills[i].Init(dataId, level, hero, h.dataId);
										var decoyHeroId = hero.aidSkills[i].HasFunctionStringValue(eSkillFunction.MakePawn, true);
										if (string.IsNullOrEmpty(decoyHeroId) == false && CharacterManager.Instance.decoyPrefabs.ContainsKey(decoyHeroId) == false)
										{
											var heroData = DataManager.GetHeroData(decoyHeroId);
											if (heroData != null)
											{
												// A null placeholder is added before the async load
												// so that later aid skills with the same decoy id do
												// not start a second load. The prefab fills in when
												// the load completes.
												CharacterManager.Instance.decoyPrefabs.Add(decoyHeroId, null);
												StartCoroutine(AssetBundleManager.GetAssetAsync<GameObject>("character/hero/" + heroData.bundleName, "Model_Decoy", (GameObject prefab) =>
												{
													CharacterManager.Instance.decoyPrefabs[decoyHeroId] = prefab;
												}));
											}
										}
									}
								}
							}
						}
						hero.SetPassiveStatus(addAp, addHp);
						hero.PrepareBattle();
					}
				}
			}

			// Second pass, using the same slot rules as the first but with the player's own or
			// replayed formation and hero caches.
			var heros = new List<HeroCache>();
			var info = new PM_FormationInfo();
			if (Instance.isReplay)
			{
				if (mode == eBattleMode.Raid)
				{
					var resp = (RaidReplayResponse)Singleton<GameMain>.Instance.modeParams[1];
					heros = resp.attackerHeroes.Select(HeroCache.FromPacket).ToList();
					info = resp.attacker.formation;
				}
				else if (mode == eBattleMode.GameOfThrone)
				{
					var resp = (GameOfThroneReplayResponse)Singleton<GameMain>.Instance.modeParams[2];
					heros = resp.attackerHeroes.Select(HeroCache.FromPacket).ToList();
					info = resp.attacker.formation;
				}
			}
			else
			{
				var g = mode == eBattleMode.Defence ? eFormationGroup.TownDefense : eFormationGroup.CampaignAndPlayerBattle;
				heros = Inventory.heroCaches;
				info = Avatar.Instance.GetFormation(g);
			}

			foreach (var pair in info)
			{
				if (pair.Value.Length > 1)
				{
					var hero = CharacterManager.Instance.GetHero(pair.Value[0]);
					if (hero)
					{
						hero.PrepareBattle();

						int addHp = 0;
						int addAp = 0;
						var count = pair.Value.Length;
						for (var i = 1; i < count; i++)
						{
							if (string.IsNullOrEmpty(pair.Value[i]) == false)
							{
								var h = heros.Find(_ => _.uid == pair.Value[i]);
								if (h != null)
								{
									float value = DataManager.GetHeroAddValue(h.level);
									if (i == 1)
									{
										addHp += (int)(hero.baseHP * value);
									}
									else if (i == 2)
									{
										addAp += (int)(hero.attackPower * value);
									}
									else if (i == 3)
									{
										value *= 0.5f;
										addHp += (int)(hero.baseHP * value);
										addAp += (int)(hero.attackPower * value);
									}
									if (hero.aidSkills == null)
									{
										hero.aidSkills = new AidSkill[count];
									}
									var dataId = string.Format("Aid_{0}", h.dataId);
									var skillData = DataManager.GetActiveSkillData(dataId);
									if (skillData != null)
									{
										var level = DataManager.GetHeroSkillUpgradeData(h.activeSkill.level).aidSkillLevel;
										hero.aidSkills[i] = new AidSkill();
										hero.aidSkills[i].Init(dataId, level, hero, h.dataId);
										var decoyHeroId = hero.aidSkills[i].HasFunctionStringValue(eSkillFunction.MakePawn, true);
										if (string.IsNullOrEmpty(decoyHeroId) == false && CharacterManager.Instance.decoyPrefabs.ContainsKey(decoyHeroId) == false)
										{
											var heroData = DataManager.GetHeroData(decoyHeroId);
											if (heroData != null)
											{
												CharacterManager.Instance.decoyPrefabs.Add(decoyHeroId, null);
												StartCoroutine(AssetBundleManager.GetAssetAsync<GameObject>("character/hero/" + heroData.bundleName, "Model_Decoy", (GameObject prefab) =>
												{
													CharacterManager.Instance.decoyPrefabs[decoyHeroId] = prefab;
												}));
											}
										}
									}
								}
							}
						}

						hero.SetPassiveStatus(addAp, addHp);
						hero.PrepareBattle();
					}
				}
			}
		}

		/// <summary>
		/// The race of players[0] boosts this client's side and the race of players[1] boosts the
		/// other side. Minions are prepared again after their heroes are prepared.
		/// </summary>
		private void ApplyRaceProperty()
		{
			var mySide = mode == eBattleMode.Defence ? eBattleSide.Defence : eBattleSide.Offense;
			var racePropertyData = DataManager.GetRacePropertyData(players[0].race);

			var heroes = CharacterManager.Instance.heroes.Where(h => h.side == mySide).ToList();
			for (int i = 0; i < heroes.Count; ++i)
			{
				var hero = heroes[i];
				var addHp = (int)(hero.baseHP * racePropertyData.heroHp);
				var addAp = (int)(hero.attackPower * racePropertyData.heroAttackPower);
				hero.SetPassiveStatus(addAp, addHp);
				hero.PrepareBattle();
				for (int j = 0; j < hero.minions.Length; j++)
				{
					var m = hero.minions[j];
					m.PrepareBattle();
				}
			}

			var enemySide = mySide is eBattleSide.Offense ? eBattleSide.Defence : eBattleSide.Offense;
			var racePropertyEnemyData = DataManager.GetRacePropertyData(players[1].race);

			var enemyHeroes = CharacterManager.Instance.heroes.Where(h => h.side == enemySide).ToList();
			for (int i = 0; i < enemyHeroes.Count; ++i)
			{
				var hero = enemyHeroes[i];
				var addHp = (int)(hero.baseHP * racePropertyEnemyData.heroHp);
				var addAp = (int)(hero.attackPower * racePropertyEnemyData.heroAttackPower);
				hero.SetPassiveStatus(addAp, addHp);
				hero.PrepareBattle();
				for (int j = 0; j < hero.minions.Length; j++)
				{
					var m = hero.minions[j];
					m.PrepareBattle();
				}
			}

			// The building bonus follows the race of whichever side defends, and it applies only
			// to defense buildings whose dataId matches that race's defenceBuildingId.
			var raceData = mySide is eBattleSide.Offense ? racePropertyEnemyData : racePropertyData;
			foreach (var building in Ground.Instance.Buildings)
			{
				if (building.type is eBuildingType.Defense &&
					building.dataId == raceData.defenceBuildingId)
				{
					var addHp = (int)(building.def.hp * raceData.defenceBuildingHp);
					var addAp = (int)(building.def.attackPower * raceData.defenceBuildingAttackPower);
					building.SetPassiveStatus(addAp, addHp);
					building.PrepareBattle();
				}
			}
		}

		/// <summary>
		/// Only in GameOfThrone: the portal count in modeParams[1] and the response's
		/// throneDefIndex choose an HP multiplier that is applied to every building, walls
		/// included, with no attack bonus.
		/// </summary>
		public void ApplyBuffProperty()
		{
			if (mode != eBattleMode.GameOfThrone)
			{
				return;
			}
			var portalCount = (int)Singleton<GameMain>.Instance.modeParams[1];
			var resp = (GameOfThroneBattleResponse)Singleton<GameMain>.Instance.modeParams[2];
			var value = DataManager.gameOfThroneData[portalCount].throneDefs[resp.throneDefIndex].buffHPBuildings;
			foreach (var building in Ground.Instance.Buildings)
			{
				var addHp = (int)(building.def.hp * value);
				building.SetPassiveStatus(0, addHp);
				building.PrepareBattle();
			}
		}

		/// <summary>
		/// Only in TombRaid, this restores saved HP fractions, so an hpMax of 800 with a rate of
		/// 0.25 gives 200 HP. Own heroes are matched by uid. Enemy heroes are matched by list
		/// position, so enemyHpRates must follow the same order as the heroes list. A hero left
		/// dead is sent through OnDie.
		/// </summary>
		public void SetHeroHpRate()
		{
			if (mode != eBattleMode.TombRaid)
			{
				return;
			}
			var poc = (PM_TombRaid)Singleton<GameMain>.Instance.modeParams[1];
			var mySide = mode == eBattleMode.Defence ? eBattleSide.Defence : eBattleSide.Offense;
			var heroes = CharacterManager.Instance.heroes.Where(h => h.side == mySide).ToList();
			if (heroes != null)
			{
				for (int i = 0; i < heroes.Count; i++)
				{
					for (int j = 0; j < poc.heroIds.Length; j++)
					{
						if (heroes[i].uid == poc.heroIds[j])
						{
							heroes[i].hp = (int)(heroes[i].hpMax * poc.heroHpRates[j]);
							if (heroes[i].isDead)
							{
								heroes[i].stateMachine.OnDie();
							}
							break;
						}
					}
				}
			}

			var enemySide = mySide is eBattleSide.Offense ? eBattleSide.Defence : eBattleSide.Offense;
			var enemyHeroes = CharacterManager.Instance.heroes.Where(h => h.side == enemySide).ToList();
			if (enemyHeroes != null)
			{
				for (int i = 0; i < enemyHeroes.Count; i++)
				{
					enemyHeroes[i].hp = (int)(enemyHeroes[i].hpMax * poc.enemyHpRates[i]);
					if (enemyHeroes[i].isDead)
					{
						enemyHeroes[i].stateMachine.OnDie();
					}
				}
			}
		}

		/// <summary>
		/// The total includes attack power as well as HP, and skips walls, so destroyRate weighs
		/// both. The sum is kept in a long.
		/// </summary>
		private long GetBuildingHPAPAll()
		{
			long hp = 0;
			foreach (var building in Ground.Instance.Buildings)
			{
				if (building.type is eBuildingType.Wall)
					continue;
				hp += building.hp + building.ap;
			}

			return hp;
		}

		/// <summary>
		/// Only buildings with dataId MakeGold or SaveGold count toward the gold total.
		/// </summary>
		private int GetGoldResourceBuildingHPAll()
		{
			int hp = 0;
			foreach (var building in Ground.Instance.Buildings)
			{
				if (building.dataId == "MakeGold" || building.dataId == "SaveGold")
				{
					hp += building.hp;
				}
			}

			return hp;
		}

		/// <summary>
		/// Returns the timer length in seconds for the current status. Replays use 2 seconds of
		/// Ready and the replay duration for Wartime. Live attack modes use 30 and 180 seconds, and
		/// Defence uses 30 and 86400 seconds. Arena and TombRaid use 180 and 120 seconds, and
		/// return 0 on Finish.
		/// </summary>
		private int GetTimeMax()
		{
			switch (mode)
			{
				case eBattleMode.Campaign:
				case eBattleMode.Raid:
				case eBattleMode.Portal:
				case eBattleMode.GameOfThrone:
					switch (status)
					{
						case eBattleStatus.Ready:
							return isReplay ? 2 : 30;
						case eBattleStatus.Wartime:
							return isReplay ? ReplayManager.Instance.GetReplayDuration() : 180;
						case eBattleStatus.Finish:
							return (int)remianTime;
					}
					break;

				case eBattleMode.Defence:
					switch (status)
					{
						case eBattleStatus.Ready:
							return isReplay ? 2 : 30;
						case eBattleStatus.Wartime:
							return isReplay ? ReplayManager.Instance.GetReplayDuration() : 86400;
						case eBattleStatus.Finish:
							return (int)remianTime;
					}
					break;

				case eBattleMode.Arena:
				case eBattleMode.TombRaid:
					switch (status)
					{
						case eBattleStatus.Ready:
							return 180;
						case eBattleStatus.Wartime:
							return 120;
					}
					break;
			}
			return 0;
		}

		/// <summary>
		/// Called every frame during Wartime. With a max of 10000 and 2500 left, destroyRate
		/// becomes 0.75. If lootableGoldMax is 50000 and 40% of gold HP remains, lootedGold is
		/// 30000, lootableGold becomes 20000 and lootGold becomes the avatar's gold plus 30000.
		/// </summary>
		private void UpdateDestroyRate()
		{
			switch (mode)
			{
				case eBattleMode.Campaign:
				case eBattleMode.Raid:
				case eBattleMode.Defence:
				case eBattleMode.Portal:
				case eBattleMode.GameOfThrone:
					var buildingHp = GetBuildingHPAPAll();
					if(defenseBuildingsHPMax>0)
						destroyRate.value = 1.0f - (float)(buildingHp / defenseBuildingsHPMax);

					var goldResourceHp = GetGoldResourceBuildingHPAll();
					if (goldResourceBuildingsHPMax > 0)
					{
						var lootedGold = lootableGoldMax * (1.0f - goldResourceHp / goldResourceBuildingsHPMax);
						lootableGold.value = lootableGoldMax - lootedGold;
						lootGold.value = Avatar.Instance.gold.value + lootedGold;
					}
					break;
			}
		}

		/// <summary>
		/// In attack modes a rate of 0.6 gives floor(1.2) = 1 star, plus 1 if the side-0 MainHall
		/// is dead, and full destruction gives 2 + 1 = 3. In Defence the stars go to the defender:
		/// a rate of 0.3 with the hall standing gives 3, a rate of 0.7 gives 2, and giving up gives
		/// 0. Other modes use floor(rate × 3).
		/// </summary>
		public int GetStarNum()
		{
			switch (mode)
			{
				case eBattleMode.Campaign:
				case eBattleMode.Raid:
				case eBattleMode.Portal:
				case eBattleMode.GameOfThrone:

					int num = Mathf.FloorToInt(destroyRate.currentValue * 2.0f);
					var building = Ground.Instance.GetBuildingByDataId("MainHall", 0);
					if (building != null && building.isDead)
						num++;
					return num;
				case eBattleMode.Defence:
					int num2 = 0;
					if (isGiveUp == false)
					{
						if (destroyRate.currentValue < 0.5f)
						{
							num2++;
						}
						if (destroyRate.currentValue < 1.0f)
						{
							num2++;
							var building2 = Ground.Instance.GetBuildingByDataId("MainHall", 0);
							if (building2 != null && building2.isDead == false)
							{
								num2++;
							}
						}
					}
					return num2;
			}
			return Mathf.FloorToInt(destroyRate.currentValue * 3.0f);
		}

		#endregion

		#region Update

		/// <summary>
		/// The timer uses unscaled time plus GameTime.focusOutTime, so time scale does not slow it
		/// down.
		/// </summary>
		private void Update()
		{
			if (status is eBattleStatus.None)
			{
				return;
			}

			lootGold.Update();
			lootableGold.Update();
			destroyRate.Update();

			mPeriodDelta += Time.unscaledDeltaTime + GameTime.focusOutTime;
			if (mPeriodDelta > 0.5f)
			{
				remianTime -= mPeriodDelta;
				mPeriodDelta = 0;
			}

			// When the Ready timer runs out, attack and Defence modes go to Wartime, while Arena
			// and TombRaid go straight to Finish.
			if (status == eBattleStatus.Ready)
			{
				if (remianTime < 0.0f)
				{
					switch (mode)
					{
						case eBattleMode.Campaign:
						case eBattleMode.Raid:
						case eBattleMode.Defence:
						case eBattleMode.Portal:
						case eBattleMode.GameOfThrone:
							status = eBattleStatus.Wartime;
							break;

						default:
							status = eBattleStatus.Finish;
							break;
					}
				}
			}
			else if (status == eBattleStatus.Wartime)
			{
				// Rage grows by 0.25 per second of scaled time for each side and is capped at 10,
				// so it fills from zero in 40 seconds.
				float delta = Time.deltaTime / 4.0f;
				mRageCounts[0] = Mathf.Min(mRageCounts[0] + delta, 10f);
				mRageCounts[1] = Mathf.Min(mRageCounts[1] + delta, 10f);
				switch (mode)
				{
					case eBattleMode.Campaign:
					case eBattleMode.Raid:
					case eBattleMode.Portal:
					case eBattleMode.GameOfThrone:
						// A replay ends only when its timer runs out, never on the live conditions
						// below.
						if (isReplay)
						{
							if (remianTime < 0.0f)
							{
								status = eBattleStatus.Finish;
							}
						}
						else
						{
							// A timeout or full destruction ends the battle here only if at least
							// one star was earned. The break leaves the switch. Otherwise the
							// battle ends on a timeout, or when no hero is waiting to deploy and
							// every offense hero and its minions are dead.
							if (remianTime < 0.0f || destroyRate.currentValue >= 1.0f)
							{
								if (GetStarNum() > 0)
								{
									status = eBattleStatus.Finish;
									break;
								}
							}
							if (remianTime < 0.0f ||
								(string.IsNullOrEmpty(TownMain.DeployHeroIndex) &&
									CharacterManager.Instance.heroes
					.Where(h => h.originalSide == eBattleSide.Offense)
					.All(h => h.isDead && h.minions.All(m => m.isDead))))
							{
								status = eBattleStatus.Finish;
							}
						}
						break;

					case eBattleMode.Arena:
					case eBattleMode.TombRaid:
						// Arena and TombRaid end as soon as result decides a winner.
						if (result != eBattleResult.None)
						{
							status = eBattleStatus.Finish;
						}
						break;

					case eBattleMode.Defence:
						// Defence ends only on full destruction; otherwise its 86400-second timer
						// would run.
						if (destroyRate.currentValue >= 1.0f)
						{
							status = eBattleStatus.Finish;
						}
						break;
				}
			}
		}

		/// <summary>
		/// Runs once per frame, at the end of the frame, for as long as the status stays Wartime.
		/// Enemy skills fire only in live battles.
		/// </summary>
		private IEnumerator LazyUpdateInWartime()
		{
			while (status == eBattleStatus.Wartime)
			{
				UpdateDestroyRate();

				if (isReplay == false)
				{
					InvokeEnemyActiveSkill();
				}

				yield return Const.WAIT_FOR_END_OF_FRAME;
			}
		}
		#endregion

		/// <summary>
		/// A cost equal to the stored rage counts as enough.
		/// </summary>
		public bool IsEnoughRage(int sideIndex, float value)
		{
			if (value > mRageCounts[sideIndex])
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Fails and leaves rage unchanged when the cost exceeds it. Otherwise the cost is
		/// subtracted, and the result is clamped so that it never goes below zero.
		/// </summary>
		public bool UseRage(int sideIndex, float value)
		{
			if (value > mRageCounts[sideIndex])
			{
				return false;
			}
			mRageCounts[sideIndex] -= value;
			if (mRageCounts[sideIndex] < 0.0f)
			{
				mRageCounts[sideIndex] = 0.0f;
			}

			return true;
		}

		/// <summary>
		/// The first deployment during Ready starts Wartime. The first call also seeds Util.Random
		/// and moves enemy heroes into battle, even if that call then returns false for an unknown
		/// or already deployed uid.
		/// </summary>
		public bool DeployHero(string uid, Vector3 deployPos)
		{
			if (status == eBattleStatus.Ready)
			{
				status = eBattleStatus.Wartime;
			}

			if (mFirstDeploy)
			{
				Util.Random = new System.Random(randomSeed);
				mFirstDeploy = false;

				foreach (var hero in enemyHeroes)
				{
					hero.SetFSM(eEntityFSM.Battle);
				}
			}

			var instance = CharacterManager.Instance.GetHero(uid);
			if (instance && instance.isDeployed == false)
			{
				instance.isDeployed = true;

				var battleUI = UIManager.Instance.GetUI<BattleUI>();
				if (battleUI)
				{
					battleUI.OnDeployed(instance);
				}

				instance.cachedTransform.position = deployPos;
				instance.SetFSM(eEntityFSM.Battle);
				EffectPool.Play("DropHero", instance.cachedTransform.position);
				instance.SpawnMinions(deployPos, eEntityFSM.Battle, true);

				return true;
			}

			return false;
		}

		/// <summary>
		/// Checks hero-state blockers first. heroRelativeOnly returns after them and skips the
		/// invoking, cooldown, rage and target checks. showMsg affects only the missing-target
		/// case.
		/// </summary>
		public bool CheckActiveSkillCondition(Hero hero, bool heroRelativeOnly = false, bool showMsg = false)
		{
			if (hero.activeSkill == null)
			{
				return false;
			}
			if (hero.isDead)
			{
				return false;
			}
			if (hero.faint || hero.knockBack)
			{
				return false;
			}
			if (hero.HasBuff(eSkillFunction.ActiveSkill_Silence))
			{
				return false;
			}
			if (hero.HasBuff(eSkillFunction.Charm))
			{
				return false;
			}
			if (hero.comebackHome)
			{
				return false;
			}
			if (heroRelativeOnly)
			{
				return true;
			}
			if (hero.activeSkill.isInvoking)
			{
				return false;
			}
			if (hero.activeSkill.remainCooldownTime > 0.0f)
			{
				return false;
			}
			if (IsEnoughRage(hero.sideIndex, hero.activeSkill.rageCost) == false)
			{
				return false;
			}
			if (hero.activeSkill.IsTargetExist() == false)
			{
				//If target not exists
				if (showMsg == true)
				{
					SystemMessageUI.Show(Localization.GetText("UI_SKILL_TARGET_NOT_EXISTS"));
				}
				return false;
			}
			return true;
		}

		/// <summary>
		/// Each magic is used once. Its entry is removed from magicSkillList and useMagics at the
		/// same index, so both lists must stay aligned, and outside replays that index is sent to
		/// the server.
		/// </summary>
		public bool InvokePlayerMagic(int index, Vector3 startPos)
		{
			if (index < 0 || magicSkillList.Count <= 0)
			{
				return false;
			}
			playerMagicObj.transform.localPosition = startPos;
			playerMagicObj.transform.localRotation = Quaternion.identity;

			CharacterManager.Instance.StartCoroutine(magicSkillList[index].Invoke());
			magicSkillList.Remove(magicSkillList[index]);
			useMagics.RemoveAt(index);

			if (isReplay == false)
			{
				Network.Instance.PlayerMagicUseRequest(index);
			}

			var battleUI = UIManager.Instance.GetUI<BattleUI>();
			if (battleUI)
			{
				battleUI.UsedMagic();
			}

			return true;
		}

		public bool InvokeActiveSkill(string uid, bool ignoreCondition = false)
		{
			var hero = CharacterManager.Instance.GetHero(uid);
			if (hero)
			{
				// A siege-mode hero whose skill has the SiegeMode function leaves siege by
				// removing that skill's buff, which costs no rage and needs only the hero-state
				// checks.
				if (hero.activeSkill.HasFunction(eSkillFunction.SiegeMode) &&
					hero.siegeMode &&
					CheckActiveSkillCondition(hero, true))
				{
					hero.RemoveBuffBySkill(hero.activeSkill);
					return true;
				}

				// ignoreCondition skips the checks, but the rage cost is still passed to UseRage,
				// which deducts nothing when rage is short.
				if (ignoreCondition || CheckActiveSkillCondition(hero))
				{
					UseRage(hero.sideIndex, hero.activeSkill.rageCost);
					hero.SetState(eEntityState.Skill);
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Candidates are enemy heroes that are moving or attacking. They are sorted and grouped by
		/// invokeCount, so the least-used skills are tried first, with random order within each
		/// group. At most one skill fires per call, and it goes through ReplayManager when one
		/// exists.
		/// </summary>
		private void InvokeEnemyActiveSkill()
		{
			var heros = enemyHeroes.Where(h => h.activeSkill != null && h.comebackHome == false && (h.state is eEntityState.Move || h.state is eEntityState.Attack)).ToList();
			heros.Sort((x, y) => x.activeSkill.invokeCount.CompareTo(y.activeSkill.invokeCount));
			var groups = heros.GroupBy(h => h.activeSkill.invokeCount, h => h);
			foreach (var it in groups)
			{
				foreach (var hero in it.AsRandom<Hero>())
				{
					if (CheckActiveSkillCondition(hero) && hero.activeSkill.IsTargetExist())
					{
						if (ReplayManager.Instance != null)
						{
							ReplayManager.Instance.UseActiveSkill(hero.uid, true);
						}
						else
						{
							InvokeActiveSkill(hero.uid, true);
						}
						return;
					}
				}
			}
		}

		/// <summary>
		/// Sets rage directly, with no clamp to the range from 0 to 10.
		/// </summary>
		public void SetRage(int sideIndex, float value)
		{
			mRageCounts[sideIndex] = value;
		}

		public float GetRage(int sideIndex)
		{
			return mRageCounts[sideIndex];
		}
	}
}
