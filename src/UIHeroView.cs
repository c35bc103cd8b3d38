/*
 * Draws one hero card or slot from whichever source is available: a cached hero, a network packet,
 * static hero data, or a plain unit with a count. Every public Init overload funnels into the
 * private Init(level, heroData), which sets the shared widgets. The cached-hero path also adds the
 * minion, the skills and a revival countdown that runs as a coroutine. Clear blanks every widget
 * so a pooled view can show an empty slot. A click is forwarded through onClickSlot, which the
 * owning list assigns.
 */
using UnityEngine;
using System.Collections;

namespace TalvoVia
{
	public class UIHeroView : MonoBehaviour
	{
		public UITexture thumbnailTexture;
		public UILabel nameLabel;
		public UILabel jobNameLabel;
		public UILabel shortNameLabel;
		public UILabel hpLabel;
		public UILabel attackPowerLabel;
		public UILabel countLabel;

		public UILabel gradeLabel;
		public UILabel levelLabel;
		public UISprite gradeSprite;
		public UISprite levelSprite;
		public UISprite usedSprite;

		public UITexture minionThumbnailTexture;
		public UILabel minionNumLabel;

		public UISprite raceSprite;
		public UISprite raceBackSprite;
		public UILabel raceLabel;
		
		public UISprite roleSprite;
		public UILabel roleLabel;

		public UISkillView activeSkillView;
		public UISkillView aidSkillView;

		public UISprite classSprite;
		public UISprite frameSprite;
		public UISprite heroBgSprite;
		
		public UILabel revivalTimeLabel;
		/// <summary>
		/// Only one countdown runs per view at a time. Each Init(HeroCache) stops the previous one
		/// before starting a new one.
		/// </summary>
		protected Coroutine mRevivalTimerCoroutine;

		public UISprite lockSprite;

		/// <summary>
		/// Supplied by the owning list: checkUsedFunc decides whether usedSprite is shown, and
		/// usedSpriteName picks its sprite.
		/// </summary>
		public System.Func<string, bool> checkUsedFunc;
		public System.Action<UIHeroView> onClickSlot;
		public System.Func<string, string> usedSpriteName;

		public string uid { get; private set; }
		public HeroCache heroCache { get; private set; }

		void Awake()
		{
			UIEventTrigger eventTrigger = base.gameObject.GetComponent<UIEventTrigger>();
			if (eventTrigger == null)
			{
				eventTrigger = base.gameObject.AddComponent<UIEventTrigger>();

				// The click is wired only when this object adds the trigger itself. A trigger that
				// already exists keeps its own handlers.
				EventDelegate.Set(eventTrigger.onClick, new EventDelegate.Callback(OnClickSlot));
			}
		}

		public void Init(PM_Hero _PM_Hero)
		{
			Init(HeroCache.FromPacket(_PM_Hero));
		}

		public void Init(HeroCache heroCache = null)
		{
			if (heroCache == null)
			{
				Clear();
			}

			else
			{
				uid = heroCache.uid;
				this.heroCache = heroCache;

				HeroData heroData = DataManager.GetHeroData(heroCache.dataId);
				// When the data lookup fails, the method returns with uid and heroCache already
				// updated but the widgets still showing the previous hero.
				if (heroData == null)
					return;

				// The shared setup hides the revival label, so the countdown below has to switch
				// it back on afterward.
				Init(heroCache.level, heroData);

				if (heroCache.minion != null)
				{
					SetMinionInfo(heroData, heroCache.minion.count);
				}

				SetSkillView(heroCache.dataId, heroCache.activeSkill);

				if (mRevivalTimerCoroutine != null)
				{
					StopCoroutine(mRevivalTimerCoroutine);
					mRevivalTimerCoroutine = null;
				}

				if (!heroCache.isRevive)
				{
					if (revivalTimeLabel)
						revivalTimeLabel.cachedGameObject.SetActive(true);

					mRevivalTimerCoroutine = StartCoroutine(SetRevivalTime());
				}
			}
		}

		public void Init(PM_HeroMini _PM_HeroMini)
		{
			HeroData heroData = _PM_HeroMini!=null?DataManager.GetHeroData(_PM_HeroMini.dataId):null;

			if(heroData == null)
			{
				Clear();
			}
			else
			{
				uid = _PM_HeroMini.uid;

				Init(_PM_HeroMini.level, heroData);
			}
		}

		/// <summary>
		/// Static data has no skill levels, so both skill views show level 1.
		/// </summary>
		public void Init(HeroData heroData, int level)
		{
			Init(level, heroData);

			if (activeSkillView)
			{
				activeSkillView.InitActiveSkill(heroData.id, 1);
			}

			if (aidSkillView)
			{
				aidSkillView.InitAidSkill(heroData.id, 1);
			}
		}

