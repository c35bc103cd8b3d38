using UnityEngine;

namespace TalvoVia
{
	/// <summary>
	/// Main object of the PortalMap scene. Switches the map screen between the map view (mode 0)
	/// and the AR view of a capture place (mode 1).
	/// </summary>
	public class PortalMapMain : MonoBehaviour
	{
		public static PortalMapMain Instance
		{
			get;
			private set;
		}

		void Awake()
		{
			Instance = this;
		}

		void OnDestroy()
		{
			if (Instance == this)
			{
				Instance = null;
			}
		}

		public void OnCloseARView()
		{
			PortalMapUI ui = PortalMapUI.Current;
			if (ui == null)
			{
				return;
			}

			ui.FadeMode(1, false);
			ui.FadeMode(0, true);
		}
	}
}
