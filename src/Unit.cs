/*
 * Battle behaviour for units built on Character, with state shared through the unit's own fields.
 * PrepareBattle turns unit data and level into base HP and attack. Skill functions stack into
 * multiplier and add-value fields through ApplySkillFunction, and UnapplySkillFunction clears
 * them. The stat getters combine unit data with those fields. AttackHit takes a raw damage value
 * through hit, dodge and critical rolls, multiplier keys looked up by string, the victim's
 * multipliers and its cap, and then HUD feedback. Rush, RushBack and KnockBack are coroutines that
 * move the transform with DOTween tweens; Rush records a start position that RushBack later
 * consumes, and the status flags they watch also block movement in SetState.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;

namespace TalvoVia
{
	/// <summary>
	/// Multipliers below start at 1 and add values at 0 in Awake. Skills multiply or add into them.
	/// Unapplying a skill function resets the whole field to that identity value, so every stacked
	/// application is dropped at once, not just one.
	/// </summary>
	[ScriptExecutionOrder(eScriptExecutionOrder.Unit)]
	public class Unit : Character
	{
		/// <summary>
		/// 해당 상대의 종류가 Hero 일 때 기본 공격력에 attackPowerSpecificMultiplier * attackPowerMultiplier 가 곱해진다.
		/// 히어로 구분 멀티플의 경우 attackPowerSpecificMultiplier 을 attackPowerMultiplier 보다 먼저 적용시켜야 한다.
		/// </summary>
		public Dictionary<string, float> attackPowerSpecificMultiplier = new Dictionary<string, float>();

		/// <summary>
		/// Static, so a single list is shared by every Unit and subclass instance.
		/// </summary>
		public static List<string> LoadedSoundBundleNames;

		/// <summary>
		/// An `as` cast, so this is null when characterData is not UnitData; most methods below
		/// dereference it without checking.
		/// </summary>
		public UnitData unitData { get { return characterData as UnitData; } }
		public int enemyZoneIndex { get { return Battle.Instance.enemyZoneIndex[sideIndex];} }	// 이 유닛이 공격하는 적 진영의 존 인덱스. (만약 오프라인이면 '나'의 적 진영)
		public ActiveSkill activeSkill { get; protected set; }

		/// <summary>
		/// Both base values stay 0 until PrepareBattle computes them from level.
		/// </summary>
		public int baseHP { get { return mBaseHP; } }
		public int attackPower { get { return mAttackPower; } }
		
		/// <summary>
		/// The Normal multiplier is used only by GetAttackPower and the Skill multiplier only by
		/// GetSkillAttackPower.
		/// </summary>
		public float attackPowerNormalMultiplier { get; protected set; }
		public float attackPowerSkillMultiplier { get; protected set; }
		public float attackDistanceMultiplier { get; protected set; }
		public float attackSpeedMultiplier { get; protected set; }
		public float moveSpeedMultiplier { get; protected set; }

		public float criticalRateAddValue { get; protected set; }
		public float criticalDamageMultiplier { get; protected set; }
		public float hitRateAddValue { get; protected set; }
		public float dodgeRateAddValue { get; protected set; }
		/// <summary>
		/// Applied to every hit in AttackHit, skill or normal, before the specific multipliers; in
		/// the code shown it is only ever set to 1.
		/// </summary>
		public float attackPowerHeroCountDiffMultiplier { get; protected set; }

		public float skillEffectMultoplier { get; protected set; }
		public float cooldownTimeMultoplier { get; protected set; }
		public float cooldownTimeAddValue { get; protected set; }
		
		public int attackCount { get; set; }
		/// <summary>
		/// Holds the data's limit when that limit is positive, otherwise null; see
		/// ResetAttackCountLimit.
		/// </summary>
		public int? attackCountLimit { get; set; }
		
		public bool invisible { get; protected set; }
		public bool ignoreTargetInvisible { get; protected set; }
		public bool invincible { get; protected set; }
		public bool siegeMode { get; protected set; }
		public bool faint { get; protected set; }
		public bool knockBack { get; protected set; }
		public bool fetter { get; protected set; }
		public bool comebackHome { get; set; }

		/// <summary>
		/// Rush waits for this value to change from its value when the skill animation starts, so
		/// something outside Rush must bump it.
		/// </summary>
		public int skillEventIndex { get; set; }
		
		protected int mBaseHP;
		protected int mAttackPower;
		/// <summary>
		/// Set by Rush and read, then cleared, by RushBack; while it is null, RushBack does
		/// nothing.
		/// </summary>
		protected Vector3? mRushStartPosition;
		/// <summary>
		/// Charm saves the current side here and only acts while this is None; unapplying Charm
		/// restores the side from it and sets it back to None.
		/// </summary>
		protected eBattleSide mBackupSide;
		
		protected override void Awake()
		{
			// Base setup runs first, then the modifiers are put at their identity values.
			base.Awake();

			attackPowerNormalMultiplier = 1f;
			attackPowerSkillMultiplier = 1f;
			attackDistanceMultiplier = 1f;
			attackSpeedMultiplier = 1f;
			moveSpeedMultiplier = 1f;

			criticalRateAddValue = 0f;
			criticalDamageMultiplier = 1f;
			hitRateAddValue = 0f;
			dodgeRateAddValue = 0f;
			skillEffectMultoplier = 1f;
            cooldownTimeMultoplier = 1f;
            cooldownTimeAddValue = 0f;

            attackPowerHeroCountDiffMultiplier = 1f;

			attackCount = 0;
		}

		/// <summary>
		/// Preloads one pooled instance per effect name in the unit data, then lets the active
		/// skill preload its own.
		/// </summary>
		public virtual void PreloadEffects()
		{
			foreach(KeyValuePair<eEffectType, string> effectPair in unitData.effectDictionary)
			{
				EffectPool.Preload(effectPair.Value, 1);
			}

			if(activeSkill != null)
			{
				activeSkill.PreloadEffects();
			}
		}

		/// <summary>
		/// Returns null when the unit data has no entry for effectType. The effect spawns at the
		/// dummy's position when a dummy is given, otherwise at the unit's.
		/// </summary>
		public GameObject PlayEffect(eEffectType effectType, Transform dummy, bool setLoopOff = true)
		{
			string effectName;
			if(unitData.effectDictionary.TryGetValue(effectType, out effectName))
			{
				GameObject effect = EffectPool.Play(effectName, dummy ? dummy.position : cachedTransform.position);
				if(effect)
				{
					// Turns off looping on every child particle system so the effect ends on its
					// own. The EffectAutoDestruct, added if it is missing, is then set to only
					// deactivate the object.
					if(setLoopOff)
					{
						ParticleSystem[] particles = effect.GetComponentsInChildren<ParticleSystem>();
						foreach(ParticleSystem part in particles)
						{
							ParticleSystem.MainModule main = part.main;
							main.loop = false;
						}
						EffectAutoDestruct ead = NGUITools.AddMissingComponent<EffectAutoDestruct>(effect);
						ead.OnlyDeactivate = true;
					}

					// An EffectAttacher is bound to this unit with its own follow setting. Without
					// one, only the yaw is copied from the dummy or the unit, and the effect's x
					// and z tilt are kept.
					EffectAttacher ea = effect.GetComponent<EffectAttacher>();
					if(ea)
					{
						ea.Init(this, ea.follow);
					}
					else
					{
						effect.transform.eulerAngles = new Vector3(effect.transform.eulerAngles.x, dummy ? dummy.eulerAngles.y : cachedTransform.eulerAngles.y, effect.transform.eulerAngles.z);
					}
				}

				return effect;
			}
			else
			{
				return null;
			}
		}

		public virtual void PreloadSounds()
		{
			// 전투에 사용될 효과음을 로딩해놓을 때 사용하기 위해 오버라이딩 해주는 함수
			// Unit을 상속하는 Hero, Monster 에서 사용할 실제 구현내용을 작성
		}

		/// <summary>
		/// 레벨 기준(maxLevel)에 따라 기준 비율(curLevel)을 적용시킨 상태값을 리턴한다.
		/// 예) maxLevel = 200 이고 curLevel = 100, min = 0, max = 8 이면 리턴 값은 4 이다.
		/// 예) maxLevel = 200 이고 curLevel = 100, min = 4, max = 8 이면 리턴 값은 6 이다.
		/// 예) maxLevel =  60 이고 curLevel =  15, min = 0, max = 8 이면 리턴 값은 2 이다.
		/// </summary>
		public static int GetCalcStatus(int min, int max, int curLevel, int maxLevel)
		{
			// Scales the min..max span by curLevel/maxLevel and then adds min. A maxLevel of 0 or
			// less gives ratio 0, so the result is min. When max < min, Max(0, …) makes the span
			// 0, so the result is again min. curLevel above maxLevel gives a ratio over 1 and a
			// result past max. Example: min 10, max 30, level 50 of 200 gives round(20*0.25)=5, so
			// 15.
			float ratio = maxLevel > 0 ? ((float)curLevel / (float) maxLevel) : 0f;
			int calcValue = Mathf.RoundToInt(Mathf.Max(0, max - min) * ratio);
			return calcValue + min;
		}
		
		public virtual void PrepareBattle()
		{
			// Level is always measured against 200 here; level 100 with minHP 500 and maxHP 1500
			// gives 1000.
			mBaseHP = GetCalcStatus(unitData.minHP, unitData.maxHP, level, 200);
			// ResetHPMax must run after mBaseHP is set because it derives hpMax from it. HP is
			// then filled to the new maximum.
			ResetHPMax();
			mHP = hpMax;

			mAttackPower = GetCalcStatus(unitData.minAttack, unitData.maxAttack, level, 200);

			ResetAttackCountLimit();

			// Offense ground units check walls by melee or ranged: melee uses ZeroVectorEndCheck,
			// ranged uses DestinationPointEndCheck. Air units override this with Pass, and defense
			// units always use Pass.
			if(side == eBattleSide.Offense)
			{
				aiPath.wallCheckMethod = (unitData.attackRange == eAttackRange.Melee ? eWallCheckMethod.ZeroVectorEndCheck : eWallCheckMethod.DestinationPointEndCheck);
				if(unitData.isAirUnit)
				{
					aiPath.wallCheckMethod = eWallCheckMethod.Pass;
				}
			}
			else
			{
				aiPath.wallCheckMethod = eWallCheckMethod.Pass;
			}
		}
		
		/// <summary>
		/// targetEntity is assigned even when target is null, but position and rotation are copied
		/// only from a non-null target.
		/// </summary>
		public virtual void SetPositionByTarget(Entity target)
		{
			targetEntity = target;

			if(targetEntity != null)
			{
				cachedTransform.position = target.cachedTransform.position;
				cachedTransform.rotation = target.cachedTransform.rotation;
			}
		}

		public override void SetState(eEntityState state)
		{
			// Only Move is filtered; every other state goes to the base whatever the flags are.
			if(state == eEntityState.Move)
			{
				if(siegeMode || fetter) // 철벽 모드 거나 구속 중일 때 이동 명령은 무시한다.
				{
					return;
				}
			}

			base.SetState(state);
		}
		
		public override void ResetHPMax()
		{
			// Example: base 100, passiveAddHP 20, hpMultiplier 1.5 and hpAddValue 10 give 190. If
			// the old max was 150 with hp 120, hp rises by 40 to 160. If the new max is lower than
			// current hp, hp is clamped down to it. Otherwise hp is left unchanged.
			int tHPMax = (int)((mBaseHP + passiveAddHP) * hpMultiplier) + hpAddValue;
			
			// hp는 새로운 hpMax에 맞추며, hpMax의 증가분은 현재 남아있는 hp에 증가시킨다.
			mHP = tHPMax > mHPMax ? mHP + (tHPMax - mHPMax) : (mHP > tHPMax ? tHPMax : mHP);
			
			// Stored last because the hp adjustment above compares against the previous maximum.
			mHPMax = tHPMax;
		}

		protected void ResetAttackCountLimit()
		{
			// Only a positive data limit counts; 0 or a negative value leaves the limit null.
			if(unitData.attackCountLimit > 0)
			{
				attackCountLimit = unitData.attackCountLimit;
			}
			else
			{
				attackCountLimit = null;
			}
		}
		
		/// <summary>
		/// The distance, speed and move-speed getters multiply the unit-data value by the matching
		/// multiplier, so a skill at +50% turns speed 4 into 6.
		/// </summary>
		public float GetAttackDistance()
		{
			return unitData.attackDistance * attackDistanceMultiplier;
		}
		
		public float GetAttackSpeed()
		{
			return unitData.attackSpeed * attackSpeedMultiplier;
		}

		public override float GetMoveSpeed()
		{
			return unitData.moveSpeed * moveSpeedMultiplier;
		}
		
		public float GetAddDistance()
		{
			// [임시 조치]
			// 두 플레이어가 플레이하는 아레나에서는 Add Distance를 무시해야 되는 문제가 발생.
			if (Battle.mode == eBattleMode.Arena || Battle.mode == eBattleMode.TombRaid)
			{
				return 100.0f;
			}

			return unitData.addDistance;
		}
		
		public override int GetAttackPower()
		{
			// A positive attackPowerOverride replaces base plus passive attack. The multipliers
			// follow, then the flat add, and the result is truncated. Example: 50+10 base,
			// multiplier 1.2, normal multiplier 1.5 gives 108, plus 5 is 113.
			return (int)(((attackPowerOverride > 0 ? attackPowerOverride : mAttackPower + passiveAddAttackPower) * attackPowerMultiplier * attackPowerNormalMultiplier) + attackPowerAddValue);
		}

		public int GetSkillAttackPower()
		{
			// Same formula as GetAttackPower, but with the skill multiplier in place of the normal
			// one.
			return (int)(((attackPowerOverride > 0 ? attackPowerOverride : mAttackPower + passiveAddAttackPower) * attackPowerMultiplier * attackPowerSkillMultiplier) + attackPowerAddValue);
		}
		
		public float GetHitRate()
		{
			// Hit rate is held to 0.4..1 and dodge rate to 0..0.4. The miss chance in AttackHit,
			// (1-hit+dodge)/2, therefore stays between 0 and 0.5.
			return Mathf.Clamp(unitData.hitRate + hitRateAddValue, 0.4f, 1f);
		}
		
		public float GetDodgeRate()
		{
			return Mathf.Clamp(unitData.dodgeRate + dodgeRateAddValue, 0f, 0.4f);
		}
		
		public float GetCriticalRate()
		{
			// Critical rate is clamped to a valid probability. Critical damage is not clamped and
			// acts as the extra fraction added on a critical hit.
			return Mathf.Clamp(unitData.criticalRate + criticalRateAddValue, 0f, 1f);
		}

		public float GetCriticalDamageRate()
		{
			return unitData.criticalDamageRate * criticalDamageMultiplier;
		}
		
		public override void AttackHit(Entity victim, int damage, float applyRate, bool checkCritical = true, bool usingSkill = false)
		{
			// A null or already dead victim takes no damage and gets no feedback.
			if(victim == null || victim.isDead)
			{
				return;
			}

			bool isCritical = false;

			// 명중 / 회피
			Hero victimHero = victim as Hero;
			// Miss, critical and invincibility are resolved only when a hero hits a hero with a
			// normal attack; all other hits skip them. Example: hit 0.9 and dodge 0.2 give a miss
			// chance of (0.1+0.2)*0.5 = 0.15.
			if(this is Hero && victimHero && !usingSkill) // 공격자가 히어로 일 때
			{
				// 명중 / 회피
				float hitFailRate = (1 - GetHitRate() + victimHero.GetDodgeRate()) * 0.5f;
				
				if(Util.Random.NextDouble() < hitFailRate)
				{
					// HUD labels are shown only while some UIRoot exists; the miss still returns
					// without any damage either way.
					if(UIRoot.list.Count > 0)
					{
						UITargetFollow.Show<UIBattleInfoHUD>(victim.cachedTransform, new object[]{victim, UIBattleInfoHUD.LabelType.Dodge});
					}

					return;
				}

				// Critical
				if(checkCritical && Util.Random.NextDouble() < GetCriticalRate())
				{
					isCritical = true;
					// Example: 100 damage with critical damage rate 0.5 adds floor(50), so the hit
					// deals 150 before later multipliers.
					damage += Mathf.FloorToInt(damage * GetCriticalDamageRate());
				}
				
				// 무적일경우
				if(victimHero.invincible)
				{
					// Damage becomes 0, but the method goes on, so damage calls, reflection and
					// HUD labels still run with 0.
					damage = 0;
                }

            }
			
			// Each multiplication step truncates to int, so small hits can drop to 0 along the
			// way.
			damage = (int)(damage * attackPowerHeroCountDiffMultiplier);

			// The attacker's keyed multipliers against this victim times the victim's keyed
			// multipliers against this attacker.
			damage = (int)(damage
				* CheckAttackSpecific(victim, usingSkill)
				* CheckVictimSpecific(victim as Unit, usingSkill));

			// Skill damage skips the victim's normalDamageMultiplier; applyRate scales both kinds.
			damage = usingSkill 
				? (int)(damage 
					* victim.damageMultiplier
					* applyRate)
          			: (int)(damage 
					* victim.damageMultiplier 
					* victim.normalDamageMultiplier
					* applyRate);

			// The victim's damageLimitValue caps each hit after every multiplier.
			damage = Mathf.Min(damage, victim.damageLimitValue);

			victim.Damage(this, damage, true);

			// Reflection happens only on normal attacks against heroes and uses the capped damage.
			// For example, 200 damage at rate 0.25 sends 50 back to this unit, with the hero as
			// source.
			if(!usingSkill && victimHero && victimHero.normalAttackDamageReflectionRate > 0f)
			{
				int reflectionDamage = (int)(damage * victimHero.normalAttackDamageReflectionRate);
				Damage(victimHero, reflectionDamage, true);

				if(victimHero.activeSkill != null)
				{
					victimHero.activeSkill.PlayEffect(eEffectType.SkillApplyTarget, eSkillFunction.ReflectionNormalAttack, this, true);
				}

				if(UIRoot.list.Count > 0)
				{
					UITargetFollow.Show<UIBattleInfoHUD>(cachedTransform, new object[]{this, UIBattleInfoHUD.LabelType.NormalDamaged, reflectionDamage.ToString()});
				}
			}
			
			if(this is Hero) // 내가 히어로다
			{
				// A hero attacker gets a damage label when the victim is a hero or the hit is a
				// skill. Hero victims on Offense get the Damaged styles and others the Attack
				// styles. A non-hero victim of a normal attack gets no label.
				if(victimHero ||usingSkill) // 피격자가 히어로이거나 스킬에 의한 피해 일 때
				{
					UIBattleInfoHUD.LabelType labelType = UIBattleInfoHUD.LabelType.NormalAttack;
					if(victimHero != null)
					{
						if(victimHero.side == eBattleSide.Offense)
						{
							labelType = isCritical ? UIBattleInfoHUD.LabelType.CriticalDamaged : UIBattleInfoHUD.LabelType.NormalDamaged;
						}
						else
						{
							labelType = isCritical ? UIBattleInfoHUD.LabelType.CriticalAttack : UIBattleInfoHUD.LabelType.NormalAttack;
						}
					}
					else if(usingSkill)
					{
						labelType = isCritical ? UIBattleInfoHUD.LabelType.CriticalAttack : UIBattleInfoHUD.LabelType.NormalAttack;
					}

					if(UIRoot.list.Count > 0)
					{
						UITargetFollow.Show<UIBattleInfoHUD>(victim.cachedTransform, new object[]{victim, labelType, damage.ToString()});
					}
                }
            }
			
			// 연출
			if(isCritical)
			{
				// Critical hits, and so the camera shake, happen only in the hero-versus-hero
				// normal-attack branch.
				Util.ShakeCamera(1.0f, 0.4f);
			}
			
			Building victimBuilding = victim as Building;
			// Hitting a gold storage building whose ap is 0 while lootable gold remains plays the
			// loot effect and sound on every such hit.
			if(victimBuilding && victimBuilding.data.storageType == eResourceType.Gold && Battle.Instance.lootableGold > 0 && victimBuilding.ap == 0)
			{
                EffectPool.Play("SaveGold_Loot1", victim.cachedTransform.position);
				DarkTonic.MasterAudio.MasterAudio.PlaySound("GoldCollect", 1f);
            }
        }
		
		/// <summary>
		/// Multiplies together every matching entry of this unit's dictionary. The keys tried are
		/// the victim's dataId; the race for heroes and buildings; and the gender for heroes. For
		/// normal attacks the "_Normal" form of each key is also tried. Example: "X" at 1.2 and
		/// "X_Normal" at 1.5 give 1.8 for a normal attack and 1.2 for a skill.
		/// </summary>
		float CheckAttackSpecific(Entity victim, bool usingSkill = false)
		{
			float ret = 1f;
			
			if(attackPowerSpecificMultiplier.ContainsKey(victim.dataId))
			{
				ret *= attackPowerSpecificMultiplier[victim.dataId];
			}

			if(!usingSkill)
			{
				string key = string.Format("{0}_Normal", victim.dataId);

				if(attackPowerSpecificMultiplier.ContainsKey(key))
				{
					ret *= attackPowerSpecificMultiplier[key];
				}
			}

			if(victim is Hero || victim is Building)
			{
				// Hero race comes from its hero data; building race comes from the entity itself.
				string aClass = victim is Hero ? ((Hero)victim).data.race.ToString() : victim.race.ToString();
				if(attackPowerSpecificMultiplier.ContainsKey(aClass))
				{
					ret *= attackPowerSpecificMultiplier[aClass];
				}

				if(!usingSkill)
				{
					aClass = string.Format("{0}_Normal", aClass);
					if(attackPowerSpecificMultiplier.ContainsKey(aClass))
					{
						ret *= attackPowerSpecificMultiplier[aClass];
					}
				}
			}

			if(victim is Hero)
			{
				string gender = ((Hero)victim).data.gender.ToString();
				if(attackPowerSpecificMultiplier.ContainsKey(gender))
				{
					ret *= attackPowerSpecificMultiplier[gender];
				}

				if(!usingSkill)
				{
					gender = string.Format("{0}_Normal", gender);
					if(attackPowerSpecificMultiplier.ContainsKey(gender))
					{
						ret *= attackPowerSpecificMultiplier[gender];
					}
				}
			}

			return ret;
		}

		/// <summary>
		/// Reads the victim's own dictionary, not this unit's, using "Victim_" keys built from this
		/// attacker's dataId and, for hero attackers, its race and gender. Victims that are not
		/// Unit give 1.
		/// </summary>
		float CheckVictimSpecific(Unit victim, bool usingSkill = false)
		{
			float ret = 1f;
			
			if(victim == null)
			{
				return ret;
			}

			string aClass = string.Format("Victim_{0}", dataId);
			if(victim.attackPowerSpecificMultiplier.ContainsKey(aClass))
			{
				ret *= victim.attackPowerSpecificMultiplier[aClass];
			}

			if(!usingSkill)
			{
				aClass = string.Format("{0}_Normal", aClass);
				if(victim.attackPowerSpecificMultiplier.ContainsKey(aClass))
				{
					ret *= victim.attackPowerSpecificMultiplier[aClass];
				}
			}

			if(this is Hero)
			{
				aClass = string.Format("Victim_{0}", ((Hero)this).data.race);
				if(victim.attackPowerSpecificMultiplier.ContainsKey(aClass))
				{
					ret *= victim.attackPowerSpecificMultiplier[aClass];
				}

				if(!usingSkill)
				{
					aClass = string.Format("{0}_Normal", aClass);
					if(victim.attackPowerSpecificMultiplier.ContainsKey(aClass))
					{
						ret *= victim.attackPowerSpecificMultiplier[aClass];
					}
				}

				string gender = string.Format("Victim_{0}", ((Hero)this).data.gender);
				if(victim.attackPowerSpecificMultiplier.ContainsKey(gender))
				{
					ret *= victim.attackPowerSpecificMultiplier[gender];
				}

				if(!usingSkill)
				{
					gender = string.Format("{0}_Normal", gender);
					if(victim.attackPowerSpecificMultiplier.ContainsKey(gender))
					{
						ret *= victim.attackPowerSpecificMultiplier[gender];
					}
				}
			}
			
			return ret;
		}

		public override bool IsApplicableSkillFunction(eSkillFunction function)
		{
			// Anything the base accepts stays accepted. Otherwise only the listed functions are
			// accepted, so functions handled in ApplySkillFunction but missing here, such as
			// Skill_ApplyRate_P or Teleport, depend on the base.
			bool ret = base.IsApplicableSkillFunction(function);
			
			if(!ret)
			{
				switch(function)
				{
				case eSkillFunction.Provoke:
				case eSkillFunction.Invisible:
				case eSkillFunction.Invincible:
				case eSkillFunction.SiegeMode:
				case eSkillFunction.RushForwardBack:
				case eSkillFunction.RushLookCurveForwardBack:
				case eSkillFunction.Rebirth_P:
				case eSkillFunction.Rebirth_N:
				case eSkillFunction.Rebirth_Reservation_P:
				case eSkillFunction.Rebirth_Reservation_N:
				case eSkillFunction.Faint:
				case eSkillFunction.Fetter:
				case eSkillFunction.AttackPower_Normal_P:
				case eSkillFunction.AttackPower_Skill_P:
				case eSkillFunction.AttackPower_Specific_P:
				case eSkillFunction.AttackDistance_P:
				case eSkillFunction.AttackSpeed_P:
				case eSkillFunction.AttackCountLimitReset:
				case eSkillFunction.CriticalRate_N:
				case eSkillFunction.CriticalDamage_P:
				case eSkillFunction.HitRate_N:
				case eSkillFunction.DodgeRate_N:
				case eSkillFunction.MoveSpeed_P:
				case eSkillFunction.Charm:
				case eSkillFunction.NeverDie:
                case eSkillFunction.KnockBack:
				case eSkillFunction.Rage_P:
				case eSkillFunction.Rage_N:
				case eSkillFunction.Bloody:
					return true;
				}
				return false;
			}
			
			return ret;
		}
		
		public override bool UnapplySkillFunction(eSkillFunction function, string stringValue)
		{
			// Runs the base first. The stat resets below force the result true, and the remaining
			// cases keep the base's result.
			bool ret = base.UnapplySkillFunction(function, stringValue);
			
			switch(function)
			{
			case eSkillFunction.AttackPower_Skill_P:
				attackPowerSkillMultiplier = 1f;
				ret = true;
				break;
			case eSkillFunction.AttackPower_Normal_P:
				attackPowerNormalMultiplier = 1f;
				ret = true;
				break;
			case eSkillFunction.AttackPower_Specific_P:
				attackPowerSpecificMultiplier.Clear();
				ret = true;
				break;
			case eSkillFunction.AttackDistance_P:
				attackDistanceMultiplier = 1f;
				ret = true;
				break;
			case eSkillFunction.AttackSpeed_P:
				attackSpeedMultiplier = 1f;
				ret = true;
				break;
			case eSkillFunction.CriticalRate_N:
				criticalRateAddValue = 0f;
				ret = true;
				break;
			case eSkillFunction.CriticalDamage_P:
				criticalDamageMultiplier = 1f;
				ret = true;
				break;
			case eSkillFunction.HitRate_N:
				hitRateAddValue = 0f;
				break;
			case eSkillFunction.DodgeRate_N:
				dodgeRateAddValue = 0f;
				break;
			case eSkillFunction.MoveSpeed_P:
				moveSpeedMultiplier = 1f;
				// aiPath keeps its own speed copy, so it is refreshed whenever moveSpeedMultiplier
				// or a speed-zeroing flag changes.
				aiPath.speed = GetMoveSpeed();
				ret = true;
				break;
			case eSkillFunction.Skill_ApplyRate_P:
				skillEffectMultoplier = 1f;
				ret = true;
				break;
			case eSkillFunction.Invisible:
				invisible = false;
				break;
			case eSkillFunction.Invincible:
				invincible = false;
				break;
			case eSkillFunction.SiegeMode:
				siegeMode = false;
				aiPath.speed = GetMoveSpeed();
				cachedAnimator.SetBool("SiegeMode", false);
				break;
			case eSkillFunction.Faint:
				faint = false;
				// Recovery animation and state reset are skipped for a dead unit; only the flag is
				// cleared.
				if(!isDead)
				{
					// 약간의 지연 시간을 두어 스턴 당시 진행 중이던 스킬 애니메이션 스테이트에서 처음으로 강제 진행 시키고
					// 이 부분에서 강제 스테이트 변경 하도록 한다.
					if(cachedAnimator)
					{
						cachedAnimator.CrossFade(siegeMode ? Const.ANIMATOR_STATE_BATTLE_IDLE_SIEGEMODE : Const.ANIMATOR_STATE_BATTLE_IDLE, 0.5f);
					}
					SetStateForce(eEntityState.None);
					SetState(eEntityState.Idle);
				}
				break;
			case eSkillFunction.Fetter:
				fetter = false;
				aiPath.speed = GetMoveSpeed();
				break;
			case eSkillFunction.Charm:
				// A side is restored only if Charm saved one. The current behaviour is then reset
				// so targets chosen under the charmed side are dropped.
				if(mBackupSide != eBattleSide.None)
				{
					side = mBackupSide;
					mBackupSide = eBattleSide.None;
					ResetCurrentBehavior();
				}
				break;
			}
			
			return ret;
		}
		
		/// <summary>
		/// Applies the Unit-level part of a function and then always runs the base routine. Each
		/// nested routine is pumped by hand, one fixed update per step, so movement effects finish
		/// before the base part starts.
		/// </summary>
		public override IEnumerator ApplySkillFunction(eSkillFunction function, float value, string stringValue, Entity caster, ActiveSkill skill, int actionIndex, int funcIndex)
		{
			switch(function)
			{
			case eSkillFunction.AttackPower_Skill_P:
				// The P variants stack by multiplying: two +0.2 applications give 1.2*1.2 = 1.44.
				// The N variants add their value.
				attackPowerSkillMultiplier = attackPowerSkillMultiplier * (1 + value);
				break;
			case eSkillFunction.AttackPower_Normal_P:
				attackPowerNormalMultiplier = attackPowerNormalMultiplier * (1 + value);
				break;
			case eSkillFunction.AttackPower_Specific_P:
				// stringValue is the key that CheckAttackSpecific or CheckVictimSpecific look up.
				// An empty or null key is ignored, and a new key starts from 1 before the
				// multiplier is applied.
				if(!string.IsNullOrEmpty(stringValue))
				{
					float curMutipler = attackPowerSpecificMultiplier.ContainsKey(stringValue) ? attackPowerSpecificMultiplier[stringValue] : 1f;
					attackPowerSpecificMultiplier[stringValue] = curMutipler * (1 + value);
				}
				break;
			case eSkillFunction.AttackDistance_P:
				attackDistanceMultiplier = attackDistanceMultiplier * (1 + value);
				break;
			case eSkillFunction.AttackSpeed_P:
				attackSpeedMultiplier = attackSpeedMultiplier * (1 + value);
				break;
			case eSkillFunction.AttackCountLimitReset:
				ResetAttackCountLimit();
				break;
			case eSkillFunction.CriticalRate_N:
				criticalRateAddValue = criticalRateAddValue + value;
				break;
			case eSkillFunction.CriticalDamage_P:
				criticalDamageMultiplier = criticalDamageMultiplier * (1 + value);
				break;
			case eSkillFunction.HitRate_N:
				hitRateAddValue = hitRateAddValue + value;
				break;
			case eSkillFunction.DodgeRate_N:
				dodgeRateAddValue = dodgeRateAddValue + value;
				break;
			case eSkillFunction.MoveSpeed_P:
				moveSpeedMultiplier = moveSpeedMultiplier * (1 + value);
				aiPath.speed = GetMoveSpeed();
				break;
			case eSkillFunction.Skill_ApplyRate_P:
				skillEffectMultoplier = skillEffectMultoplier * (1 + value);
				break;
			case eSkillFunction.Provoke:
				// Provoke redirects only other units run by UnitBattleFSM that are alive and Idle,
				// or that are Moving or Attacking.
				if(this != caster)
				{
					if(stateMachine is UnitBattleFSM)
					{
						if((!isDead && state == eEntityState.Idle) || state == eEntityState.Move || state == eEntityState.Attack)
						{
							ResetCurrentBehavior();
							targetEntity = caster;
						}
					}
				}
				break;
			case eSkillFunction.Teleport:
				break;
			case eSkillFunction.Invisible:
				invisible = true;
				break;
			case eSkillFunction.Invincible:
				invincible = true;
				break;
			case eSkillFunction.SiegeMode:
				siegeMode = true;
				// Speed 0 plus the siegeMode check in SetState keeps the unit in place until
				// SiegeMode is unapplied.
				aiPath.speed = 0f;

				caster.cachedAnimator.SetBool("SiegeMode", true);
				break;
			case eSkillFunction.RushForward:
				break;
			case eSkillFunction.RushForwardBack:
				// The inner routine's yielded values are not forwarded: the outer loop waits one
				// fixed update per MoveNext, whatever the inner step yielded.
				if(caster is Unit)
				{
					IEnumerator rushBackRoutine = RushBack(skill, function, value, false, true);
					while(rushBackRoutine.MoveNext())
					{
						yield return Const.WAIT_FOR_FIXED_UPDATE;
					}
				}
				break;
			case eSkillFunction.RushLookCurveForward:
				break;
			case eSkillFunction.RushLookCurveForwardBack:
				if(caster is Unit)
				{
					IEnumerator curveRushBackRoutine = RushBack(skill, function, value, true, true);
					while(curveRushBackRoutine.MoveNext())
					{
						yield return Const.WAIT_FOR_FIXED_UPDATE;
					}
				}
				break;
			case eSkillFunction.Rebirth_P:
			case eSkillFunction.Rebirth_N:
				// Only a dead unit is revived. Rebirth_P restores a fraction of hpMax and
				// Rebirth_N a flat amount; for example, value 0.3 with hpMax 1000 gives 300 for P
				// and 0 for N after truncation.
				if(isDead)
				{
					if(cachedAnimator)
					{
						cachedAnimator.SetTrigger("RebirthTrigger");
					}
					SetState(eEntityState.Rebirth);
					// 해당 설정 실행 시점은 패시브에만 설정이 가능하고, 패시브 설정 인 관계로 부활 시점 hp 양만 변경되므로 특별한 조건 값을 넣지 않는다.
					hp = function == eSkillFunction.Rebirth_P ? (int)(hpMax * value) : (int)value;
				}
				break;
			case eSkillFunction.Rebirth_Reservation_P:
				break;
			case eSkillFunction.Rebirth_Reservation_N:
				break;
			case eSkillFunction.MakePet:
				break;
			case eSkillFunction.Faint:
				// The flag is set even on a dead unit. For a living unit, behaviour is
				// force-stopped and the stun animation plays, and any running rush tween stops on
				// its next update.
				faint = true;
				if(!isDead)
				{
					ResetCurrentBehavior(true);
					if(cachedAnimator)
					{
						cachedAnimator.CrossFade(siegeMode ? Const.ANIMATOR_STATE_BATTLE_STUN_SIEGEMODE : Const.ANIMATOR_STATE_BATTLE_STUN, 0.2f);
					}
				}
				break;
			case eSkillFunction.Fetter:
				fetter = true;
				// Speed 0 plus the fetter check in SetState stops movement until Fetter is
				// unapplied.
				aiPath.speed = 0f;
				break;
			case eSkillFunction.Rage_P:
				if(Battle.Instance)
				{
					float rage = Battle.Instance.GetRage(sideIndex);
					// Rage is held to 0..10. Rage_P scales it, so 4 with 0.5 becomes 6; Rage_N
					// adds, so 9 plus 3 is clamped to 10.
					rage = Mathf.Clamp(rage * (1f + value), 0f, 10f);
					Battle.Instance.SetRage(sideIndex, rage);
				}
				break;
			case eSkillFunction.Rage_N:
				if(Battle.Instance)
				{
					float rage = Battle.Instance.GetRage(sideIndex);
					rage = Mathf.Clamp(rage + value, 0f, 10f);
					Battle.Instance.SetRage(sideIndex, rage);
				}
				break;
			case eSkillFunction.Charm:
				// Charm acts only on a unit with a side that is not already charmed, so a second
				// Charm does not overwrite the saved side.
				if(side != eBattleSide.None && mBackupSide == eBattleSide.None)
				{
					mBackupSide = side;
					side = enemySide;
					ResetCurrentBehavior();
				}
				break;
			case eSkillFunction.KnockBack:
				// KnockBack runs unconditionally, and the routine itself ignores a knockback that
				// arrives while another is running.
				IEnumerator knockBackRoutine = KnockBack(skill, value);
				while(knockBackRoutine.MoveNext())
				{
					yield return Const.WAIT_FOR_FIXED_UPDATE;
				}
				break;
			}

			// Runs after every case, including the movement cases, once their routines have
			// finished.
			IEnumerator baseRoutine = base.ApplySkillFunction(function, value, stringValue, caster, skill, actionIndex, funcIndex);
			while(baseRoutine.MoveNext())
			{
				yield return Const.WAIT_FOR_FIXED_UPDATE;
			}
		}

		/// <summary>
		/// Clears the FSM attack target when one exists, then stops pathing movement and search. A
		/// Move state falls back to Idle. canMove and canSearch are not turned back on here.
		/// </summary>
		public void ResetCurrentBehavior(bool forceStop = false)
		{
			if(stateMachine is UnitBattleFSM)
			{
				((UnitBattleFSM)stateMachine).ResetAttackTarget(forceStop);
			}
			aiPath.canMove = false;
			aiPath.canSearch = false;
			if(state == eEntityState.Move)
			{
				SetState(eEntityState.Idle);
			}
		}

		/// <summary>
		/// The speed floor is 1 and acts as a rate through SetSpeedBased, so longer paths take
		/// longer. The routine waits for the skill-loop animation before moving and afterwards
		/// waits for the skill animation event or state.
		/// </summary>
		public IEnumerator Rush(Entity target, ActiveSkill skill, eSkillFunction function, float speed, bool curvedPath, bool pathLookAt)
		{
			speed = Mathf.Max(1f, speed);
			cachedAnimator.SetBool("SkillLoop", true);
			while(cachedAnimator.GetCurrentAnimatorStateInfo(0).fullPathHash != Const.ANIMATOR_STATE_SKILL_LOOP)
			{
				yield return Const.WAIT_FOR_FIXED_UPDATE;
			}

			GameObject loopEffect = null;
			if(skill != null)
			{
				loopEffect = skill.PlayEffect(eEffectType.SkillCasterLoop, function, this, true);
			}

			// Recorded before moving so that a later RushBack can return to this point.
			mRushStartPosition = cachedTransform.position;

			Bounds rushBounds = target.bounds;
			// The target box grows by this unit's x and z size, so the rush ends at its edge
			// instead of its centre. A 2x2 target and a 1x1 unit give a 3x3 box.
			rushBounds.size = rushBounds.size + new Vector3(bounds.size.x, 0f, bounds.size.z);
			Vector3 closetPoint = rushBounds.ClosestPoint(cachedTransform.position);
			Tweener tw = null;

			if(curvedPath)
			{
				// The curved path runs through a midpoint from Util.GetBezierCurvePoint and is
				// smoothed by CatmullRom; the straight path has only the two ends.
				Vector3[] points = new Vector3[3]{cachedTransform.position, Util.GetBezierCurvePoint(cachedTransform.position, closetPoint), closetPoint};

				tw = cachedTransform.DOPath(points, speed, PathType.CatmullRom)
					.SetEase(Ease.Linear).SetLookAt(pathLookAt ? 0.1f : 0f);
			}
			else
			{
				Vector3[] points = new Vector3[2]{cachedTransform.position, closetPoint};
				
				tw = cachedTransform.DOPath(points, speed, PathType.Linear)
					.SetEase(Ease.Linear).SetLookAt(pathLookAt ? 0.1f : 0f);
			}

			if(tw != null)
			{
				tw.SetSpeedBased().SetEase(Ease.Linear)
					.OnUpdate(() =>
				          {
					          // Checked every tween update: death, stun or knockback stops the
					          // loop effect and kills the tween where it stands, without
					          // completing it.
					          if(isDead || faint || knockBack)
					          {
						          if(loopEffect != null)
						          {
							          loopEffect.SetActive(false);
						          }
						          tw.Kill(false);
					          }
				          }
				)
					.OnKill(() =>
				        {
					        // With DOTween's default auto-kill this also runs after a normal
					        // finish, when none of the flags are set, so it changes nothing then.
					        if(isDead)
					        {
						        cachedAnimator.Play(Const.ANIMATOR_STATE_BATTLE_DEATH);
					        }
					        else if(faint || knockBack)
					        {
						        cachedAnimator.SetBool("SkillLoop", false);
					        }
				        }
				);

				while(tw.IsPlaying())
				{
					yield return Const.WAIT_FOR_FIXED_UPDATE;
				}
			}
			if(loopEffect != null)
			{
				loopEffect.SetActive(false);
			}
			// The unit faces the target before the skill animation plays, whether the rush
			// finished or was cut short.
			cachedTransform.LookAt(target.cachedTransform);
			cachedAnimator.Play(Const.ANIMATOR_STATE_SKILL);
			AnimatorOverrideController aoc = cachedAnimator.runtimeAnimatorController as AnimatorOverrideController;
			// When the override controller's "Skill" clip has animation events, the routine waits
			// for skillEventIndex to change; otherwise it waits until the skill state is reached.
			if(aoc && aoc["Skill"].events.Length > 0)
			{
				int currentSkillEventIndex = skillEventIndex;
				while(skillEventIndex == currentSkillEventIndex)
				{
					yield return Const.WAIT_FOR_FIXED_UPDATE;
				}
			}
			else
			{
				while(cachedAnimator.GetCurrentAnimatorStateInfo(0).fullPathHash != Const.ANIMATOR_STATE_SKILL)
				{
					yield return Const.WAIT_FOR_FIXED_UPDATE;
				}
			}
		}

		/// <summary>
		/// Does nothing without a recorded rush start. Otherwise it waits for the skill state to
		/// end and the loop state to begin, then tweens back at a speed of at least 1.
		/// </summary>
		public IEnumerator RushBack(ActiveSkill skill, eSkillFunction function, float speed, bool curvedPath, bool pathLookAt)
		{
			speed = Mathf.Max(1f, speed);
			
			if(mRushStartPosition != null)
			{
				while(cachedAnimator.GetCurrentAnimatorStateInfo(0).fullPathHash == Const.ANIMATOR_STATE_SKILL)
				{
					yield return Const.WAIT_FOR_FIXED_UPDATE;
				}

				while(cachedAnimator.GetCurrentAnimatorStateInfo(0).fullPathHash != Const.ANIMATOR_STATE_SKILL_LOOP)
				{
					yield return Const.WAIT_FOR_FIXED_UPDATE;
				}
				
				GameObject loopEffect = null;
				if(skill != null)
				{
					loopEffect = skill.PlayEffect(eEffectType.SkillCasterLoop, function, this, true);
				}

				Tweener tw = null;
				
				if(curvedPath)
				{
					Vector3[] points = new Vector3[3]{cachedTransform.position, Util.GetBezierCurvePoint(cachedTransform.position, mRushStartPosition.Value), mRushStartPosition.Value};
					
					tw = cachedTransform.DOPath(points, speed, PathType.CatmullRom)
						.SetEase(Ease.Linear).SetLookAt(pathLookAt ? 0.1f : 0f);
				}
				else
				{
					Vector3[] points = new Vector3[2]{cachedTransform.position, mRushStartPosition.Value};
					
					tw = cachedTransform.DOPath(points, speed, PathType.Linear)
						.SetEase(Ease.Linear).SetLookAt(pathLookAt ? 0.1f : 0f);
				}
				
				if(tw != null)
				{
					tw.SetSpeedBased().SetEase(Ease.Linear)
						.OnUpdate(() =>
					          {
						          if(isDead || faint || knockBack)
						          {
							          if(loopEffect != null)
							          {
								          loopEffect.SetActive(false);
							          }
							          tw.Kill(false);
						          }
					          }
					)
						.OnKill(() =>
					        {
						        if(cachedAnimator)
						        {
							        // Plays death or idle whenever the tween is killed, including
							        // after a normal arrival under default auto-kill.
							        cachedAnimator.Play((isDead ? Const.ANIMATOR_STATE_BATTLE_DEATH : Const.ANIMATOR_STATE_BATTLE_IDLE));
						        }
					        }
					);
					
					while(tw.IsPlaying())
					{
						yield return Const.WAIT_FOR_FIXED_UPDATE;
					}
				}
				
				if(loopEffect != null)
				{
					loopEffect.SetActive(false);
				}
				// Cleared so that a second RushBack without a new Rush is a no-op.
				mRushStartPosition = null;
				// A 0.2 s settle pause through a separate coroutine before the routine ends.
				yield return StartCoroutine(Util.WaitForFixedUpdateTime(0.2f));
			}
		}
		
		/// <summary>
		/// skill must be non-null because its owner gives the push direction. The knockBack flag
		/// both blocks a second knockback and stops running rush tweens.
		/// </summary>
		public IEnumerator KnockBack(ActiveSkill skill, float speed)
		{
			// 1. Stun 하기
			// 2. 넉백 하기
			// 3. 넉백 중이라 못 움직일 때 아이들로 바꾸지 말기
			
			if(!knockBack) // 중복 방지.
			{
				knockBack = true;
				ResetCurrentBehavior(true);
				if(cachedAnimator)
				{
					cachedAnimator.CrossFade(siegeMode ? Const.ANIMATOR_STATE_BATTLE_STUN_SIEGEMODE : Const.ANIMATOR_STATE_BATTLE_STUN, 0.1f);
				}
				
				float distance = 67f;
				// Unit direction pointing from the skill owner towards this unit, so the push goes
				// away from the caster.
				Vector3 dir = Quaternion.LookRotation(cachedTransform.position - skill.owner.cachedTransform.position) * Vector3.forward;

				// 범위를 넘어가는 타겟 위치에 대한 스킬 넉백 처리
				// knockBackPos => 순수 넉백 타겟 지점
				// newKnockBackPos => knockBackPos에 대한 범위 벗어남 검자 처리를 하고 적절한 타겟 지점을 찾은 결과
				Vector3 knockBackPos = Vector3.zero;
				Vector3 newKnockBackPos = Vector3.zero;
				// A flat box centred on the world origin whose size depends only on whether the
				// mode is Arena; knockback targets are clamped into it.
				Bounds bounds = new Bounds(Vector3.zero, Battle.mode != eBattleMode.Arena ? new Vector3(47.0f, 0.0f, 47.0f) : new Vector3(20.0f, 0.0f, 58.0f));
				// Up to 10 tries: the point distance ahead is clamped into the box. If the clamp
				// keeps the same direction, the search stops. Otherwise distance shrinks by the
				// clamp offset; for example, a point pushed 5 back inside leaves distance 62 for
				// the next try. The last clamped point is always inside the box.
				for (int i = 0; i < 10; i++)
				{
					// knockBackPos 를 임시적으로 구해서 범위 벗어남 검사를 하고 적절한 타겟 지점을 찾아본다.
					knockBackPos = cachedTransform.position + (dir * distance);
					newKnockBackPos = bounds.ClosestPoint(knockBackPos);
					Vector3 tmpDir = Quaternion.LookRotation(newKnockBackPos - cachedTransform.position) * Vector3.forward;
					
					// 찾아낸 타겟팅 지점과 넉백 방향이 서로 같을 경우 검사 중지
					if (tmpDir == dir)
					{
						break;
					}

					// 처음 적용한 넉백 지점에서 찾아낸 새로운 넉백 지점과의 거리 만큼을 원래 적용한 넉백 지점에서 감해서 적용한다.
					// 이렇게 감소 시키는 이유는 처음에 찾아낸 지점에 대해서 된 넉백이 이루어 질 수 있도록 한다.
					distance -= Vector3.Distance(newKnockBackPos, knockBackPos);
				}

				// Moves to the clamped point at the given rate. The OnKill callback alone restores
				// the idle or death animation and clears knockBack, so a new knockback can start
				// only after this tween is killed.
				Tweener tw = cachedTransform.DOMove(newKnockBackPos, speed)
					.SetSpeedBased().SetEase(Ease.Linear)
						.OnKill(() =>
					        {
						        if(cachedAnimator)
						        {
							        if(siegeMode)
							        {
								        cachedAnimator.CrossFade(isDead ? Const.ANIMATOR_STATE_BATTLE_DEATH_SIEGEMODE : Const.ANIMATOR_STATE_BATTLE_IDLE_SIEGEMODE, 0.2f);
							        }
							        else
							        {
								        cachedAnimator.CrossFade(isDead ? Const.ANIMATOR_STATE_BATTLE_DEATH : Const.ANIMATOR_STATE_BATTLE_IDLE, 0.2f);
							        }
						        }
								knockBack = false;
					        }
				);
				
				while(tw.IsPlaying())
				{
					yield return Const.WAIT_FOR_FIXED_UPDATE;
				}
			}
		}
	}
}
