/*
 * Static cache of effect prefabs keyed by uid, loaded asynchronously from asset bundles and handed
 * to GameObjectPool for instances. Preload stores a null placeholder and starts a load. Requests
 * that arrive while the placeholder is null are counted and applied by Add when the load finishes.
 * Play and GetNextObject return null for unknown uids. Clear runs when the component is destroyed
 * and drops everything.
 */
using UnityEngine;
using System.Collections.Generic;

namespace TalvoVia
{
    public class EffectPool : MonoBehaviour
    {
        /// <summary>
        /// A key with a null value marks a load in progress. A load that returns nothing also
        /// leaves null stored.
        /// </summary>
        private static Dictionary<string, GameObject> mDictionary = new Dictionary<string, GameObject>();

        /// <summary>
        /// Instance counts requested while a uid's load is pending. Add consumes and removes them.
        /// </summary>
        private static Dictionary<string, int> mTempPreloadCount = new Dictionary<string, int>();

        /// <summary>
        /// Number of loads started and not yet finished. isLoadingCompleted is true at zero.
        /// </summary>
        private static int mLoadingCount = 0;

        /// <summary>
        /// Each load captures this value when it starts. Clear increments it so callbacks from
        /// before a Clear are ignored.
        /// </summary>
        private static int mGeneration = 0;

        public static bool isLoadingCompleted { get { return mLoadingCount == 0; } }

        public static GameObject GetPrefab(string uid)
        {
            GameObject _Prefab;
            if (mDictionary.TryGetValue(uid, out _Prefab))
            {
                return _Prefab;
            }

            return null;
        }

        public static GameObject GetNextObject(string uid)
        {
            GameObject _Prefab;
            if (mDictionary.TryGetValue(uid, out _Prefab))
            {
                return GameObjectPool.GetNextObject(_Prefab, true);
            }

            return null;
        }

        public static GameObject Play(string uid, Vector3 position)
        {
            GameObject _NextObject = GetNextObject(uid);
            if (_NextObject != null)
            {
                _NextObject.transform.position = position;

                // Clearing and simulating zero seconds resets the first particle system found, so
                // a reused instance restarts from the beginning.
                ParticleSystem _ParticleSystem = _NextObject.GetComponentInChildren<ParticleSystem>();
                if (_ParticleSystem != null)
                {
                    _ParticleSystem.Clear();
                    _ParticleSystem.Simulate(0f);
                    _ParticleSystem.Play();
                }
                return _NextObject;
            }

            return null;
        }

        /// <summary>
        /// Looks up bundle and asset names by effect id and does nothing for an unknown id. The id
        /// itself becomes the cache key.
        /// </summary>
        public static void Preload(string id, int count = 1)
        {
            EffectData _EffectData = DataManager.GetEffectData(id);
            if (_EffectData == null)
            {
                return;
            }

            Preload(id, _EffectData.assetBundleName, _EffectData.assetName, count);
        }

        public static void Preload(string uid, string assetBundleName, string assetName, int count = 1)
        {
            if (string.IsNullOrEmpty(uid))
            {
                return;
            }

            GameObject _Prefab;
            // A known uid is either loading or loaded, so no second load is started.
            if (mDictionary.TryGetValue(uid, out _Prefab))
            {
                if (_Prefab == null)
                {
                    int _TempPreloadCount;
                    if (mTempPreloadCount.TryGetValue(uid, out _TempPreloadCount))
                    {
                        // Pending requests accumulate but are capped at 5, so 3 followed by 4
                        // gives 5.
                        mTempPreloadCount[uid] = Mathf.Min(5, mTempPreloadCount[uid] + count);
                    }
                    else
                    {
                        mTempPreloadCount.Add(uid, count);
                    }
                }
                else
                {
                    int _CacheCount = GameObjectPool.GetPoolCount(_Prefab);
                    if (_CacheCount < 5)
                    {
                        // Tops up toward 5. With GetPoolCount at 3 and count 4, PreloadObject is
                        // asked for 2.
                        int _Count = Mathf.Min(5 - _CacheCount, count);
                        GameObjectPool.PreloadObject(_Prefab, _Count);
                    }
                }

                return;
            }

            // The placeholder is added before the load starts, so a repeat Preload takes the
            // pending branch above.
            mDictionary.Add(uid, null);
            mLoadingCount++;
            int generation = mGeneration;

            Singleton<AssetBundleManager>.Instance.StartCoroutine(AssetBundleManager.GetAssetAsync<GameObject>(assetBundleName, assetName, delegate (GameObject prefab)
            {
                // A callback from before Clear returns without touching the counter or dictionary,
                // since Clear already reset both.
                if (generation != mGeneration)
                {
                    return;
                }

                mLoadingCount--;

                Add(uid, prefab);
            }));
        }

        private static void Add(string uid, GameObject prefab)
        {
            // A pending count overrides the default of one instance and is removed once used. A
            // null prefab stays stored, so later Preload calls for that uid only add to the
            // pending count.
            mDictionary[uid] = prefab;

            int count;
            if (!mTempPreloadCount.TryGetValue(uid, out count))
            {
                count = 1;
            }
            else
            {
                mTempPreloadCount.Remove(uid);
            }

            if (prefab != null)
            {
                GameObjectPool.PreloadObject(prefab, count);
            }
        }

        /// <summary>
        /// Static state outlives this component, so destroying it empties the cache. Loads still
        /// running are ignored when they finish.
        /// </summary>
        public static void Clear()
        {
            mGeneration++;
            mDictionary.Clear();
            mTempPreloadCount.Clear();
            // Resetting the counter makes isLoadingCompleted true at once, since stale callbacks
            // no longer decrement it.
            mLoadingCount = 0;
        }

        private void OnDestroy()
        {
            Clear();
        }
    }
}