		void Init(int level, HeroData heroData)
		{
			if (nameLabel)
			{
				nameLabel.text = heroData.fullName;
				UIManager.SetHeroNameLabelColor(nameLabel, heroData);
			}

			if (jobNameLabel)
			{
				jobNameLabel.text = heroData.jobName;
				UIManager.SetHeroNameLabelColor(jobNameLabel, heroData);
			}

			if (shortNameLabel)
			{
				shortNameLabel.text = heroData.shortName;
				UIManager.SetHeroNameLabelColor(shortNameLabel, heroData);
			}

			if (hpLabel)
			{
				// The shown HP and attack are derived from the data's min and max values at the
				// given level.
				int calcHp = Unit.GetCalcStatus(heroData.minHP, heroData.maxHP, level, 200);
				hpLabel.text = calcHp.ToString();
			}

			if (attackPowerLabel)
			{
				int calcAttack = Unit.GetCalcStatus(heroData.minAttack, heroData.maxAttack, level, 200);
				attackPowerLabel.text = calcAttack.ToString();
			}

			if (countLabel)
			{
				countLabel.text = string.Empty;
			}

			if (gradeLabel)
			{
				gradeLabel.text = ((int)heroData.grade).ToString();
			}

			if (gradeSprite && (int)heroData.grade > 0)
			{
				gradeSprite.cachedGameObject.SetActive(true);
				// The grade star strip is 18 pixels wide per grade, so grade 3 gives a width of
				// 54. Grade 0 leaves the sprite as it was, and Clear hides it.
				gradeSprite.width = (int)heroData.grade * 18;
			}

			if (levelLabel)
			{
				levelLabel.text = level.ToString();
			}

			if (levelSprite)
			{
				levelSprite.cachedGameObject.SetActive(true);
			}
			
			if (usedSprite)
			{
				if (checkUsedFunc != null && checkUsedFunc(uid))
				{
					usedSprite.gameObject.SetActive(true);
					if (usedSpriteName != null)
					{
						usedSprite.spriteName = usedSpriteName(uid);
					}
				}
				else
				{
					usedSprite.gameObject.SetActive(false);
				}
			}

			if (raceSprite)
			{
				raceSprite.cachedGameObject.SetActive(true);
				raceSprite.spriteName = string.Format ("simbol_{0}", (int)heroData.race);
				// Race 0 takes its symbol from the player's own race and uses the fixed
				// "box_race4" back.
				if((int)heroData.race == 0)
				{
					raceSprite.spriteName = string.Format("simbol_{0}", (int)Avatar.Instance.race);
				}
			}

			if (raceBackSprite)
			{
				raceBackSprite.cachedGameObject.SetActive(true);
				raceBackSprite.spriteName = string.Format("box_race{0}", (int)heroData.race);
				if((int)heroData.race == 0)
				{
					raceBackSprite.spriteName = string.Format("box_race4");
				}
			}
			
			if (raceLabel)
			{
				raceLabel.text = Localization.GetText("UI_" + heroData.race.ToString().ToUpper());
			}

			if (roleSprite)
			{
				roleSprite.cachedGameObject.SetActive(true);
			}

			if (roleLabel)
			{
				roleLabel.text = Localization.GetText("UI_" + heroData.role.ToString().ToUpper());
			}

			if (classSprite)
			{
				classSprite.transform.parent.gameObject.SetActive(true);
				classSprite.spriteName = string.Format ("icon_class{0}", (int)heroData.role);
			}

			if (frameSprite)
			{
				UIManager.SetHeroFrameSprite(frameSprite, heroData);
			}

			if (heroBgSprite)
			{
				heroBgSprite.spriteName = "bg_hero";
			}

			if (revivalTimeLabel)
			{
				revivalTimeLabel.text = string.Empty;
				revivalTimeLabel.cachedGameObject.SetActive(false);
			}

			if (lockSprite)
			{
				// heroCache is set only by Init(HeroCache) and is not reset by Clear, so the other
				// Init paths read whatever hero that last call stored.
				if (heroCache != null && heroCache.lockUp)
				{
					lockSprite.cachedGameObject.SetActive(true);
				}
				else
				{
					lockSprite.cachedGameObject.SetActive(false);
				}
			}

			if (thumbnailTexture)
			{
				thumbnailTexture.cachedGameObject.SetActive(true);
				Singleton<UIManager>.Instance.SetUnitThumbnail(thumbnailTexture, heroData);
			}
		}

		public void Init(UnitData unitData, int count, HeroData data = null)
		{
			if (countLabel)
			{
				// The count goes through the localization formatter, so a count of 3 shows as
				// "x3".
				countLabel.text = Localization.GetTextFormat("x{0}", count);
			}

			if (frameSprite)
			{
				UIManager.SetHeroFrameSprite(frameSprite, data);
			}

			if (heroBgSprite)
			{
				heroBgSprite.spriteName = "bg_hero";
			}

			if (thumbnailTexture)
			{
				thumbnailTexture.cachedGameObject.SetActive(true);
				Singleton<UIManager>.Instance.SetUnitThumbnail(thumbnailTexture, unitData);
			}
		}

