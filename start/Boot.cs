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
		/// <summary>
		/// Starts the game server stand-in in this process, on the loopback port that ServerList names (the GAME_SERVER_PORT
		/// setting, 5080 by default), keeping its players in the state file that the GAME_SERVER_STATE setting names
		/// (./ServerData/GameServerState.json by default), which every device shares. Where a game already hosts it on that
		/// port, this game joins it and null is returned.
		/// </summary>
		public static GameServer.Host StartServer (string stateFile = null)
		{
			string setting = Environment.GetEnvironmentVariable ("GAME_SERVER_PORT");
			int port = string.IsNullOrEmpty (setting) ? 5080 : int.Parse (setting);
			stateFile = stateFile ?? Environment.GetEnvironmentVariable ("GAME_SERVER_STATE");
			if (string.IsNullOrEmpty (stateFile)) stateFile = System.IO.Path.Combine ("ServerData", "GameServerState.json");
			System.IO.Directory.CreateDirectory (System.IO.Path.GetDirectoryName (System.IO.Path.GetFullPath (stateFile)));
			GameServer.Host server;
			try { server = GameServer.Host.Start (port, stateFile, Application.dataPath); }
			catch (System.IO.IOException) when (port != 0) { return null; }
			Environment.SetEnvironmentVariable ("GAME_SERVER_PORT", server.Port.ToString ());
			return server;
		}

		/// <summary> Starts an empty world and loads the first scene (GameMain, the UI root with UIManager and its camera). </summary>
		public static void Start ()
		{
			Engine.Reset ();
			Prefabs.Apply ();
			SceneManager.Registry[GameMain.titleSceneName] = BuildTitle;
			Scenes.Register ();
			SceneManager.LoadScene (GameMain.titleSceneName);
			Engine.Step ();
		}

		/// <summary> The first scene: its camera, and once, the objects kept across scene loads. </summary>
		static void BuildTitle ()
		{
			new GameObject ("Main Camera", typeof (Camera)) { tag = "MainCamera" };
			if (UIRoot.list.Count > 0) return;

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
			manager.languageAtlases = new[] { Resources.Load<UIAtlas> ("Atlas_Korean"), Resources.Load<UIAtlas> ("Atlas_English") };
			manager.loadingUI = NGUITools.AddChild (root, (GameObject)Resources.Load ("Prefabs/UI/LoadingUI")).GetComponent<LoadingUI> ();
			NGUITools.AddChild (root, (GameObject)Resources.Load ("Prefabs/UI/NetworkingUI"));
			root.SetActive (true);

			new GameObject ("GameMain").AddComponent<GameMain> ();
		}
	}
}
