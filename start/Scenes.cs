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

		public static void Register ()
		{
			SceneManager.Registry["Town"] = () => BuildTown (1);
			SceneManager.Registry["Arena"] = () => BuildTown (2);
			SceneManager.Registry["PlayerCreation"] = () => { };
			SceneManager.Registry["PortalMap"] = () => { };
			foreach (eRaceType race in new[] { eRaceType.Lucia, eRaceType.Union, eRaceType.Abyss })
			{
				SceneManager.Registry["Scene_" + race + "_01"] = () => { };
				SceneManager.Registry["map_town_" + race.ToString ().ToLower ()] = () => { };
			}
			SceneManager.Registry["map_arena"] = () => { };
			SceneManager.Registry["Gacha"] = () => { };
		}

		/// <summary> The town or arena: the camera rig, the ground with its zones, the characters and the path graph. </summary>
		static void BuildTown (int zones)
		{
			var camera = new GameObject ("RtsCamera", typeof (Camera)) { tag = "MainCamera" };
			camera.AddComponent<RtsCamera> ();
			camera.AddComponent<RtsCameraInputController> ();

			new GameObject ("AstarPath").AddComponent<AstarPath> ();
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

		static GameObject Child (GameObject parent, string name)
		{
			var go = new GameObject (name);
			go.transform.SetParent (parent.transform, false);
			return go;
		}
	}
}
