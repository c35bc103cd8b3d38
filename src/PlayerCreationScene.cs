/*
 * Sets up the race selection screen. Init loads the PlayerCreation scene and one scene per race
 * through AssetBundleManager, then gathers each race scene's root objects under a hidden per-race
 * GameObject. It then creates the UI, ends the loading screen and starts the music. SetRace later
 * shows one race root at a time.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using MSGPACK;

namespace TalvoVia
{
	public class PlayerCreationScene : Scene
	{
		public PlayerCreationUI ui { get; protected set; }
		
		protected GameObject[] raceObjs;
		protected eRaceType currentRace;

		void OnDestroy()
	    {
			// Destroys the UI only while the UIManager still exists.
			if(this.ui != null) {
				if(Singleton<UIManager>.Instance) {
					Singleton<UIManager>.Instance.Destroy(ui);
				}
			}
	    }

		public override void Init()
		{
			StartCoroutine(ProcessInit());
		}

		IEnumerator ProcessInit()
		{
	        UnityEngine.SceneManagement.SceneManager.LoadScene("PlayerCreation");

	        raceObjs = new GameObject[3];
	        for (int i = 0; i < raceObjs.Length; i++) {
	            var request = AssetBundleManager.LoadLevelAsync("race_selection", string.Format("Scene_{0}_01", (eRaceType)(i + 1)), true);
	            while (!request.IsDone()) {
	                yield return null;
	            }
	        }

			// Scene 0 is skipped. Scene i becomes the root named after (eRaceType)i and is stored
			// at raceObjs[i - 1], so scene 1 fills raceObjs[0].
			for(int i = 1; i < UnityEngine.SceneManagement.SceneManager.sceneCount; i++) {
				var scene = UnityEngine.SceneManagement.SceneManager.GetSceneAt(i);
				var raceRoot = new GameObject(((eRaceType)i).ToString());
				foreach(var go in scene.GetRootGameObjects()) {
					go.transform.SetParent(raceRoot.transform, false);
				}
				raceRoot.SetActive(false);
				
				raceObjs[i - 1] = raceRoot;
			}

			Singleton<UIManager>.Instance.CreateAsync<PlayerCreationUI>((newUI, parms)=>{
				this.ui = newUI;

				LoadingUI loadingUI = Singleton<UIManager>.Instance.GetUI<LoadingUI>();
				StartCoroutine(loadingUI.EndLoading());

				TitleUI titleUI = Singleton<UIManager>.Instance.GetUI<TitleUI>();
				if(titleUI)
					Singleton<UIManager>.Instance.Destroy(titleUI);
			});
			Singleton<GameMain>.Instance.PlayMusic(eMusicMode.Campaign);
	    }

		/// <summary>
		/// Waits one unscaled second before hiding the old race, and only then shows the new one.
		/// NONE means nothing is shown yet, and choosing the current race does nothing.
		/// </summary>
		IEnumerator ChangeRace(eRaceType race)
		{
			if(currentRace == race) {
				yield break;
			}

			if(currentRace != eRaceType.NONE) {
				var oldRaceObj = raceObjs[(int)currentRace - 1];
				yield return new WaitForSecondsRealtime(1f);
				oldRaceObj.SetActive(false);
			}

			currentRace = race;
			var raceObj = raceObjs[(int)currentRace - 1];
			raceObj.SetActive(true);
		}

		public void SetRace(eRaceType race)
		{
			StartCoroutine(ChangeRace(race));
		}
	}
}
