/*
 * Runs one data-driven active skill: a list of actions, each holding functions, scaled by a
 * clamped level. Setting level fills a values table by linear interpolation, and InvokeFunction
 * reads it when it applies a function. Invoke starts the cooldown and animation, then
 * InvokeActions picks targets for each action and runs InvokeFunctions on each target as parallel
 * coroutines on CharacterManager. InvokeFunctions plays the prepare, caster, shot and area
 * effects, waits on animation events, and steps each InvokeFunction enumerator once per fixed
 * update; actions tied to a function type run in a looping InvokeWhileActions coroutine that is
 * stopped once those functions finish. Effects are keyed by skill id, effect type, action index
 * and function index, which is the key pattern PreloadEffects registers. Static helpers build
 * localized names and level-specific descriptions.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DarkTonic.MasterAudio;
using UnityEngine;

namespace TalvoVia
{
    public class ActiveSkill
    {
        /// <summary>
        /// Backing value for level; the level setter keeps it between 1 and the max level.
        /// </summary>
        protected int mLevel;
        /// <summary>
        /// Indexed as values[actionIndex][funcIndex], matching data.actions and their functions. It
        /// is rebuilt on every level assignment, so it stays null until a level is set.
        /// </summary>
        public float[][] values;

        /// <summary>
        /// The other flags start at their defaults, so distance checks are off unless a caller
        /// enables them.
        /// </summary>
        public ActiveSkill()
        {
            showLabel = true;

            validAttackDistanceMultiplier = 1.0f;
        }

        //----------------------------------------------
        // Properties
        //----------------------------------------------
        public ActiveSkillData data { get; protected set; }
        public Hero owner { get; protected set; }
        /// <summary>
        /// The parameterless Invoke sets this to totalCooldownTime, and DoFixedUpdate counts it
        /// down to 0.
        /// </summary>
        public float remainCooldownTime { get; set; }
        /// <summary>
        /// Stays true from the start of either Invoke overload until its final step.
        /// </summary>
        public bool isInvoking { get; set; }
        public int invokeCount { get; set; }
        public ActiveSkill linkedSkill { get; set; }
        public bool showLabel { get; set; }
        public bool checkOwnerAddDistance { get; set; }
        public bool checkValidAttackDistance { get; set; }
        public float validAttackDistanceMultiplier { get; set; }
        /// <summary>
        /// Set only by the three-argument Invoke and reset to null when it ends; while it is
        /// non-null, InvokeActions does not turn the owner toward the first target.
        /// </summary>
        public Transform startDummy { get; set; }
        public float applyRate { get; set; }
        /// <summary>
        /// Passed to every GetTargets(action) call. Only the three-argument Invoke assigns it, and
        /// neither Invoke clears it.
        /// </summary>
        public List<Entity> exceptTargets { get; set; }
        /// <summary>
        /// Created anew for each InvokeActions run and filled with the targets of every action
        /// executed so far. CheckActionCondition reads it for LastTargets conditions.
        /// </summary>
        public List<Entity> appliedActionTargets { get; set; }
        /// <summary>
        /// When set, it picks the effect folder in PreloadEffects in place of the owner's dataId.
        /// </summary>
        public string heroId { get; protected set; }

        public string id
        {
            get { return data.id; }
        }

        public virtual string name
        {
            // Ids that start with "Magic" are used as the localization key directly; any other id
            // gets the "Active_" prefix, e.g. "Knight_1" becomes "Active_Knight_1".
            get { return Localization.GetText(id.StartsWith("Magic") ? id : "Active_" + id); }
        }

        public float rageCost
        {
            // Base cost minus the upgrade reduction for the current level, never below 0: cost 30
            // with reduction 5 gives 25, and with reduction 40 gives 0.
            get { return Mathf.Max(data.rageCost - DataManager.GetHeroSkillUpgradeData(level).rageCostReduction, 0); }
        }

        public float totalCooldownTime
        {
            get
            {
                // With an owner the result is cooldown times multiplier plus the add value,
                // floored at 0; e.g. 10 × 0.8 + (−1) = 7. Without an owner the raw data cooldown
                // is used.
                return owner != null ? Mathf.Max(data.cooldown*owner.cooldownTimeMultoplier + owner.cooldownTimeAddValue, 0) : data.cooldown;
            }
        }

        public virtual int level
        {
            get { return mLevel; }
            set
            {
                // Reads id, so data must already be set. Magic skills take their max from the
                // magic definitions, others from the upgrade info table. A value of 0 becomes 1
                // and 25 with max 20 becomes 20, and values is then recomputed for the clamped
                // level.
                var maxLevel = id.StartsWith("Magic") ? DataManager.magicData[0].magicDefs.Length : DataManager.activeSkillUpgradeInfoData.Length;
                mLevel = Mathf.Clamp(value, 1, maxLevel);
                values = CalcValues(data, mLevel, maxLevel);
            }
        }

        //----------------------------------------------
        // Initialize
        //----------------------------------------------
        public bool Init(string id, int level, Hero hero, string heroId = null)
        {
            // Data is assigned before level because the level setter depends on it. On a missing
            // id this returns false and owner and heroId stay unset.
            data = DataManager.GetActiveSkillData(id);
            if (data == null) return false;
            this.level = level;
            owner = hero;
            this.heroId = heroId;
            return true;
        }

        public void PreloadEffects()
        {
            // Uses the same key as PlayEffect (skill id + effect key + action index + function
            // index), so each effect entry becomes playable. The folder depends on the prefab
            // name: "Buff_" uses the hero common folder, "M_" uses the magic common folder, and
            // anything else uses the hero's own folder.
            if (data == null) return;
            for (var actionIndex = 0; actionIndex < data.actions.Count; actionIndex++)
            {
                for (var funcIndex = 0; funcIndex < data.actions[actionIndex].functions.Count; funcIndex++)
                {
                    foreach (var pair in data.actions[actionIndex].functions[funcIndex].effectDictionary)
                    {
                        if (pair.Value.StartsWith("Buff_"))
                            EffectPool.Preload(data.id + pair.Key + actionIndex + funcIndex, "fx/hero/common", pair.Value);
                        else if (pair.Value.StartsWith("M_"))
                            EffectPool.Preload(data.id + pair.Key + actionIndex + funcIndex, "fx/magic/common", pair.Value);
						else
                        {
                            string name;
                            // Falls back to owner.dataId, so an owner is needed when heroId is
                            // empty.
                            if (string.IsNullOrEmpty(heroId))
                                name = owner.dataId.ToLower();
                            else
                                name = heroId.ToLower();

                            EffectPool.Preload(data.id + pair.Key + actionIndex + funcIndex, "fx/hero/" + name, pair.Value);
                        }
                    }
                }
            }
        }

        //----------------------------------------------
        // Play Effect
        //----------------------------------------------

        public GameObject PlayEffect(eEffectType effectType, int actionIndex, int funcIndex, Entity target, bool isTargetFollow = true)
        {
            // Returns null when there is no target or the pool yields nothing for the key.
            if (target != null)
            {
                var effectGo = EffectPool.Play(data.id + effectType + actionIndex + funcIndex, target.cachedTransform.position);
                if (effectGo)
                {
                    var particles = effectGo.GetComponentsInChildren<ParticleSystem>();
                    // Only effects with particle systems get the loop, auto-destruct and attacher
                    // setup; any other effect is returned unattached.
                    if (particles.Length > 0)
                    {
                        // One-shot types get looping turned off and a deactivate-only
                        // auto-destruct, so the pooled object goes inactive rather than being
                        // destroyed. The four listed types keep looping; InvokeFunctions
                        // deactivates SkillPrepare and SkillShot itself.
                        if (effectType != eEffectType.SkillBuff &&
                            effectType != eEffectType.SkillCasterLoop &&
                            effectType != eEffectType.SkillPrepare &&
                            effectType != eEffectType.SkillShot)
                        {
                            foreach (var particle in particles)
                            {
                                var main = particle.main;
                                main.loop = false;
                            }

                            var emitAutoDestruct = effectGo.AddMissingComponent<EffectAutoDestruct>();
                            emitAutoDestruct.OnlyDeactivate = true;
                        }

                        // An EffectAttacher already on the effect decides follow itself and
                        // overrides isTargetFollow. Otherwise one is added that uses the argument.
                        var emitAttacher = effectGo.GetComponent<EffectAttacher>();
                        var follow = isTargetFollow;
                        if (emitAttacher)
                            follow = emitAttacher.follow;

                        if (emitAttacher == null)
                            emitAttacher = effectGo.AddComponent<EffectAttacher>();

                        emitAttacher.Init(target, follow);
                    }

                    return effectGo;
                }
            }

            return null;
        }

        public GameObject PlayEffect(eEffectType effectType, eSkillFunction function, Entity target, bool isTargetFollow = true)
        {
            // Plays the first function of the given type, searching actions in order and then
            // functions in order. Returns null if there is none.
            for (var actionIndex = 0; actionIndex < data.actions.Count; actionIndex++)
            {
                for (var funcIndex = 0; funcIndex < data.actions[actionIndex].functions.Count; funcIndex++)
                {
                    if (data.actions[actionIndex].functions[funcIndex].type == function)
                        return PlayEffect(effectType, actionIndex, funcIndex, target, isTargetFollow);
                }
            }
            return null;
        }

        //---------------------------------------------

        protected static float[][] CalcValues(ActiveSkillData data, int level, int maxLevel)
        {
            // Jagged table shaped like actions × functions. Each entry is valueMin + (valueMax −
            // valueMin)/(maxLevel − 1)·(level − 1). With min 10, max 48, maxLevel 20 and level 5:
            // 10 + 38/19·4 = 18. Level 1 gives min and maxLevel gives max.
            var values = new float[data.actions.Count][];
            for (var i = 0; i < data.actions.Count; i++)
            {
                values[i] = new float[data.actions[i].functions.Count];
                for (var j = 0; j < data.actions[i].functions.Count; j++)
                {
                    var valueMin = data.actions[i].functions[j].valueMin;
                    var valueMax = data.actions[i].functions[j].valueMax;
                    values[i][j] = valueMin + (valueMax - valueMin)/(maxLevel - 1)*(level - 1);
                }
            }
            return values;
        }

        public static string GetName(string heroDataId)
        {
            return Localization.GetText(string.Format("Active_{0}", heroDataId));
        }

        public static string GetDescription(string heroDataId, int skillLevel)
        {
            // Prefix match, so every skill data whose id starts with heroDataId contributes. The
            // level is capped at the max but not raised to 1.
            var skillArray = DataManager.activeSkillData.Where(s => s.id.StartsWith(heroDataId)).ToArray();
            var descBuilder = new System.Text.StringBuilder();
            for (var i = 0; i < skillArray.Length; i++)
            {
                var data = skillArray[i];
                var maxLevel = DataManager.activeSkillUpgradeInfoData.Length;
                var values = CalcValues(data, Mathf.Min(skillLevel, maxLevel), maxLevel);
                var count = 0;
                for (var actionIndex = 0; actionIndex < data.actions.Count; actionIndex++)
                {
                    for (var funcIndex = 0; funcIndex < data.actions[actionIndex].functions.Count; funcIndex++)
                    {
                        var duration = data.actions[actionIndex].functions[funcIndex].buffInfo != null ? data.actions[actionIndex].functions[funcIndex].buffInfo.duration : 0;
                        // n counts functions across all actions of one skill, so the keys run
                        // Active_{id}_0, _1, and so on.
                        var descKey = string.Format("Active_{0}_{1}", data.id, count++);
                        // "[Value]%" must be replaced before "[Value]". A value of 0.25 gives
                        // "25%", whereas the plain replacement first would give "0%". Values are
                        // shown as absolute numbers with no decimals, and "[BuffDuration]" becomes
                        // 0 when there is no buff info.
                        var value = Localization.GetText(descKey)
                            .Replace("[Value]%", string.Format("{0:F0}%", Mathf.Abs(values[actionIndex][funcIndex]*100)))
                            .Replace("[Value]", string.Format("{0:F0}", Mathf.Abs(values[actionIndex][funcIndex])))
                            .Replace("[BuffDuration]", string.Format("{0:F0}", duration));
                        // Text that equals its own key is left out.
                        if (descKey != value)
                            descBuilder.AppendFormat("{0} ", value);
                    }
                }
            }
            return descBuilder.ToString();
        }

        public static string GetMagicDescription(string id, int skillLevel)
        {
            // Same as GetDescription, but the keys have no "Active_" prefix and the max level
            // comes from the first magic data's definitions.
            var skillArray = DataManager.activeSkillData.Where(s => s.id.StartsWith(id)).ToArray();
            var descBuilder = new System.Text.StringBuilder();
            for (var i = 0; i < skillArray.Length; i++)
            {
                var data = skillArray[i];
                var maxLevel = DataManager.magicData[0].magicDefs.Length;
                var values = CalcValues(data, Mathf.Min(skillLevel, maxLevel), maxLevel);
                var count = 0;
                for (var actionIndex = 0; actionIndex < data.actions.Count; actionIndex++)
                {
                    for (var funcIndex = 0; funcIndex < data.actions[actionIndex].functions.Count; funcIndex++)
                    {
                        var duration = data.actions[actionIndex].functions[funcIndex].buffInfo != null ? data.actions[actionIndex].functions[funcIndex].buffInfo.duration : 0;
                        var descKey = string.Format("{0}_{1}", data.id, count++);
						var value = Localization.GetText(descKey)
                            .Replace("[Value]%", string.Format("{0:F0}%", Mathf.Abs(values[actionIndex][funcIndex]*100)))
                            .Replace("[Value]", string.Format("{0:F0}", Mathf.Abs(values[actionIndex][funcIndex])))
                            .Replace("[BuffDuration]", string.Format("{0:F0}", duration));
						if (descKey != value)
                            descBuilder.AppendFormat("{0} ", value);
                    }
                }
            }
            return descBuilder.ToString();
        }

        //----------------------------------------------
        // Update & Invoke
        //----------------------------------------------
        public void DoFixedUpdate()
        {
            // Ticks only while positive and clamps at 0; e.g. 0.01 remaining with a 0.02 step ends
            // at 0.
            if (remainCooldownTime > 0)
            {
                remainCooldownTime -= GameTime.fixedDeltaTime;
                if (remainCooldownTime < 0)
                    remainCooldownTime = 0;
            }
        }

        public IEnumerator Invoke()
        {
            // The cooldown starts when the cast begins, so it runs down during the cast. Resetting
            // skillEventIndex makes InvokeFunctions wait for the first animation event of this
            // cast.
            isInvoking = true;
            remainCooldownTime = totalCooldownTime;
            invokeCount++;
            startDummy = null;
            applyRate = 1.0f;
            owner.skillEventIndex = 0;

            // One fixed update passes before the sound and the animator trigger.
            yield return Const.WAIT_FOR_FIXED_UPDATE;

            MasterAudio.PlaySound(string.Format("{0}_{1}", data.id, eSoundType.ActiveSkill));

            if (owner.cachedAnimator)
                owner.cachedAnimator.SetTrigger("SkillTrigger");

            yield return CharacterManager.Instance.StartCoroutine(InvokeActions());

            if (owner.cachedAnimator)
            {
                // After the actions end, the skill stays invoking while layer 0 is still in a
                // state tagged as skill.
                while (owner.cachedAnimator.GetCurrentAnimatorStateInfo(0).tagHash == Const.ANIMATOR_HASH_TAG_SKILL)
                {
                    yield return Const.WAIT_FOR_FIXED_UPDATE;
                }
            }

            startDummy = null;
            applyRate = 1.0f;
            isInvoking = false;
        }

        /// <summary>
        /// Secondary invocation from a given start transform: no cooldown, invokeCount, sound or
        /// animation. After the actions it waits a fixed 0.2 seconds.
        /// </summary>
        public IEnumerator Invoke(Transform start, float applyRate, List<Entity> exceptTargets)
        {
            isInvoking = true;
            startDummy = start;
            this.applyRate = applyRate;
            this.exceptTargets = exceptTargets;
            owner.skillEventIndex = 0;

            yield return CharacterManager.Instance.StartCoroutine(InvokeActions());

            yield return CharacterManager.Instance.StartCoroutine(Util.WaitForFixedUpdateTime(0.2f));

            startDummy = null;
            this.applyRate = 1.0f;
            isInvoking = false;
        }

        private IEnumerator InvokeActions()
        {
            // The HUD label is shown only when at least one UIRoot exists.
            if (showLabel && UIRoot.list.Count > 0)
                UITargetFollow.Show<UIBattleInfoHUD>(owner.cachedTransform, owner, UIBattleInfoHUD.LabelType.Skill, string.Format("{0} {1}", name, level.ToString()));

            appliedActionTargets = new List<Entity>();
            var firstLook = true;
            for (var i = 0; i < data.actions.Count; i++)
            {
                var action = data.actions[i];
                // While-actions are skipped here; they run only through InvokeWhileActions when
                // their function type executes.
                if (action.whileFunction != eSkillFunction.NONE)
                    continue;

                // Pass skips this action and Break ends every remaining action; any other result
                // runs it.
                switch (CheckActionCondition(action))
                {
                    case eActionConditionFailed.Pass:
                        continue;

                    case eActionConditionFailed.Break:
                        yield break;
                }

                var targets = GetTargets(action);
                // An action with no targets is skipped unless it targets CasterSelf. Even then an
                // empty list starts no function coroutines.
                if (action.target != eSkillTarget.CasterSelf && targets.Count == 0)
                    continue;

                appliedActionTargets.AddRange(targets);

                if (firstLook && targets.Count > 0)
                {
                    // The owner turns once per cast, toward the first target that is not itself.
                    // This happens only with no start dummy, a first function that is not
                    // Transform, a target kind not named "Caster…", and a skill id not starting
                    // with "Aid".
                    if (targets[0] != owner && startDummy == null && action.functions[0].type != eSkillFunction.Transform &&
                        !action.target.ToString().StartsWith("Caster") && !id.StartsWith("Aid"))
                    {
                        firstLook = false;
                        if (owner != null && targets[0] != null)
                            owner.cachedTransform.LookAt(targets[0].cachedTransform);
                    }
                }

                // Functions run on all targets in parallel, and the next action begins only after
                // every one of them has finished.
                var funcCoroutines = new Coroutine[targets.Count];
                for (var j = 0; j < targets.Count; j++)
                    funcCoroutines[j] = CharacterManager.Instance.StartCoroutine(InvokeFunctions(i, action, targets[j]));

                for (var j = 0; j < funcCoroutines.Length; j++)
                    yield return funcCoroutines[j];
            }
        }

        protected eActionConditionFailed CheckActionCondition(ActiveSkillData.Action actionData)
        {
            // Only a LastTargets + Death pair can return None. It does so when every earlier
            // target is dead, which also holds for an empty list. Any other case returns the
            // configured conditionFailed.
            List<Entity> targets = null;
            if (actionData.conditionTarget == eActionConditionTarget.LastTargets)
                targets = appliedActionTargets;

            if (targets != null && actionData.condition == eActionCondition.Death)
            {
                if (targets.All(target => target.isDead))
                    return eActionConditionFailed.None;
            }

            return actionData.conditionFailed;
        }

        private IEnumerator InvokeFunctions(int actionIndex, ActiveSkillData.Action actionData, Entity target)
        {
            // Declared outside the function loop, so area targets found by one function are reused
            // by later functions that have no area info.
            List<Entity> areaTargets = null;
            var enumerators = new List<IEnumerator>();
            for (var funcIndex = 0; funcIndex < actionData.functions.Count; funcIndex++)
            {
                var prepareEffect = PlayEffect(eEffectType.SkillPrepare, actionIndex, funcIndex, owner);

                if (prepareEffect)
                    owner.manualEffects.Add(prepareEffect);

                // Waits for skillEventIndex to change, once per function, but only while the owner
                // is in Skill state, the override controller's "Skill" clip has more events than
                // the current index, and the "SkillLoop" slot's clip is named "SkillLoop".
                if (owner.cachedAnimator && owner.state == eEntityState.Skill)
                {
                    var aoc = owner.cachedAnimator.runtimeAnimatorController as AnimatorOverrideController;
                    if (aoc && aoc["Skill"].events.Length > owner.skillEventIndex && aoc["SkillLoop"].name == "SkillLoop")
                    {
                        var currentSkillEventIndex = owner.skillEventIndex; 
                        while (owner.skillEventIndex == currentSkillEventIndex)
                        {
                            yield return Const.WAIT_FOR_FIXED_UPDATE;
                        }
                    }
                }

                // The prepare effect is removed from manualEffects and hidden once the wait ends.
                if (prepareEffect)
                {
                    owner.manualEffects.Remove(prepareEffect);
                    prepareEffect.SetActive(false);
                }

                var function = actionData.functions[funcIndex];
                PlayEffect(eEffectType.SkillCaster, actionIndex, funcIndex, owner);

                // The projectile moves speed·15·fixedDeltaTime per fixed update; speed 2 at 0.02
                // gives 0.6 units. It stops within 0.1 units of the end point or once inside the
                // target's bounds. Only the FX_DAM dummy position is re-read on each step.
                if (function.shotInfo != null)
                {
                    var projectile = PlayEffect(eEffectType.SkillShot, actionIndex, funcIndex, owner, false);
                    if (projectile != null)
                    {
                        owner.manualEffects.Add(projectile);

                        var projTransform = projectile.transform;
                        var endDummy = target.GetDummy("FX_DAM");
                        var endPosition = endDummy != null ? endDummy.position : target.cachedTransform.position;
                        var bounds = target.bounds;
                        var step = function.shotInfo.speed*15*GameTime.fixedDeltaTime;
                        while (Vector3.Distance(projTransform.position, endPosition) > 0.1f)
                        {
                            bounds = target.bounds;
                            if (bounds.Contains(projTransform.position))
                                break;

                            if (endDummy != null)
                                endPosition = endDummy.position;

                            projTransform.LookAt(endPosition);
                            projTransform.position = Vector3.MoveTowards(projTransform.position, endPosition, step);

                            yield return Const.WAIT_FOR_FIXED_UPDATE;
                        }

                        owner.manualEffects.Remove(projectile);
                        projectile.SetActive(false);
                    }
                }

                if (function.areaInfo != null)
                {
                    var areaInfo = function.areaInfo;

                    PlayEffect(eEffectType.SkillArea, actionIndex, funcIndex, target, false);

                    // Candidates come from the owner's query for the area's target kind and range,
                    // and are then filtered on the XZ plane around the target.
                    areaTargets = owner.GetTargets(areaInfo.target, eSkillTargetFilter.None, eSkillTargetOrder.None, areaInfo.rangeType, null, false);
                    var center = new Vector2(target.cachedTransform.position.x, target.cachedTransform.position.z);
                    // Box centred on the target, aligned with its right and forward axes, with
                    // half-extents of size/2.
                    if (areaInfo.form == eSkillAreaForm.Square)
                    {
                        var right = new Vector2(target.cachedTransform.right.x, target.cachedTransform.right.z);
                        var forward = new Vector2(target.cachedTransform.forward.x, target.cachedTransform.forward.z);
                        var shape = new Dest.Math.Box2(center, right, forward, areaInfo.size * 0.5f);
                        areaTargets = areaTargets.Where(t => shape.Contains(new Vector2(t.cachedTransform.position.x, t.cachedTransform.position.z))).ToList();
                    }
                    else if (areaInfo.form == eSkillAreaForm.Square2)
                    {
                        // The centre moves forward by size.y/2 + 0.5. With size.y 4 it moves 2.5,
                        // so the box covers 0.5 to 4.5 units ahead of the target.
                        var v3 = target.cachedTransform.rotation * new Vector3(0, 0, areaInfo.size.y * 0.5f + 0.5f);
                        center += new Vector2(v3.x, v3.z);
                        var right = new Vector2(target.cachedTransform.right.x, target.cachedTransform.right.z);
                        var forward = new Vector2(target.cachedTransform.forward.x, target.cachedTransform.forward.z);
                        var shape = new Dest.Math.Box2(center, right, forward, areaInfo.size * 0.5f);
                        areaTargets = areaTargets.Where(t => shape.Contains(new Vector2(t.cachedTransform.position.x, t.cachedTransform.position.z))).ToList();
                    }
                    else if (areaInfo.form == eSkillAreaForm.Circle)
                    {
                        // Circle of radius size.x around the target.
                        var shape = new Dest.Math.Circle2(center, areaInfo.size.x);
                        areaTargets = areaTargets.Where(t => shape.Contains(new Vector2(t.cachedTransform.position.x, t.cachedTransform.position.z))).ToList();
                    }
                    else if (areaInfo.form == eSkillAreaForm.Triangle)
                    {
                        // The apex is at the target; the base is size.y ahead and size.x wide.
                        var pos = target.cachedTransform.position + target.cachedTransform.rotation * new Vector3(areaInfo.size.x * -0.5f, 0, areaInfo.size.y);
                        var pos2 = target.cachedTransform.position + target.cachedTransform.rotation * new Vector3(areaInfo.size.x * 0.5f, 0, areaInfo.size.y);
                        var shape = new Dest.Math.Triangle2(center, new Vector2(pos.x, pos.z), new Vector2(pos2.x, pos2.z));
                        areaTargets = areaTargets.Where(t => shape.Contains(new Vector2(t.cachedTransform.position.x, t.cachedTransform.position.z))).ToList();
                    }
                }

                var finishCount = 0;
                Coroutine whileActionCoroutine = null;
                // Only the first function starts while-actions, namely those whose whileFunction
                // equals this function's type.
                if (funcIndex == 0)
                {
                    var whileActions = data.actions.FindAll(a => a.whileFunction == function.type);
                    if (whileActions.Count > 0)
                        whileActionCoroutine = CharacterManager.Instance.StartCoroutine(InvokeWhileActions(whileActions));
                }

                if (areaTargets != null)
                {
                    // Each finishing target increments finishCount, and the drain loop decrements
                    // it when it removes that enumerator. With two targets, the first finish goes
                    // 1 (not ≥ 2) and then back to 0 with one left; the last finish reaches 1 ≥ 1
                    // and stops the while-actions.
                    areaTargets.ForEach(t => enumerators.Add(InvokeFunction(actionIndex, funcIndex, function, t, () =>
                    {
                        if (whileActionCoroutine != null)
                        {
                            finishCount++;
                            if(finishCount >= enumerators.Count)
                            {
                                CharacterManager.Instance.StopCoroutine(whileActionCoroutine);
                                whileActionCoroutine = null;
                            }
                        }
                    })));
                    // With no area targets the while-actions stop at once.
                    if (areaTargets.Count == 0 && whileActionCoroutine != null)
                    {
                        CharacterManager.Instance.StopCoroutine(whileActionCoroutine);
                        whileActionCoroutine = null;
                    }
                }
                else enumerators.Add(InvokeFunction(actionIndex, funcIndex, function, target, () =>
                {
                    if (whileActionCoroutine != null)
                    {
                        finishCount++;
                        CharacterManager.Instance.StopCoroutine(whileActionCoroutine);
                        whileActionCoroutine = null;
                    }
                }));

                // Each enumerator advances once per fixed update, and i-- keeps the index correct
                // after a removal. The next function starts only after all have ended.
                while (enumerators.Count > 0)
                {
                    for (var i = 0; i < enumerators.Count; i++)
                    {
                        if (!enumerators[i].MoveNext())
                        {
                            enumerators.RemoveAt(i--);
                            if (whileActionCoroutine != null)
                                finishCount--;
                        }
                    }
                    yield return Const.WAIT_FOR_FIXED_UPDATE;
                }

                // Checked after each function; remaining functions are dropped if the owner died,
                // fainted or was knocked back.
                if (owner.isDead || owner.faint || owner.knockBack)
                    yield break;
            }
        }

        private IEnumerator InvokeFunction(int actionIndex, int funcIndex, ActiveSkillData.Function functionData, Entity target, System.Action callback)
        {
            PlayEffect(eEffectType.SkillTarget, actionIndex, funcIndex, target);

            IEnumerator enumerator = null;
            if (target.IsApplicableSkillFunction(functionData.type))
            {
                // The level value is scaled by the owner's effect multiplier. Buff info selects
                // AddBuff; without it the function is applied directly.
                var value = values[actionIndex][funcIndex]*owner.skillEffectMultoplier;
                if (functionData.buffInfo != null)
                {
                    enumerator = target.AddBuff(functionData.type, value, functionData.stringValue, functionData.buffInfo, this, actionIndex, funcIndex);
                }
                else
                {
                    enumerator = target.ApplySkillFunction(functionData.type, value, functionData.stringValue, owner, this, actionIndex, funcIndex);
                }
            }

            // Advances the inner enumerator one step per step of this one. A non-applicable target
            // still runs the callback and the finish effect.
            while (enumerator != null && enumerator.MoveNext())
            {
                yield return Const.WAIT_FOR_FIXED_UPDATE;
            }

            if (callback != null)
                callback();

            PlayEffect(eEffectType.SkillFinish, actionIndex, funcIndex, owner);
        }

        private IEnumerator InvokeWhileActions(List<ActiveSkillData.Action> whileActions)
        {
            // Grows with every target hit, so each target is affected at most once while this
            // coroutine runs.
            var whileExceptTargets = new List<Entity>();
            while (true)
            {
                for (var i = 0; i < whileActions.Count; i++)
                {
                    var action = whileActions[i];
                    var targets = GetTargets(action, whileExceptTargets);
                    if (action.target != eSkillTarget.CasterSelf && targets.Count == 0)
                        continue;

                    whileExceptTargets.AddRange(targets);

                    var funcCoroutines = new Coroutine[targets.Count];
                    for (var j = 0; j < targets.Count; j++)
                        funcCoroutines[j] = CharacterManager.Instance.StartCoroutine(InvokeFunctions(data.actions.FindIndex(a => a == whileActions[i]), action, targets[j]));

                    for (var j = 0; j < funcCoroutines.Length; j++)
                        yield return funcCoroutines[j];
                }

                if (owner.isDead || owner.faint || owner.knockBack)
                    yield break;

                // Rounds repeat every 0.2 seconds until the owner is dead, fainted or knocked
                // back, or until InvokeFunctions stops this coroutine.
                yield return CharacterManager.Instance.StartCoroutine(Util.WaitForFixedUpdateTime(0.2f));
            }
        }

        protected int GetTargetCount(ActiveSkillData.Action action)
        {
            // Integer arithmetic: the quotient is truncated before the multiply. With min 1, max
            // 39 and level 5: 1 + (38/19)·4 = 9.
            return action.targetCountMin + (action.targetCountMax - action.targetCountMin)/19*(level - 1);
        }

        public eBattleSide GetFunctionTargetSide(eSkillFunction function)
        {
            // Uses the first action containing the function. Enemy target kinds give the enemy
            // side; anything else, or no match, gives the owner's side.
            var action = data.actions.FirstOrDefault(a => a.functions.Exists(f => f.type == function));
            if (action != null)
            {
                switch (action.target)
                {
                    case eSkillTarget.EnemyHeroes:
                    case eSkillTarget.EnemyMinions:
                    case eSkillTarget.EnemyUnits:
                    case eSkillTarget.Enemy:
                        return owner.enemySide;
                }
            }
            return owner.side;
        }

        public bool IsTargetExist()
        {
            // Uses the same target query as InvokeActions, exceptTargets included, and ignores
            // while-actions.
            for (var actionIndex = 0; actionIndex < data.actions.Count; actionIndex++)
            {
                var action = data.actions[actionIndex];
                if (action.whileFunction != eSkillFunction.NONE)
                    continue;

                var targets = GetTargets(action);
                if (targets.Count > 0)
                    return true;
            }
            return false;
        }

        public List<Entity> GetTargets(ActiveSkillData.Action action)
        {
            // Combines the action's target settings with this skill's distance flags, the current
            // exceptTargets and a level-based count.
            return owner.GetTargets(action.target, action.targetFilter, action.targetOrder, action.targetRangeType, exceptTargets, true,
                checkOwnerAddDistance, checkValidAttackDistance, validAttackDistanceMultiplier, GetTargetCount(action));
        }

        public List<Entity> GetTargets(ActiveSkillData.Action action, List<Entity> excepts)
        {
            return owner.GetTargets(action.target, action.targetFilter, action.targetOrder, action.targetRangeType, excepts, true,
                checkOwnerAddDistance, checkValidAttackDistance, validAttackDistanceMultiplier, GetTargetCount(action));
        }

        public List<Entity> GetFirstTargets(List<Entity> excepts)
        {
            // Always uses action 0, whether or not it is a while-action.
            var action = data.actions[0];
            return owner.GetTargets(action.target, action.targetFilter, action.targetOrder, action.targetRangeType, excepts, true,
                checkOwnerAddDistance, checkValidAttackDistance, validAttackDistanceMultiplier, GetTargetCount(action));
        }

        public bool HasFunction(eSkillFunction function)
        {
            for (var i = 0; i < data.actions.Count; i++)
            {
                for (var j = 0; j < data.actions[i].functions.Count; j++)
                {
                    if (data.actions[i].functions[j].type == function)
                        return true;
                }
            }
            return false;
        }

        public string HasFunctionStringValue(eSkillFunction function, bool linkedSearch = false)
        {
            // Returns the first non-empty stringValue among functions of the given type. With
            // linkedSearch, each function also names a linked skill id "{id}_{stringValue or
            // type}_0", which is searched one level deep without further linking.
            string stringValue = null;
            for (var i = 0; i < data.actions.Count; i++)
            {
                for (var j = 0; j < data.actions[i].functions.Count; j++)
                {
                    if (data.actions[i].functions[j].type == function)
                        stringValue = data.actions[i].functions[j].stringValue;

                    if (string.IsNullOrEmpty(stringValue) == false)
                        return stringValue;

                    if (linkedSearch)
                    {
                        var id = string.IsNullOrEmpty(data.actions[i].functions[j].stringValue)
                            ? string.Format("{0}_{1}_{2}", data.id, data.actions[i].functions[j].type, 0)
                            : string.Format("{0}_{1}_{2}", data.id, data.actions[i].functions[j].stringValue, 0);

                        var skillData = DataManager.GetActiveSkillData(id);
                        if (skillData != null)
                        {
                            // Only data is set, because HasFunctionStringValue reads nothing else.
                            var tmpSkill = new ActiveSkill
                            {
                                data = skillData,
                            };

                            stringValue = tmpSkill.HasFunctionStringValue(function);
                            if (string.IsNullOrEmpty(stringValue) == false)
                                return stringValue;
                        }
                    }
                }
            }
            return stringValue;
        }

        public string GetDecoyId()
        {
            // A linked skill's id takes precedence over this skill's id.
            return linkedSkill != null ? linkedSkill.id : data.id;
        }

        public bool IsDebuff(Entity target)
        {
            // A unit counts as debuffed when its enemy side is the owner's side. A building counts
            // when the owner is on Offense. No owner, or any other entity, gives false.
            if (owner != null)
            {
                if (target is Unit)
                {
                    return (target as Unit).enemySide == owner.side;
                }

                if (target is Building)
                {
                    return owner.side == eBattleSide.Offense;
                }
            }
            return false;
        }
    }
}
