/*
 * Switches to the PortalMap scene, frees unused assets and memory, then has the loading UI end its
 * loading.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace TalvoVia
{
	public class PortalMapScene : MonoBehaviour
	{
		private IEnumerator Start()
		{
			SceneManager.LoadScene("PortalMap");
			// LoadScene finishes on the next frame, so wait one frame before unloading.
			yield return null;
			AsyncOperation asyncOperation = Resources.UnloadUnusedAssets();
			while (!asyncOperation.isDone)
			{
				yield return null;
			}
			GC.Collect();
			yield return null;
			LoadingUI loadingUI = Singleton<UIManager>.Instance.GetUI<LoadingUI>();
			base.StartCoroutine(loadingUI.EndLoading());
			yield break;
		}
	}
}
