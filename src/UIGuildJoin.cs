/*
 * Drives the guild-joining panel. When the avatar's join state is Wait, it fetches the single
 * guild the player has applied to and shows how long ago the request was made. Otherwise it shows
 * a recommended guild list from the server, sorted by each guild's count field with the largest
 * first. That list is cached in mGuildList across Init calls and drawn five entries per page into
 * reusable table children, with an add button that reveals the next page. Refresh is limited to
 * one request per ten seconds through lastRecommendTime. Cancelling a pending application resets
 * the avatar's guild state and reinitialises the parent GuildUI on the JOIN category.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using TalvoVia.C2S;

namespace TalvoVia
{
    public class UIGuildJoin : UIGuild
    {
        public GuildUI                  guildUI;
        /// <summary>
        /// Exactly one of recommendObj and waitObj is shown for the Out and Wait states; any other
        /// join state hides both.
        /// </summary>
        public GameObject               recommendObj;
        public GameObject               waitObj;
        public UIGuildSlot              waitGuildSlot;
        public UILabel                  requestTimeLabel;
        public UIScrollView             scrollView;
        public UITable                  guildTable;
        public GameObject               guildObj;
        /// <summary>
        /// Button that reveals the next page; it is moved to the last sibling so it stays below the
        /// guild rows.
        /// </summary>
        public GameObject               addObj;

        /// <summary>
        /// Guild the player has applied to, filled from the wait-info response.
        /// </summary>
        protected PM_GuildMini                  mGuild;
        /// <summary>
        /// Cached recommendation list; while it is non-null, Init redraws from it without a network
        /// request, and only Refresh fetches a new one.
        /// </summary>
        protected List<PM_GuildMini>    mGuildList;
        /// <summary>
        /// Time of the last recommendation response, set on response rather than on send; Awake
        /// seeds it, so a Refresh within ten seconds of Awake is refused.
        /// </summary>
        DateTime        lastRecommendTime;
        /// <summary>
        /// Number of five-entry pages currently shown, starting at 1.
        /// </summary>
        int             pageNum;

        void Awake()
        {
            lastRecommendTime = DateTime.UtcNow;
        }

        public override void Init()
        {
            recommendObj.SetActive(Avatar.Instance.guildJoinState == eGuildJoinState.Out);
            waitObj.SetActive(Avatar.Instance.guildJoinState == eGuildJoinState.Wait);

            // Every existing row is hidden first so stale entries stay hidden until a redraw or an
            // asynchronous response fills the table again.
            for (int i = 0; i < guildTable.transform.childCount; ++i)
            {
                guildTable.transform.GetChild(i).gameObject.SetActive(false);
            }
            pageNum = 1;

            if (Avatar.Instance.guildJoinState == eGuildJoinState.Wait)
            {
                WaitGuildInfoRequest();
            }
            else
            {
                if (mGuildList != null)
                {
                    pageNum = 1;
                    SetGuildList();
                }
                else
                {
                    RecommendGuildRequest();
                }
            }
        }

        private void WaitGuildInfoRequest()
        {
            WaitGuildInfoRequest waitGuildRequest = new WaitGuildInfoRequest();
            Network.Instance.SendPacketAsync<WaitGuildInfoRequest, WaitGuildInfoResponse>(waitGuildRequest, (request, response) =>
            {
                if (response.result)
                {
                    mGuild = response.guild;
                    waitGuildSlot.Init(mGuild, true);
                    requestTimeLabel.text = Localization.GetText("UI_REQUEST") + " : ";
                    // elapsedTime is in seconds and integer-divided into the largest band. For
                    // example, 90000 gives 1 day, and exactly 86400 falls to the hour band as 24
                    // hours. Values of 60 or less show the seconds text with no number.
                    if (response.elapsedTime > 24 * 3600)
                    {
                        requestTimeLabel.text += Localization.GetTextFormat("UI_ELAPSED_DAY", response.elapsedTime / (24 * 3600));
                    }
                    else if (response.elapsedTime > 3600)
                    {
                        requestTimeLabel.text += Localization.GetTextFormat("UI_ELAPSED_HOUR", response.elapsedTime / 3600);
                    }
                    else if (response.elapsedTime > 60)
                    {
                        requestTimeLabel.text += Localization.GetTextFormat("UI_ELAPSED_MINUTE", response.elapsedTime / 60);
                    }
                    else
                    {
                        requestTimeLabel.text += Localization.GetText("UI_ELAPSED_SECOND");
                    }
                }
                else
                {
                    // If the server reports no pending guild, the parent UI is reinitialised on
                    // the JOIN category instead of showing the wait slot.
                    guildUI.Init(eGuildCategory.JOIN);
                }
            });
        }

        private void RecommendGuildRequest()
        {
            GuildRecommendListRequest guildRecomListRequest = new GuildRecommendListRequest();
            Network.Instance.SendPacketAsync<GuildRecommendListRequest, GuildRecommendListResponse>(guildRecomListRequest, (request, response) =>
            {
                mGuildList = response.guilds;
                // Sorts in place by count, largest first, because the comparison is reversed (y
                // against x).
                mGuildList.Sort((x, y) => { return y.count.CompareTo(x.count); });
                lastRecommendTime = DateTime.UtcNow;
                pageNum = 1;
                SetGuildList();
            });
        }

        /// <summary>
        /// Shows min(5 × pageNum, list size) guilds. For example, 12 guilds on page 2 show 10 rows,
        /// and page 3 shows all 12. Existing table children are reused, and new ones are cloned
        /// from the guildObj template only when there are too few.
        /// </summary>
        private void SetGuildList()
        {
            int guildCount = 0;
            if (mGuildList == null || mGuildList.Count == 0)
            {
                for (int i = 0; i < guildTable.transform.childCount; ++i)
                {
                    guildTable.transform.GetChild(i).gameObject.SetActive(false);
                }
                return;
            }
            guildCount = Mathf.Min(5 * pageNum, mGuildList.Count);

            int num = Mathf.Min(guildCount, guildTable.transform.childCount);
            for (int i = 0; i < num; ++i)
            {
                guildTable.transform.GetChild(i).gameObject.SetActive(true);
            }
            // Children beyond the shown count are hidden, not destroyed, so a later redraw can
            // reuse them.
            for (int i = num; i < guildTable.transform.childCount; ++i)
            {
                guildTable.transform.GetChild(i).gameObject.SetActive(false);
            }

            addObj.SetActive(false);

            List<Transform> gridList = guildTable.GetChildList();
            for (int index = 0; index < guildCount; ++index)
            {
                GameObject control;
                if (index >= gridList.Count)
                {
                    control = NGUITools.AddChild(guildTable.gameObject, guildObj);
                }
                else
                {
                    control = gridList[index].gameObject;
                }

                UIGuildSlot slot = control.GetComponent<UIGuildSlot>();
                slot.Init(mGuildList[index], true);
            }

            // Visibility depends only on the total list size being over five, not on pageNum.
            if (mGuildList.Count > 5)
                addObj.SetActive(true);
            addObj.transform.SetAsLastSibling();
            // The table is repositioned after the add button is moved last, and then the scroll
            // view is reset to show the top.
            guildTable.Reposition();
            scrollView.ResetPosition();
        }

        private void GuildJoinCancelRequest()
        {
            GuildJoinCancelRequest request = new GuildJoinCancelRequest();
            request.playerId = Avatar.Instance.uid;
            // Sends the avatar's own uid together with its current join state.
            request.joinState = Avatar.Instance.guildJoinState;

            Network.Instance.SendPacketAsync<GuildJoinCancelRequest, GuildJoinCancelResponse>(request, (request0, response) =>
            {
                if (response.result)
                {
                    SystemMessageUI.Show(Localization.GetText("UI_GUILD_JOIN_CANCEL_DONE"));
                    Avatar.Instance.guildName = string.Empty;
                    Avatar.Instance.guildJoinState = eGuildJoinState.Out;
                }
                else
                {
                    SystemMessageUI.Show(Localization.GetText("UI_DONE_PROCESS"));
                }
                // Runs on success and on failure alike, so the panel is rebuilt from whatever
                // state the avatar now has.
                guildUI.Init(eGuildCategory.JOIN);
            });
        }

        public void OnClick_JoinCancel()
        {
            string caption = Localization.GetText("UI_QUESTION_JOIN_CANCEL");
            // The cancel request is sent only from the OK callback of the confirmation popup.
            PopupMessageBox.Show(string.Empty, caption, eMessageBoxType.OK_CANCEL, () =>
            {
                GuildJoinCancelRequest();
            });
        }

        public void OnClick_Refresh()
        {
            // Elapsed time is truncated to whole seconds. For example, 7.9 s becomes 7, leaving a
            // wait of 3.
            int secondAfter = (int)(DateTime.UtcNow - lastRecommendTime).TotalSeconds;
            if (secondAfter >= 10)
            {
                RecommendGuildRequest();
            }
            else
            {
                int secondLeft = 10 - secondAfter;
                SystemMessageUI.Show(Localization.GetTextFormat("UI_WAIT_SEC_RETRY", secondLeft));
            }
        }

        public void OnClick_AddSlot()
        {
            // pageNum has no upper bound; SetGuildList clamps the row count to the list size.
            pageNum++;
            SetGuildList();
        }
    }
}
