/*
 * Popup holding current and next skill views and a price label; its exit button closes it.
 */
using UnityEngine;

namespace TalvoVia
{
	public class PopupMercenaryPassive : PopupUI
	{
		public UISkillView currentSkill;
		public UISkillView nextSkill;
		public UILabel priceLabel;

		public void OnClick_ExitButton()
		{
			Close();
		}
	}
}
