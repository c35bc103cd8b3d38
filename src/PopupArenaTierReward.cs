/*
 * Asks the server for the arena season's per-tier reward flags and shows one slot for each tier.
 * Slots are reused from the grid's existing children or cloned from a template, and tiers with no
 * reward item are then hidden. A failed response shows a season-ended message and closes the
 * popup.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using TalvoVia;
using TalvoVia.C2S;

namespace TalvoVia
{
    public class PopupArenaTierReward : PopupUI
    {
        public UIScrollView rewardScrollView = null;
        public UIGrid rewardGrid = null;

        public UIArenaTierRewardSlot rewardSlot = null;

        public override void Init(params object[] parms)
        {
            base.Init(parms);


            // Children are captured before the request, so the callback reuses the slots that
            // existed when Init ran.
            List<Transform> childs = rewardGrid.GetChildList();




            ArenaSeasonIsRewardsRequest request = new ArenaSeasonIsRewardsRequest();
            Singleton<Network>.Instance.SendPacketAsync<ArenaSeasonIsRewardsRequest, ArenaSeasonIsRewardsResponse>(
                request,
                (req, resp) =>
                {
                    if (resp.result == peArenaBattleResult.SUCCESS)
                    {
                        List<GameObject> slotObjects = new List<GameObject>();

                        // Children beyond isRewards.Length are left as they were.
                        for (int i = 0; i < resp.isRewards.Length; ++i)
                        {
                            GameObject slotObject = null;

                            if (i >= childs.Count)
                            {
                                slotObject = NGUITools.AddChild(rewardGrid.gameObject, rewardSlot.gameObject);
                            }
                            else
                            {
                                slotObject = childs[i].gameObject;
                            }

                            slotObjects.Add(slotObject);

                            UIArenaTierRewardSlot slot = slotObject.GetComponent<UIArenaTierRewardSlot>();
                            slot.Init(i, resp.isRewards[i]);
                        }


                        //except none
                        for (int i = 0; i < resp.isRewards.Length; ++i)
                        {
                            // arenaTierData is read at the same index as isRewards, so the two
                            // must line up tier by tier, and the table needs at least as many
                            // entries as the response.
                            if (string.IsNullOrEmpty(DataManager.arenaTierData[i].rewardItemId))
                            {
                                slotObjects[i].SetActive(false);
                            }
                        }




                        // Repositions the grid after hiding slots, then moves the scroll view back
                        // to its start.
                        rewardGrid.Reposition();
                        rewardScrollView.ResetPosition();
                    }
                    else
                    {
                        SystemMessageUI.Show(Localization.GetText("UI_ARENA_END_SEASON"));


                        Close(true);
                    }
                },
                PacketSendType.Default);
        }
    }
}
