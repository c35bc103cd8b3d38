/*
 * A battle loading screen that adds only a panel field to LoadingUI.
 */
using UnityEngine;

namespace TalvoVia
{
	public class BattleLoadingUI : LoadingUI
	{
		public UIPanel panel;
	}
}
