/*
 * Runs the loading sequence for the player's own town and passes touch and drag input to the base
 * class's building helpers. Start clears isLoadingCompleted and gets the town UI, or requests it
 * asynchronously. It then waits for Load, which loads the background, the cached buildings and the
 * defense heroes. Only after that does it set the owner level, refresh capacity, spawn workers and
 * villagers, mark the protected area and return animated buildings to Peace, and then it reports
 * completion. The mTownUI field is shared by Start, Finish, OnRefreshCapacity and OnDragStart, and
 * those last three test it before use because the asynchronous creation may not have finished.
 */
using UnityEngine;
using System.Collections;

namespace TalvoVia
{
    public class MyTownController : TownController
    {
        /// <summary>
        /// Null until GetUI finds an open TownUI or the CreateAsync callback in Start assigns one.
        /// </summary>
        TownUI mTownUI;

        private IEnumerator Start()
        {
            // Cleared first so anything polling isLoadingCompleted waits until the last step of
            // this coroutine sets it back to true.
            isLoadingCompleted = false;

            // Set before the workers, villagers and heroes below are created.
            Character.waitForLoad = true;

            // Here the owner is the local avatar; the other-town controller builds its owner from
            // a packet instead.
            TownMain.Owner = Avatar.Instance;
            // An already open TownUI is reused; if none exists, it is created asynchronously in
            // the else branch.
            mTownUI = Singleton<UIManager>.Instance.GetUI<TownUI>();
            if (mTownUI != null)
            {
                mTownUI.Init();

                // 레벨에 따라 최대 골드를 최신 값으로 출력한다.
                if (Avatar.Instance != null)
                {
                    // This shows gold.maxValue; OnRefreshCapacity later overwrites the same label
                    // with capacityTotal.
                    mTownUI.goldMaxLabel.text = Localization.GetTextFormat("UI_RESOURCE_MAX", Avatar.Instance.gold.maxValue);
                }
            }
            else
            {
                // The callback may run after Start has moved on, so the label update is repeated
                // inside it rather than relying on the code below.
                Singleton<UIManager>.Instance.CreateAsync<TownUI>((ui, parms) =>
                {
                    mTownUI = ui;

                    // 레벨에 따라 최대 골드를 최신 값으로 출력한다.
                    if (Avatar.Instance != null)
                    {
                        mTownUI.goldMaxLabel.text = Localization.GetTextFormat("UI_RESOURCE_MAX", Avatar.Instance.gold.maxValue);
                    }
                });
            }

            // 마이타운 로드
            yield return StartCoroutine(Load());

            // 영웅 로딩 전에 호출해야 함. 성벽의 레벨이 영웅에게 보내짐.
            TownMain.Owner.level = Avatar.Instance.level;

            // 자원 최대량 갱신
            TownMain.Instance.RefreshCapacity();

            // 건물 레벨 1 이상인 경우만 
            // 건물 수와 상관없이 건축기사 캠프 수만큼만 생성
            int HutCount = Ground.Instance.GetBuildingCount("BuilderCamp");
            // Workers are created after Load so that GetBuildingCount sees the buildings placed by
            // LoadBuildings.
            CharacterManager.Instance.CreateWorker(HutCount);
            CharacterManager.Instance.CreateVillager();

            // 건설 중인 건물의 일꾼을 배치한다.
            Ground.Instance.SetWorkingBuildingWorker();

            // 보호 구역 표시
            Ground.Instance.SetProtectedAreaColor(Const.PROTECED_AREA_COLOR_DEFALUT);
            Ground.Instance.SetProtectedArea();

            // 건물들 Is Attack 이라면, Peace 상태로 변경
            foreach (Building b in Ground.Instance.Buildings)
            {
                // Only buildings with an animator are switched; the rest keep their current state.
                if (b.hasAnimator)
                {
                    b.SetFSM(eEntityFSM.Peace);
                }
            }

            // The third argument is a random float between 1 and 5 inclusive, while the other-town
            // controller passes a value between 10 and 30.
            Singleton<GameMain>.Instance.PlayMusic(eMusicMode.Town, true, Random.Range(1.0f, 5.0f));

            // Asks EffectPool for one instance of each named effect before loading is reported
            // complete.
            EffectPool.Preload("MakeGold_Take1", 1);
            EffectPool.Preload("MakeGold_Take2", 1);
            EffectPool.Preload("BuildingUpgradeComplete", 1);
            EffectPool.Preload("HeroRebirth", 1);

            // The UI is looked up again instead of using mTownUI, and the bool test uses Unity
            // object truthiness, so the progress bar is set only if a live TownUI exists by now.
            TownUI townUI = Singleton<UIManager>.Instance.GetUI<TownUI>();
            if (townUI)
            {
                townUI.SetGoldProgressBar();
            }

            // Set only after every step above has finished.
            isLoadingCompleted = true;
        }

