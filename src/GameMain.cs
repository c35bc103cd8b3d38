using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace TalvoVia
{
	/// <summary>
	/// Runs the game: applies the settings and texts at start, and swaps the mode's scene element on SetMode.
	/// </summary>
	public class GameMain : Singleton<GameMain>
	{
		/// <summary> Named indexes into modeParams. </summary>
		public enum GameMainMambers
		{
			BattleMode,
			EventStageID,
			GoTBattleResopnse,
		}

		public eGameMode gameMode { get; private set; }
		public object[] modeParams { get; private set; }
		public bool isFirstRun { get; set; }

		/// <summary> Name of the first scene, which holds GameMain, the UI root and the Network. </summary>
		public static string titleSceneName = "Title";

		protected Component element;
		protected eMusicMode musicMode;
		protected bool musicMuted;
		protected bool soundMuted;

		void Awake()
		{
			DontDestroyOnLoad(gameObject);
			GameSetting.Init();
			Localization.Init();
			musicMuted = GameSetting.Instance.musicVolume == 0;
			soundMuted = GameSetting.Instance.soundVolume == 0;
		}

		void Start()
		{
			if (gameMode == eGameMode.None)
			{
				SetMode(eGameMode.Title);
			}
		}

		public void SetMode(eGameMode mode, params object[] p)
		{
			gameMode = mode;
			modeParams = p;

			UIManager uiManager = Singleton<UIManager>.Instance;
			LoadingUI loadingUI = uiManager.GetUI<LoadingUI>();
			if (mode != eGameMode.Title && loadingUI != null)
			{
				uiManager.StartCoroutine(loadingUI.Show());
			}
			uiManager.DestroyAll();

			if (element != null)
			{
				Destroy(element);
			}

			switch (mode)
			{
			case eGameMode.Title:
				element = gameObject.AddComponent<TitleScene>();
				break;
			case eGameMode.PlayerCreation:
				element = gameObject.AddComponent<PlayerCreationScene>();
				break;
			case eGameMode.Town:
			case eGameMode.Battle:
				element = gameObject.AddComponent<TownScene>();
				break;
			case eGameMode.PortalMap:
				element = gameObject.AddComponent<PortalMapScene>();
				break;
			}

			Scene scene = element as Scene;
			if (scene != null)
			{
				scene.Init();
			}
		}

		/// <summary> The first mode parameter of type T, or default(T). </summary>
		public T GetParam<T>()
		{
			if (modeParams != null)
			{
				foreach (object o in modeParams)
				{
					if (o is T)
					{
						return (T)o;
					}
				}
			}
			return default(T);
		}

		/// <summary> The active mode's element of type T, or null. </summary>
		public T GetElement<T>() where T : Component
		{
			return element as T;
		}

		/// <summary> Back to the first scene and the title mode. </summary>
		public void LoadTitleScene()
		{
			StopAllCoroutines();
			Singleton<UIManager>.Instance.DestroyAll();
			SceneManager.LoadScene(titleSceneName);
			SetMode(eGameMode.Title);
		}

		/// <summary> Asks (when a message is given), then wipes the local settings and starts again from the title. </summary>
		public void Reset(string msg = null)
		{
			if (!string.IsNullOrEmpty(msg))
			{
				PopupMessageBox.Show(string.Empty, msg, eMessageBoxType.OK_CANCEL, () => Reset());
				return;
			}

			File.Delete(Util.pathForDocumentsFile(GameSetting.FileName));
			GameSetting.Init();
			LoadTitleScene();
		}

		public void PlayMusic(eMusicMode mode, bool loop = true, float delay = 0f)
		{
			musicMode = mode;
			Debug.Log(string.Format("[GameMain] Music {0} (loop {1}, delay {2}, muted {3})", mode, loop, delay, musicMuted));
		}

		public void MuteMusic(bool mute)
		{
			musicMuted = mute;
		}

		public void MuteSound(bool mute)
		{
			soundMuted = mute;
		}
	}
}
