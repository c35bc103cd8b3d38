/*
 * Keeps one grid of cells per zone, turns world points into tile positions and back, and records
 * which building holds each cell and how many landed buildings protect it. OccupySet writes the
 * cell state and the pathfinding tags when a building lands or lifts off. SetProtectedArea later
 * reads the protect counts to build one combined overlay mesh. The Buildings list feeds every
 * other part: the per-frame ticks, the lookups, the counts against the MainHall level, storage
 * sharing, hero links and Mesh Baker batching. Awake must run before any cell is read, because it
 * is where the cell arrays are created.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using System.Linq;
using DestMath;
using DG.Tweening;
using DigitalOpus.MB.Core;
using Pathfinding;

namespace TalvoVia
{
	[ScriptExecutionOrderAttribute(eScriptExecutionOrder.Ground)]
	public class Ground : MonoBehaviour
	{
		/// <summary>
		/// Set in Awake. If more than one Ground wakes, the last one to do so stays here.
		/// </summary>
		public static Ground Instance;

		/// <summary>
		/// A zone has its own roots, its own grid renderer and its own cells. The grid methods
		/// below only read the zone chosen by activeZoneIndex.
		/// </summary>
		[System.Serializable]
		public class Zone
		{
			public Transform buildingRoot;
			public Transform characterRoot;
			public Renderer gridRenderer;
			/// <summary>
			/// Indexed [x, z] and sized GridSize. Unity does not serialize multidimensional arrays,
			/// so this array exists only once Awake has filled it.
			/// </summary>
			public CellInfo[,] Cells;
		}

		public Zone[] zone;

		/// <summary>
		/// building is set on footprint cells only. protectRef also counts the one-tile ring around
		/// each landed building. protectCheck is scratch state for SetProtectedArea.
		/// </summary>
		public class CellInfo
		{
			public Building building;
			internal bool protectCheck;
			
			/// <summary>
			/// OccupySet raises this when a building lands and lowers it when the building lifts
			/// off. Where two landed buildings' rings overlap, the count is 2, and removing one of
			/// them leaves the cell protected.
			/// </summary>
			public int protectRef;
			public bool isProtected { get { return protectRef > 0 ? true : false; } }
		}

		/// <summary>
		/// The index is not range-checked, so it must stay within zone.Length.
		/// </summary>
		public Zone activeZone { get { return zone[activeZoneIndex]; } }
		public int activeZoneIndex { get; set; }
		public CellInfo[,] activeCells { get { return activeZone.Cells; } }
		public Transform activeBuildingRoot { get { return activeZone.buildingRoot; } }
		public Renderer activeGridRenderer { get { return activeZone.gridRenderer; } }

		/// <summary>
		/// World units per tile on x and z. Every tile-to-position formula below multiplies by it.
		/// </summary>
		public Int2 UnitSize = Int2.one;
		public int SubGridSize = 2;

		/// <summary>
		/// Tile counts on x and z. Awake sizes the cell arrays from this value, and the grid is
		/// centered on its root's origin.
		/// </summary>
		public Int2 GridSize;

		/// <summary>
		/// Number of tile rows at each edge where a building footprint may not go. Move, InGrid and
		/// MoveToVacantTilePos all use it.
		/// </summary>
		public int buildableBorderSize = 2;

		/// <summary>
		/// Every building made by AddBuilding, from all zones. Most queries below search this list,
		/// and only some of them filter by zone.
		/// </summary>
		public List<Building> Buildings = new List<Building>();

		public GameObject goProtectedArea;
		/// <summary>
		/// A pool of overlay quads. SetProtectedArea adds to it as needed, never removes from it,
		/// and deactivates the entries it doesn't use.
		/// </summary>
		private List<GameObject> goProtectedTileObjs = new List<GameObject>();

		private Renderer mProtectedAreaRenderer;
		/// <summary>
		/// The last fade tween. ShowProtectedArea kills it before starting a new one, so fades do
		/// not overlap.
		/// </summary>
		private Tweener mProtectedAreaShowTweener;

		private void Awake()
		{
			Instance = this;
			
			for (int zi = 0; zi < zone.Length; zi++)
			{
				zone[zi].Cells = new CellInfo[GridSize.x, GridSize.y];

				for (int z = 0; z < GridSize.y; z++)
				{
					for (int x = 0; x < GridSize.x; x++)
					{
						zone[zi].Cells[x, z] = new CellInfo();
					}
				}
			}

			// The renderer is cached only when goProtectedArea is assigned. SetProtectedAreaColor
			// uses it with no null check.
			if (goProtectedArea)
			{
				mProtectedAreaRenderer = goProtectedArea.GetComponent<Renderer>();
			}
		}

		private void Start()
		{
			// Fades the active grid's tint to transparent.
			Fade(false);
		}

		private void FixedUpdate()
		{
			// Buildings get their fixed and per-frame calls from here, in list order.
			for (int i = 0; i < Buildings.Count; ++i)
			{
				Buildings[i].DoFixedUpdate();
			}
		}

		private void Update()
		{
			for (int i = 0; i < Buildings.Count; ++i)
			{
				Buildings[i].DoUpdate();
			}
		}

		/// <summary>
		/// Gives the local position of the center of a footprint placed at tile 0, on a grid
		/// centered at the origin. With GridSize.x 40, tileSize.x 2 and UnitSize 1, the result is
		/// (40-2)*-0.5 = -19. That footprint spans -20 to -18, so adding tilePos*UnitSize gives the
		/// footprint center for any tile.
		/// </summary>
		public Vector2 GetBorder(ref Int2 tileSize)
		{
			Vector2 border = Vector2.zero;
			border.x = (GridSize.x - tileSize.x) * -0.5f * UnitSize.x;
			border.y = (GridSize.y - tileSize.y) * -0.5f * UnitSize.y;

			return border;
		}

		/// <summary>
		/// tilePos is clamped into the buildable range and written back to the caller's variable,
		/// even when building is null. For an int tile, FloorToInt(t + 0.5f) is just t.
		/// </summary>
		public void Move(Building building, ref Int2 tilePos, Int2 tileSize)
		{
			var border = GetBorder(ref tileSize);
			
			FitTilePosInBuildableCell(ref tilePos, ref tileSize, buildableBorderSize);

			if (building != null)
			{
				Vector3 worldPos = Vector3.zero;
				worldPos.x = border.x + (Mathf.FloorToInt(tilePos.x + 0.5f) * UnitSize.x);
				worldPos.z = border.y + (Mathf.FloorToInt(tilePos.y + 0.5f) * UnitSize.y);

				building.cachedTransform.localPosition = worldPos;
			}
		}

		/// <summary>
		/// True when the footprint stays at least buildableBorderSize tiles from every edge. With
		/// GridSize.x 40, a 3-wide footprint and a border of 2, x may be 2 through 35.
		/// </summary>
		public bool InGrid(Int2 tilePos, Int2 tileSize)
		{
			if (tilePos.x < buildableBorderSize || tilePos.x > GridSize.x - tileSize.x - buildableBorderSize)
			{
				return false;
			}

			if (tilePos.y < buildableBorderSize || tilePos.y > GridSize.y - tileSize.y - buildableBorderSize)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Converts the point into the active building root's local space and measures it from the
		/// tile-0 footprint center. For example, with border -19 and local x -17.9, floor(1.1)
		/// gives tile 1. With fit, the point is first held within the range of possible footprint
		/// centers, and the tile is then clamped by borderSize.
		/// </summary>
		public Int2 GetTilePos(Vector3 vTarget, Int2 tileSize, int borderSize, bool fit = true)
		{
			Int2 tilePos = new Int2();

			Vector3 localPos = activeZone.buildingRoot.InverseTransformPoint(vTarget);

			Vector2 border = GetBorder(ref tileSize);

			if (fit)
			{	// to make color grid visible to the edge
				localPos.x = Mathf.Clamp(localPos.x, border.x, -border.x);
				localPos.z = Mathf.Clamp(localPos.z, border.y, -border.y);
			}

			// The extra 0.5 is subtracted only when the point lies below the border, which can
			// only happen when fit is false. The int result is then divided by the tile unit with
			// integer division.
			tilePos.x = Mathf.FloorToInt(localPos.x - border.x - (localPos.x < border.x ? 0.5f : 0)) / UnitSize.x;
			tilePos.y = Mathf.FloorToInt(localPos.z - border.y - (localPos.z < border.y ? 0.5f : 0)) / UnitSize.y;

			if (fit)
			{
				FitTilePosInBuildableCell(ref tilePos, ref tileSize, borderSize);
			}

			return tilePos;
		}

		/// <summary>
		/// Clamps a copy of tilePos, then returns the footprint center in the grid's local space.
		/// This is the same value Move assigns to localPosition.
		/// </summary>
		public Vector3 TilePosToWorldPos(Int2 tilePos, Int2 tileSize, int borderSize)
		{
			var border = GetBorder(ref tileSize);

			FitTilePosInBuildableCell(ref tilePos, ref tileSize, borderSize);

			Vector3 worldPos = Vector3.zero;
			worldPos.x = border.x + (Mathf.FloorToInt(tilePos.x + 0.5f) * UnitSize.x);
			worldPos.z = border.y + (Mathf.FloorToInt(tilePos.y + 0.5f) * UnitSize.y);

			return worldPos;
		}

		/// <summary>
		/// Clamps each axis to the range from borderSize to GridSize - tileSize - borderSize.
		/// tileSize is read only.
		/// </summary>
		private void FitTilePosInBuildableCell(ref Int2 tilePos, ref Int2 tileSize, int borderSize)
		{
			if (tilePos.x < borderSize)
			{
				tilePos.x = borderSize;
			}
			else if (tilePos.x > GridSize.x - tileSize.x - borderSize)
			{
				tilePos.x = GridSize.x - tileSize.x - borderSize;
			}

			if (tilePos.y < borderSize)
			{
				tilePos.y = borderSize;
			}
			else if (tilePos.y > GridSize.y - tileSize.y - borderSize)
			{
				tilePos.y = GridSize.y - tileSize.y - borderSize;
			}
		}

		/// <summary>
		/// 현재 보고 있는 곳에서 가장 가까운 배치 가능한 타일을 찾아 이동한다.
		/// </summary>
		/// <param name="bd"></param>
		public bool MoveToVacantTilePos(Building bd)
		{
			// Collects, in z-then-x order, each origin whose footprint passes InGrid and has no
			// building on any of its cells. Cells already held by bd count as taken too.
			List<Int2> vacantTilePos = new List<Int2>();

			for (int z = 0; z < GridSize.y; ++z)
			{
				for (int x = 0; x < GridSize.x; ++x)
				{
					if (!InGrid(new Int2(x, z), bd.tileSize))
					{
						continue;
					}

					bool vacant = false;

					for (int ty = 0; ty < bd.tileSize.y; ++ty)
					{
						for (int tx = 0; tx < bd.tileSize.x; ++tx)
						{
							// Candidates outside the buildable border are rejected above, so
							// every footprint cell lies inside the grid.
							if (activeCells[x + tx, z + ty].building != null)
							{
								// Here vacant is set true when a held cell is found, and such
								// candidates are skipped.
								vacant = true;
								break;
							}
						}

						if (vacant)
						{
							break;
						}
					}

					if (vacant)
					{
						continue;
					}

					vacantTilePos.Add(new Int2(x, z));
				}
			}

			// Nothing fits anywhere, so the building is left where it is.
			if (vacantTilePos.Count == 0)
			{
				return false;
			}

			// Casts the camera's forward ray onto TownMain's ground plane to find the point at the
			// center of the view.
			Ray ray = new Ray(Camera.main.transform.position, Camera.main.transform.forward);
			float distance;

			TownMain.Instance.xzPlane.Raycast(ray, out distance);

			Vector3 crossPos = ray.GetPoint(distance);

			// Clamped into the buildable range, so it is comparable with the candidates.
			Int2 crossTilePos = GetTilePos(crossPos, bd.tileSize, buildableBorderSize);
			int nearstTilePosIdx = -1;
			int nearstDistance = 0;

			for (int i = 0; i < vacantTilePos.Count; i++)
			{
				int currDistance = Int2.Distance(vacantTilePos[i], crossTilePos);

				// Keeps the first candidate with the smallest Int2.Distance. On ties, the one that
				// is earlier in scan order wins.
				if (i == 0 || currDistance < nearstDistance)
				{
					nearstTilePosIdx = i;
					nearstDistance = currDistance;
				}
			}

			bd.tilePos = vacantTilePos[nearstTilePosIdx];

			// Only the position changes here. The cell occupancy is left to OccupySet.
			Move(bd, ref bd.tilePos, bd.tileSize);

			// Uses a 1x1 size, so the camera centers on the footprint's origin tile rather than
			// its middle. For a 2x2 building at (10,10) on a 40-tile grid, that is -19.5 + 10 =
			// -9.5.
			Vector3 pos = TilePosToWorldPos(bd.tilePos, Int2.one, buildableBorderSize);
			RtsCamera.Instance.LookAt = pos;

			return true;
		}

		/// <summary>
		/// 지정한 좌표에 배치될 건물의 영역이 비어있는지 확인한다.
		/// </summary>
		/// <param name="tilePos"></param>
		/// <param name="tileSize"></param>
		/// <param name="except"></param>
		/// <returns></returns>
		public bool IsVacant(Int2 tilePos, Int2 tileSize, Building except)
		{
			// No bounds checks are made, so the footprint must lie inside the grid. Cells held by
			// except are ignored, which lets a building test a spot that overlaps its own current
			// cells.
			for (int z = 0; z < tileSize.y; ++z)
			{
				for (int x = 0; x < tileSize.x; ++x)
				{
					Building building = activeCells[tilePos.x + x, tilePos.y + z].building;

					if (building != null && building != except)
					{
						return false;
					}
				}
			}

			return true;
		}

		public void SetProtectedAreaColor(Color color)
		{
			// Renderer.material gives this renderer its own material instance, so the shared asset
			// is not changed.
			mProtectedAreaRenderer.material.SetColor("_Color", color);
		}

		public void ShowProtectedArea(float duration)
		{
			if (goProtectedArea == null)
			{
				return;
			}

			goProtectedArea.SetActive(true);

			if (mProtectedAreaShowTweener != null)
			{
				mProtectedAreaShowTweener.Kill();
			}

			// Fades in to alpha 0.35 over 0.5 seconds. HideProtectedArea then starts, so duration
			// is how long the area stays visible after the fade-in.
			mProtectedAreaShowTweener = mProtectedAreaRenderer.material.
				DOFade(0.35f, "_Color", 0.5f).
				OnComplete(() => HideProtectedArea(duration));
				;
		}

		public void HideProtectedArea(float delay)
		{
			if (goProtectedArea == null)
			{
				return;
			}

			// A delay of 0 leaves the area shown, with no fade-out queued.
			if (delay == 0)
			{
				return;
			}

			mProtectedAreaShowTweener = mProtectedAreaRenderer.material.
				DOFade(0f, "_Color", 0.5f).
				SetDelay(delay).
				OnComplete(() => goProtectedArea.SetActive(false));
		}

		/// <summary>
		/// Covers the protected cells with as few rectangles as this greedy scan finds, each drawn
		/// by a pooled quad, then merges the quads into one mesh. For example, a 3x2 protected
		/// block at the grid corner becomes a 2x2 quad at (0,0) and a 1x2 quad at (2,0).
		/// </summary>
		public void SetProtectedArea()
		{
			if (goProtectedArea == null)
			{
				return;
			}

			int objIdx = 0;

			GameObject goAreaRes = null;

			// All scratch flags are cleared, so cells used by a previous run can be used again.
			for (int z = 0; z < GridSize.y; ++z)
			{
				for (int x = 0; x < GridSize.x; ++x)
				{
					activeCells[x, z].protectCheck = false;
				}
			}

			for (int z = 0; z < GridSize.y; ++z)
			{
				for (int x = 0; x < GridSize.x; ++x)
				{
					if (activeCells[x, z].protectCheck)
					{
						continue;
					}

					activeCells[x, z].protectCheck = true;

					if (activeCells[x, z].isProtected)
					{
						int delta_x = 1;
						int delta_y = 1;

						const int isComplete = 0;
						const int isBadX = 1;
						const int isBadY = 2;
						int scanTile = isComplete;
						bool bXrefuse = false;

						// Grows a square one row and one column per step. A blocked new row stops
						// the square and shrinks delta_x by one, and the rectangle then tries to
						// grow in z only. A blocked column, or leaving the grid, undoes the last
						// step in both directions.
						while ((x + delta_x) < GridSize.x)
						{
							scanTile = ScanProtectArea(x, z, delta_x, delta_y, true);
							
							if (scanTile == isBadY)
							{
								delta_x--;
								delta_y--;
								break;
							}

							if (scanTile == isBadX)
							{
								delta_x--;
								bXrefuse = true;
								break;
							}

							delta_x++;
							delta_y++;
						}

						if (bXrefuse)
						{
							// Extends the rectangle one row at a time with its width fixed,
							// stopping at the first row that isn't entirely free protected cells.
							while ((z + delta_y) < GridSize.y)
							{
								scanTile = ScanProtectArea(x, z, delta_x, delta_y, false);

								if (scanTile != isComplete)
								{
									delta_y--;
									break;
								}

								delta_y++;
							}
						}

						GameObject go = null;

						// A new quad is needed only when all pooled quads are already used in this
						// pass.
						if (objIdx >= goProtectedTileObjs.Count)
						{
							string zoneName = "ProtectedArea";
							goAreaRes = BuildingLoader.Instance.GetPrefab("Base", zoneName);

							if (goAreaRes == null)
							{
								// The prefab loads asynchronously, so the scan has moved on when it is
								// there: the area is built again then, each quad at its own tile,
								// counted and combined.
								BuildingLoader.Instance.Load("Base", zoneName, false, eRaceType.None, p => SetProtectedArea());

								return;
							}
							else
							{
								go = Instantiate(goAreaRes);
								go.transform.SetParent(goProtectedArea.transform);
								goProtectedTileObjs.Add(go);
							}
						}
						else
						{
							go = goProtectedTileObjs[objIdx];
						}

						// A quad covering 1 + delta tiles on each axis is scaled to that tile
						// count. It is placed where the grid math puts the center of a footprint
						// of that size at (x, z), with no border clamp.
						Int2 goSize = new Int2(1 + delta_x, 1 + delta_y);
						go.SetActive(true);
						go.transform.localScale = new Vector3(goSize.x, 1, goSize.y);
						var groundSize = TilePosToWorldPos(new Int2(x, z), goSize, borderSize: 0);
						Vector3 wPos = new Vector3(groundSize.x, 0, groundSize.z);
						go.transform.localPosition = wPos;

						objIdx++;
					}
				}
			}

			// Quads left over from a larger previous area are hidden.
			for (int i = objIdx; i < goProtectedTileObjs.Count; ++i)
			{
				goProtectedTileObjs[i].SetActive(false);
			}

			// Activated first, because GetComponentsInChildren without includeInactive skips
			// inactive objects.
			goProtectedArea.SetActive(true);

			MeshFilter[] filters = goProtectedArea.GetComponentsInChildren<MeshFilter>();

			if (filters.Length > 1)
			{
				// The first filter found receives the merged mesh. Each other filter has its mesh
				// and localToWorld matrix copied, and is then deactivated.
				CombineInstance[] combine = new CombineInstance[filters.Length - 1];

				for (int i = 1; i < filters.Length; ++i)
				{
					combine[i - 1].mesh = filters[i].sharedMesh;
					combine[i - 1].transform = filters[i].transform.localToWorldMatrix;
					filters[i].gameObject.SetActive(false);
				}

				if (filters[0].mesh == null)
				{
					filters[0].mesh = new Mesh();
				}
				else
				{
					// Cleared before combining, so the new merged mesh replaces the old one.
					filters[0].mesh.Clear();
				}

				filters[0].mesh.CombineMeshes(combine);
			}

			// Left hidden until ShowProtectedArea activates it.
			goProtectedArea.SetActive(false);
		}

		/// <summary>
		/// Returns 0 when the new row at z + delta_y, plus (when squareScan is set) the new column
		/// at x + delta_x, are all unmarked protected cells, and it marks them. Returns 1 if the
		/// row fails and 2 if the column fails or the step leaves the grid. On failure nothing is
		/// marked, so those cells stay free for later rectangles.
		/// </summary>
		private int ScanProtectArea(int x, int z, int delta_x, int delta_y, bool squareScan)
		{
			//scan x+, y+ 
			int tempX = x + delta_x;
			int tempZ = z + delta_y;

			if ((tempX < activeCells.GetLength(0)) && (tempZ < activeCells.GetLength(1)))
			{
				//scan delta_x direction width 
				for (int i = x; i < tempX + 1; i++)
				{
					if (activeCells[i, tempZ].protectCheck == false && activeCells[i, tempZ].isProtected == true)
					{
					}
					else
					{
						return 1;
					}
				}

				if (squareScan)
				{
					//scan 미답 x+1, y+1 and y+delta 
					for (int i = z; i < tempZ; i++)
					{
						if (activeCells[tempX, i].protectCheck == false && activeCells[tempX, i].isProtected == true)
						{
						}
						else
						{
							return 2;
						}
					}
				}

				for (int i = x; i < tempX+1; i++)
				{
					activeCells[i, tempZ].protectCheck = true;
				}

				if (squareScan)
				{
					for (int i = z; i < tempZ; i++)
					{
						activeCells[tempX, i].protectCheck = true;
					}
				}

				return 0;
			}
			else
			{
				return 2;
			}
		}

		/// <summary>
		/// 지정한 건물의 점유 상태를 셀에 반영한다. 착지하지 않은 건물이면 점유를 해제한다.
		/// </summary>
		/// <param name="bd"></param>
		public void OccupySet(Building bd)
		{
			// Retags the pathfinding graph before the cell loop.
			UpdateBuildingAstarTag(bd);

			// Covers the footprint plus a one-tile ring, so a 2x2 building changes protectRef on
			// 16 cells and building on the inner 4. The ring means tilePos must be at least one
			// tile from each edge. Landing and lifting off must come in pairs, or the counts
			// drift.
			for (int z = -1; z < bd.tileSize.y + 1; ++z)
			{
				for (int x = -1; x < bd.tileSize.x + 1; ++x)
				{
					CellInfo cell = activeCells[bd.tilePos.x + x, bd.tilePos.y + z];

					if (bd.landed)
					{
						cell.protectRef++;
					}
					else
					{
						cell.protectRef--;
					}

					if (z > -1 && x > -1 && z < bd.tileSize.y && x < bd.tileSize.x)
					{
						cell.building = bd.landed ? bd : null;
					}
				}
			}
		}

		public void UpdateBuildingAstarTagAll()
		{
			foreach (var b in Buildings)
			{
				UpdateBuildingAstarTag(b);
			}
		}

		public void UpdateBuildingAstarTag(Building bd)
		{
			// Outside the town scene, nothing is retagged.
			if (TownMain.Instance == null)
			{
				return;
			}

			if (bd.type != eBuildingType.Wall)
			{
				// A dead building frees its whole yard area as Unbuild.
				if (bd.isDead)
				{
					UpdateAstarTag(bd.GetBounds(Building.ASTAR_YARD_OFFSET), (int)eAstarTag.Unbuild);
				}
				else if (Battle.mode != eBattleMode.None && bd.type == eBuildingType.MainHall)
				{
					UpdateBuildingAStarTag(bd, (int)eAstarTag.MainHall, (int)eAstarTag.BuildingCenter);

					// Hero가 다니지 못 하도록 막아야 하지만
					// 이런 부분 때문에 Flood Fill은 포기...
					// NodeArea 가 Tile 1개 밖에 안 되면 너무 꽉 막혀서 Path Finding 알고리즘에 문제 있을 수도...
					Bounds boundsLeft = bd.GetBounds(0);
					// For bounds of width 4 centered at x 0, this box is centered at x 2, 2 wide
					// and 0.5 deep. It is tagged MainHallLeft after the yard and center tags.
					boundsLeft.center = new Vector3(boundsLeft.center.x + boundsLeft.size.x * 0.5f, boundsLeft.center.y, boundsLeft.center.z);
					boundsLeft.size = new Vector3(boundsLeft.size.x * 0.5f, 1, 0.5f);
					UpdateAstarTag(boundsLeft, (int)eAstarTag.MainHallLeft);
				}
				else if (bd.landed)
				{
					UpdateBuildingAStarTag(bd, (int)eAstarTag.Building, (int)eAstarTag.BuildingCenter);
				}
				else
				{
					// A building that has not landed frees only its footprint, with no yard
					// offset.
					UpdateAstarTag(bd.GetBounds(0), (int)eAstarTag.Unbuild);
				}
			}
			else
			{
				// Walls are tagged only during battle while alive. The nodes found are kept so
				// their penalties can be set from hp later.
				if (Battle.mode != eBattleMode.None && !bd.isDead)
				{
					Wall wall = bd as Wall;

					Bounds bounds = bd.GetBounds(0.49f);
					wall.penaltyNodes = AstarPath.active.astarData.gridGraph.GetNodesInArea(bounds);

					UpdateAstarTag(bounds, (int)eAstarTag.Wall);
				}
			}
		}

		public void UpdateBuildingAStarTag(Building bd, int yardTag, int centerTag)
		{
			// The yard is tagged first and the center afterward. The center tag is queued after
			// the yard tag and ends up on the overlapping nodes.
			UpdateAstarTag(bd.GetBounds(Building.ASTAR_YARD_OFFSET), yardTag);

			bool centerTagApplied = false;

			// GraphUpdateScene components on the entity that set the BuildingCenter tag mark
			// custom center regions. Each of those regions receives centerTag instead of the
			// default box.
			var gus = bd.goEntity != null ? bd.goEntity.GetComponents<GraphUpdateScene>() : null;
			if (gus != null && gus.Length > 0)
			{
				foreach (var e in gus)
				{
					if (e.modifyTag && e.setTag == (int)eAstarTag.BuildingCenter)
					{
						UpdateAstarTag(e.GetBounds(), centerTag);
						centerTagApplied = true;
					}
				}
			}

			if (!centerTagApplied)
			{
				// With no custom region, the center box is the building bounds scaled by its width
				// in tiles.
				UpdateAstarTag(bd.GetBounds(bd.tileSize.x * Building.ASTAR_CENTER_OFFSET), centerTag);
				centerTagApplied = true;
			}
		}

		private void UpdateAstarTag(Bounds bounds, int setTag)
		{
			GraphUpdateObject guo = new GraphUpdateObject(bounds);
			// Only the tag changes; walkability is not recalculated from physics.
			guo.updatePhysics = false;
			guo.modifyTag = true;
			guo.setTag = setTag;

			AstarPath.active.UpdateGraphs(guo);

			// Without pathfinding threads, the update is flushed at once so the new tag applies
			// right away. With threads, it is applied later.
			if (AstarPath.active.threadCount == ThreadCount.None)
			{
				AstarPath.active.FlushGraphUpdates();
			}
		}

		public void SetPenaltyAllWalls()
		{
			if (AstarPath.active.threadCount == ThreadCount.None)
			{
				// Each wall's nodes get a penalty of 10 times hp, so hp 250 gives 2500. This
				// relies on the node lists gathered by UpdateBuildingAstarTag.
				foreach (var wall in Buildings.Where(b => b.type == eBuildingType.Wall).Select(b => (Wall)b))
				{
					wall.penaltyNodes.ForEach(n => n.Penalty = (uint)(10 * wall.hp));
				}
			}
			else
			{
				// With pathfinding threads, the node writes wait for RegisterSafeUpdate so they
				// don't run while paths are being searched.
				AstarPath.RegisterSafeUpdate(() =>
				{
					foreach (var wall in Buildings.Where(b => b.type == eBuildingType.Wall).Select(b => (Wall)b))
					{
						wall.penaltyNodes.ForEach(n => n.Penalty = (uint)(10 * wall.hp));
					}
				});
			}
		}

		public void UpdatePenaltyWall(Wall wall)
		{
			if (wall == null)
			{
				return;
			}

			// Worked out before any deferral, so the queued update uses the hp at call time. A
			// dead wall's penalty is 0.
			uint penalty = (uint)(wall.isDead ? 0 : 10 * wall.hp);

			if (AstarPath.active.threadCount == ThreadCount.None)
			{
				wall.penaltyNodes.ForEach(n => n.Penalty = penalty);
			}
			else
			{
				AstarPath.RegisterSafeUpdate(() =>
					{
						wall.penaltyNodes.ForEach(n => n.Penalty = penalty);
					}
				);
			}
		}

		/// <summary>
		/// Reads position as-is, on a grid centered at the origin, without going through the
		/// building root's transform. With GridSize 40 and UnitSize 1 the edge is -20, so x -19.3
		/// falls in cell 0. Points outside the grid return null.
		/// </summary>
		public CellInfo GetCell(Vector3 position)
		{
			Vector3 p = position;
			Vector2 border = Vector2.zero;
			border.x = GridSize.x * -0.5f * UnitSize.x;
			border.y = GridSize.y * -0.5f * UnitSize.y;

			if (p.x >= border.x && p.z >= border.y)
			{
				int x = Mathf.FloorToInt(p.x - border.x) / UnitSize.x;
				int z = Mathf.FloorToInt(p.z - border.y) / UnitSize.y;

				if (x >= GridSize.x || z >= GridSize.y)
				{
					return null;
				}

				return activeCells[x, z];
			}

			return null;
		}

		public Building GetBuildingByPosition(Vector3 position)
		{
			var cell = GetCell(position);

			if (cell != null)
			{
				return cell.building;
			}

			return null;
		}

		public Building GetBuildingByTilePos(int x, int y)
		{
			if (x < 0 || GridSize.x <= x)
			{
				return null;
			}

			if (y < 0 || GridSize.y <= y)
			{
				return null;
			}

			return activeCells[x, y].building;
		}

		public Building GetBuilding(string uid)
		{
			return Buildings.Find(b => b.uid == uid);
		}

		public Building GetBuildingByDataId(string dataId, int zoneIndex = 0)
		{
			// Searches zone 0 unless another zone is given.
			return Buildings.FirstOrDefault(b => b.dataId == dataId && b.zoneIndex == zoneIndex);
		}

		public List<Building> GetBuildingsByDataId(string dataId, int zoneIndex = 0)
		{
			return Buildings.Where(b => b.dataId == dataId && b.zoneIndex == zoneIndex).ToList();
		}

		public int GetBuildingCount(string dataId)
		{
			// Counts across all zones.
			return Buildings.Count(b => b.dataId == dataId);
		}

		public int GetBuildingCount(string dataId, bool inUpgrade)
		{
			return Buildings.Count(b => b.dataId == dataId && b.inUpgrade == inUpgrade);
		}

		/// <summary>
		/// counts is indexed by MainHall level minus one. With counts {1,1,2,3} and hall level 3,
		/// the result is 2. A hall level beyond the table gives 0.
		/// </summary>
		public int GetBuildingCountMax(string dataId)
		{
			var mcd = DataManager.GetBuildingMaxCountData(dataId);
			if (mcd == null)
			{
				return 0;
			}

			var hall = GetBuildingByDataId("MainHall");
			if (hall == null)
			{
				return 0;
			}

			if (hall.level > mcd.counts.Length)
			{
				return 0;
			}

			return mcd.counts[hall.level - 1];
		}

		public int GetBuildableCount(string dataId)
		{
			var curCount = GetBuildingCount(dataId);
			var maxCount = GetBuildingCountMax(dataId);
			var count = maxCount - curCount;

			// Never negative. With a maximum of 2 and 3 built, the result is 0.
			return count < 0 ? 0 : count;
		}

		/// <summary>
		/// Finds the first hall level above the current one that allows more than today's maximum.
		/// With counts {1,1,2,3} and hall level 1, the maximum is 1 and the result is level 3.
		/// Returns -1 when there is no hall or no such level.
		/// </summary>
		public int GetMainHallLevelForMoreBuild(string dataId)
		{
			var hall = GetBuildingByDataId("MainHall");
			if (hall == null)
			{
				return -1;
			}

			var max = GetBuildingCountMax(dataId);
			var mcd = DataManager.GetBuildingMaxCountData(dataId);
			if (mcd != null)
			{
				for (int i = 0; i < mcd.counts.Length; ++i)
				{
					if (mcd.counts[i] > max && i + 1 > hall.level)
					{
						return i + 1;
					}
				}
			}

			return -1;
		}

		/// <summary>
		/// The first level whose count exceeds CurrentCount. Returns 0 when there is no data and -1
		/// when no level does.
		/// </summary>
		public int GetMoreBuildTownLevel(string id, int CurrentCount)
		{
			var mcd = DataManager.GetBuildingMaxCountData(id);
			if (mcd == null)
			{
				return 0;
			}

			for (int i = 0; i < mcd.counts.Length; ++i)
			{
				if (mcd.counts[i] > CurrentCount)
				{
					return i + 1;
				}
			}

			return -1;
		}

		/// <summary>
		/// Creates a new INSTANCE of the building.
		/// </summary>
		/// <param name="dataId">Data identifier.</param>
		public Building AddBuilding(string dataId, int level, int armorLevel, eRaceType race)
		{
			// Any current selection is cleared before the new object is made.
			if (TownMain.BuildingSelected != null)
			{
				TownMain.Instance.DeselectBuilding();
			}

			var go = new GameObject(dataId + "_LV" + level);

			go.transform.SetParent(activeBuildingRoot, false);

			Building bd = null;
			BuildingData data = DataManager.GetBuildingData(dataId);

			if (data == null)
			{
				return null;
			}

			// Wall data gets a Wall component, the HeroHall id gets a HeroHall component, and
			// everything else gets a plain Building. Cells are not touched here.
			if (data.type == eBuildingType.Wall)
			{
				bd = go.AddComponent<Wall>();
			}
			else if (dataId == "HeroHall")
			{
				bd = go.AddComponent<HeroHall>();
			}
			else
			{
				bd = go.AddComponent<Building>();
			}

			bd.Init(dataId, level, armorLevel, race);
			bd.zoneIndex = Instance.activeZoneIndex;

			Buildings.Add(bd);


			return bd;
		}

		public void RemoveBuilding(Building building)
		{
			if (building == null)
			{
				return;
			}

			// Taken out of the combined meshes first, so its renderers are switched back on before
			// it goes away.
			Instance.BakeBuildings(building, eBakeMeshOperation.Remove);

			if (building.landed)
			{
				building.Land(false);
			}

			Buildings.Remove(building);
			// Destroyed within this frame rather than at the frame's end.
			DestroyImmediate(building.gameObject);
		}

		public void RemoveBuilding(string uid)
		{
			var building = Buildings.Find(x => x.uid == uid);

			RemoveBuilding(building);
		}

		public int GetCapacityTotal(eResourceType storageType)
		{
			// Only built storage that produces nothing and stores this resource is counted.
			var buildings = Buildings.Where(building => building.level > 0 &&
				building.data.productType == eResourceType.None &&
				building.data.storageType == storageType);

			return buildings.Sum(building => building.def.storageCapacity);
		}

		public void DistributeByCapacity(eResourceType resourceType, float totalValue)
		{
			var totalCapacity = 0;

			var buildings = Buildings.Where(building => building.level > 0 &&
				building.data.productType == eResourceType.None &&
				building.data.storageType == resourceType).ToList();

			totalCapacity = buildings.Sum(building => building.def.storageCapacity);

			var remainValue = totalValue;

			// Each building except the last gets a rounded share by capacity, and the last gets
			// the remainder, so the parts add up to exactly totalValue. With capacities 1000, 1000
			// and 2000 and a total of 1001, the shares are 250, 250 and 501.
			for (int i = 0; i < buildings.Count; ++i)
			{
				float value = 0;
				if (i != buildings.Count - 1)
				{
					var ratio = (float)buildings[i].def.storageCapacity / totalCapacity;
					value = Mathf.RoundToInt(totalValue * ratio);
					remainValue -= value;
				}
				else
				{
					value = remainValue;
				}

				buildings[i].capacity[(int)resourceType] = value;
				// The storage rate is the stored amount over the building's own capacity.
				buildings[i].SetProductStorageRate(buildings[i].capacity[(int)resourceType] / buildings[i].def.storageCapacity);
			}
		}

		public void SetWorkingBuildingWorker()
		{
			foreach (var b in Buildings)
			{
				// Only buildings being upgraded ask for a worker. Each one that gets a worker has
				// it placed at its yard.
				if (!b.inUpgrade)
				{
					continue;
				}

				var worker = CharacterManager.Instance.GetAvailableWorker();
				if (worker != null)
				{
					worker.SetPosition(b.GetYardPosition());
					worker.StartWork(b);
				}
			}
		}

		public bool AttachHero(Hero hero, string hallId)
		{
			if (hero == null)
			{
				return false;
			}

			var bd = GetBuilding(hallId);

			if (bd != null)
			{
				// Any hero already in the hall is fully detached first, which removes it from
				// CharacterManager.
				if (bd.linkedHero != null)
				{
					DetachHero(bd.linkedHero.uid);
				}

				bd.linkedHero = hero;

				hero.SetPositionByTarget(bd);
				bd.SetLinkedHeroRevivalTime();

				return true;
			}

			return false;
		}

		public void DetachHero(string uid)
		{
			// Only HeroHalls in zone 0 are searched, and at most one hero is unlinked.
			var halls = GetBuildingsByDataId("HeroHall");
			foreach (var hall in halls)
			{
				if (hall.linkedHero != null && hall.linkedHero.uid == uid)
				{
					CharacterManager.Instance.RemoveHero(hall.linkedHero);
					UITargetFollow.Release(hall.linkedHero.cachedTransform);
					hall.SetLinkedHeroRevivalTime();
					hall.linkedHero = null;
					break;
				}
			}
		}

		public Vector3 GetSpawnPosition(Vector3 position)
		{
			var cell = GetCell(position);

			// Inside the grid, the position snaps to the center of its tile. Outside it, the
			// result is Vector3.zero.
			if (cell != null)
			{
				Int2 tilePos = GetTilePos(position, Int2.one, 0);
				return TilePosToWorldPos(tilePos, Int2.one, 0);
			}

			return Vector3.zero;
		}

		public Hero SpawnHero(string uid, Vector3 position)
		{
			var unit = CharacterManager.Instance.AddHero(Inventory.GetHero(uid), Avatar.Instance.race, eEntityFSM.Battle, GetSpawnPosition(position));

			return unit;
		}

		public void Fade(bool fade)
		{
			if (activeGridRenderer != null)
			{
				// The grid tint's alpha goes to 0.2 when shown and 0 when hidden, over 0.1
				// seconds.
				activeGridRenderer.material.DOFade(fade ? 0.2f : 0f, "_TintColor", 0.1f);
			}
		}

		public Building GetNearestBuilding(Unit unit, int zoneIndex, float minDistance, float maxDistance, bool includeWall = false)
		{
			Building result = null;

			var min = float.MaxValue;

			// Distances compare localPosition values and must lie strictly between minDistance and
			// maxDistance. Walls are skipped unless requested, and dead buildings are always
			// skipped.
			foreach (var bd in Buildings.Where(b => b.zoneIndex == zoneIndex))
			{
				if ((!includeWall && bd.type == eBuildingType.Wall) || bd.isDead)
				{
					continue;
				}

				float distance = Vector3.Distance(bd.cachedTransform.localPosition, unit.cachedTransform.localPosition);

				if (distance > minDistance && distance < maxDistance && distance < min)
				{
					min = distance;
					result = bd;
				}
			}

			return result;
		}

		/// <summary>
		/// 일정 범위 안에 있는 건물을 찾는다.
		/// </summary>
		/// <param name="entity"></param>
		/// <param name="minDistance"></param>
		/// <param name="maxDistance"></param>
		/// <param name="frontOnly"></param>
		/// <param name="includeWall"></param>
		/// <returns></returns>
		public List<Building> GetBuildingsByDataId(Entity entity, float minDistance, float maxDistance, bool frontOnly = false, bool includeWall = false)
		{
			List<Building> result = new List<Building>();

			// Unlike GetNearestBuilding, this does not filter by zone. Results keep the order of
			// the Buildings list.
			foreach (var bd in Buildings)
			{
				if ((!includeWall && bd.type == eBuildingType.Wall) || bd.isDead)
				{
					continue;
				}

				if (frontOnly && !CharacterManager.Instance.IsFront(entity.cachedTransform, bd.cachedTransform))
				{
					continue;
				}

				float distance = Vector3.Distance(bd.cachedTransform.localPosition, entity.cachedTransform.localPosition);

				if (distance > minDistance && distance < maxDistance)
				{
					result.Add(bd);
				}
			}

			return result;
		}

		public Building GetHeroHall(Hero hero)
		{
			return Buildings.Where(b => b.dataId == "HeroHall" && b.linkedHero == hero).FirstOrDefault();
		}

		public string GetHeroHallIdByIndex(int index)
		{
			// The index counts HeroHalls in list order across all zones. An index out of range
			// gives null.
			var building = Buildings.Where(b => b.dataId == "HeroHall").ElementAtOrDefault(index);

			if (building != null)
			{
				return building.uid;
			}

			return null;
		}

		public Building GetMinTimeLeftBuilding()
		{
			Building bd = new Building();

			List<Building> temp = new List<Building>();

			foreach (var b in Buildings)
			{
				if (b.inUpgrade)
				{
					temp.Add(b);
				}
			}

			foreach (var b in temp)
			{
				if (bd == null)
				{
					bd = b;
					continue;
				}

				// With the strict comparison, the earlier building is kept when two have the same
				// time left.
				if (bd.upgradeTimeLeft > b.upgradeTimeLeft)
				{
					bd = b;
				}
			}

			return bd;
		}

		public IEnumerator ArrangeWalls()
		{
			// The query is lazy, so each Any call below re-reads the current Buildings list.
			IEnumerable<Wall> walls = Buildings.Where(b => b.type == eBuildingType.Wall).Select(b => (Wall)b);

			foreach (var wall in walls)
			{
				wall.CheckNeighbor(false, true);
			}

			// 아이폰4S 벽 생성중 너무 오래 걸려서 터치 다운시 타워 공격 멈추게 되던 문제를 해결하기 위해 yield return 추가

			while (walls.Any(w => !w.IsLoadedAllAssets()))
			{
				yield return Const.WAIT_FOR_END_OF_FRAME;
			}
		}

		public void BakeAll()
		{
			BakeBuildings(Buildings, eBakeMeshOperation.Add);
		}

		public void BakeBuildings(Building building, eBakeMeshOperation operation)
		{
			BakeBuildings(new Building[] { building }, operation);
		}

		public void BakeBuildings(IEnumerable<Building> buildings, eBakeMeshOperation operation)
		{
			if (!GameSetting.Instance.enableMeshBaking)
			{
				return;
			}

			// Buildings are grouped by the material of the first renderer in their entity,
			// inactive renderers included.
			var materialGroups = buildings.Where(b => b.goEntity != null).GroupBy(b => b.goEntity.GetComponentInChildren<Renderer>(true).sharedMaterial);

			foreach (var group in materialGroups)
			{
				List<Renderer> renderers = new List<Renderer>();

				foreach (var building in group)
				{
					var rendererList = building.goEntity.GetComponentsInChildren<Renderer>(true);
					ProductionStorage productionStorage = building.goEntity.GetComponent<ProductionStorage>();

					if (productionStorage)
					{
						// Renderers on a ProductionStorage's progress objects are left out of
						// baking. Particle renderers are removed after each building.
						var subRenderers = rendererList.Where(r => productionStorage.progress.Any(p => p.obj == r.gameObject) == false);
						renderers.AddRange(subRenderers);
					}
					else
					{
						renderers.AddRange(rendererList);
					}

					renderers.RemoveAll(r => r is ParticleSystemRenderer);
				}

				// Grouping by renderer type keeps mesh and skinned renderers on separate bakers,
				// taken from different dictionaries.
				var rendererGroups = renderers.GroupBy(r => r.GetType());

				foreach (var rendererGroup in rendererGroups)
				{
					var firstRenderer = rendererGroup.First();

					bool isSkinnedMesh = firstRenderer is SkinnedMeshRenderer;

					var gameObjects = rendererGroup.Select(r => r.gameObject).ToArray();

					MB3_MeshBaker baker = GetMeshBaker(firstRenderer.sharedMaterial, isSkinnedMesh ? skinnedMeshBakers : meshBakers, gameObjects, add: true);
					if (isSkinnedMesh)
					{
						baker.meshCombiner.renderType = MB_RenderType.skinnedMeshRenderer;
					}

					bool changed;
					if (operation == eBakeMeshOperation.Refresh)
					{
						// Refresh passes all of the group's objects for deletion and only the
						// active ones for addition, in a single call.
						changed = baker.AddDeleteGameObjects(gameObjects.Where(g => g.activeSelf).ToArray(), gameObjects, true);
					}
					else
					{
						changed = baker.AddDeleteGameObjects(
							operation == eBakeMeshOperation.Add ? gameObjects.Where(g => g.activeSelf).ToArray() : null,
							operation == eBakeMeshOperation.Remove ? gameObjects : null,
							true
						);
					}

					if (changed)
					{
						baker.Apply(
							true,
							true,
							true,
							false,
							true,
							false,
							false,
							false,
							false,
							isSkinnedMesh
						);
					}
				}

				// After removal, the group's source renderers are switched back on.
				if (operation == eBakeMeshOperation.Remove)
				{
					renderers.ForEach(r => r.enabled = true);
				}
			}

			// A refresh leaves the area meshes as they are.
			if (operation != eBakeMeshOperation.Refresh)
			{
				BakeArea(buildings, operation);
			}
		}

		public void BakeArea(Building building, eBakeMeshOperation operation)
		{
			BakeArea(new Building[] { building }, operation);
		}

		public void BakeArea(IEnumerable<Building> buildings, eBakeMeshOperation operation)
		{
			if (!GameSetting.Instance.enableMeshBaking)
			{
				return;
			}

			// Area objects are grouped by material and share the meshBakers dictionary with the
			// building meshes.
			var materialGroups = buildings.Where(b => b.goArea != null).GroupBy(b => b.goArea.GetComponentInChildren<MeshRenderer>(true).sharedMaterial, b => b.goArea);

			foreach (var group in materialGroups)
			{
				var gameObjects = group.ToArray();

				MB3_MeshBaker baker = GetMeshBaker(group.Key, meshBakers, gameObjects, add: true);

				bool changed;
				if (operation == eBakeMeshOperation.Refresh)
				{
					changed = baker.AddDeleteGameObjects(gameObjects, gameObjects, true);
				}
				else
				{
					changed = baker.AddDeleteGameObjects(
						operation == eBakeMeshOperation.Add ? gameObjects : null,
						operation == eBakeMeshOperation.Remove ? gameObjects : null,
						true
					);
				}

				if (changed)
				{
					baker.Apply(
						true,
						true,
						true,
						false,
						true,
						false,
						false,
						false,
						false,
						false
					);
				}

				if (operation == eBakeMeshOperation.Remove)
				{
					foreach (var renderer in gameObjects.Select(g => g.GetComponentInChildren<MeshRenderer>(true)))
					{
						renderer.enabled = true;
					}
				}
			}
		}

		protected MB3_MeshBaker GetMeshBaker(Material mat, Dictionary<Material, MB3_MeshBaker> baker, GameObject[] gos, bool add)
		{
			MB3_MeshBaker result;

			// A missing baker is created only when add is set; otherwise the result is null. The
			// new holder is a child of Ground. Its texture results come from the objects in this
			// first call only.
			if (!baker.TryGetValue(mat, out result) && add)
			{
				GameObject holder = new GameObject(mat.name);
				holder.transform.SetParent(transform, false);

				result = holder.AddComponent<MB3_MeshBaker>();
				result.clearBuffersAfterBake = true;
				result.meshCombiner.optimizeAfterBake = false;
				result.meshCombiner.doTan = false;
				result.meshCombiner.LOG_LEVEL = MB2_LogLevel.error;
				result.textureBakeResults = MB2_TextureBakeResults.CreateForMaterialsOnRenderer(gos, new List<Material>());

				baker.Add(mat, result);
			}

			return result;
		}

		public void BakeBuildingToRefresh(Building building)
		{
			if (!GameSetting.Instance.enableMeshBaking)
			{
				return;
			}

			// Queued once per building, and only once TownMain is ready.
			if (TownMain.Instance && TownMain.Instance.isReady && bakeMeshToRefresh.Contains(building) == false)
			{
				bakeMeshToRefresh.Add(building);
			}
		}

		public void FlushBakeBuildingToRefresh()
		{
			if (bakeMeshToRefresh.Count > 0)
			{
				BakeBuildings(bakeMeshToRefresh, eBakeMeshOperation.Refresh);
				bakeMeshToRefresh.Clear();
			}
		}

		/// <summary>
		/// Runs once per frame, so several changes to the same building in one frame cause a single
		/// refresh bake.
		/// </summary>
		protected void LateUpdate()
		{
			FlushBakeBuildingToRefresh();
		}

		/// <summary>
		/// Keyed by material. Mesh renderers and skinned renderers use separate dictionaries.
		/// </summary>
		protected Dictionary<Material, MB3_MeshBaker> meshBakers = new Dictionary<Material, MB3_MeshBaker>();
		protected Dictionary<Material, MB3_MeshBaker> skinnedMeshBakers = new Dictionary<Material, MB3_MeshBaker>();

		/// <summary>
		/// Buildings waiting for the refresh bake in LateUpdate. The list is cleared after each
		/// bake.
		/// </summary>
		protected List<Building> bakeMeshToRefresh = new List<Building>();
	}
}
