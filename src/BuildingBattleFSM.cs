/*
 * Runs a building's combat behaviour. In Wartime an idle defense building picks the nearest
 * offense unit within its range and enters Attack, and OnAttackStart starts DoAttack on the owner.
 * DoAttack loops each fixed update while the target is alive and between the minimum and maximum
 * range, turns toward it, and sets AttackTrigger once per interval of 1 / attack speed. The
 * animation then calls OnAnimationEvent_Attack, which fires one shot per muzzle dummy through
 * AttackFire. A shot is a continuous laser, a mortar shell tweened along an arc that hits an area,
 * or a homing projectile; each ends in OnAttackHit. manualEffects holds the spawned effects so
 * OnDie can switch them off.
 */
using System.Collections;
using System.Collections.Generic;

namespace TalvoVia
{
  using DarkTonic.MasterAudio;
  using DG.Tweening;
  using UnityEngine;

  /// <summary>
  /// 건물 전투 FSM
  /// </summary>
  public class BuildingBattleFSM : EntityFSM
  {
    public Building owner;

    protected float mLastFindTargetTime;
    /// <summary>
    /// Non-null while DoAttack runs. OnAttackStart checks it so only one loop runs, and
    /// OnAnimationEvent_Attack drops events while it is null. DoAttack clears it as its last step.
    /// </summary>
    protected Coroutine mAttackCoroutine;

    protected Transform mLookTarget;                // 바라볼 대상
    protected float mIdlePeriod;                    // 대기 시간
    /// <summary>
    /// Seconds left in the current idle turn. OnIdle draws it at 1–4 s, and the Ready-phase idle
    /// branch counts it down.
    /// </summary>
    protected float mRotPeriod;                     // 회전 시간

    /// <summary>
    /// Degrees added per fixed step while mRotPeriod is positive; always +1 or -1.
    /// </summary>
    protected float mRotDir;
    /// <summary>
    /// Cached by OnReady as lookTransform's rest angles with 90 subtracted from yaw, then added to
    /// the aim rotation in DoAttack. For example, rest angles (0, 90, 0) cache as (0, 0, 0), so the
    /// aim yaw equals the direction to the target.
    /// </summary>
    protected Vector3 mLookEulerAngles;

    /// <summary>
    /// A single arc reused for every laser shot. The first laser AttackFire creates it and adds it
    /// to manualEffects; DoAttack hides it when the loop ends.
    /// </summary>
    protected ArcReactor_Arc mLaserEffect;
    /// <summary>
    /// Handle of the laser sound, kept so DoAttack can fade it out when the attack ends.
    /// </summary>
    protected PlaySoundResult mLaserSound;

    #region override methods
    protected override void OnInit(Entity entity)
    {
      base.OnInit(entity);
      owner = entity as Building;

      owner.PrepareBattle();
    }

    protected override void OnReady()
    {
      base.OnReady();

      // 바라보는 기준 값 캐싱
      if (owner.lookTransform)
      {
        mLookEulerAngles = new Vector3(owner.lookTransform.eulerAngles.x, owner.lookTransform.eulerAngles.y - 90f, owner.lookTransform.eulerAngles.z);
      }
    }

    public override void OnHPChanged()
    {
      // Outside Wartime an HP change skips the HUD, the wall update and the death check;
      // DoFixedUpdate still catches death.
      if (Battle.Instance.status != eBattleStatus.Wartime)
      {
        return;
      }

      base.OnHPChanged();

      if (!owner.isDead)
      {
        UITargetFollow.Show<UIBattleEntityHUD>(owner.cachedTransform, new object[] { owner });
      }

      if (owner is Wall)
      {
        // Walls refresh their path penalty on every HP change, and again in OnDie.
        Ground.Instance.UpdatePenaltyWall((Wall)owner);
      }

      if (owner.isDead)
      {
        owner.SetState(eEntityState.Die);
      }
    }

    public override void OnAPChanged()
    {
      if (Battle.Instance.status != eBattleStatus.Wartime)
      {
        return;
      }

      base.OnAPChanged();
      UITargetFollow.Show<UIBattleEntityHUD>(owner.cachedTransform, new object[] { owner });

      // The armor object is hidden only when AP is exactly zero. Nothing here shows it again.
      if (owner.ap == 0 && owner.armorObj)
      {
        owner.armorObj.SetActive(false);
      }
    }

