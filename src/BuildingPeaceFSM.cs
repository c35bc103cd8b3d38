/*
 * Animates a building in peacetime while it is Idle. DoFixedUpdate keeps the animator stopped and
 * disabled while the building is level 0, upgrading or full on production. When the animator comes
 * back on, it is forced into the research or idle state. For attackLookTarget buildings, OnIdle
 * draws a turn direction and a 1–4 s period, the idle loop turns lookTransform 1 degree per step,
 * and OnIdle is called again every 5–10 s.
 */
namespace TalvoVia
{
  using UnityEngine;

  /// <summary>
  /// 건물 평화 FSM
  /// </summary>
  public class BuildingPeaceFSM : EntityFSM
  {
    public Building owner;

    protected float mIdlePeriod;                    // 대기 시간
    protected float mRotPeriod;                     // 회전 시간

    protected float mRotDir;

    protected override void OnInit(Entity entity)
    {
      base.OnInit(entity);
      owner = entity as Building;
    }

    public override void OnIdle()
    {
      base.OnIdle();

      if (owner.lookTransform)
      {
        // Random.Range(0, 2) returns 0 or 1, so each direction has a 50% chance.
        mRotDir = Random.Range(0, 2) == 0 ? 1f : -1f;
        mRotPeriod = Random.Range(1f, 4f);
      }
    }

    public override void DoFixedUpdate()
    {
      base.DoFixedUpdate();

      eEntityState curState = owner.state;
      switch (curState)
      {
        case eEntityState.Idle:
          {
            // 애니매이션 제어(건설 중일때, REST상태 일때)
            if (animator)
            {
              // Any one of the three conditions turns the animator off; Stop runs only if it was
              // enabled.
              if (owner.level == 0 || owner.inUpgrade || owner.IsProductionFull())
              {
                if (animator.enabled)
                {
                  animator.Stop();
                  animator.enabled = false;
                }
              }
              else
              {
                if (!animator.enabled)
                {
                  animator.enabled = true;

                  // 평화 REST 강제
                  if (owner.playResearch)
                  {
                    // The state is set with Play rather than resumed, chosen by playResearch.
                    animator.Play(Const.ANIMATOR_STATE_BUILDING_RESEARCH);
                  }
                  else
                  {
                    animator.Play(Const.ANIMATOR_STATE_BUILDING_IDLE);
                  }
                }
              }

              // 가만이 서서 적 바라 보게
              if (animator.enabled)
              {
                if (owner.data.attackLookTarget)
                {
                  if (owner.lookTransform && mRotPeriod > 0f)
                  {
                    // Turning disables the animator, so on the next tick the branch above switches
                    // it back on and plays the state again.
                    animator.enabled = false;
                    owner.lookTransform.Rotate(Vector3.up, mRotDir);
                    mRotPeriod -= Time.deltaTime;
                  }

                  // 가끔 행동
                  mIdlePeriod -= Time.deltaTime;
                  // mIdlePeriod starts at 0, so the first tick with the animator on calls OnIdle
                  // and draws a turn. The countdown runs only for attackLookTarget buildings.
                  if (mIdlePeriod < 0)
                  {
                    mIdlePeriod = Random.Range(5f, 10f);
                    OnIdle();
                  }
                }
              }
            }

          }
          break;
      }
    }
  }
}
