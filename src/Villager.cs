/*
 * A town villager character. Init loads the model and places the villager next to a random
 * non-wall building that no villager has as its targetBuilding. It then enters the Peace state.
 * The first non-null state machine set through SetFSM sends the villager walking to another such
 * building. The asset bundle path depends on the town owner's race.
 */
using System.Linq;
using static Define;
using DG.Tweening;

namespace TalvoVia
{
	public class Villager : Character
	{
		public override string dataId
		{
			get
			{
				return "Villager";
			}
		}

		public void Init()
		{
			LoadCharacter(() => { });
			var village = GetUniqueBuilding();
			if (village.Count() > 0)
			{
				var nextBuilding = village.AsRandom().First();
				var position = nextBuilding.cachedTransform.position;
				// The villager is offset along x by 45% of the building's tile width (tile x size
				// 2 gives +0.9) and placed at y 0.
				cachedTransform.position = new UnityEngine.Vector3(position.x + nextBuilding.tileSize.x * 0.45f, 0, position.z);
				targetEntity = nextBuilding;
			}
			SetFSM(eEntityFSM.Peace);
		}


		protected override void Start()
		{
			base.Start();

			if (aiPath != null)
			{
				aiPath.speed = GetMoveSpeed();
				aiPath.turningSpeed = 5;
			}
		}

		protected override string GetAssetBundleName()
		{
			return "character/villager/" + TownMain.Owner.race.ToString().ToLower();
		}


		protected override string GetPrefabName()
		{
			return "Model";
		}

		public override float GetMoveSpeed()
		{
			return 3;
		}

		public override void SetFSM(eEntityFSM fsmState)
		{
			// This records whether a state machine existed before this call, so MoveToBuilding
			// runs only on the first assignment.
			var init = stateMachine == null;
			switch (fsmState)
			{
				case eEntityFSM.Peace:
					stateMachine = new VillagerPeaceFSM();
					break;
				case eEntityFSM.Battle:
					stateMachine = new VillagerBattleFSM();
					break;
				default:
					stateMachine = null;
					break;
			}
			// The base class receives the state after stateMachine has been replaced.
			base.SetFSM(fsmState);
			if (init && stateMachine != null)
			{
				MoveToBuilding();
			}
		}

		/// <summary>
		/// The query is lazy, so every Count or First call re-reads the buildings and the
		/// villagers' current targets.
		/// </summary>
		System.Collections.Generic.IEnumerable<Building> GetUniqueBuilding()
		{
			var buildings = Ground.Instance.Buildings.Where(b => b.type != eBuildingType.Wall);
			var targets = CharacterManager.Instance.villagers.Select(v => v.targetBuilding);
			var except = buildings.Except(targets);
			return except;
		}

		public bool MoveToBuilding()
		{
			var village = GetUniqueBuilding();
			if (village.Count() > 0)
			{
				targetEntity = village.AsRandom().First();
				// A pathfinding request is only made when a building is available. Otherwise the
				// method returns false and leaves targetEntity unchanged.
				aiPath.Request(ePathRequestType.BuildingForward, targetEntity, 0.1f, false);
				return true;
			}
			return false;
		}

		public void SetPosition(UnityEngine.Vector3 position)
		{
			cachedTransform.localPosition = position;
		}
	}
}