    public override void OnDie()
    {
      base.OnDie();

      Ground.Instance.BakeBuildings(owner, eBakeMeshOperation.Remove);
      owner.PlayEffect(eEffectType.Die, owner.cachedTransform.position);

      if (owner.goArea != null)
      {
        owner.LoadAreaBroken();
      }

      if (owner.goEntity != null)
      {
        owner.goEntity.SetActive(false);
      }

      // Walls refresh their penalty and neighbours through CheckNeighbor(true, true). Every other
      // type updates its A* tag and plays DestroyArea1 at its position instead.
      if (owner.type == eBuildingType.Wall)
      {
        Wall wall = owner as Wall;

        Ground.Instance.UpdatePenaltyWall(wall);
        wall.CheckNeighbor(true, true);
      }
      else
      {
        Ground.Instance.UpdateBuildingAstarTag(owner);
        EffectPool.Play("DestroyArea1", owner.cachedTransform.position);
      }

      if (owner.dataId == "HeroHall" && owner.linkedHero != null)
      {
        owner.linkedHero.SetPositionY(0);
      }

      // 연기 끔
      for (int loop = 0; loop < owner.manualEffects.Count; ++loop)
      {
        owner.manualEffects[loop].SetActive(false);
      }
      owner.manualEffects.Clear();

      UITargetFollow.Hide<UIBattleEntityHUD>(owner.cachedTransform);
    }

    public override void OnIdle()
    {
      base.OnIdle();

      if (owner.data.attackLookTarget)
      {
        // Random.Range(0, 10) returns 0–9, and five of those are even, so each turn direction has
        // a 50% chance.
        mRotDir = Random.Range(0, 10) % 2 == 0 ? 1f : -1f;
        mRotPeriod = Random.Range(1f, 4f);
      }
    }
    #endregion override methods

    #region attack
    public override void OnAttackStart()
    {
      base.OnAttackStart();

      // The Ready-phase idle logic may have disabled the animator for construction or idle
      // turning. It is switched back on before DoAttack sets triggers.
      if (animator != null && !animator.enabled)
      {
        animator.enabled = true;
      }

      if (mAttackCoroutine == null)
      {
        mAttackCoroutine = owner.StartCoroutine(DoAttack());
      }
    }

    protected virtual IEnumerator DoAttack()
    {
      // nextAttackTime starts at the current time, so the first AttackTrigger fires on the first
      // pass.
      bool firstAttack = true;
      float nextAttackTime = GameTime.fixedTime;
      
      // 공격 시작해서 루프 돈다
      while (owner.targetEntity != null && 
             owner.state == eEntityState.Attack && 
             !owner.isDead && Battle.Instance.status == eBattleStatus.Wartime)
      {
        // 공격 대상이 없으면 종료
        if (owner.targetEntity == null || owner.targetEntity.isDead)
        {
          break;
        }

        {
          // 사거리를 벗어나면 종료
          float distance = Vector3.Distance(owner.cachedTransform.position, owner.targetEntity.cachedTransform.position);
          // Range is a ring: a target closer than the minimum range also ends the attack. For
          // example, with range 2–10, a distance of 1.5 or 10.5 breaks out.
          if (distance < owner.GetAttackRangeMin() || distance > owner.GetAttackRangeMax())
          {
            break;
          }
        }

        if (owner.data != null)
        {
          // 타겟 바라보기 처리
          if (owner.data.attackLookTarget)
          {
            if (owner.lookTransform)
            {
              Vector3 direction = (owner.targetEntity.cachedTransform.position - owner.cachedTransform.position);
              // LookRotation is skipped for a zero direction, when building and target share a
              // position.
              if (direction != Vector3.zero)
              {
                Quaternion rotation = Quaternion.LookRotation(direction);
                owner.lookTransform.eulerAngles = rotation.eulerAngles + mLookEulerAngles;
              }
            }
            else
            {
              Quaternion rot = Quaternion.LookRotation(owner.targetEntity.cachedTransform.position - owner.cachedTransform.position);
              owner.cachedTransform.rotation = rot;
            }
          }
        }

        // 다음루프까지 쉬고 있어야함
        float now = GameTime.fixedTime;
        // Holds the interval in seconds, not a rate; GetAttackSpeed of 2 gives 0.5 s between
        // triggers.
        float attackSpeed = 1f / owner.GetAttackSpeed();
        // Approximately also accepts a now that is a rounding error below the deadline.
        if (now >= nextAttackTime || Mathf.Approximately(now, nextAttackTime))
        {
          // 처음 1번의 공격 시작 사운드
          if (firstAttack)
          {
            MasterAudio.PlaySound(GetSoundGroupName(eSoundType.AttackStart));
            firstAttack = false;
          }

          if (animator != null)
          {
            animator.SetTrigger("AttackTrigger");
          }

          // The next deadline counts from the step that fired, so a late step pushes later attacks
          // back.
          nextAttackTime = now + attackSpeed;
        }

        // One pass per fixed update. The loop runs on the owner's coroutine host, and the while
        // condition re-checks state and Wartime each pass.
        yield return Const.WAIT_FOR_FIXED_UPDATE;
      }

      // With targetEntity cleared, the Wartime idle branch of DoFixedUpdate searches for a new
      // target after the return to Idle.
      owner.targetEntity = null;

      // 이펙트 끔
      if (mLaserEffect)
      {
        owner.manualEffects.Remove(mLaserEffect.gameObject);
        mLaserEffect.gameObject.SetActive(false);
      }

      // 레이저 사운드 끔
      if (mLaserSound != null)
      {
        // The variation is faded only while ObjectToTriggerFrom is still this building's
        // transform, the binding set in AttackFire. The handle is dropped either way.
        if (mLaserSound.ActingVariation != null && mLaserSound.ActingVariation.ObjectToTriggerFrom == owner.cachedTransform)
        {
          mLaserSound.ActingVariation.FadeOutNow();
        }
        mLaserSound = null;
      }

      if (!owner.isDead)
      {
        // 해당 프레임이 끝나야 Die상태인지 변경되있는지 알수 있다
        yield return Const.WAIT_FOR_FIXED_UPDATE;

        if (animator && !owner.isDead)
        {
          animator.SetTrigger("IdleTrigger");
        }
        // Idle is set only if the building is still alive; a dead building keeps the Die state.
        if (!owner.isDead)
        {
          owner.SetState(eEntityState.Idle);
        }
      }

      // Cleared only at the very end, so OnAttackStart cannot start a second loop while this one
      // winds down. During the extra wait, attack events are already rejected by the null target.
      mAttackCoroutine = null;
    }

