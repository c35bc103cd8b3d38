using UnityEngine;

namespace TalvoVia
{
	/// <summary>
	/// One instance per type: found in the scene, or made on first use, and kept across scene loads.
	/// Returns null once the application is quitting, so destructors can test it.
	/// </summary>
	public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
	{
		static T mInstance;
		protected static bool applicationIsQuitting = false;

		public static T Instance
		{
			get
			{
				if (applicationIsQuitting)
				{
					return null;
				}

				if (mInstance == null)
				{
					mInstance = (T)FindObjectOfType(typeof(T));
					if (mInstance == null)
					{
						GameObject singleton = new GameObject(typeof(T).Name);
						mInstance = singleton.AddComponent<T>();
					}

					DontDestroyOnLoad(mInstance.gameObject);
				}

				return mInstance;
			}
		}

		protected virtual void OnApplicationQuit()
		{
			applicationIsQuitting = true;
		}
	}
}
