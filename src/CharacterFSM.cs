/*
 * Base state machine for characters. OnChangeState calls OnMoveEnd when leaving Move, OnMoveStart
 * when entering it and OnSkill when entering Skill, all virtual hooks for subclasses.
 * mIsMoveStarted pairs each OnMoveStart with one OnMoveEnd. DoFixedUpdate feeds the MoveSpeed
 * animator float, and an HP change that leaves the owner dead sets Die.
 */
using UnityEngine;

namespace TalvoVia
{
  public class CharacterFSM : EntityFSM
  {
    public Character owner;

    protected bool mIsMoveStarted;

    protected override void OnInit(Entity entity)
    {
      owner = entity as Character;
    }

    public override void OnChangeState()
    {
      // 이동 종료
      if (owner.state != eEntityState.Move && mIsMoveStarted)
      {
        OnMoveEnd();
        mIsMoveStarted = false;
      }

      base.OnChangeState();

      switch (owner.state)
      {
        case eEntityState.Move:
          mIsMoveStarted = true;
          OnMoveStart();
          break;
      
        case eEntityState.Skill:
          OnSkill();
          break;
      }
    }

    public override void DoFixedUpdate()
    {
      base.DoFixedUpdate();

      // 애니메이션 속도 처리
      if (owner.state == eEntityState.Move && owner.aiPath.canMove)
      {
        if (animator != null)
        {
          animator.SetFloat("MoveSpeed", owner.GetMoveSpeed());
        }
      }
      else
      {
        if (animator != null)
        {
          animator.SetFloat("MoveSpeed", 0f);
        }
      }
    }

    public override void OnHPChanged()
    {
      base.OnHPChanged();

      if (owner != null && owner.isDead)
      {
        owner.SetState(eEntityState.Die);
      }
    }

    public virtual void OnMoveStart()
    {
      ResetAnimatorSpeed();
    }

    public virtual void OnMoveEnd()
    {
    }

    public virtual void OnSkill()
    {
    }
  }
}
