// The scene registry: scenes are not written; each scene name that the game loads builds the shortest list of the game's
// own components (and the engine parts they find in the scene) that it must hold.
using TalvoVia;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace GameStart
{
	static class Scenes
	{
		/// <summary> Side of the square town ground, in tiles. </summary>
		const int GridSize = 40;
		/// <summary> How far the arena's second zone lies from the first along z, in tiles. </summary>
		const int ArenaZoneOffset = 20;

		public static void Register ()
		{
			SceneManager.Registry["Town"] = () => BuildTown (1);
			SceneManager.Registry["Arena"] = () => BuildTown (2);
			SceneManager.Registry["PlayerCreation"] = () => { };
			SceneManager.Registry["PortalMap"] = BuildPortalMap;
			foreach (eRaceType race in new[] { eRaceType.Lucia, eRaceType.Union, eRaceType.Abyss })
			{
				SceneManager.Registry["Scene_" + race + "_01"] = () => { };
				SceneManager.Registry["map_town_" + race.ToString ().ToLower ()] = () => { };
			}
			SceneManager.Registry["map_arena"] = () => { };
			// The hero gacha's stage: its effect control (portal, sparks, an effect per hero grade, the hero's spawn point).
			SceneManager.Registry["Gacha"] = () => Object.Instantiate (Placeholders.Create ("HeroGachaEffectControl"));
		}

		/// <summary> The town or arena: the camera rig, the ground with its zones, the characters and the path graph. </summary>
		static void BuildTown (int zones)
		{
			var camera = new GameObject ("RtsCamera", typeof (Camera)) { tag = "MainCamera" };
			camera.AddComponent<RtsCamera> ();
			camera.AddComponent<RtsCameraInputController> ();

			AstarPath astar = new GameObject ("AstarPath").AddComponent<AstarPath> ();
			// The game's clock of the town: upgrade timers count down with its frame time.
			new GameObject ("GameTime").AddComponent<GameTime> ();
			if (zones > 1)
			{
				// The arena: the opponent's zone faces the player's across the middle, and the path graph covers both.
				astar.depth = (GridSize + ArenaZoneOffset) * 2;
				astar.center = new Vector3 (0f, 0f, ArenaZoneOffset / 2f);
				astar.Scan ();
			}
			new GameObject ("CharacterManager").AddComponent<CharacterManager> ();

			var groundObj = new GameObject ("Ground");
			groundObj.SetActive (false);
			Ground ground = groundObj.AddComponent<Ground> ();
			ground.GridSize = new Int2 (GridSize, GridSize);
			ground.zone = new Ground.Zone[zones];
			for (int i = 0; i < zones; i++)
			{
				var zone = new GameObject ("Zone" + i);
				zone.transform.SetParent (groundObj.transform, false);
				if (i == 1)
				{
					zone.transform.localPosition = new Vector3 (0f, 0f, ArenaZoneOffset);
					zone.transform.localRotation = Quaternion.Euler (0f, 180f, 0f);
				}
				ground.zone[i] = new Ground.Zone
				{
					buildingRoot = Child (zone, "Buildings").transform,
					characterRoot = Child (zone, "Characters").transform,
					gridRenderer = Child (zone, "Grid").AddComponent<MeshRenderer> (),
				};
			}
			var protectedArea = Child (groundObj, "ProtectedArea");
			protectedArea.AddComponent<MeshRenderer> ();
			protectedArea.SetActive (false);
			ground.goProtectedArea = protectedArea;
			groundObj.SetActive (true);
		}

		/// <summary>
		/// The portal map: a camera looking down on the map plane (where the bonus portals appear), the map with its location
		/// service (whose static map image comes from the GAME_MAP_URL setting, by default the server stand-in's blank
		/// image), and the main object that opens the map screen.
		/// </summary>
		static void BuildPortalMap ()
		{
			var camera = new GameObject ("MapCamera", typeof (Camera)) { tag = "MainCamera" };
			Camera cam = camera.GetComponent<Camera> ();
			cam.orthographic = true;
			cam.orthographicSize = 50f;
			camera.transform.position = new Vector3 (-50f, 100f, 5f);
			camera.transform.rotation = Quaternion.Euler (90f, 0f, 0f);

			GameObject prefab = Placeholders.Create ("GoogleMapsAPI");
			var maps = prefab.GetComponent<GoogleMapsAPI> ();
			string url = System.Environment.GetEnvironmentVariable ("GAME_MAP_URL");
			maps.strBaseURL = string.IsNullOrEmpty (url) ? "http://127.0.0.1:" + (System.Environment.GetEnvironmentVariable ("GAME_SERVER_PORT") ?? "5080") + "/map/staticmap?center=" : url;
			maps.m_kPortal.AddComponent<BoxCollider> ().size = new Vector3 (6f, 6f, 6f);
			maps.m_kPortal_Hidden.AddComponent<BoxCollider> ().size = new Vector3 (6f, 6f, 6f);
			new GameObject ("PortalMapMain").AddComponent<PortalMapMain> ().mapsAPI = Object.Instantiate (prefab).GetComponent<GoogleMapsAPI> ();
		}

		static GameObject Child (GameObject parent, string name)
		{
			var go = new GameObject (name);
			go.transform.SetParent (parent.transform, false);
			return go;
		}
	}
}
