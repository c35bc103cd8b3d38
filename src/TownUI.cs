/*
 * Drives the town screen HUD. OnEnable subscribes to Avatar and CharacterManager events, binds
 * resource labels, starts the shield countdown coroutine and makes menu items transparent.
 * OnDisable unsubscribes, stops the coroutine and closes the menus, so the two methods must stay
 * in step. The main menu and the battle menu share one animated ShowMenu routine, which
 * mIsShowMenu and mIsShowBattleSubMenu guard so that repeat calls do not restart tweens.
 * HideMenuAll closes every open menu before most buttons open another screen, and battle entries
 * first check that the battle formation group has heroes.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using SA.Common.Pattern;

namespace TalvoVia
{
    // =======================================================================================
    // TownUI
    //
    // =======================================================================================
    public class TownUI : SceneUI
    {
        public UIPlayerProfile playerProfile;
        public UILabel builderCampLabel;
        public UILabel shieldLabel;
        public UILabel goldLabel;
        public UILabel goldMaxLabel;
        public UILabel scrollLabel;
        public UILabel candyLabel;
        public UILabel gemLabel;
        public UILabel trophyLabel;
        public UISprite menuIconSprite;    // '<<' '>>' 아이콘.
        public UIGrid menuGrid;
        public UIGrid battleMenuGrid;
        public UIProgressBar goldProgress; // 골드 슬라이드바
        public UIProgressBar shieldProgress; // 쉴드 슬라이드바
        public GameObject menuObj;         // '<-' '->' 버튼을 누르면 사라지게 한다.
        public UISprite buildableCountSprite; // 건축 가능 갯수가 표시되는 UI Sprite
        public UILabel buildableCountLabel;

        public UISprite languageBattleSpite;
        public UISprite thronesSprite;
        public UISprite mailPresentSprte;
        /// <summary>
        /// Alarm badges for mail and quests, shown in OnEnable only when the matching Inventory
        /// counter is above zero.
        /// </summary>
        [SerializeField] private GameObject mMailAlarmObj;
        [SerializeField] private GameObject mQuestAlarmObj;

        /// <summary>
        /// Open state of the main menu, the battle sub-menu and the side menu; ShowMenu,
        /// HideMenuAll and the click handlers read these flags to skip redundant tweens and to act
        /// as toggles.
        /// </summary>
        protected bool mIsShowMenu;
        protected bool mIsShowBattleSubMenu;
        protected bool mIsShowSideMenu;

        /// <summary>
        /// Handle of the running shield countdown, or null when none is running.
        /// </summary>
        protected Coroutine mUpdateShieldTimerCoroutine;

        private int _buildableCount;
        /// <summary>
        /// Setting the count also updates its badge: 3 shows the sprite with the label 3, while 0
        /// or less hides the sprite and empties the label.
        /// </summary>
        public int buildableCount 
        {
            get { return _buildableCount; }
            set
            {
                _buildableCount = value;

                buildableCountSprite.gameObject.SetActive(_buildableCount > 0);
                buildableCountLabel.text = _buildableCount > 0 ? _buildableCount.ToString() : string.Empty;
            }
        }

        void OnEnable()
        {
            if (Avatar.Instance != null)
            {
                Avatar.Instance.onSetLevel += SetLevel;
                Avatar.Instance.onSetGold += SetGoldProgressBar;
            }

            // The builder label refreshes whenever CharacterManager raises this event; OnDisable
            // removes the same handler, so a disabled screen gets no calls.
            CharacterManager.Instance.onRefreshBuilderCount += RefreshBuilderCount;
            // Restarts the countdown each time the screen is enabled, since OnDisable stopped it.
            StartUpdateShieldTimer();
            SetBuildableCount();
            SetMailPresent();

            Avatar.Instance.gold.uiLabel = goldLabel;
            Avatar.Instance.scroll.uiLabel = scrollLabel;
            Avatar.Instance.candy.uiLabel = candyLabel;
            Avatar.Instance.gem.uiLabel = gemLabel;
            Avatar.Instance.trophy.uiLabel = trophyLabel;

            Util.ShowTownCamera(true);
            Util.SetBlurTownCamera(false);

            TownMain.Instance.RefreshCapacity();

            // Menu items start fully transparent, so they stay invisible until ShowMenu fades them
            // in.
            InitMenu(menuGrid);
            InitMenu(battleMenuGrid);

            mMailAlarmObj.SetActive(Inventory.IsMailAlarm > 0);
            mQuestAlarmObj.SetActive(Inventory.IsQuestAlarm > 0);
        }
        void OnDisable()
        {
            if (Avatar.Instance != null)
            {
                Avatar.Instance.onSetLevel -= SetLevel;
                Avatar.Instance.onSetGold -= SetGoldProgressBar;
            }
            CharacterManager.Instance.onRefreshBuilderCount -= RefreshBuilderCount;

            StopUpdateShieldTimer();

            // Closes the menus at once, without staggered delays, and also deselects or removes
            // the building through TownMain.
            HideMenuAll(true, false);

            // The town camera is hidden only when TownMain is not in its leaving state.
            if (TownMain.Instance.isLeave == false)
            {
                Util.ShowTownCamera(false);
            }
            SA.Common.Pattern.Singleton<AdMobManager>.Instance.RequestBannerDestroy();
        }
        void Awake()
        {
            UICommandBar.Create(this);

            // Both sprites use the language atlas from UIManager, and MakePixelPerfect resizes
            // each one to its sprite's size in that atlas.
            languageBattleSpite.atlas = thronesSprite.atlas = Singleton<UIManager>.Instance.GetLanguageAtlas();
            languageBattleSpite.MakePixelPerfect();
            thronesSprite.MakePixelPerfect();

        }

        public override void Init(params object[] parms)
        {
            goldLabel.text = Avatar.Instance.gold.ToString();
            scrollLabel.text = Avatar.Instance.scroll.ToString();
            candyLabel.text = Avatar.Instance.candy.ToString();
            gemLabel.text = Avatar.Instance.gem.ToString();
            trophyLabel.text = Avatar.Instance.trophy.ToString();

            SetLevel();
            playerProfile.Init(Avatar.Instance, true);

            RefreshBuilderCount();

            // EveryplayUI is created asynchronously only if UIManager does not already hold one,
            // so repeated Init calls never make a second one.
            if (Singleton<UIManager>.Instance.GetUI<EveryplayUI>() == null)
            {
                Singleton<UIManager>.Instance.CreateAsync<EveryplayUI>();
            }
        }

        /// <summary>
        /// 골드 최대 소지노에서 현재 소지 골드를 나눈 슬라이드 바 표시
        /// </summary>
        public void SetGoldProgressBar()
        {
            // The bar shows gold over total gold capacity, capped at 1: 1500 gold with capacity
            // 1000 gives 1.5, shown as 1. With capacity 0 the bar is left unchanged rather than
            // dividing by zero.
            int capacity = Ground.Instance.GetCapacityTotal(eResourceType.Gold);
            if (capacity > 0)
            {
                float value = (float)Avatar.Instance.gold.value / (float)Ground.Instance.GetCapacityTotal(eResourceType.Gold);
                goldProgress.value = Mathf.Min(value, 1f);
            }
        }
        /// <summary>
        /// 레벨 세팅
        /// </summary>
        public void SetLevel()
        {
            playerProfile.Init(Avatar.Instance, true);
        }

        // 메일 보낸 갯수 있을 경우 SPRITE 표시
        public void SetMailPresent()
        {
            mailPresentSprte.gameObject.SetActive(Inventory.mailPresentNum > 0);
        }

        public void RefreshBuilderCount()
        {
            // Shows free workers over BuilderCamp buildings; for example, 2 free workers and 3
            // camps give 2/3.
            builderCampLabel.text = CharacterManager.Instance.GetAvailableWorkerCount().ToString()
                + "/" + Ground.Instance.GetBuildingCount("BuilderCamp").ToString();
        }

        /// <summary>
        /// Sums the remaining buildable count over every id in buildingMaxCountData except
        /// BuilderCamp and EyeOfRadan, then stores the total through buildableCount so the badge
        /// updates. With id A buildable 2, BuilderCamp 1 and id B 0, the result is 2.
        /// </summary>
        public void SetBuildableCount()
        {
            var bc = 0;

            for (int i = 0; i < DataManager.buildingMaxCountData.Length; ++i)
            {
                string dataId = DataManager.buildingMaxCountData[i].id;
                switch (dataId)
                {
                    case "BuilderCamp":
                    case "EyeOfRadan":
                        // Inside the switch, continue moves on to the next loop iteration, so
                        // these two ids never add to the total.
                        continue;
                }

                bc += Ground.Instance.GetBuildableCount(dataId);
            }

            buildableCount = bc;
        }

        IEnumerator UpdateRemainShieldTime()
        {
            // One realtime wait object is reused for every tick, and Time.timeScale does not slow
            // it.
            WaitForSecondsRealtime wait = new WaitForSecondsRealtime(1f);
            
            float time = 0f;

            // Loops while the avatar has a shield, and breaks once the remaining time reaches
            // zero.
            while (Avatar.Instance.shield > 0)
            {
                time = Avatar.Instance.GetRemainShieldTime();
                if (time <= 0f)
                {
                    time = 0f;
                    break;
                }
                // Formats seconds as hours, minutes and seconds: 3725.4 gives 1 hour, then 125.4
                // truncated to 125 and divided by 60 gives 2, then 5.4 truncated gives 5, shown as
                // 01:02:05.
                shieldLabel.text = string.Format("{0:D2}:{1:D2}:{2:D2}", (int)(time / 3600), (int)(time % 3600) / 60, (int)((time % 3600) % 60));
                // The fill is the remaining time divided by Avatar.Instance.shield.
                shieldProgress.value = time / Avatar.Instance.shield;

                yield return wait;
            }
            
            // After the loop the label shows the last time, which is 0 when the countdown ran out
            // or no shield existed, and the bar is emptied.
            shieldLabel.text = string.Format("{0:D2}:{1:D2}:{2:D2}", (int)(time / 3600), (int)(time % 3600) / 60, (int)((time % 3600) % 60));
            shieldProgress.value = 0.0f;
        }

        public void StopUpdateShieldTimer()
        {
            if (mUpdateShieldTimerCoroutine != null)
            {
                StopCoroutine(mUpdateShieldTimerCoroutine);
                mUpdateShieldTimerCoroutine = null;
            }
        }

        public void StartUpdateShieldTimer()
        {
            // Stopping first keeps at most one countdown writing to the shield label and bar.
            StopUpdateShieldTimer();

            mUpdateShieldTimerCoroutine = StartCoroutine(UpdateRemainShieldTime());
        }

        public void ShowMenu(bool show, bool isDelay = true)
        {
            // When the state is unchanged the call returns at once, so a repeat call never
            // restarts the tweens.
            if (mIsShowMenu == show) return;
            mIsShowMenu = show;

            // The main menu slides with dir 1 and the battle menu with -1, so they move in
            // opposite directions.
            ShowMenu(menuGrid, show, 1, isDelay);
        }

        public void ShowBattleMenu(bool show, bool isDelay = true)
        {
            if (mIsShowBattleSubMenu == show) return;
            mIsShowBattleSubMenu = show;

            ShowMenu(battleMenuGrid, show, -1, isDelay);
        }

        private void InitMenu(UIGrid grid)
        {
            List<Transform> childList = grid.GetChildList();

            for (int i = 0; i < childList.Count; ++i)
            {
                UIRect rect = childList[i].GetComponent<UIRect>();
                if (!rect) { continue; }
                rect.alpha = 0;
            }
        }

        private void ShowMenu(UIGrid grid, bool show, int dir, bool isDelay = true)
        {
            // Reposition lays the grid out first, so the offsets and tweens below start from the
            // laid-out positions.
            grid.Reposition();
            List<Transform> childList = grid.GetChildList();

            // Tints the children of the first UIButton under the grid's parent gray while the menu
            // is open and white while it is closed, and enables the grid's collider only while
            // open.
            Transform go = grid.transform.parent.GetComponentInChildren<UIButton>().transform;
            for (int i = 0; i < go.childCount; ++i)
            {
                GameObject label = go.GetChild(i).gameObject;
                if (show)
                {
                    grid.GetComponent<Collider2D>().enabled = true;
                    TweenColor.Begin(label, 0.1f, Color.gray);
                }
                else
                {
                    grid.GetComponent<Collider2D>().enabled = false;
                    TweenColor.Begin(label, 0.1f, Color.white);
                }
            }

            for (int i = 0; i < childList.Count; ++i)
            {
                GameObject go2 = childList[i].gameObject;
                UIRect rect = childList[i].GetComponent<UIRect>();

                const float INTERVAL = 0.05f; // 등장 텀.

                // Staggers items by 0.05 seconds each, so the fourth item (i = 3) waits 0.15
                // seconds; without isDelay, every item starts at once with zero duration.
                float delay = isDelay ? i * INTERVAL : 0;

                if (rect)
                {
                    // Alpha is reset to the start value, then tweened to the opposite one.
                    rect.alpha = (show ? 0 : 1);
                    TweenAlpha alpha = TweenAlpha.Begin(go2, isDelay ? INTERVAL : 0, rect.alpha == 0 ? 1 : 0);
                    alpha.delay = delay;
                }

                if (show)
                {
                    // When showing, the item jumps 50 units against dir and shrinks to half scale,
                    // then tweens 50 units along dir back to its laid-out spot: with dir 1, x 100
                    // jumps to 50 and tweens back to 100. When hiding, it moves 50 units against
                    // dir from where it is.
                    childList[i].localPosition += new Vector3(dir * -50, 0f);
                    childList[i].localScale = new Vector3(0.5f, 0.5f, 1.0f);
                }

                TweenPosition position = TweenPosition.Begin(go2, isDelay ? INTERVAL * 1.5f : 0, childList[i].localPosition + new Vector3(dir * (show ? 50 : -50), 0f));
                position.delay = delay;

                TweenScale scale = TweenScale.Begin(go2, isDelay ? INTERVAL : 0, show ? Vector3.one : new Vector3(0.5f, 0.5f, 1.0f));
                scale.delay = delay;
            }
        }


        // 마을 UI 메뉴를 모두 숨긴다.
        // <param name="hideCommand">건물 세팅 명령 숨김 여부.</param>
        // <param name="isDelay">지연 여부.</param>
        public void HideMenuAll(bool hideCommand = false, bool isDelay = true)
        {
            if (mIsShowMenu)
            {
                ShowMenu(false, isDelay);
            }

            if (mIsShowBattleSubMenu)
            {
                ShowBattleMenu(false, isDelay);
            }

            if (hideCommand)
            {
                TownMain.Instance.DeleteOrDeselectBuilding();
            }

            // The side menu is toggled only when it is open, since OnClick_ShowSideMenu flips its
            // state instead of setting it.
            if (mIsShowSideMenu)
            {
                OnClick_ShowSideMenu();
            }
        }

        /// <summary>
        /// Returns false when the group has no main heroes, after showing a message and opening
        /// HeroFormationUI for that group; callers then stop.
        /// </summary>
        private bool FomationGroupSetting(eFormationGroup group)
        {
            if (Avatar.Instance.GetFormationMainHeroIds(group, true).Length == 0)
            {
                SystemMessageUI.Show(Localization.GetText("UI_BATTLE_HERO_FORMATION_ZERO"));
                TopFrameUI.Create<HeroFormationUI>(group);
                return false;
            }

            return true;
        }

        // <summary>
        // keep UI function
        // </summary>
        public void OnClick_OptionButton()
        {
            HideMenuAll(true, true);

            PopupUI.CreateAsync<PopupOption>();
        }

        public void OnClick_BuildingShopButton()
        {
            TopFrameUI.Create<ShopUI>(eShopCategory.Construct);
        }

        public void OnClick_Builder()
        {
            TopFrameUI.Create<ShopUI>(eShopCategory.Construct, eShopConstructCategory.Resource);
        }

        public void OnClick_ShieldButton()
        {
            TopFrameUI.Create<ShopUI>(eShopCategory.Resource, eShopResourceCategory.Subscription);
        }

        public void OnClick_GoldButton()
        {
            TopFrameUI.Create<ShopUI>(eShopCategory.Resource, eShopResourceCategory.Gold);
        }

        public void OnClick_ScrollButton()
        {
            TopFrameUI.Create<ShopUI>(eShopCategory.Resource, eShopResourceCategory.Scroll);
        }

        public void OnClick_CandyButton()
        {
            Singleton<Network>.Instance.ResourceGetRequest(eResourceType.Candy);
        }

        public void OnClick_GemButton()
        {
            TopFrameUI.Create<ShopUI>(eShopCategory.Resource, eShopResourceCategory.Gem);
        }

        public void OnClick_MenuButton()
        {
            // Reads the state before HideMenuAll closes everything, so the button works as a
            // toggle: an open menu just closes, and a closed one opens.
            bool show = mIsShowMenu;
            HideMenuAll(true, true);
            if (show == false)
            {
                ShowMenu(true, true);
            }
        }

        public void OnClick_BattleButton()
        {
            bool show = mIsShowBattleSubMenu;
            HideMenuAll(true, true);
            if(show == false)
            {
                ShowBattleMenu(true, true);
                // The banner is removed while the battle menu is open, and requested again when
                // the button closes the menu.
                SA.Common.Pattern.Singleton<AdMobManager>.Instance.RequestBannerDestroy();
            }
            else
            {
                SA.Common.Pattern.Singleton<AdMobManager>.Instance.RequestBanner();
            }
        }

        public void OnClick_HeroInfoButton()
        {
            TopFrameUI.Create<HeroInfoUI>();
        }

        public void OnClick_FormationButton()
        {
            TopFrameUI.Create<HeroFormationUI>();
        }
        
        public void OnClick_HeroGachaButton()
        {
            TopFrameUI.Create<ShopUI>(eShopCategory.Hero);
        }

        public void OnClick_Profile()
        {
            HideMenuAll(true, true);
            PopupUI.CreateAsync<PopupProfile>();
        }

        public void OnClick_ArenaButton()
        {
            TownMain.Instance.EnterArena();
        }

        private void OnClick_ArenaButtonEx(eMessageBoxResult result)
        {
            // using VR Mode
            if (result == eMessageBoxResult.OK)
            {
                // OK turns the camera's VR mode on; any other result turns it off.
                TownMain.Instance.rtsCamera.m_bVRModeOnOff = true;
            }
            else// without VR Mode
            {
                TownMain.Instance.rtsCamera.m_bVRModeOnOff = false;
            }
        }

        public void OnClick_PortalButton()
        {
            if(FomationGroupSetting(eFormationGroup.CampaignAndPlayerBattle) == false)
            {
                return;
            }
            
            // Destroying this UI and switching to the portal map happen in the callback passed to
            // TownMain.Leave.
            TownMain.Instance.Leave(delegate {
                Singleton<UIManager>.Instance.Destroy(this);
                Singleton<GameMain>.Instance.SetMode(eGameMode.PortalMap);
            });
        }

        public void OnClick_GoldRaid()
        {
            if (FomationGroupSetting(eFormationGroup.CampaignAndPlayerBattle) == false)
            {
                return;
            }

            // With an active shield, the raid request is sent from the confirmation box's
            // callback; without a shield it is sent directly.
            if (Avatar.Instance.shield > 0)
            {
                PopupMessageBox.Show(string.Empty, 
                                     Localization.GetText("UI_RAID_GOLD_SHIELD_CREAR"), 
                                     eMessageBoxType.OK_CANCEL,
                                     delegate { Singleton<Network>.Instance.RaidGoldBattleRequest(null); });
            }
            else
            {
                Singleton<Network>.Instance.RaidGoldBattleRequest(null);
            }
        }
        
        public void OnClick_RankingBattle()
        {
            TopFrameUI.Create<RaidOpponentSelectUI>();
        }

        public void OnClick_Campaign()
        {
            TopFrameUI.Create<CampaignUI>();
        }

        public void OnClick_Defence()
        {
            Singleton<Network>.Instance.DefenceEnterableRequest();
        }
        
        public void OnClick_TombRaid()
        {
            TownMain.Instance.EnterTombRaid();
        }

        public void OnClick_GameOfThrone()
        {
            TopFrameUI.Create<GameOfThroneUI>();
        }

        public void OnClick_Ranking()
        {
            TopFrameUI.Create<RankingUI>();
        }

        public void OnClick_Mail()
        {
            HideMenuAll(true, true);
            TopFrameUI.Create<MailUI>();
        }

        public void OnClick_Event()
        {
            HideMenuAll(true, true);
            TopFrameUI.Create<QuestUI>();
        }

        public void OnClick_Update()
        {
            SystemMessageUI.Show("coming soon.");
        }

        public void OnClick_ShowSideMenu()
        {
            // An open side menu slides back by +150 and a closed one by -150 over 0.3 seconds. The
            // icon rotation is set with zero duration, and the flag flips last, so dir and rot
            // both read the state from before the toggle.
            int dir = mIsShowSideMenu ? 1 : -1;
            float rot = mIsShowSideMenu ? 0 : 180f;
            TweenRotation.Begin(menuIconSprite.gameObject, 0f, new Quaternion(0, 0, rot, 0));


            menuObj.transform.DOLocalMoveX(menuObj.transform.localPosition.x+150*dir, 0.3f);
            mIsShowSideMenu = !mIsShowSideMenu;
        }

        public void OnClick_ShopButton()
        {
            TopFrameUI.Create<ShopUI>(eShopCategory.Resource);
        }
    }
}
