/*
 * Lets the player pick a hero sort mode. Each button stores the mode, saves settings, re-sorts the
 * hero list passed in Init, updates that list's sort label and closes.
 */
using UnityEngine;

namespace TalvoVia
{
    public class PopupSortHeroInventory : PopupUI
    {
        protected UIHeroList mUIHeroList;

        public override void Init(params object[] parms)
        {
            base.Init(parms);

            mUIHeroList = (UIHeroList)parms[0];
        }

        /// <summary>
        /// Every button here leaves isSave true. The label text is looked up under UI_ plus the
        /// mode name in upper case.
        /// </summary>
        void Sort(eHeroSortMode sortMode, bool isSave = true)
        {
            GameSetting.Instance.heroSortMode = sortMode;
            if (isSave)
                GameSetting.Save();

            if (mUIHeroList != null)
            {
                mUIHeroList.HeroListSort();

                if (mUIHeroList.sortLabel)
                    mUIHeroList.sortLabel.text = Localization.GetTextFormat("UI_" + GameSetting.Instance.heroSortMode.ToString().ToUpper());
            }
        }

        public void OnClick_Rank()
        {
            Sort(eHeroSortMode.RANK);
            Close(true);
        }

        public void OnClick_Level()
        {
            Sort(eHeroSortMode.LEVEL);
            Close(true);
        }
        public void OnClick_Exp()
        {
            Sort(eHeroSortMode.EXP);
            Close(true);
        }
    }
}
