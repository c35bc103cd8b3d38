/*
 * Lets the player pick which hero fills one main or support slot of a formation group. Init reads
 * the group, team part and positions from its parameters, finds the hero already in that slot and
 * fills the hero list. A tap on a hero then does one of three things: assigns it, asks to dismiss
 * it, or asks to swap out a conflicting hero. The swap path goes through Replace, which removes
 * the conflicting hero with Leave without closing and then replays the stored tap, so the
 * assignment happens on the second pass. Each assignment or removal ends by refreshing the
 * formation screen, if one is open.
 */
using System;
using System.Linq;
using UnityEngine;

namespace TalvoVia
{
    public class PopupHeroInventory : PopupUI
    {
        public UIHeroList uiHeroList;
        public UILabel titleLabel;
        /// <summary>
        /// Last hero tapped; Replace replays this tap after the conflicting hero has been removed.
        /// </summary>
        protected UIHeroView mClickHeroView;
        protected eTeamPart mTeamPart;
        protected eFormationGroup mFormationGroup;
        protected int mMainPos;
        protected int mAidPos;
        private HeroFormationUI formationUI;
        /// <summary>
        /// Hero already in the slot being edited. It stays in the filtered list, and when its
        /// dataId equals the tapped hero's, the duplicate prompts below are skipped.
        /// </summary>
        protected HeroCache mHeroCache;

        protected override void Awake()
        {
            base.Awake();

            // The list asks this popup for the used state and the sort order, so both reflect
            // membership anywhere in the current formation group, not just this slot.
            uiHeroList.checkUsedFunc = CheckCurrentTeam;
            uiHeroList.onClickSlot = this.OnClick_HeroSlot;
            uiHeroList.sortComparison = HeroListSortComparison;
            uiHeroList.usedSpriteName = uiHeroList.GetUsedTeamIcon;
        }

        public override void Init(params object[] parms)
        {
            base.Init(parms);

            mFormationGroup = (eFormationGroup)parms[0];
            mTeamPart = (eTeamPart)parms[1];
            // Parameter order is formation group, team part, main position, then an optional aid
            // position; without the fourth entry mAidPos keeps whatever value it already had.
            mMainPos = (int)parms[2];
            if (parms.Length > 3)
            {
                mAidPos = (int)parms[3];
            }

            if (titleLabel)
            {
                titleLabel.text = (mTeamPart == eTeamPart.Main) ? Localization.GetText("UI_MAIN_HERO_SELECT") : Localization.GetText("UI_SUPPORT_HERO_SELECT");
            }

            // Hero ids of this slot: index 0 is the main hero and the aid position indexes a
            // support hero, so each read below is bounds-checked first.
            string[] formationments = Avatar.Instance.GetFormationHeroIds(mFormationGroup, mMainPos);
            if (mTeamPart == eTeamPart.Main)
            {
                if (formationments.Length > 0)
                {
                    mHeroCache = Inventory.GetHero(formationments[0]);
                }
            }
            else if (mTeamPart == eTeamPart.Aid)
            {
                if (mAidPos < formationments.Length)
                {
                    mHeroCache = Inventory.GetHero(formationments[mAidPos]);
                }
            }

            // Keeps the slot's current hero, matched by dataId so any hero of that kind passes. It
            // drops heroes that are members of any formation. In main mode it also drops heroes
            // for which IsFormationMainHeroDataId reports true for this group.
            uiHeroList.Init(Inventory.GetHeroes(true).Where(h => 
            {
                if (mHeroCache != null && mHeroCache.dataId == h.dataId)
                    return true;

                if (Avatar.Instance.IsAnyFormationMember(h.uid))
                    return false;

                if (mTeamPart == eTeamPart.Main && Avatar.Instance.IsFormationMainHeroDataId(mFormationGroup, h.uid))
                    return false;

                return true;
            }));

            // May be null when no formation screen is open; every use in this class checks it
            // first.
            formationUI = UIManager.Instance.GetUI<HeroFormationUI>();
            uiHeroList.Init(Inventory.GetHeroes(true));
        }

