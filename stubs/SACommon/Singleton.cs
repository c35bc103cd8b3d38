// Stand-in for Stan's Assets' SA.Common.Pattern.Singleton: Instance finds the component in the scene or makes an object for it.
using UnityEngine;

namespace SA.Common.Pattern
{
	public abstract class Singleton<T> : MonoBehaviour where T : MonoBehaviour
	{
		static T sInstance;

		public static T Instance {
			get {
				if (sInstance == null) {
					sInstance = FindObjectOfType<T> ();
					if (sInstance == null) {
						var go = new GameObject (typeof (T).Name);
						DontDestroyOnLoad (go);
						sInstance = go.AddComponent<T> ();
					}
				}
				return sInstance;
			}
		}
	}
}
