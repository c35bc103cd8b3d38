// The skill an aid hero in a formation slot lends to the slot's main hero ("Aid_{heroId}").
using System.Linq;
using UnityEngine;

namespace TalvoVia
{
	public class AidSkill : ActiveSkill
	{
		/// <summary>
		/// Aid skills level up to the aid level of the last skill upgrade row.
		/// </summary>
		static int maxLevel
		{
			get { return DataManager.activeSkillUpgradeInfoData[DataManager.activeSkillUpgradeInfoData.Length - 1].aidSkillLevel; }
		}

		public override string name
		{
			get { return GetName(heroId); }
		}

		public override int level
		{
			get { return mLevel; }
			set
			{
				mLevel = Mathf.Clamp(value, 1, maxLevel);
				values = CalcValues(data, mLevel, maxLevel);
			}
		}

		public static string GetName(string heroDataId)
		{
			return Localization.GetText(string.Format("Active_Aid_{0}", heroDataId));
		}

		/// <summary>
		/// Built like ActiveSkill.GetDescription from the "Aid_{heroDataId}" skills, with the aid
		/// level range.
		/// </summary>
		public static string GetDescription(string heroDataId, int level)
		{
			string aidId = "Aid_" + heroDataId;
			var descBuilder = new System.Text.StringBuilder();
			foreach (var data in DataManager.activeSkillData.Where(s => s.id.StartsWith(aidId)))
			{
				var values = CalcValues(data, Mathf.Clamp(level, 1, maxLevel), maxLevel);
				var count = 0;
				for (var actionIndex = 0; actionIndex < data.actions.Count; actionIndex++)
				{
					for (var funcIndex = 0; funcIndex < data.actions[actionIndex].functions.Count; funcIndex++)
					{
						var function = data.actions[actionIndex].functions[funcIndex];
						var descKey = string.Format("Active_{0}_{1}", data.id, count++);
						var text = Localization.GetText(descKey)
							.Replace("[Value]%", string.Format("{0:F0}%", Mathf.Abs(values[actionIndex][funcIndex] * 100)))
							.Replace("[Value]", string.Format("{0:F0}", Mathf.Abs(values[actionIndex][funcIndex])))
							.Replace("[BuffDuration]", string.Format("{0:F0}", function.buffInfo != null ? function.buffInfo.duration : 0));
						if (descKey != text)
							descBuilder.AppendFormat("{0} ", text);
					}
				}
			}
			return descBuilder.ToString();
		}
	}
}
