// Town worker: wanders the ground and walks to buildings under upgrade to work on them.
using UnityEngine;

namespace TalvoVia
{
	public class Builder : Character
	{
		public void Init(string workerId, Vector3 position)
		{
			characterData = DataManager.GetBuilderData(workerId);
			if (characterData != null)
				race = characterData.race;

			cachedTransform.position = position;
			LoadCharacter(() => { });
			SetFSM(eEntityFSM.Peace);
		}

		protected override string GetAssetBundleName()
		{
			return "character/builder/" + (characterData != null ? characterData.bundleName : dataId.ToLower());
		}

		public override void SetFSM(eEntityFSM fsmState)
		{
			stateMachine = fsmState == eEntityFSM.Peace ? new BuilderPeaceFSM() : null;
			base.SetFSM(fsmState);
			if (stateMachine != null)
				SetState(eEntityState.Idle);
		}

		public bool HasWork()
		{
			return targetBuilding != null;
		}

		public void StartWork(Building building)
		{
			targetEntity = building;
			SearchPathForWork();
		}

		public void EndWork()
		{
			targetEntity = null;
			SetState(eEntityState.Idle);
		}

		/// <summary>
		/// Walks to a yard node of the building being worked on; the FSM starts working on arrival.
		/// </summary>
		public void SearchPathForWork()
		{
			if (targetBuilding == null)
			{
				SetState(eEntityState.Idle);
				return;
			}

			aiPath.canSearch = true;
			aiPath.canMove = true;
			aiPath.Request(ePathRequestType.BuildingYard, targetBuilding, 0.1f);
		}

		public void SetPosition(Vector3 position)
		{
			cachedTransform.localPosition = position;
		}
	}
}
