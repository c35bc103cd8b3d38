// Keeps the instances made from each prefab and hands out an inactive one before making another.
using System.Collections.Generic;
using UnityEngine;

namespace TalvoVia
{
	public class GameObjectPool : MonoBehaviour
	{
		static Dictionary<GameObject, List<GameObject>> mPools = new Dictionary<GameObject, List<GameObject>>();

		/// <summary>
		/// Also a coroutine host for work that must outlive the entity that started it.
		/// </summary>
		public static GameObjectPool Instance { get; private set; }

		void Awake()
		{
			Instance = this;
		}

		void OnDestroy()
		{
			// Pooled instances are children of this object and go with it.
			if (Instance == this)
			{
				Instance = null;
				mPools.Clear();
			}
		}

		/// <summary>
		/// An inactive pooled instance, or a new one when all are in use.
		/// </summary>
		public static GameObject GetNextObject(GameObject prefab, bool activate)
		{
			if (prefab == null)
				return null;

			List<GameObject> pool = GetPool(prefab);
			GameObject go = pool.Find(o => !o.activeSelf);
			if (go == null)
				go = Create(prefab, pool);

			go.SetActive(activate);
			return go;
		}

		public static int GetPoolCount(GameObject prefab)
		{
			return prefab == null ? 0 : GetPool(prefab).Count;
		}

		public static void PreloadObject(GameObject prefab, int count)
		{
			if (prefab == null)
				return;

			List<GameObject> pool = GetPool(prefab);
			for (int i = 0; i < count; i++)
				Create(prefab, pool).SetActive(false);
		}

		/// <summary>
		/// Instances destroyed elsewhere (with a parent they were attached to) are dropped.
		/// </summary>
		static List<GameObject> GetPool(GameObject prefab)
		{
			List<GameObject> pool;
			if (!mPools.TryGetValue(prefab, out pool))
			{
				pool = new List<GameObject>();
				mPools.Add(prefab, pool);
			}
			pool.RemoveAll(o => o == null);
			return pool;
		}

		static GameObject Create(GameObject prefab, List<GameObject> pool)
		{
			GameObject go = Instantiate(prefab);
			go.name = prefab.name;
			if (Instance != null)
				go.transform.SetParent(Instance.transform, false);
			pool.Add(go);
			return go;
		}
	}
}
