/*
 * Shows and edits the five-slot tomb raid party for formation group 0. Init receives the hero
 * uids, their HP rates at the same indices and the formations of every group, and SetForamtion
 * draws each slot with its hero and HP. Clicking a slot opens PopupTombHeroInfo, which writes its
 * choice back through SetHero and SetFormation. Apply stores the current array under the group and
 * sends every group's formation to the server.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TalvoVia
{
    public class PopupTombFormation : PopupUI
    {
        public UIGrid heroGrid;
        public GameObject heroObj;

        /// <summary>
        /// mHeroIds and mHeroHpRates are parallel arrays: the HP rate of mHeroIds[i] is
        /// mHeroHpRates[i].
        /// </summary>
        private string[] mHeroIds;
        private float[] mHeroHpRates;
        private Dictionary<int, string[]> mFormations;
        private string[] mFormation;

        private int mGroup;

        public PopupTombFormation()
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
            mFormations = (Dictionary<int, string[]>)parms[2];

            // 기본 설정
            mGroup = 0;
            // A missing group gets an empty five-slot array that is also put into the dictionary,
            // so in-place edits show up in both.
            if (mFormations.TryGetValue(mGroup, out mFormation) == false)
            {
                mFormation = new string[5];
                mFormations.Add(mGroup, mFormation);
            }

            SetForamtion();
        }

        #region Formation
        public void SetForamtion()
        {
            List<Transform> children = heroGrid.GetChildList();
            
            // Existing grid children are reused and only the missing ones are created, so calling
            // this again after Reset adds no slots.
            for (int i = 0; i < 5; i++)
            {
                GameObject heroGo;
                if (i >= children.Count)
                {
                    heroGo = NGUITools.AddChild(heroGrid.gameObject, heroObj);
                }
                else
                {
                    heroGo = children[i].gameObject;
                }

                HeroCache heroCache = i < mFormation.Length ? Inventory.GetHero(mFormation[i]) : null;
                UIHeroView heroView = heroGo.GetComponent<UIHeroView>();
                heroView.Init(heroCache);

                UIEntityHP entityHp = heroGo.GetComponent<UIEntityHP>();
                int hpMax = 100;
                int index = GetHeroIndex(heroView.uid);
                // HP is shown out of 100, so a rate of 0.75 gives 75. GetHeroIndex returns -1 for
                // an empty slot, but heroCache is then null and the rate is not read.
                int hp = heroCache != null ? (int)(mHeroHpRates[index] * hpMax) : 0;
                entityHp.OnHPChanged(hp, hpMax);

                heroView.onClickSlot = OnClick_HeroSlot; ;
            }

            heroGrid.repositionNow = true;
        }

        public void SetFormation(string[] formation)
        {
            // Replaces the array reference. The dictionary keeps the old array until the apply
            // request stores this one.
            mFormation = formation;
        }

        public void SetHero(int slotIndex, string heroId, int heroIdx = -1)
        {
            HeroCache heroCache = string.IsNullOrEmpty(heroId) ? null : Inventory.GetHero(heroId);
            List<Transform> children = heroGrid.GetChildList();
            UIHeroView heroView = children[slotIndex].GetComponent<UIHeroView>();
            heroView.Init(heroCache);

            // HP
            UIEntityHP entityHp = children[slotIndex].GetComponent<UIEntityHP>();
            int hpMax = 100;
            // heroIdx must be the hero's index in mHeroIds whenever heroId is not empty; with an
            // empty id it is not used.
            int hp = heroCache != null ? (int)(mHeroHpRates[heroIdx] * hpMax) : 0;
            entityHp.OnHPChanged(hp, hpMax);
        }

        private int GetHeroIndex(string heroId)
        {
            for (int i = 0; i < mHeroIds.Length; i++)
            {
                if (mHeroIds[i] == heroId)
                    return i;
            }
            return -1;
        }
        #endregion

        #region Packet
        private void TombRaidFormationSetRequest()
        {
            // Storing mFormation first is needed because Reset and SetFormation swap the array,
            // which leaves the dictionary holding the previous one.
            mFormations[mGroup] = mFormation;
            C2S.TombRaidFormationSetRequest request = new C2S.TombRaidFormationSetRequest();
            request.formations = mFormations;
            Singleton<Network>.Instance.SendPacketAsync<C2S.TombRaidFormationSetRequest, C2S.TombRaidFormationSetResponse>(request, delegate (C2S.TombRaidFormationSetRequest r, C2S.TombRaidFormationSetResponse response)
            {
                // Only success shows a message; a failed result shows nothing.
                if (response.result)
                {
                    SystemMessageUI.Show(Localization.GetText("UI_CHANGED"));
                }
            }, PacketSendType.Default);
        }
        #endregion

        #region ClickEvent
        public void OnClick_HeroSlot(UIHeroView heroView)
        {
            List<Transform> children = heroGrid.GetChildList();
            // The slot index is the clicked view's position among the grid's children. It is
            // passed on so PopupTombHeroInfo knows which slot to fill.
            var slotIndex = children.FindIndex((child) => { return child.gameObject == heroView.gameObject; } );
            CreateAsync<PopupTombHeroInfo>(mHeroIds, mHeroHpRates, mFormation, slotIndex);
        }

        public void OnClick_Reset()
        {
            // The cleared formation stays local until Apply sends it.
            mFormation = new string[5];
            SetForamtion();
        }

        public void OnClick_Apply()
        {
            TombRaidFormationSetRequest();
            // The popup closes right after sending, without waiting for the response.
            Close();
        }
        #endregion
    }
}
