/*
 * Lists the raid heroes so one can be picked for a single formation slot, or the slot emptied.
 * Init copies the formation into its own five-slot array and builds fifteen hero entries plus a
 * remove entry. Picking a hero that is alive and not already placed writes it into the chosen
 * slot. It then pushes that hero and the whole formation to the open PopupTombFormation and
 * closes. The remove entry does the same with an empty slot.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

namespace TalvoVia
{
    public class PopupTombHeroInfo : PopupUI
    {
        public UIScrollView heroScrollView;
        public UITable      heroTable;
        public GameObject   heroObj;
        public GameObject   heroHpObj;
        public GameObject   removeObj;

        private string[]    mHeroIds;
        private float[]     mHeroHpRates;
        private string[]    mFormation;
        private int         mSlotIndex;
        
        public PopupTombHeroInfo()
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
            mHeroIds = (string[])parms[0];
            mHeroHpRates = (float[])parms[1];
            var formation = (string[])parms[2];
            // The copy keeps edits made here away from the caller's array until SetFormation hands
            // the new array over.
            mFormation = new string[5];
            for (int i = 0; i < formation.Length; i++)
            {
                mFormation[i] = formation[i];
            }
            mSlotIndex = (int)parms[3];

            // 기본 설정
            SetHeroList();
        }

        private void SetHeroList()
        {
            // Fifteen clones are added for hero indices 0 to 14. Indices past the end of mHeroIds
            // get empty views with no click handler.
            for (int i=1; i<=15; i++)
            {
                GameObject heroGo = NGUITools.AddChild(heroTable.gameObject, heroObj);

                int heroIndex = i - 1;
                HeroCache heroCache = heroIndex < mHeroIds.Length ? Inventory.GetHero(mHeroIds[heroIndex]) : null;
                UIHeroView heroView = heroGo.GetComponent<UIHeroView>();
                if (heroCache != null)
                {
                    heroView.onClickSlot = OnClick_HeroSlot;
                    heroView.checkUsedFunc = CheckTombHero;
                }
                heroView.Init(heroCache);
                
                UIEntityHP entityHp = heroGo.GetComponent<UIEntityHP>();
                int hpMax = 100;
                int hp = heroCache != null ? (int)(mHeroHpRates[heroIndex] * hpMax) : 0;
                entityHp.OnHPChanged(hp, hpMax);
            }

            // The template heroObj becomes the remove entry: it shows an empty view, hides the HP
            // bar, shows the remove marker, and its clicks clear the slot.
            UIHeroView heroView1 = heroObj.GetComponent<UIHeroView>();
            heroView1.Init(null);
            heroView1.onClickSlot = OnClick_RemoveSlot;
            heroHpObj.SetActive(false);
            removeObj.SetActive(true);

            heroTable.Reposition();
            heroScrollView.ResetPosition();
        }

        public bool CheckTombHero(string heroId)
        {
            // Marks a hero as used when it already sits in any slot of this popup's formation,
            // including the slot being edited.
            return mFormation.Any((id) => id == heroId);
        }

        private void SetFormation(string heroId)
        {
            // Writes directly when the slot fits; otherwise the formation is first copied into a
            // new five-slot array.
            if (mSlotIndex < mFormation.Length)
            {
                mFormation[mSlotIndex] = heroId;
            }
            else
            {
                var formation = new string[5];
                for (int i = 0; i < mFormation.Length; i++)
                {
                    formation[i] = mFormation[i];
                }
                formation[mSlotIndex] = heroId;
                mFormation = formation;
            }
        }

        private bool DuplicateCheck(string heroId)
        {
            // DuplicateCheck makes the same test as CheckTombHero and is used to refuse a pick; a
            // null formation counts as having no duplicate.
            if (mFormation == null)
                return false;

            for (int i = 0; i < mFormation.Length; i++)
            {
                if (mFormation[i] == heroId)
                {
                    return true;
                }
            }
            return false;
        }

        #region Click Event
        public void OnClick_HeroSlot(UIHeroView heroView)
        {
            // 중복
            if (DuplicateCheck(heroView.uid))
            {
                SystemMessageUI.Show(Localization.GetText("UI_DUPLICATE_HERO"));
                return;
            }

            List<Transform> children = heroTable.GetChildList();
            // Subtracting one maps a child position back to an index in mHeroIds. For example, the
            // hero at mHeroIds[2] is expected as child 3, after the one entry in front of the
            // clones.
            var index = children.FindIndex((child) => { return child.gameObject == heroView.gameObject; } ) - 1;

            // HP
            if (mHeroHpRates[index] <= 0f)
            {
                // Reached for a hero whose HP rate is zero or less; the slot stays unchanged.
                SystemMessageUI.Show(Localization.GetText("UI_CANT_SELECT_DEAD_HERO"));
                return;
            }

            // 설정
            SetFormation(heroView.uid);

            // PopupTombFormation 에 설정한 내용 반영
            var popupTombFormation = PopupUI.GetUI<PopupTombFormation>();
            // If the formation popup is no longer open, the choice is not passed on before this
            // popup closes.
            if (popupTombFormation)
            {
                // SetHero receives the hero index for its HP lookup, and SetFormation then
                // replaces the formation popup's array with this one.
                popupTombFormation.SetHero(mSlotIndex, mHeroIds[index], index);
                popupTombFormation.SetFormation(mFormation);
            }

            Close();
        }

        public void OnClick_RemoveSlot(UIHeroView heroView)
        {
            // 설정
            SetFormation(null);

            // PopupTombFormation 에 설정한 내용 반영
            var popupTombFormation = PopupUI.GetUI<PopupTombFormation>();
            if (popupTombFormation)
            {
                // With a null id, SetHero shows an empty slot and does not use the -1 index.
                popupTombFormation.SetHero(mSlotIndex, null, -1);
                popupTombFormation.SetFormation(mFormation);
            }

            Close();
        }
        #endregion
    }
}
