/*
 * Shows a hero's active skill and its linked aid skill at the current and next upgrade level, with
 * the scroll cost, and sends level-up requests. Init stores the hero and calls SetSkillInfo to
 * fill every label. The click handler checks the level cap, HeroSkillLevelUpRequest checks scrolls
 * and sends the packet, and the response swaps in the server's hero, refills the labels and plays
 * effects. The aid level is read from the active level's upgrade entry.
 */
using UnityEngine;

namespace TalvoVia
{
	public class SkillLevelUpUI : UI
	{
		// Active
        public UISkillView activeSkillView;
        public UILabel currentActSkillLevelLabel;
        public UILabel currentActSkillDescriptionLabel;
        public UILabel nextActSkillLevelLabel;
        public UILabel nextActSkillDescriptionLabel;
        public UILabel actSkillLevelLabel;
        public GameObject actlevelUpEffect;

		// Aid
        public UISkillView aidSkillView;
        public UILabel currentAidSkillLevelLabel;
        public UILabel currentAidSkillDescriptionLabel;
        public UILabel nextAidSkillLevelLabel;
        public UILabel nextAidSkillDescriptionLabel;
        public UILabel aidSkillLevelLabel;
        public UILabel aidNextLevel;
        public GameObject aidlevelUpEffect;


        public UILabel priceLabel;

        public UIButton levelUpButton;

        /// <summary>
        /// Hero being shown; replaced by the server's copy after each successful level-up.
        /// </summary>
        HeroCache mHeroCache;

        ActiveSkillUpgradeInfoData mCurrentSkillUpgradeData;
		ActiveSkillUpgradeInfoData mNextSkillUpgradeData;

        /// <summary>
        /// Aid level before the latest level-up. Zero means not yet recorded, so the first
        /// SetSkillInfo fills it, and the response compares against it to decide on the aid effect.
        /// </summary>
        int currentAidSkillLevel = 0;

        public override void Init(params object[] parms)
		{
            base.Init(parms);

            TopFrameUI.current.SetTitleText(Localization.GetText("UI_SKILLLEVELUP"));
			TopFrameUI.current.SetActiveResources(true, true, false, true, true);

			// The first parameter must be the hero; a null hero leaves the labels unfilled.
			mHeroCache = (HeroCache)parms[0];

			if (mHeroCache == null) return;

			SetSkillInfo();
		}


