// Sits on a model's Animator object and hands the clips' animation events to the entity's state machine.
using System.Collections.Generic;
using UnityEngine;

namespace TalvoVia
{
	[ScriptExecutionOrder(eScriptExecutionOrder.AnimationEventTrigger)]
	public class AnimationEventTrigger : MonoBehaviour
	{
		Entity mEntity;

		Entity entity
		{
			get
			{
				if (mEntity == null)
					mEntity = GetComponentInParent<Entity>();
				return mEntity;
			}
		}

		/// <summary>
		/// Attack hit. stringParameter: the dummy names to fire from, comma separated (none fires
		/// from the entity itself); floatParameter: the share of the attack power, 0 meaning all of it.
		/// </summary>
		public void OnAttack(AnimationEvent evt)
		{
			if (entity == null || entity.stateMachine == null)
				return;

			List<string> dummyNames = new List<string>();
			if (!string.IsNullOrEmpty(evt.stringParameter))
			{
				foreach (string name in evt.stringParameter.Split(','))
				{
					if (name.Trim().Length > 0)
						dummyNames.Add(name.Trim());
				}
			}

			entity.stateMachine.OnAnimationEvent_Attack(dummyNames, evt.floatParameter > 0f ? evt.floatParameter : 1f);
		}

		/// <summary>
		/// Spawn effect. stringParameter: the dummy it plays at.
		/// </summary>
		public void OnSpawn(AnimationEvent evt)
		{
			if (entity != null && entity.stateMachine != null)
				entity.stateMachine.OnAnimationEvent_Spawn(evt.stringParameter);
		}

		/// <summary>
		/// One step of a skill clip: skills and rushes wait for the count to move on.
		/// </summary>
		public void OnSkill(AnimationEvent evt)
		{
			Unit unit = entity as Unit;
			if (unit != null)
				unit.skillEventIndex++;
		}
	}
}
