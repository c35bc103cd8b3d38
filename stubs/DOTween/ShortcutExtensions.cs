// Stand-in for DOTween's shortcut extensions on Transform and Material: each starts a tween on the game clock.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
	public static class ShortcutExtensions
	{
		/// <summary>
		/// Takes no snapping argument, unlike DOTween's DOMove.
		/// </summary>
		public static Tweener DOMove (this Transform t, Vector3 endValue, float duration)
		{
			return Tweener.Vector (t, duration, () => t.position, v => t.position = v, endValue);
		}

		public static Tweener DOLocalMoveX (this Transform t, float endValue, float duration, bool snapping = false)
		{
			return Tweener.Float (t, duration, () => t.localPosition.x, x => { var p = t.localPosition; p.x = x; t.localPosition = p; }, endValue, snapping);
		}

		public static Tweener DOLocalMoveY (this Transform t, float endValue, float duration, bool snapping = false)
		{
			return Tweener.Float (t, duration, () => t.localPosition.y, y => { var p = t.localPosition; p.y = y; t.localPosition = p; }, endValue, snapping);
		}

		public static Tweener DOScale (this Transform t, Vector3 endValue, float duration)
		{
			return Tweener.Vector (t, duration, () => t.localScale, v => t.localScale = v, endValue);
		}

		public static Tweener DOScale (this Transform t, float endValue, float duration)
		{
			return t.DOScale (new Vector3 (endValue, endValue, endValue), duration);
		}

		public static Tweener DORotate (this Transform t, Vector3 endValue, float duration)
		{
			return Tweener.Rotation (t, duration, () => t.rotation, q => t.rotation = q, Quaternion.Euler (endValue));
		}

		public static Tweener DOLocalRotateQuaternion (this Transform t, Quaternion endValue, float duration)
		{
			return Tweener.Rotation (t, duration, () => t.localRotation, q => t.localRotation = q, endValue);
		}

		// Moves along the points at an even speed, straight between them (Linear) or on a Catmull-Rom curve through them
		// (resolution pieces a segment). It starts from where the transform is; OnWaypointChange gets the index in path.
		public static Tweener DOPath (this Transform t, Vector3[] path, float duration, PathType pathType = PathType.Linear, PathMode pathMode = PathMode.Full3D, int resolution = 10)
		{
			return new Tweener (t, duration, tw => {
				var wps = new List<Vector3> (path);
				int lead = wps.Count == 0 || wps[0] != t.position ? 1 : 0;
				if (lead == 1)
					wps.Insert (0, t.position);
				var points = new List<Vector3> { wps[0] };
				var dist = new List<float> { 0f };
				var wpDist = new float[wps.Count];
				for (int i = 0; i + 1 < wps.Count; i++) {
					int steps = pathType == PathType.CatmullRom ? Math.Max (resolution, 1) : 1;
					for (int s = 1; s <= steps; s++) {
						Vector3 p = steps == 1 ? wps[i + 1]
							: CatmullRom (wps[Math.Max (i - 1, 0)], wps[i], wps[i + 1], wps[Math.Min (i + 2, wps.Count - 1)], (float)s / steps);
						dist.Add (dist[dist.Count - 1] + Vector3.Distance (points[points.Count - 1], p));
						points.Add (p);
					}
					wpDist[i + 1] = dist[dist.Count - 1];
				}
				tw.length = dist[dist.Count - 1];
				int reached = -1;
				return e => {
					float d = Math.Clamp (e, 0f, 1f) * tw.length;
					Vector3 pos = PointAt (points, dist, d);
					t.position = pos;
					if (tw.lookAhead > 0f) {
						Vector3 ahead = PointAt (points, dist, Math.Min (d + tw.lookAhead * tw.length, tw.length));
						if (ahead != pos)
							t.rotation = Quaternion.LookRotation (ahead - pos);
					}
					while (reached + 1 < wps.Count && wpDist[reached + 1] <= d) {
						reached++;
						if (reached >= lead)
							tw.onWaypointChange?.Invoke (reached - lead);
					}
				};
			});
		}

		static Vector3 CatmullRom (Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
		{
			float t2 = t * t, t3 = t2 * t;
			return (p1 * 2f + (p2 - p0) * t + (p0 * 2f - p1 * 5f + p2 * 4f - p3) * t2 + (p1 * 3f - p0 - p2 * 3f + p3) * t3) * 0.5f;
		}

		static Vector3 PointAt (List<Vector3> points, List<float> dist, float d)
		{
			for (int i = 1; i < points.Count; i++) {
				if (d <= dist[i]) {
					float span = dist[i] - dist[i - 1];
					return span > 0f ? Vector3.Lerp (points[i - 1], points[i], (d - dist[i - 1]) / span) : points[i];
				}
			}
			return points[points.Count - 1];
		}

		/// <summary>
		/// Returns nothing here, while DOTween's DOKill returns how many tweens it killed.
		/// </summary>
		public static void DOKill (this Transform t, bool complete = false)
		{
			DOTween.Kill (t, complete);
		}

		public static Tweener DOFade (this Material m, float endValue, string property, float duration)
		{
			return Tweener.Float (m, duration, () => m.GetColor (property).a, a => { var c = m.GetColor (property); c.a = a; m.SetColor (property, c); }, endValue, false);
		}
	}
}
