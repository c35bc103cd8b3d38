/*
 * Loads a scene from an asset bundle in steps. The level operation's Update does nothing until
 * AssetBundleManager reports the named bundle as loaded. It then starts
 * SceneManager.LoadSceneAsync, additively or not, and keeps the handle. The base class's IsDone
 * and GetProgress read that handle. The level subclass instead counts as done when the handle
 * finishes, or when no load started and a download error was reported.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
namespace TalvoVia
{
	public class AssetBundleLoadLevelBase : AssetBundleLoadOperation
	{
		protected AsyncOperation mAsyncOperation;

		public override bool Update()
		{
			return false;
		}

		public override bool IsDone()
		{	
			return (mAsyncOperation == null || mAsyncOperation.isDone);
		}
		public float GetProgress()
		{
			return mAsyncOperation == null ? 0f : mAsyncOperation.progress;
		}
	}

	public class AssetBundleLoadLevelOperation : AssetBundleLoadLevelBase
	{
		protected string m_AssetBundleName;
		protected string m_LevelName;
		protected bool m_IsAdditive;
		protected string m_DownloadingError;

		public AssetBundleLoadLevelOperation(string assetbundleName, string levelName, bool isAdditive)
		{
			m_AssetBundleName = assetbundleName;
			m_LevelName = levelName;
			m_IsAdditive = isAdditive;
		}

		public override bool Update()
		{
			// Once the scene load has been started, every later call returns false without
			// querying the manager again.
			if (mAsyncOperation != null)
				return false;

			// The manager also fills m_DownloadingError; IsDone reads it.
			LoadedAssetBundle bundle = AssetBundleManager.GetLoadedAssetBundle(m_AssetBundleName, out m_DownloadingError);
			if (bundle != null)
			{
				if (m_IsAdditive)
				{
					mAsyncOperation = SceneManager.LoadSceneAsync(m_LevelName,LoadSceneMode.Additive);
				}
				else
				{
					mAsyncOperation = SceneManager.LoadSceneAsync(m_LevelName);
				}
				return false;
			}
			else
				return true;
		}

		public override bool IsDone()
		{
			// This case only applies before the scene load starts. The error is logged on every
			// call that reaches it.
			if (mAsyncOperation == null && m_DownloadingError != null)
			{
				Debug.LogError(m_DownloadingError);
				return true;
			}

			return mAsyncOperation != null && mAsyncOperation.isDone;
		}
	}
}
