/*
 * Shows a hero's minion panel: current and next-level health, attack and count, and the candy
 * price for the next level, plus a skill section filled from the minion's base stats. Init caches
 * the hero, its data and its minion data, then fills both sections. Pressing level up sends a
 * request; its response stores the new minion state, records whether the minion count changes, and
 * redraws the panel. When the panel is disabled after such a change, the hero is removed from the
 * scene and added again at its hero hall.
 */
using UnityEngine;

namespace TalvoVia
{
    public class UIMinionInfo : MonoBehaviour
    {
        public UITexture minionThumbnailTexture;
        public UILabel minionTitleLabel;
        public UILabel minionLevelLabel;
        public UILabel minionCurrentHealthLabel;
        public UILabel minionCurrentAttackLabel;
        public UILabel minionCurrentCountLabel;
        public UILabel minionNextHealthLabel;
        public UILabel minionNextAttackLabel;
        public UILabel minionNextCountLabel;
        public UILabel minionPriceLabel;
        public GameObject fxLevelObj;

        public UITexture skillThumbnailTexture;
        public UILabel skillTitleLabel;
        public UILabel skillLevelLabel;
        public UILabel skillCurrentHealthLabel;
        public UILabel skillCurrentAttackLabel;
        public UILabel skillNextHealthLabel;
        public UILabel skillNextAttackLabel;
        public UILabel skillPriceLabel;

		public UIButton levelUpButton;
		public UIButton skillUpButton;
        public GameObject fxSkillObj;

        private HeroCache mHeroCache;
        private HeroData mHeroData;

        private MinionData mMinionData;
        private int mMinionLevel;
        /// <summary>
        /// Set by RefreshHeroInfo when a level-up changes the count from the hero's count table;
        /// OnDisable consumes it once.
        /// </summary>
        private bool mMinionCountChanged;

        private void OnDisable()
        {
            if (mMinionCountChanged)
            {
                mMinionCountChanged = false;
                // The hero hall is looked up before removal. If none is found, the hero is removed
                // and not added back.
                Hero hero = CharacterManager.Instance.GetHero(mHeroCache.uid);
                if (hero != null)
                {
                    Building heroHall = Ground.Instance.GetHeroHall(hero);
                    CharacterManager.Instance.RemoveHero(hero);
                    if(heroHall != null)
                    {
                        CharacterManager.Instance.AddHero(mHeroCache.uid, Avatar.Instance.race, eEntityFSM.Peace, Vector3.zero, heroHall.uid, eBattleSide.None, true);
                    }
                }
            }
        }

        public void Init(HeroCache heroCache)
        {
            if (heroCache == null)
            {
                return;
            }

            mHeroCache = heroCache;

            mHeroData = DataManager.GetHeroData(mHeroCache.dataId);
            // A hero data record must exist for dataId, because its minionId is read without a
            // null check.
            MinionData minionData = DataManager.GetMinionData(mHeroData.minionId);
            // The thumbnail is redrawn only when the minion data reference changes, so reopening
            // the panel for a hero with the same minion skips it.
            if (mMinionData != minionData)
            {
                mMinionData = minionData;

                if (minionThumbnailTexture && mMinionData != null)
                {
                    UIManager.Instance.SetUnitThumbnail(minionThumbnailTexture, mMinionData);
                }
            }

            SetMinionInfo();
            SetSkillInfo();
        }

