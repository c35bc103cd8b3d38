/*
 * Runs the hero level-up screen, where the player picks heroes to consume as material for a target
 * hero. Init caches the target and builds a filtered pool of material candidates. Clicks on single
 * heroes or auto-select add up pending experience (materialExp) and pending medals
 * (materialMedal), and SetHeroInfo redraws the labels, bar and medal icons as a preview.
 * OnClick_LevelUp may show confirmation popups, then sends the selected uids to the server. The
 * response copies the server's level, experience and medal values into the cached hero and removes
 * the consumed heroes.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

namespace TalvoVia
{
	public class HeroLevelUpUI : UI
	{
		/// <summary>
		/// Top level used for level checks and as the level range for Unit.GetCalcStatus stat
		/// interpolation.
		/// </summary>
		private const int HERO_LEVEL_LIMIT = 200;
		/// <summary>
		/// Most material heroes that can be selected in one request.
		/// </summary>
		private const int MATERIAL_SELECT_MAX = 50;

		public UILabel levelLabel;
		public UILabel expLabel;
		public UIProgressBar uiProgressBar;
		public UILabel medalLabel;
		public UIGrid medalGrid;
		public UIMedalIcon medalIcon;
		public UILabel afterHealthLaebl;
		public UILabel addHealthLaebl;
		public UILabel afterAttackLabel;
		public UILabel addAttackLabel;
		public UILabel selectCountLabel;
		public UITexture previewTexture;
		public UIHeroView heroView;
		public UIButton levelUpButton;
		public GameObject levelUpEffect;
		public UISprite gradeSptite;
		public GameObject isFormationObj;
		public GameObject isAidFormationObj;
		public UIHeroList uiHeroList;

		private HeroCache mHeroCache;
		private HeroData mHeroData;
		/// <summary>
		/// Experience from the currently selected materials, not yet applied to the hero.
		/// </summary>
		private int materialExp;
		/// <summary>
		/// Medals the selection would add; it is raised only while owned plus pending stays below
		/// medalMax.
		/// </summary>
		private int materialMedal;
		/// <summary>
		/// Level cap for the current medal count. SetHeroInfo can raise it to the cap for the
		/// previewed medal count.
		/// </summary>
		private int levelMax;
		private int medalMax;
		private int expNextLevel;
		private GameObject mPreviewObj;

		private List<UIMedalIcon> mMedalIconList = new List<UIMedalIcon>();
		private List<HeroCache> heroMaterialList = new List<HeroCache>();
		private List<HeroCache> selectHeroList = new List<HeroCache>();

		private void Awake()
		{
			levelUpEffect.SetActive(false);
		}

		/// <summary>
		/// Registers the list callbacks and keeps only heroes that are unlocked, are not the
		/// target, are in no formation and are not lock heroes.
		/// </summary>
		private void SetHeroList()
		{
			heroMaterialList.Clear();

			uiHeroList.sortComparison = HeroSortComparison;
			uiHeroList.checkUsedFunc = CheckSelectHero;
			uiHeroList.onClickSlot = OnClick_SelectHero;

			for (int i = 0; i < Inventory.heroCaches.Count; i++)
			{
				string uid = Inventory.heroCaches[i].uid;
				if (!Inventory.heroCaches[i].lockUp && uid != mHeroCache.uid && !Avatar.Instance.IsAnyFormationMember(uid) && !Avatar.Instance.IsLockHero(uid))
				{
					heroMaterialList.Add(Inventory.heroCaches[i]);
				}
			}
		}

		/// <summary>
		/// Expects the target HeroCache, the source preview UITexture and the preview GameObject.
		/// With fewer than three parameters, only the title and resource bar are set.
		/// </summary>
		public override void Init(params object[] parms)
		{
			TopFrameUI.current.SetTitleText(Localization.GetText("UI_HERO_LEVELUP"));
			TopFrameUI.current.SetActiveResources(true, true, false, true, true);

			if (parms.Length < 3)
				return;

			mHeroCache = (HeroCache)parms[0];
			UITexture sourceTexture = (UITexture)parms[1];
			mPreviewObj = (GameObject)parms[2];

			previewTexture.mainTexture = sourceTexture.mainTexture;
			mHeroData = DataManager.GetHeroData(mHeroCache.dataId);

			medalIcon.gameObject.SetActive(false);
			levelUpEffect.SetActive(false);

			int medalCount = DataManager.GetHeroMedalCount(mHeroData.grade);
			// Reuses pooled medal icons and clones the hidden template under the grid only when
			// the pool is too small. Icons beyond this grade's count are then deactivated.
			for (int i = 0; i < medalCount; i++)
			{
				UIMedalIcon icon;
				if (i >= mMedalIconList.Count)
				{
					GameObject iconObj = NGUITools.AddChild(medalGrid.gameObject, medalIcon.gameObject);
					iconObj.SetActive(true);
					icon = iconObj.GetComponent<UIMedalIcon>();
					mMedalIconList.Add(icon);
				}
				else
				{
					icon = mMedalIconList[i];
					icon.gameObject.SetActive(true);
				}
				icon.Init();
			}
			for (int i = medalCount; i < mMedalIconList.Count; i++)
				mMedalIconList[i].gameObject.SetActive(false);
			medalGrid.Reposition();

			// Order matters: the candidate pool must exist before ClearMaterialHero hands it to
			// uiHeroList, and mHeroData must be set before SetHeroInfo.
			SetHeroList();
			ClearMaterialHero();
			SetHeroInfo();
		}

		/// <summary>
		/// Puts material-only heroes ahead of the rest; within the same group, HeroCache.CompareTo
		/// decides.
		/// </summary>
		private int HeroSortComparison(HeroCache x, HeroCache y)
		{
			HeroData[] datas = new HeroData[] { DataManager.GetHeroData(x.dataId), DataManager.GetHeroData(y.dataId) };
			bool[] materialOnly = new bool[] { datas[0].IsMaterialOnly(), datas[1].IsMaterialOnly() };

			if (!materialOnly[0] && materialOnly[1])
				return 1;
			if (materialOnly[0] && !materialOnly[1])
				return -1;

			return x.CompareTo(y);
		}

		public void SetHeroInfo()
		{
			levelMax = DataManager.GetHeroCurrentMaxLevel(mHeroData.grade, mHeroCache.medal);
			medalMax = DataManager.GetHeroMedalCount(mHeroData.grade);
			expNextLevel = DataManager.GetHeroExpNextLevel(mHeroCache.level);

			levelLabel.text = string.Format(Localization.GetText("UI_LEVEL") + " {0} / {1}", mHeroCache.level, levelMax);
			expLabel.text = string.Format("{0} / {1}", mHeroCache.expNextLevel, expNextLevel);
			medalLabel.text = string.Format("{0} / {1}", mHeroCache.medal, medalMax);
			// The grade sprite tiles once per grade step, e.g. grade 3 gives 126 px.
			gradeSptite.width = 42 * (int)mHeroData.grade;
			selectCountLabel.text = string.Empty;

			afterAttackLabel.text = Unit.GetCalcStatus(mHeroData.minAttack, mHeroData.maxAttack, mHeroCache.level, HERO_LEVEL_LIMIT).ToString();
			addAttackLabel.text = string.Empty;
			afterHealthLaebl.text = Unit.GetCalcStatus(mHeroData.minHP, mHeroData.maxHP, mHeroCache.level, HERO_LEVEL_LIMIT).ToString();
			addHealthLaebl.text = string.Empty;

			heroView.Init(mHeroCache);
			isFormationObj.SetActive(Avatar.Instance.IsAnyFormationMainMember(mHeroCache.uid));
			isAidFormationObj.SetActive(Avatar.Instance.IsAnyFormationAidMember(mHeroCache.uid));

			// The bar includes pending material experience, so the value can pass 1 when the
			// selection overflows this level.
			uiProgressBar.value = (float)(mHeroCache.expNextLevel + materialExp) / (float)expNextLevel;

			for (int i = 0; i < mHeroCache.medal && i < medalMax; i++)
			{
				mMedalIconList[i].Show();
			}
			// Owned icons were shown above; this hides the slots past owned plus pending. The
			// pending slots are left for ShowPingPong below.
			for (int i = mHeroCache.medal + materialMedal; i < medalMax; i++)
			{
				mMedalIconList[i].Hide();
			}

			// With nothing selected, the plain values set above stay on screen.
			if (selectHeroList.Count == 0)
				return;

			int nextLevel = GetHeroLevel(materialExp);
			selectCountLabel.text = string.Format(Localization.GetText("UI_LEVELUPSELECTCOUNT"), selectHeroList.Count, MATERIAL_SELECT_MAX);
			levelLabel.text = string.Format(Localization.GetText("UI_LEVEL") + " {0} / {1} [9cff00](+{2})[-]", nextLevel, levelMax, nextLevel - mHeroCache.level);
			expLabel.text = string.Format("{0} / {1} [9cff00](+{2})[-]", mHeroCache.expNextLevel + materialExp, expNextLevel, materialExp);

			// Stat gains are shown only when the preview reaches a new level.
			if (mHeroCache.level != nextLevel)
			{
				int currentAttack = Unit.GetCalcStatus(mHeroData.minAttack, mHeroData.maxAttack, mHeroCache.level, HERO_LEVEL_LIMIT);
				int nextAttack = Unit.GetCalcStatus(mHeroData.minAttack, mHeroData.maxAttack, nextLevel, HERO_LEVEL_LIMIT);
				afterAttackLabel.text = nextAttack.ToString();
				addAttackLabel.text = string.Format("(+{0})", (nextAttack - currentAttack).ToString());

				int currentHealth = Unit.GetCalcStatus(mHeroData.minHP, mHeroData.maxHP, mHeroCache.level, HERO_LEVEL_LIMIT);
				int nextHealth = Unit.GetCalcStatus(mHeroData.minHP, mHeroData.maxHP, nextLevel, HERO_LEVEL_LIMIT);
				afterHealthLaebl.text = nextHealth.ToString();
				addHealthLaebl.text = string.Format("(+{0})", (nextHealth - currentHealth).ToString());
			}

			if (mHeroCache.medal < medalMax && materialMedal != 0)
			{
				int nextMedal = Mathf.Min(mHeroCache.medal + materialMedal, medalMax);
				medalLabel.text = string.Format("{0} / {1} [9cff00](+{2})[-]", nextMedal, medalMax, materialMedal);

				for (int i = mHeroCache.medal; i < nextMedal; i++)
				{
					mMedalIconList[i].ShowPingPong();
				}

				// Pending medals raise the cap, so the level label is rebuilt with the cap for the
				// previewed medal count.
				levelMax = DataManager.GetHeroCurrentMaxLevel(mHeroData.grade, nextMedal);
				levelLabel.text = string.Format(Localization.GetText("UI_LEVEL") + " {0} / {1} [9cff00](+{2})[-]", nextLevel, levelMax, nextLevel - mHeroCache.level);
			}
		}

		private void OnClick_SelectHero(UIHeroView heroView)
		{
			HeroCache heroCache = Inventory.GetHero(heroView.uid);
			if (heroCache == null)
				return;

			HeroData heroData = DataManager.GetHeroData(heroCache.dataId);
			if (heroData == null)
				return;

			// At the current cap, only a copy of the same hero or a Medal-role hero can still be
			// picked, since those add medals that raise the cap.
			if (mHeroCache.level == HERO_LEVEL_LIMIT || (mHeroCache.level == levelMax && mHeroData.id != heroData.id && heroData.role != eHeroRole.Medal))
			{
				SystemMessageUI.Show(Localization.GetText("UI_HERO_LEVEL_MAX"));
				return;
			}

			// A click toggles selection: a hero that is already selected is removed and its
			// experience and medal contribution are taken back.
			if (CheckSelectHero(heroView.uid))
			{
				materialExp -= DataManager.GetHeroMaterialExp(heroData, heroCache.expTotal);
				if (mHeroCache.dataId == heroData.id || heroData.role == eHeroRole.Medal)
				{
					materialMedal--;
				}
				selectHeroList.Remove(heroCache);
			}
			else
			{
				if (selectHeroList.Count >= MATERIAL_SELECT_MAX)
				{
					SystemMessageUI.Show(Localization.GetText("UI_HERO_LEVELUP_SELECT_MAX"));
					return;
				}

				materialExp += DataManager.GetHeroMaterialExp(heroData, heroCache.expTotal);
				if (mHeroCache.dataId == heroData.id || heroData.role == eHeroRole.Medal)
				{
					if (mHeroCache.medal + materialMedal < medalMax)
						materialMedal++;
				}
				selectHeroList.Add(heroCache);
			}

			heroView.Init(heroCache);
			SetHeroInfo();
		}

		public void OnClick_LevelUp()
		{
			if (selectHeroList.Count < 1)
			{
				SystemMessageUI.Show(Localization.GetText("UI_NOT_ENOUGH_MATERIAL_HERO"));
				return;
			}

			// If the projected level reaches the cap, the player confirms the overflow before the
			// rank check runs.
			int nextLevel = GetHeroLevel(materialExp);
			if (nextLevel >= levelMax)
			{
				PopupMessageBox.Show(string.Empty, Localization.GetText("UI_HERO_EXP_OVER"), eMessageBoxType.OK_CANCEL, () =>
				{
					SelectHHeroCheckRank();
				});
			}
			else
			{
				SelectHHeroCheckRank();
			}
		}

		/// <summary>
		/// Asks for a second confirmation when any selected material is Epic grade or higher, and
		/// sends the request only after OK.
		/// </summary>
		private void SelectHHeroCheckRank()
		{
			eHeroGrade grade = eHeroGrade.Epic;
			if (CheckSelectHeroRank(grade))
			{
				PopupMessageBox.Show(string.Empty, Localization.GetTextFormat("UI_INCLUDE_RANK", new object[] { (int)grade }), eMessageBoxType.OK_CANCEL, () =>
				{
					HeroGainExpRequest();
				});
			}
			else
			{
				HeroGainExpRequest();
			}
		}

		public void OnClick_AutoSelect()
		{
			if (selectHeroList.Count >= MATERIAL_SELECT_MAX)
				return;

			if (heroMaterialList.Count < 1)
			{
				SystemMessageUI.Show(Localization.GetText("UI_NOT_ENOUGH_SELECT_HERO"));
				return;
			}

			if (mHeroCache.level == HERO_LEVEL_LIMIT || mHeroCache.level == levelMax)
			{
				SystemMessageUI.Show(Localization.GetText("UI_HERO_LEVEL_MAX"));
				return;
			}

			// Walks the candidate pool in list order, skipping heroes already selected, Medal-role
			// heroes and heroes whose grade value is 4 or more. It stops at the selection limit or
			// once the projected level reaches levelMax.
			for (int i = 0; i < heroMaterialList.Count; i++)
			{
				if (CheckSelectHero(heroMaterialList[i].uid))
					continue;

				HeroData heroData = DataManager.GetHeroData(heroMaterialList[i].dataId);
				if (heroData.role == eHeroRole.Medal || (int)heroData.grade >= 4)
					continue;

				selectHeroList.Add(heroMaterialList[i]);
				materialExp += DataManager.GetHeroMaterialExp(heroData, heroMaterialList[i].expTotal);
				if (mHeroCache.dataId == heroData.id && mHeroCache.medal + materialMedal < medalMax)
				{
					materialMedal++;
				}

				if (selectHeroList.Count >= MATERIAL_SELECT_MAX)
					break;
				if (levelMax <= GetHeroLevel(materialExp))
					break;
			}

			if (selectHeroList.Count < 1)
			{
				SystemMessageUI.Show(Localization.GetText("UI_NOT_ENOUGH_SELECT_HERO"));
				return;
			}

			SetHeroInfo();
			// The list is rebuilt so the newly selected slots show as used through checkUsedFunc.
			uiHeroList.Init(heroMaterialList);
		}

		public void OnClick_Deselect()
		{
			if (selectHeroList.Count < 1)
				return;

			ClearMaterialHero();
			SetHeroInfo();
		}

		public bool HeroGainExpRequest()
		{
			// The button stays disabled until OnHeroGainExpResponse runs, which blocks a second
			// request while one is in flight.
			levelUpButton.isEnabled = false;

			// Materials are ordered by data id before their uids are sent along with the client's
			// computed experience.
			selectHeroList.Sort((x, y) => x.dataId.CompareTo(y.dataId));

			C2S.HeroGainExpRequest request = new C2S.HeroGainExpRequest();
			request.uid = mHeroCache.uid;
			request.materialHeroIndexList = selectHeroList.Select(h => h.uid).ToList();
			request.exp = materialExp;

			Singleton<Network>.Instance.SendPacketAsync<C2S.HeroGainExpRequest, C2S.HeroGainExpResponse>(request, OnHeroGainExpResponse, PacketSendType.Default);
			return true;
		}

		private void OnHeroGainExpResponse(C2S.HeroGainExpRequest request, C2S.HeroGainExpResponse response)
		{
			// Re-enabled on both failure and success.
			levelUpButton.isEnabled = true;

			if (!response.result)
			{
				SystemMessageUI.Show(Localization.GetText("UI_HERO_LEVELUP_FAILED"));
				return;
			}

			Inventory.QuestUpdate("heroLevelUp", 1);

			mHeroCache.level = response.hero.level;
			mHeroCache.expNextLevel = response.hero.expNextLevel;
			mHeroCache.expTotal = response.hero.expTotal;
			mHeroCache.medal = response.hero.medal;

			// Consumed heroes leave both the inventory and the candidate pool before the selection
			// is cleared.
			for (int i = 0; i < selectHeroList.Count; i++)
			{
				Inventory.heroCaches.Remove(selectHeroList[i]);
				heroMaterialList.Remove(selectHeroList[i]);
			}

			ClearMaterialHero();
			SetHeroInfo();

			// Deactivating first restarts the effect when it is already active from an earlier
			// level-up.
			levelUpEffect.SetActive(false);
			levelUpEffect.SetActive(true);

			if (mPreviewObj != null)
			{
				Animator animator = mPreviewObj.GetComponentInChildren<Animator>();
				if (animator != null)
				{
					AnimatorOverrideController overrideController = animator.runtimeAnimatorController as AnimatorOverrideController;
					if (overrideController)
					{
						// A LevelUp clip overridden by a differently named clip means the model
						// has its own level-up animation; otherwise the attack state is played
						// instead.
						if (overrideController["LevelUp"] != null && overrideController["LevelUp"].name != "LevelUp")
							animator.Play(Const.ANIMATOR_STATE_TOWN_LEVEL_UP);
						else
							animator.Play(Const.ANIMATOR_STATE_BATTLE_ATTACK);
					}
				}
			}
		}

		/// <summary>
		/// Spends current progress plus exp level by level, starting at the hero's level. Example:
		/// level 5, progress 30, exp 100, costs 80 then 90: 130 drops to 50 after level 5, and 50
		/// &lt; 90 gives 6. A zero cost also stops the walk. If the table runs out first, 0 is
		/// returned.
		/// </summary>
		private int GetHeroLevel(int exp)
		{
			int level = 0;
			int remainExp = mHeroCache.expNextLevel + exp;

			for (int i = mHeroCache.level; i < DataManager.heroLevelingData.Length; i++)
			{
				if (remainExp < DataManager.GetHeroExpNextLevel(i) || DataManager.GetHeroExpNextLevel(i) == 0)
				{
					level = i;
					break;
				}
				remainExp -= DataManager.GetHeroExpNextLevel(i);
			}

			return level;
		}

		private void ClearMaterialHero()
		{
			selectHeroList.Clear();
			// The list was just cleared, so both totals are set to zero.
			materialExp = materialMedal = selectHeroList.Count;
			uiHeroList.Init(heroMaterialList);
		}

		private bool CheckSelectHero(string uid)
		{
			for (int i = 0; i < selectHeroList.Count; i++)
			{
				if (uid == selectHeroList[i].uid)
					return true;
			}
			return false;
		}

		/// <summary>
		/// True if any selected hero's grade is at or above the given grade.
		/// </summary>
		private bool CheckSelectHeroRank(eHeroGrade grade)
		{
			for (int i = 0; i < selectHeroList.Count; i++)
			{
				HeroData heroData = DataManager.GetHeroData(selectHeroList[i].dataId);
				if (heroData.grade >= grade)
					return true;
			}
			return false;
		}
	}
}
