/*
 * Shows the quest list for a category, rebuilding a pool of slot objects from a server
 * QuestListResponse. Awake wires the category buttons, Init sets the title and selects Daily, and
 * SetCategory resets the page before calling RequestQuestGroup. The response handler joins each
 * server entry with its QuestGroupData from DataManager, copies progress into the matching step,
 * counts finished but unreceived quests into Inventory.IsQuestAlarm, and passes the list to
 * SetQuestList. SetQuestList reuses or adds grid children, gives quests with more than five
 * rewards extra slots, and hides the leftovers.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using DG.Tweening;
using TalvoVia.C2S;
using DestMath;

namespace TalvoVia
{
    public class QuestUI : UI
    {
        public UIGrid categoryGrid;
        public GameObject categoryObj;

        public UIScrollView scrollView;
        public UIGrid mailGrid;
        public GameObject mailObj;

        /// <summary>
        /// Last list passed to SetQuestList, in response order.
        /// </summary>
        private List<QuestGroupData> m_QuestLis;

        /// <summary>
        /// Page count; SetQuestList shows at most 30 quests per page, so page 1 shows up to 30.
        /// Reset to 1 on every category change.
        /// </summary>
        protected int mPageNum;
        protected eQuestTypeCategory mCurrentCategory;

        private void Awake()
        {
            // Resets the scroll view each time the grid repositions, so a rebuilt list starts back
            // at its start position.
            mailGrid.onReposition = scrollView.ResetPosition;

            // The first category button is categoryObj itself and any further ones are cloned from
            // it under categoryGrid; with len at 1, only the button for enum value 0 is set up.
            for (int i = 0, len = 1; i < len; i++)
            {
                GameObject go;
                if (i == 0)
                {
                    go = categoryObj;
                }
                else
                {
                    go = NGUITools.AddChild(categoryGrid.gameObject, categoryObj);
                }

                // Declared inside the loop so each click lambda captures its own category rather
                // than the shared loop counter.
                eQuestTypeCategory category = (eQuestTypeCategory)i;
                UIEventTrigger evt = NGUITools.AddMissingComponent<UIEventTrigger>(go);
                EventDelegate.Set(evt.onClick, () => { SetCategory(category); });

                UILabel[] labels = go.GetComponentsInChildren<UILabel>();
                // The key comes from the enum name, e.g. Daily gives UI_QUEST_DAILY after ToUpper.
                labels[0].text = Localization.GetText(string.Format("UI_QUEST_{0}", category).ToUpper());
            }
            categoryGrid.repositionNow = true;
        }

        public override void Init(params object[] parms)
        {
            base.Init(parms);

            TopFrameUI.current.SetTitleText(Localization.GetText(string.Format("UI_EVENT")));
            // Opening always selects Daily, which also sends the first quest request.
            SetCategory(eQuestTypeCategory.Daily);           

        }       

        private void SelectToggle(UIGrid grid, int childIndex)
        {
            Transform child = grid.transform.GetChild(childIndex);
            if (child)
            {
                UIToggle toggle = child.GetComponent<UIToggle>();
                if (toggle)
                {
                    // instantTween is on only around Set, so the toggle jumps to checked without
                    // animating, then normal tweening is restored.
                    toggle.instantTween = true;
                    toggle.Set(true);
                    toggle.instantTween = false;
                }
            }
        }

        public void SetCategory(eQuestTypeCategory category)
        {            
            // Only Daily is handled; other categories show a placeholder message and leave the
            // current list untouched.
            if (category != eQuestTypeCategory.Daily)
            {
                SystemMessageUI.Show("coming soon.");
                return;
            }

            SelectToggle(categoryGrid, (int)category);
            
            // The grid stays hidden until the reply arrives so the previous list is not shown
            // meanwhile.
            mailGrid.gameObject.SetActive(false);
           
            mCurrentCategory = category;

            mPageNum = 1;
            RequestQuestGroup();
        }

        private void RequestQuestGroup()
        {
            // The alarm count is zeroed before the request and set again once the reply has been
            // counted.
            int alarm_count = 0;
            
            Inventory.IsQuestAlarm = alarm_count;

            QuestListRequest req = new QuestListRequest();
            Singleton<Network>.Instance.SendPacketAsync<QuestListRequest, QuestListResponse>(req,
                (request, response) =>
                {
                    List<QuestGroupData> _QuestList = new List<QuestGroupData>();
                    for (int i = 0; i < response.questList.Count; i++)
                    {
                        QuestGroupData _Group = DataManager.GetQuestGroupType(response.questList[i].questGroupID);
                        if (_Group != null)
                        {
                            for (int j = 0; j < _Group.kQuestArr.Length; j++)
                            {
                                // An entry is used only when its step matches a quest in the group
                                // and the group's type is the current category; that quest takes
                                // the server's acquire, require and received values. The group is
                                // added once per matching quest, so two quests with the same step
                                // would list it twice.
                                if (_Group.kQuestArr[j].iStep == response.questList[i].step && _Group.eQuestType == mCurrentCategory)
                                {
                                    _Group.kQuestArr[j].iAcquire = response.questList[i].iAcquire;
                                    _Group.kQuestArr[j].iRequire = response.questList[i].iRequire;
                                    _Group.kQuestArr[j].bReceives = response.questList[i].bReceives;
                                    
                                    _QuestList.Add(_Group);


                                    // A quest counts toward the alarm when progress equals the
                                    // requirement and it is not received: 5 of 5 adds 1, while 6
                                    // of 5 does not, since the test is equality.
                                    if (response.questList[i].bReceives == false && response.questList[i].iAcquire == response.questList[i].iRequire)
                                    {
                                        alarm_count++;
                                    }
                                }
                            }
                        }
                    }

                    SetQuestList(_QuestList);

                    Inventory.IsQuestAlarm = alarm_count;

                }, PacketSendType.Default);
        }

        private void SetQuestList(List<QuestGroupData> _kQuestList)
        {
            m_QuestLis = _kQuestList;
            
            
            // An empty list hides the scroll view and grid but keeps existing slots for reuse.
            if (m_QuestLis.Count == 0)
            {
                scrollView.gameObject.SetActive(false);
               
                mailGrid.gameObject.SetActive(false);
                
                return;
            }

            scrollView.gameObject.SetActive(true);
            mailGrid.gameObject.SetActive(true);
            // Reused slots are reactivated first, and slots beyond the new count are hidden again
            // after filling.
            for (int i = 0; i < mailGrid.transform.childCount; i++)
            {
                mailGrid.transform.GetChild(i).gameObject.SetActive(true);
            }

            List<Transform> slotLis = mailGrid.GetChildList();
            int slotIdx = 0;

            // Fills at most 30 * mPageNum quests; slotIdx advances separately because one quest
            // can take several slots.
            for (int i = 0, len = Mathf.Min(30 * mPageNum, m_QuestLis.Count); i < len; i++)
            {
                GameObject go;

                // Reuses an existing child slot when one is left and clones mailObj otherwise.
                if (slotIdx > slotLis.Count - 1)
                {
                    go = NGUITools.AddChild(mailGrid.gameObject, mailObj);
                }
                else
                {
                    go = slotLis[slotIdx].gameObject;
                }
                slotIdx++;

                UIQuestSlot uiQ = go.GetComponent<UIQuestSlot>();
                // The second argument is the slot's index within its quest: 0 for the first slot
                // and m + 1 for each overflow slot below.
                uiQ.Init(m_QuestLis[i], 0);

                // Only the first quest's reward array decides how many overflow slots the group
                // gets.
                if (m_QuestLis[i].kQuestArr[0].kRewardArr != null)
                {
                    // Each slot holds 5 rewards. Extra slots are added for the overflow: 6 to 10
                    // rewards add 1 slot and 11 rewards add 2 (as (11-1)/5 = 2). Existing slots
                    // are reused before new ones are added.
                    if (m_QuestLis[i].kQuestArr[0].kRewardArr.Length > 5)
                    {
                        int nffg = (m_QuestLis[i].kQuestArr[0].kRewardArr.Length - 1) / 5;
                        for (int m = 0; m < nffg; m++)
                        {
                            // Same reuse-or-add rule as the main slot, sharing slotIdx so a
                            // quest's slots stay together in order.
                            GameObject go2 = slotIdx < slotLis.Count ? slotLis[slotIdx].gameObject : NGUITools.AddChild(mailGrid.gameObject, mailObj);
                            slotIdx++;

                            UIQuestSlot uiQ2 = go2.GetComponent<UIQuestSlot>();
                            uiQ2.Init(m_QuestLis[i], m + 1);
                        }
                    }
                }
            }

            // Hides pooled slots past the last one used; all had been reactivated above.
            for (int k = slotIdx; k < slotLis.Count; k++)
            {
                slotLis[k].gameObject.SetActive(false);
            }

            // Reposition fires onReposition, which resets the scroll view as wired in Awake.
            mailGrid.Reposition();
           
        }
    }
}