        private void SetMinionInfo()
        {
            if (fxLevelObj)
            {
                fxLevelObj.SetActive(false);
            }

            // mMinionLevel holds the level being displayed; RefreshHeroInfo compares it with the
            // new level to detect a count change.
            mMinionLevel = mHeroCache.minion.level;

            if (minionTitleLabel)
            {
                minionTitleLabel.text = $"{Localization.GetText("UI_MINION_INFO")} : {Localization.GetText(mMinionData.id)}";
            }

            MinionLevelingData curData = DataManager.GetMinionLevelingData(mMinionLevel);
            int maxLevel = DataManager.GetMinionLevelMax();
            int nextLevel = mMinionLevel + 1;
            // The next level is capped at the max, so at max level the next columns repeat the
            // current values.
            nextLevel = nextLevel > maxLevel ? maxLevel : nextLevel;

            if (minionPriceLabel)
            {
                // The price is the candy cost to leave the current level, read from the current
                // level's row, the same row MinionLevelUpRequest charges against.
                minionPriceLabel.text = curData.candyNextLevel.ToString();
            }
            if (minionLevelLabel)
            {
                minionLevelLabel.text = $"Lv. {mMinionLevel}/{maxLevel}";
            }

            // Health and attack are computed by Unit.GetCalcStatus from the minion's min and max
            // values, the level and the max level.
            int currentHealth = Unit.GetCalcStatus(mMinionData.minHP, mMinionData.maxHP, mMinionLevel, maxLevel);
            int nextHealth = Unit.GetCalcStatus(mMinionData.minHP, mMinionData.maxHP, nextLevel, maxLevel);
            if (minionCurrentHealthLabel)
            {
                minionCurrentHealthLabel.text = currentHealth.ToString();
            }
            if (minionNextHealthLabel)
            {
                minionNextHealthLabel.text = nextHealth.ToString();
            }

            int currentAttack = Unit.GetCalcStatus(mMinionData.minAttack, mMinionData.maxAttack, mMinionLevel, maxLevel);
            int nextAttack = Unit.GetCalcStatus(mMinionData.minAttack, mMinionData.maxAttack, nextLevel, maxLevel);
            if (minionCurrentAttackLabel)
            {
                minionCurrentAttackLabel.text = currentAttack.ToString();
            }
            if (minionNextAttackLabel)
            {
                minionNextAttackLabel.text = nextAttack.ToString();
            }

            if (minionCurrentCountLabel)
            {
                // The current count comes from the cached minion state, while the next count is
                // looked up in the hero's count table at the capped next level.
                minionCurrentCountLabel.text = mHeroCache.minion.count.ToString();
            }
            if (minionNextCountLabel)
            {
                minionNextCountLabel.text = DataManager.GetMinionCount(mHeroData.minionCountId, nextLevel).ToString();
            }
        }

        /// <summary>
        /// Fills the skill section with fixed values: an empty skill name, level 0/0 and price 0.
        /// Both the current and next columns show the minion's minimum HP and attack.
        /// </summary>
        private void SetSkillInfo()
        {
            if (fxSkillObj)
            {
                fxSkillObj.SetActive(false);
            }

            if (skillTitleLabel)
            {
                skillTitleLabel.text = $"{Localization.GetText("UI_MINION_SKILL")} : {string.Empty}";
            }
            if (skillLevelLabel)
            {
                skillLevelLabel.text = $"Lv. {"0"}/{"0"}";
            }
            if (skillPriceLabel)
            {
                skillPriceLabel.text = $"0";
            }
            if (skillCurrentHealthLabel)
            {
                skillCurrentHealthLabel.text = mMinionData.minHP.ToString();
            }
            if (skillCurrentAttackLabel)
            {
                skillCurrentAttackLabel.text = mMinionData.minAttack.ToString();
            }

            if (skillNextHealthLabel)
            {
                skillNextHealthLabel.text = mMinionData.minHP.ToString();
            }
            if (skillNextAttackLabel)
            {
                skillNextAttackLabel.text = mMinionData.minAttack.ToString();
            }
        }

        public void OnClick_MinionLevelUp()
        {
            if (mHeroCache != null && mHeroCache.minion != null)
            {
                // The level cap here is the length of the minion leveling table; at that level
                // only a max-level message is shown.
                if (mHeroCache.minion.level == DataManager.minionLevelingData.Length)
                {
                    SystemMessageUI.Show(Localization.GetText("UI_MINION_LEVEL_MAX"));
                }
                else
                {
                    MinionLevelUpRequest();
                }
            }
        }

