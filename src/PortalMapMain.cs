using UnityEngine;

namespace TalvoVia
{
	/// <summary>
	/// Main object of the PortalMap scene. Opens the map screen, shows the GPS state, and switches
	/// the screen between the map view (mode 0) and the AR view of a capture place (mode 1), which
	/// opens when a portal on the map is tapped.
	/// </summary>
	public class PortalMapMain : MonoBehaviour
	{
		public static PortalMapMain Instance
		{
			get;
			private set;
		}

		public GoogleMapsAPI mapsAPI;

		int mPortalCount;

		void Awake()
		{
			Instance = this;
		}

		void Start()
		{
			Input.location.Start();
			UIManager.Instance.CreateAsync<PortalMapUI>();
		}

		void Update()
		{
			PortalMapUI ui = PortalMapUI.Current;
			if (ui == null)
			{
				return;
			}

			bool gpsOn = Input.location.status == LocationServiceStatus.Running;
			if (ui.statusObj.activeSelf == gpsOn)
			{
				ui.SetStatusText(!gpsOn, "GPS is disabled");
			}

			// The portals shown on the map, by their screen points (the player's eyes on the map).
			if (mapsAPI.m_kPortalRoot.childCount != mPortalCount && Camera.main != null)
			{
				mPortalCount = mapsAPI.m_kPortalRoot.childCount;
				foreach (Transform portal in mapsAPI.m_kPortalRoot)
				{
					Vector3 p = Camera.main.WorldToScreenPoint(portal.position);
					Debug.LogFormat("Portal at {0:F0} {1:F0}", p.x, p.y);
				}
			}

			// A tap on a portal of the map view opens the AR view of its place.
			if (!Input.GetMouseButtonUp(0) || !ui.modeWidgets[0].cachedGameObject.activeSelf || Camera.main == null)
			{
				return;
			}
			RaycastHit hit;
			if (Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out hit) && hit.transform.parent == mapsAPI.m_kPortalRoot)
			{
				ui.FadeMode(0, false);
				ui.FadeMode(1, true);
				ui.SetPlaceName(string.Format("{0:F5}, {1:F5}", Input.location.lastData.latitude, Input.location.lastData.longitude));
				ui.ShowARPlaceFar(false);
			}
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
