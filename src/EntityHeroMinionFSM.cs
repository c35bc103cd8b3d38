/*
 * Drives battle and peace behaviour for heroes and minions through a shared state machine.
 * EntityFSM binds to one Entity in Init, runs the subclass OnInit at once, and calls OnReady only
 * after the entity's game object exists. On each DoFixedUpdate it copies a pending nextState into
 * state, resets the animator speed to 1 and sends control to one per-state handler. The battle
 * subclasses set avoidance layers, choose targets in priority order and send the unit back to its
 * hero's hall when nothing is found. The peace subclasses only run idle timers, random turns and
 * building-yard walks.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace TalvoVia
{
	public class EntityFSM
	{
        /// <summary>
        /// Set only by Init. Every member except isInit dereferences it, so Init must run before
        /// any other call.
        /// </summary>
        private Entity mEntity;

        /// <summary>
        /// Can be null, which is why ProcessSpawn and ResetAnimatorSpeed test it with Unity's
        /// object-to-bool check before use.
        /// </summary>
        public Animator animator { get { return mEntity.cachedAnimator; } }
        public bool isInit { get { return mEntity != null; } }

        public EntityFSM()
        {
        }

        /// <summary>
        /// The order matters: the entity is stored first, then subclass OnInit runs synchronously,
        /// and only then does the readiness wait start. OnReady therefore always runs after OnInit.
        /// </summary>
        public void Init(Entity entity)
        {
            mEntity = entity;
            OnInit(entity);
            mEntity.StartCoroutine(_Init());
        }

        /// <summary>
        /// Polls once per fixed-update wait until goEntity is assigned, then calls OnReady exactly
        /// once. If goEntity is never set, OnReady never runs.
        /// </summary>
        private IEnumerator _Init()
        {
            while (mEntity.goEntity == null)
            {
                yield return Const.WAIT_FOR_FIXED_UPDATE;
            }

            OnReady();
        }

        // 초기화 &  Ready
        protected virtual void OnInit(Entity entity) { }
        protected virtual void OnReady() { }

        // 상태 별 호출
        public virtual void OnChangeState()
        {
            // Only Idle, Attack, Die, Rebirth and Spawn have a handler here. Any other state value
            // changes nothing on entry.
            switch (mEntity.state)
            {
                case eEntityState.Idle:
                    OnIdle();
                    break;

                case eEntityState.Attack:
                    OnAttackStart();
                    break;

                case eEntityState.Die:
                    OnDie();
                    break;

                case eEntityState.Rebirth:
                    OnRebirth();
                    break;

                case eEntityState.Spawn:
                    OnSpawn();
                    break;
            }
        }

        // 주기적 (0.02sec) 호출
        public virtual void DoFixedUpdate()
        {
            // A transition happens only when nextState differs from state. Setting nextState to
            // the current state therefore does not re-run its entry handler. state is assigned
            // before OnChangeState, so handlers read the new state. The animator speed is reset
            // first so a speed set in the old state does not carry over.
            if (mEntity.nextState != mEntity.state)
            {
                mEntity.state = mEntity.nextState;
                ResetAnimatorSpeed();
                OnChangeState();
            }
        }

        // ==================================================================
        // 상태 별 호출

        // 액션 (이동/전투/특수) 중지시 호출됨. 유닛행동 에니메이션 초기화
        public virtual void OnIdle() { }
        public virtual void OnAttackStart() { }
        public virtual void OnHPChanged() { }
        public virtual void OnAPChanged() { }

        public virtual void OnDie()
        {
            // Clears every buff when the entity dies. Subclasses that need a buff's value must
            // read it before calling this base method.
            mEntity.RemoveBuffAll(true);
        }

        public virtual void OnRebirth() { }

        public virtual void OnSpawn()
        {
            // The entity stays in Spawn until ProcessSpawn finishes and requests Idle.
            mEntity.StartCoroutine(ProcessSpawn());
        }

        /// <summary>
        /// Only a Hero whose controller is an AnimatorOverrideController plays a spawn animation.
        /// Its "Spawn" slot must also hold a clip whose name is not "Spawn", which means the base
        /// clip was replaced. In that case it waits while the layer-0 state carries the spawn tag,
        /// then waits one more second. Every other entity goes straight to Idle.
        /// </summary>
        protected virtual IEnumerator ProcessSpawn()
        {
            if (animator && mEntity is Hero)
            {
                AnimatorOverrideController aoc = animator.runtimeAnimatorController as AnimatorOverrideController;
                if (aoc && aoc["Spawn"] != null && aoc["Spawn"].name != "Spawn")
                {
                    animator.Play(Const.ANIMATOR_STATE_BATTLE_SPAWN);
                    while (animator.GetCurrentAnimatorStateInfo(0).tagHash == Const.ANIMATOR_HASH_TAG_SPAWN)
                    {
                        yield return Const.WAIT_FOR_FIXED_UPDATE;
                    }
                    yield return mEntity.StartCoroutine(Util.WaitForFixedUpdateTime(1f));
                }
            }

            mEntity.SetState(eEntityState.Idle);
        }

        // 에니메이션 이벤트 - 스폰
        public virtual void OnAnimationEvent_Spawn(string dummy)
        {
        }

        // 에니메이션 이벤트 - 공격
        public virtual void OnAnimationEvent_Attack(List<string> dummyNames, float applyRate = 1.0f)
        {
        }

        //===================================================
        // 유틸리티
        protected void ResetAnimatorSpeed()
        {
            if (animator)
            {
                // A speed of 1 is normal playback. This is applied on every state change.
                animator.speed = 1f;
            }
        }
    }

    /// <summary>
    /// The battle state machine for heroes. It handles provoke, healer and attacker targeting,
    /// rebirth reservation on death, and retargeting after heavy damage.
    /// </summary>
    public class HeroBattleFSM : UnitBattleFSM
    {
        /// <summary>
        /// A typed view of the bound entity, set in OnInit. It is null if the entity is not a Hero.
        /// </summary>
        public Hero owner;

        // 대상 목록 (이벤트 적용,순회)
        protected List<Entity> currentEventTargets;

        public HeroBattleFSM() { }

        protected override void OnInit(Entity entity)
        {
            base.OnInit(entity);
            owner = entity as Hero;
            if (mAlternativePath != null)
            {
                // The alternative path is seeded from Battle.randomSeed, so it follows the
                // battle's shared seed rather than a per-hero one.
                mAlternativePath.Init(Battle.randomSeed, new[] { 2000, 500 });
            }
        }

        protected override void OnReady()
        {
            base.OnReady();
            owner.ShowBattleHUD(true);
            // A hero whose first target is the HeroHall is flagged as already returning home.
            // Because of this, FindTarget does not issue a second home request for it.
            if (owner.targetEntity != null && owner.targetEntity is Building && owner.targetBuilding.dataId == "HeroHall")
            {
                owner.comebackHome = true;
            }

            if (owner.aiPath.rvo)
            {
                // Battle heroes sit on Layer2 and avoid Layer2 and Layer3. Minions in battle use
                // Layer3, so heroes and minions avoid each other.
                owner.aiPath.rvo.layer = Pathfinding.RVO.RVOLayer.Layer2;
                owner.aiPath.rvo.collidesWith = Pathfinding.RVO.RVOLayer.Layer2 | Pathfinding.RVO.RVOLayer.Layer3;
            }

            // 보조 스킬 실행
            if (owner.aidSkills != null && owner.aidSkills.Length > 0)
            {
                for (int i = 0; i < owner.aidSkills.Length; ++i)
                {
                    if (owner.aidSkills[i] != null)
                    {
                        // Each aid skill is invoked once at readiness, with no start dummy, a rate
                        // of 1 and no target list. It runs as a coroutine hosted by
                        // CharacterManager rather than by the hero.
                        CharacterManager.Instance.StartCoroutine(owner.aidSkills[i].Invoke(null, 1f, null));
                        owner.aidSkills[i].PreloadEffects();
                    }
                }
            }
        }

        public override void OnDie()
        {
            // The rebirth-reservation buff is read before base.OnDie, because base.OnDie removes
            // every buff. The N variant is checked first and the P variant is the fallback.
            Buff buff = owner.GetBuff(eSkillFunction.Rebirth_Reservation_N);
            if (buff == null)
            {
                buff = owner.GetBuff(eSkillFunction.Rebirth_Reservation_P);
            }

            owner.RestoreOrigialEntity();
            base.OnDie();
            owner.ShowBattleHUD(false);
            owner.ShowLocation(false);

            // "Death"-triggered active skills fire only when no rebirth is reserved.
            if (buff == null)
            {
                owner.OnTriggerActiveSkills("Death", true);
            }

            ShowEntityDeathOrRebirth(false, buff);
        }

        /// <summary>
        /// Waits the given seconds on a CharacterManager-hosted coroutine, then removes this hero
        /// from CharacterManager.
        /// </summary>
        private IEnumerator DelayRemoveHero(float delay)
        {
            yield return CharacterManager.Instance.StartCoroutine(Util.WaitForFixedUpdateTime(delay));
            CharacterManager.Instance.RemoveHero(owner);
        }

        public override void OnRebirth()
        {
            base.OnRebirth();
            ShowEntityDeathOrRebirth(true, null);
            owner.ShowBattleHUD(true);
            owner.ShowLocation(true);

            // Returns straight to Idle after the rebirth visuals are shown and the HUD and
            // location marker are restored.
            owner.SetState(eEntityState.Idle);
        }

        public override void OnMoveStart()
        {
            base.OnMoveStart();
            // Height is forced to 0 while moving. OnMoveEnd restores it with RefreshPositionY.
            owner.SetPositionY(0f);
            owner.ShowLocation(true);
        }

        public override void OnMoveEnd()
        {
            base.OnMoveEnd();
            owner.RefreshPositionY();
            // When a homeward walk ends, path searching stops so the hero stays at the hall, and
            // its location marker is hidden.
            if (owner.comebackHome)
            {
                owner.aiPath.StopSearch();
                owner.ShowLocation(false);
            }
        }

        /// <summary>
        /// Always returns false, whatever was found; callers rely only on its side effects. Finding
        /// a target clears comebackHome. Otherwise the hero heads to a HeroHall, but only if it is
        /// not already heading home and is not in siegeMode. A decoy uses its ownerHero's hall.
        /// </summary>
        protected override bool FindTarget()
        {
            base.FindTarget();

            if (_FindTarget())
            {
                owner.comebackHome = false;
            }
            else
            {
                if (!owner.comebackHome && !owner.siegeMode)
                {
                    Building home = Ground.Instance.GetHeroHall(owner.info.isDecoy ? owner.ownerHero : owner);
                    if (home != null)
                    {
                        owner.targetEntity = home;
                        owner.comebackHome = true;
                        // BuildingCenter with a 0.1 stopping distance walks the hero to the middle
                        // of the hall.
                        owner.aiPath.Request(ePathRequestType.BuildingCenter, home, 0.1f);
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Returns true after issuing exactly one BattleTarget path request, or false with no
        /// request. Provoke always wins, but only while the provoker is alive and on the enemy
        /// side. After that, heroes with the Heal attack type search allies and all others search
        /// enemies.
        /// </summary>
        protected bool _FindTarget()
        {
            // 타겟 우선순위
            //  1) 도발받음
            //  2) 적 영웅휴 > 적 미니언 > 아레나홀 > 적 건물
            Buff provoke = owner.GetBuff(eSkillFunction.Provoke);
            if (provoke != null && provoke.skill != null && provoke.skill.owner != null && !provoke.skill.owner.isDead && provoke.skill.owner.side == owner.enemySide)
            {
                owner.aiPath.Request(ePathRequestType.BattleTarget, provoke.skill.owner, owner.GetAttackDistance(), true);
                
                return true;
            }
            else
            {
                // A healer's fallback chain: its configured targets, then other own heroes by
                // lowest HP, then itself if damaged, then own minions by lowest HP, and finally
                // own units nearest first.
                if (owner.data.attackType == eAttackType.Heal)
                {
                    Entity[] entities = owner.GetTargets(owner.data.target, owner.data.targetFilter, owner.data.targetOrder, owner.data.attackRangeType).ToArray();
                    if (entities.Length > 0)
                    {
                        owner.aiPath.Request(ePathRequestType.BattleTarget, entities, owner.GetAttackDistance(), true);
                        return true;
                    }
                    else
                    {
                        entities = owner.GetTargets(eSkillTarget.MyHeroesExceptCaster, eSkillTargetFilter.None, eSkillTargetOrder.HPAsc, owner.data.attackRangeType).ToArray();
                        if (entities.Length > 0)
                        {
                           owner.aiPath.Request(ePathRequestType.BattleTarget, entities, owner.GetAttackDistance(), true);
                            return true;
                        }
                        else
                        {
                            if (owner.hp < owner.hpMax)
                            {
                                entities = owner.GetTargets(eSkillTarget.Caster, eSkillTargetFilter.None, eSkillTargetOrder.None, owner.data.attackRangeType).ToArray();
                                if (entities.Length > 0)
                                {
                                    owner.aiPath.Request(ePathRequestType.BattleTarget, entities, owner.GetAttackDistance(), true);
                                    return true;
                                }
                            }

                            entities = owner.GetTargets(eSkillTarget.MyMinions, eSkillTargetFilter.None, eSkillTargetOrder.HPAsc, owner.data.attackRangeType).ToArray();
                            if (entities.Length > 0)
                            {
                                owner.aiPath.Request(ePathRequestType.BattleTarget, entities, owner.GetAttackDistance(), true);
                                return true;
                            }

                            entities = owner.GetTargets(eSkillTarget.MyUnits, eSkillTargetFilter.None, eSkillTargetOrder.DistAsc, owner.data.attackRangeType, null, false, false).ToArray();
                            if (entities.Length > 0)
                            {
                                // 본인 제거
                                if (entities.Length > 1 && owner.hp < owner.hpMax)
                                {
                                    List<Entity> entityList = new List<Entity>(entities);
                                    if (entityList.Remove(owner))
                                    {
                                        entities = entityList.ToArray();
                                    }
                                }

                                owner.aiPath.Request(ePathRequestType.BattleTarget, entities, owner.GetAttackDistance(), true);
                                return true;
                            }
                        }
                    }
                }
                else
                {
                    // 1) 적 영웅휴 > 적 미니언
                    Entity[] entities = GetTargets(true);

                    // 2) 없으면 아레나홀
                    // 3) 없으면 건물
                    if (entities.Length == 0)
                    {
                        // An enemyZoneIndex of -1 skips building targets entirely.
                        if (owner.enemyZoneIndex > -1)
                        {
                            if (Battle.mode == eBattleMode.Arena || Battle.mode == eBattleMode.TombRaid)
                            {
                                // This repeats the building tier of GetTargets, but with both
                                // trailing flags false and so without the distance check. A hall
                                // or building can be chosen even when none passed the
                                // distance-limited search.
                                entities = owner.GetTargets(eSkillTarget.EnemyArenaHall, eSkillTargetFilter.None, eSkillTargetOrder.DistAsc, owner.data.attackRangeType, null, false, false).ToArray();
                            }
                            else
                            {
                                entities = owner.GetTargets(eSkillTarget.EnemyBuildings, eSkillTargetFilter.None, eSkillTargetOrder.DistAsc, owner.data.attackRangeType, null, false, false).ToArray();
                            }
                        }
                    }

                    if (entities.Length > 0)
                    {
                        owner.aiPath.Request(ePathRequestType.BattleTarget, entities, owner.GetAttackDistance(), true);
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// A four-tier fallback in which each tier is queried only if the previous one returned
        /// nothing. The tiers are the hero's configured target rule, enemy heroes nearest first,
        /// enemy minions nearest first, and then the ArenaHall in Arena or TombRaid or enemy
        /// buildings otherwise. excepts and checkDistance pass through to every tier. The sixth
        /// argument is true for the unit tiers and false for the building tier.
        /// </summary>
        public Entity[] GetTargets(bool checkDistance, List<Entity> excepts = null)
        {
            // 1) 기본 타겟
            Entity[] entities = owner.GetTargets(owner.data.target, owner.data.targetFilter, owner.data.targetOrder, owner.data.attackRangeType, excepts, true, checkDistance).ToArray();

            // 2) 적 영웅
            if (entities.Length == 0)
            {
                entities = owner.GetTargets(eSkillTarget.EnemyHeroes, eSkillTargetFilter.None, eSkillTargetOrder.DistAsc, owner.data.attackRangeType, excepts, true, checkDistance).ToArray();
            }

            // 3) 적 미니언
            if (entities.Length == 0)
            {
                entities = owner.GetTargets(eSkillTarget.EnemyMinions, eSkillTargetFilter.None, eSkillTargetOrder.DistAsc, owner.data.attackRangeType, excepts, true, checkDistance).ToArray();
            }

            // 4) 없으면 아레나홀 또는 건물
            if (entities.Length == 0)
            {
                if (owner.enemyZoneIndex > -1)
                {
                    if (Battle.mode == eBattleMode.Arena || Battle.mode == eBattleMode.TombRaid)
                    {
                        entities = owner.GetTargets(eSkillTarget.EnemyArenaHall, eSkillTargetFilter.None, eSkillTargetOrder.DistAsc, owner.data.attackRangeType, excepts, false, checkDistance).ToArray();
                    }
                    else
                    {
                        entities = owner.GetTargets(eSkillTarget.EnemyBuildings, eSkillTargetFilter.None, eSkillTargetOrder.DistAsc, owner.data.attackRangeType, excepts, false, checkDistance).ToArray();
                    }
                }
            }

            return entities;
        }

        public override void DoFixedUpdate()
        {
            base.DoFixedUpdate();
            // 공격 상태 일 때 피해 일정량 이상이면, 적 재탐색
            if (owner.state == eEntityState.Attack && owner.enduredDamage > owner.hpMax * owner.data.enduranceRate)
            {
                // Example: with hpMax 1000 and enduranceRate 0.3, damage taken while in Attack
                // that passes 300 triggers a retarget. The counter is zeroed first so the next 300
                // is counted afresh.
                owner.enduredDamage = 0;
                FindTarget();
            }
        }

        public override void OnAnimationEvent_Attack(List<string> dummyNames, float applyRate = 1.0f)
        {
            // The list is created only when the event has dummies, a ground-attack skill is
            // configured, and no list is active. It is cleared after the base call, so each event
            // starts empty.
            if (dummyNames.Count > 0 && !string.IsNullOrEmpty(owner.data.groundAttackSkillId) && currentEventTargets == null)
            {
                currentEventTargets = new List<Entity>();
            }

            base.OnAnimationEvent_Attack(dummyNames, applyRate);
            currentEventTargets = null;
        }

        protected override bool HasProjectile()
        {
            // Only ranged heroes with the shot flag fire projectiles.
            return (owner.data.attackRange == eAttackRange.Ranged && owner.data.shot);
        }

        protected override void Attack(Transform startDummy, float applyRate)
        {
            // A heal hits either every own-side unit around the current target within data.areaX,
            // excluding the hero itself, or just the target. Both cases use the hero's attack
            // power.
            if (owner.data.attackType == eAttackType.Heal)
            {
                owner.PlayEffect(eEffectType.AttackFire, owner.cachedTransform);
                HeroData data = owner.data;
                if (data.isArea)
                {
                    List<Unit> units = CharacterManager.Instance.GetUnits(mAttackTargetEntity.cachedTransform, owner.side, 0f, data.areaX);
                    for (int i = 0; i < units.Count; ++i)
                    {
                        if (units[i] == owner)
                        {
                            continue;
                        }

                        units[i].Heal(owner.GetAttackPower());
                    }
                }
                else
                {
                    mAttackTargetEntity.Heal(owner.GetAttackPower());
                }
                owner.PlayEffect(eEffectType.AttackHit, mAttackTargetEntity.cachedTransform);
            }
            else if (owner.data.attackType == eAttackType.MakePawn)
            {
                // The MakePawn type spawns a pawn instead of dealing damage.
                owner.CreatePawn(3f);
            }
            else
            {
                bool canAttack = true;

                // 지상공격 추가피해 스킬
                if (!string.IsNullOrEmpty(owner.data.groundAttackSkillId))
                {
                    // A new ActiveSkill is built on every attack. It is checked against 1.5 times
                    // the valid attack distance and shows no label.
                    ActiveSkill skill = new ActiveSkill();
                    skill.showLabel = false;
                    skill.checkOwnerAddDistance = true;
                    skill.checkValidAttackDistance = true;
                    skill.validAttackDistanceMultiplier = 1.5f;
                    if (skill.Init(owner.data.groundAttackSkillId, 1, owner))
                    {
                        List<Entity> targets = skill.GetFirstTargets(currentEventTargets);
                        // 공격 대상이 공중 타입이면 스킬 발동 안됨
                        if (targets.Count > 0 && targets[0] is Unit && ((Unit)(targets[0])).unitData.isAirUnit)
                        {
                            canAttack = false;
                            // 일반 공격
                            if (IsValidAttackTarget(targets[0]))
                            {
                                mAttackTargetEntity = targets[0];
                                if (currentEventTargets != null)
                                {
                                    currentEventTargets.Add(targets[0]);
                                }
                            }
                        }

                        if (canAttack)
                        {
                            // The skill replaces the normal attack here. Its applied targets are
                            // added to the event list and the method returns early. If skill.Init
                            // fails, the normal attack runs instead.
                            CharacterManager.Instance.StartCoroutine(skill.Invoke(startDummy, applyRate, currentEventTargets));
                            if (currentEventTargets != null && skill.appliedActionTargets != null && skill.appliedActionTargets.Count > 0)
                            {
                                currentEventTargets.AddRange(skill.appliedActionTargets);
                            }
                            return;
                        }
                    }
                }

                // 일반 공격
                base.Attack(startDummy, applyRate);
            }
        }
    }

    /// <summary>
    /// The peace-time state machine for heroes. It gives revived heroes idle pauses with random
    /// turning and stops pathing when a walk ends.
    /// </summary>
    public class HeroPeaceFSM : CharacterFSM
    {
        public Hero owner;

        /// <summary>
        /// Seconds left before the idle behaviour is re-rolled. It counts down only while in Idle.
        /// </summary>
        protected float mIdlePeriod;
        /// <summary>
        /// The identity rotation means there is no turn target, so DoFixedUpdate does not rotate.
        /// </summary>
        protected Quaternion mIdleTargetRotation = Quaternion.identity;

        public HeroPeaceFSM() { }

        protected override void OnInit(Entity entity)
        {
            base.OnInit(entity);
            owner = entity as Hero;
        }

        protected override void OnReady()
        {
            base.OnReady();
            if (owner.aiPath.rvo)
            {
                owner.aiPath.rvo.layer = Pathfinding.RVO.RVOLayer.Layer2;
                // A collidesWith of 0 makes the agent react to no other RVO layer, unlike the
                // battle setup.
                owner.aiPath.rvo.collidesWith = 0;
            }
        }

        public override void OnIdle()
        {
            base.OnIdle();
            // Picks a pause of 10 to 30 seconds and a yaw of 70 to 110 degrees to turn toward.
            mIdlePeriod = Random.Range(10f, 30f);
            mIdleTargetRotation = Quaternion.Euler(0f, Random.Range(70f, 110f), 0f);
        }

        public override void OnMoveStart()
        {
            base.OnMoveStart();
            owner.RefreshPositionY();
        }

        public override void OnMoveEnd()
        {
            base.OnMoveEnd();
            if (owner.targetBuilding != null)
            {
                // Re-tags the A* graph around the building the hero walked to.
                Ground.Instance.UpdateBuildingAStarTag(owner.targetBuilding, 1, 3);
            }

            owner.RefreshPositionY();
            // A 1-second period makes the idle re-roll come almost at once. Setting the target
            // rotation to the current rotation keeps the hero facing the way it arrived.
            mIdlePeriod = 1f;
            mIdleTargetRotation = owner.cachedTransform.localRotation;
            owner.aiPath.canSearch = false;
            owner.comebackHome = false;
        }

        public override void DoFixedUpdate()
        {
            base.DoFixedUpdate();
            // Idle timing and turning run only for heroes whose info marks them as revived.
            if (!owner.info.isRevive)
            {
                return;
            }

            switch (owner.state)
            {
                case eEntityState.Idle:
                    {
                        mIdlePeriod -= Time.deltaTime;
                        if (mIdlePeriod < 0f)
                        {
                            // Random.Range(0, 10) returns 0 to 9, so the re-roll fires with a
                            // 7-in-10 chance on each tick. On a miss the timer stays negative and
                            // the roll is tried again next tick, with no turning in between.
                            if (Random.Range(0, 10) < 7)
                            {
                                OnIdle();
                            }
                        }
                        else if (mIdleTargetRotation != Quaternion.identity)
                        {
                            // Slerp with rotationSpeed times deltaTime eases toward the target,
                            // covering a fixed fraction of the remaining angle each tick.
                            owner.cachedTransform.localRotation = Quaternion.Slerp(owner.cachedTransform.localRotation, mIdleTargetRotation, owner.characterData.rotationSpeed * Time.deltaTime);
                        }
                    }
                    break;
            }
        }
    }

    /// <summary>
    /// The battle state machine for minions. It lets minions join nearby squadmates' targets, falls
    /// back to the nearest enemy, and returns to the hero's hall yard when nothing is found.
    /// </summary>
    public class MinionBattleFSM : UnitBattleFSM
    {
        public Minion owner;

        public MinionBattleFSM() { }

        protected override void OnInit(Entity entity)
        {
            // owner is assigned before base.OnInit runs, which is the reverse of HeroBattleFSM.
            owner = entity as Minion;
            base.OnInit(entity);
            if (mAlternativePath != null)
            {
                mAlternativePath.Init(Battle.randomSeed, new[] { 2000 });
            }
        }

        protected override void OnReady()
        {
            base.OnReady();
            if (owner.aiPath.rvo)
            {
                // Battle minions sit on Layer3 and avoid Layer2 heroes and Layer3 minions.
                owner.aiPath.rvo.layer = Pathfinding.RVO.RVOLayer.Layer3;
                owner.aiPath.rvo.collidesWith = Pathfinding.RVO.RVOLayer.Layer2 | Pathfinding.RVO.RVOLayer.Layer3;
            }
        }

        public override void OnDie()
        {
            base.OnDie();
            ShowEntityDeathOrRebirth(false, null);
        }

        public override void OnRebirth()
        {
            base.OnRebirth();
            ShowEntityDeathOrRebirth(true, null);
        }

        public override void OnHPChanged()
        {
            base.OnHPChanged();

            // Outside wartime, HP changes do nothing beyond the base handling.
            if (Battle.Instance.status != eBattleStatus.Wartime)
            {
                return;
            }

            if (owner.isDead)
            {
                // A follow HUD is attached to the minion once it is dead.
                UITargetFollow.Show<UIBattleEntityHUD>(owner.cachedTransform, owner);
            }
        }

        public override void OnMoveEnd()
        {
            base.OnMoveEnd();
            if (owner.comebackHome)
            {
                // Stops searching once a homeward walk ends, so the minion stays at the yard.
                owner.aiPath.StopSearch();
            }
        }

        /// <summary>
        /// Always returns false, as in the hero version. If nothing is found, the minion heads to
        /// its hero's HeroHall yard rather than the hall's centre.
        /// </summary>
        protected override bool FindTarget()
        {
            base.FindTarget();

            if (_FindTarget())
            {
                owner.comebackHome = false;
            }
            else
            {
                if (!owner.comebackHome && !owner.siegeMode)
                {
                    Building landingZone = Ground.Instance.GetHeroHall(owner.hero);
                    if (landingZone != null)
                    {
                        owner.targetEntity = landingZone;
                        owner.comebackHome = true;
                        owner.aiPath.Request(ePathRequestType.BuildingYard, landingZone, 0.1f);
                    }
                }
            }

            return false;
        }

        protected bool _FindTarget()
        {
            Entity targetEntity = null;
            // 2명 이상의 미니언이 같은 타겟을 공격함
            //     2-1) 미니언끼리 거리가 1m 이내
            //      => 같은 타겟 공격
            IEnumerable<IGrouping<Entity, Minion>> minionGroups = owner.hero.minions.GroupBy(minion => minion.targetEntity);
            foreach (var group in minionGroups)
            {
                if (group.Key == null)
                {
                    continue;
                }

                float nearestDistance = 9999f;
                Minion nearestMinion = null;
                foreach (Minion minion in group)
                {
                    float distance = Vector3.Distance(owner.cachedTransform.position, minion.cachedTransform.position);
                    if (distance < nearestDistance)
                    {
                        nearestDistance = distance;
                        nearestMinion = minion;
                    }
                }

                // If this minion is itself the nearest member of a group, that group is skipped,
                // so it never copies a group it already belongs to.
                if (nearestMinion == owner)
                {
                    continue;
                }

                if (Vector3.Distance(owner.cachedTransform.position, nearestMinion.cachedTransform.position) <= 1f)
                {
                    targetEntity = nearestMinion.targetEntity;
                    break;
                }
            }

            if (targetEntity == null)
            {
                // 1) 가까운 적 유닛 검색
                Unit nearestUnit = CharacterManager.Instance.GetNearestUnit(owner, owner.enemySide, 0f,
                    Battle.mode == eBattleMode.Portal ? owner.hero.GetAddDistance() : owner.GetAddDistance(), owner.data.attackRangeType);
                if (nearestUnit != null)
                {
                    targetEntity = nearestUnit;
                }
                // 2) 적 아레나홀
                // 3) 가까운 적 건물
                else if (Battle.mode == eBattleMode.Arena || Battle.mode == eBattleMode.TombRaid)
                {
                    targetEntity = Ground.Instance.GetBuildingByDataId("ArenaHall", owner.enemyZoneIndex);
                }
                else
                {
                    // The nearest enemy-zone building is searched with no upper range.
                    targetEntity = Ground.Instance.GetNearestBuilding(owner, owner.enemyZoneIndex, 0f, float.MaxValue);
                }
            }

            if (targetEntity != null)
            {
                owner.aiPath.Request(ePathRequestType.BattleTarget, targetEntity, owner.GetAttackDistance(), true);
                return true;
            }

            return false;
        }

        protected override bool IsValidAttackTarget(Entity targetEntity)
        {
            // A target must pass the base check. Units must also be on the enemy side, while
            // buildings are accepted on any side. All other entity types are rejected.
            if (base.IsValidAttackTarget(targetEntity))
            {
                if (targetEntity is Unit)
                {
                    return (((Unit)targetEntity).side == owner.enemySide);
                }
                else if (targetEntity is Building)
                {
                    return true;
                }
            }

            return false;
        }
    }

    /// <summary>
    /// The peace-time state machine for minions. It idles near the target building and periodically
    /// walks back to its yard.
    /// </summary>
    public class MinionPeaceFSM : CharacterFSM
    {
        public Minion owner;

        protected float mIdlePeriod;
        protected Quaternion mIdleTargetRotation = Quaternion.identity;

        public MinionPeaceFSM() { }

        protected override void OnInit(Entity entity)
        {
            owner = entity as Minion;
            base.OnInit(entity);
        }

        protected override void OnReady()
        {
            base.OnReady();
            if (owner.aiPath.rvo)
            {
                owner.aiPath.rvo.layer = Pathfinding.RVO.RVOLayer.Layer3;
                // Peace minions avoid only each other on Layer3.
                owner.aiPath.rvo.collidesWith = Pathfinding.RVO.RVOLayer.Layer3;
            }
        }

        public override void OnIdle()
        {
            base.OnIdle();
            // Pauses for 3 to 10 seconds. If the target entity still has a game object, the minion
            // turns to match that entity's rotation.
            mIdlePeriod = Random.Range(3f, 10f);
            if (owner.targetEntity != null && owner.targetEntity.goEntity != null)
            {
                mIdleTargetRotation = owner.targetEntity.cachedTransform.localRotation;
            }
        }

        public override void OnMoveStart()
        {
            base.OnMoveStart();

            // On an outbound walk to a building yard, searching is turned off once movement
            // begins, so the path is not recomputed on the way.
            if (!owner.comebackHome && owner.aiPath.pathRequestType == ePathRequestType.BuildingYard)
            {
                owner.aiPath.canSearch = false;
            }
        }

        public override void OnMoveEnd()
        {
            base.OnMoveEnd();
            owner.aiPath.canSearch = false;
            owner.comebackHome = false;
        }

        public override void DoFixedUpdate()
        {
            base.DoFixedUpdate();

            switch (owner.state)
            {
                case eEntityState.Idle:
                    {
                        mIdlePeriod -= Time.deltaTime;
                        // The timer is not reset here. While the minion stays Idle and the
                        // building remains landed, the yard request repeats each tick until the
                        // state changes and OnIdle re-arms the timer.
                        if (mIdlePeriod < 0f && owner.targetBuilding != null && owner.targetBuilding.landed)
                        {
                            owner.aiPath.canSearch = true;
                            owner.aiPath.Request(ePathRequestType.BuildingYard, owner.targetEntity, 0.1f);
                        }
                        else if (mIdleTargetRotation != Quaternion.identity)
                        {
                            owner.cachedTransform.localRotation = Quaternion.Slerp(owner.cachedTransform.localRotation, mIdleTargetRotation, owner.characterData.rotationSpeed * Time.deltaTime);
                        }
                    }
                    break;
            }
        }
    }
}
