/*
 * Shows an aid slot together with the stat that the aid adds to its main hero. Init stores the
 * group and the main and aid positions, clears the lock flag, and then either locks everything
 * when there is no main hero or calls SetHeroInfo. SetHeroInfo computes the main hero's base
 * value, then looks up the aid hero at this formation position. An empty slot shows the add button
 * and a prompt; a filled one shows the hero, its bonus percentage and the extra value it gives.
 * Clicking the slot opens the hero inventory for the aid part.
 */
using UnityEngine;

namespace TalvoVia
{
    public class UIAidHeroView : MonoBehaviour
    {
        public UIHeroView heroVIew;
        public UILabel valueLabel;
        public UILabel addValueLabel;
        public UILabel bonusLabel;

        public GameObject bonusObj;
        public GameObject addObj;
        public GameObject HerolockObj;

        public GameObject skillObj;
        public GameObject skillViewObj;
        public GameObject skillLockObj;

        public UILabel messageLabel;

        private eFormationGroup mGroup;
        private HeroCache mHeroCache;
        private int mainPos;
        private int aidPos;
        private bool bLock;

        /// <summary>
        /// pos is the main hero position and subPos the aid position within the formation group.
        /// </summary>
        public void Init(eFormationGroup group, HeroCache mainHeroCache, int pos, int subPos)
        {
            mGroup = group;
            mHeroCache = mainHeroCache;

            mainPos = pos;
            aidPos = subPos;

            bLock = false;

            if (mHeroCache == null)
            {
                LockAll();
                return;
            }

            SetHeroInfo();
        }

        /// <summary>
        /// The base value is computed only when the hero data and valueLabel both exist. Otherwise
        /// status stays 0, which also makes the extra value below 0.
        /// </summary>
        private void SetHeroInfo()
        {
            string heroUniqueId = Avatar.Instance.GetFormationHeroId(mGroup, mainPos, aidPos);

            HeroData mainHeroData = DataManager.GetHeroData(mHeroCache.dataId);

            int status = 0;

            if(mainHeroData != null && valueLabel)
            {
                // Aid position 1 shows the main hero's HP for its level and any other position its
                // attack. Both use Unit.GetCalcStatus with 200 as the last argument.
                if(aidPos == 1)
                {
                    status = Unit.GetCalcStatus(mainHeroData.minHP, mainHeroData.maxHP, mHeroCache.level, 200);
                }
                else
                {
                    status = Unit.GetCalcStatus(mainHeroData.minAttack, mainHeroData.maxAttack, mHeroCache.level, 200);
                }

                valueLabel.text = status.ToString();
            }

            if (skillLockObj)
            {
                skillLockObj.SetActive(false);
            }

            HeroCache heroCache = Inventory.GetHero(heroUniqueId);

            // No hero is assigned to this aid position, so the slot is shown as empty. The lock
            // flag decides between the add button and the lock object, and between the two
            // messages.
            if(heroCache == null)
            {
                if (addObj)
                {
                    addObj.SetActive(!bLock);
                }

                if (HerolockObj)
                {
                    HerolockObj.SetActive(bLock);
                }

                if (skillObj)
                {
                    skillObj.SetActive(bLock);
                }

                if (bonusObj)
                {
                    bonusObj.SetActive(false);
                }

                if (skillViewObj)
                {
                    skillViewObj.SetActive(false);
                }

                if (heroVIew)
                {
                    heroVIew.Init((HeroCache)null);
                    heroVIew.gameObject.SetActive(false);
                }

                if (addValueLabel)
                {
                    addValueLabel.gameObject.SetActive(false);
                }

                if (messageLabel)
                {
                    messageLabel.gameObject.SetActive(true);
                    if (bLock)
                    {
                        messageLabel.text = Localization.GetText("UI_NEED_HEROTOWN_UPGRADE");
                    }
                    else
                    {
                        messageLabel.text = Localization.GetText("UI_NEED_AID_HERO");
                    }
                }
            }
            else
            {
                // addValue comes from the aid hero's level and is used both as a percentage and as
                // a multiplier of the main hero's value.
                float addValue = DataManager.GetHeroAddValue(heroCache.level);

                if (addObj)
                {
                    addObj.SetActive(false);
                }

                if (HerolockObj)
                {
                    HerolockObj.SetActive(false);
                }

                if (bonusObj)
                {
                    bonusObj.SetActive(true);
                }

                if (bonusLabel)
                {
                    bonusLabel.gameObject.SetActive(true);
                    // P0 formats 1 + addValue as a whole percentage, so addValue 0.25 shows as
                    // 125%, with spacing that follows the current culture.
                    bonusLabel.text = string.Format("{0:P0}", 1 + addValue);
                }

                if (addValueLabel)
                {
                    // The extra value is status times addValue, truncated: 840 and 0.25 give +210.
                    // The label is hidden when the result is 0.
                    int addVal = (int)((float)status * addValue);
                    addValueLabel.gameObject.SetActive((addVal > 0));
                    addValueLabel.text = string.Format("(+{0})", addVal);
                }

                if (skillObj)
                {
                    skillObj.SetActive(true);
                }

                if (skillViewObj)
                {
                    skillViewObj.SetActive(true);
                }

                if (heroVIew)
                {
                    heroVIew.gameObject.SetActive(true);
                    heroVIew.Init(heroCache);
                }

                if (messageLabel)
                {
                    messageLabel.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Used when there is no main hero: lock objects are on, hero and bonus parts are hidden,
        /// and valueLabel shows an activation prompt instead of a number.
        /// </summary>
        private void LockAll()
        {
            if (HerolockObj)
            {
                HerolockObj.SetActive(true);
            }

            if (skillLockObj)
            {
                skillLockObj.SetActive(true);
            }

            if (bonusObj)
            {
                bonusObj.SetActive(false);
            }

            if (addObj)
            {
                addObj.SetActive(false);
            }

            if (addValueLabel)
            {
                addValueLabel.gameObject.SetActive(false);
            }

            if (skillObj)
            {
                skillObj.SetActive(true);
            }

            if (skillViewObj)
            {
                skillViewObj.SetActive(false);
            }

            if (heroVIew)
            {
                heroVIew.Init((HeroCache)null);
                heroVIew.gameObject.SetActive(false);
            }

            if (valueLabel)
            {
                valueLabel.gameObject.SetActive(true);
                valueLabel.text = Localization.GetText("UI_AID_HERO_SET_ACTIVE");
            }

            if (messageLabel)
            {
                messageLabel.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// The popup opens only when this formation's main position holds a hero.
        /// </summary>
        public void Onclick_HeroSlot()
        {
            if (string.IsNullOrEmpty(Avatar.Instance.GetFormationHeroId(mGroup, mainPos)))
            {
                SystemMessageUI.Show(Localization.GetText("UI_NEEDTOMAINHERO"));
                return;
            }
            PopupUI.CreateAsync<PopupHeroInventory>(mGroup, eTeamPart.Aid, mainPos, aidPos);
        }
    }
}
