/*
 * Shows one step of a tomb raid difficulty and its reward box. Init compares the step with the
 * clear step: steps below it count as cleared, the equal step is current, and later steps are
 * locked. Claiming a reward runs in order through OnClick_Reward, a confirmation popup,
 * HeroSlotCheck, GoldCapacityCheck and TombRaidStepRewardRequest, and each check may ask a further
 * confirmation before going on. A successful response sets mIsReward, switches the box to open and
 * shows the chest contents. OnClick_Challenge passes the click to TombRaidUI only in the cases
 * described at that method.
 */
using TalvoVia.C2S;
using UnityEngine;
using Random = UnityEngine.Random;

namespace TalvoVia
{
    public class UITombStepSlot : MonoBehaviour
    {
        public UISprite stepSprite;

        public UISprite decoSprite;
        
        public UISprite clearSprite;

        public UISprite currentSprite;

        public UILabel stepLabel;
        
        public UIButton rewardButton;

        public UISprite boxCloseSprite;
        
        public UISprite boxOpenSprite;
        
        /// <summary>
        /// True once this step's reward has been claimed, either from Init or after a successful
        /// request; it selects the open or closed box.
        /// </summary>
        private bool mIsReward;

        private int mStep;

        private int mClearStep;

        private int mDifficulty;

        private bool isReceve;

        protected void Awake()
        {
            isReceve = false;
        }

        public void Init(int step, int clearStep, int difficulty, bool isReward)
        {
            mStep           = step;
            mClearStep      = clearStep;
            mDifficulty     = difficulty;
            mIsReward       = isReward;

            stepLabel.text = (step + 1).ToString();
            // Example with clearStep 2: steps 0 and 1 show the clear mark, step 2 shows the
            // current mark, and steps 0 to 2 use the first sprite set while steps from 3 up use
            // the second.
            stepSprite.spriteName = (step > clearStep) ? "btn_ruins2" : "btn_ruins1";
            decoSprite.spriteName = (step > clearStep) ? "deco_ruins2" : "deco_ruins1";
            clearSprite.gameObject.SetActive(step < clearStep);
            currentSprite.gameObject.SetActive(step == clearStep);
            ChangeBox();
        }

        private void HeroSlotCheck()
        {
            // Goes straight on when there is room for 3 heroes; otherwise it asks first and
            // continues only on OK.
            if (Inventory.IsEnoughHeroSlotNum(3))
            {
                GoldCapacityCheck();
                return;
            }
            
            PopupMessageBox.Show(string.Empty, Localization.GetText("UI_LOW_HERO_SLOT_NUM_CONFIRM"), eMessageBoxType.OK_CANCEL, delegate () {
                GoldCapacityCheck();
            });
        }

        private void GoldCapacityCheck()
        {
            int gold = Ground.Instance.GetCapacityTotal(eResourceType.Gold);
            // When the stored gold is already at or above the total gold capacity, the claim waits
            // for a confirmation.
            if (Avatar.Instance.gold >= gold)
            {
                PopupMessageBox.Show(string.Empty, Localization.GetText("UI_GET_GOLD_OVER_CAPACITY"), eMessageBoxType.OK_CANCEL, delegate () {
                    TombRaidStepRewardRequest();
                });

                return;
            }

            TombRaidStepRewardRequest();
        }

        private void TombRaidStepRewardRequest()
        {
            var request = new TombRaidStepRewardRequest();
            request.difficulty = mDifficulty;
            request.step = mStep;
            Network.Instance.SendPacketAsync<TombRaidStepRewardRequest, TombRaidStepRewardResponse>
            (
                request
                , ( TombRaidStepRewardRequest req, TombRaidStepRewardResponse response)
                        => {
                            // On failure the box stays as it was, and the claim can be tried
                            // again.
                            if (response.result == true)
                            {
                                mIsReward = true;
                                ChangeBox();

                                string title = Localization.GetText("UI_CLEAR_REWARD");
                                PopupUI.CreateAsync<PopupChestItemBox>(title, response.chestDataId, response.chestContents, response.gold, response.scroll , response.candy, response.gem);
                            }
                        }
            );
        }

        private void ChangeBox()
        {
            // Only steps below the clear step accept clicks and use the first box icon set; the
            // current and later steps use the second set.
            rewardButton.enabled = mStep < mClearStep;

            boxCloseSprite.spriteName = mStep < mClearStep ? "icon_box1" : "icon_box2";
            boxOpenSprite.spriteName = mStep < mClearStep ? "icon_box1_open" : "icon_box2_open";
            
            boxCloseSprite.gameObject.SetActive(!mIsReward);
            boxOpenSprite.gameObject.SetActive(mIsReward);
        }

        public void OnClick_Reward()
        {
            if (isReceve)
            {
                return;
            }
            
            isReceve = true;
            
            // An already-claimed box only shows a notice; an unclaimed one asks for confirmation
            // with the difficulty name and the 1-based step number.
            if (mIsReward)
            {
                SystemMessageUI.Show(Localization.GetText("UI_DONE_TOMBRAID_STEP_REWARD"));
            }
            else
            {
                string title	= string.Empty;
                string content	= Localization.GetTextFormat( "UI_TOMBRAID_STEP_REWARD", Localization.GetText(string.Format("TombRaid{0}", mDifficulty)), (mStep + 1) );
                PopupMessageBox.Show( title, content, eMessageBoxType.OK_CANCEL, delegate()
                {
                    HeroSlotCheck();
                } );   
            }

            isReceve = false;
        }

        public void OnClick_Challenge()
        {
            // Difficulty is 1-based here, so difficulty 1 reads tombRaidData[0].
            int _maxStep = DataManager.tombRaidData[(mDifficulty - 1)].stepDefs.Length;

            // Only the current step passes, unless the clear step has reached the step count. For
            // example, with 5 steps and clearStep 5, every step forwards the click.
            if(mClearStep != mStep && mClearStep < _maxStep)
            {
                return;
            }
            
            var tombRaidUI = UIManager.Instance.GetUI<TombRaidUI>();
            if (tombRaidUI)
            {
                tombRaidUI.OnClick_Challenge();
            }
        }
    }
}
