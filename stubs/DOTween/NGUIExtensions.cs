// Stand-in for the DOTween fades on NGUI widgets and panels: they tween `alpha` on the game clock.
namespace DG.Tweening
{
	public static class NGUIExtensions
	{
		public static Tweener DOFade (this UIWidget w, float endValue, float duration)
		{
			return Tweener.Float (w, duration, () => w.alpha, a => w.alpha = a, endValue, false);
		}

		public static Tweener DOFade (this UIPanel p, float endValue, float duration)
		{
			return Tweener.Float (p, duration, () => p.alpha, a => p.alpha = a, endValue, false);
		}
	}
}