		void SetSkillInfo()
		{
            // Effects are hidden on every refill, so the response turns them on only after calling
            // this.
            actlevelUpEffect.SetActive(false);
			aidlevelUpEffect.SetActive(false);

            mCurrentSkillUpgradeData = DataManager.GetHeroSkillUpgradeData(mHeroCache.activeSkill.level);
			mNextSkillUpgradeData = DataManager.GetHeroSkillUpgradeData(mHeroCache.activeSkill.level + 1);

			// Active
            activeSkillView.InitActiveSkill(mHeroCache.dataId, mHeroCache.activeSkill.level);
            // Aid
            aidSkillView.InitAidSkill(mHeroCache.dataId, mCurrentSkillUpgradeData.aidSkillLevel);

            // The cap is the number of upgrade entries, so level 10 of 20 entries reads as 10/20.
            actSkillLevelLabel.text = string.Format(Localization.GetText("UI_LEVEL") + " {0}/{1}", 
				mHeroCache.activeSkill.level, 
				DataManager.activeSkillUpgradeInfoData.Length);

            // The aid cap is the aid level of the last upgrade entry.
            aidSkillLevelLabel.text = string.Format(Localization.GetText("UI_LEVEL") + " {0}/{1}", 
				mCurrentSkillUpgradeData.aidSkillLevel,
				DataManager.activeSkillUpgradeInfoData[DataManager.activeSkillUpgradeInfoData.Length - 1].aidSkillLevel);

            currentActSkillLevelLabel.text = string.Format(Localization.GetText("UI_CURRENTLEVEL") + " (Lv.{0})", (int)mHeroCache.activeSkill.level );
            currentActSkillDescriptionLabel.text = mHeroCache.GetActiveSkillDesc();

            currentAidSkillLevelLabel.text = string.Format(Localization.GetText("UI_CURRENTLEVEL") + " (Lv.{0})", (int)mCurrentSkillUpgradeData.aidSkillLevel );
            currentAidSkillDescriptionLabel.text = mHeroCache.GetAidSkillDesc();

            // Clamped to the cap, so at level 20 of 20 it shows 20 rather than 21.
            nextActSkillLevelLabel.text = string.Format(Localization.GetText("UI_NEXTLEVEL") + " (Lv.{0})", (int)Mathf.Min(mHeroCache.activeSkill.level + 1, DataManager.activeSkillUpgradeInfoData.Length));
            nextActSkillDescriptionLabel.text = mHeroCache.GetNextActiveSkillDesc();

            nextAidSkillLevelLabel.text = string.Format(Localization.GetText("UI_NEXTLEVEL") + " (Lv.{0})", (int)mNextSkillUpgradeData.aidSkillLevel );
            nextAidSkillDescriptionLabel.text = mHeroCache.GetNextAidSkillDesc();

			// The next-aid-level hint is hidden once the aid level equals the last entry's.
			aidNextLevel.cachedGameObject.SetActive(!(mCurrentSkillUpgradeData.aidSkillLevel == DataManager.activeSkillUpgradeInfoData[DataManager.activeSkillUpgradeInfoData.Length -1].aidSkillLevel));
			aidNextLevel.text = string.Format(Localization.GetText("UI_NEXT_AID_SKILL_LEVEL"), DataManager.GetNextAidSkillLevelUp(mHeroCache.activeSkill.level, mCurrentSkillUpgradeData.aidSkillLevel));

			// Cost of the current entry with thousands separators, e.g. 12500 shows as 12,500.
			priceLabel.text = mCurrentSkillUpgradeData.cost.ToString("#,##0");

            if (currentAidSkillLevel == 0)
            {
                currentAidSkillLevel = mCurrentSkillUpgradeData.aidSkillLevel;
            }
        }
		public void OnClick_LevelUpButton()
		{
			// A level equal to the entry count is the cap, so no request is sent.
			if (mHeroCache.activeSkill.level == DataManager.activeSkillUpgradeInfoData.Length)
			{
				SystemMessageUI.Show(Localization.GetText("UI_SKILL_LEVEL_MAX"));
				return;
			}
			HeroSkillLevelUpRequest();
		}

		void HeroSkillLevelUpRequest()
		{
			// Too few scrolls for the current cost stops here, with the button still enabled.
			if (!Avatar.Instance.IsEnoughResource(eResourceType.Scroll, mCurrentSkillUpgradeData.cost, true))
			{
				return;
			}
            // Disabled until the response arrives, so a second click cannot send another request.
            levelUpButton.isEnabled = false;

			C2S.HeroSkillLevelUpRequest packet = new C2S.HeroSkillLevelUpRequest();

			packet.uid = mHeroCache.uid;

			Singleton<Network>.Instance.SendPacketAsync<
				C2S.HeroSkillLevelUpRequest,
				C2S.HeroSkillLevelUpResponse>(packet, HeroSkillLevelUpResponse);
		}

		void HeroSkillLevelUpResponse(C2S.HeroSkillLevelUpRequest request,
			C2S.HeroSkillLevelUpResponse response)
		{
            // Re-enabled whether or not the server reports success.
            levelUpButton.isEnabled = true;

			if (response.result)
			{
				Inventory.QuestUpdate("activeLevelUp", 1);

				Avatar.Instance.scroll.value = response.scroll;

				mHeroCache = HeroCache.FromPacket(response.hero);

				Inventory.AddHero(mHeroCache);

				// Must run before the check below, because it loads the new level's entry into
				// mCurrentSkillUpgradeData.
				SetSkillInfo();

                actlevelUpEffect.SetActive(true);

                // The aid effect plays only when the new entry's aid level differs from the stored
                // one, which is then updated.
                if (currentAidSkillLevel != mCurrentSkillUpgradeData.aidSkillLevel)
                {
                    aidlevelUpEffect.SetActive(true);
                    currentAidSkillLevel = mCurrentSkillUpgradeData.aidSkillLevel;
                }

                TopFrameUI.current.UpdateMenu<SkillLevelUpUI>( mHeroCache );
            }
			else
			{
				SystemMessageUI.Show(Localization.GetText("UI_SKILL_LEVELUP_FAILED"));
			}
		}
	}
}
