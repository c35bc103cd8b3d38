/*
 * Shows one aid slot beside a main hero in a formation. Init stores the formation group, the
 * positions and the lock flag, sets the title text and icon from the aid position, and passes its
 * mainHero argument to SetInfo. A null hero falls through to Clear, which shows locked or
 * empty-slot texts depending on the lock flag. The add button opens the hero inventory popup for
 * the aid part once the main slot holds a hero.
 */
using UnityEngine;

namespace TalvoVia
{
    public class UIAidHeroInfo : MonoBehaviour
    {
        public UIHeroView aidHeroView;
        public GameObject addObj;
        public UILabel titleLabel;
        public UILabel titleSubLabel;
        public UILabel infoLabel;
        public UISprite titleSprite;
        public GameObject lockObj;

        private bool bShow = false;
        private bool isShowChanging = false;
        private bool bLock;
        protected int mMainHeroPos;
        protected int mAidHeroPos;
        protected eFormationGroup mFormationGroup;

        /// <summary>
        /// slotLock defaults to true, so callers that omit it get the locked texts and the lock
        /// object when the hero is null.
        /// </summary>
        public void Init(eFormationGroup group, HeroCache mainHero, int mainHeroPos, int aidHeroPos, bool slotLock = true)
        {
            mFormationGroup = group;
            mMainHeroPos = mainHeroPos;
            mAidHeroPos = aidHeroPos;
            bLock = slotLock;

            if (titleLabel)
            {
                // Aid position 1 or lower gets the health title and any higher position the attack
                // title; the icon below follows the same rule.
                if (mAidHeroPos - 1 < 1)
                {
                    titleLabel.text = Localization.GetText("UI_SUPPORT_HEALTH");
                }
                else
                {
                    titleLabel.text = Localization.GetText("UI_SUPPORT_ATTACK");
                }
            }

            if (titleSprite)
            {
                if (mAidHeroPos - 1 < 1)
                {
                    titleSprite.spriteName = "icon_strength";
                }
                else
                {
                    titleSprite.spriteName = "icon_power";
                }
            }

            SetInfo(mainHero);
        }

        /// <summary>
        /// Every view field is optional and checked before use. A hero fills the hero view and
        /// hides the subtitle, add and lock objects that Clear turns on.
        /// </summary>
        public void SetInfo(HeroCache heroCache)
        {
            if (heroCache == null)
            {
                Clear();
                return;
            }

            if (aidHeroView)
            {
                aidHeroView.Init(heroCache);
            }

            if (titleSubLabel)
            {
                titleSubLabel.cachedGameObject.SetActive(false);
            }

            if (addObj)
            {
                addObj.SetActive(false);
            }

            if (lockObj)
            {
                lockObj.SetActive(false);
            }
        }

        /// <summary>
        /// bLock picks between the locked texts and the need-hero texts, and shows either the lock
        /// object or the add button, never both.
        /// </summary>
        public void Clear()
        {
            if (aidHeroView)
            {
                aidHeroView.Init((HeroCache)null);
            }

            if (titleSubLabel)
            {
                titleSubLabel.cachedGameObject.SetActive(true);
                if (bLock)
                {
                    titleSubLabel.text = Localization.GetText("UI_SLOT_LOCK");
                }
                else
                {
                    titleSubLabel.text = Localization.GetText("UI_NEED_AID_HERO");
                }
            }

            if (infoLabel)
            {
                if (bLock)
                {
                    infoLabel.text = Localization.GetText("UI_NEED_HEROTOWN_UPGRADE");
                }
                else
                {
                    infoLabel.text = Localization.GetText("UI_NEED_AID_HERO_MESSAGE");
                }
            }

            if (addObj)
            {
                addObj.SetActive(!bLock);
            }

            if (lockObj)
            {
                lockObj.SetActive(bLock);
            }
        }

        public void OnClick_AddButton()
        {
            if (isShowChanging)
            {
                return;
            }

            // An aid hero can be chosen only once this formation's main position holds a hero;
            // otherwise a message is shown and no popup opens.
            if (string.IsNullOrEmpty(Avatar.Instance.GetFormationHeroId(mFormationGroup, mMainHeroPos)))
            {
                SystemMessageUI.Show(Localization.GetText("UI_NEEDTOMAINHERO"));
                return;
            }

            PopupUI.CreateAsync<PopupHeroInventory>(mFormationGroup, eTeamPart.Aid, mMainHeroPos, mAidHeroPos);
        }
    }
}
