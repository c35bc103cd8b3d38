/*
 * Shows and edits the hero teams for one formation group at a time, writing every change straight
 * into Avatar.Instance and sending the result to the server only when the group is left. Awake
 * builds the slot widgets and three group toggles, and Init picks a group and hands it to
 * SetLocation. SetLocation first calls SetFormation to flush the group being left, then snapshots
 * the new group with SetHeroIdsSynced and calls Refresh. SetFormation compares the live team and
 * activation flag with that snapshot and sends one FormationSetRequest only if something differs.
 * For the TownDefense group, placing or removing a hero also adds or detaches its model in a hero
 * hall.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using DG.Tweening;

namespace TalvoVia
{
    public class HeroFormationUI : UI
    {
        /// <summary>
        /// Template slot: hidden in Awake and cloned once for each formation slot.
        /// </summary>
        public GameObject goFormationSlot;
        public UIGrid     formationGrid;
        public GameObject formationObj;
        public UIScrollView formationScrollView;

        public GameObject locationObj;

        public UIGrid     locationGrid;
        public UIToggle   formationActToggle;

        /// <summary>
        /// Copy of the group's formation taken when the group was entered; null means there is
        /// nothing to compare, so SetFormation does nothing until SetHeroIdsSynced runs again.
        /// </summary>
        private PM_FormationInfo mHeroIdsSynced;
        private PM_FormationInfo mCurrentTeam;
        /// <summary>
        /// Activation flag at snapshot time; SetFormation treats any difference from it as a change
        /// that must be sent.
        /// </summary>
        private bool mActiveSynced;

        private List<UIFormationSlot> mFormationSlots = new List<UIFormationSlot>();

        /// <summary>
        /// Static, so HeroInfoUI reads it to decide whether its leave button applies to this group.
        /// </summary>
        public static eFormationGroup currentGroup;
        /// <summary>
        /// Uid of the hero to place; OnHeroAssign and ChangeSetHero reset it to empty after each
        /// placement.
        /// </summary>
        string mCurrentHeroId;
        string mSelectHeroId;

        /// <summary>
        /// Slot that receives the next assignment; Refresh re-selects it by its mPos so the choice
        /// survives a rebuild.
        /// </summary>
        UIFormationSlot mSelectFormationSlot;

        private void Awake()
        {
            goFormationSlot.SetActive(false);

            // One more slot than the count from ActHallCount, capped at five: a count of 2 gives 3
            // slots, a count of 6 gives 5.
            int slotCount = Mathf.Min(Avatar.Instance.ActHallCount() + 1, 5);

            for (int i = 0; i < slotCount; i++)
            {
                UIFormationSlot formationSlot;
                // Creates a slot only when the list has none at this index; otherwise the existing
                // slot is shown again.
                if (i >= mFormationSlots.Count)
                {
                    GameObject goSlot = NGUITools.AddChild(formationGrid.gameObject, goFormationSlot.gameObject);
                    goSlot.SetActive(true);
                    formationSlot = goSlot.GetComponent<UIFormationSlot>();
                    mFormationSlots.Add(formationSlot);

                    UIEventTrigger eventTrigger = NGUITools.AddMissingComponent<UIEventTrigger>(goSlot);

                    // formationSlot is declared inside the loop, so each click handler captures
                    // its own slot and reads that slot's mPos at click time.
                    EventDelegate.Set
                        (
                            eventTrigger.onClick,
                            () =>
                            {
                                SelectFormation(formationSlot.mPos);
                            }
                        );
                }
                else
                {
                    formationSlot = mFormationSlots[i];
                    formationSlot.gameObject.SetActive(true);
                }
            }

            formationGrid.Reposition();
            formationScrollView.ResetPosition();

            // With more than four slots the content is pinned to the left, so the scroll view
            // starts at the first slot.
            if (mFormationSlots.Count > 4)
                formationScrollView.contentPivot = UIWidget.Pivot.Left;

            // Create Custom Toggle : Formation Group
            int formationGroupCount = 3;
            // The first toggle reuses locationObj and the rest are clones, so child index i
            // matches group value i; SelectToggle relies on that match.
            for (int i = 0; i < formationGroupCount; i++)
            {
                GameObject goLocation;
                if (i == 0)
                {
                    goLocation = locationObj;
                }
                else
                {
                    goLocation = NGUITools.AddChild(locationGrid.gameObject, locationObj);
                }

                // Copied into a local on each pass so every click closure keeps its own group
                // value.
                eFormationGroup category = (eFormationGroup)i;
                UIEventTrigger eventTrigger = NGUITools.AddMissingComponent<UIEventTrigger>(goLocation);

                EventDelegate.Set
                    (
                        eventTrigger.onClick,
                        () =>
                        {
                            SetLocation(category);
                        }
                    );

                UILabel locationLabel = goLocation.GetComponentInChildren<UILabel>();
                // The label key is "UI_" plus the enum name in upper case, e.g. TownDefense gives
                // "UI_TOWNDEFENSE".
                locationLabel.text = Localization.GetText(string.Format("UI_{0}", category).ToUpper());
            }

            locationGrid.repositionNow = true;

            // Callbacks are wired after every slot exists, so cloned slots get them as well.
            mFormationSlots.ForEach(delegate(UIFormationSlot slot)
            {
                slot.onHeroAssign = OnHeroAssign;
                slot.heroView.onClickSlot = OnClick_HeroFormationSlot;
            });
        }

        public override void Init(params object[] parms)
        {
            base.Init(parms);

            TopFrameUI.current.SetTitleText(Localization.GetText("UI_TEAMIN"));
            TopFrameUI.current.SetActiveResources(true, true, false, true, true);

            // parms[0] is the group; an optional parms[1] is the index of a slot whose selection
            // sprite is shown.
            if (parms != null && parms.Length > 0)
            {
                currentGroup = (eFormationGroup)parms[0];

                // Select Slot
                if (parms.Length > 1)
                    mFormationSlots[(int)parms[1]].selectSprite.gameObject.SetActive(true);
            }
            else
            {
                currentGroup = eFormationGroup.TownDefense;
            }

            // SetLocation also flushes any unsent changes and takes a fresh snapshot.
            SetLocation(currentGroup);
        }

        public override void UnInit()
        {
            base.UnInit();

            // Closing the screen sends the current group's pending changes through the same
            // comparison.
            SetFormation();
        }

        private void SetFormationSlots()
        {
            // Every slot is re-initialised; then slots at indexes from heroHallIds.Count upward
            // are locked, e.g. 2 hall ids and 3 slots lock slot 2 only.
            for (int i = 0; i < mFormationSlots.Count; i++)
            {
                mFormationSlots[i].Init(currentGroup, i);
            }

            for (int i = Avatar.Instance.heroHallIds.Count; i < mFormationSlots.Count; i++)
            {
                mFormationSlots[i].Lock(true);
            }
        }

        private void OnHeroAssign(UIFormationSlot selectSlot)
        {
            // FindIndex gives the slot's position, or -1 if the slot is not in the list, in which
            // case only Refresh runs.
            int index = mFormationSlots.FindIndex(delegate(UIFormationSlot slot)
            {
                return (slot == selectSlot);
            });

            if (index > -1)
            {
                mSelectFormationSlot = selectSlot;

                // A hero already serving as an aid in this group needs confirmation; ChangeSetHero
                // is passed as the box callback and does the placement. The early return skips
                // Refresh because ChangeSetHero refreshes on its own.
                if (Avatar.Instance.IsFormationAidMember(currentGroup, mCurrentHeroId))
                {
                    PopupMessageBox.Show(string.Empty, Localization.GetText("UI_ALREADYSETHERO"), eMessageBoxType.OK_CANCEL, ChangeSetHero);

                    return;
                }

                // The model is written first, so selectSlot.Init reads the new main hero;
                // AttachHeroHall acts only for TownDefense.
                Avatar.Instance.SetFormationMainHero(currentGroup, index, mCurrentHeroId);

                selectSlot.Init(currentGroup, index);

                AttachHeroHall(mCurrentHeroId, index);
                mCurrentHeroId = string.Empty;
            }

            Refresh();
        }

        /// <summary>
        /// Removes the hero from the current group only, then rebuilds the slots without changing
        /// the selection.
        /// </summary>
        public void Leave(string uid)
        {
            Avatar.Instance.LeaveFormation(currentGroup, uid);

            DetachHeroHall(uid);

            SetFormationSlots();
        }

        public void LeaveAll()
        {
            if(mCurrentTeam != null)
            {
                // Only the first id of each entry, the main hero, is detached, using the team
                // cached by the last Refresh or snapshot.
                foreach (KeyValuePair<int, string[]> item in mCurrentTeam)
                {
                    DetachHeroHall(item.Value[0]);
                }
            }

            Avatar.Instance.ClearFormation(currentGroup);

            SetFormationSlots();

            // Selection goes back to the first slot once the group is empty.
            SelectFormation(0);
        }

        /// <summary>
        /// Detaches the model for the current group, then removes the hero from groups 0 to 3, one
        /// more group than the three location toggles.
        /// </summary>
        public void LeaveAllTeam(string uid)
        {
            DetachHeroHall(uid);

            HeroCache heroCache = Inventory.GetHero(uid);

            if (heroCache != null)
            {
                int groupCount = 4;
                for (int i = 0; i < groupCount; i++)
                {
                    Avatar.Instance.LeaveFormation((eFormationGroup)i, uid);
                }
            }

            SetFormationSlots();
        }

        public void OnClick_HeroListSlot(UIHeroView heroView)
        {
            // Unknown uids are ignored and material-only heroes are refused with a message;
            // otherwise HeroInfoUI is created and then updated with the uid.
            HeroCache hero = Inventory.GetHero(heroView.uid);

            if (hero == null)
                return;

            if (hero.IsMaterialOnly())
            {
                SystemMessageUI.Show(Localization.GetText("UI_SELECT_MATERIALONLY_HERO"));
                return;
            }

            TopFrameUI.current.CreateMenu<HeroInfoUI>(new object[] { heroView.uid });
            TopFrameUI.current.UpdateMenu<HeroInfoUI>(new object[] { heroView.uid });
        }

        private void OnClick_HeroFormationSlot(UIHeroView heroView)
        {
            HeroCache hero = Inventory.GetHero(heroView.uid);

            if (hero == null)
                return;

            TopFrameUI.current.CreateMenu<HeroInfoUI>(new object[] { heroView.uid });
            TopFrameUI.current.UpdateMenu<HeroInfoUI>(new object[] { heroView.uid });
        }

        /// <summary>
        /// The hero is first removed from wherever it sits in this group, so it is not listed
        /// twice, then made main hero of the selected slot.
        /// </summary>
        void ChangeSetHero()
        {
            Avatar.Instance.LeaveFormation(currentGroup, mCurrentHeroId);
            Avatar.Instance.SetFormationMainHero(currentGroup, mSelectFormationSlot.mPos, mCurrentHeroId);

            mSelectFormationSlot.Init(currentGroup, mSelectFormationSlot.mPos);

            AttachHeroHall(mCurrentHeroId, mSelectFormationSlot.mPos);
            mCurrentHeroId = string.Empty;

            Refresh();
        }

        private void OnClick_AidHeroSetting(UIHeroView heroView)
        {
            // index is -1 if no slot owns this hero view.
            int index = mFormationSlots.FindIndex(delegate(UIFormationSlot slot)
            {
                return (slot.heroView == heroView);
            });

            TopFrameUI.current.CreateMenu<TeamSettingUI>(new object[] { currentGroup, index });
        }

        public void OnClick_TeamReset()
        {
            LeaveAll();
        }

        public void OnClick_Recommend()
        {
            // Clears the group, then fills it from two sorted copies of the hero list: heroList
            // supplies main heroes and heroConditionlist supplies aids. A hero chosen as main is
            // removed from both lists, so it is never also chosen as an aid.
            LeaveAll();

            List<HeroCache> heroList = Inventory.GetHeroes(true).ToList();
            List<HeroCache> heroConditionlist = Inventory.GetHeroes(true).ToList();

            heroList.Sort((HeroCache x, HeroCache y) =>
            {
                return x.CompareTo(y);
            });

            heroConditionlist.Sort((HeroCache x, HeroCache y) =>
            {
                return x.CompareTo(y);
            });

            // 대표자 셋팅
            for (int i = 0; i < mFormationSlots.Count; i++)
            {
                // Stops filling once no candidates are left; remaining slots stay empty.
                if (heroList.Count < 1)
                    break;

                if (!mFormationSlots[i].isLock)
                {
                    HeroCache hero = heroList[0];

                    if (Avatar.Instance.IsFormationMainHeroDataId(currentGroup, hero.uid))
                    {
                        heroList.Remove(hero);
                        // Undoes the loop's i++ so the same slot is tried again with the next
                        // hero.
                        i--;
                    }
                    else
                    {
                        Avatar.Instance.SetFormationMainHero(currentGroup, i, hero.uid);

                        mFormationSlots[i].Init(currentGroup, i);

                        AttachHeroHall(hero.uid, i);
                        heroList.Remove(hero);
                        heroConditionlist.Remove(hero);
                    }
                }
            }

            // 보조자 셋팅
            for (int a = 1; a < 3; a++)
            {
                List<HeroCache> tempHeroList = new List<HeroCache>();

                for (int i = 0; i < mFormationSlots.Count; i++)
                {
                    if (heroConditionlist.Count < 1)
                        break;

                    if (!mFormationSlots[i].isLock)
                    {
                        HeroCache hero = heroConditionlist[0];

                        if (Avatar.Instance.IsFormationAidHeroDataId(currentGroup, i, hero.uid))
                        {
                            heroConditionlist.Remove(hero);
                            tempHeroList.Add(hero);
                            // A hero already aid in this slot is set aside in tempHeroList and the
                            // same slot is retried.
                            i--;
                        }
                        else
                        {
                            Avatar.Instance.SetFormationAidHero(currentGroup, i, a, hero.uid);

                            mFormationSlots[i].Init(currentGroup, i);

                            heroConditionlist.Remove(hero);
                            // Set-aside heroes go back in front of the rest, so the next slot
                            // tries them first, e.g. [A,B,C] with A rejected in slot 0: B is
                            // placed and the list becomes [A,C].
                            tempHeroList.AddRange(heroConditionlist);

                            heroConditionlist = tempHeroList;
                            tempHeroList = new List<HeroCache>();
                        }
                    }
                }
            }

            Refresh();
        }

        private void SelectToggle(UIGrid grid, int childIndex)
        {
            // The toggle's tween is switched to instant just for this Set call and restored right
            // after, so the switch does not animate.
            Transform child = grid.transform.GetChild(childIndex);

            if (child)
            {
                UIToggle toggle = child.GetComponent<UIToggle>();

                if (toggle)
                {
                    toggle.instantTween = true;
                    toggle.Set(true, true);
                    toggle.instantTween = false;
                }
            }
        }

        public void SetLocation(eFormationGroup formationGroup)
        {
            // Runs before currentGroup changes, so the comparison and any request use the group
            // being left.
            SetFormation();

            currentGroup = formationGroup;

            SelectToggle(locationGrid, (int)formationGroup);

            // Snapshot of the new group, taken after currentGroup is switched.
            SetHeroIdsSynced();

            Refresh();
        }

        public void SelectFormation(int index)
        {
            mSelectFormationSlot = mFormationSlots[index];
        }

        private void SetHeroIdsSynced()
        {
            mCurrentTeam = Avatar.Instance.GetFormation(currentGroup, false);

            TopFrameUI.current.UpdateMenu<HeroFormationUI>(new object[] { currentGroup });

            mHeroIdsSynced = new PM_FormationInfo();

            mActiveSynced = Avatar.Instance.IsFormationActivated(currentGroup);

            if (mCurrentTeam != null)
            {
                foreach (var item in mCurrentTeam)
                {
                    // Each array is copied element by element, so the snapshot holds its own
                    // arrays to compare against later.
                    string[] copy = new string[item.Value.Length];
                    for (int i = 0; i < item.Value.Length; i++)
                    {
                        copy[i] = item.Value[i];
                    }

                    mHeroIdsSynced.Add(item.Key, copy);
                }
            }
        }

        public void Refresh()
        {
            mCurrentTeam = Avatar.Instance.GetFormation(currentGroup, false);

            SetFormationSlots();

            // Keeps the selected slot by position; falls back to the first slot if none has been
            // selected.
            if (mSelectFormationSlot != null)
            {
                SelectFormation(mSelectFormationSlot.mPos);
            }
            else
            {
                SelectFormation(0);
            }

            // The activation toggle is hidden for TownDefense and shown with the stored flag for
            // other groups.
            formationActToggle.gameObject.SetActive(currentGroup != eFormationGroup.TownDefense);
            formationActToggle.value = Avatar.Instance.IsFormationActivated(currentGroup);

            formationGrid.Reposition();
            formationScrollView.ResetPosition();
        }

        public void AttachHeroHall(string uid, int hallIndex)
        {
            if (currentGroup == eFormationGroup.TownDefense)
            {
                // hallIndex indexes heroHallIds; SetFormationSlots locks every slot at or past its
                // count.
                string heroHallId = Avatar.Instance.heroHallIds[hallIndex];

                CharacterManager.Instance.AddHero(uid, Avatar.Instance.race,
                    eEntityFSM.Peace, Vector3.zero, heroHallId, eBattleSide.None, true);
            }
        }

        public void DetachHeroHall(string uid)
        {
            if (currentGroup == eFormationGroup.TownDefense)
            {
                Ground.Instance.DetachHero(uid);
            }
        }

        private void SetFormation()
        {
            if (mHeroIdsSynced != null)
            {
                bool isActive = Avatar.Instance.IsFormationActivated(currentGroup);
                bool bChanged = false;

                // Checks run in order: activation flag, number of entries, then each key's array.
                // E.g. snapshot {0:[a,b]} and live {0:[a,c]} differ at index 1, so the whole live
                // team is sent.
                if (mActiveSynced != isActive)
                {
                    bChanged = true;
                }
                else if (mHeroIdsSynced.Count != mCurrentTeam.Count)
                {
                    bChanged = true;
                }
                else
                {
                    foreach (var item in mCurrentTeam)
                    {
                        string[] noSync;
                        if (mHeroIdsSynced.TryGetValue(item.Key, out noSync))
                        {
                            for (int i = 0; i < item.Value.Length; i++)
                            {
                                // A live array longer than its snapshot counts as changed.
                                if (i >= noSync.Length || item.Value[i] != noSync[i])
                                {
                                    bChanged = true;
                                    break;
                                }
                            }
                        }
                        else
                        {
                            bChanged = true;
                            break;
                        }
                    }
                }

                if (bChanged)
                {
                    Singleton<Network>.Instance.FormationSetRequest(currentGroup, mCurrentTeam, isActive);
                }

                // Clearing the snapshot makes later calls no-ops until the next SetHeroIdsSynced.
                mHeroIdsSynced = null;
            }
        }

        public void OnClick_ActiveFormation()
        {
            // The confirmation text depends on the toggle's new value, which has already flipped.
            PopupMessageBox.ShowEx(Localization.GetText("UI_FORMATION_CHANGE_ACTIVE"), formationActToggle.value ?
                    Localization.GetText("UI_CONFIRM_FORMATION_ACTIVE") : Localization.GetText("UI_CONFIRM_FORMATION_INACTIVE"),
                    eMessageBoxType.OK_CANCEL, OnConfirm_ChangeFormationActive);
        }

        private void OnConfirm_ChangeFormationActive(eMessageBoxResult result)
        {
            if (result == eMessageBoxResult.OK)
            {
                Avatar.Instance.SetFormationActivate(currentGroup, formationActToggle.value);
            }
            else
            {
                // Cancel flips the toggle back, so it again shows the stored state.
                formationActToggle.Set(!formationActToggle.value, false);
            }
        }

        public void OnClick_FormationHeroSlot()
        {
            // Opens the hero inventory for the main part of the currently selected slot.
            PopupUI.CreateAsync<PopupHeroInventory>(new object[] { currentGroup, eTeamPart.Main, mSelectFormationSlot.mPos });
        }
    }
}