        /// <summary>
        /// Fades the UI out over 0.2 seconds and disables the component so its per-frame updates
        /// stop. It waits the same 0.2 seconds for the fade and then destroys the UI. If the UI was
        /// never assigned, it finishes at once.
        /// </summary>
        public override IEnumerator Finish()
        {
            if (mTownUI != null)
            {
                mTownUI.Fade(false, 0.2f); // ui 메뉴 fade out

                mTownUI.enabled = false;

                yield return new WaitForSeconds(0.2f);

                Singleton<UIManager>.Instance.Destroy(mTownUI);
            }
        }

        /// <summary>
        /// Only forwards to the base, whose handler is empty.
        /// </summary>
        public override void OnDeselectBuilding()
        {
            base.OnDeselectBuilding();
        }

        public override void OnDeleteBuilding()
        {
            base.OnDeleteBuilding();
        }

        /// <summary>
        /// Recomputes the total gold capacity from the ground and shows it when the UI exists. The
        /// avatar's gold is then distributed across buildings by capacity.
        /// </summary>
        public override void OnRefreshCapacity()
        {
            base.OnRefreshCapacity();

            // 전체 골드 최대치 갱신
            Avatar.Instance.capacityTotal = Ground.Instance.GetCapacityTotal(eResourceType.Gold);
            if (mTownUI)
            {
                // UI에 출력
                mTownUI.goldMaxLabel.text = Localization.GetTextFormat("UI_RESOURCE_MAX", Avatar.Instance.capacityTotal);
            }

            // 최대량 기준 자원 분배
            Ground.Instance.DistributeByCapacity(eResourceType.Gold, Avatar.Instance.gold);
        }

        /// <summary>
        /// Camera control is left as OnBuildingMoveStart sets it, which means locked when the press
        /// hits a building.
        /// </summary>
        public override void OnPressStart()
        {
            OnBuildingMoveStart();
        }

        public override void OnPress(float pressTime)
        {
            OnBuildingPress(pressTime);
        }

        public override void OnPressEnd()
        {
            // A press that turned into a drag is finished by OnDragEnd instead, so deselecting and
            // Pick run only for releases without a drag.
            if (!TownMain.Instance.isDragging)
            {
                OnBuildingMoveEnd();
            }
        }

        public override void OnDragStart()
        {
            if (mTownUI)
            {
                // Menus are hidden before the drag handling starts.
                mTownUI.HideMenuAll(false, true);
            }

            OnBuildingDragStart();
        }

        public override void OnDrag()
        {
            OnBuildingDrag();
        }

        public override void OnDragEnd()
        {
            OnBuildingDragEnd();
        }

        /// <summary>
        /// Overrides the base value of false, so this town allows picking.
        /// </summary>
        public override bool IsPickable()
        {
            return true;
        }

        /// <summary>
        /// Loads the background, then the cached buildings once, and clears buildingCaches after
        /// use, so a second run skips buildings. It waits for the end of the frame, updates the
        /// buildable count, and loads the TownDefense formation in Peace state with no battle side.
        /// </summary>
        IEnumerator Load()
        {
            // Set to true only after the last step. If anything throws first, finally sees false
            // and shows the error popup, whose OK loads the title scene.
            bool loadSucceed = false;
            try
            {
                // 배경 로드
                yield return StartCoroutine(LoadBackground("map/town/" + Avatar.Instance.race));

                // 건물 로드
                if (Avatar.Instance.buildingCaches != null)
                {
                    yield return StartCoroutine(LoadBuildings(Avatar.Instance.race, Avatar.Instance.buildingCaches));
                    // Cleared so the same cached list is not placed again.
                    Avatar.Instance.buildingCaches = null;
                }

                // 병사들과 상호작용할 수 있도록 다음 프레임까지 대기
                yield return Const.WAIT_FOR_END_OF_FRAME;

                TownUI townUI = Singleton<UIManager>.Instance.GetUI<TownUI>();
                if(townUI)
                {
                    townUI.SetBuildableCount();
                }

                // 수비대 로드
                yield return StartCoroutine(LoadMyHeroes(eFormationGroup.TownDefense, eEntityFSM.Peace, eBattleSide.None, true));

                loadSucceed = true;
            }
            finally
            {
                if (loadSucceed == false)
                {
                    PopupMessageBox.Show(string.Empty, Localization.GetText("UI_ERROR"), eMessageBoxType.OK,
                        Singleton<GameMain>.Instance.LoadTitleScene);
                }
            }
        }
    }
}
