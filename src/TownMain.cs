/*
 * Drives the town and battle scenes from one component. Awake wires up the shared RTS camera, sets
 * pathfinding offsets for the battle mode and adds the matching controller; Update, the input
 * handling and the building callbacks are all delegated to that controller. LateUpdate turns
 * mouse-button state into press, drag and release events, plus a double-tap camera reset.
 * CameraInOut and ResetCamera are coroutines that set camera targets and then wait for the
 * camera's distance to converge. Building selection lives in the static BuildingSelected, shared
 * by Pick, SelectBuilding, DeselectBuilding and DeleteBuilding, and their landing rules can refuse
 * a change of selection.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;
using DG.Tweening;

namespace TalvoVia
{
    public class TownMain : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake, so the most recently awakened instance wins.
        /// </summary>
        public static TownMain Instance;

        public static Player Owner;

        public eTownMode townMode { get; set; }

        /// <summary>
        /// Null means nothing is selected. While it is set, the double-tap camera reset is
        /// suppressed and Pick raycasts a different layer.
        /// </summary>
        public static Building BuildingSelected = null;

        public TownController townController { get; protected set; }

        /// <summary>
        /// Empty means no hero is being deployed; any other value also suppresses the double-tap
        /// camera reset.
        /// </summary>
        public static string DeployHeroIndex = string.Empty;
        public static Character CharacterSelected;

        public static long SkillIndex = -1L;
        public static int MagicIndex = -1;

        [HideInInspector]
        public Plane xzPlane;

        [HideInInspector]
        public RtsCamera rtsCamera;

        [HideInInspector]
        public RtsCameraInputController rtsCameraInput;

        /// <summary>
        /// True while ResetCamera waits for the zoom to settle; LateUpdate ignores input for that
        /// time.
        /// </summary>
        protected bool mIsResetCamera = false;

        // 3D Touch
        protected float mTouchElapsedTime = 0f;
        /// <summary>
        /// Time of the last press, used for a double-tap window of 0.2 seconds.
        /// </summary>
        protected float mTouchLastTime = 0f;
        /// <summary>
        /// Holds the press position until a drag begins, then the pointer position of the previous
        /// drag frame.
        /// </summary>
        protected Vector3 mMousePosLast = Vector3.zero;
        /// <summary>
        /// Stays true from a press until the first frame after release.
        /// </summary>
        protected bool mTouchStarted = false;

        /// <summary>
        /// Counts as complete when there is no controller, so loading waits don't stall.
        /// </summary>
        public bool controllerLoadingCompleted
        {
            get
            {
                return (townController) ? townController.isLoadingCompleted : true;
            }
        }

        public bool isPickable
        {
            get { return ((townController) ? townController.IsPickable() : false); }
        }
        public bool isDragging { get; private set; }

        public bool isLeave { get; protected set; }
        public bool isReady { get; protected set; }

        /// <summary>
        /// RtsCamera.Instance must already exist; Awake enables its object before reading its input
        /// controller.
        /// </summary>
        void Awake()
        {
            Instance = this;

            // Camera
            rtsCamera = RtsCamera.Instance;
            rtsCamera.gameObject.SetActive(true);
            rtsCameraInput = rtsCamera.GetComponent<RtsCameraInputController>();
            GameSetting.Instance.ApplyCameraPanSpeedCorrection();


            UITargetFollow.ReleaseAll();

            if (Battle.mode == eBattleMode.Campaign)
            {
                Building.ASTAR_CENTER_OFFSET = -0.5f;
                Building.ASTAR_YARD_OFFSET = 0.0f;
            }
            else
            {
                Building.ASTAR_CENTER_OFFSET = -0.6f;
                Building.ASTAR_YARD_OFFSET = -0.5f;
            }

            // Read before the switch because the default case depends on it.
            townMode = GameMain.Instance.GetParam<eTownMode>();

            // Each listed battle mode gets its own controller. Any other mode picks a controller
            // by whether the town mode is My.
            switch (Battle.mode)
            {
                case eBattleMode.Campaign:
                case eBattleMode.Raid:
                case eBattleMode.Defence:
                case eBattleMode.Portal:
                case eBattleMode.GameOfThrone:
                    townController = gameObject.AddComponent<CampaignController>();
                    break;
                case eBattleMode.Arena:
                case eBattleMode.TombRaid:
                    townController = gameObject.AddComponent<ArenaController>();
                    break;
                default:
                    {
                        if (townMode == eTownMode.My) // My Town
                        {
                            townController = gameObject.AddComponent<MyTownController>();
                        }
                        else // Other Town
                        {
                            townController = gameObject.AddComponent<OtherTownController>();
                        }
                    }
                    break;
            }
        }

        void Start()
        {
            Time.timeScale = 1.0f;
            // Horizontal plane through the origin, with its normal pointing up.
            xzPlane = new Plane(new Vector3(0, 1.0f, 0), 0);
            Shader.SetGlobalFloat("_ShadowOffset", 0f);
        }

        /// <summary>
        /// isLeave is set immediately so that Update stops driving the controller while the leave
        /// coroutine runs.
        /// </summary>
        public void Leave(System.Action callback = null)
        {
            BuildingSelected = null;

            isLeave = true;
            StartCoroutine(_Leave(callback));
        }

        private IEnumerator _Leave(System.Action callback)
        {
            // The zoom-out runs alongside and is not awaited; only the controller's Finish is
            // awaited.
            StartCoroutine(CameraInOut(false));
            yield return townController.Finish();
            EffectPool.Clear();

            if (rtsCamera)
            {
                rtsCamera.Shake = Vector3.zero;
            }

            if (callback != null)
            {
                callback();
            }

            UITargetFollow.ReleaseAll();
        }

        /// <summary>
        /// Polls each stage once per frame in a fixed order: controller, background, buildings,
        /// builders and heroes, then the effect pool. An empty list passes at once, since
        /// TrueForAll and All return true for no elements. The logs appear only when hideLoadingUI
        /// is set.
        /// </summary>
        public IEnumerator WaitForLoadingComplete()
        {
            if (GameSetting.Instance.hideLoadingUI)
            {
                Debug.Log("WaitForLoadingComplete : Controller");
            }
            while (!controllerLoadingCompleted)
            {
                yield return null;
            }

            if (GameSetting.Instance.hideLoadingUI)
            {
                Debug.Log("WaitForLoadingComplete : Background");
            }
            while (!townController.isBackgroundLoaded)
            {
                yield return null;
            }

            if (GameSetting.Instance.hideLoadingUI)
            {
                Debug.Log("WaitForLoadingComplete : Buildings");
            }
            while (!Ground.Instance.Buildings.TrueForAll((Building b) => { return b.IsLoadedAllAssets(); }))
            {
                yield return null;
            }

            if (GameSetting.Instance.hideLoadingUI)
            {
                Debug.Log("WaitForLoadingComplete : Characters");
            }

            while (!CharacterManager.Instance.builders.All((Builder builder) => { return builder.IsLoadedAllAssets(); }) || ((CharacterManager.Instance.heroes.TrueForAll((Hero hero) => { return hero.IsLoadedAllAssets(); }) == false)))
            {
                yield return null;
            }

            if (GameSetting.Instance.hideLoadingUI)
            {
                Debug.Log("WaitForLoadingComplete : Effects");
            }
            while (!EffectPool.isLoadingCompleted)
            {
                yield return null;
            }

            if (GameSetting.Instance.hideLoadingUI)
            {
                Debug.Log("WaitForLoadingComplete : Finish");
            }
        }

        /// <summary>
        /// Entering bounds the look-at point to ±25 on x and z, caps MaxDistance at the starting
        /// distance (95 in Arena and TombRaid, otherwise 70), then awaits ResetCamera, which zooms
        /// in and widens the limits. Leaving sets the same far distance at tilt 55 and yields each
        /// frame until the current distance matches it.
        /// </summary>
        public IEnumerator CameraInOut(bool setIn)
        {
            if (rtsCamera)
            {
                if (setIn)
                {
                    rtsCamera.enableBounds = true;
                    rtsCamera.MinBounds = new Vector3(-25.0f, -100.0f, -25.0f);
                    rtsCamera.MaxBounds = new Vector3(25.0f, 100.0f, 25.0f);
                    rtsCamera.MinTilt = 0f;
                    rtsCamera.MaxTilt = 70f;

                    rtsCameraInput.AllowPan = true;
                    rtsCameraInput.AllowRotate = true;
                    rtsCameraInput.AllowTilt = false;
                    rtsCameraInput.AllowZoom = true;
                    rtsCameraInput.AllowZoomTilt = true;

                    if (Battle.mode == eBattleMode.Arena || Battle.mode == eBattleMode.TombRaid)
                    {
                        rtsCamera.Distance = 95f;
                        rtsCamera.LookAt = new Vector3(3f, 0f, -3f);
                    }
                    else
                    {
                        rtsCamera.Distance = 70f;
                        rtsCamera.LookAt = Vector3.zero;
                    }

                    // Keeps the camera from zooming beyond the opening view until ResetCamera
                    // raises the limit to 110.
                    rtsCamera.MaxDistance = rtsCamera.Distance;

                    yield return StartCoroutine(ResetCamera(true));
                }
                else
                {
                    if (Battle.mode == eBattleMode.Arena || Battle.mode == eBattleMode.TombRaid)
                    {
                        rtsCamera.Distance = 95f;
                    }
                    else
                    {
                        rtsCamera.Distance = 70f;
                    }
                    rtsCamera.MaxDistance = rtsCamera.Distance;
                    rtsCamera.Tilt = 55.0f;
                    rtsCamera.MoveDampening = 10.0f;
                    rtsCamera.ZoomDampening = 10.0f;
                    rtsCamera.RotationDampening = 10.0f;
                    rtsCamera.TiltDampening = 10.0f;
                    // Mathf.Approximately ends the loop only once the camera's smoothed distance
                    // reaches the target, so this depends on the camera converging.
                    while (!Mathf.Approximately(rtsCamera.Distance, rtsCamera.CurrentDistance))
                    {
                        yield return Const.WAIT_FOR_END_OF_FRAME;
                    }
                }
            }
        }

        /// <summary>
        /// Resets tilt, rotation and distance by mode, then waits for the zoom to settle while
        /// mIsResetCamera blocks input. With smoothDistanceOnly, smoothing is switched off for one
        /// ForceUpdate so that tilt and rotation snap and only the later distance change animates.
        /// The caller's smoothing setting is saved first and restored at the end.
        /// </summary>
        public IEnumerator ResetCamera(bool smoothDistanceOnly)
        {
            if (rtsCamera)
            {
                rtsCamera.LookAtHeightOffset = 1.0f;
                rtsCameraInput.ZoomTiltOffset = 10.0f;
                rtsCameraInput.ZoomTiltBase = 55.0f;
                // Note: ResetCamera시 Tilt값이 ZoomTilt인 상태라면 치명적 A-B 문제 야기. 모두 Tilt Base로.
                rtsCamera.Tilt = rtsCameraInput.ZoomTiltBase;

                if (Battle.mode == eBattleMode.Arena || Battle.mode == eBattleMode.TombRaid)
                {
                    rtsCamera.Rotation = -45.0f;
                }
                else
                {
                    rtsCamera.Rotation = -135.0f;
                }

                bool smoothing = rtsCamera.Smoothing;
                if (smoothDistanceOnly)
                {
                    rtsCamera.Smoothing = false;
                    rtsCamera.ForceUpdate();
                    rtsCamera.Smoothing = true;
                }

                // VR in Arena gets a close fixed view at distance 6. TombRaid stops at 65, and
                // every other mode, including non-VR Arena, stops at 55.
                if (Battle.mode == eBattleMode.Arena && rtsCamera.m_bVRModeOnOff)
                {
                    rtsCamera.LookAt = new Vector3(-0.11f, 1.0f, -20.05f);
                    rtsCamera.Rotation = -0.9f;
                    rtsCamera.Distance = 6.0f;
                    rtsCamera.LookAtHeightOffset = 3.5f;
                    rtsCameraInput.ZoomTiltOffset = -11.0f;
                }
                else if (Battle.mode == eBattleMode.TombRaid)
                {
                    rtsCamera.Distance = 65f;
                }
                else
                {
                    rtsCamera.Distance = 55f;
                }

                mIsResetCamera = true;

                rtsCamera.MoveDampening = 10.0f;
                rtsCamera.ZoomDampening = 10.0f;
                rtsCamera.RotationDampening = 10.0f;
                rtsCamera.TiltDampening = 10.0f;
                while (!Mathf.Approximately(rtsCamera.Distance, rtsCamera.CurrentDistance))
                {
                    yield return Const.WAIT_FOR_END_OF_FRAME;
                }

                mIsResetCamera = false;

                // After settling, faster move dampening and a 5 to 110 zoom range replace the
                // temporary values.
                rtsCamera.MoveDampening = 50.0f;
                rtsCamera.ZoomDampening = 10.0f;
                rtsCamera.RotationDampening = 10.0f;
                rtsCamera.TiltDampening = 10.0f;
                rtsCamera.Smoothing = smoothing;

                rtsCamera.MinDistance = 5f;
                rtsCamera.MaxDistance = 110f;
            }

            if (rtsCameraInput)
            {
                rtsCameraInput.AllowPan = true;
                // Player rotation follows the game setting, overriding what CameraInOut allowed.
                rtsCameraInput.AllowRotate = GameSetting.Instance.enableCameraRotation;
            }

            if(RtsCamera.Instance.cachedCamera)
            {
                RtsCamera.Instance.cachedCamera.fieldOfView = 30f;
            }
        }

        /// <summary>
        /// Called once loading has finished; marks the scene ready after the controller's own
        /// OnReady.
        /// </summary>
        public void OnReady()
        {
            townController.OnReady();
            isReady = true;

            AdMobManager.Instance.RequestInterstitial();
        }

        public void EnableCameraControl(bool enable)
        {
            if (rtsCameraInput)
            {
                rtsCameraInput.enabled = enable;
            }
        }

        /// <summary>
        /// Does nothing once Leave has started.
        /// </summary>
        void Update()
        {
            if (isLeave)
            {
                return;
            }

            townController.DoUpdate();
        }

        /// <summary>
        /// Input is skipped entirely when the pointer is over UI, while the network block overlay
        /// is active, or during a camera reset; the press state is then kept as it was.
        /// </summary>
        void LateUpdate()
        {
            if (UICamera.isOverUI)
                return;
            
            if (NetworkingUI.Instance.blockInputObj.activeSelf)
            {
                return;
            }

            if (mIsResetCamera)
                return;

            bool bMouseDown = Input.GetMouseButtonDown(0);
            if (bMouseDown)
            {
                // Two presses within 0.2 seconds (for example at 3.00 and 3.15) reset the camera,
                // unless a building is selected or a hero is being deployed.
                if (Time.time - mTouchLastTime < 0.2f && BuildingSelected == null && string.IsNullOrEmpty(DeployHeroIndex))
                {
                    StartCoroutine(ResetCamera(false));
                }

                mTouchLastTime = Time.time;
                mTouchElapsedTime = 0f;
                isDragging = false;
                mMousePosLast = Input.mousePosition;
                townController.OnPressStart();
                mTouchStarted = true;

                // Every press also updates CharacterSelected.
                _TestCharacterPick();
            }
            else if (mTouchStarted)
            {
                bool bMouseButton = Input.GetMouseButton(0);
                if (bMouseButton)
                {
                    // Moving more than 8 pixels from the press point turns the press into a drag;
                    // until then, hold time accumulates instead.
                    if (isDragging == false && (Vector3.Distance(Input.mousePosition, mMousePosLast)) > 8f)
                    {
                        isDragging = true;
                        townController.OnDragStart();
                    }
                    else if (isDragging)
                    {
                        mMousePosLast = Input.mousePosition;
                        townController.OnDrag();
                    }
                    else
                    {
                        mTouchElapsedTime += Time.deltaTime;
                        townController.OnPress(mTouchElapsedTime);
                    }
                }
                else
                {
                    // On the release frame, any drag ends before the press does; the next frame
                    // with no button clears mTouchStarted.
                    bool bMouseUp = Input.GetMouseButtonUp(0);
                    if (bMouseUp)
                    {
                        if (isDragging)
                        {
                            townController.OnDragEnd();
                        }
                        townController.OnPressEnd();
                    }
                    else
                    {
                        mTouchStarted = false;
                    }
                }
            }

            // Runs every frame that isn't skipped by the early returns above.
            UITargetFollow.UpdateScale();
        }

        /// <summary>
        /// Does nothing when the controller reports it is not pickable. Layer 12 is tested when a
        /// building is selected, otherwise layer 14. A building that has something to collect is
        /// left unselected.
        /// </summary>
        public void Pick()
        {
            if (isPickable == false)
            {
                return;
            }

            int layermask = (BuildingSelected != null) ? (1 << 12) : (1 << 14);
            Ray ray = RtsCamera.Instance.cachedCamera.ScreenPointToRay(Input.mousePosition);
            RaycastHit hit;
            if (Physics.Raycast(ray, out hit, float.MaxValue, layermask))
            {
                Building building = BuildingFromObject(hit.collider.gameObject);
                if (building.HasCollect())
                    return;
                SelectBuilding(building);
            }
        }

        /// <summary>
        /// Only layer 13 is hit. A miss clears CharacterSelected; a hit sets it from the collider's
        /// nearest Character ancestor.
        /// </summary>
        public void _TestCharacterPick()
        {
            int layermask = (1 << 13);

            Ray ray = RtsCamera.Instance.cachedCamera.ScreenPointToRay(Input.mousePosition);
            RaycastHit hit;
            if (Physics.Raycast(ray, out hit, float.MaxValue, layermask))
            {
                if (hit.collider.gameObject.layer == 13)
                {
                    CharacterSelected = hit.collider.gameObject.GetComponentInParent<Character>();
                }
            }
            else
            {
                CharacterSelected = null;
            }
        }

        /// <summary>
        /// Searches the object and its ancestors, then falls back to the direct parent.
        /// </summary>
        public Building BuildingFromObject(GameObject go)
        {
            Building building = go.GetComponentInParent<Building>();
            if (building == null)
            {
                building = go.transform.parent.gameObject.GetComponent<Building>();
            }
            return building;
        }

        /// <summary>
        /// Returns false and keeps the current selection when it cannot be released: it has never
        /// landed, it is neither landed nor landable, or DeselectBuilding refuses. Choosing the
        /// building that is already selected deselects it and returns true, so selection toggles;
        /// passing null only deselects.
        /// </summary>
        public bool SelectBuilding(Building buildingNew = null, params object[] parms)
        {
            // Compared before deselection clears BuildingSelected.
            bool reselection = ((buildingNew == BuildingSelected) ? true : false);

            if (BuildingSelected != null)
            {
                if (BuildingSelected.onceLanded == false)
                    return false;
                if (BuildingSelected.landed == false && BuildingSelected.landable == false)
                    return false;
                if (DeselectBuilding() == false)
                    return false;

                UICommandBar.Hide();
            }

            if (reselection)
            {
                return true;
            }

            BuildingSelected = buildingNew;
            if (BuildingSelected != null)
            {
                // Two yoyo loops of 0.1 s scale the building up to 1.4 and back to its current
                // scale.
                BuildingSelected.cachedTransform.DOScale(new Vector3(1.4f, 1.4f, 1.4f), 0.1f).SetLoops(2, LoopType.Yoyo);
                if (townMode == eTownMode.My)
                {
                    // In the player's own town, the selected building is lifted and the protected
                    // area is shown.
                    BuildingSelected.Land(false, true);
                    Ground.Instance.ShowProtectedArea(Const.PROTECED_AREA_SHOW_TIME_DEFALUT);
                }

                BuildingSelected.OnSelected(true);

                UICommandBar.Show(BuildingSelected, parms);
            }

            return true;
        }

        /// <summary>
        /// In the player's own town, the building must land where it stands; if Land fails, it
        /// stays selected and false is returned. The scale tween is killed and the scale reset
        /// first, so a selection pulse can't leave the building enlarged.
        /// </summary>
        public bool DeselectBuilding()
        {
            if (BuildingSelected == null)
            {
                return true;
            }

            BuildingSelected.cachedTransform.DOKill();
            BuildingSelected.cachedTransform.localScale = Vector3.one;
            if (townMode == eTownMode.My)
            {
                BuildingSelected.CheckLandable();
                if (BuildingSelected.Land(true, true))
                {
                    Building buildingDeselected = BuildingSelected;

                    // Cleared before OnSelected(false) and the controller callback run, so both
                    // see no selection.
                    BuildingSelected = null;

                    buildingDeselected.OnSelected(false);

                    townController.OnDeselectBuilding();

                    UICommandBar.Hide();

                    Ground.Instance.SetProtectedArea();
                    Ground.Instance.ShowProtectedArea(Const.PROTECED_AREA_SHOW_TIME_DEFALUT);
                }
                else
                {
                    return false;
                }
            }
            else
            {
                Building buildingDeselected = BuildingSelected;

                BuildingSelected = null;

                buildingDeselected.OnSelected(false);

                townController.OnDeselectBuilding();

                UICommandBar.Hide();
            }

            return true;
        }

        /// <summary>
        /// Removes the selected building from the ground without calling OnSelected(false) on it.
        /// </summary>
        public void DeleteBuilding()
        {
            if (BuildingSelected == null)
            {
                return;
            }

            Ground.Instance.RemoveBuilding(BuildingSelected);

            BuildingSelected = null;

            townController.OnDeleteBuilding();

            UICommandBar.Hide();
        }

        public void RefreshCapacity()
        {
            townController.OnRefreshCapacity();
        }

        public void DeleteOrDeselectBuilding()
        {
            if (BuildingSelected != null)
            {
                // A building at level 0 that is not upgrading is deleted; any other building is
                // deselected.
                if (BuildingSelected.level == 0 && !BuildingSelected.inUpgrade)
                {
                    DeleteBuilding();
                }
                else
                {
                    DeselectBuilding();
                }
            }
        }

        public void EnterArena()
        {
            Building arenahall = Ground.Instance.GetBuildingByDataId("ArenaHall");
            // A missing or level 0 ArenaHall shows a required-building message instead of opening
            // the UI.
            if (arenahall == null || arenahall.level < 1)
            {
                SystemMessageUI.Show(Localization.GetTextFormat("UI_BUILDING_REQUIRED", Localization.GetText("ArenaHall")));
                return;
            }
            TopFrameUI.Create<ArenaUI>();
        }

        public void EnterTombRaid()
        {
            Building ruins = Ground.Instance.GetBuildingByDataId("Ruins");
            if (ruins == null || ruins.level < 1)
            {
                SystemMessageUI.Show(Localization.GetTextFormat("UI_BUILDING_REQUIRED", Localization.GetText("Ruins")));
                return;
            }
            TopFrameUI.Create<TombRaidUI>();
        }
    } // class TownMain
}