		void SetMinionInfo(HeroData heroData, int minionNum)
		{
			if (minionThumbnailTexture)
			{
				minionThumbnailTexture.cachedGameObject.SetActive(true);
				MinionData minionData = DataManager.GetMinionData(heroData.minionId);
				if (minionData != null)
				{
					Singleton<UIManager>.Instance.SetUnitThumbnail(minionThumbnailTexture, minionData);
				}
			}

			if (minionNumLabel)
			{
				minionNumLabel.text = string.Format("x{0}", minionNum);
			}
		}

		void SetSkillView(string id, PM_ActiveSkill pm_activeSkill)
		{
			if (pm_activeSkill != null)
			{
				if (activeSkillView)
				{
					activeSkillView.InitActiveSkill(id, pm_activeSkill.level);
				}
				if (aidSkillView)
				{
					// The aid skill level is looked up from the active skill's level through the
					// upgrade table.
					aidSkillView.InitAidSkill(id, DataManager.GetHeroSkillUpgradeData(pm_activeSkill.level).aidSkillLevel);
				}
			}
		}
		
		IEnumerator SetRevivalTime()
		{
			if (revivalTimeLabel == null || heroCache == null)
				yield break;

			// WaitForSecondsRealtime ignores Time.timeScale, so the countdown keeps ticking even
			// while game time is paused.
			WaitForSecondsRealtime wait = new WaitForSecondsRealtime(1);
			heroCache.GetRemainRevivalTime();
			while (!heroCache.isRevive)
			{
				float time = heroCache.GetRemainRevivalTime();
				// Splits the remaining seconds into hours, minutes and seconds, so 3725 shows as
				// "01:02:05".
				revivalTimeLabel.text = string.Format("{0:D2}:{1:D2}:{2:D2}", (int)(time / 3600), (int)((time%3600) / 60), (int)((time%3600)%60));
				yield return wait;
			}

			if(heroCache.isRevive)
			{
				revivalTimeLabel.text = string.Empty;
				revivalTimeLabel.cachedGameObject.SetActive(false);
			}
		}

		public void Clear()
		{
			// Clearing uid makes checkUsedFunc and click handlers see an empty slot rather than
			// the hero that was last shown.
			uid = string.Empty;
			
			if (nameLabel)
			{
				nameLabel.text = string.Empty;
			}

			if (jobNameLabel)
			{
				jobNameLabel.text = string.Empty;
			}

			if (shortNameLabel)
			{
				shortNameLabel.text = string.Empty;
			}

			if (hpLabel)
			{
				hpLabel.text = string.Empty;
			}

			if (attackPowerLabel)
			{
				attackPowerLabel.text = string.Empty;
			}

			if (countLabel)
			{
				countLabel.text = string.Empty;
			}

			if (gradeLabel)
			{
				gradeLabel.text = string.Empty;
			}

			if (gradeSprite)
			{
				gradeSprite.cachedGameObject.SetActive(false);
			}

			if (levelLabel)
			{
				levelLabel.text = string.Empty;
			}

			if (levelSprite)
			{
				levelSprite.cachedGameObject.SetActive(false);
			}

			if (usedSprite)
			{
				usedSprite.gameObject.SetActive(false);
			}

			if (thumbnailTexture)
			{
				thumbnailTexture.cachedGameObject.SetActive(false);
			}

			if (minionThumbnailTexture)
			{
				minionThumbnailTexture.cachedGameObject.SetActive(false);
			}

			if (minionNumLabel)
			{
				minionNumLabel.text = string.Empty;
			}

			if (raceSprite)
			{
				raceSprite.cachedGameObject.SetActive(false);
			}

			if (raceBackSprite)
			{
				raceBackSprite.cachedGameObject.SetActive(false);
			}
			
			if (raceLabel)
			{
				raceLabel.text = string.Empty;
			}
			
			if (roleSprite)
			{
				roleSprite.cachedGameObject.SetActive(false);
			}

			if (roleLabel)
			{
				roleLabel.text = string.Empty;
			}
			
			if (classSprite)
			{
				classSprite.transform.parent.gameObject.SetActive(false);
			}

			if (frameSprite)
			{
				// Empty slots fall back to the default frame and background sprites.
				frameSprite.spriteName = "frame_hero0";
			}

			if (heroBgSprite)
			{
				heroBgSprite.spriteName = "bg_hero0";
			}

			if (activeSkillView)
			{
				activeSkillView.Clear();
			}

			if (aidSkillView)
			{
				aidSkillView.Clear();
			}

			if (revivalTimeLabel)
			{
				revivalTimeLabel.text = string.Empty;
				revivalTimeLabel.cachedGameObject.SetActive(false);
			}

			if (lockSprite)
			{
				lockSprite.cachedGameObject.SetActive(false);
			}
		}

		public void OnClickSlot()
		{
			if (onClickSlot != null)
				onClickSlot(this);
		}
	}
}
