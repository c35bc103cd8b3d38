/*
 * Shows the result of a tomb raid run and animates the experience the party gained. Init reads the
 * cleared step count, the difficulty and the hero list. SetStateLabel then sums the step rewards
 * into mGainExp, and SetHeroList draws fifteen hero slots with their current experience bars.
 * SetLevelUp saves each hero's cached level and experience, then overwrites the cache with the
 * values from the parameters. Pressing the show button starts one LevelUp coroutine per hero,
 * which replays the gain from the saved values. The order in Init matters because the bars are
 * drawn from the cache before SetLevelUp replaces it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;

namespace TalvoVia
{
    public class PopupTombCalculate : PopupUI
    {
        public UITable      heroTable;
        public GameObject   heroObj;
        public UILabel      stateLabel;
        public UILabel      expLabel;
        public UIButton     showButton;

        private int mClearStep;
        private int mDifficulty;
        private List<PM_Hero> mHeroes;
        private int mGainExp;
        /// <summary>
        /// mLevels and mExps hold each hero's level and in-level experience from before the update,
        /// at the same indices as mHeroes. LevelUp animates starting from them.
        /// </summary>
        private int[] mLevels;
        private int[] mExps;

        public PopupTombCalculate()
        {
        }

        protected override void Awake()
        {
            base.Awake();
        }

        public override void Init(params object[] parms)
        {
            base.Init(parms);

            // 파라미터
            mClearStep = (int)parms[0];
            // mDifficulty is 1-based, since SetStateLabel reads tombRaidData at mDifficulty - 1.
            mDifficulty = (int)parms[1];
            mHeroes = (List<PM_Hero>)parms[2];

            // 상태 표시
            SetStateLabel();

            // 히어로 리스트
            SetHeroList();

            // 레벨업 설정
            SetLevelUp();
        }

        private void SetStateLabel()
        {
            var difficulty = Localization.GetText($"TombRaid{mDifficulty}");
            var stepDefs = DataManager.tombRaidData[mDifficulty - 1].stepDefs;

            stateLabel.text = Localization.GetTextFormat("UI_TOMBRAID_STATE", difficulty, mClearStep, stepDefs.Length);

            // 획득한 경험치
            mGainExp = 0;
            // Only the first mClearStep steps count. For example, three cleared steps with
            // rewardExp 10, 20 and 30 give mGainExp 60, while zero cleared steps give 0 and
            // disable the button.
            for (int i = 0; i < mClearStep; i++)
            {
                mGainExp += stepDefs[i].rewardExp;
            }

            showButton.isEnabled =  mGainExp > 0;
            var sprite = showButton.GetComponent<UISprite>();
            sprite.spriteName = mGainExp > 0 ? "btn_2" : "btn_3";

            expLabel.text = Localization.GetTextFormat("UI_TOMBRAID_CALCULATE_EXP", mGainExp);
        }

        private void SetHeroList()
        {
            // Slot 0 reuses heroObj itself and slots 1 to 14 are clones. Slots past the hero count
            // get a null hero and an empty bar.
            for (int i = 0; i < 15; i++)
            {
                GameObject heroGo;
                
                if (i == 0)
                {
                    heroGo = heroObj;
                }
                else
                {
                    heroGo = NGUITools.AddChild(heroTable.gameObject, heroObj);
                }

                HeroCache heroCache = i < mHeroes.Count ? Inventory.GetHero(mHeroes[i].uid) : null;
                UIHeroView heroView = heroGo.GetComponent<UIHeroView>();
                heroView.Init(heroCache);

                UIProgressBar progressBar = heroGo.GetComponent<UIProgressBar>();
                // The bar shows experience within the level as a fraction of that level's
                // requirement; for example, 40 of 100 gives 0.4.
                progressBar.value = heroCache != null ? heroCache.expNextLevel / (float)DataManager.GetHeroExpNextLevel(heroCache.level) : 0;
            }
            heroTable.Reposition();
        }

        private void SetLevelUp()
        {
            // The cache entries are changed in place, so anything reading the inventory afterwards
            // gets the new values. The old values survive only in these arrays.
            mLevels = new int[mHeroes.Count];
            mExps = new int[mHeroes.Count];
            for (int i = 0; i < mHeroes.Count; i++)
            {
                var heroCache = Inventory.GetHero(mHeroes[i].uid);
                mLevels[i] = heroCache.level;
                mExps[i] = heroCache.expNextLevel;

                heroCache.level = mHeroes[i].level;
                heroCache.expNextLevel = mHeroes[i].expNextLevel;
                heroCache.expTotal = mHeroes[i].expTotal;
            }
        }

        private void ShowLevelUp()
        {
            List<Transform> children = heroTable.GetChildList();
            // Child i of the table is taken to be hero i, matching the order in which SetHeroList
            // added them. labels[0] gets the level-up text and labels[1] gets the max text.
            for (int i = 0; i < mHeroes.Count; i++)
            {
                var heroView = children[i].GetComponent<UIHeroView>();
                var expBar = children[i].GetComponent<UIProgressBar>();
                var labels = children[i].GetComponentsInChildren<UILabel>();
                StartCoroutine(LevelUp(mLevels[i], mExps[i], heroView, expBar, labels[0], labels[1]));
            }
        }

        private IEnumerator LevelUp(int level, int curExp, UIHeroView heroView, UIProgressBar expProgressBar, UILabel levelUpLabel, UILabel maxLabel)
        {
            var heroData = DataManager.GetHeroData(heroView.heroCache.dataId);
            var levelMax = DataManager.GetHeroCurrentMaxLevel(heroData.grade, heroView.heroCache.medal);
            // expNextLevel is the experience to spread from the start of the current level: the
            // saved in-level experience plus the whole gain.
            int expNextLevel = curExp + mGainExp;
            yield return Const.WAIT_FOR_END_OF_FRAME;
            // Each pass handles one level. For example, with curExp 30, a gain of 100 and a
            // requirement of 100, the total of 130 reaches 100. The bar fills from 0.3 to 1, 30
            // carries over and the level rises. If the next requirement is 120, the bar fills from
            // 0 to 0.25 and the loop ends.
            while (true)
            {
                // Max
                if (level >= levelMax)
                {
                    maxLabel.text = "Max";
                    break;
                }

                int nextExp = DataManager.GetHeroExpNextLevel(level);
                bool isLevelUp = expNextLevel >= nextExp; // 경험치 옮길 만큼 됐는지?
                int endExp = isLevelUp ? nextExp : expNextLevel;

                int per = (int)(nextExp / 10f);
                per = per >= 1 ? per : 1;
                if (curExp < endExp)
                {
                    float duration = 0.2f;
                    float curRate = curExp / (float)nextExp;
                    float endRate = isLevelUp ? 1 : expNextLevel / (float)nextExp;
                    DOTween.To(() => curRate, (rate) => { curRate = rate; expProgressBar.value = curRate; }, endRate, duration);
                    // Waiting for the tween's duration keeps the steps in sequence, so the reset
                    // to zero below does not cut a running fill short.
                    yield return new WaitForSeconds(duration);
                }
               
                if (isLevelUp)
                {
                    expNextLevel -= nextExp;

                    curExp = 0;
                    expProgressBar.value = 0;
                    ++level;
                    levelUpLabel.text = "Level Up!";
                    heroView.levelLabel.text = level.ToString();
                }
                else
                {
                    break;
                }
            }
        }

        public void OnClick_Show()
        {
            // The button is disabled and greyed out before the coroutines start, so the animation
            // plays once per popup.
            if (mGainExp > 0)
            {
                showButton.isEnabled = false;
                var sprite = showButton.GetComponent<UISprite>();
                sprite.spriteName = "btn_3";

                ShowLevelUp();
            }
        }
    }
}