    /// <summary>
    /// Fires one shot from startDummy, or from the building when it is null. The shot aims at the
    /// target's FX_DAM dummy when it has one, otherwise at its transform.
    /// </summary>
    private void AttackFire(Transform startDummy, float applyRate)
    {
      Transform endTransform = owner.targetEntity.GetDummy("FX_DAM");
      if (endTransform == null)
      {
        endTransform = owner.targetEntity.cachedTransform;
      }

      if (owner.GetAttackType() == eDefenseAttackType.Laser)
      {
        // 레이저
        if (mLaserEffect == null)
        {
          GameObject laserEffect = owner.PlayEffect(eEffectType.AttackFire, owner.cachedTransform.position);
          if (laserEffect != null)
          {
            mLaserEffect = laserEffect.GetComponent<ArcReactor_Arc>();
            // Index 0 is the start and index 1 the end. Both are reassigned on every laser event
            // so the arc follows the muzzle and the target.
            mLaserEffect.shapeTransforms = new Transform[2];
            owner.manualEffects.Add(mLaserEffect.gameObject);
          }
        }

        // 사운드
        if (mLaserSound == null)
        {
          mLaserSound = MasterAudio.PlaySound(GetSoundGroupName(eSoundType.AttackLaser));
          if (mLaserSound != null && mLaserSound.ActingVariation != null)
          {
            mLaserSound.ActingVariation.ObjectToTriggerFrom = owner.cachedTransform;
          }
        }

        if (mLaserEffect)
        {
          mLaserEffect.gameObject.SetActive(true);
          mLaserEffect.shapeTransforms[0] = startDummy;
          mLaserEffect.shapeTransforms[1] = endTransform;
        }

        // Laser damage lands immediately on each attack event, with no projectile.
        OnAttackHit(owner.targetEntity, applyRate);
      }
      else if (owner.GetAttackType() == eDefenseAttackType.MortarParabolic)
      {
        MasterAudio.PlaySound(GetSoundGroupName(eSoundType.AttackFire));
        GameObject fireEffect = owner.PlayEffect(eEffectType.AttackFire, startDummy != null ? startDummy.position : owner.cachedTransform.position);
        // Without a shell effect, damage lands at once on offense units around the target. The
        // last two arguments are 0 and half the def's range span, so a range of 2–10 passes 4.
        if (fireEffect == null)
        {
          List<Unit> hitUnits = CharacterManager.Instance.GetUnits(owner.targetEntity.cachedTransform, eBattleSide.Offense, 0f, (owner.def.attackRangeMax - owner.def.attackRangeMin) * 0.5f);
          for (int i = 0; i < hitUnits.Count; ++i)
            OnAttackHit(hitUnits[i], applyRate);
          return;
        }

        Vector3 halfPos = Vector3.Lerp(owner.cachedTransform.position, owner.targetEntity.cachedTransform.position, 0.5f);
        // The apex y is absolute: 0.7 times the building-to-target distance, but at least 1. A
        // distance of 20 gives 14; a distance of 1 gives 1.
        halfPos.y = Mathf.Max(Vector3.Distance(owner.cachedTransform.position, owner.targetEntity.cachedTransform.position) * 0.7f, 1f);

        Vector3[] path = new Vector3[] { fireEffect.transform.position, halfPos, owner.targetEntity.cachedTransform.position };
        // Declared before the chain so the waypoint callback can capture the tween.
        Tweener pathTween = null;
        // With SetSpeedBased, 10 is a speed in units per second rather than a duration. The curve
        // is a CatmullRom spline through the muzzle, the apex and the target's position at firing.
        pathTween = fireEffect.transform.DOPath(path, 10f, PathType.CatmullRom, PathMode.Full3D, 10)
          .SetEase(Ease.Linear)
          .SetSpeedBased()
          .OnWaypointChange(delegate(int n)
          {
            // 중간 정도에서 가속 시작
            if (n == 1)
            {
              // Waypoint 1 is the apex. From there timeScale is tweened from its current value to
              // 2 over 1 second.
              DOTween.To(() => pathTween.timeScale, delegate (float x) { pathTween.timeScale = x; }, 2f, 1f);
            }
          })
          .OnComplete(delegate()
          {
            fireEffect.SetActive(false);

            MasterAudio.PlaySound(GetSoundGroupName(eSoundType.AttackHit));
            owner.PlayEffect(eEffectType.AttackHit, fireEffect.transform.position);

            // Hits are gathered around the shell's landing point, not the target's current
            // position, so a unit that moved after firing can be missed.
            List<Unit> units = CharacterManager.Instance.GetUnits(fireEffect.transform, eBattleSide.Offense, 0f, (owner.def.attackRangeMax - owner.def.attackRangeMin) * 0.5f);
            for (int i = 0; i < units.Count; ++i)
            {
              EffectPool.Play("Damaged1", units[i].cachedTransform.position);
              OnAttackHit(units[i], applyRate);
            }
          });
      }
      else
      {
        // 화살, 포탄, 미사일
        MasterAudio.PlaySound(GetSoundGroupName(eSoundType.AttackFire));
        GameObject fireEffect = owner.PlayEffect(eEffectType.AttackFire, startDummy != null ? startDummy.position : owner.cachedTransform.position);
        // The flight runs on GameObjectPool rather than on the building, so it continues on its
        // own; FireProjectile checks owner and target each step.
        GameObjectPool.Instance.StartCoroutine(FireProjectile(fireEffect, owner.targetEntity, endTransform, applyRate));
      }
    }

