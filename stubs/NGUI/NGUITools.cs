// Stand-in for NGUI's NGUITools and NGUIText helpers that the game calls: children, components, layers, colours.
using UnityEngine;

public static class NGUITools
{
	// Instantiates the prefab under the parent, at its origin, on its layer.
	public static GameObject AddChild (GameObject parent, GameObject prefab)
	{
		GameObject go = Object.Instantiate (prefab);
		if (go != null && parent != null)
		{
			Transform t = go.transform;
			t.SetParent (parent.transform, false);
			t.localPosition = Vector3.zero;
			t.localRotation = Quaternion.identity;
			t.localScale = Vector3.one;
			go.layer = parent.layer;
		}
		return go;
	}

	public static T AddMissingComponent<T> (this GameObject go) where T : Component
	{
		T comp = go.GetComponent<T> ();
		if (comp == null) comp = go.AddComponent<T> ();
		return comp;
	}

	public static void SetActive (GameObject go, bool state)
	{
		if (go != null) go.SetActive (state);
	}

	public static void SetLayer (GameObject go, int layer)
	{
		go.layer = layer;
		Transform t = go.transform;
		for (int i = 0; i < t.childCount; ++i) SetLayer (t.GetChild (i).gameObject, layer);
	}
}

public static class NGUIText
{
	// Reads "RRGGBBAA", or "RRGGBB" with full alpha when fewer than eight digits follow the offset.
	public static Color ParseColor (string text, int offset = 0)
	{
		if (text.Length - offset < 8) return ParseColor24 (text, offset);
		return new Color (Hex (text, offset) / 255f, Hex (text, offset + 2) / 255f, Hex (text, offset + 4) / 255f, Hex (text, offset + 6) / 255f);
	}

	public static Color ParseColor24 (string text, int offset = 0)
	{
		return new Color (Hex (text, offset) / 255f, Hex (text, offset + 2) / 255f, Hex (text, offset + 4) / 255f);
	}

	static int Hex (string text, int at) { return Digit (text[at]) << 4 | Digit (text[at + 1]); }

	static int Digit (char c)
	{
		if (c >= '0' && c <= '9') return c - '0';
		if (c >= 'a' && c <= 'f') return c - 'a' + 10;
		if (c >= 'A' && c <= 'F') return c - 'A' + 10;
		return 15;
	}
}
