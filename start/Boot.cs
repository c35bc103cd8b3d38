// The engine's part of the start: the scene registry (scenes are not written: each scene name that the game loads builds the
// shortest list of the game's own components it must hold) and the first scene with the persistent objects.
using System;
using System.Linq;
using TalvoVia;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace GameStart
{
	public static class Boot
	{
		/// <summary> Starts an empty world and loads the first scene (GameMain, the UI root with UIManager and its camera). </summary>
		public static void Start ()
		{
			Engine.Reset ();
			Prefabs.Apply ();
			SceneManager.Registry[GameMain.titleSceneName] = BuildTitle;
			SceneManager.LoadScene (GameMain.titleSceneName);
			Engine.Step ();
		}

		/// <summary> The first scene: built once; its objects are kept across scene loads. </summary>
		static void BuildTitle ()
		{
			if (UIRoot.list.Count > 0) return;

			var camera = new GameObject ("Main Camera", typeof (Camera)) { tag = "MainCamera" };
			camera.transform.position = new Vector3 (0f, 40f, -40f);
			camera.transform.rotation = Quaternion.Euler (45f, 0f, 0f);
			UnityEngine.Object.DontDestroyOnLoad (camera);

			var root = new GameObject ("UI Root");
			root.SetActive (false);
			root.AddComponent<UIRoot> ();
			var uiCamera = new GameObject ("Camera", typeof (Camera));
			uiCamera.transform.SetParent (root.transform, false);
			uiCamera.GetComponent<Camera> ().orthographic = true;
			uiCamera.AddComponent<UICamera> ();
			var backpanel = new GameObject ("PopupBackpanel", typeof (UIPanel));
			backpanel.transform.SetParent (root.transform, false);
			UIManager manager = root.AddComponent<UIManager> ();
			manager.root = root;
			manager.popupBackpanel = backpanel.GetComponent<UIPanel> ();
			manager.loadingUI = NGUITools.AddChild (root, (GameObject)Resources.Load ("Prefabs/UI/LoadingUI")).GetComponent<LoadingUI> ();
			NGUITools.AddChild (root, (GameObject)Resources.Load ("Prefabs/UI/NetworkingUI"));
			root.SetActive (true);

			new GameObject ("GameMain").AddComponent<GameMain> ();
		}
	}
}
