// Loads building, base and area prefabs from the building asset bundles and keeps them by id and asset name.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TalvoVia
{
	public class BuildingLoader
	{
		static BuildingLoader mInstance;

		Dictionary<string, GameObject> mPrefabs = new Dictionary<string, GameObject>();
		Dictionary<string, Action<GameObject>> mWaiting = new Dictionary<string, Action<GameObject>>();

		public static BuildingLoader Instance
		{
			get
			{
				if (mInstance == null)
					mInstance = new BuildingLoader();
				return mInstance;
			}
		}

		/// <summary>
		/// The loaded prefab, or null while it is not loaded (yet).
		/// </summary>
		public GameObject GetPrefab(string id, string assetName)
		{
			GameObject prefab;
			mPrefabs.TryGetValue(id + "/" + assetName, out prefab);
			return prefab;
		}

		/// <summary>
		/// The bundle is building/{id}/{race} for race variations, else building/{id}/common.
		/// Requests for a prefab already loading wait for that load; the callback only runs with a
		/// prefab.
		/// </summary>
		public void Load(string id, string assetName, bool variation, eRaceType race, Action<GameObject> callback)
		{
			string key = id + "/" + assetName;
			GameObject prefab = GetPrefab(id, assetName);
			if (prefab != null)
			{
				if (callback != null)
					callback(prefab);
				return;
			}

			Action<GameObject> waiting;
			if (mWaiting.TryGetValue(key, out waiting))
			{
				mWaiting[key] = waiting + callback;
				return;
			}
			mWaiting.Add(key, callback);

			string bundleName = string.Format("building/{0}/{1}", id.ToLower(), variation ? race.ToString().ToLower() : "common");
			Singleton<AssetBundleManager>.Instance.StartCoroutine(AssetBundleManager.GetAssetAsync<GameObject>(bundleName, assetName, loaded =>
			{
				Action<GameObject> callbacks;
				mWaiting.TryGetValue(key, out callbacks);
				mWaiting.Remove(key);

				if (loaded == null)
				{
					Debug.LogErrorFormat("Building prefab not found : {0} {1}", bundleName, assetName);
					return;
				}

				mPrefabs[key] = loaded;
				if (callbacks != null)
					callbacks(loaded);
			}));
		}
	}
}
