/*
 * Base behaviour for a battle participant. It owns a spawned model child and caches that model's
 * renderer, animator, collider and named child transforms, and it tracks HP and AP, reporting
 * changes to callbacks and an EntityFSM. Damage flows from the attacker's AttackHit into the
 * victim's Damage, which drains AP before HP and is capped by the victim's damageLimitValue. Skill
 * effects enter through AddBuff, which screens debuff prevention and duplicate buffs, stores a
 * Buff and applies its function through ApplySkillFunction. Stat modifiers are rebuilt by
 * ApplyBuff, which resets one function via UnapplySkillFunction and replays every stored buff of
 * that function. On each DoFixedUpdate the state machine steps first, then UpdateBuff fires
 * repeating buffs and drops expired ones; Awake must run first, since it creates the buff lists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Pathfinding;
using UnityEngine;

namespace TalvoVia
{
    public class Entity : MonoBehaviour
    {
        /// <summary>
        /// Applied to every Animator that CachingComoponets configures, so with false each freshly
        /// cached model starts with its Animator disabled.
        /// </summary>
        public static bool defalutAnimatorEnabled = false;

        /// <summary>
        /// The instantiated model under this entity; InstantiatePrefab replaces it, and the
        /// component caches and GetDummy all search beneath it.
        /// </summary>
        public GameObject goEntity;
        [HideInInspector]
        public Transform cachedTransform;
        [HideInInspector]
        public Renderer cachedRenderer;
        [HideInInspector]
        public Animator cachedAnimator;
        [HideInInspector]
        public BoxCollider cachedCollider;

        [HideInInspector]
        public EntityFSM stateMachine;
        public eRaceType race;
        public eEntityState state;

        /// <summary>
        /// Called with (current hp, hpMax) by both the hp and hpMax setters.
        /// </summary>
        public Action<int, int> onHPChanged;

        protected int mHPMax;
        protected int mHP;

        public Action<int, int> onAPChanged;

        protected int mAPMax;
        protected int mAP;

        protected Entity mTargetEntity;

        protected int mLevel = 1;

        /// <summary>
        /// Walkable grid nodes under the entity, plus a cursor into them; both are kept between
        /// calls to GetGroundPosNext.
        /// </summary>
        protected List<GraphNode> mGroundGraphNodes;
        protected int mGroundGraphNodeIndex;

        /// <summary>
        /// Maps lowercased dummy names to transforms; CachingComoponets clears it, so lookups never
        /// point into a replaced model.
        /// </summary>
        protected Dictionary<string, Transform> mDummyDictionary = new Dictionary<string, Transform>();

        /// <summary>
        /// Prefers the collider, then the renderer; with neither it returns a zero-size Bounds at
        /// the world origin.
        /// </summary>
        public Bounds bounds
        {
            get
            {
                if (cachedCollider)
                    return cachedCollider.bounds;
                else if (cachedRenderer)
                    return cachedRenderer.bounds;
                return new Bounds();
            }
        }

        public eEntityState nextState { get; protected set; }
        public List<Buff> buffs { get; protected set; }
        public List<Buff> passiveBuffs { get; protected set; }
        public List<UIGrid> buffGrids { get; set; }
        public List<GameObject> manualEffects { get; protected set; }

        /// <summary>
        /// The getter goes through virtual GetLevel, so a subclass override decides what is read,
        /// while the setter always writes mLevel.
        /// </summary>
        public virtual int level
        {
            get { return GetLevel(); }
            set { mLevel = value; }
        }

        public virtual string dataId
        {
            get { return string.Empty; }
        }

        public int hpMax
        {
            get { return mHPMax; }
            // Stores the new maximum without clamping hp, so listeners get the current hp with the
            // new max: lowering the max from 100 to 80 at hp 90 reports (90, 80) and leaves hp at
            // 90.
            set
            {
                mHPMax = value;

                if (null != onHPChanged)
                    onHPChanged(hp, mHPMax);

                if (null != stateMachine)
                    stateMachine.OnHPChanged();
            }
        }

        public int hp
        {
            get { return mHP; }
            set
            {
                // Equal values are ignored, and while dead only increases get through, so further
                // damage to a dead entity raises no events but a heal still lands. The test uses
                // the unclamped value: at hp 100 of 100, setting 120 passes, clamps back to 100
                // and still notifies.
                if ((isDead && value <= mHP) || (value == mHP) )
                    return;

                // Keeps hp within [0, hpMax]; with hpMax 100, setting 150 stores 100 and setting
                // -20 stores 0.
                mHP = Mathf.Clamp(value, 0, hpMax);

                if (null != onHPChanged)
                    onHPChanged(mHP, hpMax);

                if (null != stateMachine)
                    stateMachine.OnHPChanged();
            }
        }

        /// <summary>
        /// A NeverDie buff in either list keeps the entity alive at 0 hp, so the setters' dead
        /// guard does not block further changes then.
        /// </summary>
        public bool isDead { get { return (hp < 1 && !HasBuff(eSkillFunction.NeverDie) && !HasPassiveBuff(eSkillFunction.NeverDie)); } }

        /// <summary>
        /// Returns 0 when hpMax is 0 or less, avoiding a division by zero; hp 45 of 60 gives 0.75.
        /// </summary>
        public float hpRate { get { return hpMax > 0 ? (float)hp / (float)hpMax : 0f; } }

        public int apMax
        {
            get { return mAPMax; }
            set
            {
                mAPMax = value;

                if (null != onAPChanged)
                    onAPChanged(ap, mAPMax);

                if (null != stateMachine)
                    stateMachine.OnAPChanged();
            }
        }

        public int ap
        {
            get { return mAP; }
            set
            {
                // Same rules as the hp setter: equal values are skipped, only increases pass while
                // dead, and the stored value is clamped to [0, apMax].
                if ((isDead && value <= mAP) || (value == mAP))
                    return;

                mAP = Mathf.Clamp(value, 0, apMax);

                if (null != onAPChanged)
                    onAPChanged(mAP, apMax);

                if (null != stateMachine)
                    stateMachine.OnAPChanged();
            }
        }

        public bool isSpawned
        {
            // A local height of exactly 0 counts as spawned; any negative height does not.
            get { return !(cachedTransform.localPosition.y < 0f); }
        }

        /// <summary>
        /// These modifiers start at neutral values in Awake, are changed by ApplySkillFunction and
        /// are reset by UnapplySkillFunction.
        /// </summary>
        public float damageMultiplier { get; protected set; }
        public float normalDamageMultiplier { get; protected set; }
        public float healMultiplier { get; protected set; }
        public int attackPowerOverride { get; protected set; }
        public float attackPowerMultiplier { get; protected set; }
        public int attackPowerAddValue { get; protected set; }
        public float normalAttackDamageReflectionRate { get; protected set; }
        public float hpMultiplier { get; protected set; }
        public int hpAddValue { get; protected set; }
        public int passiveAddAttackPower { get; protected set; }
        public int passiveAddHP { get; protected set; }
        public float debuffMultiplier { get; protected set; }
        public int damageLimitValue { get; protected set; }

        public Entity targetEntity
        {
            get { return mTargetEntity; }
            set
            {
                if (mTargetEntity != value)
                {
                    mTargetEntity = value;
                }
            }
        }

        /// <summary>
        /// Creates the buff lists and neutral modifiers. damageLimitValue starts very high so the
        /// Min in AttackHit does not cut ordinary damage until a LimitDamage_P buff lowers it.
        /// </summary>
        protected virtual void Awake()
        {
            cachedTransform = transform;

            buffs = new List<Buff>();
            passiveBuffs = new List<Buff>();
            manualEffects = new List<GameObject>();

            damageMultiplier = 1.0f;
            normalDamageMultiplier = 1.0f;
            healMultiplier = 1.0f;
            attackPowerOverride = 0;
            attackPowerMultiplier = 1.0f;
            attackPowerAddValue = 0;
            normalAttackDamageReflectionRate = 0.0f;
            hpMultiplier = 1.0f;
            hpAddValue = 0;

            debuffMultiplier = 1.0f;
            damageLimitValue = 99999999;

            ResetPassiveStatus(true, true);
        }

        protected virtual void Start()
        {
        }

        /// <summary>
        /// Clears buffs without touching the UI, reverting each buffed modifier through
        /// UnapplySkillFunction first.
        /// </summary>
        protected virtual void OnDestroy()
        {
            RemoveBuffAll(false);
        }

        /// <summary>
        /// Clears the dummy cache first because its entries refer to the previous model. The
        /// renderer is chosen by preference: skinned mesh, then plain mesh, then any Renderer.
        /// </summary>
        protected void CachingComoponets(bool setAnimatorOption = true)
        {
            mDummyDictionary.Clear();
            cachedRenderer = goEntity.GetComponentInChildren<SkinnedMeshRenderer>();
            if (cachedRenderer == null) cachedRenderer = goEntity.GetComponentInChildren<MeshRenderer>();
            if (cachedRenderer == null) cachedRenderer = goEntity.GetComponentInChildren<Renderer>();

            // Passing true also finds an Animator on an inactive child.
            cachedAnimator = goEntity.GetComponentInChildren<Animator>(true);
            cachedCollider = goEntity.GetComponentInChildren<BoxCollider>();

            // Only an Animator with a controller gets update and culling modes, an
            // AnimationEventTrigger, and the static default enabled state.
            if (setAnimatorOption && cachedAnimator && cachedAnimator.runtimeAnimatorController != null)
            {
                // Outside Normal battle mode the animator steps in the physics loop; both branches
                // keep animating even when off screen.
                if (Battle.mode != eBattleMode.Normal)
                {
                    cachedAnimator.updateMode = AnimatorUpdateMode.AnimatePhysics;
                    cachedAnimator.cullingMode = AnimatorCullingMode.AlwaysAnimate;
                }
                else
                {
                    cachedAnimator.updateMode = AnimatorUpdateMode.Normal;
                    cachedAnimator.cullingMode = AnimatorCullingMode.AlwaysAnimate;
                }

                NGUITools.AddMissingComponent<AnimationEventTrigger>(cachedAnimator.gameObject);
                cachedAnimator.enabled = defalutAnimatorEnabled;
            }
        }

        /// <summary>
        /// DestroyImmediate removes the old model at once rather than at the end of the frame.
        /// cachedCollider is not cleared here; InstantiatePrefab reassigns it when it re-caches.
        /// </summary>
        protected void ResetEntityObject()
        {
            if (goEntity != null)
            {
                DestroyImmediate(goEntity);
                goEntity = null;
                cachedAnimator = null;
                cachedRenderer = null;
            }
        }

        public virtual void InstantiatePrefab(GameObject prefab)
        {
            // A null prefab leaves the current model and caches unchanged.
            if (prefab == null)
                return;

            ResetEntityObject();

            goEntity = Instantiate(prefab) as GameObject;

            Transform t = goEntity.transform;
            // Passing false keeps the prefab's local rotation and scale, and the zero position
            // then puts the model on the entity's origin.
            t.SetParent(cachedTransform, false);
            t.localPosition = Vector3.zero;

            CachingComoponets();
        }

        public virtual bool IsLoadedAllAssets()
        {
            return goEntity != null;
        }

        /// <summary>
        /// A zero offset returns the collider bounds as they are. Otherwise x and z grow by the
        /// offset and y stays: a 2×4×2 collider with offset 1 gives 3×4×3.
        /// </summary>
        public virtual Bounds GetBounds(float sizeOffset = 0.0f)
        {
            if (cachedCollider != null)
            {
                if (sizeOffset == 0)
                    return cachedCollider.bounds;
                else
                {
                    Vector3 size = cachedCollider.bounds.size;
                    size.x = size.x + sizeOffset;
                    size.z = size.z + sizeOffset;

                    // The widened box is centred on the entity's transform, not on the collider's
                    // own centre.
                    return new Bounds(cachedTransform.position, size);
                }
            }

            // With no collider a 1×1×1 box is used, widened the same way; offset 0.5 gives
            // 1.5×1×1.5.
            return new Bounds(cachedTransform.position, new Vector3(1 + sizeOffset, 1, 1 + sizeOffset));
        }

        /// <summary>
        /// Queries the active grid graph over the unwidened GetBounds area.
        /// </summary>
        public List<GraphNode> GetGraphNodes()
        {
            return AstarPath.active.astarData.gridGraph.GetNodesInArea(GetBounds());
        }

        /// <summary>
        /// Steps through the cached walkable nodes to hand out spread-out ground positions. The
        /// cursor is kept when resetCache rebuilds the list, and it is checked against the new
        /// count.
        /// </summary>
        public virtual Vector3 GetGroundPosNext(bool resetCache, int offset)
        {
            if (null == mGroundGraphNodes || resetCache)
            {
                // Only nodes with tag 0 are kept.
                mGroundGraphNodes = GetGraphNodes().Where(n => n.Tag == 0).ToList();
            }

            // With no tagged node under the entity, it returns the nearest graph node's position,
            // or the entity's own position if there is none.
            if (mGroundGraphNodes.Count == 0)
            {
                var node = AstarPath.active.astarData.gridGraph.GetNearest(cachedTransform.position);
                return null == node.node ? cachedTransform.position : (Vector3)node.node.position;
            }

            // The cursor wraps to 0 rather than by modulo: with 5 nodes, cursor 3 and offset 2 it
            // becomes 5, then 0, so node 0 is returned.
            mGroundGraphNodeIndex += offset;
            if (mGroundGraphNodeIndex >= mGroundGraphNodes.Count)
                mGroundGraphNodeIndex = 0;

            Vector3 ret = (Vector3)mGroundGraphNodes[mGroundGraphNodeIndex].position;

            return ret;
        }

        public virtual int GetLevel()
        {
            return mLevel;
        }

        public virtual int GetLevelMax()
        {
            return 0;
        }

        public virtual void ResetHPMax()
        {
        }


        public virtual int GetAttackPower()
        {
            return 0;
        }

        public virtual float GetAttackPowerSpecificMultiplier(Unit attacker)
        {
            return 1f;
        }

        /// <summary>
        /// Called from Awake with both flags, so passive bonuses start at zero before any
        /// SetPassiveStatus adds to them.
        /// </summary>
        public void ResetPassiveStatus(bool isAttackPower, bool isHP)
        {
            if (isAttackPower)
                passiveAddAttackPower = 0;
            if (isHP)
                passiveAddHP = 0;
        }

        /// <summary>
        /// Adds to the existing totals; call ResetPassiveStatus first to replace them instead of
        /// stacking.
        /// </summary>
        public void SetPassiveStatus(int addAttackPower, int addHP)
        {
            passiveAddAttackPower += addAttackPower;
            passiveAddHP += addHP;
        }

        /// <summary>
        /// Finds a model child by name, ignoring case, and caches the result. The search covers the
        /// transforms GetComponentsInChildren returns, including goEntity itself, and the first
        /// match wins.
        /// </summary>
        public Transform GetDummy(string dummyName, bool safeReturn = true)
        {
            dummyName = dummyName.ToLower(); //대소문자 구분하기엔 데이터 넣기 힘들다.

            Transform ret;
            if (!mDummyDictionary.TryGetValue(dummyName, out ret))
            {
                // The fallback to cachedTransform is cached too, so a later call for the same name
                // with safeReturn false still gets cachedTransform until the cache is cleared.
                ret = safeReturn ? cachedTransform : null;
                if (null != goEntity)
                {
                    Transform[] array = goEntity.GetComponentsInChildren<Transform>();
                    foreach (Transform t in array)
                    {
                        if (t.name.ToLower() == dummyName)
                        {
                            ret = t;
                            break;
                        }
                    }
                }

                // A null result is not cached, so a miss with safeReturn false searches again on
                // every call.
                if (null != ret)
                    mDummyDictionary.Add(dummyName, ret);
            }

            return ret;
        }

        /// <summary>
        /// The base version only re-initialises an already assigned stateMachine and sets state to
        /// None; fsmState is not read here.
        /// </summary>
        public virtual void SetFSM(eEntityFSM fsmState)
        {
            if (stateMachine != null)
            {
                stateMachine.Init(this);
                state = eEntityState.None;
            }
        }

        /// <summary>
        /// Only records nextState; the current state field is not changed here.
        /// </summary>
        public virtual void SetState(eEntityState state)
        {
            nextState = state;
        }

        /// <summary>
        /// Sets the current state to None after recording the target, then steps the machine at
        /// once, without the isInit check that DoFixedUpdate makes.
        /// </summary>
        public void SetStateForce(eEntityState state)
        {
            SetState(state);
            this.state = eEntityState.None;
            if (stateMachine != null)
                stateMachine.DoFixedUpdate();
        }

        /// <summary>
        /// The machine steps before buffs tick, so a buff that expires on this step still counts
        /// during this step's state logic.
        /// </summary>
        public virtual void DoFixedUpdate()
        {
            if (null != stateMachine && stateMachine.isInit)
                stateMachine.DoFixedUpdate();

            UpdateBuff();
        }

        public virtual void DoUpdate()
        {
        }

        /// <summary>
        /// Scales and truncates the damage, then caps it by the victim's limit: 250 at rate 0.5
        /// gives 125, which a limit of 100 cuts to 100. A null victim does nothing.
        /// </summary>
        public virtual void AttackHit(Entity victim, int damage, float applyRate, bool checkCritical = true, bool usingSkill = false)
        {
            if (null == victim)
                return;
            damage = (int)(damage * applyRate);
            damage = Mathf.Min(damage, victim.damageLimitValue);

            victim.Damage(this, damage);
        }

        /// <summary>
        /// AP absorbs damage first. At ap 30, a hit of 50 empties AP and removes 20 hp; a hit of
        /// exactly 30 drains AP to 0 and leaves hp untouched.
        /// </summary>
        public virtual void Damage(Entity attacker, int value, bool armorPointFirst = true)
        {
            if (armorPointFirst && ap > 0)
            {
                if (value > ap)
                {
                    value -= ap;
                    ap = 0;
                }
                else
                {
                    ap -= value;
                    return;
                }
            }

            hp = hp - value;
        }


        /// <summary>
        /// Functions not listed return false.
        /// </summary>
        public virtual bool IsApplicableSkillFunction(eSkillFunction function)
        {
            switch (function)
            {
                case eSkillFunction.HP_P:
                case eSkillFunction.HP_N:
                case eSkillFunction.HP_Override_P:
                case eSkillFunction.Heal_ApplyRate_P:
                case eSkillFunction.Heal_P:
                case eSkillFunction.Heal_N:
                case eSkillFunction.Heal_AttackPower_P:
                case eSkillFunction.Damage_ApplyRate_P:
                case eSkillFunction.DamageNormal_ApplyRate_P:
                case eSkillFunction.Damage_P:
                case eSkillFunction.Damage_N:
                case eSkillFunction.Damage_HPMax_P:
                case eSkillFunction.ReflectionNormalAttack:

                case eSkillFunction.Teleport:
                case eSkillFunction.RushForward:
                case eSkillFunction.RushLookCurveForward:

                case eSkillFunction.Debuff_ApplayRate_P:
                case eSkillFunction.Debuff_Clear:
                case eSkillFunction.Debuff_Prevention:
                case eSkillFunction.Debuff_Prevention_Provoke:
                case eSkillFunction.Debuff_Prevention_Faint:

                case eSkillFunction.Totem:
                case eSkillFunction.Chain:
                case eSkillFunction.LaserBurn:
                case eSkillFunction.PawnMaker:
                case eSkillFunction.Mark:
                case eSkillFunction.LimitDamage_P:
                case eSkillFunction.Kill:
                case eSkillFunction.AttackPower_P:
                case eSkillFunction.AttackPower_N:
                case eSkillFunction.AttackPower_Override_P:
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Resets one function's modifier to its neutral value. A true result tells ApplyBuff to
        /// replay the remaining buffs of that function; unlisted functions return false and change
        /// nothing.
        /// </summary>
        public virtual bool UnapplySkillFunction(eSkillFunction function, string stringValue)
        {
            bool ret = false;
            switch (function)
            {
                case eSkillFunction.AttackPower_P:
                    attackPowerMultiplier = 1.0f;
                    ret = true;
                    break;
                case eSkillFunction.AttackPower_N:
                    attackPowerAddValue = 0;
                    ret = true;
                    break;
                // Resets the override but leaves ret false, so ApplyBuff does not replay stored
                // AttackPower_Override_P buffs.
                case eSkillFunction.AttackPower_Override_P:
                    attackPowerOverride = 0;
                    break;
                case eSkillFunction.HP_P:
                    hpMultiplier = 1.0f;
                    ResetHPMax();
                    ret = true;
                    break;
                case eSkillFunction.HP_N:
                    hpAddValue = 0;
                    ResetHPMax();
                    ret = true;
                    break;
                case eSkillFunction.HP_Override_P:
                    ResetHPMax();
                    break;

                case eSkillFunction.Heal_ApplyRate_P:
                    healMultiplier = 1.0f;
                    ret = true;
                    break;
                case eSkillFunction.Damage_ApplyRate_P:
                    damageMultiplier = 1.0f;
                    ret = true;
                    break;
                case eSkillFunction.DamageNormal_ApplyRate_P:
                    normalDamageMultiplier = 1.0f;
                    ret = true;
                    break;

                case eSkillFunction.ReflectionNormalAttack:
                    normalAttackDamageReflectionRate = 0.0f;
                    ret = true;
                    break;

                case eSkillFunction.Debuff_ApplayRate_P:
                    debuffMultiplier = 1f;
                    ret = true;
                    break;
                case eSkillFunction.LimitDamage_P:
                    damageLimitValue = 99999999;
                    ret = true;
                    break;
            }

            return ret;
        }

        /// <summary>
        /// A coroutine so that rush functions can span several fixed steps; every other case
        /// finishes in its first MoveNext. Each _P modifier stacks by multiplying and each _N
        /// modifier by adding, which is why ApplyBuff resets before replaying.
        /// </summary>
        public virtual IEnumerator ApplySkillFunction(eSkillFunction function, float value, string stringValue,
            Entity caster, ActiveSkill skill, int actionIndex, int funcIndex)
        {
            switch (function)
            {
                // Two buffs of 0.2 give 1.2 × 1.2 = 1.44, not 1.4.
                case eSkillFunction.AttackPower_P:
                    attackPowerMultiplier *= (1f + value);
                    break;
                case eSkillFunction.AttackPower_N:
                    attackPowerAddValue += (int)value;
                    break;
                case eSkillFunction.AttackPower_Override_P:
                    // Taken from the caster's attack power, so 0.5 with a caster at 200 sets 100
                    // on this entity.
                    attackPowerOverride = (int)(caster.GetAttackPower() * value);
                    break;

                case eSkillFunction.HP_P:
                    hpMultiplier *= (1f + value);
                    ResetHPMax();
                    break;
				case eSkillFunction.HP_N:
					hpAddValue += (int)value;
					ResetHPMax();
					break;
				case eSkillFunction.HP_Override_P:
					// Sets this entity's maximum from the caster's maximum, then trims hp to the
					// new maximum, since the hpMax setter does not.
					hpMax = (int) (caster.hpMax*value);
                    if (hp > hpMax)
                        hp = hpMax;
                    break;

                case eSkillFunction.Heal_ApplyRate_P:
                    healMultiplier *= (1f + value);
                    break;
                case eSkillFunction.Heal_P:
                    {
                        // Percentage of this entity's own maximum: value 0.25 with hpMax 400 heals
                        // 100 before healMultiplier.
                        int healValue = (int)(hpMax * value);
                        Heal(healValue);
                    }
                    break;
				case eSkillFunction.Heal_N:
					Heal((int)value);
					break;
				case eSkillFunction.Heal_AttackPower_P:
					{
						int healValue = (int) (caster.GetAttackPower()*value);
						Heal(healValue);
					}
					break;

                case eSkillFunction.Damage_ApplyRate_P:
                    damageMultiplier *= (1f + value);
                    break;

                case eSkillFunction.DamageNormal_ApplyRate_P:
                    normalDamageMultiplier *= (1f + value);
                    break;

                case eSkillFunction.Damage_N:
                    // Routed through the caster's AttackHit so the victim's damage limit applies;
                    // the skill flag is passed as true.
                    caster.AttackHit(this, (int)value, 1.0f, true, true);
                    break;

                case eSkillFunction.Damage_P:
                    // Only Unit casters deal this damage, scaled by the caster's skill attack
                    // power and attack multiplier.
                    if (caster is Unit)
                    {
                        Unit unitCaster = caster as Unit;
                        caster.AttackHit(this, (int)(unitCaster.GetSkillAttackPower() * caster.attackPowerMultiplier * value), 1.0f, true, true);
                    }
                    break;

                case eSkillFunction.Damage_HPMax_P:
                    caster.AttackHit(this, (int)(caster.hpMax * value), 1.0f, true, true);
                    break;

                case eSkillFunction.Skill_ApplyRate_P:
                    break;

                case eSkillFunction.Bloody:
                    break;

                case eSkillFunction.ReflectionNormalAttack:
                    normalAttackDamageReflectionRate += value;
                    break;

                case eSkillFunction.MakeDecoy:
                    break;

                case eSkillFunction.MakePawn:
                    break;

                case eSkillFunction.Provoke:
                    break;

                case eSkillFunction.Teleport:
                    if (caster is Character)
                        ((Character)caster).Teleport(this);
                    break;

                case eSkillFunction.Invisible:
                    break;

                case eSkillFunction.Invincible:
                    break;

                case eSkillFunction.SiegeMode:
                    break;

                case eSkillFunction.RushForward:
                    if (caster is Unit)
                    {
                        // Steps the caster's Rush enumerator manually, waiting one fixed update
                        // per step, so this coroutine ends only when the rush does.
                        IEnumerator enumerator = ((Unit)caster).Rush(this, skill, function, value, false, false);
                        while (enumerator.MoveNext())
                            yield return Const.WAIT_FOR_FIXED_UPDATE;
                    }
                    break;

                case eSkillFunction.RushForwardBack:
                    break;

                case eSkillFunction.RushLookCurveForward:
                    if (caster is Unit)
                    {
                        IEnumerator enumerator = ((Unit)caster).Rush(this, skill, function, value, true, true);
                        while (enumerator.MoveNext())
                            yield return Const.WAIT_FOR_FIXED_UPDATE;
                    }
                    break;

                case eSkillFunction.Debuff_ApplayRate_P:
                    debuffMultiplier *= (1f + value);
                    break;
                case eSkillFunction.Debuff_Clear:
                    RemoveDebuffAll();
                    break;

                case eSkillFunction.Chain:
                    Chain(skill, actionIndex, funcIndex);
                    break;

                case eSkillFunction.LimitDamage_P:
                    // Keeps the stricter cap and stays within [1, 100000000]: with hpMax 5000,
                    // value 0.1 sets 500, and a later value of 0.2 gives min(1000, 500), which
                    // stays 500.
                    damageLimitValue = (int)Mathf.Clamp(Mathf.Min(hpMax * value, damageLimitValue), 1f, 100000000f);
                    break;

                case eSkillFunction.Kill:
                    // Writes mHP directly, bypassing the setter's guards and onHPChanged; only the
                    // state machine is told.
                    mHP = 0;

                    if (null != stateMachine)
                        stateMachine.OnHPChanged();
                    break;
            }
        }

        /// <summary>
        /// Coroutine that adds or refreshes a buff. Missing function data logs an error and adds
        /// nothing. Without a skill, the buff is stored but no effect is played and its function is
        /// not applied.
        /// </summary>
        public IEnumerator AddBuff(eSkillFunction function, float value, string stringValue, ActiveSkillData.BuffInfo buffData, ActiveSkill skill, int actionIndex, int funcIndex)
        {
            SkillFunctionData funcData = DataManager.GetSkillFuncData(function);
            if (null == funcData)
            {
                Debug.LogError("SkillFunctionData not found : " + function);
                yield break;
            }

            if (null == buffs)
                buffs = new List<Buff>();

            if (null != skill)
            {
                // Debuffs are refused outright by Debuff_Prevention, and Provoke or Faint by their
                // specific prevention buffs.
                if (skill.IsDebuff(this))
                {
                    if (HasBuff(eSkillFunction.Debuff_Prevention))
                        yield break;
                    else if (function == eSkillFunction.Provoke && HasBuff(eSkillFunction.Debuff_Prevention_Provoke))
                        yield break;
                    else if (function == eSkillFunction.Faint && HasBuff(eSkillFunction.Debuff_Prevention_Faint))
                        yield break;
                }

                switch (function)
                {
                    // These functions keep one instance per skill: the older instance is dropped
                    // without reverting anything and the new one is added below.
                    case eSkillFunction.Totem:
                    case eSkillFunction.Chain:
                    case eSkillFunction.LaserBurn:
                    case eSkillFunction.MakeDecoy:
                    case eSkillFunction.Teleport:
                    case eSkillFunction.MakePet:
                        buffs.RemoveAll(b => b.skill.id == skill.id && b.function == function);
                        break;
                    default:
                        Buff findBuff = buffs.Find(b => b.skill.id == skill.id && b.function == function);
                        if (null != findBuff)
                        {
                            // For the same skill and function, a lower level is ignored and an
                            // equal level only restarts the duration.
                            if (skill.level < findBuff.skill.level)
                                yield break;
                            else if (skill.level > findBuff.skill.level)
                            {
                                // A higher level removes the old buff before ApplyBuff, so the
                                // replay of that function rebuilds the modifier without it.
                                buffs.Remove(findBuff);
                                ApplyBuff(findBuff);
                            }
                            else
                            {
                                findBuff.remainDuration = buffData.duration;
                                yield break;
                            }
                        }
                        break;
                }
            }

            Buff buff = new Buff();
            buff.function = function;
            buff.value = value;
            buff.stringValue = stringValue;
            // Debuff durations are scaled: a 4 second debuff with debuffMultiplier 1.5 lasts 6
            // seconds.
            buff.remainDuration = (null != skill && skill.IsDebuff(this)) ? buffData.duration*debuffMultiplier : buffData.duration;
            buff.repeatTerm = buffData.repeatTerm;
            buff.remainRepeatTime = buff.repeatTerm;
            buff.skill = skill;
            buff.actionIndex = actionIndex;
            buff.funcIndex = funcIndex;

            // Host functions get their own ActiveSkillHost object beside this entity instead of
            // entering buffs, and require a non-null skill for the object's name.
            if (Buff.HasHost(buff.function))
            {
                GameObject go = new GameObject(string.Format("{0}_{1}", buff.function, buff.skill.owner.gameObject.name));
                go.transform.SetParent(cachedTransform.parent);
                go.transform.position = cachedTransform.position;
                go.transform.rotation = cachedTransform.rotation;
                ActiveSkillHost host = go.AddComponent<ActiveSkillHost>();
                host.Init(buff);
            }
            else
            {
                // The buff is listed before ApplyBuff runs, so the replay of its function includes
                // it.
                buffs.Add(buff);
                RefreshBuffUI();

                if (null != skill)
                {
                    GameObject slashGo = skill.PlayEffect(eEffectType.SkillBuff, actionIndex, funcIndex, this, true);
                    if (slashGo)
                        buff.effect = slashGo.transform;
                    // Only the newest effect stays visible; older buffs' effects are hidden and
                    // their references cleared.
                    if (null != buff.effect)
                    {
                        for (int i = 0; i < buffs.Count; ++i)
                        {
                            if (buffs[i] != buff && null != buffs[i].effect)
                            {
                                buffs[i].effect.gameObject.SetActive(false);
                                buffs[i].effect = null;
                            }
                        }
                    }
                    // When ApplyBuff has already replayed this function, the new buff's effect is
                    // part of that replay; otherwise the function is applied once here, directly.
                    if (!ApplyBuff(buff))
                    {
                        IEnumerator enumerator = ApplySkillFunction(function, value, stringValue, skill.owner, skill, actionIndex, funcIndex);
                        while (enumerator.MoveNext())
                            yield return Const.WAIT_FOR_FIXED_UPDATE;
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds one modifier from the list: with AttackPower_P buffs of 0.2 and 0.5, the
        /// multiplier resets to 1, then becomes 1.2, then 1.8. Each replay runs as a coroutine on
        /// CharacterManager and needs a non-null skill owner.
        /// </summary>
        protected virtual bool ApplyBuff(Buff buff)
        {
            bool ret = UnapplySkillFunction(buff.function, buff.stringValue);
            if (ret)
            {
                for (int i = 0; i < buffs.Count; ++i)
                {
                    if (buffs[i].function == buff.function)
                        CharacterManager.Instance.StartCoroutine(ApplySkillFunction(buffs[i].function, buffs[i].value, buffs[i].stringValue, buffs[i].skill.owner, buffs[i].skill, buffs[i].actionIndex, buffs[i].funcIndex));
                }
            }

            return ret;
        }

        public Buff GetBuff(eSkillFunction function)
        {
            // Returns the first matching buff, or null.
            return buffs.Find(buff => buff.function == function);
        }

        public Buff GetPassiveBuff(eSkillFunction function)
        {
            return passiveBuffs.Find(buff => buff.function == function);
        }

        public bool HasBuff(eSkillFunction function)
        {
            return null != GetBuff(function);
        }

        public bool HasPassiveBuff(eSkillFunction function)
        {
            return null != GetPassiveBuff(function);
        }

        /// <summary>
        /// The first pass re-applies each buff whose repeat timer fires, for periodic heals or
        /// damage, and plays its repeat effect.
        /// </summary>
        protected void UpdateBuff()
        {
            for (int i = 0; i < buffs.Count; ++i)
            {
                if (buffs[i].UpdateRepeatTime())
                {
                    buffs[i].skill.PlayEffect(eEffectType.SkillBuffRepeat, buffs[i].actionIndex, buffs[i].funcIndex, this, true);
                    CharacterManager.Instance.StartCoroutine(ApplySkillFunction(buffs[i].function, buffs[i].value, buffs[i].stringValue, buffs[i].skill.owner, buffs[i].skill, buffs[i].actionIndex, buffs[i].funcIndex));
                }
            }

            List<Buff> removeBuffs = new List<Buff>();
            // Expired buffs leave the list before ApplyBuff runs, so each rebuild counts only
            // survivors; stepping i back keeps the index in line after each removal.
            for (int i = 0; i < buffs.Count; ++i)
            {
                if (!buffs[i].UpdateDuration())
                {
                    removeBuffs.Add(buffs[i]);
                    buffs.Remove(buffs[i]);
                    --i;
                }
            }

            // The UI refreshes once, after every expired buff has been rebuilt away.
            if (removeBuffs.Count > 0)
            {
                for (int i = 0; i < removeBuffs.Count; ++i)
                    ApplyBuff(removeBuffs[i]);
                removeBuffs.Clear();

                RefreshBuffUI();
            }
        }

        /// <summary>
        /// Each modifier is reset once per distinct function rather than replayed, since the list
        /// is about to be emptied.
        /// </summary>
        public void RemoveBuffAll(bool refreshUI = true)
        {
            foreach(var g in buffs.GroupBy(b=>b.function))
            {
                UnapplySkillFunction(g.Key, null);
            }

            for (int i = 0; i < buffs.Count; ++i )
            {
                if( null != buffs[i].effect)
                    buffs[i].effect.gameObject.SetActive(false);
            }
            buffs.Clear();

            if( refreshUI )
                RefreshBuffUI();
        }

        /// <summary>
        /// Sets remaining time to zero instead of removing, leaving removal and modifier rebuilding
        /// to the duration pass in UpdateBuff.
        /// </summary>
        public void RemoveDebuffAll()
        {
            foreach (var g in buffs.GroupBy(b => b.skill))
            {
                if (g.Key.IsDebuff(this))
                {
                    foreach (Buff b in g)
                        b.remainDuration = 0f;
                }
            }
        }

        /// <summary>
        /// Marks every buff from this skill for expiry on the next UpdateBuff.
        /// </summary>
        public void RemoveBuffBySkill(ActiveSkill skill)
        {
            foreach (Buff b in buffs.Where(b => b.skill == skill))
                b.remainDuration = 0f;
        }

        public void RemoveBuffBySkill(ActiveSkill skill, eSkillFunction function)
        {
            foreach (Buff b in buffs.Where(b => b.skill == skill && b.function == function))
                b.remainDuration = 0f;
        }

        /// <summary>
        /// Shows one icon per group keyed by skill.id + skill.owner.side in every grid, ignoring
        /// buffs without a skill or owner. Existing children are reused, more are fetched from
        /// UIBattleBuffIcon.GetNextObject, and each icon shows the group's first buff as positive
        /// unless the skill is a debuff here.
        /// </summary>
        public void RefreshBuffUI()
        {
            if (null != buffGrids)
            {
                var group = buffs.Where(b => b.skill != null && b.skill.owner != null).GroupBy(b => b.skill.id + b.skill.owner.side);

                for (int j = 0; j < buffGrids.Count; ++j)
                {
                    UIGrid grid = buffGrids[j];
                    List<Transform> childList = grid.GetChildList();

                    int i = 0;
                    foreach (var g in group)
                    {
                        GameObject go = null;
                        if (i < childList.Count)
                            go = childList[i].gameObject;
                        else
                            go = UIBattleBuffIcon.GetNextObject(grid.transform);

                        if (null != go)
                        {
                            go.SetActive(true);
                            UIBattleBuffIcon icon = go.GetComponent<UIBattleBuffIcon>();
                            if (null != icon)
                            {
                                Buff b = g.First();
                                icon.Init(b.skill.id, !b.skill.IsDebuff(this));
                            }
                        }
                        ++i;
                    }

                    // Hides children left over from a longer previous list.
                    for (; i < childList.Count; ++i)
                        childList[i].gameObject.SetActive(false);

                    grid.repositionNow = true;
                }

            }
        }

        /// <summary>
        /// Scales and truncates the amount, for example 100 × 1.5 = 150, then adds it through the
        /// hp setter, so it is clamped to hpMax and may raise a dead entity's hp.
        /// </summary>
        public void Heal(int value)
        {
            int applyValue = (int)(value * healMultiplier);
            hp += applyValue;

			// The HUD shows the scaled amount, even when clamping added less, and is only shown
			// when a UIRoot exists.
			if (UIRoot.list.Count > 0)
            	UITargetFollow.Show<UIBattleInfoHUD>(cachedTransform, this, UIBattleInfoHUD.LabelType.Heal, applyValue.ToString());
        }

        /// <summary>
        /// The owner's own call attaches a ChainEffectAttacher to its Chain buff effect, anchored
        /// at its FX_POINT_00 dummy. Targets then register with that attacher, so a target
        /// processed before the owner finds none and is not added.
        /// </summary>
        protected void Chain(ActiveSkill skill, int actionIndex, int funcIndex)
        {
            if (skill.owner == this)
            {
                Buff b = GetBuff(eSkillFunction.Chain);
                if (null != b && b.effect)
                {
                    ChainEffectAttacher attacher = NGUITools.AddMissingComponent<ChainEffectAttacher>(b.effect.gameObject);
                    attacher.Init(skill.owner, skill.owner.GetDummy("FX_POINT_00", true));
                }
            }
            else
            {
                Buff b = skill.owner.GetBuff(eSkillFunction.Chain);
                if (null != b && b.effect)
                {
                    ChainEffectAttacher attacher = b.effect.GetComponent<ChainEffectAttacher>();
                    if (attacher)
                        attacher.AddTarget(this);
                }
            }
        }
    }
}
