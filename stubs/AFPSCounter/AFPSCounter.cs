// Stand-in for CodeStage's Advanced FPS Counter (counters with on/off switches; nothing is measured or drawn) and for the CodeStage.AntiCheat.ObscuredTypes namespace that src only imports.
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
