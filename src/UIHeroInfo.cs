/*
 * Fills a hero detail panel from a HeroCache: level against its cap, medals, exp, attack type and
 * skill levels. The medal row reuses a pool of icons cloned from a hidden template, so calling
 * Init again for another hero only creates the icons that are still missing. The two button
 * handlers route from this panel to the level-up and skill-up menus, passing along the hero that
 * Init stored.
 */
using UnityEngine;
using System.Collections.Generic;

namespace TalvoVia
{
	public class UIHeroInfo : MonoBehaviour
	{
		public UILabel levelLabel;
		public UILabel medalLabel;
		public UILabel typeLabel;
		
		public UIGrid medalGrid;
		public UIMedalIcon medalIcon;
		public UIProgressBar expProgressBar;
		public UILabel expLabel;
		public UISkillView activeSkillView;
		public UISkillView aidSkillView;



		HeroCache mHeroCache;
		HeroData mHeroData;

		/// <summary>
		/// Pooled medal icons that persist across Init calls. Only the first medal-count entries
		/// are shown for the current hero.
		/// </summary>
		List<UIMedalIcon> mMedalIconList = new List<UIMedalIcon>();

		/// <summary>
		/// 초기화
		/// </summary>
		/// <param name="heroCache"></param>
		public void Init(HeroCache heroCache)
		{
			if (heroCache == null)
				return;

			mHeroCache = heroCache;
			mHeroData = DataManager.GetHeroData(heroCache.dataId);

			// The level cap depends on the hero's grade and on how many medals it already has.
			int maxLevel = DataManager.GetHeroCurrentMaxLevel(mHeroData.grade, heroCache.medal);
			int curLevel = heroCache.level;
			levelLabel.text = string.Format("{0} / {1}", curLevel, maxLevel);

			medalLabel.text = string.Format("{0} / {1}", heroCache.medal, DataManager.GetHeroMedalCount(mHeroData.grade));

			// 경험치
			expLabel.text = string.Format("{0} / {1}", heroCache.expNextLevel, DataManager.GetHeroExpNextLevel(curLevel));

			// 공격형태 및 공격범위
			typeLabel.text = string.Format("{0}\n{1}", mHeroData.isAirUnit ? Localization.GetText("UI_HERO_AIR_UNIT") : Localization.GetText("UI_HERO_GROUND_UNIT"), Localization.GetText(string.Format("UI_{0}_ATTACK", mHeroData.attackRange.ToString().ToUpper())));

			expProgressBar.value = (float) heroCache.expNextLevel / (float)DataManager.GetHeroExpNextLevel(curLevel);

			// The template icon stays hidden, and only clones parented to the grid are shown.
			medalIcon.gameObject.SetActive(false);
			for(int i = 0, count = DataManager.GetHeroMedalCount(mHeroData.grade); i < count; ++i)
			{
				UIMedalIcon medialIconComp;
				if(i >= mMedalIconList.Count)
				{
					GameObject medalIconGo = NGUITools.AddChild(medalGrid.gameObject, medalIcon.gameObject);
					medalIconGo.SetActive(true);

					medialIconComp = medalIconGo.GetComponent<UIMedalIcon>();
					mMedalIconList.Add(medialIconComp);
				}
				else
				{
					medialIconComp = mMedalIconList[i];
					medialIconComp.gameObject.SetActive(true);
				}

				mMedalIconList[i].Init();
			}
			// Icons left over from a hero with more medal slots are hidden rather than destroyed.
			for (int i = DataManager.GetHeroMedalCount(mHeroData.grade); i < mMedalIconList.Count; ++i)
				mMedalIconList[i].gameObject.SetActive(false);
			medalGrid.Reposition();

			// Marks the first heroCache.medal icons as earned. The count is capped at the pool
			// size.
			for (int i = 0; i < heroCache.medal && i < mMedalIconList.Count; ++i)
			{
				mMedalIconList[i].Show();
			}


			// 스킬
			activeSkillView.InitActiveSkill(heroCache.dataId, heroCache.activeSkill.level);
			// The aid skill level comes from the upgrade table entry for the active skill's level,
			// not from the hero itself.
			aidSkillView.InitAidSkill(heroCache.dataId, DataManager.GetHeroSkillUpgradeData(heroCache.activeSkill.level).aidSkillLevel);
			
		}

		public void OnClick_HeroLevelUp()
		{
			if (mHeroCache != null)
			{
				HeroInfoUI heroInfoUI = TopFrameUI.current.GetCurrentMenu<HeroInfoUI>();
				// The spotlight effect is switched off and the current menu is updated with this
				// hero's uid before the level-up menu opens. That menu then receives the shared
				// preview texture and object.
				heroInfoUI.fxSpotlight.SetActive(false);
				TopFrameUI.current.UpdateMenu<HeroInfoUI>(mHeroCache.uid);
				TopFrameUI.current.CreateMenu<HeroLevelUpUI>(mHeroCache, heroInfoUI.previewTexture, heroInfoUI.previewObj);
			}
		}

		public void OnClick_SkillLevelUp()
		{
			if (mHeroCache != null)
			{
				HeroInfoUI heroInfoUI =TopFrameUI.current.GetCurrentMenu<HeroInfoUI>();
				heroInfoUI.fxSpotlight.SetActive(false);
				TopFrameUI.current.UpdateMenu<HeroInfoUI>(mHeroCache.uid);
				TopFrameUI.current.CreateMenu<SkillLevelUpUI>(mHeroCache);
			}
		}

		public void OnClick_PassiveSkillChange()
		{
			SystemMessageUI.Show(Localization.GetText("업데이트 준비 중입니다."));
		}
	}
}
