/*
 * Represents one placeable town building and manages its model, placement, production, upgrades
 * and armor. Init picks the level definitions and loads the model, area and armor effect through
 * BuildingLoader; each load uses a cached prefab at once or finishes later in a callback, so child
 * objects can still be null for a while. Placement goes through Move, CheckLandable and Land,
 * which keep tilePos in step with Ground. mUpdateTime is the shared time baseline: production is
 * computed from time elapsed since it, and the upgrade flow moves it forward. Player actions
 * change local state and resources before the server answers; most response handlers only show an
 * error, and upgrade cancel is the exception, applying its state only on success.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using DarkTonic.MasterAudio;
using Pathfinding;
using TalvoVia.C2S;

namespace TalvoVia
{
    [ScriptExecutionOrder(eScriptExecutionOrder.Building)]
    public class Building : Entity
    {
        public static float ASTAR_YARD_OFFSET;
        public static float ASTAR_CENTER_OFFSET;

        #region Common

            /// <summary>
            /// Server key for this building. LoadFromCache copies it, ConstructRequest replaces it
            /// with a new ShortGuid, and every request packet and ToPacket send it.
            /// </summary>
            public string uid;

            /// <summary>
            /// Set the first time Land(true) succeeds and never cleared here; OnSelected bakes or
            /// unbakes the ground mesh only once this is true.
            /// </summary>
            [HideInInspector]
            public bool onceLanded = false;
            /// <summary>
            /// Current placement state. Land returns early when asked for the state it already has,
            /// and UpjustYByState lifts an unlanded building by 0.1.
            /// </summary>
            [HideInInspector]
            public bool landed = false;

            /// <summary>
            /// InstantiatePrefab sets this to the ROTATION_BONE dummy or the entity root. Each
            /// attach object replaces it, so with several attach children the last one to finish
            /// instantiating wins.
            /// </summary>
            Transform m_LookTransform = null;
            public Transform lookTransform
            {
                get { return m_LookTransform; }
                set { m_LookTransform = value; }
            }

            /// <summary>
            /// Created only in InstantiatePrefab, and only under the MyTown, OtherTown and Arena
            /// controllers; ArrangeLayer gives it its own layer.
            /// </summary>
            public GameObject goPick;
            /// <summary>
            /// The grid and the four arrows are taken from the GridArrows prefab by child index.
            /// The grid must be child 0 and the arrow root child 1, and the arrow root's children
            /// must be Z-, Z+, X-, X+ in that order.
            /// </summary>
            public GameObject goGrid;
            public GameObject goArea;
            public GameObject goArrowRoot;
            public GameObject goArrowXMinus;
            public GameObject goArrowXPlus;
            public GameObject goArrowZMinus;
            public GameObject goArrowZPlus;
            /// <summary>
            /// Children 0 and 1 of the AttackRange prefab, loaded lazily on the first selection of
            /// a building that has an attack type.
            /// </summary>
            public GameObject goAttackRangeMin;
            public GameObject goAttackRangeMax;
            /// <summary>
            /// May already be assigned on the prefab, as for the builder camp, in which case
            /// UnderConstruction only toggles it. Otherwise UnderConstruction instantiates it when
            /// needed.
            /// </summary>
            public GameObject goUnderConstruction;

            [HideInInspector]
            public BoxCollider cachedPickCollider;

            /// <summary>
            /// Last landed tile, saved when the building is lifted. Land falls back to it when the
            /// new spot is occupied, and (-1,-1) means there is nothing to fall back to.
            /// </summary>
            [HideInInspector]
            public Int2 tilePosOld   = Int2.zero;

            /// <summary>
            /// Current tile. Ground.Move takes it by ref and may change it, so read it back after
            /// any move rather than reusing the value passed in.
            /// </summary>
            public Int2 tilePos   = Int2.zero;

            /// <summary>
            /// Position from the last server cache. Only LoadFromCache writes it, and
            /// isTilePosSynced compares tilePos against it.
            /// </summary>
            [HideInInspector]
            public Int2 tilePosSync   = Int2.zero;

            /// <summary>
            /// Footprint in tiles. The y component holds the Z extent (data.tileZ), and GetBounds
            /// and the armor effect use it that way.
            /// </summary>
            public Int2 tileSize    = Int2.one;

            /// <summary>
            /// Result of the last Ground.IsVacant check at tilePos. It decides whether Land may
            /// place the building here and whether the grid is tinted red or green.
            /// </summary>
            [HideInInspector]
            public bool landable       = true;

            public BuildingData         data;

            /// <summary>
            /// def is the current level's definition, with the level clamped to 1..levelDefCount,
            /// so a level 0 building under construction uses the first definition. defNext uses the
            /// unclamped level + 1 and is checked for null by UpgradeRequest and ResetHPMax.
            /// </summary>
            public BuildingData.LevelDef def;
            public BuildingData.LevelDef defNext;
            public BuildingData.LevelDef defLast;

            [HideInInspector]
            public bool inUpgrade;
            /// <summary>
            /// Total length in seconds of the running upgrade. UpgradeEnd adds it to mUpdateTime
            /// before clearing it.
            /// </summary>
            public float upgradeTime;
            /// <summary>
            /// Hero attached to this building. Landing moves this hero home or re-adds it at this
            /// building.
            /// </summary>
            public Hero linkedHero;
            public int zoneIndex;
            public int armorLevel;
            public float[] capacity = new float[10];

            /// <summary>
            /// Instance returned by EffectPool in PlayArmorEffect. It is hidden before a new armor
            /// effect is played.
            /// </summary>
            public GameObject armorObj { get; set; }

            #region property
                public override string dataId
                {
                    get { return data.id; }
                }

                public eBuildingType type
                {
                    get { return data.type; }
                }
            #endregion

            public bool isTilePosSynced
            {
                // Int2.Equals compares both components, so a building is synced only when x and z
                // both match the cached server position.
                get { return tilePos.Equals(tilePosSync); }
            }

            public bool hasAnimator
            {
                // Searches the children on every read and needs a controller as well as an
                // Animator, so an Animator without a controller counts as none.
                get
                {
                    Animator animator = GetComponentInChildren<Animator>();
                    return animator != null && animator.runtimeAnimatorController != null;
                }
            }

            protected override void Awake()
            {
                base.Awake();

                // Cached after base.Awake so that every later transform operation in this class
                // can use cachedTransform.
                cachedTransform = (transform as Transform);
            }

            public override void DoUpdate()
            {
                base.DoUpdate();
                CheckUpdate();
            }

            /// <summary>
            /// Time gathered across frames; it is subtracted from upgradeTimeLeft in chunks.
            /// </summary>
            protected float mPeriodDelta = 0f;
            /// <summary>
            /// Counts down upgradeTimeLeft only in the avatar's own town and outside battle. Frame
            /// time is added to mPeriodDelta and subtracted only once it passes 0.5 s; for example,
            /// frames of 0.3 s and 0.3 s subtract 0.6 on the second frame. UpgradeTimer then sees
            /// the value at or below zero and finishes the upgrade.
            /// </summary>
            public virtual void CheckUpdate()
            {
                if (TownMain.Owner == Avatar.Instance && Battle.mode == eBattleMode.None && inUpgrade)
                {
                    mPeriodDelta += GameTime.deltaWithFocusOutTime;
                    if (mPeriodDelta > 0.5f)
                    {
                        upgradeTimeLeft -= mPeriodDelta;
                        mPeriodDelta = 0f;
                    }
                }
            }

            /// <summary>
            /// Rebuilds the building for a level and an armor level. UpgradeEnd and ArmorUpgradeEnd
            /// call it, as well as initial setup. It resets the visual entity, loads new defs and
            /// model, recomputes the footprint and area, and refills HP and AP to their new maxima.
            /// </summary>
            public virtual void Init(string dataId, int level, int armorLevel, eRaceType race)
            {
                // An existing entity is first removed from the ground's baked mesh so the reset
                // model does not leave a stale bake behind.
                if (goEntity != null)
                    Ground.Instance.BakeBuildings(this, eBakeMeshOperation.Remove);

                ResetEntityObject();

                this.level = level;
                this.armorLevel = armorLevel;
                this.race = race;
                data = DataManager.GetBuildingData(dataId);

                // For example, level 0 reads definition 1 and a level above levelDefCount reads
                // the last definition. defNext deliberately takes the raw level + 1.
                int levelDefInsertPoint = Mathf.Clamp(level, 1, data.levelDefCount);
                def = data.GetDefine(levelDefInsertPoint);
                defNext = data.GetDefine(level + 1);
                defLast = data.GetLastDefine();

                LoadBuilding();

                tileSize = new Int2(data.tileX, data.tileZ);

                // Runs after tileSize and data are set, because the area's scale and its key
                // depend on the data tile counts.
                LoadArea();

                // A re-init keeps the current tile as the fallback for a later Land.
                tilePosOld = tilePos;

                CheckLandable();

                // HP and AP are refilled to full after the maxima are recomputed, so an upgraded
                // or re-armored building starts at full strength.
                ResetHPMax();
                mHP = mHPMax;

                ResetAPMax();
                mAP = mAPMax;

                // Only armored buildings show the armor effect. PlayArmorEffect may wait across
                // frames for the effect prefab.
                if (armorLevel > 0)
                    StartCoroutine(PlayArmorEffect());

                // Ruins restarts its research watcher on each Init, and stops any running one
                // first so that only one loop ever runs.
                if (dataId == "Ruins")
                {
                    if (mPlayRuinsResarchCoroutine != null)
                    {
                        StopCoroutine(mPlayRuinsResarchCoroutine);
                        mPlayRuinsResarchCoroutine = null;
                    }
                    mPlayRuinsResarchCoroutine = StartCoroutine(PlayRuinsResarch());
                }
            }

            /// <summary>
            /// Builds the model key from race (only when data.variation) and the asset level. For
            /// example, race R at asset level 3 gives Model_R_3, or Model_3 without variation;
            /// "_LOD1" is appended unless original models are on or the building is Wall or
            /// BuilderCamp.
            /// </summary>
            public void LoadBuilding()
            {
                string resourcesType = data.variation ? string.Format("Model_{0}_{1}", race, def.assetLevel) : string.Format("Model_{0}", def.assetLevel);
                if (GameSetting.Instance.useOriginalModel == false && dataId != "Wall" && dataId != "BuilderCamp")
                    resourcesType += "_LOD1";

                // A cached prefab is instantiated at once. Otherwise the load finishes later, and
                // goEntity stays null until the callback runs InstantiatePrefab.
                GameObject prefab = BuildingLoader.Instance.GetPrefab(data.id, resourcesType);
                if (prefab == null)
                {
                    BuildingLoader.Instance.Load(data.id, resourcesType, data.variation, race, (_prefab) => InstantiatePrefab(_prefab));
                }
                else
                {
                    InstantiatePrefab(prefab);
                }
            }

            /// <summary>
            /// Picks the ground area decal. HeroHall gets none. The suffix is 3 for walls, 2 for
            /// BuilderCamp or any building with an attack type, and 1 for the rest; for example, a
            /// race R defense tower uses Area_R_2. Any existing area is destroyed first so that a
            /// re-init does not stack decals.
            /// </summary>
            protected void LoadArea()
            {
                if (data.id == "HeroHall")
                    return;

                if (goArea)
                {
                    GameObject.DestroyImmediate(goArea);
                    goArea = null;
                }

                string resourcesType = string.Format("Area_{0}_{1}", race,
                                       (data.type == eBuildingType.Wall ? 3 : ((data.id == "BuilderCamp") || data.attackType != eDefenseAttackType.None ? 2 : 1)));
                GameObject prefab = BuildingLoader.Instance.GetPrefab("Base", resourcesType);
                if (prefab == null)
                {
                    BuildingLoader.Instance.Load("Base", resourcesType, false, race,
                                                 (_prefab) => InstantiateArea(_prefab));
                }
                else
                {
                    InstantiateArea(prefab);
                }
            }

            /// <summary>
            /// Scales the decal half a tile beyond the footprint, so 3x3 gives 3.5 by 3.5.
            /// Random.Range with int bounds excludes the max, so the rotation is 0, 90, 180 or 270
            /// degrees.
            /// </summary>
            protected void InstantiateArea(GameObject prefab)
            {
                if (prefab == null)
                    return;

                goArea = GameObject.Instantiate(prefab) as GameObject;
                goArea.transform.SetParent(cachedTransform, false);
                goArea.transform.localScale = new Vector3(data.tileX + 0.5f, 1f, data.tileZ + 0.5f);

                int rouletteR = UnityEngine.Random.Range(0, 4);
                goArea.transform.localEulerAngles = new Vector3(0f, 90f * rouletteR, 0f);
            }

            /// <summary>
            /// Replaces the area with the broken-area decal, sized to the exact footprint without
            /// the extra half tile, and bakes it into the ground once it exists, in both the cached
            /// and the loaded path.
            /// </summary>
            public void LoadAreaBroken()
            {
                if (goArea)
                {
                    GameObject.DestroyImmediate(goArea);
                    goArea = null;
                }

                string resourcesType = string.Format("AreaBroken");
                GameObject prefab = BuildingLoader.Instance.GetPrefab("Base", resourcesType);
                if (prefab == null)
                {
                    BuildingLoader.Instance.Load("Base", resourcesType, false, eRaceType.None, (_prefab) =>
                    {
                        goArea = GameObject.Instantiate(_prefab) as GameObject;
                        goArea.transform.SetParent(cachedTransform, false);
                        goArea.transform.localScale = new Vector3(data.tileX, 1f, data.tileZ);

                        Ground.Instance.BakeArea(this, eBakeMeshOperation.Add);
                    });
                }
                else
                {
                    goArea = GameObject.Instantiate(prefab) as GameObject;
                    goArea.transform.SetParent(cachedTransform, false);
                    goArea.transform.localScale = new Vector3(data.tileX, 1f, data.tileZ);

                    Ground.Instance.BakeArea(this, eBakeMeshOperation.Add);
                }
            }

            /// <summary>
            /// Both rings are scaled to twice the range because the prefab is scaled as a diameter;
            /// a range of 5 gives a 10-unit ring. Nothing is destroyed first, so OnSelected calls
            /// this only when both ring references are null.
            /// </summary>
            protected void LoadAttackRange()
            {
                string resourcesType = "AttackRange";
                GameObject prefab = BuildingLoader.Instance.GetPrefab("Base", resourcesType);
                if (prefab == null)
                {
                    BuildingLoader.Instance.Load("Base", resourcesType, false, eRaceType.None, (_prefab) =>
                    {
                        GameObject goNew = GameObject.Instantiate(_prefab) as GameObject;
                        goNew.transform.SetParent(cachedTransform, false);

                        goAttackRangeMin = goNew.transform.GetChild(0).gameObject;
                        goAttackRangeMax = goNew.transform.GetChild(1).gameObject;

                        goAttackRangeMin.transform.localScale = new Vector3(def.attackRangeMin * 2f, 1f, def.attackRangeMin * 2f);
                        goAttackRangeMax.transform.localScale = new Vector3(def.attackRangeMax * 2f, 1f, def.attackRangeMax * 2f);
                    });
                }
                else
                {
                    GameObject goNew = GameObject.Instantiate(prefab) as GameObject;
                    goNew.transform.SetParent(cachedTransform, false);

                    goAttackRangeMin = goNew.transform.GetChild(0).gameObject;
                    goAttackRangeMax = goNew.transform.GetChild(1).gameObject;

                    goAttackRangeMin.transform.localScale = new Vector3(def.attackRangeMin * 2f, 1f, def.attackRangeMin * 2f);
                    goAttackRangeMax.transform.localScale = new Vector3(def.attackRangeMax * 2f, 1f, def.attackRangeMax * 2f);
                }
            }

            /// <summary>
            /// A square footprint picks the prefab of its own size, and any non-square footprint
            /// uses size 1; for example, 3x3 gives GridArrows_3 and 2x3 gives GridArrows_1. Both
            /// paths layer the new objects as selected.
            /// </summary>
            protected void LoadGridArrows()
            {
                string resourcesType = string.Format("GridArrows_{0}", ((data.tileX == data.tileZ) ? data.tileX : 1));
                GameObject prefab = BuildingLoader.Instance.GetPrefab("Base", resourcesType);
                if (prefab == null)
                {
                    BuildingLoader.Instance.Load("Base", resourcesType, false, eRaceType.None, (_prefab) =>
                    {
                        GameObject goNew = GameObject.Instantiate(_prefab) as GameObject;
                        goNew.transform.SetParent(cachedTransform, false);

                        goGrid = goNew.transform.GetChild(0).gameObject;
                        goArrowRoot = goNew.transform.GetChild(1).gameObject;
                        goArrowZMinus = goArrowRoot.transform.GetChild(0).gameObject;
                        goArrowZPlus = goArrowRoot.transform.GetChild(1).gameObject;
                        goArrowXMinus = goArrowRoot.transform.GetChild(2).gameObject;
                        goArrowXPlus = goArrowRoot.transform.GetChild(3).gameObject;

                        // In the loaded path the grid did not exist at the last landable check, so
                        // CheckLandable runs again to tint it.
                        InitGridArrows();

                        ArrangeLayer(true);

                        CheckLandable();
                    });
                }
                else
                {
                    GameObject goNew = GameObject.Instantiate(prefab) as GameObject;
                    goNew.transform.SetParent(cachedTransform, false);

                    goGrid = goNew.transform.GetChild(0).gameObject;
                    goArrowRoot = goNew.transform.GetChild(1).gameObject;
                    goArrowZMinus = goArrowRoot.transform.GetChild(0).gameObject;
                    goArrowZPlus = goArrowRoot.transform.GetChild(1).gameObject;
                    goArrowXMinus = goArrowRoot.transform.GetChild(2).gameObject;
                    goArrowXPlus = goArrowRoot.transform.GetChild(3).gameObject;

                    InitGridArrows();

                    ArrangeLayer(true);
                }
            }

            /// <summary>
            /// Centres the grid and places each arrow 0.4 beyond half the X tile count, lifted 0.01
            /// above the ground. For example, tileX 3 puts the arrows at plus or minus 1.9; all
            /// four arrows use tileX for this distance.
            /// </summary>
            protected void InitGridArrows()
            {
                // grid
                if (goGrid)
                {
                    goGrid.transform.localPosition = Vector3.zero;
                    goGrid.transform.localScale = new Vector3(data.tileX, 1f, data.tileZ);
                }

                // arrowXMinus
                if (goArrowXMinus)
                {
                    goArrowXMinus.transform.localPosition = new Vector3(-(0.4f + (data.tileX * 0.5f)), 0.01f, 0f);
                }

                // arrowXPlus
                if (goArrowXPlus)
                {
                    goArrowXPlus.transform.localPosition = new Vector3((0.4f + (data.tileX * 0.5f)), 0.01f, 0f);
                }

                // arrowZMinus
                if (goArrowZMinus)
                {
                    goArrowZMinus.transform.localPosition = new Vector3(0f, 0.01f, -(0.4f + (data.tileX * 0.5f)));
                }

                // arrowZPlus
                if (goArrowZPlus)
                {
                    goArrowZPlus.transform.localPosition = new Vector3(0f, 0.01f, (0.4f + (data.tileX * 0.5f)));
                }
            }

            /// <summary>
            /// Runs after each model load, cached or from a callback, and sets up the parts that
            /// depend on goEntity.
            /// </summary>
            public override void InstantiatePrefab(GameObject prefab)
            {
                base.InstantiatePrefab(prefab);

                if (goEntity)
                {
                    // ROTATION_BONE is preferred as the part that turns, and the entity root is
                    // the fallback.
                    lookTransform = GetDummy("ROTATION_BONE", true);

                    if (lookTransform == null)
                    {
                        lookTransform = goEntity.transform;
                    }
                }

                // Buildings neither cast nor receive shadows.
                if (cachedRenderer)
                {
                    cachedRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                    cachedRenderer.receiveShadows = false;
                }

                CreateAttachObject();

                // building collider for selection and AI
                if (TownMain.Instance.townController is MyTownController || TownMain.Instance.townController is OtherTownController || TownMain.Instance.townController is ArenaController)
                {
                    goPick = new GameObject("PickCollider");
                    goPick.transform.SetParent(goEntity.transform, false);

                    cachedPickCollider = goPick.AddComponent<BoxCollider>();

                    if (cachedCollider)
                    {
                        Vector3 size = cachedCollider.size;
                        Vector3 center = cachedCollider.center;

                        // A model with zero X rotation is upright, so the pick box is flattened to
                        // height 1 along Y; otherwise the flattening goes along Z. For example, a
                        // collider of size (4,2,4) becomes (4,1,4) centred at y 0.5.
                        if (goEntity.transform.localRotation.eulerAngles.x == 0)
                        {
                            cachedPickCollider.center = new Vector3(center.x, 0.5f, center.z);
                            cachedPickCollider.size = new Vector3(size.x, 1f, size.z);
                        }
                        else
                        {
                            cachedPickCollider.center = new Vector3(center.x, center.y, 0.5f);
                            cachedPickCollider.size = new Vector3(size.x, size.y, 1f);
                        }
                    }
                    else
                    {
                        if (goEntity.transform.localRotation.eulerAngles.x == 0)
                        {
                            cachedPickCollider.center = new Vector3(0, 0.5f, 0);
                            cachedPickCollider.size = new Vector3(1, 1, 1);
                        }
                        else
                        {
                            cachedPickCollider.center = new Vector3(0, 0, 0.5f);
                            cachedPickCollider.size = new Vector3(1, 1, 1);
                        }
                    }
                }

                // A model reloaded while its building is selected gets its selection look back;
                // otherwise it is put on the unselected layers.
                if (TownMain.BuildingSelected == this)
                    OnSelected(true);
                else
                    ArrangeLayer(false);

                // Only town mode gives an animated building the peace state machine at load.
                if (Singleton<GameMain>.Instance.gameMode == eGameMode.Town && hasAnimator)
                    SetFSM(eEntityFSM.Peace);
            }

            /// <summary>
            /// Scans only the direct children of the model. Each child tagged Attach loads the
            /// prefab named after it, the race and 1, for example Flag_R_1, and the result is
            /// parented under that child.
            /// </summary>
            protected void CreateAttachObject()
            {
                if (goEntity == null) return;

                Transform findTransform = goEntity.transform;
                for (int i = 0; i < findTransform.childCount; ++i)
                {
                    Transform child = findTransform.GetChild(i);
                    if (child.tag == "Attach")
                    {
                        string resourcesType = string.Format("{0}_{1}_{2}", child.name, race, 1);
                        GameObject prefab = BuildingLoader.Instance.GetPrefab(data.id, resourcesType);
                        if (prefab == null)
                        {
                            BuildingLoader.Instance.Load(data.id, resourcesType, true, race,
                                                         (go) => InstantiateAttachObject(child, go));
                        }
                        else
                        {
                            InstantiateAttachObject(child, prefab);
                        }
                    }
                }
            }

            /// <summary>
            /// Recaches components so the new child is included. The attach object then becomes the
            /// look transform, replacing the one set from ROTATION_BONE.
            /// </summary>
            protected void InstantiateAttachObject(Transform parent, GameObject prefab)
            {
                GameObject goNew = GameObject.Instantiate(prefab) as GameObject;
                goNew.transform.SetParent(parent, false);

                CachingComoponets(true);

                lookTransform = goNew.transform;
            }

            #region transform
                /// <summary>
                /// Reads through transform and writes through cachedTransform, which Awake makes
                /// the same object. Only Y changes: 0 when landed, 0.1 when lifted.
                /// </summary>
                public void UpjustYByState()
                {
                    Vector3 vUpjust = transform.localPosition;
                    vUpjust.y = (landed) ? 0f : 0.1f;

                    cachedTransform.localPosition = vUpjust;
                }

                public override Bounds GetBounds(float sizeOffset = 0f)
                {
                    // Height is fixed at 1, and tileSize.y serves as the Z size; for example, a
                    // 3x3 building with an offset of 1 gives bounds of 4 by 1 by 4 at its
                    // position.
                    return new Bounds(cachedTransform.position, new Vector3(tileSize.x + sizeOffset, 1, tileSize.y + sizeOffset));
                }

                /// <summary>
                /// 본 건물 배치위치 외부에 위치한 노드 중 하나를 반환한다.
                /// </summary>
                public Vector3 GetYardPosition()
                {
                    // Keeps only graph nodes tagged 1 or 2, picks one of them at random, and falls
                    // back to the building's own position when there are none.
                    List<GraphNode> nodes = GetGraphNodes();

                    GraphNode[] availNodes = nodes.Where((n) => { return n.Tag == 1 || n.Tag == 2; }).ToArray();

                    if (availNodes.Length > 0)
                    {
                        GraphNode node = availNodes[Util.Random.Next(0, availNodes.Length)];
                        return (Vector3)node.position;
                    }

                    return cachedTransform.position;
                }

                public Int2 GetTilePos(Vector3 vTarget, bool fit = true)
                {
                    // Passes the footprint and the ground's buildable border so Ground can convert
                    // the point into a tile for this size; fit is passed through unchanged.
                    return Ground.Instance.GetTilePos(vTarget, tileSize, Ground.Instance.buildableBorderSize, fit);
                }

                /// <summary>
                /// Moves to the tile under a world point. Ground.Move may adjust tilePos through
                /// ref; the landable check is optional for callers that run it later, and the Y
                /// lift is refreshed every time.
                /// </summary>
                public virtual void Move(Vector3 vTarget, bool checkLandable = true)
                {
                    tilePos = GetTilePos(vTarget);
                    Ground.Instance.Move(this, ref tilePos, tileSize);
                    if (checkLandable)
                        CheckLandable();
                    UpjustYByState();
                }

                /// <summary>
                /// Unlike the other overloads, this one always reruns the landable check.
                /// </summary>
                public void Move(Int2 inputTilePos)
                {
                    tilePos = inputTilePos;
                    Ground.Instance.Move(this, ref tilePos, tileSize);
                    CheckLandable();
                    UpjustYByState();
                }


                public virtual void Move(int TileX, int TileZ, bool checkLandable = true)
                {
                    tilePos = new Int2(TileX, TileZ);
                    Ground.Instance.Move(this, ref tilePos, tileSize);
                    if (checkLandable)
                        CheckLandable();
                    UpjustYByState();
                }

                public bool InGrid(Int2 inputTilePos)
                {
                    return Ground.Instance.InGrid(inputTilePos, tileSize);
                }

                /// <summary>
                /// Passes itself to IsVacant together with the footprint. The grid is tinted
                /// half-transparent red when the spot is occupied and green when it is free.
                /// </summary>
                public void CheckLandable()
                {
                    landable = Ground.Instance.IsVacant(tilePos, tileSize, this);

                    if (goGrid != null)
                    {
                        Color color = (landable == false) ? new Color(1, 0, 0, 0.5f) : new Color(0, 1, 0, 0.5f);
                        Util.SetObjectColor(goGrid, "_TintColor", color);
                    }
                }

                /// <summary>
                /// Places (true) or lifts (false) the building and returns false only when placing
                /// fails. A spot that is not vacant sends the building back to tilePosOld; for
                /// example, dropping it on an occupied tile with tilePosOld (5,7) free lands it
                /// back at (5,7). If tilePosOld is (-1,-1) or still occupied, nothing changes.
                /// </summary>
                public virtual bool Land(bool land, bool animate = true)
                {
                    if (landed == land)
                        return true;
                    if (land == true && landable == false)
                    {
                        if (tilePosOld.x == -1 && tilePosOld.y == -1)
                        {
                            return false;
                        }
                        else
                        {
                            tilePos = tilePosOld;
                            Ground.Instance.Move(this, ref tilePos, tileSize);
                            CheckLandable();
                            if (landable == false)
                            {
                                return false;
                            }
                        }
                    }

                    landed = land;
                    // Ground occupancy is refreshed after landed changes, so it sees the new
                    // state.
                    Ground.Instance.OccupySet(this);
                    if (landed == false)
                    {
                        // Lifting records the current tile as the fallback. That makes tilePosOld
                        // differ from tilePos only when the building is dropped somewhere else.
                        tilePosOld = tilePos;
                    }
                    else if (onceLanded == false)
                    {
                        onceLanded = true;
                    }

                    CheckLandable();

                    // The grid, the arrows and the range rings are shown only while the building
                    // is lifted.
                    if (goGrid)
                        goGrid.SetActive(landed == false);

                    if (goArrowRoot != null)
                        goArrowRoot.SetActive(landed == false);

                    if (def != null && data.attackType != eDefenseAttackType.None)
                    {
                        if (def.attackRangeMin > 0 && goAttackRangeMin)
                            goAttackRangeMin.SetActive(landed == false);

                        if (def.attackRangeMax > 0 && goAttackRangeMax)
                            goAttackRangeMax.SetActive(landed == false);
                    }

                    if (landed)
                    {
                        // A position update is queued only in town mode and only if the building
                        // ended up off the tile it was lifted from, so lifting and dropping it in
                        // place sends nothing.
                        if (TownMain.Instance != null && tilePosOld != tilePos && Singleton<GameMain>.Instance.gameMode == eGameMode.Town)
                        {
                            Singleton<Network>.Instance.BuildingPosUpdateRequest_Add(this);
                        }

                        // A hero with info.isRevive set is sent home. Otherwise it is detached by
                        // uid and re-added through CharacterManager in peace state, tied to this
                        // building's uid.
                        if (linkedHero != null)
                        {
                            if (linkedHero.info.isRevive)
                            {
                                linkedHero.GoToHome();
                            }
                            else
                            {
                                string heroUID = linkedHero.uid;

                                Ground.Instance.DetachHero(heroUID);
                                CharacterManager.Instance.AddHero(heroUID, Avatar.Instance.race, eEntityFSM.Peace, Vector3.zero, uid);
                            }
                        }

                        // A building being upgraded gets its worker's path searched again after
                        // the move.
                        if (inUpgrade)
                        {
                            CharacterManager.Instance.SearchPathWorker(this);
                        }
                    }

                    UpjustYByState();

                    return true;
                }
            #endregion

            /// <summary>
            /// Time baseline. Production is computed from the time elapsed since it, and a loaded
            /// upgrade subtracts that elapsed time from its remaining time.
            /// </summary>
            protected DateTime mUpdateTime = DateTime.MinValue;

            /// <summary>
            /// Applies a server record. Init must have run first, because this reads data. All
            /// three tile fields get the cached position, so the building starts synced, and then
            /// the building is landed without animation.
            /// </summary>
            public virtual void LoadFromCache(PM_Building _PM_Building)
            {
                uid = _PM_Building.uid;
                level = _PM_Building.level;

                int levelDefInsertPoint = Mathf.Clamp(level, 1, data.levelDefCount);
                def = data.GetDefine(levelDefInsertPoint);
                defNext = data.GetDefine(level + 1);

                tilePos.x = _PM_Building.x;
                tilePos.y = _PM_Building.z;

                tilePosOld.x = _PM_Building.x;
                tilePosOld.y = _PM_Building.z;

                tilePosSync.x = _PM_Building.x;
                tilePosSync.y = _PM_Building.z;

                SetUpdateTime(_PM_Building.updateTime);

                // A positive remaining time is what marks the building as upgrading.
                inUpgrade = _PM_Building.upgradeTimeLeft > 0;

                Ground.Instance.Move(this, ref tilePos, tileSize);
                CheckLandable();

                Land(true, false);

                if (mUpgradeTimerCoroutine != null)
                {
                    StopCoroutine(mUpgradeTimerCoroutine);
                    mUpgradeTimerCoroutine = null;
                }

                if (inUpgrade == true)
                {
                    // The server's remaining time becomes the full length, and the time since the
                    // update is subtracted; for example, 600 s left and updated 100 s ago gives
                    // 500. The cap stops an update time in the future from making the countdown
                    // longer than 600.
                    upgradeTime = _PM_Building.upgradeTimeLeft;

                    upgradeTimeLeft = upgradeTime - GameTime.GetElapsedTime(mUpdateTime);
                    upgradeTimeLeft = (upgradeTimeLeft > upgradeTime) ? upgradeTime : upgradeTimeLeft;
                    mUpgradeTimerCoroutine = StartCoroutine(UpgradeTimer());

                    // The upgrade UI is recreated only outside battle, but the construction
                    // visuals are shown in every mode.
                    UITargetFollow.Release(cachedTransform);
                    if (Battle.mode == eBattleMode.None)
                        UITargetFollow.Show<UIUpgrade>(cachedTransform, this);

                    UnderConstruction(true);
                }
                else
                {
                    CheckMakeProduct();
                }

                gameObject.name = string.Format("{0}_{1}", dataId, uid);
            }

            protected Coroutine mUpgradeTimerCoroutine = null;
            public float upgradeTimeLeft;

            /// <summary>
            /// Checks once a second until upgradeTimeLeft, driven down by CheckUpdate, reaches
            /// zero, then clamps it and finishes the upgrade. The loop also ends as soon as
            /// inUpgrade is cleared elsewhere.
            /// </summary>
            IEnumerator UpgradeTimer()
            {
                WaitForSeconds wait = new WaitForSeconds(1f);
                while (inUpgrade)
                {
                    if (upgradeTimeLeft <= 0)
                    {
                        upgradeTimeLeft = 0f;
                        UpgradeEnd();
                        break;
                    }

                    yield return wait;
                }
            }

            public void SetUpdateTime(DateTime time)
            {
                mUpdateTime = time;
            }

            protected Coroutine mMakeProductCoroutine = null;
            /// <summary>
            /// Amount stored since mUpdateTime, kept between 0 and def.storageCapacity by
            /// MakeProduct.
            /// </summary>
            public int production = 0;

            public bool goldProductBuilding { get; protected set; }

            /// <summary>
            /// Passes the fill ratio (0 to 1) to the ProductionStorage on the model. While the
            /// model is still loading, a coroutine waits frame by frame for goEntity and then calls
            /// this again.
            /// </summary>
            public void SetProductStorageRate(float rate)
            {
                if (goEntity)
                {
                    ProductionStorage storage = goEntity.GetComponent<ProductionStorage>();
                    if (storage)
                        storage.SetRate(rate);
                }
                else
                {
                    StartCoroutine(_SetProductStorageRate(rate));
                }
            }

            IEnumerator _SetProductStorageRate(float rate)
            {
                while (goEntity == null)
                    yield return Const.WAIT_FOR_END_OF_FRAME;

                SetProductStorageRate(rate);
            }

            
            /// <summary>
            /// Starts production only outside battle, for a built level above 0 with a product
            /// type, and not while upgrading. The null check on the coroutine field keeps two loops
            /// from running at once.
            /// </summary>
            void CheckMakeProduct()
            {
                if (Battle.mode == eBattleMode.None)
                {
                    if (mMakeProductCoroutine == null && level > 0 && def != null && data.productType != eResourceType.None && inUpgrade == false)
                        mMakeProductCoroutine = StartCoroutine(MakeProduct());
                }
            }

            protected GameObject goProductCollect = null;
            protected bool showProductCollect = false;
            [HideInInspector]
            public bool collectable = false;

            /// <summary>
            /// Each second, production is recomputed from the full elapsed time rather than added
            /// to; for example, a rate of 2 per second and 30 s elapsed gives 60. The loop stops
            /// when storage is full or an upgrade starts, and clearing the field at the end lets
            /// CheckMakeProduct start a new loop.
            /// </summary>
            IEnumerator MakeProduct()
            {
                if (level > 0 && def != null && data.productType != eResourceType.None)
                {
                    WaitForSeconds wait = new WaitForSeconds(1f);
                    while (production < def.storageCapacity && inUpgrade == false)
                    {
                        production = (int)(def.productionRate * GameTime.GetElapsedTime(mUpdateTime));
                        if (production >= def.storageCapacity)
                        {
                            production = def.storageCapacity;
                        }
                        else if (production < 0)
                        {
                            production = 0;
                        }

                        SetProductStorageRate((float)production / (float)def.storageCapacity);

                        // The collect threshold is the larger of 10 and 0.5% of capacity: a
                        // capacity of 1000 gives 10 and a capacity of 10000 gives 50. The collect
                        // icon is shown only if this building is not selected and the town is in
                        // Normal mode.
                        if (collectable == false && production >= Mathf.Max(10, def.storageCapacity * 0.005f))
                        {
                            collectable = true;
                            if (TownMain.BuildingSelected != this && TownMain.Instance.townMode == eTownMode.Normal)
                                ShowProductCollect(true);
                        }

                        yield return wait;
                    }

                    if (production >= def.storageCapacity)
                        collectable = true;

                    SetProductStorageRate((float)production / (float)def.storageCapacity);

                }

                mMakeProductCoroutine = null;
            }

            /// <summary>
            /// The requested state is stored first, so an icon whose asset arrives later starts in
            /// the most recent state; hiding it before the load finishes leaves it inactive.
            /// </summary>
            public void ShowProductCollect(bool show)
            {
                showProductCollect = show;

                if (show)
                {
                    if (goProductCollect == null)
                    {
                        StartCoroutine(AssetBundleManager.GetAssetAsync<GameObject>("building/makegold/common", "Gold", prefab =>
                        {
                            goProductCollect = GameObject.Instantiate(prefab, cachedTransform, false) as GameObject;
                            goProductCollect.SetActive(showProductCollect);
                        }));
                    }
                    else
                    {
                        goProductCollect.SetActive(true);
                    }
                }
                else if(goProductCollect)
                {
                    goProductCollect.SetActive(false);
                }

            }

            public bool IsProductionFull()
            {
                if (level > 0 && def != null && data.productType != eResourceType.None)
                {
                    return production >= def.storageCapacity;
                }
                return false;
            }

            /// <summary>
            /// Tries to collect when the threshold was reached or storage is full, and returns
            /// whether the collect request went ahead.
            /// </summary>
            public bool HasCollect()
            {
                if (collectable || IsProductionFull())
                {
                    return ProductCollectRequest();
                }

                return false;
            }

            /// <summary>
            /// Collects production in Normal mode only. Gold is limited by the total capacity: at
            /// the cap the request is refused; if it would overflow, a confirmation is shown and
            /// true is returned at once. For example, gold 900, limit 1000 and production 200 opens
            /// the popup. OK calls this again with checkLimit false; cancel selects the building.
            /// </summary>
            public bool ProductCollectRequest(bool checkLimit = true)
            {
                if (TownMain.Instance.townMode != eTownMode.Normal)
                    return false;

                if (data.productType == eResourceType.Gold)
                {
                    int limitAmount = Ground.Instance.GetCapacityTotal(eResourceType.Gold);
                    if (Avatar.Instance.gold >= limitAmount)
                    {
                        SystemMessageUI.Show(Localization.GetText("UI_GET_GOLD_FAILURE_CAPACITY_MAX"));
                        return false;
                    }

                    if (checkLimit && Avatar.Instance.gold.value + production > limitAmount)
                    {
                        PopupMessageBox.ShowEx(string.Empty
                                             , Localization.GetText( "UI_GET_GOLD_OVER_CAPACITY")
                                             , eMessageBoxType.OK_CANCEL
                                             , (result) =>
                                               {
                                                   if (result == eMessageBoxResult.OK)
                                                   {
                                                       ProductCollectRequest(false);
                                                   }
                                                   else
                                                   {
                                                       TownMain.Instance.SelectBuilding(this);
                                                   }
                                               });
                        return true;
                    }
                }

                // The running loop is stopped so it cannot rewrite production while the collection
                // is taken.
                if (mMakeProductCoroutine != null)
                {
                    StopCoroutine(mMakeProductCoroutine);
                    mMakeProductCoroutine = null;
                }

                // The collected amount and the time are captured once and used for the packet, the
                // local credit and the new baseline, so production restarts from zero at this
                // moment.
                DateTime time = GameTime.UtcNow;
                int nowProduction = production;

                {
                    BuildingProductCollectRequest request = new BuildingProductCollectRequest();
                    request.uid = uid;
                    request.productType = data.productType;
                    request.production = nowProduction;
                    request.dateTime = time;

                    Singleton<Network>.Instance.SendPacketAsync<BuildingProductCollectRequest, BuildingProductCollectResponse>(request, OnProductCollectResponse, PacketSendType.Silent);
                }
                // Resources are credited at once, before the server answers.
                Avatar.Instance.UpdateResource(data.productType, nowProduction, true);

                collectable = false;
                production = 0;

                SetUpdateTime(time);

                ShowProductCollect(false);
                UITargetFollow.Show<UIProductionCollectHUD>( cachedTransform, this, nowProduction );

                SetProductStorageRate(0);

                // The effect depends on how full storage was: at half capacity or more the larger
                // effect plays.
                float rate = ((float)nowProduction / (float)def.storageCapacity);

                if (rate >= 0.5f)
                    EffectPool.Play("MakeGold_Take2", cachedTransform.position);
                else
                    EffectPool.Play("MakeGold_Take1", cachedTransform.position);

                MasterAudio.PlaySound("GoldCollect");
                CheckMakeProduct();
                return true;
            }

            /// <summary>
            /// Shows a localized error whose key is UI_ plus the result name in upper case. The
            /// local credit made before the request is left as it is.
            /// </summary>
            void OnProductCollectResponse(BuildingProductCollectRequest request, BuildingProductCollectResponse response)
            {
                if (response.result != peBuildingResult.OK)
                {
                    PopupMessageBox.Show(Localization.GetText("UI_ERROR"), Localization.GetText("UI_" + response.result.ToString().ToUpper()), eMessageBoxType.OK, null);
                }
            }

            /// <summary>
            /// Returns false at max level or when the next level's gold or gem price is more than
            /// the avatar has. Price types other than gold and gem pass this check.
            /// </summary>
            public bool IsUpgradeEnable()
            {
                if (data.levelDefCount <= level)
                    return false;

                eResourceType priceType;
                int price;
                if (TryGetPrice(level + 1, out priceType, out price) == true)
                {
                    if ((priceType == eResourceType.Gold && !(Avatar.Instance.gold >= price))
                        || (priceType == eResourceType.Gem && !(Avatar.Instance.gem >= price)))
                        return false;

                    return true;
                }
                return false;
            }

            /// <summary>
            /// Starts an upgrade to the next level. The cost is taken and the state set before the
            /// response arrives. A zero build time finishes at once through UpgradeEnd, which
            /// clears inUpgrade, so the new timer exits right away and no upgrade UI is shown.
            /// </summary>
            public bool UpgradeRequest()
            {
                if (inUpgrade)
                    return false;

                if (data.levelDefCount <= level)
                    return false;

                if (defNext == null)
                    return false;

                int price;
                eResourceType priceType;
                if (TryGetPrice(level + 1, out priceType, out price) == true)
                {
                        if (Avatar.Instance.IsEnoughResource(priceType, price, true) == false)
                            return false;
                }

                // This time becomes the upgrade's start baseline through SetUpdateTime below. The
                // timer-driven UpgradeEnd then advances it by upgradeTime; for example, starting
                // at T with 600 s makes production count from T+600.
                DateTime time = GameTime.UtcNow;
                {
                    BuildingUpgradeRequest request = new BuildingUpgradeRequest();
                    request.uid = uid;
                    request.priceType = priceType;
                    request.price = price;
                    request.dateTime = time;


                    Singleton<Network>.Instance.SendPacketAsync<BuildingUpgradeRequest, BuildingUpgradeResponse>(request, OnUpgradeResponse, PacketSendType.Silent);
                }
                Avatar.Instance.UpdateResource(priceType, -price, true);

                if (def.productionRate > 0)
                    SetProductStorageRate(0f);

                inUpgrade = true;
                production = 0;

                float buildTime = (defNext != null) ? defNext.buildingTime : 0;
                if (buildTime > 0)
                {
                    upgradeTimeLeft = buildTime;
                    upgradeTime = buildTime;

                    
                    // A worker is assigned only when the upgrade takes time.
                    CharacterManager.Instance.SetWorker(this);

                    

                    UnderConstruction(true);
                }
                else
                {
                    UpgradeEnd();
                }

                SetUpdateTime(time);

                if (mUpgradeTimerCoroutine != null)
                {
                    StopCoroutine(mUpgradeTimerCoroutine);
                    mUpgradeTimerCoroutine = null;
                }

                mUpgradeTimerCoroutine = StartCoroutine(UpgradeTimer());

                if (inUpgrade)
                {
                    UITargetFollow.Release(cachedTransform);
                    UITargetFollow.Show<UIUpgrade>(cachedTransform, this);
                }

                return true;
            }

            void OnUpgradeResponse(BuildingUpgradeRequest request, BuildingUpgradeResponse response)
            {
                if (response.result != peBuildingResult.OK)
                {
                    PopupMessageBox.Show(Localization.GetText("UI_ERROR"), Localization.GetText("UI_" + response.result.ToString().ToUpper()), eMessageBoxType.OK, null);
                }
            }
            

            /// <summary>
            /// Finishes an upgrade by running Init at the new level, so def, the model and HP all
            /// change before the rest runs. Experience and storage use the new def. The baseline
            /// moves forward by upgradeTime, so that must happen before upgradeTime is cleared. The
            /// worker is released, production restarts, and a MainHall refreshes the buildable
            /// count.
            /// </summary>
            public void UpgradeEnd(bool gainExp = true, int levelUp = 1)
            {
                Init(dataId, level + levelUp, armorLevel, race);

                inUpgrade = false;

                if (def.buildingTime > 0)
                    UnderConstruction(false);

                UITargetFollow.Release(cachedTransform);

                if (gainExp)
                    Avatar.Instance.GainExp(def.rewardEXP);

                if (def.storageCapacity != 0)
                {
                    TownMain.Instance.RefreshCapacity();
                }

                SetUpdateTime(mUpdateTime.AddSeconds(upgradeTime));
                upgradeTimeLeft = 0;
                upgradeTime = 0;

                if (TownMain.BuildingSelected == this)
                {
                    UITargetFollow.Show<UIBuildingInfo>(cachedTransform, this);
                    UICommandBar.Show(this);
                }

                CharacterManager.Instance.ReleaseWorker(this);

                EffectPool.Play("BuildingUpgradeComplete", cachedTransform.position);

                MasterAudio.PlaySound("UpgradeComplete");

                CheckMakeProduct();

                switch (dataId)
                {
                    case "MainHall":
                        {
                            TownUI townUI = Singleton<UIManager>.Instance.GetUI<TownUI>();
                            if (townUI)
                            {
                                townUI.SetBuildableCount();
                            }
                        }
                        break;
                }
            }

            public int GetUpgradeInstantPrice()
            {
                // Finishing is free with 300 s or less left. Above that, the remaining time is
                // rounded up and converted to gems, so 300.4 s is priced as 301 s.
                return (upgradeTimeLeft > 300.0f) ? SharedUtil.TimeToGem(Mathf.CeilToInt(upgradeTimeLeft)) : 0;
            }

            /// <summary>
            /// Checks gems first, then shows a confirmation whose OK runs UpgradeInstantRequest.
            /// Returns true when the popup opens.
            /// </summary>
            public bool UpgradeInstant()
            {
                int price = GetUpgradeInstantPrice();
                if (Avatar.Instance.IsEnoughResource(eResourceType.Gem, price, true) == false)
                    return false;

                string message = Localization.GetTextFormat("UI_INSTANT_BUILD", price);
                PopupMessageBox.Show(string.Empty, message, eMessageBoxType.OK_CANCEL, UpgradeInstantRequest);
                return true;
            }

            public void UpgradeInstantRequest()
            {
                if (dataId == "Ballista")
                {
                    Inventory.QuestUpdate("buildBallista", 1);
                }

                // The price is recomputed because time passes while the popup is open.
                int price = GetUpgradeInstantPrice();
                if (Avatar.Instance.IsEnoughResource(eResourceType.Gem, price, true) == false)
                    return;

                DateTime time = GameTime.UtcNow;
                {
                    BuildingUpgradeInstantRequest request = new BuildingUpgradeInstantRequest();
                    request.uid = uid;
                    request.price = price;
                    request.dateTime = time;

                    Singleton<Network>.Instance.SendPacketAsync<BuildingUpgradeInstantRequest, BuildingUpgradeInstantResponse>(request, OnUpgradeInstantResponse, PacketSendType.Silent);
                }
                Avatar.Instance.UpdateResource(eResourceType.Gem, -price, true);
                UpgradeEnd( true );

                // Runs after UpgradeEnd and replaces the baseline it set, so production counts
                // from the moment of the purchase.
                SetUpdateTime(time);
            }

            void OnUpgradeInstantResponse(BuildingUpgradeInstantRequest request, BuildingUpgradeInstantResponse response)
            {
                if (response.result != peBuildingResult.OK)
                {
                    PopupMessageBox.Show(Localization.GetText("UI_ERROR"), Localization.GetText("UI_" + response.result.ToString().ToUpper()), eMessageBoxType.OK, null);
                }
            }

            /// <summary>
            /// The refund is half the next level's price, truncated, so 1001 gives 500. Unlike the
            /// other requests, nothing changes locally until OnUpgradeCancelResponse reports
            /// success.
            /// </summary>
            public void UpgradeCancelRequest()
            {
                BuildingUpgradeCancelRequest request = new BuildingUpgradeCancelRequest();
                request.uid = uid;

                int price;
                eResourceType priceType;
                if (TryGetPrice(level + 1, out priceType, out price) == true)
                {
                        price = (int)((float)price * 0.5f);
                        TownMain.Instance.SelectBuilding(null);
                }

                request.priceType = priceType;
                request.price = price;

                Singleton<Network>.Instance.SendPacketAsync<BuildingUpgradeCancelRequest, BuildingUpgradeCancelResponse>(request,
                                                                                                             OnUpgradeCancelResponse, PacketSendType.Default);
            }

            void OnUpgradeCancelResponse(BuildingUpgradeCancelRequest request, BuildingUpgradeCancelResponse response)
            {
                if (response.result != peBuildingResult.OK)
                {
                    SystemMessageUI.Show(Localization.GetText("UI_" + response.result.ToString().ToUpper()));
                }
                else
                {
                    // On success, gold, gem and the time baseline are taken from the server
                    // values, and the construction visuals and the worker are cleared.
                    inUpgrade = false;
                    Avatar.Instance.gold.value = response.gold;
                    Avatar.Instance.gem.value = response.gem;
                    SetUpdateTime(response.updateTime);

                    UnderConstruction(false);

                    UITargetFollow.Release(cachedTransform);

                    CharacterManager.Instance.ReleaseWorker(this);
                }
            }

            /// <summary>
            /// Reads levelDefs at index level - 1, with level 0 mapped to index 1; level 1 reads
            /// index 0 and level 3 reads index 2. priceType comes from data for every level, and
            /// false means data or that entry is null.
            /// </summary>
            public bool TryGetPrice(int level, out eResourceType priceType, out int price)
            {
                priceType = eResourceType.None;
                price = 0;

                if (data != null)
                {
                    priceType = data.priceType;

                    BuildingData.LevelDef ld = data.levelDefs[level == 0 ? 1 : level - 1];
                    if (ld != null)
                    {
                        price = ld.price;
                        return true;
                    }
                }

                return false;
            }

            /// <summary>
            /// GetArmorUpgradePrice returns 99999999 when no upgrade is possible, so the candy
            /// check normally fails first. The armor level is raised and the candy taken locally,
            /// without waiting for the server.
            /// </summary>
            public void ArmorUpgradeRequest()
            {
                int price = GetArmorUpgradePrice();

                if (Avatar.Instance.IsEnoughResource(eResourceType.Candy, price, true) == false)
                    return;

                if (def.maxArmorLevel == armorLevel)
                {
                    SystemMessageUI.Show(Localization.GetText("UI_ARMOR_LEVEL_MAX"));
                    return;
                }

                BuildingArmorUpgradeRequest request = new BuildingArmorUpgradeRequest();
                request.uid = uid;
                request.price = price;

                Singleton<Network>.Instance.SendPacketAsync<BuildingArmorUpgradeRequest, BuildingArmorUpgradeResponse>(request, OnArmorUpgradeResponse, PacketSendType.Silent);

                ArmorUpgradeEnd();
                Avatar.Instance.UpdateResource(eResourceType.Candy, -price, true);
            }

            void OnArmorUpgradeResponse(BuildingArmorUpgradeRequest request, BuildingArmorUpgradeResponse response)
            {
                if (response.result != peBuildingResult.OK)
                {
                    PopupMessageBox.Show(Localization.GetText("UI_ERROR"), Localization.GetText("UI_" + response.result.ToString().ToUpper()), eMessageBoxType.OK, null);
                }
            }

            public bool CheckArmorUpgrade()
            {
                // An upgrade is possible only with a def that allows armor and an armor level
                // below its maximum.
                if (def == null || def.isArmor == false || armorLevel >= def.maxArmorLevel)
                {
                    return false;
                }

                return true;
            }

            /// <summary>
            /// Re-inits with one more armor level, which reloads the model and replays the armor
            /// effect, and then deselects the building.
            /// </summary>
            public void ArmorUpgradeEnd()
            {
                Init(dataId, level, armorLevel + 1, race);

                TownMain.Instance.DeselectBuilding();

                if (armorLevel > 0)
                {
                    EffectPool.Play("BuildingUpgradeComplete", cachedTransform.position);
                    MasterAudio.PlaySound("UpgradeComplete");
                }
            }

            public int GetArmorUpgradePrice()
            {
                if (CheckArmorUpgrade())
                {
                    // This local data hides the BuildingData field for the rest of the method. The
                    // price is that of the next armor level.
                    BuildingArmorData data = DataManager.GetBuildingArmorData(dataId);
                    if (data != null)
                    {
                        BuildingArmorData.LevelDef define = data.GetDefine(armorLevel + 1);
                        if (define != null)
                            return define.armorPrice;
                    }
                }

                return 99999999;
            }

            public int GetArmorPoint()
            {
                // Points for the current armor level, or 0 when there is no armor data or
                // definition for it.
                BuildingArmorData data = DataManager.GetBuildingArmorData(dataId);
                if (data != null)
                {
                    BuildingArmorData.LevelDef define = data.GetDefine(armorLevel);
                    if (define != null)
                        return define.armorPoint;
                }
                return 0;
            }
        #endregion

        #region For Battle
            public void PrepareBattle()
            {
                // Unlike ResetHPMax, this sets the maximum to def.hp plus the passive bonus
                // without the multiplier or the flat add, and fills HP to it.
                mHPMax = def.hp + passiveAddHP;
                mHP = mHPMax;
            }

            public void PreloadEffects()
            {
                // Warms one pooled instance of each effect id this level uses.
                foreach (KeyValuePair<eEffectType, string> pair in def.effectDictionary)
                {
                    EffectPool.Preload(pair.Value, 1);
                }
            }

            public void PreloadSounds()
            {
                // The bundle path is lower-cased and the asset is named after the data id. When
                // the asset is found it is instantiated once with no parent.
                string path = string.Format("sound/building/{0}", data.id);
                StartCoroutine( AssetBundleManager.GetAssetAsync< GameObject >( path.ToLower() , data.id , ( prefab ) =>
                {
                    if ( prefab != null )
                    {
                        GameObject.Instantiate( prefab );
                    }
                } ) );
            }

            /// <summary>
            /// Returns null when this level has no effect mapped to the type.
            /// </summary>
            public GameObject PlayEffect(eEffectType effectType, Vector3 position)
            {
                string effectId;
                if (def.effectDictionary.TryGetValue(effectType, out effectId) == true)
                {
                    return EffectPool.Play(effectId, position);
                }

                return null;
            }

            /// <summary>
            /// Creates a new state machine for Battle or Peace and clears it for any other value.
            /// Idle is entered only when going from no machine to one, not when one machine
            /// replaces another.
            /// </summary>
            public override void SetFSM(eEntityFSM fsmState)
            {
                bool wasNull = (stateMachine == null);

                switch (fsmState)
                {
                    case eEntityFSM.Battle:
                        {
                            stateMachine = new BuildingBattleFSM();
                            break;
                        }
                    case eEntityFSM.Peace:
                        {
                            stateMachine = new BuildingPeaceFSM();
                            break;
                        }
                    default:
                        {
                            stateMachine = null;
                            break;
                        }
                }

                base.SetFSM(fsmState);

                if (wasNull && stateMachine != null)
                {
                    SetState(eEntityState.Idle);
                }
            }

            public override int GetLevelMax()
            {
                return data.levelDefCount;
            }

            /// <summary>
            /// The new maximum is def.hp plus passive HP times the multiplier, plus the flat add. A
            /// higher maximum raises current HP by the difference, and a lower one clamps it:
            /// 80/100 becomes 100/120 or 70/70. When def is null, defNext is used instead.
            /// </summary>
            public override void ResetHPMax()
            {
                if (def != null)
                {
                    int hpMax = (int)(def.hp + (passiveAddHP * hpMultiplier)) + hpAddValue;
                    mHP = (hpMax > mHPMax) ? mHP + (hpMax - mHPMax) : (mHP > hpMax ? hpMax : mHP);
                    mHPMax = hpMax;
                }
                else if (defNext != null)
                {
                    int hpMax = (int)(defNext.hp + (passiveAddHP * hpMultiplier)) + hpAddValue;
                    mHP = (hpMax > mHPMax) ? mHP + (hpMax - mHPMax) : (mHP > hpMax ? hpMax : mHP);
                    mHPMax = hpMax;
                }
            }

            public void ResetAPMax()
            {
                mAPMax = GetArmorPoint();
            }


            public float GetAttackRangeMin()
            {
                return def.attackRangeMin;
            }

            public float GetAttackRangeMax()
            {
                return def.attackRangeMax;
            }

            public override int GetAttackPower()
            {
                // A positive override wins. Otherwise the result is (attack power + passive) times
                // the multiplier, truncated, plus the flat add; for example, (50 + 10) * 1.5 + 5 =
                // 95.
                return (attackPowerOverride > 0 ? attackPowerOverride : ((int)((def.attackPower + passiveAddAttackPower) * attackPowerMultiplier) + attackPowerAddValue));
            }

            public float GetAttackSpeed()
            {
                return def.attackSpeed;
            }

            public eDefenseAttackType GetAttackType()
            {
                if (data != null)
                    return data.attackType;

                return eDefenseAttackType.None;
            }
        #endregion

            protected GameObject goRuinsResearch;
            protected Coroutine mPlayRuinsResarchCoroutine;
            /// <summary>
            /// Selected objects all move to layer 12. When not selected, the visuals use layer 8
            /// and the pick collider uses 14.
            /// </summary>
            protected void ArrangeLayer(bool select)
            {
                int layer = select ? 12 : 8;
                if (goGrid)
                    NGUITools.SetLayer(goGrid, layer);
                if (goArea)
                    NGUITools.SetLayer(goArea, layer);
                if (goArrowRoot)
                    NGUITools.SetLayer(goArrowRoot, layer);
                if (goEntity)
                    NGUITools.SetLayer(goEntity, layer);
                if (goPick)
                    NGUITools.SetLayer(goPick, select ? 12 : 14);
            }

            /// <summary>
            /// Loads the grid, arrows and range rings lazily on the first selection in Normal mode,
            /// and switches layers. The pick box grows by a constant when selected and shrinks when
            /// deselected only if its X size stays positive, so repeated deselects cannot flip it.
            /// The constant depends on whether the model is upright.
            /// </summary>
            public virtual void OnSelected(bool select, bool bakeMesh = true)
            {
                if (select && TownMain.Instance.townMode == eTownMode.Normal)
                {
                    if (goGrid == null && goArrowRoot == null)
                        LoadGridArrows();

                    if (data.attackType != eDefenseAttackType.None)
                    {
                        if (goAttackRangeMin == null && goAttackRangeMax == null)
                            LoadAttackRange();
                    }
                }

                if (goEntity != null)
                {
                    ArrangeLayer(select);

                    if (cachedPickCollider)
                    {
                        Vector3 add = (cachedPickCollider.transform.parent.localRotation.eulerAngles.x == 0) ? Const.SELECT_BUILDING_COLLIDER_BOX_ADD2 : Const.SELECT_BUILDING_COLLIDER_BOX_ADD1;

                        if (select || cachedPickCollider.size.x - add.x > 0)
                        {
                            cachedPickCollider.size = (select) ? cachedPickCollider.size + add : cachedPickCollider.size - add;
                        }
                    }
                }

                // Building info is shown only for built levels and only when not upgrading.
                if (level > 0)
                {
                    if (select)
                    {
                        if (inUpgrade == false && TownMain.BuildingSelected == this)
                        {
                            UITargetFollow.Show<UIBuildingInfo>(cachedTransform, this);
                        }
                    }
                    else
                    {
                        UITargetFollow.Hide<UIBuildingInfo>(cachedTransform);
                    }
                }

                // Selection bakes the building into the ground mesh and deselection removes it,
                // only after its first landing and once the town is ready.
                if (bakeMesh && onceLanded)
                {
                    if (TownMain.Instance && TownMain.Instance.isReady)
                    {
                        Ground.Instance.BakeBuildings(this, (select == true) ? eBakeMeshOperation.Add : eBakeMeshOperation.Remove);
                    }
                }
            }

            #region Construction
                /// <summary>
                /// Places a new building here and may start placing the next one. The local record
                /// is level 0 with a countdown when the first level has a build time, and level 1
                /// otherwise. LoadFromCache lands it and starts any upgrade, then the price is
                /// taken. A follow-up preview of the same type appears only if the price is still
                /// affordable, the count is below the maximum, and the build is instant or a worker
                /// is free.
                /// </summary>
                public void ConstructRequest(eResourceType priceType, int price)
                {
                    // 건설 불가
                    if (priceType == eResourceType.None)
                        return;

                    if (landable == false)
                    {
                        SystemMessageUI.Show(Localization.GetText("UI_LANDABLE_CHECK_FAILED"));
                        return;
                    }
                    else
                    {
                        TownUI townUI = Singleton<UIManager>.Instance.GetUI<TownUI>();
                        if (townUI)
                        {
                            --townUI.buildableCount;
                        }

                        PM_Building cache = new PM_Building();

                        cache.updateTime = GameTime.UtcNow;
                        cache.x = tilePos.x;
                        cache.z = tilePos.y;
                        cache.armorLevel = 0;

                        cache.upgradeTimeLeft = data.levelDefs[0].buildingTime;
                        if (cache.upgradeTimeLeft > 0)
                            cache.level = 0;
                        else
                            cache.level = 1;

                        LoadFromCache(cache);

                        Avatar.Instance.UpdateResource(priceType, -price);

                        TownMain.Instance.DeselectBuilding();

                        bool resourceChecked = Avatar.Instance.IsEnoughResource(priceType, price);

                        int buildingMaxCount = Ground.Instance.GetBuildingCountMax(dataId);
                        int buildingCount = Ground.Instance.GetBuildingCount(dataId);

                        // A local record with build time makes LoadFromCache set inUpgrade, so a
                        // worker is assigned here.
                        if (inUpgrade) // for building camp upgrade
                        {
                            CharacterManager.Instance.SetWorker(this);
                        }

                        bool updateRequest = true;
                        if (dataId == "BuilderCamp")
                        {
                            CharacterManager.Instance.AddWorker( true );
                        }
                        else if (resourceChecked == true && buildingCount < buildingMaxCount)
                        {
                            if (def.buildingTime <= 0 || CharacterManager.Instance.WorkerAvailable())
                            {
                                Building myBuilding = null;
                                // Walls are placed relative to this wall through ProperMove. Other
                                // buildings go to a vacant tile; note that they use the avatar's
                                // race rather than this building's.
                                if (dataId == "Wall")
                                {
                                    Ground.Instance.FlushBakeBuildingToRefresh();
                                    myBuilding = Ground.Instance.AddBuilding(dataId, 0, 0, race);
                                    if (myBuilding != null)
                                    {
                                        updateRequest = false;

                                        ( (Wall)myBuilding).ProperMove(this);
                                    }
                                }
                                else
                                {
                                    myBuilding = Ground.Instance.AddBuilding(dataId, 0, 0, Avatar.Instance.race);
                                    if (myBuilding != null)
                                    {
                                        updateRequest = false;

                                        myBuilding.Move(Vector3.zero);
                                        Ground.Instance.MoveToVacantTilePos(myBuilding);
                                        myBuilding.CheckLandable();
                                    }
                                }

                                if (myBuilding != null)
                                {
                                    // If the new preview cannot be selected, it is removed and the
                                    // queued request is sent right away.
                                    if (TownMain.Instance.SelectBuilding(myBuilding, priceType, price) == false)
                                    {
                                        updateRequest = true;
                                        Ground.Instance.RemoveBuilding(myBuilding);
                                    }
                                }
                            }
                        }
                        else if (resourceChecked == false)
                        {
                            SystemMessageUI.Show(Localization.GetText("UI_INSUFFICIENT_RESOURCE"));
                        }
                        else
                        {
                            BuildingMaxCountData maxCountData = DataManager.GetBuildingMaxCountData(dataId);

                            // Only types whose last max-count entry is above 1 report the limit.
                            int index = maxCountData.counts.Length - 1;
                            if (maxCountData.counts[index] > 1)
                            {
                                SystemMessageUI.Show(Localization.GetText("UI_BUILDING_MAX"));
                            }
                        }

                        // The new uid is queued with the tile. Sending is held back while a
                        // follow-up preview exists, so several placements can go out together.
                        uid = ( string ) ShortGuid.NewGuid();
                        Singleton<Network>.Instance.BuildingConstructRequest_Add(dataId, uid, tilePos);
                        if (updateRequest)
                            Singleton<Network>.Instance.BuildingConstructRequest_Send();
                    }
                }
            #endregion


            /// <summary>
            /// Shows or removes the scaffold. An existing scaffold is simply activated; otherwise
            /// footprints of 2, 3 or 4 tiles load "NxN" (a 3 wide building gets 3x3), and other
            /// sizes get none. Hiding destroys the scaffold, and attach children are hidden while
            /// construction shows.
            /// </summary>
            public void UnderConstruction(bool show)
            {
                if (show)
                {
                    if (goUnderConstruction != null) // for building camp
                    {
                        goUnderConstruction.SetActive(true);
                    }
                    else if ( tileSize.x == 2 || tileSize.x == 3 || tileSize.x == 4 )
                    {
                        string resourcesType = "UnderConstruction";
                        string transformName = string.Format("{0}x{0}", tileSize.x);
                        GameObject prefab = BuildingLoader.Instance.GetPrefab(resourcesType, transformName);
                        if (prefab)
                        {
                            if (goUnderConstruction == null)
                            {
                                goUnderConstruction = GameObject.Instantiate(prefab) as GameObject;
                                goUnderConstruction.transform.SetParent(cachedTransform, false);
                            }
                        }
                        else
                        {
                            BuildingLoader.Instance.Load(resourcesType, transformName, false, eRaceType.None,
                                                         (_prefab) =>
                                                         {
                                                             if (goUnderConstruction == null)
                                                             {
                                                                 goUnderConstruction = GameObject.Instantiate(_prefab) as GameObject;
                                                                 goUnderConstruction.transform.SetParent(cachedTransform, false);
                                                             }
                                                         });
                        }
                    }
                }
                else if (goUnderConstruction)
                {
                    goUnderConstruction.SetActive(false);
                    GameObject.DestroyImmediate(goUnderConstruction);
                    goUnderConstruction = null;
                }
                
                if (goEntity)
                {
                    Transform findTransform = goEntity.transform;
                    for (int i = 0; i < findTransform.childCount; ++i)
                    {
                        Transform child = findTransform.GetChild(i);
                        if (child.tag == "Attach")
                        {
                            child.gameObject.SetActive(!show);
                        }
                    }
                }
            }


            /// <summary>
            /// Whether the Ruins research animation is currently playing; PlayRuinsResarch updates
            /// it only when the state changes.
            /// </summary>
            public bool playResearch = false;


            public void SetLinkedHeroRevivalTime()
            {
                if (linkedHero == null)
                {
                    return;
                }

                // The return value is not used here, and isRevive is checked right after this
                // call. A hero for which it is false gets a fresh revival UI, in Normal town mode
                // only.
                linkedHero.info.GetRemainRevivalTime();
                if (linkedHero.info.isRevive == false)
                {
                    UITargetFollow.Release(linkedHero.cachedTransform);
                    if (Singleton<GameMain>.Instance.gameMode == eGameMode.Town && TownMain.Instance.townMode == eTownMode.Normal)
                        UITargetFollow.Show<UIRevival>(linkedHero.cachedTransform, linkedHero);
                }
            }

            /// <summary>
            /// Waits for the armor effect prefab if needed and attaches the effect. The level is
            /// capped at 10, and levels above 6 add the race: armor 8 for race R gives
            /// BuildingArmor8_R, and armor 12 gives BuildingArmor10_R. Without effect data the
            /// coroutine ends quietly.
            /// </summary>
            IEnumerator PlayArmorEffect()
            {
                if (armorObj)
                    armorObj.SetActive(false);

                int effectArmorLevel = Mathf.Min(10, armorLevel);
                string effectId = "BuildingArmor" + effectArmorLevel;
                if (effectArmorLevel > 6)
                    effectId = effectId + "_" + race;

                if (EffectPool.GetPrefab(effectId) == null)
                {
                    if (DataManager.GetEffectData(effectId) == null)
                        yield break;

                    EffectPool.Preload(effectId, 1);

                    while (EffectPool.GetPrefab(effectId) == null)
                        yield return Const.WAIT_FOR_END_OF_FRAME;
                }

                armorObj = EffectPool.Play(effectId, cachedTransform.localPosition);

                if (armorObj)
                {
                    EffectAttacher ea = NGUITools.AddMissingComponent< EffectAttacher >( armorObj );
                    ea.attachType = eEffectAttach.Center;
                    ea.Init(this, true);

                    // Height and scale follow the footprint: a 3x3 building puts the effect at y
                    // 1.3 with a scale of 1.5, shrunk to 1.2 for any building except MainHall.
                    armorObj.transform.localPosition = new Vector3(0, 0.5f * tileSize.y - 0.2f);
                    var localScale = new Vector3(0.5f * tileSize.x, 0.5f * tileSize.y, 0.5f * tileSize.y);
                    if (dataId != "MainHall")
                        localScale *= 0.8f;
                    foreach (var particle in armorObj.GetComponentsInChildren<ParticleSystem>())
                    {
                        particle.transform.localScale = localScale;
                    }
                }
            }

            /// <summary>
            /// In Normal town mode, this checks once per real-time second whether the last magic's
            /// cast is still running, and it acts only on a change of state. Stopping hides the
            /// effect, waits one fixed update and sets IdleTrigger; starting creates or reactivates
            /// the effect, attaches it, waits for the end of the frame and sets ResearchTrigger. It
            /// loops until Init stops it.
            /// </summary>
            IEnumerator PlayRuinsResarch()
            {
                if (TownMain.Instance.townMode != eTownMode.Normal)
                    yield break;
                
                WaitForSecondsRealtime wait = new WaitForSecondsRealtime(1f);
                while (true)
                {
                    bool isResarch = false;
                    if (Avatar.Instance.magics.Count > 0)
                    {
                        int magicIdx = Avatar.Instance.magics.Count - 1;
                        float remainTime = GameTime.GetRemainTime(Avatar.Instance.magics[magicIdx].castEndTime);
                        isResarch = (remainTime > 0);
                    }

                    if (playResearch && isResarch == false)
                    {
                        if(goRuinsResearch)
                            goRuinsResearch.SetActive(false);

                        yield return Const.WAIT_FOR_FIXED_UPDATE;
                        if (cachedAnimator)
                        {
                            cachedAnimator.SetTrigger("IdleTrigger");
                        }
                        playResearch = isResarch;
                    }
                    else if (playResearch == false && isResarch)
                    {
                        if (goRuinsResearch == null)
                        {
                            if (EffectPool.GetPrefab("Ruins_Research") == null)
                            {
                                EffectPool.Preload("Ruins_Research", 1);
                                while (EffectPool.GetPrefab("Ruins_Research") == null)
                                    yield return Const.WAIT_FOR_END_OF_FRAME;
                            }

                            goRuinsResearch = EffectPool.Play("Ruins_Research", cachedTransform.localPosition);
                        }
                        else
                        {
                            goRuinsResearch.SetActive(true);
                        }

                        if (goRuinsResearch)
                        {
                            EffectAttacher ea = NGUITools.AddMissingComponent<EffectAttacher>(goRuinsResearch);
                            if (ea)
                            {
                                ea.Init(this, true);
                            }
                            
                        }

                        yield return Const.WAIT_FOR_END_OF_FRAME;
                        if (cachedAnimator)
                        {
                            cachedAnimator.SetTrigger("ResearchTrigger");
                        }
                        playResearch = isResarch;
                    }

                    yield return wait;
                }
            }

            /// <summary>
            /// Snapshot for the server in the same shape LoadFromCache reads, with tilePos.y
            /// written to z.
            /// </summary>
            public PM_Building ToPacket()
            {
                return new PM_Building()
                {
                    uid = uid,
                    x = tilePos.x,
                    z = tilePos.y,
                    dataId = dataId,
                    level = level,
                    armorLevel = armorLevel,
                    upgradeTimeLeft = upgradeTimeLeft,
                    updateTime = mUpdateTime
                };
            }
    }
}
