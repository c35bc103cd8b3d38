/*
 * Runs the campaign screen, where the player picks a chapter and a stage, sees its rewards and key
 * cost, and enters battle. Init only sets up the top frame and sends a data request. The response
 * callback builds stageRewards from the server's star counts, finds the last cleared row, starts
 * the key timer and opens the next playable stage through ChangeCapter. ChangeCapter fills two
 * parallel sets of UIStageProfile objects: the map slots under the active chapter root and the
 * stageSelectGrid. ChangeStage then syncs their toggles, the selection effect, the rewards and the
 * key cost. curCapter, curStage and curStageDataIdx are shared by every handler and must agree,
 * with curStageDataIdx being the DataManager.campaignData row for that chapter and stage.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using TalvoVia.C2S;

namespace TalvoVia
{
    public class CampaignUI : UI
    {
        public UILabel capterLabel;
        public GameObject stagePrefab;
        public GameObject stageMapPrefab;
        /// <summary>
        /// One root per chapter, and only the current one is active. Each child is a map slot whose
        /// place in the child list is its stage number, and its first child holds the stage
        /// profile.
        /// </summary>
        public Transform[] capters;
        public UIButton nextCapterButton;
        public UIButton prevCapterButton;
        public UILabel keyLabel;
        public UILabel maxKeyLabel;
        public UILabel remainChargeTimeLabel;
        public UIGrid stageSelectGrid;
        public UILabel costKeyLabel;
        public Transform stageMapSelectEff;
        /// <summary>
        /// For every slot i, ChangeReward reads index i of the selected row's rewardItemIds and
        /// rewardQuantities and of the stage's three received flags.
        /// </summary>
        public CampaignReward[] campaignRewards;
        [Serializable]
        public class CampaignReward
        {
            public UILabel rewardLabel;
            public UISprite rewardSprite;
            public UISprite rewardBgSprite;
            public UISprite completeSprite;
        }

        /// <summary>
        /// Row in DataManager.campaignData of the selected stage, kept in step with curCapter and
        /// curStage through GetStageDataIndex.
        /// </summary>
        private int curStageDataIdx;
        private int curCapter;
        private int curStage;
        /// <summary>
        /// Keys available now, as worked out by UpdateCampaignKeyTime and capped at 999. It is
        /// compared with the selected row's campaignKey for the cost colour and for the entry
        /// check.
        /// </summary>
        private int currentKey;
        /// <summary>
        /// One entry per star value from the server, in the same order, so it is indexed by
        /// campaign data row rather than by stage number.
        /// </summary>
        private List<StageRewars> stageRewards = new List<StageRewars>();
        /// <summary>
        /// Row of the last cleared stage, or -1 when the first row has no stars.
        /// </summary>
        private int clearStageDataIdx;
        //해당 스테이지 획득 별여부
        public class StageRewars
        {
            public int star;
            /// <summary>
            /// Flag k counts as received when star is above k, so 2 stars give true, true, false.
            /// </summary>
            public bool[] rewards = new bool[3];
        }

        /// <summary>
        /// Only sets up the top frame and asks the server. The stage list is built in the response
        /// callback, so no stage UI exists until the response arrives.
        /// </summary>
        public override void Init(params object[] parms)
        {
            TopFrameUI.current.SetTitleText(Localization.GetText("UI_CAMPAIGN"));
            TopFrameUI.current.SetActiveResources(true, true, false, true, true);
            CampaignDataRequest();
        }

        private void SetCurrentCapterAndStage()
        {
            CampaignData campaignData = DataManager.campaignData[curStageDataIdx];
            curCapter = campaignData.capterIndex;
            curStage = campaignData.stageIndex;
        }

        /// <summary>
        /// Linear scan of the campaign table that returns the first row with this chapter and stage
        /// number, or -1 when there is none.
        /// </summary>
        public static int GetStageDataIndex(int capter, int stage)
        {
            for (int i = 0; i < DataManager.campaignData.Length; i++)
            {
                if (DataManager.campaignData[i].capterIndex == capter && DataManager.campaignData[i].stageIndex == stage)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Counts the chapter's rows; GetStageState and ChangeCapter treat stage numbers 0 to
        /// count-1 as that chapter's stages.
        /// </summary>
        public static int GetStageCount(int capter)
        {
            int stageCount = 0;
            for (int i = 0; i < DataManager.campaignData.Length; i++)
            {
                if (DataManager.campaignData[i].capterIndex == capter)
                {
                    stageCount++;
                }
            }
            return stageCount;
        }

        /// <summary>
        /// stageIdx is a campaign data row, not a stage number. The checks run in order: the
        /// current chapter's last stage is BOSS whatever its clear state, rows up to
        /// clearStageDataIdx are CLEAR, the next row is CHALLENGE_ABLE and the rest are LOCK. With
        /// clearStageDataIdx 4 and a chapter on rows 5 to 9, row 5 is CHALLENGE_ABLE, rows 6 to 8
        /// are LOCK and row 9 is BOSS.
        /// </summary>
        private eCampaignStageState GetStageState(int stageIdx)
        {
            eCampaignStageState state = eCampaignStageState.LOCK;
            int stageCount = GetStageCount(curCapter);
            int lastStageDateIdx = GetStageDataIndex(curCapter, stageCount - 1);
            if (stageIdx == lastStageDateIdx)
            {
                state = eCampaignStageState.BOSS;
            }
            else if (stageIdx <= clearStageDataIdx)
            {
                state = eCampaignStageState.CLEAR;
            }
            else if (stageIdx == clearStageDataIdx + 1)
            {
                state = eCampaignStageState.CHALLENGE_ABLE;
            }

            return state;
        }

        /// <summary>
        /// Rebuilds the screen for curCapter and selects stage setStageNum. curCapter must already
        /// be set, because the data index, the buttons, the label and both profile sets are derived
        /// from it.
        /// </summary>
        private void ChangeCapter(int setStageNum = 0)
        {
            curStage = setStageNum;
            curStageDataIdx = GetStageDataIndex(curCapter, curStage);

            // Next is enabled only while another chapter root exists, and previous only while
            // curCapter is above 0, matching the bounds the click handlers check.
            nextCapterButton.isEnabled = curCapter + 1 < capters.Length;
            nextCapterButton.GetComponent<UISprite>().spriteName = nextCapterButton.isEnabled ? "btn_next" : "btn_next";

            prevCapterButton.isEnabled = curCapter - 1 >= 0;
            prevCapterButton.GetComponent<UISprite>().spriteName = prevCapterButton.isEnabled ? "btn_next" : "btn_next";

            // The name key uses the zero-based chapter index while the label shows it one-based,
            // so chapter 0 reads as chapter 1.
            string capterName = Localization.GetText(string.Format("CAMPAIGN_CAPTER_{0}", curCapter));
            capterLabel.text = Localization.GetTextFormat("UI_CAMPAIGN_CAPTER", curCapter + 1, capterName);

            for (int i = 0; i < capters.Length; i++)
            {
                capters[i].gameObject.SetActive(i == curCapter);
            }

            // Each map slot keeps the profile created the first time, so stageMapPrefab is
            // instantiated at most once per slot across chapter changes.
            for (int i = 0; i < capters[curCapter].childCount; i++)
            {
                Transform stageMapTransform = capters[curCapter].GetChild(i);
                
                GameObject stageProfileObject;
                if (stageMapTransform.childCount > 0)
                {
                    stageProfileObject = stageMapTransform.GetChild(0).gameObject;
                }
                else
                {
                    stageProfileObject = NGUITools.AddChild(stageMapTransform.gameObject,
                        stageMapPrefab);
                }
                
                int stageIndex = GetStageDataIndex(curCapter, i);
                eCampaignStageState state = GetStageState(stageIndex);
                
                UIStageProfile uiStageProfile = stageProfileObject.GetComponent<UIStageProfile>();
                if(uiStageProfile != null)
                    uiStageProfile.Init(curCapter, i, stageRewards[GetStageDataIndex(curCapter, i)].star, state);
            }

            int stageCount = GetStageCount(curCapter);
            // DestroyImmediate lowers childCount at once, and this loop needs that to end. A
            // deferred destroy would leave the count unchanged inside the loop.
            while (stageSelectGrid.transform.childCount > stageCount)
            {
                DestroyImmediate(stageSelectGrid.transform.GetChild(0).gameObject);
            }

            // Existing grid children are reused and missing ones added, so after the trim the grid
            // holds exactly stageCount profiles, one per stage number.
            for (int i = 0; i < stageCount; i++)
            {
                GameObject stageProfileObject;
                if (stageSelectGrid.transform.childCount > i)
                {
                    stageProfileObject = stageSelectGrid.GetChild(i).gameObject;
                }
                else
                {
                    stageProfileObject = NGUITools.AddChild(stageSelectGrid.gameObject,
                        stagePrefab);
                }

                int stageIndex = GetStageDataIndex(curCapter, i);
                eCampaignStageState state = GetStageState(stageIndex);
                UIStageProfile uiStageProfile = stageProfileObject.GetComponent<UIStageProfile>();
                if (uiStageProfile != null)
                    uiStageProfile.Init(curCapter, i, stageRewards[GetStageDataIndex(curCapter, i)].star, state);
            }

            // ChangeStage indexes both profile sets by curStage, so it has to run after both sets
            // are filled above.
            ChangeStage();
            stageSelectGrid.Reposition();
        }

        /// <summary>
        /// Profiles are gathered with GetComponentsInChildren and indexed by curStage, which relies
        /// on their order matching stage numbers. Grid profiles carry their toggle themselves,
        /// while map profiles hold it on a child.
        /// </summary>
        private void ChangeStage()
        {
            UIStageProfile[] mapProfiles = stageSelectGrid.GetComponentsInChildren<UIStageProfile>();
            UIStageProfile[] capterProfiles = capters[curCapter].GetComponentsInChildren<UIStageProfile>();

            mapProfiles[curStage].GetComponent<UIToggle>().value = true;
            capterProfiles[curStage].GetComponentInChildren<UIToggle>().value = true;

            // The selection effect is reparented under the selected map profile and placed 10
            // units above its origin.
            stageMapSelectEff.SetParent(capterProfiles[curStage].transform);
            stageMapSelectEff.localPosition = Vector3.up * 10f;

            ChangeReward();

            for (int i = 0; i < mapProfiles.Length; i++)
            {
                mapProfiles[i].ChangeBackground();
                // Only the selected stage's name is tinted orange; the others are reset to white.
                Color stageNameColor = curStage == i ? new Color(1f, 0.42352942f, 0f) : Color.white;
                mapProfiles[i].stageNameLabel.color = stageNameColor;
            }

            // Shows the entry cost as a negative amount, for example -6 for a cost of 6, in red
            // when currentKey is below it.
            costKeyLabel.text = "-" + DataManager.campaignData[curStageDataIdx].campaignKey;
            costKeyLabel.color = currentKey < DataManager.campaignData[curStageDataIdx].campaignKey ? Color.red : Color.white;
        }

        /// <summary>
        /// Fills each reward slot from the selected campaign row. A slot whose stage flag is set
        /// shows the complete sprite and the other box background.
        /// </summary>
        private void ChangeReward()
        {
            for (int i = 0; i < campaignRewards.Length; i++)
            {
                string itemId = DataManager.campaignData[curStageDataIdx].rewardItemIds[i];
                ItemData itemData = DataManager.GetItemData(itemId);
                campaignRewards[i].rewardSprite.spriteName = itemData.iconSpriteName;
                campaignRewards[i].rewardLabel.text = DataManager.campaignData[curStageDataIdx].rewardQuantities[i].ToString();

                var isReceived = stageRewards[curStageDataIdx].rewards[i];
                campaignRewards[i].completeSprite.gameObject.SetActive(isReceived);
                campaignRewards[i].rewardBgSprite.spriteName = isReceived ? "box_item2" : "box_item1";
            }
        }

        /// <summary>
        /// Refreshes the key count and recharge countdown once a second until keys reach the
        /// level's maximum. Time since keyUsedTime is split into whole charges of 360 and a
        /// remainder: for 1000 elapsed, 2 keys are charged and 80 remain, shown as 1:20. With 5
        /// keys and a maximum of 6 that is full, so only 1 key is added, the timer shows --:-- and
        /// the loop ends after one more wait.
        /// </summary>
        private IEnumerator UpdateCampaignKeyTime()
        {
            // Player data has one row per level, so level 1 reads row 0.
            int maxKey = DataManager.playerData[Avatar.Instance.level - 1].maxCampaignKey;
            int chargeTime = 360;
            bool isFull;

            do
            {
                int remainKey = Avatar.Instance.key;

                DateTime usedKeyTime = Avatar.Instance.keyUsedTime;
                float elapsedTime = GameTime.GetElapsedTime(usedKeyTime);
                int chargedKey = (int) (elapsedTime / chargeTime);
                float remainChargeTime = elapsedTime % chargeTime;
                remainChargeTime = chargeTime - remainChargeTime;

                isFull = remainKey + chargedKey >= maxKey;
                chargedKey = isFull ? maxKey - remainKey : chargedKey;
                // When stored keys already exceed the maximum, maxKey - remainKey is negative.
                // Clamping it to 0 keeps the stored count instead of lowering it.
                chargedKey = chargedKey > 0 ? chargedKey : 0;

                currentKey = remainKey + chargedKey;
                // The display is capped at 999, the same limit OnClick_KeyButton uses to refuse a
                // purchase.
                currentKey = 999 > currentKey ? currentKey : 999;

                maxKeyLabel.text = "/" + maxKey.ToString();
                keyLabel.text = currentKey.ToString();
                keyLabel.color = isFull ? new Color(0.4f, 1.0133333f, 1f) : Color.white;
                remainChargeTimeLabel.text = isFull ? "--:--" : string.Format("{0}:{1:D2}", (int)(remainChargeTime / 60), (int)(remainChargeTime % 60));
                // Re-evaluated every tick because the cost colour depends on keys that recharge
                // over time.
                costKeyLabel.color = currentKey < DataManager.campaignData[curStageDataIdx].campaignKey ? Color.red : Color.white;

                // A real-time wait keeps the countdown running when Time.timeScale is changed.
                yield return new WaitForSecondsRealtime(1f);

            } while (!isFull);
        }

        /// <summary>
        /// Sets up all campaign state in the callback, in a fixed order: stage rewards, last
        /// cleared row, key timer, current stage, then the UI.
        /// </summary>
        private void CampaignDataRequest()
        {
            C2S.CampaignDataRequest request = new C2S.CampaignDataRequest();

            Singleton<Network>.Instance.SendPacketAsync<C2S.CampaignDataRequest, CampaignDataResponse>(request,
                (C2S.CampaignDataRequest _request, CampaignDataResponse response) =>
                {
                    Inventory.QuestUpdate("playCampaign");

                    for (int i = 0; i < response.campaignStars.Length; i++)
                    {
                        StageRewars stageRewards = new StageRewars();
                        stageRewards.star = response.campaignStars[i];

                        for (int k = 0; k < stageRewards.rewards.Length; k++)
                        {
                            stageRewards.rewards[k] = stageRewards.star > k;
                        }

                        this.stageRewards.Add(stageRewards);
                    }
                    // 마지막으로 클리어한 스테이지 데이터 인덱스
                    clearStageDataIdx = DataManager.campaignData.Length - 1;
                    // The first row with zero stars ends the cleared run, so stars 3, 2, 0, 0 give
                    // clearStageDataIdx 1. If no row has zero stars the default of the last row
                    // stands, and a zero in the first row gives -1.
                    for (int i = 0; i < response.campaignStars.Length; i++)
                    {
                        if (response.campaignStars[i] == 0)
                        {
                            clearStageDataIdx = i - 1;
                            break;
                        }
                    }

                    // Stops any timer from an earlier response so that only one coroutine writes
                    // the key labels.
                    StopAllCoroutines();
                    StartCoroutine(UpdateCampaignKeyTime());

                    // 현재 접근할 수 있는 챕터, 스테이지 정보 업데이트
                    curStageDataIdx = clearStageDataIdx + 1;
                    // The stage after the last cleared one is opened. When every stage is cleared
                    // that row would be one past the table, so it is clamped to the last row.
                    if (curStageDataIdx >= DataManager.campaignData.Length)
                    {
                        curStageDataIdx = DataManager.campaignData.Length - 1;
                    }

                    // Chapter and stage are derived from the row first, because ChangeCapter takes
                    // curStage to reselect that same stage.
                    SetCurrentCapterAndStage();

                    // UI 업데이트
                    ChangeCapter(curStage);
                });
        }
        
        #region Button_Callback
        /// <summary>
        /// Moves to the next chapter if one exists; ChangeCapter(0) then selects its first stage
        /// and recomputes curStageDataIdx.
        /// </summary>
        public void OnClick_NextCapter()
        {
            if (curCapter + 1 < capters.Length)
            {
                curCapter++;
                curStageDataIdx = GetStageDataIndex(curCapter, curStage);
                ChangeCapter(0);
            }
        }

        public void OnClick_PrevCapter()
        {
            if (curCapter - 1 >= 0)
            {
                curCapter--;
                curStageDataIdx = GetStageDataIndex(curCapter, curStage);
                ChangeCapter(0);
            }
        }

        /// <summary>
        /// Toggle handler for the grid. UIToggle.current is the toggle that changed, and off events
        /// are ignored. The grid toggle's position gives the stage number, which is mirrored onto
        /// the map toggle before ChangeStage refreshes the rest.
        /// </summary>
        public void OnClick_StageSelect()
        {
            if (UIToggle.current.value)
            {
                UIStageProfile[] mapProfiles = stageSelectGrid.GetComponentsInChildren<UIStageProfile>();
                UIStageProfile[] capterProfiles = capters[curCapter].GetComponentsInChildren<UIStageProfile>();

                // The loop bound is the chapter's slot count and both arrays are indexed with it,
                // so both sets need at least that many active profiles.
                for (int i = 0; i < capters[curCapter].childCount; i++)
                {
                    UIToggle stageToggle = mapProfiles[i].GetComponent<UIToggle>();
                    UIToggle capterToggle = capterProfiles[i].GetComponentInChildren<UIToggle>();

                    if (UIToggle.current == stageToggle)
                    {
                        capterToggle.value = true;
                        curStage = i;
                        curStageDataIdx = GetStageDataIndex(curCapter, curStage);
                        break;
                    }
                }

                ChangeStage();
            }
        }

        /// <summary>
        /// Mirror of OnClick_StageSelect for map toggles: it finds the clicked map toggle and turns
        /// on the grid toggle at the same stage number.
        /// </summary>
        public void OnClick_StageMapSelect()
        {
            if (UIToggle.current.value)
            {
                UIStageProfile[] mapProfiles = stageSelectGrid.GetComponentsInChildren<UIStageProfile>();
                UIStageProfile[] capterProfiles = capters[curCapter].GetComponentsInChildren<UIStageProfile>();

                for (int i = 0; i < capters[curCapter].childCount; i++)
                {
                    UIToggle stageToggle = mapProfiles[i].GetComponent<UIToggle>();
                    UIToggle capterToggle = capterProfiles[i].GetComponentInChildren<UIToggle>();

                    if (UIToggle.current == capterToggle)
                    {
                        stageToggle.value = true;
                        curStage = i;
                        curStageDataIdx = GetStageDataIndex(curCapter, curStage);
                        break;
                    }
                }

                ChangeStage();
            }
        }

        /// <summary>
        /// Offers 20 keys for 10 gems and refuses at 999 stored keys. If the gem check passes, a
        /// confirmation popup sends the purchase, and on success the server's key count, key time
        /// and gem balance are copied to the avatar.
        /// </summary>
        public void OnClick_KeyButton()
        {
            eResourceType resourceType = eResourceType.Gem;
            int price = 10;
            int buyKey = 20;
			
			if(Avatar.Instance.key >= 999)
			{
				SystemMessageUI.Show(Localization.GetText("UI_CANT_BUY"));
				return;
			}

			if (Avatar.Instance.IsEnoughResource(resourceType, price, true)) 
			{
				PopupMessageBox.Show(string.Empty, Localization.GetTextFormat("UI_CAMPAIGN_KEY_BUY", price, buyKey), eMessageBoxType.OK_CANCEL, () =>
				{
                    CampaignKeyUpdateRequest keyUpdateRequest = new CampaignKeyUpdateRequest();
                    keyUpdateRequest.isReset = false;
                    keyUpdateRequest.key = buyKey;
                    keyUpdateRequest.price = price;
                    
                    Singleton<Network>.Instance.SendPacketAsync<CampaignKeyUpdateRequest, CampaignKeyUpdateResponse>(
                        keyUpdateRequest, (_request, response) =>
                        {
                            if (response.result)
                            {
                                Avatar.Instance.key = response.key;
                                Avatar.Instance.keyUsedTime = response.keyUsedTime;

                                // Gems are overwritten only for a paid, non-reset update, which is
                                // what this request sends.
                                if (!_request.isReset && _request.price > 0)
                                {
                                    Avatar.Instance.gem.value = response.gem;
                                }
                                // The cost colour uses currentKey as last computed by
                                // UpdateCampaignKeyTime, not the count just received.
                                keyLabel.text = Avatar.Instance.GetCurrentKey().ToString();
                                costKeyLabel.color = currentKey < DataManager.campaignData[curStageDataIdx].campaignKey ? Color.red : Color.white;
                            }
                        });
                });
            }
        }

        /// <summary>
        /// Checks run in order. A formation without a main hero opens the formation screen. Too few
        /// keys shows a message. When Inventory.IsEnoughHeroSlotNum(3) fails, the player must
        /// confirm before CampaignBattleStart runs.
        /// </summary>
        public void OnClick_EnterButton()
        {
            if(Avatar.Instance.GetFormationMainHeroIds(eFormationGroup.CampaignAndPlayerBattle, true).Length == 0)
            {
                SystemMessageUI.Show(Localization.GetText("UI_BATTLE_HERO_FORMATION_ZERO"));
                TopFrameUI.Create<HeroFormationUI>(eFormationGroup.CampaignAndPlayerBattle);
                return;
            }
            
            if (currentKey < DataManager.campaignData[curStageDataIdx].campaignKey)
            {
                SystemMessageUI.Show(Localization.GetText("UI_INSUFFICIENT_CAMPAIGN_KEY"));
            }
            else
            {
                if (!Inventory.IsEnoughHeroSlotNum(3))
                {
                    PopupMessageBox.Show(string.Empty, Localization.GetText("UI_LOW_HERO_SLOT_NUM_CONFIRM"), eMessageBoxType.OK_CANCEL, CampaignBattleStart);
                }
                else
                {
                    CampaignBattleStart();
                }
            }
        }

        /// <summary>
        /// The battle mode is set in the callback given to TownMain.Leave, using the stage id read
        /// beforehand from the selected row.
        /// </summary>
        private void CampaignBattleStart()
        {
            TopFrameUI.current.CloseCurrentMenu();
            string stageDataId = DataManager.campaignData[curStageDataIdx].id;
            TownMain.Instance.Leave(() => Singleton<GameMain>.Instance.SetMode(eGameMode.Battle, eBattleMode.Campaign, stageDataId));
        }
        #endregion
    }
}
