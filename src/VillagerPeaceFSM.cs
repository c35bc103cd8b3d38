/*
 * Moves peace-time villagers between buildings. Idle lasts two seconds, then a move to a building
 * is requested. On arrival the villager plays one of three idle animations, stops, turns to face
 * the camera and returns to Idle.
 */
using UnityEngine;

namespace TalvoVia
{
    public class VillagerPeaceFSM : CharacterFSM
    {
        public Villager owner;
        protected float mIdlePeriod = 0f;

        public VillagerPeaceFSM()
            : base()
        {
        }

        protected override void OnInit(Entity entity)
        {
            base.OnInit(entity);
            owner = entity as Villager;
        }

        public override void OnIdle()
        {
            base.OnIdle();
            // Each Idle entry restarts a two-second wait before the first move request.
            mIdlePeriod = 2;
        }

        public override void OnMoveEnd()
        {
            base.OnMoveEnd();

            if (animator)
            {
                // The integer Range excludes its upper bound, so this picks IDLE_0, IDLE_1 or
                // IDLE_2.
                var randomIdleIndex = UnityEngine.Random.Range(0, 3);
                animator.Play("Base Layer.IDLE_" + randomIdleIndex);
            }
            owner.aiPath.canMove = false;
            // Sets the yaw to the camera's yaw plus 180 so the villager faces the camera, keeping
            // pitch and roll.
            owner.cachedTransform.eulerAngles = new Vector3(owner.cachedTransform.eulerAngles.x, RtsCamera.Instance.transform.eulerAngles.y + 180, owner.cachedTransform.eulerAngles.z);
            owner.SetState(eEntityState.Idle);
        }

        public override void DoFixedUpdate()
        {
            base.DoFixedUpdate();

            // Inside a fixed update, Time.deltaTime returns the fixed step.
            var dt = Time.deltaTime;

            switch (owner.state)
            {
                case eEntityState.Idle:
                    {
                        mIdlePeriod -= dt;
                        if (mIdlePeriod < 0)
                        {
                            owner.aiPath.canMove = true;
                            owner.MoveToBuilding();
                            // While the villager is still Idle after a request, the move is
                            // requested again every second.
                            mIdlePeriod = 1f;
                        }
                    }
                    break;
            }
        }
    }
}
