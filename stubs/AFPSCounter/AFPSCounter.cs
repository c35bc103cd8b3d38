// Stand-in for CodeStage's Advanced FPS Counter: an object with its counters' on/off switches; nothing is measured or drawn.
using UnityEngine;

namespace CodeStage.AdvancedFPSCounter
{
	public class AFPSCounter : MonoBehaviour
	{
		public class Counter
		{
			public bool Enabled = true;
		}

		public static AFPSCounter Instance { get; private set; }
		public Counter fpsCounter = new Counter ();
		public Counter memoryCounter = new Counter ();
		public Counter deviceInfoCounter = new Counter ();

		public static AFPSCounter AddToScene ()
		{
			if (Instance == null)
				new GameObject ("Advanced FPS Counter").AddComponent<AFPSCounter> ();
			return Instance;
		}

		void Awake ()
		{
			if (Instance == null) {
				Instance = this;
				DontDestroyOnLoad (gameObject);
			}
		}

		void OnDestroy ()
		{
			if (Instance == this)
				Instance = null;
		}
	}
}

// Src imports this namespace and uses nothing from it.
namespace CodeStage.AntiCheat.ObscuredTypes
{
	internal class ImportOnly { }
}