        private void OnClick_HeroSlot(UIHeroView heroView)
        {
            // Empty slots have no uid, so tapping them does nothing.
            if (string.IsNullOrEmpty(heroView.uid))
                return;

            mClickHeroView = heroView;

            if (mTeamPart == eTeamPart.Main)
            {
                // Tapping the hero already in this main slot offers to dismiss it, and OK removes
                // it and closes.
                if (Avatar.Instance.IsFormationMainMember(mFormationGroup, mMainPos, heroView.uid))
                {
                    PopupMessageBox.Show(string.Empty, Localization.GetText("UI_DISMISS_MAIN_HERO"), eMessageBoxType.OK_CANCEL, () => 
                    {
                        Leave(heroView.uid);
                    });
                    return;
                }
                else
                {
                    // Looks for a main hero in this group with the tapped hero's dataId. A prompt
                    // only appears when the slot's own hero is of a different kind, so re-picking
                    // the same kind falls through to assignment.
                    string heroId = Avatar.Instance.GetFormationUsedMainHeroId(mFormationGroup, heroView.heroCache.dataId);
                    if (!string.IsNullOrEmpty(heroId))
                    {
                        if (mHeroCache == null || mHeroCache.dataId != heroView.heroCache.dataId)
                        {
                            string message = Localization.GetText("UI_FORMATION_DUPLICATE_MAIN_HERO_EX");
                            // The plain message is shown when the conflicting main hero is this
                            // very hero; the extended one is shown when it is another hero with
                            // the same dataId.
                            if (string.Compare(heroId, heroView.uid) == 0)
                            {
                                message = Localization.GetText("UI_FORMATION_DUPLICATE_MAIN_HERO");
                            }

                            PopupMessageBox.Show(string.Empty, message, eMessageBoxType.OK_CANCEL, () =>
                            {
                                // On OK the conflicting hero leaves the formation and the tap is
                                // replayed.
                                Replace(heroId);
                            });
                            return;
                        }
                    }
                }
            }
            else
            {
                // A support hero can only be set once this slot has a main hero; otherwise the tap
                // is ignored.
                if (!Avatar.Instance.IsFormationMainMember(mFormationGroup, mMainPos))
                    return;

                if (Avatar.Instance.IsFormationMember(mFormationGroup, mMainPos, mAidPos, heroView.uid))
                {
                    PopupMessageBox.Show(string.Empty, Localization.GetText("UI_DISMISS_AID_HERO"), eMessageBoxType.OK_CANCEL, () => Leave(heroView.uid));
                    return;
                }
                else
                {
                    // Same duplicate check as the main branch, but only among the support heroes
                    // under this main position.
                    string heroId = Avatar.Instance.GetFormationUsedAidHeroId(mFormationGroup, mMainPos, heroView.heroCache.dataId);
                    if (!string.IsNullOrEmpty(heroId))
                    {
                        if (mHeroCache == null || mHeroCache.dataId != heroView.heroCache.dataId)
                        {
                            PopupMessageBox.Show(string.Empty, Localization.GetText("UI_FORMATION_DUPLICATE_AID_HERO"), eMessageBoxType.OK_CANCEL, () => 
                            {
                                Replace(heroId);
                            });
                            return;
                        }
                    }
                }
            }

            // A hero not in any formation of the group is assigned straight away; one that is
            // already placed somewhere prompts to be pulled from there first.
            bool isUsed = CheckCurrentTeam(heroView.uid);
            if (!isUsed)
            {
                if (mTeamPart == eTeamPart.Main)
                {
                    Avatar.Instance.SetFormationMainHero(mFormationGroup, mMainPos, mClickHeroView.uid);
                    if (formationUI)
                    {
                        formationUI.AttachHeroHall(mClickHeroView.uid, mMainPos);
                    }
                    // Rebuilds the list with all heroes so the used icons and sort order show the
                    // new assignment.
                    uiHeroList.Init(Inventory.GetHeroes(true));
                }
                else
                {
                    Avatar.Instance.SetFormationAidHero(mFormationGroup, mMainPos, mAidPos, mClickHeroView.uid);
                }

                RefreshFormationUI();
            }
            else
            {
                PopupMessageBox.Show(string.Empty, Localization.GetText("UI_ALREADYSETHERO"), eMessageBoxType.OK_CANCEL, () => 
                {
                    // Replace removes this hero from the group, so the replayed tap can assign it
                    // here.
                    Replace(heroView.uid);
                });
                return;
            }

            // Only a direct assignment reaches this close; every prompt path above returns before
            // it.
            Close();
        }

        public void OnClick_Leave()
        {
            // Index 0 is the main hero of this slot and the aid position picks the support hero;
            // in support mode a null id is still passed on to Leave.
            string heroUid = Avatar.Instance.GetFormationHeroId(mFormationGroup, mMainPos, mTeamPart == eTeamPart.Main ? 0 : mAidPos);
            // In main mode an empty slot shows a system message instead of calling Leave.
            if (mTeamPart == eTeamPart.Main && heroUid == null)
            {
                SystemMessageUI.Show("설정된 영웅이 없습니다.");
                return;
            }

            Leave(heroUid);
        }

        /// <summary>
        /// Removes uid from the group's formation, detaches its hero hall in main mode and
        /// refreshes. Replace passes false for isClose so the popup stays open for the replayed
        /// tap.
        /// </summary>
        private void Leave(string uid, bool isClose = true)
        {
            Avatar.Instance.LeaveFormation(mFormationGroup, uid);
            if (mTeamPart == eTeamPart.Main)
            {
                if (formationUI)
                {
                    formationUI.DetachHeroHall(uid);
                }
            }

            RefreshFormationUI();
            if (isClose)
            {
                Close();
            }
        }

        private void Replace(string leaveHeroId)
        {
            if (!string.IsNullOrEmpty(leaveHeroId))
            {
                Leave(leaveHeroId, false);
            }

            if (mClickHeroView != null)
            {
                // Replays the last tap so the selected hero is assigned once the conflicting hero
                // is gone.
                OnClick_HeroSlot(mClickHeroView);
            }
        }

        private void RefreshFormationUI()
        {
            if (formationUI)
            {
                formationUI.Refresh();
            }
        }

        private bool CheckCurrentTeam(string uid)
        {
            // True when uid is in any formation of this group, not only in the slot being edited.
            return Avatar.Instance.IsFormationMember(mFormationGroup, uid);
        }

        /// <summary>
        /// Heroes in the group sort first. For example, a used and b unused gives -1, so a comes
        /// before b; within each half HeroCache.CompareTo decides.
        /// </summary>
        private int HeroListSortComparison(HeroCache a, HeroCache b)
        {
            bool aIsUsed = CheckCurrentTeam(a.uid);
            bool bIsUsed = CheckCurrentTeam(b.uid);
            if (aIsUsed && bIsUsed)
            {
                return a.CompareTo(b);
            }

            if (aIsUsed)
            {
                return -1;
            }

            if (bIsUsed)
            {
                return 1;
            }

            return a.CompareTo(b);
        }
    }
}
