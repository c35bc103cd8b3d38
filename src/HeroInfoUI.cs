/*
 * Shows one hero in detail: a rotatable 3D preview, name, race, class, grade, health and attack at
 * the current level, lock state and formation badges, with tabbed Info and Minion panels. Init
 * wires the hero list and picks the hero from parms or the list's first entry, then SetHeroInfo
 * fills every widget, or Clear empties them when there is no hero data. Lock changes are sent to
 * the server, and the cached hero is updated only on a successful response. Team buttons close
 * this menu and then call into the HeroFormationUI that becomes current.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using System.Linq;

using DG.Tweening;
using DestMath;
using TalvoVia.C2S;

namespace TalvoVia
{
    public class HeroInfoUI : UI
    {
        public GameObject     categoryObj;
        public UIGrid         categoryGrid;
        public GameObject[]   categoryObjectList;

        public UITexture      previewTexture;
        public UILabel        heroNameLabel;
        public UISprite       lockSprite;
        public UISprite       raceSprite;
        public UILabel        raceLabel;
        public UISprite       classSprite;
        public UILabel        classLabel;

        public UIButton       leaveButton;

        public UILabel        attackLabel;
        public UILabel        attackAddLabel;
        public UILabel        healthLabel;
        public UILabel        healthAddLabel;

        public UISprite       gradeSprite;

        public GameObject     isFormationObj;
        public GameObject     isAidFormationObj;

        public GameObject     fxSpotlight;

        public UILabel        heroNoneLabel;

        // TeamIn
        public GameObject     heroListObj;
        public UIHeroList     uiHeroList;

        public UISprite       arrowSprite;
        public UIButton       showButton;

        public UIHeroInfo     uiHeroInfo;
        public UIMinionInfo   uiMinionInfo; // Anima Info

        public UIButton       breakButton;

        private string        mHeroId;
        private HeroCache     mHeroCache;
        private HeroData      mHeroData;

        /// <summary>
        /// Last tab shown; SetHeroInfo reopens it when its value is above zero, otherwise it opens
        /// Info.
        /// </summary>
        private HeroInfoCategory latestCategory;

        /// <summary>
        /// Preview root, created in OnEnable and destroyed in OnDisable unless HeroLevelUpUI is the
        /// current menu.
        /// </summary>
        private GameObject mPreviewObj = null;

        /// <summary>
        /// Whether the slide-out hero list is open; OnClick_ShowList flips it after moving the
        /// list.
        /// </summary>
        private bool bShow = false;

        /// <summary>
        /// Lock state to send; flipped by OnClick_LockUp before the request and re-read from the
        /// cache by SetLockUp.
        /// </summary>
        private bool mLockUp = false;

        public GameObject previewObj
        {
            get { return mPreviewObj; }
        }


        void OnEnable()
        {
            if (mPreviewObj == null)
                mPreviewObj = new GameObject("Preview");
        }

        void OnDisable()
        {
            var menu = TopFrameUI.current.GetCurrentMenu<HeroLevelUpUI>();

            if (mPreviewObj && menu == null)
                DestroyImmediate(mPreviewObj);
        }

        void Start()
        {
            // Create Grid : Category
            int categoryCount = Enum.GetNames(typeof(HeroInfoCategory)).Length;

            for (int i = 0; i < categoryCount; i++)
            {
                GameObject iconToggle;
                if (i == 0)
                {
                    iconToggle = categoryObj;
                }
                else
                {
                    iconToggle = NGUITools.AddChild(categoryGrid.gameObject, categoryObj);
                }

                HeroInfoCategory category = (HeroInfoCategory)i;

                UIEventTrigger eventTrigger = NGUITools.AddMissingComponent<UIEventTrigger>(iconToggle);

                EventDelegate.Set
                    (
                        eventTrigger.onClick,
                        () =>
                        {
                            SetCategory(category);
                        }
                    );

                UILabel label = iconToggle.GetComponentInChildren<UILabel>();
                // For Info this gives the key "UI_INFO" and the sprite name "icon_tab_info1".
                label.text = Localization.GetText(string.Format("UI_{0}", category).ToUpper());

                UISprite sprite = label.GetComponentInParent<UISprite>();
                sprite.spriteName = string.Format("icon_tab_{0}1", category).ToLower();
            }

            categoryGrid.repositionNow = true;
        }

        public override void Init(params object[] parms)
        {
            // The list's sort, used-check and icon callbacks are set before Init fills it.
            uiHeroList.sortComparison = uiHeroList.HeroListSortComparison;
            uiHeroList.checkUsedFunc = uiHeroList.CheckAllTeam;
            uiHeroList.usedSpriteName = uiHeroList.GetUsedTeamIcon;
            uiHeroList.onClickSlot = OnClick_HeroSlot;
            uiHeroList.Init(Inventory.GetHeroes(false));

            TopFrameUI.current.SetTitleText(Localization.GetText("UI_HEROINFO"));
            TopFrameUI.current.SetActiveResources(true, true, false, true, true);

            if (parms != null && parms.Length > 0)
            {
                mHeroId = (string)parms[0];
            }
            else
            {
                // Without parms the first hero in the list is shown.
                mHeroId = uiHeroList.heroList[0].uid;
            }

            if (mHeroId != null)
            {
                mHeroCache = Inventory.GetHero(mHeroId);
                mHeroData = DataManager.GetHeroData(mHeroCache.dataId);
            }

            SetHeroInfo();
        }

        private void SetHeroInfo()
        {
            // With no hero data, only Clear runs and the preview is not built.
            if(mHeroData == null)
            {
                Clear();
                return;
            }

            if (classSprite)
                classSprite.gameObject.SetActive(true);

            if (classLabel)
                classLabel.gameObject.SetActive(true);

            if (gradeSprite)
                gradeSprite.gameObject.SetActive(true);

            if (raceSprite)
                raceSprite.gameObject.SetActive(true);

            if (raceLabel)
                raceLabel.gameObject.SetActive(true);

            if (fxSpotlight)
                fxSpotlight.gameObject.SetActive(true);

            if (heroNoneLabel)
                heroNoneLabel.gameObject.SetActive(false);

            if (showButton)
                showButton.enabled = true;

            if((int)latestCategory > 0)
            {
                SetCategory(latestCategory);
            }
            else
            {
                SetCategory(HeroInfoCategory.Info);
            }

            EntityPreviewConfig config = new EntityPreviewConfig
            {
                position = Vector3.zero,
                renderTextureSize = 1024,
                tilt = 0.0f,
                distance = 32.0f,
                rotation = 180.0f,
                allowTilt = true,
                allowRotate = true,
                allowZoom = true,
                alignBottom = true
            };

            Singleton<UIManager>.Instance.SetHeroPreview(mPreviewObj, previewTexture, mHeroData,
                Avatar.Instance.race, config, Singleton<UIManager>.Instance.OnPreviewHero);

            heroNameLabel.text = Localization.GetText(mHeroCache.dataId);
            UIManager.SetHeroNameLabelColor(heroNameLabel, mHeroData);
            raceLabel.text = Localization.GetText(string.Format("UI_{0}", mHeroData.race.ToString().ToUpper()));
            classLabel.text = Localization.GetText(string.Format("UI_{0}", mHeroData.role.ToString().ToUpper()));

            // Health and attack come from the data's min and max, the hero's level and 200; the
            // add labels are cleared.
            int calcHealth = Unit.GetCalcStatus(mHeroData.minHP, mHeroData.maxHP, mHeroCache.level, 200);
            healthLabel.text = calcHealth.ToString();
            healthAddLabel.text = string.Empty;

            int calcAttack = Unit.GetCalcStatus(mHeroData.minAttack, mHeroData.maxAttack, mHeroCache.level, 200);
            attackLabel.text = calcAttack.ToString();
            attackAddLabel.text = string.Empty;

            // Sprite names use the numeric enum values, e.g. race value 2 gives "simbol_2".
            raceSprite.spriteName = string.Format("simbol_{0}", (int)mHeroData.race);
            classSprite.spriteName = string.Format("icon_class{0}", (int)mHeroData.role);

            if ((int)mHeroData.grade > 0)
            {
                // Width grows 42 per grade step, e.g. grade 3 gives 126; grade 0 leaves the width
                // unchanged.
                gradeSprite.width = (int)mHeroData.grade * 42;
            }

            if (leaveButton)
            {
                // Uses the current HeroFormationUI menu, or else the one GetMenu returns; the
                // leave button shows only if the hero is in the static currentGroup.
                HeroFormationUI menu = TopFrameUI.current.GetCurrentMenu<HeroFormationUI>();
                if (menu == null)
                    menu = TopFrameUI.current.GetMenu<HeroFormationUI>();
                if (menu)
                {
                    bool isActiveLeaveButton = Avatar.Instance.IsFormationMember(HeroFormationUI.currentGroup, mHeroId);

                    leaveButton.gameObject.SetActive(isActiveLeaveButton);
                }
            }

            SetLockUp();

            // Grades below 5 disable the break button; SetHeroInfo does not re-enable it for a
            // higher grade.
            if(mHeroData != null && (int)mHeroData.grade < 5)
            {
                breakButton.state = UIButtonColor.State.Disabled;
                breakButton.isEnabled = false;
            }

            isFormationObj.SetActive(Avatar.Instance.IsAnyFormationMainMember(mHeroCache.uid));
            isAidFormationObj.SetActive(Avatar.Instance.IsAnyFormationAidMember(mHeroCache.uid));
        }

        private void SelectToggle(UIGrid grid, int childIndex)
        {
            Transform child = grid.transform.GetChild(childIndex);

            if (child)
            {
                UIToggle toggle = child.GetComponent<UIToggle>();
                
                if(toggle)
                {
                    toggle.instantTween = true;
                    toggle.Set(true, true);
                    toggle.instantTween = false;
                }
            }

            // Also records the tab so SetHeroInfo can restore it.
            latestCategory = (HeroInfoCategory)childIndex;
        }

        public void SetCategory(HeroInfoCategory category)
        {
            SelectToggle(categoryGrid, (int)category);

            // Set All Category Deactive
            for (int i = 0; i < categoryObjectList.Length; i++)
            {
                categoryObjectList[i].SetActive(false);
            }

            // Custom: Active Selected Category
            switch (category)
            {
                case HeroInfoCategory.Info:
                    categoryObjectList[0].SetActive(true);

                    OnHero();

                    break;

                case HeroInfoCategory.Minion:
                    categoryObjectList[1].SetActive(true);

                    OnMinion();

                    break;
            }
        }

        void HeroLockUpRequest()
        {
            if (mHeroCache == null)
                return;

            HeroLockUpRequest request = new HeroLockUpRequest();

            request.uid = mHeroCache.uid;
            request.lockUp = mLockUp;

            // The request carries the flipped mLockUp; on success the cache takes that value and
            // SetLockUp(true) shows a message. On failure the cache is unchanged and mLockUp stays
            // flipped until SetLockUp runs again.
            Singleton<Network>.Instance.SendPacketAsync<HeroLockUpRequest, HeroLockUpResponse>(request,
                delegate (HeroLockUpRequest req, HeroLockUpResponse res)
                {
                    if (res.result)
                    {
                        mHeroCache.lockUp = req.lockUp;

                        SetLockUp(true);
                    }
                }
            );
        }

        private void SetLockUp(bool setMessage = false)
        {
            if (mHeroCache != null)
            {
                mLockUp = mHeroCache.lockUp;

                lockSprite.spriteName = mLockUp ? "icon_lock" : "icon_unlock";

                if(setMessage)
                {
                    // Key is "UI_HERO_LOCK" or "UI_HERO_UNLOCK".
                    string key = string.Format("UI_HERO_{0}", mLockUp ? "LOCK" : "UNLOCK");

                    string msg = Localization.GetText(key);
                    SystemMessageUI.Show(msg);
                }
            }
        }

        public void OnClick_LockUp()
        {
            if (mHeroCache == null)
                return;

            mLockUp = !mLockUp;

            HeroLockUpRequest();
        }

        public void OnHero()
        {
            uiHeroInfo.Init(mHeroCache);
        }

        public void OnMinion()
        {
            uiMinionInfo.Init(mHeroCache);
        }

        public void OnClick_BreakButton()
        {
            SystemMessageUI.Show(Localization.GetText("업데이트 준비 중입니다."));
        }

        public void OnClick_TeamJoin()
        {
            TopFrameUI.current.CloseCurrentMenu();

            HeroFormationUI menu = TopFrameUI.current.GetCurrentMenu<HeroFormationUI>();
        }

        public void Onclick_TeamOut()
        {
            // This menu closes first, so GetCurrentMenu then returns the formation screen
            // underneath, if one is there.
            TopFrameUI.current.CloseCurrentMenu();

            HeroFormationUI menu = TopFrameUI.current.GetCurrentMenu<HeroFormationUI>();

            if (menu)
            {
                menu.Leave(mHeroId);
            }
        }

        public void OnClick_TeamLeaveAllTeam()
        {
            TopFrameUI.current.CloseCurrentMenu();

            HeroFormationUI menu = TopFrameUI.current.GetCurrentMenu<HeroFormationUI>();

            if (menu)
            {
                menu.LeaveAllTeam(mHeroId);
            }
        }

        public void OnClick_Preview()
        {
            if (mPreviewObj != null)
            {
                Animator animator = mPreviewObj.GetComponentInChildren<Animator>();
                if (animator != null)
                {
                    // The attack state is always a candidate; the level-up state is added only
                    // when an override controller maps "LevelUp" to a clip with another name. One
                    // candidate is then picked at random.
                    List<int> state = new List<int>() { Const.ANIMATOR_STATE_BATTLE_ATTACK };

                    AnimatorOverrideController controller = animator.runtimeAnimatorController as AnimatorOverrideController;
                    if (controller && controller["LevelUp"] != null && controller["LevelUp"].name != "LevelUp")
                        state.Add(Const.ANIMATOR_STATE_TOWN_LEVEL_UP);

                    int rand = UnityEngine.Random.Range(0, state.Count);
                    animator.Play(state[rand]);
                }
            }
        }

        public void OnDragStart_Preview()
        {
            // During a drag the preview camera ignores UI events; OnDragEnd_Preview switches this
            // back.
            EntityPreview entityPreview = mPreviewObj.GetComponentInChildren<EntityPreview>();

            if (entityPreview != null)
            {
                entityPreview.rtsCameraInput.IgnoreUIEvent = true;
            }
        }

        public void OnDragEnd_Preview()
        {
            EntityPreview entityPreview = mPreviewObj.GetComponentInChildren<EntityPreview>();

            if (entityPreview != null)
            {
                entityPreview.rtsCameraInput.IgnoreUIEvent = false;
            }
        }

        public void OnClick_ShowList()
        {
            // Opening moves the list up 500 units over 0.3 s and turns the arrow to 90 degrees;
            // closing moves it down and turns the arrow to -90. The list refreshes only when
            // opening.
            int dir = (bShow) ? -1 : 1;
            
            heroListObj.transform.DOLocalMoveY(heroListObj.transform.localPosition.y + (500 * dir), 0.3f);

            arrowSprite.transform.DORotate(new Vector3(0f, 0f, (90 * dir)), 0f);

            if(!bShow)
            {
                uiHeroList.Refresh();
            }

            bShow = !bShow;
        }

        public void OnClick_HeroSlot(UIHeroView heroView)
        {
            HeroCache hero = Inventory.GetHero(heroView.uid);

            if (hero == null)
                return;

            if (hero.IsMaterialOnly())
            {
                SystemMessageUI.Show(Localization.GetText("재료 영웅은 선택할 수 없습니다."));
                return;
            }

            // Picking the hero already shown is refused with a message.
            if (mHeroCache != null && hero.uid == mHeroCache.uid)
            {
                SystemMessageUI.Show(Localization.GetText("UI_ALREADY_SELECT_HERO"));
                return;
            }

            mHeroCache = hero;
            mHeroId = hero.uid;
            mHeroData = DataManager.GetHeroData(mHeroCache.dataId);

            // An open list is slid closed before the new hero is shown.
            if (bShow)
                OnClick_ShowList();

            SetHeroInfo();
        }

        void Clear()
        {
            // Hides the hero widgets, shows the no-hero label, disables the list button and resets
            // the lock to unlocked.
            if (classSprite)
                classSprite.gameObject.SetActive(false);

            if (classLabel)
                classLabel.gameObject.SetActive(false);

            if (gradeSprite)
                gradeSprite.gameObject.SetActive(false);

            if (raceSprite)
                raceSprite.gameObject.SetActive(false);

            if (raceLabel)
                raceLabel.gameObject.SetActive(false);

            if (isFormationObj)
                isFormationObj.SetActive(false);

            if (isAidFormationObj)
                isAidFormationObj.SetActive(false);

            if (fxSpotlight)
                fxSpotlight.gameObject.SetActive(false);

            if (heroNoneLabel)
                heroNoneLabel.gameObject.SetActive(true);

            if (showButton)
                showButton.enabled = false;

            if (lockSprite)
                lockSprite.spriteName = "icon_unlock";

            mLockUp = false;
        }
    }
}
