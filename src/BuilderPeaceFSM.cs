/*
 * Drives a builder character in peacetime between idling, walking and working on its target
 * building. Entering Idle or finishing a move switches to Work whenever targetBuilding is
 * upgrading. Otherwise a finished move goes to Idle or requests a new path to empty ground.
 * DoFixedUpdate counts down two timers drawn at 3–10 seconds: the idle timer triggers a path
 * request and the work timer calls SearchPathForWork. OnChangeState, reached through CharacterFSM,
 * sets the InWork animator flag and faces targetEntity on entering Work.
 */
namespace TalvoVia
{
  using UnityEngine;

  /// <summary>
  /// 시공중인 건축사 평화시 FSM
  /// </summary>
  public class BuilderPeaceFSM : CharacterFSM
  {
    public Builder owner;

    protected float mIdlePeriod;                    // 대기 시간
    protected float mWorkPeriod;                    // 작업 시간
    protected bool mWorkInitialized = false;

    protected override void OnInit(Entity entity)
    {
      base.OnInit(entity);
      owner = entity as Builder;
    }

    public override void OnChangeState()
    {
      base.OnChangeState();

      if (animator != null)
      {
        // Entering Work zeroes the walk blend and turns toward targetEntity; any other state
        // clears InWork. The work period is drawn only inside this animator branch, and
        // DoFixedUpdate counts it down.
        if (owner.state == eEntityState.Work)
        {
          animator.SetBool("InWork", true);
          animator.SetFloat("MoveSpeed", 0f);
          if (owner.targetEntity != null)
          {
            owner.cachedTransform.LookAt(owner.targetEntity.cachedTransform);
          }
          mWorkPeriod = Random.Range(3f, 10f);
        }
        else
        {
          animator.SetBool("InWork", false);
        }
      }
    }

    #region interface implements

    public override void OnIdle()
    {
      base.OnIdle();
      mIdlePeriod = Random.Range(3f, 10f);

      // 대상 건물이 건설 중이면 작업 시작
      if (owner.targetBuilding != null && owner.targetBuilding.inUpgrade)
      {
        owner.SetState(eEntityState.Work);
      }
    }

    public override void OnMoveEnd()
    {
      base.OnMoveEnd();

      // 건설 중이면 건설 시작
      if (owner.targetBuilding != null && owner.targetBuilding.inUpgrade)
      {
        owner.SetState(eEntityState.Work);
      }
      else if (Random.Range(0, 10) < 3)
      {
        // Random.Range(0, 10) returns 0–9, so values 0, 1 and 2 pick Idle, a 30% chance; the other
        // 70% request another walk to empty ground.
        owner.SetState(eEntityState.Idle);
      }
      else
      {
        owner.aiPath.Request(ePathRequestType.EmptyGround, null);
      }
    }

    public override void DoFixedUpdate()
    {
      base.DoFixedUpdate();

      float deltaTime = Time.deltaTime;
      switch (owner.state)
      {
        case eEntityState.Idle:
          {
            // 일정시간 후 새로운 길 탐색
            mIdlePeriod -= deltaTime;
            // mIdlePeriod is redrawn only by OnIdle, so once it lapses the request repeats on each
            // tick while the state stays Idle.
            if (mIdlePeriod < 0)
            {
              owner.aiPath.Request(ePathRequestType.EmptyGround, null);
            }
          }
          break;

        case eEntityState.Work:
          {
            // 일정시간 후 다른 목표 찾기
            mWorkPeriod -= deltaTime;
            if (mWorkPeriod < 0)
            {
              // Runs on every Work tick after the 3–10 s period lapses, until the state changes.
              owner.SearchPathForWork();
            }
          }
          break;
      }
    }
    #endregion interface implements
  }
}
