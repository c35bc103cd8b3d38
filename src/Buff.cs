// A timed skill effect on an entity: its function and value, remaining duration and repeat timer.
using UnityEngine;

namespace TalvoVia
{
	public class Buff
	{
		public eSkillFunction function;
		public float value;
		public string stringValue;
		public float remainDuration;
		public float repeatTerm;
		public float remainRepeatTime;
		public ActiveSkill skill;
		public int actionIndex;
		public int funcIndex;
		public Transform effect;

		/// <summary>
		/// Functions carried out by a spawned ActiveSkillHost instead of a buff on the target.
		/// </summary>
		public static bool HasHost(eSkillFunction function)
		{
			switch (function)
			{
				case eSkillFunction.Totem:
				case eSkillFunction.LaserBurn:
				case eSkillFunction.PawnMaker:
					return true;
			}
			return false;
		}

		/// <summary>
		/// Counts the repeat timer down by one fixed step; true when it runs out, and it restarts.
		/// </summary>
		public bool UpdateRepeatTime()
		{
			if (repeatTerm <= 0f)
				return false;

			remainRepeatTime -= GameTime.fixedDeltaTime;
			if (remainRepeatTime > 0f)
				return false;

			remainRepeatTime += repeatTerm;
			return true;
		}

		/// <summary>
		/// Counts the duration down by one fixed step; false once it has run out, and its effect is
		/// hidden. A duration of BUFF_INFINITY_DURATION or more never runs out.
		/// </summary>
		public bool UpdateDuration()
		{
			if (remainDuration >= Const.BUFF_INFINITY_DURATION)
				return true;

			remainDuration -= GameTime.fixedDeltaTime;
			if (remainDuration > 0f)
				return true;

			if (effect != null)
			{
				effect.gameObject.SetActive(false);
				effect = null;
			}
			return false;
		}
	}
}
