/*
 * Searches guilds by name. The typed text is sent to the server, and results are sorted by name
 * and drawn five per page into reusable table rows, with an add button for more. A search is
 * refused when the input is empty or the avatar's join state is not Out; in the latter case the
 * parent switches to the JOIN category. Searches are limited to one every three seconds through
 * lastSearchTime. Init hides the rows and resets the page but keeps mGuilds.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using TalvoVia.C2S;

namespace TalvoVia
{
    public class UIGuildSearch : UIGuild
    {
        public GuildUI                      guildUI;
        public UIInput                      guildNameInput;
        public UILabel                      statusLabel;
        public UIScrollView                 scrollView;
        public UITable                      guildTable;
        public GameObject                   guildObj;
        public GameObject                   addObj;

        /// <summary>
        /// The last search result, replaced on each response.
        /// </summary>
        protected List<PM_GuildMini>      mGuilds;
        DateTime                            lastSearchTime;
        int             pageNum;

        void Awake()
        {
            // Backdated by three seconds so the first search passes the secondAfter >= 3 check.
            lastSearchTime = DateTime.UtcNow.AddSeconds(-3);
        }

        /// <summary>
        /// mGuilds is not cleared here, so pressing the add button next would redraw the previous
        /// results.
        /// </summary>
        public override void Init()
        {
            guildNameInput.defaultText = Localization.GetText("UI_NICKNAME_INPUT");
            pageNum = 1;

            for (int i = 0; i < guildTable.transform.childCount; ++i)
            {
                guildTable.transform.GetChild(i).gameObject.SetActive(false);
            }
        }

        public void OnClick_Search()
        {
            if (string.IsNullOrEmpty(guildNameInput.value))
            {
                statusLabel.text = Localization.GetTextFormat("UI_INPUT_GUILD_NAME");
                return;
            }

            if (Avatar.Instance.guildJoinState != eGuildJoinState.Out)
            {
                guildUI.SetCategory(eGuildCategory.JOIN);
                SystemMessageUI.Show(Localization.GetText("UI_CANT_GUILD_JOIN"));
                return;
            }

            // Truncated to whole seconds. For example, 2.4 s becomes 2, so the message asks for a
            // 1-second wait.
            int secondAfter = (int)(DateTime.UtcNow - lastSearchTime).TotalSeconds;
            if (secondAfter >= 3)
            {
                GuildSearchListRequest();
            }
            else
            {
                int secondLeft = 3 - secondAfter;
                SystemMessageUI.Show(Localization.GetTextFormat("UI_WAIT_SEC_RETRY", secondLeft));
            }
        }

        private void SetGuildList()
        {
            int guildCount = 0;
            // An empty or missing result shows the empty-search status and hides every row.
            if (mGuilds == null || mGuilds.Count == 0)
            {
                statusLabel.text = Localization.GetText("UI_SEARCH_EMPTY");
                for (int i = 0; i < guildTable.transform.childCount; ++i)
                {
                    guildTable.transform.GetChild(i).gameObject.SetActive(false);
                }
                return;
            }
            else
            {
                statusLabel.text = string.Empty;
            }
            // For example, 7 results on page 1 show 5 rows and on page 2 show all 7.
            guildCount = Mathf.Min(5 * pageNum, mGuilds.Count);

            int num = Mathf.Min(guildCount, guildTable.transform.childCount);
            for (int i = 0; i < num; ++i)
            {
                guildTable.transform.GetChild(i).gameObject.SetActive(true);
            }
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
                slot.Init(mGuilds[index], true);
            }

            // Visibility depends on the total over five, not on the current page.
            if (mGuilds.Count > 5)
                addObj.SetActive(true);
            addObj.transform.SetAsLastSibling();
            guildTable.Reposition();
            scrollView.ResetPosition();
        }

        private void GuildSearchListRequest()
        {
            GuildSearchListRequest request = new GuildSearchListRequest();
            // The raw input text is sent unchanged.
            request.guildName = guildNameInput.value;

            Network.Instance.SendPacketAsync<GuildSearchListRequest, GuildSearchListResponse>(request, (request0, response) =>
            {
                mGuilds = response.guilds;
                // string.CompareTo compares using the current culture, so the order can differ
                // between locales.
                mGuilds.Sort((x, y) => { return x.name.CompareTo(y.name); });
                // Stamped on response, so a slow reply extends the three-second wait.
                lastSearchTime = DateTime.UtcNow;
                pageNum = 1;
                SetGuildList();
            });
        }

        public void OnClick_AddSlot()
        {
            // Each press adds five rows; SetGuildList clamps the count to the result size.
            pageNum++;
            SetGuildList();
        }
    }
}
