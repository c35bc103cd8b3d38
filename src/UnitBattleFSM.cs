/*
 * Runs a battle unit's behaviour as a state machine driven by coroutines. The Idle loop waits for
 * wartime, then picks the wall the path is blocked by or the current target, and switches to
 * Attack. ProcessAttack then paces the attack triggers by attack speed. Each animation event goes
 * through AttackFire to Attack, which either launches a projectile coroutine or applies the hit at
 * once. Both paths end in OnAttackHit, which deals damage, including area splash and Bloody
 * healing. mAttackTargetEntity and mAttackCoroutine are shared by all these steps, and
 * ResetAttackTarget, OnSkill and OnDie clear them.
 */
using DarkTonic.MasterAudio;
using DG.Tweening;
using Dest.Math;
using Pathfinding;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace TalvoVia
{
    /// <summary>
    /// Base battle behaviour for a Unit; FindTarget returns false here, so only targets already set
    /// on the unit or its path are attacked unless a subclass overrides it.
    /// </summary>
    public class UnitBattleFSM : CharacterFSM
    {
        /// <summary>
        /// Set in OnInit by casting the entity to Unit; every other member dereferences it, so
        /// OnInit must run before any other callback.
        /// </summary>
        public Unit owner;

        /// <summary>
        /// Non-null while a ProcessAttack loop runs, which is how OnAttackStart avoids starting a
        /// second loop; OnMoveStart, OnSkill and ResetAttackTarget(true) stop and clear it, and the
        /// loop clears it itself at its end.
        /// </summary>
        protected Coroutine mAttackCoroutine;
        /// <summary>
        /// Started on CharacterManager rather than on the unit, so owner.StopAllCoroutines in OnDie
        /// does not stop it; InvokeSkill clears it when done.
        /// </summary>
        protected Coroutine mSkillCoroutine;

        /// <summary>
        /// The entity being attacked, chosen by OnIdle_Repeat; it can differ from
        /// owner.targetEntity when the unit attacks aiPath.lastPathWall, and animation events act
        /// on it.
        /// </summary>
        protected Entity mAttackTargetEntity;

        protected AlternativePathExt mAlternativePath;

        protected bool mFirstTargetLook = true;

        /// <summary>
        /// Fixed-time stamp before which no new attack trigger fires; it is kept across attack
        /// loops, so leaving and re-entering Attack does not reset the cooldown.
        /// </summary>
        protected float mNextAttackTime = 0f;

        /// <summary>
        /// Unscaled time of death, recorded in OnDie so it is not affected by Time.timeScale.
        /// </summary>
        public float deadTime { get; protected set; }

        public UnitBattleFSM()
            : base()
        {

        }

        #region override

        protected override void OnInit(Entity entity)
        {
            base.OnInit(entity);
            owner = entity as Unit;
            owner.PrepareBattle();

            // AddMissingComponent reuses an AlternativePathExt already on the GameObject, so
            // initialising again does not stack components; the same instance is then handed to
            // aiPath.
            mAlternativePath = NGUITools.AddMissingComponent<AlternativePathExt>(owner.gameObject);
            mAlternativePath.enableTags = 1;
            owner.aiPath.alternativePathExt = mAlternativePath;
        }

        protected override void OnReady()
        {
            base.OnReady();

            // Snaps the model child back to the unit's origin, undoing offsets such as the sinking
            // tween from DeactiveAfterDeathAni.
            if (owner.goEntity)
            {
                owner.goEntity.transform.localPosition = Vector3.zero;
            }

            if (animator != null)
            {
                animator.Play(Const.ANIMATOR_STATE_BATTLE_IDLE);
            }
        }

        public override void OnDie()
        {
            base.OnDie();

            // UI Remove
            UITargetFollow.Hide<UIBattleEntityHUD>(owner.cachedTransform);

            deadTime = Time.unscaledTime;

            // State
            if (mAlternativePath)
            {
                mAlternativePath.Reset();
            }
            if (owner.activeSkill != null)
            {
                // InvokeSkill skips skills whose isInvoking is true, so clearing it lets the skill
                // run again after rebirth.
                owner.activeSkill.isInvoking = false;
            }

            // Path
            owner.aiPath.canSearch = false;
            owner.aiPath.canMove = false;
            if (owner.aiPath.rvo)
            {
                owner.aiPath.rvo.enabled = false;
            }
            owner.aiPath.Reset();

            // Effects
            for (int i = 0; i < owner.manualEffects.Count; i++)
            {
                owner.manualEffects[i].SetActive(false);
            }
            // FireProjectile registers in-flight projectiles here, so hiding them removes shots
            // still shown at the moment of death.
            owner.manualEffects.Clear();

            // Coroutine
            ResetAttackTarget(true);

            // Also ends OnIdle_Repeat and OnMove_Repeat, which run on the unit; coroutines started
            // on CharacterManager or GameObjectPool keep running.
            owner.StopAllCoroutines();

            // Animate
            if (animator != null)
            {
                if(owner.siegeMode)
                    animator.CrossFade(Const.ANIMATOR_STATE_BATTLE_DEATH_SIEGEMODE, 0.2f);
                else
                    animator.CrossFade(Const.ANIMATOR_STATE_BATTLE_DEATH, 0.2f);
            }
        }

        public override void OnRebirth()
        {
            base.OnRebirth();
            // Clears the path target and re-enables the avoidance turned off in OnDie; canSearch
            // and canMove come back on through the Idle loop.
            owner.aiPath.target = null;
            if (owner.aiPath.rvo)
            {
                owner.aiPath.rvo.enabled = true;
            }
        }

        public override void OnIdle()
        {
            base.OnIdle();
            
            // Runs on the unit, so it ends either through StopAllCoroutines at death or by itself
            // once the state is no longer Idle.
            owner.StartCoroutine(OnIdle_Repeat());
        }

        IEnumerator OnIdle_Repeat()
        {
            yield return Const.WAIT_FOR_FIXED_UPDATE;
            while (owner.state == eEntityState.Idle)
            {
                // These inner waits do not recheck the Idle state, so after a long pause the code
                // below still runs once before the outer condition is tested again.
                while (Battle.Instance.status != eBattleStatus.Wartime)
                    yield return Const.WAIT_FOR_FIXED_UPDATE;

                while (owner.faint == true || owner.knockBack == true)
                    yield return Const.WAIT_FOR_FIXED_UPDATE;

                // A null limit means unlimited; a remaining count below 1 ends idle scanning
                // entirely.
                if (owner.attackCountLimit != null && owner.attackCountLimit < 1)
                    break;

                // Re-enables the pathing that the attack loop, skills and death turn off.
                owner.aiPath.canSearch = true;
                owner.aiPath.canMove = true;

                // Priority is the wall blocking the path first, then the current target;
                // IsValidAttackTarget also requires each to be within attack distance.
                if (IsValidAttackTarget(owner.aiPath.lastPathWall))
                {
                    mAttackTargetEntity = owner.aiPath.lastPathWall;
                    owner.SetState(eEntityState.Attack);
                }
                else if (IsValidAttackTarget(owner.targetEntity))
                {
                    mAttackTargetEntity = owner.targetEntity;
                    owner.SetState(eEntityState.Attack);
                }
                else if(FindTarget())
                {
                    // A target just found is rechecked on the next fixed step instead of after the
                    // one-second wait.
                    yield return Const.WAIT_FOR_FIXED_UPDATE;
                    continue;
                }

                // With nothing to attack, the loop polls once per second.
                yield return Util.WaitForFixedUpdateTime(1f);
            }
        }

        public override void OnMoveStart()
        {
            base.OnMoveStart();

            // Moving cancels a running attack loop without the Idle switch the loop would make at
            // its end.
            if (mAttackCoroutine != null)
            {
                owner.StopCoroutine(mAttackCoroutine);
                mAttackCoroutine = null;
            }

            owner.StartCoroutine(OnMove_Repeat());
        }

        IEnumerator OnMove_Repeat()
        {
            while (owner.state == eEntityState.Move)
            {
                // In Arena mode a unit heading for a building re-runs target search every second,
                // so it can change targets while moving.
                if (Battle.mode == eBattleMode.Arena && owner.targetBuilding != null)
                {
                    FindTarget();
                }

                // When the path's target has died, a comebackHome unit searches again; any other
                // unit drops to Idle, whose loop then picks a target.
                if ((owner.aiPath.lastPathTarget != null) && owner.aiPath.lastPathTarget.isDead)
                {
                    if (owner.comebackHome)
                    {
                        FindTarget();
                    }
                    else
                    {
                        owner.SetState(eEntityState.Idle);
                    }
                }

                yield return Util.WaitForFixedUpdateTime(1.0f);
            }
        }

        public override void OnMoveEnd()
        {
            base.OnMoveEnd();
        }

        public override void OnAttackStart()
        {
            base.OnAttackStart();
            // Starts a loop only if none is running, so repeated Attack entries do not stack
            // loops.
            if (mAttackCoroutine == null)
            {
                mAttackCoroutine = owner.StartCoroutine(ProcessAttack());
            }
        }

        /// <summary>
        /// Runs every fixed step while there is an attack target and the unit is attacking and
        /// alive, and only sets AttackTrigger; damage comes later through the animation event. It
        /// exits on peace, an exhausted attack count, a missing or dead targetEntity, a dead or
        /// invalid target, or a healer's target at full HP. After the loop it waits for any
        /// attack-tagged animation to finish, then sets Idle or Die.
        /// </summary>
        protected virtual IEnumerator ProcessAttack()
        {
            while (mAttackTargetEntity != null &&
                    owner.state == eEntityState.Attack &&
                        !owner.isDead)
            {

                if (Battle.Instance.status != eBattleStatus.Wartime)
                {
                    break;
                }

                if (owner.attackCountLimit != null && 
                    owner.attackCountLimit.Value < 1)
                    break;

                // The loop needs owner.targetEntity even when hitting a wall; without one it stops
                // and turns path search off.
                if (owner.targetEntity == null || owner.targetEntity.isDead == true)
                {
                    owner.targetEntity = null;
                    owner.aiPath.canSearch = false;
                    break;
                }

                if (mAttackTargetEntity != null)
                {
                    if (mAttackTargetEntity.isDead)
                    {
                        if (mAttackTargetEntity == owner.targetEntity)
                        {
                            owner.targetEntity = null;
                            owner.aiPath.canSearch = false;
                        }
                        break;
                    }

                    // Only units get side and range rechecked each step; other targets are checked
                    // only for death.
                    if (mAttackTargetEntity is Unit)
                    {
                        if (IsValidAttackTarget(mAttackTargetEntity) == false)
                        {
                            owner.targetEntity = null;
                            owner.aiPath.canSearch = false;
                            break;
                        }
                    }

                    if (owner.unitData.attackLookTarget == true)
                    {
                        // https://answers.unity.com/questions/1010019/smooth-look-at-with-code.html
                        Vector3 distance = mAttackTargetEntity.cachedTransform.position - owner.cachedTransform.position;
                        // The zero check avoids LookRotation on a zero vector; with a fixed step
                        // of 0.02 the slerp covers 0.6 of the remaining angle each step.
                        if (distance != Vector3.zero)
                        {
                            Quaternion targetRotation = Quaternion.LookRotation(distance);
                            owner.cachedTransform.rotation = Quaternion.Slerp(owner.cachedTransform.rotation, targetRotation, GameTime.fixedDeltaTime * 30f);
                        }
                    }
                }

                var aoc = animator != null ? (animator.runtimeAnimatorController as AnimatorOverrideController) : null;
                var now = GameTime.fixedTime;
                // Holds the interval in seconds between attacks: GetAttackSpeed of 2 gives 0.5.
                var attackSpeed = 1f / owner.GetAttackSpeed();
                // Approximately covers float error, so an attack due exactly now is not pushed
                // back a step.
                if (now >= mNextAttackTime || Mathf.Approximately(now, mNextAttackTime))
                {
                    if (animator != null)
                    {
                        // Path search stays paused while attacking; AttackFire turns it back on
                        // when the target is the path wall.
                        owner.aiPath.canSearch = false;
                        animator.SetTrigger("AttackTrigger");
                        // Checked before the increment, so a normal-attack hero fires the skill
                        // trigger when attackCount is 7, 14, 21 and so on.
                        if (owner is Hero && (owner as Hero).data.attackType == eAttackType.Normal && owner.attackCount > 0 && owner.attackCount % 7 == 0)
                        {
                            (owner as Hero).OnTriggerActiveSkills("AttackCount7_Repeat", false);
                        }
                        owner.attackCount++;
                        if(owner.attackCountLimit != null)
                        {
                            owner.attackCountLimit = owner.attackCountLimit - 1;
                        }

                        if (aoc != null)
                        {
                            // Speeds up the animator when the Attack clip is longer than the
                            // interval: a 1.5 s clip with a 0.5 s interval gives speed 3. Clips
                            // shorter than the interval are not slowed down.
                            var attackClip = aoc["Attack"];
                            var animLength = attackClip.length;
                            var animSpeed = animLength / attackSpeed;
                            if (animSpeed > 1f)
                            {
                                animator.speed = animSpeed;
                            }
                        }
                    }
                    // Advanced even without an animator, so the cooldown still applies.
                    mNextAttackTime = now + attackSpeed;
                }

                if (owner is Hero)
                {
                    if ((owner as Hero).data.attackType == eAttackType.Heal)
                    {
                        // A healing hero stops once its target reaches full HP.
                        if (mAttackTargetEntity != null && mAttackTargetEntity.hp >= mAttackTargetEntity.hpMax)
                        {
                            owner.targetEntity = null;
                            break;
                        }
                    }
                }

                yield return Const.WAIT_FOR_FIXED_UPDATE;
            }

            // Forgets the blocking wall once the real target is gone, so the Idle loop does not
            // return to it.
            if (owner.targetEntity == null || owner.targetEntity.isDead)
            {
                owner.aiPath.lastPathWall = null;
            }

            mAttackTargetEntity = null;
            if (owner.cachedAnimator)
            {
                // Keeps the state in Attack until the attack-tagged animation finishes, so the
                // state change does not cut it short.
                while(owner.cachedAnimator.GetCurrentAnimatorStateInfo(0).tagHash == Const.ANIMATOR_HASH_TAG_ATTACK)
                {
                    yield return Const.WAIT_FOR_FIXED_UPDATE;
                }
            }
            // A unit that died during the loop goes to Die rather than Idle.
            if (owner.isDead == false)
            {
                owner.SetState(eEntityState.Idle);
            }
            else
            {
                owner.SetState(eEntityState.Die);
            }

            // Cleared last, so OnAttackStart can start a fresh loop from here on.
            mAttackCoroutine = null;
        }

        protected void AttackFire(Transform startDummy, float applyRate)
        {
            // Events arriving after the unit has left Attack are ignored.
            if (owner.state != eEntityState.Attack)
            {
                return;
            }
            
            // Resumes the path search that ProcessAttack paused, but only when the blow lands on
            // the wall blocking the path.
            if(mAttackTargetEntity == owner.aiPath.lastPathWall)
            {
                owner.aiPath.canSearch = true;
            }

            if (owner.siegeMode)
            {
                MasterAudio.PlaySound(GetSoundGroupName(eSoundType.SiegeModeAttackFire));
            }
            else
            {
                MasterAudio.PlaySound(GetSoundGroupName(eSoundType.AttackFire));
            }

            Attack(startDummy, applyRate);
        }

        #endregion

        #region virtual

        protected virtual void Attack(Transform startDummy, float applyRate)
        {
            // Projectile attacks aim at the target's FX_DAM dummy and deal damage on arrival; the
            // others play the fire effect and deal damage immediately.
            if (HasProjectile())
            {
                Transform endDummy = mAttackTargetEntity.GetDummy("FX_DAM");
                GameObject desProjectile = owner.PlayEffect(eEffectType.AttackFire, startDummy ?? owner.cachedTransform, false);
                // Runs on GameObjectPool and captures the current target, so later target changes
                // do not redirect the shot and the owner's StopAllCoroutines does not stop it.
                GameObjectPool.Instance.StartCoroutine(FireProjectile(desProjectile, mAttackTargetEntity, endDummy, applyRate));
            }
            else
            {
                owner.PlayEffect(eEffectType.AttackFire, startDummy ?? owner.cachedTransform);
                Vector3 effectPoint;
                if (owner.unitData.attackRange == eAttackRange.Melee)
                {
                    // A melee hit effect sits halfway between the firing dummy and the target's
                    // origin.
                    effectPoint = startDummy != null ? Vector3.Lerp(mAttackTargetEntity.cachedTransform.position, startDummy.position, 0.5f) : mAttackTargetEntity.cachedTransform.position;
                }
                else
                {
                    Bounds targetBounds = mAttackTargetEntity.bounds;
                    // Shrinking keeps the centre: a 2 m wide target gives a 1.6 m box, so the
                    // closest point lies just inside the target's surface.
                    targetBounds.size = targetBounds.size * 0.8f;
                    effectPoint = startDummy != null ? targetBounds.ClosestPoint(startDummy.position) : mAttackTargetEntity.cachedTransform.position;
                }

                EffectPool.Play("Damaged1", effectPoint);

                OnAttackHit(mAttackTargetEntity, applyRate);
            }
        }

        /// <summary>
        /// Each fixed step the projectile moves toward the target, following endDummy if it moves.
        /// It stops within 0.1 of the end point or once inside the target's bounds, then hides and
        /// applies the hit. If owner or target turns null in flight, it is hidden and no hit is
        /// applied.
        /// </summary>
        IEnumerator FireProjectile(GameObject projectile, Entity targetEntity, Transform endDummy, float applyRate)
        {            
            if (projectile != null)
            {
                owner.manualEffects.Add(projectile);
                Transform effectDummy = projectile.transform;
                // Without endDummy this stays at the target's launch position.
                Vector3 endPosition = endDummy != null ? endDummy.position : targetEntity.cachedTransform.position;
                Bounds targetBounds = targetEntity.bounds;
                float speed = owner is Hero ? (owner as Hero).data.shotSpeed : 1f;
                // Distance per step; shotSpeed 2 with a fixed step of 0.02 gives 0.6 units, and
                // non-heroes use speed 1.
                float step = speed * 15.0f * GameTime.fixedDeltaTime;
                while (Vector3.Distance(effectDummy.position, endPosition) > 0.1f)
                {
                    if(owner == null || targetEntity == null)
                    {
                        projectile.gameObject.SetActive(false);
                        yield break;
                    }
                    targetBounds = targetEntity.bounds;
                    if (targetBounds.Contains(effectDummy.position))
                    {
                        break;
                    }
                    if (endDummy != null)
                    {
                        endPosition = endDummy.position;
                    }
                    effectDummy.LookAt(endPosition);
                    effectDummy.position = Vector3.MoveTowards(effectDummy.position, endPosition, step);
                    yield return Const.WAIT_FOR_FIXED_UPDATE;
                }

                owner.manualEffects.Remove(projectile);
                projectile.SetActive(false);
                if(targetEntity != null && !targetEntity.isDead)
                {
                    targetBounds.size = targetBounds.size * 0.8f;
                    EffectPool.Play("Damaged1", targetBounds.ClosestPoint(effectDummy.position));
                }
                
            }

            // Also reached when no projectile was created, which makes the hit immediate;
            // OnAttackHit ignores a null or dead victim.
            OnAttackHit(targetEntity, applyRate);
        }

        /// <summary>
        /// Plays the hit sound and effect, deals damage, then applies Bloody healing; effectDummy
        /// only changes where the hit effect plays.
        /// </summary>
        public void OnAttackHit(Entity victim, float applyRate, Transform effectDummy = null)
        {
            if (victim == null || victim.isDead)
                return;

            if(owner.siegeMode)
            {
                MasterAudio.PlaySound(GetSoundGroupName(eSoundType.SiegeModeAttackHit));
            }
            else
            {
                MasterAudio.PlaySound(GetSoundGroupName(eSoundType.AttackHit));
            }

            // Effect
            if (owner.siegeMode)
            {
                owner.PlayEffect(eEffectType.SiegeAttackHit, effectDummy ?? victim.cachedTransform);
            }
            else
            {
                owner.PlayEffect(eEffectType.AttackHit, effectDummy ?? victim.cachedTransform); 
            }

            var power = owner.GetAttackPower();
            if(owner is Hero && (owner as Hero).data.isArea == true)
            {
                // Area heroes collect enemy heroes and minions, keep those matching
                // attackRangeType, add living buildings when on Offense, and keep those within
                // areaX of the victim.
                List<Entity> targetList = new List<Entity>();
                targetList.AddRange(CharacterManager.Instance.GetHeroes(owner.enemySide, false).Select(hero => hero as Entity));
                targetList.AddRange(CharacterManager.Instance.GetMinions(owner.enemySide).Select(minion => minion as Entity));
                
                if(targetList.Count > 0)
                {
                    targetList = targetList.Where(target =>
                    {
                        // Buildings always pass; units must match the hero's air or ground range
                        // type.
                        if (target is Building)
                            return true;

                        if (target is Unit)
                        {
                            if ((owner as Hero).data.attackRangeType == eAttackRangeType.All ||
                                ((owner as Hero).data.attackRangeType == eAttackRangeType.Air && (target as Unit).unitData.isAirUnit == true) ||
                                ((owner as Hero).data.attackRangeType == eAttackRangeType.Ground && (target as Unit).unitData.isAirUnit == false))
                            {
                                return true;
                            }
                        }

                        return false;
                    }).ToList();
                }

                if (owner.side == eBattleSide.Offense)
                {
                    // Buildings are added after the type filter, so they skip it, and only Offense
                    // units splash onto them.
                    targetList.AddRange(Ground.Instance.Buildings.Where(building => 
                    {
                        return building.isDead == false;
                    }).Select(building => building as Entity));
                }

                // The circle test uses only the XZ plane, so height is ignored.
                var victimPosition = new Vector2(victim.cachedTransform.position.x, victim.cachedTransform.position.z);
                var shape = new Dest.Math.Circle2(victimPosition, (owner as Hero).data.areaX);
                targetList = targetList.Where(t => shape.Contains(new Vector2(t.cachedTransform.position.x, t.cachedTransform.position.z))).ToList();

                // Neighbours take half power, truncated: 101 gives 50. The victim takes full
                // power, but only if it passed the filters above, since damage goes only to listed
                // targets.
                var area_damaged = (int)(power * 0.5f);
                foreach (var target in targetList)
                {
                    if(target == victim)
                        owner.AttackHit(target, power, applyRate);
                    else
                        owner.AttackHit(target, area_damaged, applyRate);                                
                }
            }
            else
            {
                owner.AttackHit(victim, power, applyRate);
            }

            // Berserk Skill
            var buff = owner.GetBuff(eSkillFunction.Bloody);
            // Applies only when the Bloody buff's skill belongs to this unit. Healing is based on
            // attack power, not on damage dealt. With power 100 and value 0.2, the owner heals 20
            // and every other selected unit heals 10.
            if (buff != null)
            {
                var skill = buff.skill;
                if (skill != null && skill.owner == owner)
                {
                    var heals = CharacterManager.Instance.GetUnitsBySkillFunction(skill.GetFunctionTargetSide(buff.function), buff.function);
                    for (int i = 0; i < heals.Count; i++)
                    {
                        if (heals[i] == owner)
                        {
                            heals[i].Heal((int)(power * buff.value));
                        }
                        else
                        {
                            heals[i].Heal((int)(power * buff.value * 0.5f));
                        }

                    }
                }

            }
                
        }

        public override void OnSkill()
        {
            base.OnSkill();

            if (mAttackCoroutine != null)
            {
                owner.StopCoroutine(mAttackCoroutine);
                mAttackCoroutine = null;
            }

            if (owner.isDead == false)
            {
                // Runs on CharacterManager so the skill is not tied to the unit's own coroutines.
                mSkillCoroutine = CharacterManager.Instance.StartCoroutine(InvokeSkill());
            }
        }

        IEnumerator InvokeSkill()
        {
            // Skips a skill already invoking; the target reset is not forced, because the attack
            // loop was already stopped above.
            if (owner.activeSkill != null && owner.activeSkill.isInvoking == false)
            {
                ResetAttackTarget();

                owner.aiPath.canSearch = false;
                owner.aiPath.canMove = false;

                // Waits for the whole skill to finish, then returns a living unit to Idle, which
                // restarts targeting.
                yield return CharacterManager.Instance.StartCoroutine(owner.activeSkill.Invoke());

                if (owner.isDead == false)
                {
                    owner.SetState(eEntityState.Idle);
                }
            }

            mSkillCoroutine = null;
        }

        #endregion

        #region override

        public override void OnAnimationEvent_Spawn(string dummy)
        {
            owner.PlayEffect(eEffectType.Spawn, owner.GetDummy(dummy));
        }

        public override void OnAnimationEvent_Attack(List<string> dummyNames, float applyRate = 1f)
        {
            // Events arriving after the loop cleared the target do nothing.
            if (mAttackTargetEntity == null || mAttackTargetEntity.isDead == true)
                return;

            owner.PlayEffect(eEffectType.Attack, owner.cachedTransform);

            // With no dummy names it fires once from the owner's transform; otherwise it fires
            // once per dummy, so two names deal two hits.
            if (dummyNames == null || dummyNames.Count == 0)
            {
                AttackFire(null, applyRate);
            }
            else
            {
                for (int i = 0; i < dummyNames.Count; ++i)
                    AttackFire(owner.GetDummy(dummyNames[i]), applyRate);
            }
        }

        #endregion

        #region public

        public override void DoFixedUpdate()
        {
            // Drops a dead target each fixed step before the base update runs.
            if(owner.targetEntity != null && owner.targetEntity.isDead)
            {
                ResetAttackTarget();
            }
            base.DoFixedUpdate();            
            // Forces Die when the unit is dead but its state has not caught up.
            if (owner.isDead && owner.state != eEntityState.Die)
            {
                owner.SetState(eEntityState.Die);
            }
        }

        /// <summary>
        /// 적 타겟 탐색
        /// </summary>
        protected virtual bool FindTarget()
        {
            // The base version never finds a target.
            return false;
        }

        /// <summary>
        /// Clears both targets. With forceStop it also stops the attack loop and sends a living
        /// unit to Idle. Without it, a running loop sees the null target and ends itself on its
        /// next step.
        /// </summary>
        public void ResetAttackTarget(bool forceStop = false)
        {
            owner.targetEntity = null;
            mAttackTargetEntity = null;

            if (forceStop == true)
            {
                if (mAttackCoroutine != null)
                {
                    owner.StopCoroutine(mAttackCoroutine);
                    mAttackCoroutine = null;
                    if (owner.isDead == false)
                    {
                        owner.SetState(eEntityState.Idle);
                    }
                }
            }
        }

        #endregion

        #region protected
        /// <summary>
        /// 적 체크
        /// </summary>
        protected virtual bool IsValidAttackTarget(Entity targetEntity)
        {
            // Buildings must be in the owner's enemy zone. Units must be on the enemy side, except
            // for heal heroes, who take non-enemies, and enemies too if they are area heroes.
            // Anything that passes must also be within attack distance.
            if (targetEntity == null || targetEntity.isDead == true)
                return false;

            if (targetEntity is Building)
            {
                if ((targetEntity as Building).zoneIndex != owner.enemyZoneIndex)
                    return false;
            }
            else if (targetEntity is Unit)
            {
                if (owner is Hero && (owner as Hero).data.attackType == eAttackType.Heal)
                {
                    if ((targetEntity as Unit).side == owner.enemySide && (owner as Hero).data.isArea == false)
                        return false;
                }
                else if ((targetEntity as Unit).side != owner.enemySide)
                    return false;
            }

            return owner.aiPath.IsValidDistance(targetEntity, owner.GetAttackDistance());
        }

        protected string GetSoundGroupName(eSoundType soundType)
        {
            // Joins dataId and the sound type with an underscore: dataId X with AttackHit gives
            // X_AttackHit.
            return string.Format("{0}_{1}", owner.dataId, soundType);
        }

        protected void ShowEntityDeathOrRebirth(bool show, Buff rebirthBuff = null)
        {
            // true stops tweens on the model and resets its position; false starts the delayed
            // death handling, but only if CharacterManager's GameObject is active, since Unity
            // cannot start coroutines on an inactive object.
            if (show)
            {
                owner.goEntity.transform.DOKill();
                owner.goEntity.transform.localPosition = Vector3.zero;
            }
            else
            {
                if(CharacterManager.Instance.gameObject.activeSelf)
                    CharacterManager.Instance.StartCoroutine(DeactiveAfterDeathAni(rebirthBuff));
            }
        }

        /// <summary>
        /// After one fixed step plus 2 seconds, a rebirth buff revives the unit. For
        /// Rebirth_Reservation_P, hp becomes hpMax times value (1000 × 0.3 gives 300); otherwise
        /// value is a flat amount. A unit still dead then sinks 4 units down over 3 seconds.
        /// </summary>
        protected IEnumerator DeactiveAfterDeathAni(Buff rebirthBuff)
        {
            yield return Const.WAIT_FOR_FIXED_UPDATE;
            yield return CharacterManager.Instance.StartCoroutine(Util.WaitForFixedUpdateTime(2f));

            if (rebirthBuff != null)
            {
                if (owner.cachedAnimator)
                {
                    owner.cachedAnimator.SetTrigger("RebirthTrigger");
                }
                owner.SetState(eEntityState.Rebirth);

                if (rebirthBuff.skill != null)
                {
                    rebirthBuff.skill.PlayEffect(eEffectType.SkillApplyTarget, rebirthBuff.function, owner);
                }

                owner.hp = rebirthBuff.function == eSkillFunction.Rebirth_Reservation_P ? (int)(owner.hpMax * rebirthBuff.value) : (int)rebirthBuff.value;
            }

            if (owner.isDead && owner.goEntity)
            {
                owner.goEntity.transform.DOLocalMoveY(-4, 3);
            }
        }

        protected virtual bool HasProjectile()
        {
            // Ranged units fire projectiles unless a subclass overrides this.
            return owner.unitData.attackRange == eAttackRange.Ranged;
        }

        #endregion
    }
}
