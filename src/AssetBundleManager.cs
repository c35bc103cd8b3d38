using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace TalvoVia
{
	/// <summary>
	/// Loads the game's asset bundles from the patch server. The manifest bundle is named after the
	/// platform folder (Util.GetPlatformName) and every bundle is fetched from
	/// "&lt;source url&gt;/&lt;platform&gt;/&lt;bundle name&gt;", through the download cache, keyed by the
	/// bundle hash that the manifest gives. Loads are counted per bundle, and the instance's Update
	/// drives downloads and the operations waiting for them.
	/// </summary>
	public class AssetBundleManager : Singleton<AssetBundleManager>
	{
		class Download
		{
			public WWW www;
			public int referencedCount = 1;
		}

		static string sBaseDownloadingURL;
		static string sManifestName;
		static AssetBundleManifest sManifest;
		static readonly Dictionary<string, LoadedAssetBundle> sLoadedAssetBundles = new Dictionary<string, LoadedAssetBundle>();
		static readonly Dictionary<string, Download> sDownloads = new Dictionary<string, Download>();
		static readonly Dictionary<string, string> sDownloadingErrors = new Dictionary<string, string>();
		static readonly List<AssetBundleLoadOperation> sInProgressOperations = new List<AssetBundleLoadOperation>();

		/// <summary>True once the manifest is loaded, so bundles can be fetched.</summary>
		public static bool IsInit
		{
			get { return sManifest != null; }
		}

		public static void SetSourceAssetBundleURL(string absolutePath)
		{
			if (!absolutePath.EndsWith("/"))
			{
				absolutePath += "/";
			}
			sBaseDownloadingURL = absolutePath + Util.GetPlatformName() + "/";
		}

		/// <summary>
		/// Starts loading the manifest from the patch server; returns the operation to wait for, or
		/// null when the platform has no bundle folder.
		/// </summary>
		public static AssetBundleLoadOperation Initialize()
		{
			sManifest = null;
			if (sManifestName != null)
			{
				LoadedAssetBundle old;
				if (sLoadedAssetBundles.TryGetValue(sManifestName, out old))
				{
					old.m_AssetBundle.Unload(true);
					sLoadedAssetBundles.Remove(sManifestName);
				}
			}

			sManifestName = Util.GetPlatformName();
			if (sManifestName == null)
			{
				Debug.LogError("[AssetBundle] No asset bundle folder for platform " + Application.platform);
				return null;
			}

			LoadAssetBundle(sManifestName, true);
			return AddOperation(new LoadManifestOperation(sManifestName));
		}

		/// <summary>
		/// The bundles that are not yet in the download cache, as download url and hash; null when
		/// the manifest is not loaded.
		/// </summary>
		public static Dictionary<string, Hash128> GetPatchInfo()
		{
			if (sManifest == null)
			{
				return null;
			}

			var patchInfo = new Dictionary<string, Hash128>();
			foreach (string bundleName in sManifest.GetAllAssetBundles())
			{
				string url = sBaseDownloadingURL + bundleName;
				Hash128 hash = sManifest.GetAssetBundleHash(bundleName);
				if (!Caching.IsVersionCached(url, hash))
				{
					patchInfo[url] = hash;
				}
			}
			return patchInfo;
		}

		/// <summary>
		/// Loads an asset from a bundle, then calls callback with it, or with null when it could not be
		/// loaded. Run it as a coroutine.
		/// </summary>
		public static IEnumerator GetAssetAsync<T>(string assetBundleName, string assetName, Action<T> callback) where T : UnityEngine.Object
		{
			LoadAssetBundle(assetBundleName, false);
			LoadAssetOperation operation = AddOperation(new LoadAssetOperation(assetBundleName, assetName, typeof(T)));

			while (!operation.IsDone())
			{
				yield return null;
			}

			T asset = operation.GetAsset<T>();
			if (asset == null && !operation.bundleFailed)
			{
				Debug.LogErrorFormat("[AssetBundle] Asset {0} not found in bundle {1}", assetName, assetBundleName);
			}
			if (callback != null)
			{
				callback(asset);
			}
		}

		/// <summary>Loads the scene levelName from a bundle, alone or added to the open scenes.</summary>
		public static AssetBundleLoadOperation LoadLevelAsync(string assetBundleName, string levelName, bool isAdditive)
		{
			LoadAssetBundle(assetBundleName, false);
			return AddOperation(new AssetBundleLoadLevelOperation(assetBundleName, levelName, isAdditive));
		}

		/// <summary>
		/// The loaded bundle, or null with error set when its download failed. A bundle neither loaded
		/// nor on its way (unloaded meanwhile) is loaded again.
		/// </summary>
		public static LoadedAssetBundle GetLoadedAssetBundle(string assetBundleName, out string error)
		{
			string name = NormalizeName(assetBundleName);
			if (sDownloadingErrors.TryGetValue(name, out error))
			{
				return null;
			}

			LoadedAssetBundle bundle;
			if (sLoadedAssetBundles.TryGetValue(name, out bundle))
			{
				return bundle;
			}

			if (!sDownloads.ContainsKey(name))
			{
				LoadAssetBundle(name, name == sManifestName);
				sDownloadingErrors.TryGetValue(name, out error);
			}
			return null;
		}

		/// <summary>Drops one use of a bundle, and unloads it when no use is left.</summary>
		public static void UnloadAssetBundle(string assetBundleName, bool unloadAllLoadedObjects)
		{
			string name = NormalizeName(assetBundleName);
			sDownloadingErrors.Remove(name);

			LoadedAssetBundle bundle;
			if (!sLoadedAssetBundles.TryGetValue(name, out bundle))
			{
				return;
			}

			if (--bundle.m_ReferencedCount <= 0)
			{
				bundle.m_AssetBundle.Unload(unloadAllLoadedObjects);
				sLoadedAssetBundles.Remove(name);
			}
		}

		/// <summary>Unloads every loaded bundle; objects already taken from them stay.</summary>
		public static void UnloadAssetBundleAll()
		{
			foreach (LoadedAssetBundle bundle in sLoadedAssetBundles.Values)
			{
				bundle.m_AssetBundle.Unload(false);
			}
			sLoadedAssetBundles.Clear();
			sDownloadingErrors.Clear();
		}

		/// <summary>Hands an operation to the instance, made if need be, whose Update drives it.</summary>
		static T AddOperation<T>(T operation) where T : AssetBundleLoadOperation
		{
			if (Singleton<AssetBundleManager>.Instance != null)
			{
				sInProgressOperations.Add(operation);
			}
			return operation;
		}

		static string NormalizeName(string assetBundleName)
		{
			// Bundle names are lower case; the manifest bundle keeps its platform name.
			return assetBundleName == sManifestName ? assetBundleName : assetBundleName.ToLowerInvariant();
		}

		/// <summary>
		/// Counts one more use of a bundle, starting its download when it is neither loaded nor on
		/// its way. The manifest is fetched fresh; other bundles go through the cache.
		/// </summary>
		static void LoadAssetBundle(string assetBundleName, bool isManifest)
		{
			string name = NormalizeName(assetBundleName);

			LoadedAssetBundle bundle;
			if (sLoadedAssetBundles.TryGetValue(name, out bundle))
			{
				bundle.m_ReferencedCount++;
				return;
			}

			Download download;
			if (sDownloads.TryGetValue(name, out download))
			{
				download.referencedCount++;
				return;
			}

			sDownloadingErrors.Remove(name);
			if (!isManifest && sManifest == null)
			{
				sDownloadingErrors[name] = string.Format("[AssetBundle] Cannot load bundle {0}: the manifest is not loaded (call Initialize first)", name);
				return;
			}

			string url = sBaseDownloadingURL + name;
			download = new Download();
			download.www = isManifest ? new WWW(url) : WWW.LoadFromCacheOrDownload(url, sManifest.GetAssetBundleHash(name));
			sDownloads.Add(name, download);
		}

		void Update()
		{
			if (sDownloads.Count > 0)
			{
				var finished = new List<string>();
				foreach (KeyValuePair<string, Download> pair in sDownloads)
				{
					WWW www = pair.Value.www;
					if (www.error != null)
					{
						sDownloadingErrors[pair.Key] = string.Format("[AssetBundle] Failed downloading bundle {0} from {1}: {2}", pair.Key, www.url, www.error);
						finished.Add(pair.Key);
					}
					else if (www.isDone)
					{
						AssetBundle assetBundle = www.assetBundle;
						if (assetBundle == null)
						{
							sDownloadingErrors[pair.Key] = string.Format("[AssetBundle] {0} is not a valid asset bundle", pair.Key);
						}
						else
						{
							var loaded = new LoadedAssetBundle(assetBundle);
							loaded.m_ReferencedCount = pair.Value.referencedCount;
							sLoadedAssetBundles[pair.Key] = loaded;
						}
						finished.Add(pair.Key);
					}
				}

				foreach (string name in finished)
				{
					sDownloads[name].www.Dispose();
					sDownloads.Remove(name);
				}
			}

			for (int i = 0; i < sInProgressOperations.Count;)
			{
				if (sInProgressOperations[i].Update())
				{
					++i;
				}
				else
				{
					sInProgressOperations.RemoveAt(i);
				}
			}
		}

		/// <summary>Waits for a bundle, then loads one asset of it asynchronously.</summary>
		class LoadAssetOperation : AssetBundleLoadAssetOperation
		{
			readonly string mAssetBundleName;
			readonly string mAssetName;
			readonly Type mType;
			protected AssetBundleRequest mRequest;
			protected string mDownloadingError;

			public LoadAssetOperation(string assetBundleName, string assetName, Type type)
			{
				mAssetBundleName = assetBundleName;
				mAssetName = assetName;
				mType = type;
			}

			/// <summary>True when the bundle could not be had (the error is logged once).</summary>
			public bool bundleFailed
			{
				get { return mDownloadingError != null; }
			}

			public override T GetAsset<T>()
			{
				return (mRequest != null && mRequest.isDone) ? mRequest.asset as T : null;
			}

			/// <summary>Keeps updating until the asset load has started or the bundle failed.</summary>
			public override bool Update()
			{
				if (mRequest != null)
				{
					return false;
				}

				LoadedAssetBundle bundle = GetLoadedAssetBundle(mAssetBundleName, out mDownloadingError);
				if (bundle != null)
				{
					mRequest = bundle.m_AssetBundle.LoadAssetAsync(mAssetName, mType);
					return false;
				}
				return mDownloadingError == null;
			}

			public override bool IsDone()
			{
				if (mRequest == null && mDownloadingError != null)
				{
					Debug.LogError(mDownloadingError);
					return true;
				}
				return mRequest != null && mRequest.isDone;
			}
		}

		/// <summary>Loads the manifest bundle and keeps its AssetBundleManifest as the manager's.</summary>
		class LoadManifestOperation : LoadAssetOperation
		{
			public LoadManifestOperation(string manifestName)
				: base(manifestName, "AssetBundleManifest", typeof(AssetBundleManifest))
			{
			}

			public override bool Update()
			{
				base.Update();
				return !TakeManifest() && mDownloadingError == null;
			}

			public override bool IsDone()
			{
				TakeManifest();
				return base.IsDone();
			}

			bool TakeManifest()
			{
				if (mRequest == null || !mRequest.isDone)
				{
					return false;
				}
				if (sManifest == null)
				{
					sManifest = GetAsset<AssetBundleManifest>();
				}
				return true;
			}
		}
	}
}