        public void OnClick_SkillLevelUp()
        {
            SystemMessageUI.Show(Localization.GetText("업데이트 준비 중입니다."));
        }

        private void MinionLevelUpRequest()
        {
            // If IsEnoughResource fails, nothing is sent and the button stays enabled.
            int price = DataManager.GetMinionLevelingData(mHeroCache.minion.level).candyNextLevel;
            if (!Avatar.Instance.IsEnoughResource(eResourceType.Candy, price))
            {
                return;
            }
            // The button stays disabled until the response arrives, which blocks repeated
            // requests.
            levelUpButton.isEnabled = false;
            C2S.MinionLevelUpRequest request = new C2S.MinionLevelUpRequest();
            request.uid = mHeroCache.uid;
            Singleton<Network>.Instance.SendPacketAsync<C2S.MinionLevelUpRequest, C2S.MinionLevelUpResponse>(request, MinionLevelUpResponse, PacketSendType.Default);
        }

        private void MinionLevelUpResponse(C2S.MinionLevelUpRequest request, C2S.MinionLevelUpResponse response)
        {
            levelUpButton.isEnabled = true;
            if (response.result)
            {
                // On success, candy is set from the server and the minion state is replaced before
                // RefreshHeroInfo. That method needs mMinionLevel to still hold the old level, and
                // SetMinionInfo updates it afterwards. For example, a level-up from 4 to 5 sets
                // the count flag if the table gives different counts for 4 and 5.
                Inventory.QuestUpdate("mercenaryLevelUp", 1);
                Avatar.Instance.candy.value = response.candy;
                mHeroCache.minion = response.hero.minion;

                RefreshHeroInfo(response.hero.uid);
                SetMinionInfo();
                if (fxLevelObj)
                {
                    fxLevelObj.SetActive(true);
                }
			}
			else 
			{
				SystemMessageUI.Show (Localization.GetText ("UI_MINION_LEVELUP_FAILED"));
			}
        }

        private void MinionSkillLevelUpRequest()
        {
            // The skill button stays disabled until the response; success sets candy and redraws
            // the skill section.
            skillUpButton.isEnabled = false;
            C2S.MinionSkillLevelUpRequest request = new C2S.MinionSkillLevelUpRequest();
            request.uid = mHeroCache.uid;
            Singleton<Network>.Instance.SendPacketAsync<C2S.MinionSkillLevelUpRequest, C2S.MinionSkillLevelUpResponse>(request, MinionSkillLevelUpResponse, PacketSendType.Default);
        }

        private void MinionSkillLevelUpResponse(C2S.MinionSkillLevelUpRequest request, C2S.MinionSkillLevelUpResponse response)
        {
            skillUpButton.isEnabled = true;
            if (response.result)
            {
                Avatar.Instance.candy.value = response.candy;
                SetSkillInfo();
                if (fxSkillObj)
                {
                    fxSkillObj.SetActive(true);
                }
            }
			else 
			{
				SystemMessageUI.Show (Localization.GetText ("UI_MINION_LEVELUP_FAILED"));
			}
        }

        /// <summary>
        /// Reloads hero and minion data from the cached dataId. If the level moved, the count
        /// difference is ORed into the flag, so a change found earlier stays recorded until
        /// OnDisable consumes it.
        /// </summary>
        private void RefreshHeroInfo(string uid)
        {
            mHeroData = DataManager.GetHeroData(mHeroCache.dataId);
            mMinionData = DataManager.GetMinionData(mHeroData.minionId);
            if (mMinionLevel != mHeroCache.minion.level)
            {
                mMinionCountChanged |= DataManager.GetMinionCount(mHeroData.minionCountId, mMinionLevel) != DataManager.GetMinionCount(mHeroData.minionCountId, mHeroCache.minion.level);
            }
        }
    }
}