    /// <summary>
    /// 발사체
    /// </summary>
    private IEnumerator FireProjectile(GameObject projectile, Entity targetEntity, Transform endDummy, float applyRate)
    {
      // A null projectile skips the flight and damages the target at once.
      if (projectile != null)
      {
        owner.manualEffects.Add(projectile);
        Transform trProj = projectile.transform;

        // 종료 위치 없으면 대상 중심으로
        Vector3 endPosition = endDummy != null ? endDummy.position : targetEntity.cachedTransform.position;
        Bounds targetBounds = targetEntity.bounds;

        // 이동 속도는 고정
        float step = 15f * GameTime.fixedDeltaTime;

        // The flight ends within 0.1 units of the end point or on entering the target's bounds.
        // The end point is re-read each step, so the projectile follows a moving target.
        while (Vector3.Distance(trProj.position, endPosition) > 0.1f)
        {
          // 공격자 또는 대상이 event를 기다리는 동안 파괴되었다면 무시한다
          if (owner == null || targetEntity == null)
          {
            projectile.gameObject.SetActive(false);
            yield break;
          }

          // 대상과 충돌시 종료
          targetBounds = targetEntity.bounds;
          if (targetBounds.Contains(trProj.position))
          {
            break;
          }

          // 대상 머리 위치로 바라보며 이동
          if (endDummy != null)
          {
            endPosition = endDummy.position;
          }
          else
          {
            endPosition = targetEntity.cachedTransform.position;
          }

          trProj.LookAt(endPosition);
          trProj.position = Vector3.MoveTowards(trProj.position, endPosition, step);

          // 다음 프래임에
          yield return Const.WAIT_FOR_FIXED_UPDATE;
        }
        owner.manualEffects.Remove(projectile);

        projectile.SetActive(false);

        // 이펙트 처리
        targetBounds.size = targetBounds.size * 0.8f;
        Vector3 effectPos = targetBounds.ClosestPoint(trProj.position);
        EffectPool.Play("Damaged1", effectPos);
        owner.PlayEffect(eEffectType.AttackHit, effectPos);
      }

      // Reached after a completed flight or with no projectile; losing owner or target mid-flight
      // skips it through yield break.
      OnAttackHit(targetEntity, applyRate);
    }

