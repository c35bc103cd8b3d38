/*
 * Builds wall tiles whose look comes from a base model plus optional pieces: a connector toward
 * the +X neighbour, a connector toward the +Z neighbour, and a corner model shown when the wall is
 * not part of a straight run. CheckNeighbor and CheckCorner inspect adjacent tiles, load missing
 * pieces through LoadAdditionalPrefab, and re-enter themselves from the load callback once the
 * piece exists. SelectLine gathers the longest straight run of adjacent walls into selectWalls, so
 * Move, SelectLineRotate, Land and the line upgrade requests act on the whole run. The static
 * TownMain.BuildingSelected decides which wall leads a group and which layer the pieces use. Line
 * upgrades deduct resources and raise levels locally right after the request is sent; the response
 * handlers only report errors.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;
using Pathfinding;
using Newtonsoft.Json;

using TalvoVia.C2S;
using TalvoVia.C2A;

using Debug = UnityEngine.Debug;

namespace TalvoVia
{
    /// <summary>
    /// A Building whose visible parts are all children of goEntity, so rotating goEntity turns the
    /// base model and its pieces together.
    /// </summary>
    public class Wall : Building
    {
        #region objects
        /// <summary>
        /// Connector piece toward the +X neighbour, created by CheckNeighbor and shown only while
        /// that neighbour counts as connected.
        /// </summary>
        [NonSerialized]
        public GameObject goXInc;
        /// <summary>
        /// Connector piece toward the +Z neighbour; CheckCorner also uses it to pick a 90 degree
        /// yaw.
        /// </summary>
        [NonSerialized]
        public GameObject goZInc;
        /// <summary>
        /// Corner model that replaces goOriginal when neither axis has walls on both sides.
        /// </summary>
        [NonSerialized]
        public GameObject goCorner;
        /// <summary>
        /// Base model created by the base class, re-parented under the "Objs" root in
        /// InstantiatePrefab.
        /// </summary>
        [NonSerialized]
        public GameObject goOriginal;

        /// <summary>
        /// Set when a load of the X connector has started, so repeated CheckNeighbor calls start
        /// only one load; cleared in Init on a level change.
        /// </summary>
        protected bool mIsLoadedXInc;
        protected bool mIsLoadedZInc;
        protected bool mIsLoadedCorner;

        /// <summary>
        /// Number of piece loads started but not yet called back; IsLoadedAllAssets stays false
        /// until it drops back to zero.
        /// </summary>
        protected int mLoadingCount;
        #endregion

        public List<GraphNode> penaltyNodes { get; set; }

        /// <summary>
        /// Other walls of the selected line. Between operations this wall is not in the list; it is
        /// added only for the length of a loop. The list is null when no line is selected and empty
        /// when SelectLine found no neighbours.
        /// </summary>
        public List<Wall> selectWalls { get; protected set; }
        /// <summary>
        /// True on every wall of an active line selection; it turns off mesh baking in OnSelected
        /// and in neighbour refreshes.
        /// </summary>
        public bool isLineSelected { get; set; }

        /// <summary>
        /// Replaces the base per-update check with no work.
        /// </summary>
        public override void CheckUpdate()
        {
        }

        public override void Init(string dataId, int level, int armorLevel, eRaceType race)
        {
            // The piece asset names embed the level's asset level, so a level change destroys all
            // three pieces and clears their loaded flags, and CheckNeighbor then loads pieces that
            // match the new level. goOriginal is only cleared here because InstantiatePrefab
            // assigns it again.
            if (this.level != level)
            {
                ResetObject(ref goXInc);
                ResetObject(ref goZInc);
                ResetObject(ref goCorner);

                goOriginal = null;

                mIsLoadedXInc = false;
                mIsLoadedZInc = false;
                mIsLoadedCorner = false;
            }

            base.Init(dataId, level, armorLevel, race);
        }

        /// <summary>
        /// Takes the field by ref so the caller's field becomes null; Unity's bool conversion is
        /// also false for an object that is already destroyed, so a second call does nothing.
        /// </summary>
        void ResetObject(ref GameObject go)
        {
            if (go)
            {
                GameObject.DestroyImmediate(go);
                go = null;
            }
        }

        public override bool IsLoadedAllAssets()
        {
            // Also waits for pending side and corner loads.
            return base.IsLoadedAllAssets() && mLoadingCount == 0;
        }

        /// <summary>
        /// Wraps the base model in a new empty "Objs" object that becomes goEntity. Connectors and
        /// the corner are parented to it too, so SelectLineRotate and Land can rotate or reset
        /// every visual part through one transform.
        /// </summary>
        public override void InstantiatePrefab(GameObject prefab)
        {
            base.InstantiatePrefab(prefab);

            if (cachedRenderer)
            {
                cachedRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
                cachedRenderer.receiveShadows = false;
            }

            goOriginal = goEntity;
            // The Building layer is used once landed and the Build layer while the wall is being
            // placed; the same rule appears in every piece setup.
            goOriginal.layer = landed ? (int)eLayer.Building : (int)eLayer.Build;

            goEntity = new GameObject("Objs");
            goEntity.transform.SetParent(cachedTransform, false);
            goOriginal.transform.SetParent(goEntity.transform, false);

            // Selection is re-applied if this wall is the selected building or a member of the
            // selected wall's line, because the new model replaces the one the selection was shown
            // on.
            bool select = (TownMain.BuildingSelected == this) || (TownMain.BuildingSelected is Wall && (TownMain.BuildingSelected as Wall).HasSelection(this) == true);

            if (select)
                OnSelected(true);
        }

        /// <summary>
        /// Replaces whatever piece the ref field holds with a fresh instance at goEntity's origin.
        /// The caller then sets the offset and yaw and writes the result into goXInc or goZInc.
        /// </summary>
        public void InstantiateSide(ref GameObject sideObj, GameObject prefab)
        {
            if (sideObj != null)
            {
                GameObject.DestroyImmediate(sideObj);
                sideObj = null;
            }

            if (sideObj == null)
            {
                sideObj = GameObject.Instantiate(prefab) as GameObject;
            }

            sideObj.SetActive(true);
            sideObj.transform.SetParent(goEntity.transform, false);
            sideObj.transform.localPosition = Vector3.zero;

            sideObj.layer = landed ? (int)eLayer.Building : (int)eLayer.Build;

            var renderer = sideObj.GetComponent<Renderer>();
            if (renderer)
            {
                renderer.enabled = true;
                renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
                renderer.receiveShadows = false;
            }
        }

        /// <summary>
        /// Before the old corner is destroyed, goPick is moved back to goOriginal, because
        /// CheckCorner may have parented it to the corner and it would be destroyed with it.
        /// </summary>
        public void InstantiateCorner(GameObject prefab)
        {
            if (goCorner != null)
            {
                if (goPick && goPick.transform.parent == goCorner.transform)
                {
                    goPick.transform.SetParent(goOriginal.transform);
                }

                GameObject.DestroyImmediate(goCorner);
                goCorner = null;
            }

            if (goCorner == null)
            {
                goCorner = GameObject.Instantiate(prefab) as GameObject;
            }

            goCorner.transform.SetParent(goEntity.transform, false);
            goCorner.transform.localPosition = Vector3.zero;

            goCorner.layer = landed ? (int)eLayer.Building : (int)eLayer.Build;
            // The new corner starts hidden; CheckCorner decides whether it or goOriginal is
            // visible.
            goCorner.SetActive(false);

            var renderer = goCorner.GetComponent<Renderer>();
            if (renderer)
            {
                renderer.enabled = true;
                renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
                renderer.receiveShadows = false;
            }
        }

        /// <summary>
        /// Moves this wall to a world target. If this wall leads a line selection, or belongs to
        /// the selected wall's line, the whole group shifts by one shared tile delta that is
        /// clamped per axis so no member leaves the grid.
        /// </summary>
        public override void Move(Vector3 vTarget, bool checkLandable = true)
        {
            Int2 oldTilePos = tilePos;
            // Landability is not checked here; it is checked after the group move, or in the
            // single-wall branch below.
            base.Move(vTarget, false);

            // Tile delta of this move, e.g. from (4,7) to (6,7) gives xInc 2 and zInc 0; no tile
            // change means nothing else to do.
            int xInc = tilePos.x - oldTilePos.x;
            int zInc = tilePos.y - oldTilePos.y;
            if (xInc == 0 && zInc == 0)
                return;

            // When another wall is selected, this wall is being dragged as a member, and the group
            // is read from the selected wall.
            Wall selectBuilding = this;
            if (TownMain.BuildingSelected != this && TownMain.BuildingSelected is Wall)
                selectBuilding = TownMain.BuildingSelected as Wall;

            if (selectBuilding.selectWalls != null && selectBuilding.selectWalls.Count > 0)
            {
                // Puts this wall back on its old tile so the group can later move together by the
                // clamped delta.
                Move(tilePos.x - xInc, tilePos.y - zInc, true);

                // 선택된 바닥이 땅을 벗어서는 안된다. 원점을 기준으로 안에서 움직여야 한다.
                bool isInGridX = true;
                // Shrinks xInc one tile at a time toward zero until the lead and every other
                // member, shifted by xInc on X, pass InGrid. If +3 and +2 fail for some member but
                // +1 passes, the group moves one tile. This wall itself is skipped in both checks.
                while (xInc != 0)
                {
                    isInGridX = true;
                    if (this != selectBuilding && InGrid(new Int2(selectBuilding.tilePos.x + xInc, selectBuilding.tilePos.y)) == false)
                    {
                        isInGridX = false;
                    }
                    foreach (Wall w in selectBuilding.selectWalls)
                    {
                        if (isInGridX == false)
                            break;

                        if (w == this)
                            continue;

                        if (InGrid(new Int2(w.tilePos.x + xInc, w.tilePos.y)) == false)
                        {
                            isInGridX = false;
                        }
                    }

                    if (isInGridX == true)
                        break;

                    // Step toward zero in either direction, so the loop ends at the latest when
                    // xInc reaches 0.
                    if (xInc > 0)
                        --xInc;
                    else if (xInc < 0)
                        ++xInc;
                }


                // Same clamping for the Z axis, done independently, so a move can keep its X part
                // and lose its Z part.
                bool isInGridZ = true;
                while (zInc != 0)
                {
                    isInGridZ = true;
                    if (this != selectBuilding && InGrid(new Int2(selectBuilding.tilePos.x, selectBuilding.tilePos.y + zInc)) == false)
                    {
                        isInGridZ = false;
                    }
                    foreach (Wall w in selectBuilding.selectWalls)
                    {
                        if (isInGridZ == false)
                            break;

                        if (w == this)
                            continue;

                        if (InGrid(new Int2(w.tilePos.x, w.tilePos.y + zInc)) == false)
                        {
                            isInGridZ = false;
                        }
                    }

                    if (isInGridZ == true)
                        break;

                    if (zInc > 0)
                        --zInc;
                    else if (zInc < 0)
                        ++zInc;
                }

                // If clamping removed all movement, every wall, this one included, stays on its
                // original tile.
                if (xInc == 0 && zInc == 0)
                    return;

                // The clamped delta is applied to this wall, to each member, and to the lead when
                // the lead is another wall.
                Move(tilePos.x + xInc, tilePos.y + zInc, true);
                selectBuilding.selectWalls.ForEach(w =>
                {
                    if (w != this)
                        w.Move(w.tilePos.x + xInc, w.tilePos.y + zInc, true);
                });

                if (selectBuilding != this)
                    selectBuilding.Move(selectBuilding.tilePos.x + xInc, selectBuilding.tilePos.y + zInc, true);

                // If one wall of the group cannot land, all are marked unlandable so the group
                // lands or reverts as a unit; the lead's grid turns half-transparent green or red
                // to match.
                bool isLandableAll = selectBuilding.landable && !selectBuilding.selectWalls.Any(w => w.landable == false);
                if (!isLandableAll)
                {
                    selectBuilding.selectWalls.ForEach(w => w.landable = false);
                    selectBuilding.landable = false;
                }

                Color colorGrid = isLandableAll == true ? new Color(0, 1, 0, 0.5f) : new Color(1, 0, 0, 0.5f);
                Util.SetObjectColor(selectBuilding.goGrid, "_TintColor", colorGrid);
            }
            else
            {
                // Single-wall drag: only the usual landability check, when the caller asks for it.
                if (checkLandable)
                    CheckLandable();
            }
        }

        public override bool Land(bool land, bool animate)
        {
            // Landing a line group: if any member, or this wall, is unlandable, every wall goes
            // back to tilePosOld and is re-registered with Ground before landing, so the group
            // never lands partly moved.
            if (land && selectWalls != null)
            {
                bool isLandableAll = this.landable == true && !selectWalls.Any(w => w.landable == false);

                selectWalls.ForEach(w =>
                {
                    if (!isLandableAll)
                    {
                        w.tilePos = w.tilePosOld;
                        Ground.Instance.Move(w, ref w.tilePos, w.tileSize);
                        w.CheckLandable();
                    }

                    w.Land(land, animate);
                });

                if (!isLandableAll)
                {
                    tilePos = tilePosOld;
                    Ground.Instance.Move(this, ref tilePos, tileSize);
                    CheckLandable();
                }

                InitGridArrows();

            }

            // The base landing runs between group revert and group teardown, so the walls are
            // already on their final tiles when it runs.
            bool result = base.Land(land, animate);

            // Tear down the line selection after landing. This wall is added so the loop also
            // resets its layers and flag, but only the other walls are deselected and rebaked.
            if (land && selectWalls != null)
            {
                selectWalls.Add(this);
                selectWalls.ForEach(w =>
                {
                    if (w != this)
                    {
                        w.OnSelected(false, false);
                        Ground.Instance.BakeBuildingToRefresh(w);
                    }
                    if (w.goCorner)
                        w.goCorner.layer = (int)eLayer.Building;
                    if (w.goOriginal)
                        w.goOriginal.layer = (int)eLayer.Building;
                    if (w.goXInc)
                        w.goXInc.layer = (int)eLayer.Building;
                    if (w.goZInc)
                        w.goZInc.layer = (int)eLayer.Building;

                    w.isLineSelected = false;

                    // Tile positions already carry any rotation from SelectLineRotate, so the
                    // visual rotation on goEntity is reset to identity.
                    w.goEntity.transform.localRotation = Quaternion.identity;
                });

                // The list is cleared and set to null, which ends the line selection for
                // HasSelection, GetNeighborWall and the upgrade methods.
                selectWalls.Clear();
                selectWalls = null;

                if (goGrid)
                    goGrid.transform.parent.localRotation = Quaternion.identity;
            }

            return result;
        }

        public override void OnSelected(bool select, bool bakeMesh = true)
        {
            // Nothing to show until InstantiatePrefab has created goOriginal; InstantiatePrefab
            // calls OnSelected itself afterwards.
            if (goOriginal == null)
            {
                return;
            }

            if (TownMain.Instance && TownMain.Instance.isReady)
            {
                // Refreshes this wall's pieces and those of its -X and -Z neighbours without
                // baking, so the pieces match the current selection layers.
                CheckNeighbor(true, false);
            }
            // Line members skip baking; SelectLine removes their baked meshes as a batch instead.
            base.OnSelected(select, bakeMesh && !isLineSelected);
        }

        void LoadAdditionalPrefab(string additionalName, Action<GameObject> callback)
        {
            // The counter goes up before the lookup and down just before the callback, so a cached
            // prefab calls back at once and leaves the count unchanged. The asset name joins race,
            // piece name and asset level; level 0 uses the asset level of define 1.
            ++mLoadingCount;
            string assetName = string.Format("Model_{0}_{1}_{2}", race, additionalName, level == 0 ? data.GetDefine(1).assetLevel : def.assetLevel);

            GameObject prefab = BuildingLoader.Instance.GetPrefab(data.id, assetName);
            if (prefab == null)
            {
                BuildingLoader.Instance.Load(data.id, assetName, data.variation, race, (go) =>
                {
                    --mLoadingCount;
                    callback(go);
                });
            }
            else
            {
                --mLoadingCount;
                callback(prefab);
            }
        }

        /// <summary>
        /// Each adjacent pair of walls shares one connector, owned by the wall on the lower X or Z
        /// tile, so only the +X and +Z sides are built here. A neighbour counts as connected when
        /// both walls are unlanded, or when both are landed and alive.
        /// </summary>
        public void CheckNeighbor(bool recursive = true, bool bakeMesh = true)
        {
            // tilePos 변경에 astar tag 변경 (네비게이션 장애물 처리)
            Ground.Instance.UpdateBuildingAstarTag(this);

            Wall wall = null;

            wall = GetNeighborWall(tilePos.x + 1, tilePos.y);
            bool isNeighborX1 = (wall != null && ((!landed && !wall.landed) || (landed && !isDead && wall.landed && !wall.isDead))) ? true : false;
            // A needed connector that does not exist yet starts at most one load and returns at
            // once. The load callback places the piece and reruns CheckNeighbor with the same
            // arguments, so the Z check, the recursion and the corner step run only after the
            // piece exists.
            if (isNeighborX1 && goXInc == null)
            {
                if (!mIsLoadedXInc)
                {
                    mIsLoadedXInc = true;

                    LoadAdditionalPrefab("Side", (prefab) =>
                    {
                        InstantiateSide(ref goXInc, prefab);
                        // The X connector sits half a unit along +X with yaw 0; the Z connector
                        // below sits half a unit along +Z with yaw 90.
                        goXInc.transform.localPosition = new Vector3(0.5f, 0, 0);
                        goXInc.transform.localRotation = Quaternion.Euler(goXInc.transform.localRotation.eulerAngles.x, 0, 0);

                        CheckNeighbor(recursive, bakeMesh);
                    });
                }
                return;
            }
            if (goXInc)
            {
                goXInc.SetActive(isNeighborX1);
            }
            // The neighbour's corner choice depends on the wall on its -X side, so it is
            // re-evaluated; it bakes only when it is not part of a line selection.
            if (wall)
                wall.CheckCorner(!wall.isLineSelected);

            wall = GetNeighborWall(tilePos.x, tilePos.y + 1);
            bool isNeighborZ1 = (wall != null && ((!landed && !wall.landed) || (landed && !isDead && wall.landed && !wall.isDead))) ? true : false;
            if (isNeighborZ1 && goZInc == null)
            {
                if (!mIsLoadedZInc)
                {
                    mIsLoadedZInc = true;

                    LoadAdditionalPrefab("Side", (prefab) =>
                    {
                        InstantiateSide(ref goZInc, prefab);
                        goZInc.transform.localPosition = new Vector3(0, 0, 0.5f);
                        goZInc.transform.localRotation = Quaternion.Euler(goZInc.transform.localRotation.eulerAngles.x, 90, 0);

                        CheckNeighbor(recursive, bakeMesh);
                    });
                }
                return;
            }

            if (goZInc)
            {
                goZInc.SetActive(isNeighborZ1);
            }
            if (wall)
                wall.CheckCorner(!wall.isLineSelected);

            // The -X and -Z neighbours own the connectors that point at this wall, so they are
            // refreshed with recursive false; this limits the refresh to one level.
            if (recursive)
            {
                wall = GetNeighborWall(tilePos.x - 1, tilePos.y);
                if (wall != null)
                    wall.CheckNeighbor(false, !wall.isLineSelected);

                wall = GetNeighborWall(tilePos.x, tilePos.y - 1);
                if (wall != null)
                    wall.CheckNeighbor(false, !wall.isLineSelected);
            }

            // Corner choice runs last because it reads whether goXInc and goZInc are active.
            CheckCorner(bakeMesh);
        }

        public void CheckCorner(bool bakeMesh)
        {
            // Dead walls keep their current pieces.
            if (isDead)
                return;

            // corner1 counts a wall on -X plus an active +X connector, and corner2 does the same
            // on Z, so each ranges from 0 to 2. A count of 2 on either axis means a straight run
            // and shows goOriginal. Example: walls on -X and +X give corner1 2, so the straight
            // model shows; walls on -X and +Z give 1 and 1, so the corner shows.
            int corner1 = 0;
            int corner2 = 0;

            Wall wall = null;

            wall = GetNeighborWall(tilePos.x - 1, tilePos.y);
            if (wall != null)
                ++corner1;
            if (goXInc != null && goXInc.activeSelf)
                ++corner1;

            wall = GetNeighborWall(tilePos.x, tilePos.y - 1);
            if (wall != null)
                ++corner2;
            if (goZInc != null && goZInc.activeSelf)
                ++corner2;

            if (corner1 < 2 && corner2 < 2)
            {
                // The first time the corner is needed it is loaded once and this method returns;
                // the load callback creates the corner and reruns CheckCorner.
                if (goCorner == null)
                {
                    if (!mIsLoadedCorner)
                    {
                        mIsLoadedCorner = true;

                        LoadAdditionalPrefab("Corner", (prefab) =>
                        {
                            InstantiateCorner(prefab);
                            CheckCorner(bakeMesh);
                        });
                    }
                    return;
                }
                goOriginal.SetActive(false);
                goCorner.SetActive(true);
                // Uses the Build layer while this wall is selected or in the selected line, and
                // the Building layer otherwise.
                goCorner.layer = (TownMain.BuildingSelected == this || (TownMain.BuildingSelected is Wall && (TownMain.BuildingSelected as Wall).HasSelection(this))) ? (int)eLayer.Build : (int)eLayer.Building;

                Vector3 rot = goCorner.transform.localRotation.eulerAngles;
                // The corner is turned 90 degrees whenever a Z connector exists, even an inactive
                // one, while the straight model below turns only when the Z connector is active.
                goCorner.transform.localRotation = Quaternion.Euler(new Vector3(rot.x, goZInc != null ? 90 : 0, rot.z));
                CachingComoponets(true);
                // goPick follows whichever model is visible, so picking hits the shown shape.
                if (goPick != null)
                    goPick.transform.SetParent(goCorner.transform, false);

                if (bakeMesh)
                    Ground.Instance.BakeBuildingToRefresh(this);
            }
            else
            {
                if (goCorner)
                {
                    goCorner.SetActive(false);
                }
                goOriginal.SetActive(true);
                goOriginal.layer = (TownMain.BuildingSelected == this || (TownMain.BuildingSelected is Wall && (TownMain.BuildingSelected as Wall).HasSelection(this))) ? (int)eLayer.Build : (int)eLayer.Building;

                Vector3 rot = goOriginal.transform.localRotation.eulerAngles;
                goOriginal.transform.localRotation = Quaternion.Euler(new Vector3(rot.x, (goZInc != null && goZInc.activeSelf) ? 90 : 0, rot.z));
                CachingComoponets(true);
                if (goPick != null)
                    goPick.transform.SetParent(goOriginal.transform, false);

                if (bakeMesh)
                    Ground.Instance.BakeBuildingToRefresh(this);
            }
        }

        /// <summary>
        /// Picks a tile near baseWall for this wall. Pass k 0 looks for a wall beside baseWall and
        /// takes the empty tile on the opposite side, extending that line; pass k 1 takes any empty
        /// adjacent tile. Directions are tried in the order -Z, +Z, -X, +X.
        /// </summary>
        public void ProperMove(Building baseWall)
        {
            if (baseWall == null)
                return;

            int xInc = 0;
            int zInc = 0;

            Int2 newTilePos = baseWall.tilePos;
            bool moved = false;

            for (int k = 0; k < 2; k++) // 그리드 -1 방향으로 벽 쌓기 가능 여부
            {
                for (int i = 0; i < 2; i++) // x, z 방향 둘중 하나
                {
                    for (int j = 0; j < 2; j++)
                    {
                        if (i == 0)
                        {
                            xInc = 0;
                            zInc = (j == 0) ? -1 : 1;
                        }
                        else
                        {
                            xInc = (j == 0) ? -1 : 1;
                            zInc = 0;
                        }

                        var checkBuilding = Ground.Instance.GetBuildingByTilePos(baseWall.tilePos.x + xInc, baseWall.tilePos.y + zInc);

                        // The candidate tile is opposite the probed direction: with baseWall at
                        // (5,5) and a wall at (5,4), zInc -1 gives the candidate (5,6).
                        newTilePos = baseWall.tilePos;
                        if (xInc == 0)
                            newTilePos.y -= zInc;
                        else
                            newTilePos.x -= xInc;

                        var checkBuilding2 = Ground.Instance.GetBuildingByTilePos(newTilePos.x, newTilePos.y);
                        if (k == 0)
                        {
                            if (checkBuilding != null && checkBuilding.type == eBuildingType.Wall && checkBuilding2 == null)
                            {
                                moved = true;
                                break;
                            }
                        }
                        else if (k == 1)
                        {
                            if (checkBuilding2 == null)
                            {
                                moved = true;
                                break;
                            }
                        }
                    }

                    if (moved)
                    {
                        // A candidate outside the grid is dropped and the search goes on with the
                        // next axis.
                        if (!Ground.Instance.InGrid(newTilePos, baseWall.tileSize))
                        {
                            moved = false;
                            continue;
                        }

                        break;
                    }
                }

                if (moved)
                {
                    Move(newTilePos);
                    break;
                }
            }

            if (!moved)
            {
                // With no adjacent tile free, tiles n = 2, 3 and so on away from baseWall on the
                // four axes are tried, and the first empty in-grid one is used.
                for (int n = 2; n < Ground.Instance.GridSize.x; n++) // 주변에 한칸 제외, 한칸 건너 쌓기 가능한지 여부
                {
                    for (int i = 0; i < 2; i++)
                    {
                        for (int j = 0; j < 2; j++)
                        {
                            if (i == 0)
                            {
                                xInc = 0;
                                zInc = (j == 0) ? -n : n;
                            }
                            else
                            {
                                xInc = (j == 0) ? -n : n;
                                zInc = 0;
                            }

                            newTilePos = new Int2(baseWall.tilePos.x + xInc, baseWall.tilePos.y + zInc);
                            if (!Ground.Instance.InGrid(newTilePos, baseWall.tileSize))
                                continue;

                            var checkBuilding = Ground.Instance.GetBuildingByTilePos(newTilePos.x, newTilePos.y);
                            if (checkBuilding == null)
                            {
                                moved = true;
                                break;
                            }
                        }

                        if (moved)
                            break;
                    }

                    if (moved)
                    {
                        Move(newTilePos);
                        break;
                    }
                }
            }

            // If every earlier search failed, Ground picks a vacant tile, and landability and
            // height are updated for it.
            if (!moved)
            {
                Ground.Instance.MoveToVacantTilePos(this);
                CheckLandable();
                UpjustYByState();
            }
        }

        Wall GetNeighborWall(int tilePosX, int tilePosZ)
        {
            // While this wall is unlanded and a wall is selected, that wall and its line members
            // are matched by their current tilePos before Ground is asked, so dragged walls see
            // each other.
            if (!landed && (TownMain.BuildingSelected is Wall))
            {
                Wall select = TownMain.BuildingSelected as Wall;
                if (select.tilePos.x == tilePosX && select.tilePos.y == tilePosZ)
                    return select;

                if (select.selectWalls != null)
                {
                    Wall exists = select.selectWalls.Find(w => w.tilePos.x == tilePosX && w.tilePos.y == tilePosZ);
                    if (exists != null)
                    {
                        return exists;
                    }
                }
            }

            // Returns null when the tile is empty or holds a building that is not a Wall.
            return Ground.Instance.GetBuildingByTilePos(tilePosX, tilePosZ) as Wall;
        }

        /// <summary>
        /// Looks only at Ground's buildings, ignoring the selection group, and returns true on the
        /// first of the four adjacent tiles that holds a Wall.
        /// </summary>
        public bool HasLandedNeighborWall()
        {
            Wall wall = null;

            // X +1
            wall = Ground.Instance.GetBuildingByTilePos(tilePos.x + 1, tilePos.y) as Wall;
            if (wall != null)
                return true;

            // X -1
            wall = Ground.Instance.GetBuildingByTilePos(tilePos.x - 1, tilePos.y) as Wall;
            if (wall != null)
                return true;

            // Z -1
            wall = Ground.Instance.GetBuildingByTilePos(tilePos.x, tilePos.y - 1) as Wall;
            if (wall != null)
                return true;

            // Z +1
            wall = Ground.Instance.GetBuildingByTilePos(tilePos.x, tilePos.y + 1) as Wall;
            if (wall != null)
                return true;

            return false;
        }

        /// <summary>
        /// Returns true if checkWall is the Wall Ground reports on any of the four adjacent tiles;
        /// for a null checkWall this is true as soon as one side has no wall.
        /// </summary>
        public bool IsNeighbor(Wall checkWall)
        {
            Wall wall = null;

            // X +1
            wall = Ground.Instance.GetBuildingByTilePos(tilePos.x + 1, tilePos.y) as Wall;
            if (wall == checkWall)
                return true;

            // X -1
            wall = Ground.Instance.GetBuildingByTilePos(tilePos.x - 1, tilePos.y) as Wall;
            if (wall == checkWall)
                return true;

            // Z -1
            wall = Ground.Instance.GetBuildingByTilePos(tilePos.x, tilePos.y - 1) as Wall;
            if (wall == checkWall)
                return true;

            // Z +1
            wall = Ground.Instance.GetBuildingByTilePos(tilePos.x, tilePos.y + 1) as Wall;
            if (wall == checkWall)
                return true;

            return false;
        }

        public void SelectLine()
        {
            // lines[0] collects the contiguous walls along X on both sides of this wall and
            // lines[1] those along Z. Each scan stops at the first tile without a wall or at the
            // grid edge.
            List<Wall>[] lines = { new List<Wall>(), new List<Wall>() };

            // 아래=x-1
            for (int i = tilePos.x - 1; i >= 0; --i)
            {
                var b = Ground.Instance.GetBuildingByTilePos(i, tilePos.y);
                if (b is Wall)
                {
                    lines[0].Add(b as Wall);
                    continue;
                }
                break;
            }

            // 위=x+1
            for (int i = tilePos.x + 1; i < Ground.Instance.GridSize.x; ++i)
            {
                var b = Ground.Instance.GetBuildingByTilePos(i, tilePos.y);
                if (b is Wall)
                {
                    lines[0].Add(b as Wall);
                    continue;
                }
                break;
            }

            // 왼쪽=z-1
            for (int j = tilePos.y - 1; j >= 0; --j)
            {
                var b = Ground.Instance.GetBuildingByTilePos(tilePos.x, j);
                if (b is Wall)
                {
                    lines[1].Add(b as Wall);
                    continue;
                }
                break;
            }

            // 오른쪽=z+1
            for (int j = tilePos.y + 1; j < Ground.Instance.GridSize.y; ++j)
            {
                var b = Ground.Instance.GetBuildingByTilePos(tilePos.x, j);
                if (b is Wall)
                {
                    lines[1].Add(b as Wall);
                    continue;
                }
                break;
            }

            // The longer run wins and a tie goes to the Z run; e.g. 3 walls along X and 3 along Z
            // select the Z run. With no neighbours the list is empty, not null, and nothing else
            // happens.
            selectWalls = (lines[0].Count > lines[1].Count) ? lines[0] : lines[1];
            if (selectWalls.Count < 1)
            {
                return;
            }

            Vector3 pos = new Vector3();
            Vector2 grid = new Vector2();

            // This wall is added only while the loops run and removed again before the bake below.
            selectWalls.Add(this);
            // The flag is set on all walls first, so the later Land and OnSelected calls already
            // skip baking.
            selectWalls.ForEach(w => w.isLineSelected = true);
            selectWalls.ForEach(w =>
            {
                // Members are lifted so they can move with the group during dragging.
                if (w != this)
                    w.Land(false, true);
            });
            selectWalls.ForEach(w =>
            {
                if (w != this)
                {
                    // Members show as selected, but their own grids and arrows are hidden so only
                    // this wall's stretched grid and arrows remain.
                    w.OnSelected(true, false);
                    if (w.goGrid)
                    {
                        w.goGrid.SetActive(false);
                    }
                    if (w.goArrowRoot != null)
                    {
                        w.goArrowRoot.SetActive(false);
                    }
                }
                else
                    CheckNeighbor(true, false);
                if (w.goXInc)
                    w.goXInc.layer = (int)eLayer.Build;
                if (w.goZInc)
                    w.goZInc.layer = (int)eLayer.Build;
            });

            // The grid is stretched over the run: its centre is the midpoint of the end positions
            // and its length is the span plus one tile. Walls at x 2 through 6 give centre 4 and
            // length 5, and the end arrows sit 0.9 units beyond each end.
            if (selectWalls == lines[0])
            {
                float minX = selectWalls.Min(w => w.cachedTransform.position.x);
                float maxX = selectWalls.Max(w => w.cachedTransform.position.x);

                pos.x = Mathf.Lerp(minX, maxX, 0.5f);
                pos.z = goGrid.transform.position.z;
                grid.x = Mathf.Abs(maxX - minX) + 1;
                grid.y = 1;

                goArrowXMinus.transform.position = new Vector3(minX - 0.9f, goArrowXMinus.transform.position.y, goArrowXMinus.transform.position.z);
                goArrowXPlus.transform.position = new Vector3(maxX + 0.9f, goArrowXPlus.transform.position.y, goArrowXPlus.transform.position.z);
                goArrowZMinus.transform.position = new Vector3(pos.x, goArrowZMinus.transform.position.y, goArrowZMinus.transform.position.z);
                goArrowZPlus.transform.position = new Vector3(pos.x, goArrowZPlus.transform.position.y, goArrowZPlus.transform.position.z);
            }
            else
            {
                float minZ = selectWalls.Min(w => w.cachedTransform.position.z);
                float maxZ = selectWalls.Max(w => w.cachedTransform.position.z);

                pos.x = goGrid.transform.position.x;
                pos.z = Mathf.Lerp(minZ, maxZ, 0.5f);

                grid.x = 1;
                grid.y = Mathf.Abs(maxZ - minZ) + 1;

                goArrowXMinus.transform.position = new Vector3(goArrowXMinus.transform.position.x, goArrowXMinus.transform.position.y, pos.z);
                goArrowXPlus.transform.position = new Vector3(goArrowXPlus.transform.position.x, goArrowXPlus.transform.position.y, pos.z);

                goArrowZMinus.transform.position = new Vector3(goArrowZMinus.transform.position.x, goArrowZMinus.transform.position.y, minZ - 0.9f);
                goArrowZPlus.transform.position = new Vector3(goArrowZPlus.transform.position.x, goArrowZPlus.transform.position.y, maxZ + 0.9f);
            }

            if (goGrid)
            {
                goGrid.transform.position = pos;
                // After the world move, the local height is set back to 0 so the grid stays level
                // with its parent.
                goGrid.transform.localPosition = new Vector3(goGrid.transform.localPosition.x, 0, goGrid.transform.localPosition.z);
                goGrid.transform.localScale = new Vector3(grid.x, 1, grid.y);
            }

            selectWalls.Remove(this);

            // Member meshes are removed from Ground's bake as one batch; Land rebakes them one by
            // one when the group is placed.
            Ground.Instance.BakeBuildings(selectWalls.Select(w => w as Building), eBakeMeshOperation.Remove);

            UICommandBar.Show(this);
        }

        public bool HasSelection(Wall wall)
        {
            if (selectWalls != null && selectWalls.Contains(wall))
                return true;

            return false;
        }

        /// <summary>
        /// Sums the next-level price of this wall and each member that has a next level. In
        /// low-level mode only walls at lowLevel count, e.g. levels 3, 3 and 4 with lowLevel 3
        /// price only the two level-3 walls. Returns 0 without a line.
        /// </summary>
        public int GetUpgradeLinePrice(int lowLevel)
        {
            if (selectWalls == null)
                return 0;

            int price = 0;
            if (GameSetting.Instance.wallLowLevelUpgradeMode)
            {
                price = (defNext != null && level == lowLevel) ? defNext.price : 0;
                price += selectWalls.Sum(w => (w.defNext != null && w.level == lowLevel) ? w.defNext.price : 0);
            }
            else
            {
                price = (defNext != null) ? defNext.price : 0;
                price += selectWalls.Sum(w => (w.defNext != null) ? w.defNext.price : 0);
            }

            return price;
        }

        public void UpgradeLineRequest()
        {
            if (selectWalls == null)
                return;

            // lowLevel is the lowest level among the members and this wall.
            int lowLevel = selectWalls.Min(w => w.level);
            lowLevel = (level < lowLevel) ? level : lowLevel;

            int price = GetUpgradeLinePrice(lowLevel);
            if (!Avatar.Instance.IsEnoughResource(data.priceType, price, true))
                return;

            DateTime dateTime = GameTime.UtcNow;

            WallLineUpgradeRequest req = new WallLineUpgradeRequest();

            if (GameSetting.Instance.wallLowLevelUpgradeMode)
            {
                // The id filter matches GetUpgradeLinePrice exactly, so the walls charged for are
                // the walls sent.
                req.wallIds = selectWalls.Where(w => (w.defNext != null && w.level == lowLevel)).Select(w => w.uid).ToList();

                if (defNext != null && level == lowLevel)
                {
                    req.wallIds.Add(uid);
                }
            }
            else
            {
                req.wallIds = selectWalls.Where(w => w.defNext != null).Select(w => w.uid).ToList();

                if (defNext != null)
                {
                    req.wallIds.Add(uid);
                }
            }

            // If any chosen wall has no uid, nothing is sent and no resources are deducted.
            if (req.wallIds.Any(uid => string.IsNullOrEmpty(uid)))
            {
                return;
            }

            req.priceType = data.priceType;
            req.price = price;
            req.dateTime = dateTime;

            // The request is sent silently, and the price is deducted and levels raised locally
            // without waiting for the reply.
            Network.Instance.SendPacketAsync<WallLineUpgradeRequest, WallLineUpgradeResponse>(req, OnResponse_WallLineUpgrade, PacketSendType.Silent);

            Avatar.Instance.UpdateResource(data.priceType, -price, true);

            OnUpgradeWallLine(req.wallIds, true);
        }

        void OnResponse_WallLineUpgrade(WallLineUpgradeRequest request, WallLineUpgradeResponse response)
        {
            if (response.result != peBuildingResult.OK)
            {
                // Local changes are not undone here; closing the error box calls OnGameRestart.
                PopupMessageBox.Show(Localization.GetText("UI_ERROR"), Localization.GetText("UI_" + response.result.ToString().ToUpper()), eMessageBoxType.OK, Network.Instance.OnGameRestart);
            }
        }

        void OnUpgradeWallLine(List<string> wallIds, bool gainExp)
        {
            DateTime nowTime = GameTime.UtcNow;

            // When this wall is not among the upgraded ids, UpgradeEnd is called with gainExp
            // false and 0.
            if (!wallIds.Exists(id => id == uid))
            {
                UpgradeEnd(false, 0);
            }

            // This wall is added for the loops and removed again after the neighbour refresh.
            selectWalls.Add(this);
            selectWalls.ForEach(w =>
            {
                if (wallIds.Exists(uid => uid == w.uid))
                {
                    if (w != this)
                    {
                        // Init with a higher level destroys the member's pieces (see Init), so the
                        // neighbour refresh below rebuilds them.
                        w.Init(w.dataId, w.level + 1, 0, race);

                        if (gainExp)
                        {
                            Avatar.Instance.GainExp(w.def.rewardEXP);
                        }
                    }
                    else
                    {
                        UpgradeEnd(gainExp, 1);
                    }

                    w.SetUpdateTime(nowTime);
                }
            });

            // Members' grids and arrows are hidden again after the re-init.
            selectWalls.ForEach(w =>
            {
                if (w != this)
                {
                    if (w.goGrid)
                    {
                        w.goGrid.SetActive(false);
                    }
                    if (w.goArrowRoot != null)
                    {
                        w.goArrowRoot.SetActive(false);
                    }
                }
            });

            // Rebuilds this wall's pieces and those of its -X and -Z neighbours after the level
            // changes, without baking.
            CheckNeighbor(true, false);
            selectWalls.Remove(this);

            // A wall not marked as line-selected is deselected once the upgrade is applied.
            if(isLineSelected == false)
            {
                TownMain.Instance.DeselectBuilding();
            }
        }

        /// <summary>
        /// Same id selection as UpgradeLineRequest, but with no price or resource check, and it
        /// applies the result without granting experience.
        /// </summary>
        public void DevUpgradeLineRequest()
        {
            if (selectWalls == null)
                return;

            int lowLevel = selectWalls.Min(w => w.level);
            lowLevel = (level < lowLevel) ? level : lowLevel;

            DateTime dateTime = GameTime.UtcNow;

            DevWallLineUpgradeRequest req = new DevWallLineUpgradeRequest();
            req.dateTime = dateTime;

            if (GameSetting.Instance.wallLowLevelUpgradeMode)
            {
                req.wallIds = selectWalls.Where(w => (w.defNext != null && w.level == lowLevel)).Select(w => w.uid).ToList();

                if (defNext != null && level == lowLevel)
                {
                    req.wallIds.Add(uid);
                }
            }
            else
            {
                req.wallIds = selectWalls.Where(w => w.defNext != null).Select(w => w.uid).ToList();

                if (defNext != null)
                {
                    req.wallIds.Add(uid);
                }
            }

            if (req.wallIds.Any(uid => string.IsNullOrEmpty(uid)))
            {
                return;
            }

            Network.Instance.SendPacketAsync<DevWallLineUpgradeRequest, DevWallLineUpgradeResponse>(req, OnResponse_DevWallLineUpgrade, PacketSendType.Silent);

            OnUpgradeWallLine(req.wallIds, false);
        }

        void OnResponse_DevWallLineUpgrade(DevWallLineUpgradeRequest request, DevWallLineUpgradeResponse response)
        {
            // A failed request only shows a system message; the local upgrade stays.
            if (response.result != eAdminResult.Success)
            {
                SystemMessageUI.Show(Localization.GetText("UI_" + response.result.ToString().ToUpper()));
            }
        }

        // 선택된 벽을 돌린다.
        public void SelectLineRotate()
        {
            Debug.Log("SelectLineRotate");
            // Rotates each member's offset from this wall by 90 degrees about Y and maps it back
            // to a tile. With Unity's Euler rotation an offset of (1,0,0) becomes (0,0,-1). Half a
            // tile is added on X and Z before GetTilePos.
            if (selectWalls != null)
            {
                // 회전방향 (90 = 시계방향, -90 = 반시계방향)
                float radian = 90f;
                List<Int2> rotatedTilePosList = new List<Int2>();
                for (int i = 0; i < selectWalls.Count; ++i)
                {
                    Vector3 offset = selectWalls[i].cachedTransform.position - cachedTransform.position;
                    offset = Quaternion.Euler(new Vector3(0, radian, 0)) * offset;

                    Vector3 rotatedPos = offset + new Vector3(0.5f, 0, 0.5f) + cachedTransform.position;
                    Int2 rotatedTilePos = GetTilePos(rotatedPos, false);
                    // Two members landing on one tile are stored once, so a shorter list than
                    // selectWalls marks the rotation as failed.
                    bool isExist = rotatedTilePosList.Exists(pos => pos.Equals(rotatedTilePos));

                    if (!isExist)
                    {
                        rotatedTilePosList.Add(rotatedTilePos);
                    }
                }

                Int2 minTilePos = new Int2(rotatedTilePosList.Min(tilePos => tilePos.x), rotatedTilePosList.Min(tilePos => tilePos.y));
                Int2 maxTilePos = new Int2(rotatedTilePosList.Max(tilePos => tilePos.x), rotatedTilePosList.Max(tilePos => tilePos.y));

                // 회전 후 타일이 벗어났는지 확인
                Int2 offsetTilePos = new Int2();

                // Shifts the rotated run back inside the buildable area. With border 2, a minimum
                // x of 0 gives an offset of +2; with grid width 40 and border 2, a maximum x of 39
                // gives 40 - 2 - 39 - 1 = -2.
                if (minTilePos.x < Ground.Instance.buildableBorderSize)
                {
                    offsetTilePos.x = -minTilePos.x + Ground.Instance.buildableBorderSize;
                }
                else if (maxTilePos.x > Ground.Instance.GridSize.x - Ground.Instance.buildableBorderSize - 1)
                {
                    offsetTilePos.x = Ground.Instance.GridSize.x - Ground.Instance.buildableBorderSize - maxTilePos.x - 1;
                }

                if (minTilePos.y < Ground.Instance.buildableBorderSize)
                {
                    offsetTilePos.y = -minTilePos.y + Ground.Instance.buildableBorderSize;
                }
                else if (maxTilePos.y > Ground.Instance.GridSize.y - Ground.Instance.buildableBorderSize - 1)
                {
                    offsetTilePos.y = Ground.Instance.GridSize.y - Ground.Instance.buildableBorderSize - maxTilePos.y - 1;
                }

                // Index i of rotatedTilePosList matches selectWalls[i] only because no tile was
                // dropped, which this count check ensures.
                if (selectWalls.Count == rotatedTilePosList.Count)
                {
                    // 정상적으로 회전함
                    for (int i = 0; i < selectWalls.Count; ++i)
                    {
                        // 회전한 offsetTilePos 만큼 옮기고 로테이션 적용
                        selectWalls[i].Move(rotatedTilePosList[i] + offsetTilePos);
                    }

                    // This wall is the pivot, so it moves only when the run had to be shifted back
                    // inside the border.
                    if (offsetTilePos.x != 0 || offsetTilePos.y != 0)
                    {
                        Move(tilePos + offsetTilePos);
                    }

                    // 시계방향으로 회전
                    Vector3 rot = new Vector3(0.0f, radian, 0.0f);
                    // Models turn with their goEntity roots; Land resets these rotations to
                    // identity after placement.
                    selectWalls.ForEach(w => w.goEntity.transform.Rotate(rot));

                    goEntity.transform.Rotate(rot);

                    if (goGrid)
                        goGrid.transform.parent.Rotate(rot);

                    // The grid tint shows whether every wall of the rotated run can land.
                    bool isLandableAll = landable && !selectWalls.Any(w => w.landable == false);
                    Color colorGrid = isLandableAll == true ? new Color(0, 1, 0, 0.5f) : new Color(1, 0, 0, 0.5f);
                    Util.SetObjectColor(goGrid, "_TintColor", colorGrid);
                }
                else
                {
                    // 회전 실패함
                    SystemMessageUI.Show(Localization.GetText("UI_CANT_LINE_ROTATE"));
                }
            }
        }
    }
}
