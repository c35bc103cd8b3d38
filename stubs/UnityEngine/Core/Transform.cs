// Stand-in for the engine's Transform: a real hierarchy with position, rotation and scale maths.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum Space { World, Self }

	public class Transform : Component, IEnumerable
	{
		internal readonly List<Transform> children = new List<Transform> ();
		Transform mParent;
		public Vector3 localPosition = Vector3.zero;
		public Quaternion localRotation = Quaternion.identity;
		public Vector3 localScale = Vector3.one;
		/// <summary>
		/// Set only by the position and rotation setters; writing the local fields directly leaves
		/// it unset, unlike Unity, which sets it on any change to the transform.
		/// </summary>
		public bool hasChanged;

		public Transform parent { get { return mParent; } set { SetParent (value, true); } }
		public Transform root { get { Transform t = this; while (t.mParent != null) t = t.mParent; return t; } }
		public int childCount { get { return children.Count; } }
		public Transform GetChild (int index) { return children[index]; }
		public IEnumerator GetEnumerator () { return children.ToArray ().GetEnumerator (); }

		public void SetParent (Transform p) { SetParent (p, true); }
		public void SetParent (Transform p, bool worldPositionStays)
		{
			if (p == mParent) return;
			Vector3 pos = position; Quaternion rot = rotation; Vector3 scale = lossyScale;
			bool wasLive = gameObject.activeInHierarchy;
			if (mParent != null) mParent.children.Remove (this); else Engine.RemoveRoot (gameObject);
			mParent = p;
			if (p != null) p.children.Add (this);
			else if (!gameObject.isAsset) { gameObject.sceneRef = SceneManagement.SceneManager.GetActiveScene (); Engine.AddRoot (gameObject); }
			if (worldPositionStays)
			{
				position = pos; rotation = rot;
				Vector3 ps = p == null ? Vector3.one : p.lossyScale;
				localScale = new Vector3 (Div (scale.x, ps.x), Div (scale.y, ps.y), Div (scale.z, ps.z));
			}
			if (p != null && p.gameObject.isAsset != gameObject.isAsset) Engine.SetAsset (gameObject, p.gameObject.isAsset);
			bool isLive = gameObject.activeInHierarchy;
			if (wasLive != isLive) Engine.OnActivation (gameObject, isLive);
		}
		static float Div (float a, float b) { return b == 0f ? a : a / b; }

		public Vector3 lossyScale
		{
			get
			{
				Vector3 s = localScale;
				for (Transform t = mParent; t != null; t = t.mParent) s = Vector3.Scale (s, t.localScale);
				return s;
			}
		}
		public Vector3 position
		{
			get { return mParent == null ? localPosition : mParent.TransformPoint (localPosition); }
			set { localPosition = mParent == null ? value : mParent.InverseTransformPoint (value); hasChanged = true; }
		}
		public Quaternion rotation
		{
			get { return mParent == null ? localRotation : mParent.rotation * localRotation; }
			set { localRotation = mParent == null ? value : Quaternion.Inverse (mParent.rotation) * value; hasChanged = true; }
		}
		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler (value); } }
		public Vector3 localEulerAngles { get { return localRotation.eulerAngles; } set { localRotation = Quaternion.Euler (value); } }
		public Vector3 forward { get { return rotation * Vector3.forward; } set { rotation = Quaternion.LookRotation (value); } }
		public Vector3 right { get { return rotation * Vector3.right; } }
		public Vector3 up { get { return rotation * Vector3.up; } }

		public Vector3 TransformPoint (Vector3 p)
		{
			Vector3 local = localPosition + localRotation * Vector3.Scale (localScale, p);
			return mParent == null ? local : mParent.TransformPoint (local);
		}
		public Vector3 InverseTransformPoint (Vector3 p)
		{
			Vector3 inParent = mParent == null ? p : mParent.InverseTransformPoint (p);
			Vector3 v = Quaternion.Inverse (localRotation) * (inParent - localPosition);
			return new Vector3 (Div (v.x, localScale.x), Div (v.y, localScale.y), Div (v.z, localScale.z));
		}
		public Vector3 TransformDirection (Vector3 d) { return rotation * d; }
		public Matrix4x4 localToWorldMatrix { get { return Matrix4x4.TRS (position, rotation, lossyScale); } }

		public void Rotate (Vector3 euler) { Rotate (euler, Space.Self); }
		public void Rotate (Vector3 euler, Space space)
		{
			Quaternion q = Quaternion.Euler (euler);
			if (space == Space.Self) localRotation = localRotation * q;
			else rotation = q * rotation;
		}
		public void Rotate (Vector3 axis, float angle, Space space = Space.Self)
		{
			Quaternion q = Quaternion.AngleAxis (angle, axis);
			if (space == Space.Self) localRotation = localRotation * q;
			else rotation = q * rotation;
		}
		public void LookAt (Transform target) { LookAt (target.position, Vector3.up); }
		public void LookAt (Vector3 worldPosition) { LookAt (worldPosition, Vector3.up); }
		public void LookAt (Vector3 worldPosition, Vector3 worldUp)
		{
			Vector3 d = worldPosition - position;
			if (d.sqrMagnitude > 1e-10f) rotation = Quaternion.LookRotation (d, worldUp);
		}

		public Transform Find (string n)
		{
			Transform t = this;
			foreach (string part in n.Split ('/'))
			{
				Transform found = null;
				foreach (Transform c in t.children) if (c.name == part) { found = c; break; }
				if (found == null) return null;
				t = found;
			}
			return t;
		}
		public Transform FindChild (string n) { return Find (n); }
		/// <summary>
		/// A root gives 0 here, unlike Unity, which gives its index among the scene's roots.
		/// </summary>
		public int GetSiblingIndex () { return mParent == null ? 0 : mParent.children.IndexOf (this); }
		public void SetSiblingIndex (int index)
		{
			// On a root this does nothing, unlike Unity, which reorders the scene's roots.
			if (mParent == null) return;
			mParent.children.Remove (this);
			mParent.children.Insert (Mathf.Clamp (index, 0, mParent.children.Count), this);
		}
		public void SetAsFirstSibling () { SetSiblingIndex (0); }
		public void SetAsLastSibling () { SetSiblingIndex (int.MaxValue); }
	}
}
