/*
 * Once ready, the villager runs at speed 9 toward the MainHall building if one exists. On arrival
 * it is moved to y -100 with path search off, which takes it out of play.
 */
using UnityEngine;

namespace TalvoVia
{
    public class VillagerBattleFSM : CharacterFSM
    {
        public Villager owner;

        public VillagerBattleFSM()
            : base()
        {
        }

        protected override void OnInit(Entity entity)
        {
            base.OnInit(entity);
            owner = entity as Villager;
        }

        protected override void OnReady()
        {
            base.OnReady();

            // Movement only starts if a MainHall is found; otherwise the villager stays where it
            // is.
            owner.aiPath.speed = 9;
            owner.aiPath.canMove = true;
            var mainHall = Ground.Instance.GetBuildingByDataId("MainHall");
            if (mainHall)
            {
                owner.aiPath.Request(ePathRequestType.EscapeToMainHall, mainHall);
            }
        }

        public override void OnMoveEnd()
        {
            base.OnMoveEnd();
            owner.cachedTransform.position = new Vector3(0, -100, 0);
            owner.aiPath.canSearch = false;
        }
        
    }
}