    /// <summary>
    /// victim에게 피해를 준다
    /// </summary>
    public virtual void OnAttackHit(Entity victim, float applyRate)
    {
      if (victim == null)
      {
        return;
      }

      // Attack power is read when the hit lands, not when the shot was fired.
      owner.AttackHit(victim, owner.GetAttackPower(), applyRate);
    }

    /// <summary>
    /// 애니메이션 공격 이벤트에서 해당 함수를 호출해야함
    /// </summary>
    public override void OnAnimationEvent_Attack(List<string> dummyNames, float applyRate = 1f)
    {
      // Events that arrive after the target died, or when no DoAttack loop is running, fire
      // nothing.
      if (owner.targetEntity == null || owner.targetEntity.isDead)
      {
        return;
      }

      if (mAttackCoroutine == null)
      {
        return;
      }

      owner.PlayEffect(eEffectType.Attack, owner.cachedTransform.position);

      // null이나 0개면 하나만 처리
      if (dummyNames == null || dummyNames.Count == 0)
      {
        AttackFire(null, applyRate);
      }

      // 해당 더미들 처리
      else
      {
        // Each named dummy fires its own shot with the full applyRate. A name that GetDummy cannot
        // resolve falls back to the building's position in AttackFire.
        for (int loop = 0; loop < dummyNames.Count; ++loop)
        {
          AttackFire(owner.GetDummy(dummyNames[loop]), applyRate);
        }
      }
    }
    #endregion attack

    #region fsm
    public override void DoFixedUpdate()
    {
      base.DoFixedUpdate();

      eEntityState curState = owner.state;
      switch (curState)
      {
        #region eEntityState.Idle
        // 실행시 대기
        case eEntityState.Idle:
          {
            // 건설 중일 때
            if (Battle.Instance.status == eBattleStatus.Ready)
            {
              if (owner.inUpgrade)
              {
                if (animator && animator.enabled)
                {
                  animator.Stop();
                  animator.enabled = false;
                }
              }

              // 건설이 완료되면
              else
              {
                // 가만이 서서 적 바라 보게
                if (owner.data.attackLookTarget)
                {
                  // The animator stays off for the turn and is switched back on once mRotPeriod
                  // runs out.
                  if (mRotPeriod > 0f)
                  {
                    if (animator)
                    {
                      animator.enabled = false;
                    }

                    (owner.lookTransform ? owner.lookTransform : owner.cachedTransform).Rotate(Vector3.up, mRotDir);
                    mRotPeriod -= GameTime.fixedDeltaTime;
                  }
                  else if (animator)
                  {
                    animator.enabled = true;
                  }
                }

                // 가끔 행동
                mIdlePeriod -= GameTime.fixedDeltaTime;
                // mIdlePeriod starts at 0, so the first Ready tick calls OnIdle at once; after
                // that it calls it every 5–10 s.
                if (mIdlePeriod < 0)
                {
                  mIdlePeriod = Random.Range(5f, 10f);
                  OnIdle();
                }
              }
            }
            else if (Battle.Instance.status == eBattleStatus.Wartime && !owner.inUpgrade)
            {
              // Only defense buildings search, and only while they have no target. The search
              // repeats each fixed step until a unit comes within range.
              if (owner.data.type == eBuildingType.Defense)
              {
                if (owner.targetEntity == null)
                {
                  mLastFindTargetTime = GameTime.fixedTime;

                  // 시간만 오래걸리고 실패 가능성이 너무 높아서 그냥 아무나 때림
                  owner.targetEntity = CharacterManager.Instance.GetNearestUnit(owner, eBattleSide.Offense, owner.GetAttackRangeMin(), owner.GetAttackRangeMax(), owner.data.attackRangeType);
                  if (owner.targetEntity != null)
                  {
                    owner.SetState(eEntityState.Attack);
                  }
                }
              }
            }
          }
          break;
        #endregion eEntityState.Idle
      }

      // 마지막 처리
      if (owner.isDead && owner.state != eEntityState.Die)
      {
        owner.SetState(eEntityState.Die);
      }
    }
    #endregion fsm

    protected string GetSoundGroupName(eSoundType soundType)
    {
      // The enum formats as its name, so dataId "Tower" with AttackFire gives "Tower_AttackFire".
      return string.Format("{0}_{1}", owner.dataId, soundType);
    }
  }
}
