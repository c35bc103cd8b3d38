using DG.Tweening;

namespace TalvoVia
{
	public static class UIExtensions
	{
		/// <summary>
		/// Fades the panel of a UI (every widget under it) to the given alpha over the given seconds.
		/// </summary>
		public static Tweener DOFade(this UI ui, float endValue, float duration)
		{
			return ui.GetComponent<UIPanel>().DOFade(endValue, duration);
		}
	}
}
