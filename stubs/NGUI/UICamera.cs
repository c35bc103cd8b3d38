// Stand-in for NGUI's UICamera and UIRoot: the registry of UI cameras and roots, and the click that reaches the clicked object.
using System.Collections.Generic;
using UnityEngine;

public class UICamera : MonoBehaviour
{
	public delegate void VoidDelegate (GameObject go);

	public static List<UICamera> list = new List<UICamera> ();
	public static VoidDelegate onClick;

	static GameObject sPressed;

	public bool useMouse = true;
	public bool useTouch = true;
	public bool useController = true;

	Camera mCam;

	public static UICamera first { get { return list.Count > 0 ? list[0] : null; } }

	// True while an event is being delivered to a UI object.
	public static bool isOverUI { get { return sPressed != null; } }

	public Camera cachedCamera
	{
		get
		{
			if (mCam == null) mCam = GetComponent<Camera> ();
			if (mCam == null) mCam = gameObject.AddComponent<Camera> ();
			return mCam;
		}
	}

	void OnEnable () { list.Add (this); }
	void OnDisable () { list.Remove (this); }

	// Sends the message to every behaviour on the object.
	public static void Notify (GameObject go, string funcName, object obj)
	{
		if (go != null && go.activeInHierarchy)
			go.SendMessage (funcName, obj, SendMessageOptions.DontRequireReceiver);
	}

	// A tap on the object as NGUI reports it: press, release, then the click.
	public static void Click (GameObject go)
	{
		if (go == null) return;
		sPressed = go;
		try
		{
			Notify (go, "OnPress", true);
			Notify (go, "OnPress", false);
			if (onClick != null) onClick (go);
			Notify (go, "OnClick", null);
		}
		finally { sPressed = null; }
	}
}

public class UIRoot : MonoBehaviour
{
	public static List<UIRoot> list = new List<UIRoot> ();

	void OnEnable () { list.Add (this); }
	void OnDisable () { list.Remove (this); }
}
