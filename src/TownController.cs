/*
 * Base class for town scene controllers. It loads the map scene, places buildings from a JSON
 * preset or server packets, and adds heroes from a formation; it also turns press and drag input
 * into building selection and movement. The loaders are coroutines that subclasses chain from
 * their own Start, and each sets a success flag last so an exception before that ends in an error
 * popup or a GameMain reset. Awake clears the default animator flag and OnReady sets it again
 * after enabling existing animators. The input helpers share mBuildingClicked and mIsTempSelected,
 * which are compared with TownMain.BuildingSelected.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Newtonsoft.Json;

namespace TalvoVia
{
    public class TownController : MonoBehaviour
    {
        /// <summary>
        /// Message passed to GameMain.Reset when a preset cannot be loaded.
        /// </summary>
        const string LoadErrorMessage = "마을 진입 중 에러가 발생했습니다.\n시스템이 제대로 동작하지 않을 수 있습니다. 초기화 하시겠습니까?";

        /// <summary>
        /// 로딩이 완료되었는지 여부
        /// </summary>
        [HideInInspector]
        public bool isLoadingCompleted = false;

        /// <summary>
        /// The building clicked.
        /// </summary>
        protected Building mBuildingClicked;

        /// <summary>
        /// Building pick feedback on press is done.
        /// </summary>
        protected bool mIsTempSelected = false;

        /// <summary>
        /// The map asset bundle name.
        /// </summary>
        public string mapAssetBundleName
        {
            get;
            private set;
        }

        /// <summary>
        /// Is background loaded?
        /// </summary>
        public bool isBackgroundLoaded
        {
            get;
            private set;
        }

        /// <summary>
        /// Awake this instance.
        /// </summary>
        protected virtual void Awake()
        {
            // Cleared here and set back to true only at the end of OnReady, so it stays false for
            // the whole loading sequence.
            Entity.defalutAnimatorEnabled = false;
        }

        /// <summary>
        /// 프리셋을 로드한다.
        /// </summary>
        public IEnumerator LoadPreset(string presetPath)
        {
            // Loads from Resources. A missing asset ends this coroutine quietly, with no reset,
            // unlike the asset bundle overload.
            TextAsset textAsset = Resources.Load<TextAsset>(presetPath);
            if (textAsset != null)
            {
                yield return StartCoroutine(LoadPreset(textAsset));
            }
        }

        /// <summary>
        /// 프리셋을 로드한다.
        /// </summary>
        public IEnumerator LoadPreset(string assetBundleName, string assetName)
        {
            TextAsset textAsset = null;
            bool assetReceived = false;
            // The callback may not run before the inner coroutine ends, so the loop below
            // waits for it. A missing asset fails like a broken preset.
            yield return StartCoroutine(AssetBundleManager.GetAssetAsync<TextAsset>(assetBundleName, assetName, asset => { textAsset = asset; assetReceived = true; }));

            while (assetReceived == false)
            {
                yield return null;
            }

            if (textAsset == null)
            {
                Singleton<GameMain>.Instance.Reset(LoadErrorMessage);
                yield break;
            }

            yield return StartCoroutine(LoadPreset(textAsset));
        }

        /// <summary>
        /// Deserializes the preset, sets the owner race and starts the background load, then places
        /// walls before all other buildings, grouped by id. Each building waits until
        /// IsLoadedAllAssets is true, gets uid dataId plus "_" plus its index in the group, is
        /// marked as landed, moved to its x and z, checked and landed. Indexes restart per group,
        /// so a group of two entries gets uids ending in _0 and _1.
        /// </summary>
        IEnumerator LoadPreset(TextAsset textAsset)
        {
            bool loadSucceed = false;
            try
            {
                TownPresetData presetData = JsonConvert.DeserializeObject<TownPresetData>(textAsset.text);
                if (presetData != null)
                {
                    TownMain.Owner.race = presetData.race;

                    // Not awaited: buildings are placed while the map scene loads, so
                    // isBackgroundLoaded may still be false during placement.
                    StartCoroutine(LoadBackground(presetData.mapAssetBundleName));

                    if (presetData.buildings != null)
                    {
                        // Entries with the same id share one list, so the index j numbers them
                        // within that id.
                        var dic = presetData.buildings.GroupBy(bd => bd.id).ToDictionary(g => g.Key, g => g.ToList());

                        // 벽 먼저 배치
                        if (dic.ContainsKey("Wall"))
                        {
                            List<TownPresetData.BuildingInfo> walls = dic["Wall"];
                            for (int i = 0; i < walls.Count; ++i)
                            {
                                // Walls are added with armor level 0; if AddBuilding returns null,
                                // the entry is skipped without a log.
                                Building script = Ground.Instance.AddBuilding(walls[i].id, walls[i].level, 0, presetData.race);
                                if (script != null)
                                {
                                    while (script.IsLoadedAllAssets() == false) yield return null;

                                    script.uid = script.dataId + "_" + i;
                                    script.onceLanded = true;
                                    script.Move(walls[i].x, walls[i].z, true);
                                    script.CheckLandable();
                                    script.Land(true, false);
                                }
                            }

                            // One frame is yielded after all walls, then the Wall group is removed
                            // so the loop below does not place walls twice.
                            yield return null;
                            dic.Remove("Wall");
                        }

                        List<string> keys = dic.Keys.ToList();

                        for (int i = 0; i < keys.Count; ++i)
                        {
                            List<TownPresetData.BuildingInfo> buildingCaches = dic[keys[i]];
                            for (int j = 0; j < buildingCaches.Count; ++j)
                            {
                                Building script = Ground.Instance.AddBuilding(buildingCaches[j].id, buildingCaches[j].level, 
                                    buildingCaches[j].armorLevel, presetData.race);

                                if (script != null)
                                {
                                    while (script.IsLoadedAllAssets() == false) yield return null;

                                    script.uid = script.dataId + "_" + j;
                                    script.onceLanded = true;
                                    script.Move(buildingCaches[j].x, buildingCaches[j].z, true);
                                    script.CheckLandable();
                                    script.Land(true, false);
                                }
                            }

                            // One frame is yielded after each id group, which spreads placement
                            // over several frames.
                            yield return null;
                        }
                    }
                }

                loadSucceed = true;
            }
            finally
            {
                // Any exception, including invalid JSON from DeserializeObject, leaves loadSucceed
                // false and resets the game. A null preset or null building list still counts as
                // success with nothing placed.
                if (loadSucceed == false)
                {
                    Singleton<GameMain>.Instance.Reset(LoadErrorMessage);
                }
            }
        }

        /// <summary>
        /// 건물을 로드한다.
        /// </summary>
        protected IEnumerator LoadBuildings(eRaceType race, List<PM_Building> buildings)
        {
            // Keeps the wall-first order of the preset loader, but takes packets, sorts each
            // dataId group by uid ascending, and applies state through LoadFromCache instead of
            // Move and Land. A null list counts as success with nothing placed.
            bool loadSucceed = false;
            try
            {
                if (buildings != null) // 건물이 있을 때
                {
                    var dic = buildings.GroupBy(bd => bd.dataId).ToDictionary(g => g.Key, g => g.ToList());

                    // 벽 먼저 생성
                    if (dic.ContainsKey("Wall"))
                    {
                        List<PM_Building> walls = dic["Wall"];
                        // Sorts the grouped list built by ToList, so the caller's list keeps its
                        // order.
                        walls.Sort((a, b) => a.uid.CompareTo(b.uid));

                        for (int i = 0; i < walls.Count; ++i)
                        {
                            Building script = Ground.Instance.AddBuilding(walls[i].dataId, walls[i].level, 0, race);
                            if (script != null)
                            {
                                while (script.IsLoadedAllAssets() == false) yield return null;

                                script.LoadFromCache(walls[i]);
                            }
                        }

                        yield return null;

						dic.Remove("Wall");
                    }

                    List<string> keys = dic.Keys.ToList();
                    for (int i = 0; i < keys.Count; ++i)
                    {
                        List<PM_Building> buildingCaches = dic[keys[i]];

                        buildingCaches.Sort((a, b) => a.uid.CompareTo(b.uid));

                        for (int j = 0; j < buildingCaches.Count; ++j)
                        {
                            Building script = Ground.Instance.AddBuilding(buildingCaches[j].dataId, buildingCaches[j].level, 
                                buildingCaches[j].armorLevel, race);
                            if (script != null)
                            {
                                while (script.IsLoadedAllAssets() == false) yield return null;

                                script.LoadFromCache(buildingCaches[j]);
                            }
                            else
                            {
                                // Unlike walls, a missing non-wall building is logged, and loading
                                // goes on with the next entry.
                                Debug.LogErrorFormat("FAILED TO LOAD A BUILDING : {0}", buildingCaches[j].dataId);
                            }
                        }

                        yield return null;
                    }
                }
                loadSucceed = true;
            }
            finally
            {
                if (loadSucceed == false)
                {
                    // Any exception before the flag is set shows this popup, whose OK loads the
                    // title scene.
                    PopupMessageBox.Show(string.Empty, "건물 로드 중 에러가 발생했습니다.", eMessageBoxType.OK, 
                        Singleton<GameMain>.Instance.LoadTitleScene);
                }
            }
        }

        /// <summary>
        /// 자신의 영웅을 로드한다.
        /// </summary>
        protected IEnumerator LoadMyHeroes(eFormationGroup group, eEntityFSM fsm, eBattleSide battleSide, bool isCreateMinion)
        {
            // For each formation slot, takes the first uid in its value list and looks it up in
            // Inventory; unknown uids are skipped. Each hero found is added at the origin with the
            // hall id for that slot's key, and one frame is yielded per hero. An empty value list
            // throws, which ends in the error popup.
            bool loadSucceed = false;
            try
            {
                PM_FormationInfo formation = Avatar.Instance.GetFormation(group);

                foreach (var pair in formation)
                {
                    HeroCache heroCache = Inventory.GetHero(pair.Value[0]);

                    if (heroCache != null)
                    {
                        CharacterManager.Instance.AddHero(heroCache.uid, Avatar.Instance.race, fsm, Vector3.zero, 
                            Avatar.Instance.GetFormationHeroHallId(pair.Key), battleSide, isCreateMinion);
                        yield return null;
                    }
                }

                loadSucceed = true;
            }
            finally
            {
                if (loadSucceed == false)
                {
                    PopupMessageBox.Show(string.Empty, "영웅 로드 중 에러가 발생했습니다.", eMessageBoxType.OK, 
                        Singleton<GameMain>.Instance.LoadTitleScene);
                }
            }
        }

        /// <summary>
        /// Same loop, but every hero is placed at pos, gets null as its hall id, and the HeroCache
        /// itself is passed to AddHero instead of its uid.
        /// </summary>
        protected IEnumerator LoadMyHeroes(eFormationGroup group, eEntityFSM fsm, eBattleSide battleSide, Vector3 pos, bool isCreateMinion)
        {
            bool loadSucceed = false;
            try
            {
                PM_FormationInfo formation = Avatar.Instance.GetFormation(group);

                foreach (var pair in formation)
                {
                    HeroCache heroCache = Inventory.GetHero(pair.Value[0]);

                    if (heroCache != null)
                    {
                        CharacterManager.Instance.AddHero(heroCache, Avatar.Instance.race, fsm, pos, null, battleSide, isCreateMinion);
                        yield return null;
                    }
                }

                loadSucceed = true;

            }
            finally
            {
                if (loadSucceed == false)
                {
                    PopupMessageBox.Show(string.Empty, "영웅 로드 중 에러가 발생했습니다.", eMessageBoxType.OK,
                        Singleton<GameMain>.Instance.LoadTitleScene);
                }
            }
        }

        /// <summary>
        /// 영웅들을 로드한다.
        /// </summary>
        protected IEnumerator LoadHeroes(eRaceType race, List<PM_Hero> heroes, PM_FormationInfo formation, eEntityFSM fsm, 
            eBattleSide battleSide, Vector3 pos, bool isCreateMinion)
        {
            // Converts the packets to HeroCache once, then for each slot finds the hero whose uid
            // equals the slot's first uid. A null formation adds no heroes and still succeeds;
            // otherwise heroes must be non-null, since Select throws on null and leads to the
            // popup.
            bool loadSucceed = false;
            try
            {
                if (formation != null)
                {
                    List<HeroCache> heroCaches = heroes.Select(HeroCache.FromPacket).ToList();

                    foreach (var pair in formation)
                    {
                        HeroCache heroCache = heroCaches.Find(h => h.uid == pair.Value[0]);

                        if (heroCache != null)
                        {
                            CharacterManager.Instance.AddHero(heroCache, race, fsm, pos, null, battleSide, isCreateMinion);
                            yield return null;
                        }
                    }
                }

                loadSucceed = true;

            }
            finally
            {
                if (loadSucceed == false)
                {
                    PopupMessageBox.Show(string.Empty, "영웅 로드 중 에러가 발생했습니다.", eMessageBoxType.OK,
                        Singleton<GameMain>.Instance.LoadTitleScene);
                }
            }
        }

        /// <summary>
        /// Like the overload above, but places heroes at the origin and gives each added hero the
        /// next id from heroHallIds. hallIndex advances only when a hero is added: with three slots
        /// where the second uid is missing, heroes one and three get the ids at indexes 0 and 1.
        /// Once the ids run out, remaining heroes are skipped.
        /// </summary>
        protected IEnumerator LoadHeroes(eRaceType race, List<PM_Hero> heroes, PM_FormationInfo formation, 
            List<string> heroHallIds, eEntityFSM fsm, eBattleSide battleSide, bool isCreateMinion)
        {
            bool loadSucceed = false;
            try
            {
                int hallIndex = 0;

                if (formation != null)
                {
                    List<HeroCache> heroCaches = heroes.Select(HeroCache.FromPacket).ToList();

                    foreach (var pair in formation)
                    {
                        HeroCache heroCache = heroCaches.Find(h => h.uid == pair.Value[0]);

                        if (heroCache != null && hallIndex < heroHallIds.Count)
                        {
                            CharacterManager.Instance.AddHero(heroCache, race, fsm, Vector3.zero, 
                                heroHallIds[hallIndex++], battleSide, isCreateMinion);
                            yield return null;
                        }
                    }
                }

                loadSucceed = true;

            }
            finally
            {
                if (loadSucceed == false)
                {
                    PopupMessageBox.Show(string.Empty, "영웅 로드 중 에러가 발생했습니다.", eMessageBoxType.OK,
                        Singleton<GameMain>.Instance.LoadTitleScene);
                }
            }
        }

        /// <summary>
        /// 배경을 로드한다.
        /// </summary>
        public IEnumerator LoadBackground(string assetBundleName)
        {
            // Cleared first for pollers. It is set true at the end even when the name is empty or
            // the request is null.
            isBackgroundLoaded = false;

            if (!string.IsNullOrEmpty(assetBundleName))
            {
                // The lower-cased path is kept and slashes are replaced to form the scene name, so
                // "Map/Sample" is stored as "map/sample" and looked up as scene "map_sample".
                mapAssetBundleName = assetBundleName.ToLower();
                string bundleName = mapAssetBundleName.Replace("/", "_");
                // If the request is null, the wait is skipped but the bundle is still unloaded and
                // the scene still looked up.
                AssetBundleLoadOperation request = AssetBundleManager.LoadLevelAsync(mapAssetBundleName, bundleName, true);
                if (request != null)
                {
                    yield return StartCoroutine(request);
                }

                AssetBundleManager.UnloadAssetBundle(mapAssetBundleName, false);

                // 타운 씬을 담을 컨테이너 씬 설정
                UnityEngine.SceneManagement.Scene mainScene = SceneManager.GetActiveScene();
                UnityEngine.SceneManagement.Scene groundScene = SceneManager.GetSceneByName(bundleName);

                // 메인 씬의 모든 게임 오브젝트들을 그라운드 씬으로 옮김
                GameObject[] rootGameObjects = mainScene.GetRootGameObjects();
                // Every root object of the previously active scene moves into the loaded scene,
                // which then becomes active, so objects created afterwards also go there.
                for (int i = 0; i < rootGameObjects.Length; ++i)
                {
                    SceneManager.MoveGameObjectToScene(rootGameObjects[i], groundScene);
                }

                // 그라운드 씬을 활성화
                SceneManager.SetActiveScene(groundScene);

                // 그림자 설정 업데이트
                GameSetting.Instance.ApplyShadowOption();

                // 맵 옵션 갱신
                GameSetting.Instance.ApplyMapOptions();
            }

            isBackgroundLoaded = true;
        }

        /// <summary>
        /// ready is done.
        /// </summary>
        public virtual void OnReady()
        {
            // build in animator
            foreach (Hero hero in CharacterManager.Instance.heroes)
            {
                if (hero.cachedAnimator)
                {
                    // In attack mode during an AutoPve battle, a hero's animator is on only if
                    // info.isRevive is true; in every other case it is on.
                    hero.cachedAnimator.enabled = TownMain.Instance.townMode == eTownMode.Attack && Battle.mode == eBattleMode.AutoPve ? hero.info.isRevive : true;
                    if (hero.cachedAnimator.enabled == false)
                    {
                        // A disabled animator is still evaluated once by 0.01 seconds so the hero
                        // is posed.
                        hero.cachedAnimator.Update(0.01f);
                    }
                }
                foreach (Minion minion in hero.minions)
                {
                    if (minion.cachedAnimator)
                    {
                        // Minion, builder, villager and building animators are enabled
                        // unconditionally.
                        minion.cachedAnimator.enabled = true;
                    }
                }
            }
            // builders
            foreach (Builder builder in CharacterManager.Instance.builders)
            {
                if (builder.cachedAnimator)
                {
                    builder.cachedAnimator.enabled = true;
                }
            }
            // villagers
            foreach (Villager villager in CharacterManager.Instance.villagers)
            {
                if (villager.cachedAnimator)
                {
                    villager.cachedAnimator.enabled = true;
                }
            }
            // buildings
            foreach (Building building in Ground.Instance.Buildings)
            {
                if (building.cachedAnimator)
                {
                    building.cachedAnimator.enabled = true;
                }
            }

            // Set last, after every existing animator was handled.
            Entity.defalutAnimatorEnabled = true;
        }

        /// <summary>
        /// Finish this instance.
        /// </summary>
        public virtual IEnumerator Finish()
        {
            // The default ends at once; the town controllers override it to fade out and destroy
            // their UI.
            yield break;
        }

        /// <summary>
        /// Dos the update.
        /// </summary>
        public virtual void DoUpdate()
        {
            // Per-frame work is forwarded only when an avatar exists.
            if (Avatar.Instance != null)
            {
                Avatar.Instance.DoUpdate();
            }
        }

        /// <summary>
        /// When deselect building.
        /// </summary>
        public virtual void OnDeselectBuilding()
        {
        }

        /// <summary>
        /// When delete building.
        /// </summary>
        public virtual void OnDeleteBuilding()
        {
        }

        /// <summary>
        /// When refresh capacity.
        /// </summary>
        public virtual void OnRefreshCapacity()
        {
        }

        /// <summary>
        /// When press start.
        /// </summary>
        public virtual void OnPressStart()
        {
        }

        /// <summary>
        /// When press.
        /// </summary>
        public virtual void OnPress(float pressTime)
        {
        }

        /// <summary>
        /// When press end.
        /// </summary>
        public virtual void OnPressEnd()
        {
        }

        /// <summary>
        /// When drag start.
        /// </summary>
        public virtual void OnDragStart()
        {
        }

        /// <summary>
        /// When drag.
        /// </summary>
        public virtual void OnDrag()
        {
        }

        /// <summary>
        /// When drag end.
        /// </summary>
        public virtual void OnDragEnd()
        {
        }

        /// <summary>
        /// Is pickable this instance.
        /// </summary>
        public virtual bool IsPickable()
        {
            // Picking is refused by default; the town controllers return true.
            return false;
        }

        /// <summary>
        /// When move start.
        /// </summary>
        public void OnBuildingMoveStart()
        {
            // 받아올 정보 초기화
            mIsTempSelected = false;

            // 클릭한 첫 건물 잡아두기
            int mask = TownMain.BuildingSelected != null ? (int)eLayers.TownBuilding : (int)eLayers.InfoBuilding;
            // The ray uses the mask chosen above: TownBuilding while something is selected,
            // InfoBuilding otherwise. The hit building is remembered for the release and drag
            // handlers.
            Ray camRay = RtsCamera.Instance.cachedCamera.ScreenPointToRay(Input.mousePosition);
            RaycastHit hit;
            if (Physics.Raycast(camRay, out hit, float.MaxValue, mask))
            {
                // Camera control is locked when a building is hit so the drag can move it, and
                // unlocked when nothing is hit.
                mBuildingClicked = TownMain.Instance.BuildingFromObject(hit.collider.gameObject);

                // 건물 클릭 시 카메라 제어 잠금
                TownMain.Instance.EnableCameraControl(false);
            }
            else
            {
                // Cleared so a later drag or release does not act on a stale building.
                mBuildingClicked = null;

                TownMain.Instance.EnableCameraControl(true);
            }
        }

        /// <summary>
        /// Feedback on press building.
        /// </summary>
        /// <param name="touchElapsedTime">Press time.</param>
        public void OnBuildingPress(float touchElapsedTime)
        {
            // 선택되지 않았고, 터치한 시간이 일정 시간 이상이면
            if (!mIsTempSelected && touchElapsedTime > 0.5f)
            {
                // 선택처리 되었음을 알림
                mIsTempSelected = true;

                // 빌딩 선택
                TownMain.Instance.Pick();
            }
        }

        /// <summary>
        /// When move end.
        /// </summary>
        public void OnBuildingMoveEnd()
        {
            // Camera control is unlocked on every release. A long press already called Pick, so it
            // only deselects a different selection that has landed. A short press deselects a
            // different selection that is above level 0 or has landed, flushes the baked
            // buildings, and then calls Pick.
            TownMain.Instance.EnableCameraControl(true);

            // 빌딩을 꾹 누르면
            if (mIsTempSelected)
            {
                // 이미 선택된 빌딩이 있는데, 클릭했던 빌딩은 선택된 빌딩이 아닌 경우
                // 클릭한 건물이 이전에 선택된 건물과 동일하지 않은 경우 체크
                if (TownMain.BuildingSelected != null && mBuildingClicked != TownMain.BuildingSelected && TownMain.BuildingSelected.onceLanded)
                {
                    // 선택된 빌딩을 미선택 상태로 변경
                    TownMain.Instance.DeselectBuilding();
                }
            }
            else
            {
                // 이미 선택된 빌딩이 있는데, 클릭했던 빌딩은 선택된 빌딩이 아닌 경우
                if (TownMain.BuildingSelected != null && mBuildingClicked != TownMain.BuildingSelected) 
                {
                    if (TownMain.BuildingSelected.level > 0 || TownMain.BuildingSelected.onceLanded) 
                    {
                        // 선택된 빌딩을 미선택 상태로 변경
                        TownMain.Instance.DeselectBuilding();
                        // Runs only when a selection was dropped.
                        Ground.Instance.FlushBakeBuildingToRefresh();
                    }
                }

                // 건물 선택 시도
                TownMain.Instance.Pick();
            }
        }

        /// <summary>
        /// Acts only when the remembered building is the current selection or a Wall. It fades in
        /// the ground map and hides the command bar for a landed selection, unless it is a wall in
        /// line-selection mode.
        /// </summary>
        public void OnBuildingDragStart()
        {
            // 첫 건물을 잡아두었는지, 드래그 가능한 상태인지
            if (TownMain.BuildingSelected != null)
            {
                if (mBuildingClicked == TownMain.BuildingSelected || mBuildingClicked is Wall)
                {
                    // 아직 배치되지 않은 경우, 땅 전체 건물 지도 표시
                    Ground.Instance.Fade(true);

                    // 벽 여러 개 선택한 상태인지?
                    bool isLineSelected = false;
                    if (TownMain.BuildingSelected.type == eBuildingType.Wall)
                    {
                        isLineSelected = (TownMain.BuildingSelected as Wall).isLineSelected;
                    }

                    if (TownMain.BuildingSelected.onceLanded && !isLineSelected)
                    {
                        UICommandBar.Hide();
                    }
                }
            }
        }

        public void OnBuildingDrag()
        {
            // 클릭한 건물이 선택을 잡아둔 건물인지 검사
            if (TownMain.BuildingSelected != null && (mBuildingClicked == TownMain.BuildingSelected || mBuildingClicked is Wall))
            {
                // Projects the pointer onto TownMain.xzPlane and moves the remembered building to
                // that point on each drag update.
                Ray camRay = RtsCamera.Instance.cachedCamera.ScreenPointToRay(Input.mousePosition);
                float rayDist;
                TownMain.Instance.xzPlane.Raycast(camRay, out rayDist);
                Vector3 pos = camRay.GetPoint(rayDist);

                mBuildingClicked.Move(pos);
            }
            else
            {
                // When the drag is not on the selected building, camera control is re-enabled so
                // the drag can move the camera.
                TownMain.Instance.EnableCameraControl(true);
            }
        }

        public void OnBuildingDragEnd()
        {
            // Camera control is unlocked first. The ground fade is removed only for the same
            // building or a wall, while the command bar is shown for any landable selection while
            // it is hidden.
            TownMain.Instance.EnableCameraControl(true);

            // 클릭한 건물이 선택을 잡아둔 건물인지 검사
            if (TownMain.BuildingSelected != null)
            {
                if (mBuildingClicked == TownMain.BuildingSelected || mBuildingClicked is Wall)
                {
                    // 드래그 완료하면, 땅 전체 건물 지도 제거
                    Ground.Instance.Fade(false);
                }

                if (TownMain.BuildingSelected.landable && !UICommandBar.Visible)
                {
                    UICommandBar.Show(TownMain.BuildingSelected);
                }
            }
        }
    }
}
