/*
 * Drives the guild screen, switching between a tabbed join/search/create area and a guild detail
 * view built from server data. Awake builds the category tabs and the rank-ratio help tooltip once
 * and hides every guild-only control; Init then picks the tab view or the player's own guild
 * depending on the avatar's join state. SetGuild asks the server for a guild by name and stores
 * the reply in mGuild, which the member lists, the wait list and the popup handlers all read
 * afterwards. The member and wait-list tables reuse existing child slots, hide the extra ones and
 * clone the template when more are needed.
 */
using System;
using System.Linq;
using UnityEngine;

namespace TalvoVia
{
    public class GuildUI : UI
    {
        public GameObject joinObj;
        public GameObject searchObj;
        public GameObject createObj;
        public GameObject guildObj;

        public UIGrid categoryGrid;
        public GameObject categoryObj;

        public UIScrollView scrollView;
        public UIGuildSlot guildSlot;
        public UITable memberTable;
        public GameObject memberObj;

        public UIScrollView waitScrollView;
        public UITable waitMemberTable;
        public GameObject waitMemberObj;

        public UIButton initButton;
        public UISprite joinBGSprite;

        public UIButton settingButton;
        public UIButton waitListButton;
        public UIButton memberButton;
        public UIButton rankingButton;
        public UIButton guildUpgradeButton;
        public UIButton guildJoinButton;
        public UIButton guildNoticeButton;
        public BoxCollider2D guildMarkCollider;

        public GameObject guildMemberObj;
        public GameObject guildTempMemberObj;

        public UIEventTrigger helpTooltipTrigger;

        /// <summary>
        /// Last tab shown by SetCategory; OnClick_Init passes it back to Init so the tab view
        /// reopens on the same tab.
        /// </summary>
        protected eGuildCategory mCategory;
        /// <summary>
        /// Guild data from the most recent info response or from SetGuild(PM_Guild); the member
        /// lists, GetExpelCount and the popup handlers all read it, so a guild must be loaded
        /// before any of them runs.
        /// </summary>
        protected PM_Guild mGuild;

        public UIGuild uiGuild { get; protected set; }

        private void Awake()
        {
            // Builds one tab per enum member, so the tab's child index in the grid equals the
            // category's integer value, which SetCategory relies on.
            int count = System.Enum.GetNames(typeof(eGuildCategory)).Length;
            for (int i = 0; i < count; i++)
            {
                GameObject obj;
                // The first tab reuses the template object already in the grid, and the rest are
                // clones of it, so the grid ends up with exactly one tab per category.
                if (0 == i)   obj = categoryObj;
                else          obj = NGUITools.AddChild(categoryGrid.gameObject, categoryObj);

                // Copied into a per-iteration local so each click delegate keeps its own category
                // instead of sharing the loop variable.
                var category = (eGuildCategory)i;
                var eventTrigger = NGUITools.AddMissingComponent<UIEventTrigger>(obj);
                EventDelegate.Set(eventTrigger.onClick, 
                    delegate() {
                        SetCategory(category);
                    });
                
                var labels = obj.GetComponentsInChildren<UILabel>();
                // The key is the category name upper-cased, e.g. SEARCH gives "UI_GUILD_SEARCH";
                // the first two labels get the same text, so each tab needs at least two UILabel
                // children.
                labels[0].text = Localization.GetText(string.Format("UI_GUILD_{0}", category).ToUpper());
                labels[1].text = labels[0].text;
            }
            
            string title = Localization.GetText("UI_GUILD_POINT");
            string message = Localization.GetText("UI_GUILD_POINT_DESC") + "\n\n";
            int lastIndex = DataManager.guildRankRatioData.Length - 1;
            for (int i = 0; i < DataManager.guildRankRatioData.Length; i++)
            {
                int minRank = DataManager.guildRankRatioData[i].rank;
                // Each row spans from its own rank up to one below the next row's rank, and the
                // last row ends at 50; with ranks 1, 4, 11 the rows read 1–3, 4–10 and 11–50.
                int maxRank = (i < lastIndex) ? DataManager.guildRankRatioData[i + 1].rank - 1 : 50;
                // The ratio is shown as a whole percent, truncated, so 0.255 becomes 25.
                int ratio = (int)(DataManager.guildRankRatioData[i].ratio * 100);
                message += Localization.GetTextFormat("UI_GUILD_RATIO", minRank, maxRank, ratio) + "\n";
            }
            
            // The tooltip shows only while the help trigger is held down and hides on release; the
            // message is built once here.
            EventDelegate.Set(helpTooltipTrigger.onPress, 
                delegate() { 
                    TooltipUI.Show(title, message);
                });
            EventDelegate.Set(helpTooltipTrigger.onRelease, 
                delegate() {
                    TooltipUI.Hide();
                });

            // Every guild-only control starts hidden; SetMyGuildMember and SetGuildMember turn on
            // the ones that fit the view.
            settingButton.gameObject.SetActive(false);
            waitListButton.gameObject.SetActive(false);
            memberButton.gameObject.SetActive(false);
            rankingButton.gameObject.SetActive(false);
            guildUpgradeButton.gameObject.SetActive(false);
            guildJoinButton.gameObject.SetActive(false);
            guildNoticeButton.gameObject.SetActive(false);
            
            guildMarkCollider.enabled = false;

            guildMemberObj.SetActive(false);
            guildTempMemberObj.SetActive(false);
        }

        public override void Init(params object[] parms)
        {
            TopFrameUI.current.SetTitleText(Localization.GetText("UI_GUILD"));
            TopFrameUI.current.SetActiveResources(true, true, false, true, true);

            memberButton.gameObject.SetActive(false);
            waitListButton.gameObject.SetActive(false);
            guildMemberObj.SetActive(true);
            guildTempMemberObj.SetActive(false);

            // A player not in a guild gets the tab view, on the category passed as the first
            // parameter or JOIN when there is none; a member goes straight to their own guild.
            if (Avatar.Instance.guildJoinState != eGuildJoinState.Join)
            {
                eGuildCategory category = (0 < parms.Length) ? (eGuildCategory)parms[0] : eGuildCategory.JOIN;
                SetCategory(category);
            }
            else
            {
                SetGuild(Avatar.Instance.guildName);
            }
        }

        /// <summary>
        /// Reads mGuild, so it only works once a guild has been loaded.
        /// </summary>
        public int GetExpelCount()
        {
            return mGuild.expelCount;
        }

        private void SelectToggle(UIGrid grid, int childIndex)
        {
            var child = grid.GetChild(childIndex);
            if (child)
            {
                var toggleBtn = child.GetComponent<UIToggle>();
                if (toggleBtn)
                {
                    // Turns tweening off for this one Set call so the tab switches to its selected
                    // look at once instead of animating.
                    toggleBtn.instantTween = true;
                    toggleBtn.Set(true);
                    toggleBtn.instantTween = false;
                }
            }
        }

        public void SetCategory(eGuildCategory category)
        {
            categoryGrid.gameObject.SetActive(true);
            joinBGSprite.gameObject.SetActive(true);

            int tabIndex = (int)category;
            SelectToggle(categoryGrid, tabIndex);

            mCategory = category;
            guildObj.SetActive(false);
            // Only the panel whose index matches the tab stays active, so JOIN, SEARCH and CREATE
            // must keep values 0, 1 and 2.
            joinObj.SetActive(0 == tabIndex);
            searchObj.SetActive(1 == tabIndex);
            createObj.SetActive(2 == tabIndex);
            // For any category outside these three cases, uiGuild keeps whatever value it had
            // before.
            switch (category)
            {
                case eGuildCategory.JOIN:    uiGuild = joinObj.GetComponent<UIGuildJoin>();      break;
                case eGuildCategory.SEARCH:  uiGuild = searchObj.GetComponent<UIGuildSearch>();  break;
                case eGuildCategory.CREATE:  uiGuild = createObj.GetComponent<UIGuildCreate>();  break;
            }

            if (uiGuild)
            {
                uiGuild.Init();                
            }
        }

        /// <summary>
        /// The view switches to the guild panel at once, but the members fill in only when the
        /// server answers; isMyGuild chooses between the management list and the read-only list.
        /// </summary>
        public void SetGuild(string guildName, bool isMyGuild = true)
        {
            categoryGrid.gameObject.SetActive(false);
            joinBGSprite.gameObject.SetActive(false);

            joinObj.SetActive(false);
            searchObj.SetActive(false);
            createObj.SetActive(false);
            guildObj.SetActive(true);

            var request = new C2S.GuildInfoRequest();
            request.guildName = guildName;
            // mGuild is replaced inside the callback, so code that runs before the reply still
            // sees the previous guild.
            Singleton<Network>.Instance.SendPacketAsync<C2S.GuildInfoRequest, C2S.GuildInfoResponse>(request, (r, response) => {
                mGuild = response.guild;
                guildSlot.Init(mGuild);
                if (isMyGuild) 
                    SetMyGuildMember();
                else        
                    SetGuildMember();
            });
        }

        /// <summary>
        /// Takes guild data already in hand, with no server call, and always shows it as the
        /// player's own guild.
        /// </summary>
        public void SetGuild(PM_Guild guild)
        {
            mGuild = guild;
            guildSlot.Init(mGuild);
            SetMyGuildMember();
        }

        private void SetMyGuildMember()
        {
            memberObj.SetActive(true);
            initButton.gameObject.SetActive(false);

            // Hides pooled rows beyond the current member count, e.g. 12 children for 8 members
            // hides rows 8–11.
            for (int i = mGuild.members.Length; i < memberTable.transform.childCount; i++)
                memberTable.transform.GetChild(i).gameObject.SetActive(false);

            var childList = memberTable.GetChildList();
            var members = mGuild.members.ToList();
            // Sorts by rank, highest first, then by donations, so row order differs from the
            // server's order.
            members.Sort(Compare);
            // The avatar must be in the member list; if it is missing, FindIndex gives -1 and the
            // next line's index access throws.
            int myIndex = members.FindIndex(mem => mem.uid == Avatar.Instance.uid);
            int memRank = (int)members[myIndex].rank;
            rankingButton.gameObject.SetActive(true);
            guildUpgradeButton.gameObject.SetActive(true);
            guildJoinButton.gameObject.SetActive(false);
            // A rank value of 2 or more shows the wait-list button, and 3 also unlocks guild
            // settings and the clickable guild mark.
            waitListButton.gameObject.SetActive(2 <= memRank);
            guildNoticeButton.gameObject.SetActive(true);
            if (3 == memRank)
            {
                settingButton.gameObject.SetActive(true);
                guildMarkCollider.enabled = true;
            }

            for (int i = 0; i < members.Count; i++)
            {
                GameObject obj;
                if (i >= childList.Count)   obj = NGUITools.AddChild(memberTable.gameObject, memberObj);
                else                        obj = childList[i].gameObject;
                
                members[i].guildName = mGuild.name;
                members[i].guildJoinState = eGuildJoinState.Join;

                var slot = obj.GetComponent<UIGuildMemberSlot>();
                slot.Init(members[i]);
                // Other members' level labels turn green, while the player's own row keeps its
                // existing colour.
                slot.playerProfile.levelLabel.color = (i == myIndex) ? slot.playerProfile.levelLabel.color : Color.green;
                slot.townButton.gameObject.SetActive(!(i == myIndex));
                // Every action button is reset to hidden first, because reused rows may still show
                // buttons set up for a different member.
                slot.dropOutButton.gameObject.SetActive(false);
                slot.impeachButton.gameObject.SetActive(false);
                slot.rankDownButton.gameObject.SetActive(false);
                slot.rankUpButton.gameObject.SetActive(false);
                slot.delegateButton.gameObject.SetActive(false);
                // Own row: a leave button. Master row: impeach. Lower-ranked row: an expel button,
                // plus a delegate button for a rank-3 viewer, and rank-up for Common or rank-down
                // for Elder.
                if (i == myIndex)
                {
                    slot.dropOutButton.gameObject.SetActive(true);
                    slot.dropOutLabel.text = Localization.GetText("UI_DROP_OUT");
                }
                else if (members[i].rank == eRankType.Master)
                {
                    slot.impeachButton.gameObject.SetActive(true);
                }
                else if (memRank > (int)members[i].rank)
                {
                    if (3 == memRank)
                    {
                        slot.delegateButton.gameObject.SetActive(true);
                    }
                    slot.dropOutButton.gameObject.SetActive(true);
                    slot.dropOutLabel.text = Localization.GetText("UI_EXPEL");
                    if (members[i].rank == eRankType.Common)
                    {
                        slot.rankUpButton.gameObject.SetActive(true);
                    }
                    else if (members[i].rank == eRankType.Elder)
                    {
                        slot.rankDownButton.gameObject.SetActive(true);
                    }
                }
            }

            // The table is repositioned and the scroll reset only after all rows exist, so rows
            // just added are laid out and the list starts at the top.
            memberTable.Reposition();
            scrollView.ResetPosition();
        }

        /// <summary>
        /// Read-only view of another guild: shows the join button and initButton, which returns to
        /// the tab view through OnClick_Init, and hides every per-member action.
        /// </summary>
        private void SetGuildMember()
        {
            memberObj.SetActive(true);
            initButton.gameObject.SetActive(true);

            for (int i = mGuild.members.Length; i < memberTable.transform.childCount; i++)
                memberTable.transform.GetChild(i).gameObject.SetActive(false);

            var childList = memberTable.GetChildList();
            var members = mGuild.members.ToList();
            members.Sort(Compare);
            guildJoinButton.gameObject.SetActive(true);
            settingButton.gameObject.SetActive(false);
            guildUpgradeButton.gameObject.SetActive(false);

            for (int i = 0; i < members.Count; i++)
            {
                GameObject obj;
                if (i >= childList.Count) obj = NGUITools.AddChild(memberTable.gameObject, memberObj);
                else                      obj = childList[i].gameObject;
                
                members[i].guildName = mGuild.name;
                members[i].guildJoinState = eGuildJoinState.Join;

                var slot = obj.GetComponent<UIGuildMemberSlot>();
                slot.Init(members[i]);
                slot.townButton.gameObject.SetActive(false);
                slot.dropOutButton.gameObject.SetActive(false);
                slot.impeachButton.gameObject.SetActive(false);
                slot.rankDownButton.gameObject.SetActive(false);
                slot.rankUpButton.gameObject.SetActive(false);
                slot.delegateButton.gameObject.SetActive(false);
            }

            memberTable.Reposition();
            scrollView.ResetPosition();
        }

        private int Compare(PM_GuildMember x, PM_GuildMember y)
        {
            // Takes y before x, so higher values come first: equal ranks with donations of 500 and
            // 200 put the 500 member ahead.
            int rank = y.rank.CompareTo(x.rank);
            if (0 != rank)   return rank;
            return y.donateTotal.CompareTo(x.donateTotal);
        }

        /// <summary>
        /// Fetches the join requests from the server; on a failed result it clears the cached list
        /// and falls back to the member view.
        /// </summary>
        public void SetGuildWait()
        {
            var request = new C2S.GuildWaitListRequest();
            Singleton<Network>.Instance.SendPacketAsync<C2S.GuildWaitListRequest, C2S.GuildWaitListResponse>(request, (r, response) => {
                if (response.result)
                {
                    mGuild.waitMembers = response.waitMembers;
                    SetGuildWaitMember();
                }
                else
                {
                    mGuild.waitMembers = null;
                    // OnClick_Member fetches the player's own guild again by name, so the member
                    // list is rebuilt from fresh data.
                    OnClick_Member();
                }
            });
        }

        private void SetGuildWaitMember()
        {
            waitMemberObj.SetActive(true);

            for (int i = mGuild.waitMembers.Length; i < waitMemberTable.transform.childCount; i++)
                waitMemberTable.transform.GetChild(i).gameObject.SetActive(false);

            var childList = waitMemberTable.GetChildList();
            var waitMembers = mGuild.waitMembers.ToList();
            // Oldest request first, since requestTime is compared in ascending order.
            waitMembers.Sort((x, y) => x.requestTime.CompareTo(y.requestTime));
            
            for (int i = 0; i < waitMembers.Count; i++)
            {
                GameObject obj;
                if (i >= childList.Count)   obj = NGUITools.AddChild(waitMemberTable.gameObject, waitMemberObj);
                else                        obj = childList[i].gameObject;

                waitMembers[i].guildName = mGuild.name;
                // Marks each entry as waiting rather than joined before it goes to the slot.
                waitMembers[i].guildJoinState = eGuildJoinState.Wait;

                var slot = obj.GetComponent<UIGuildMemberSlot>();
                slot.Init(waitMembers[i]);
            }

            waitMemberTable.Reposition();
            waitScrollView.ResetPosition();
        }

        /// <summary>
        /// The check uses the wait list already on mGuild; when it is null or empty, only a message
        /// is shown and the view stays on members.
        /// </summary>
        public void OnClick_WaitList()
        {
            if (null == mGuild.waitMembers || 0 == mGuild.waitMembers.Length)
            {
                SystemMessageUI.Show(Localization.GetText("UI_GUILD_WAIT_MEMBER_NOTHING"));
                return;
            }

            // Swaps the button pair and the two member panels before the request, so the wait
            // panel is visible while its data loads.
            memberButton.gameObject.SetActive(true);
            waitListButton.gameObject.SetActive(false);
            guildMemberObj.SetActive(false);
            guildTempMemberObj.SetActive(true);

            SetGuildWait();
        }

        /// <summary>
        /// Reverses the swap made by OnClick_WaitList, then reloads the player's own guild from the
        /// server.
        /// </summary>
        public void OnClick_Member()
        {
            memberButton.gameObject.SetActive(false);
            waitListButton.gameObject.SetActive(true);
            guildMemberObj.SetActive(true);
            guildTempMemberObj.SetActive(false);

            SetGuild(Avatar.Instance.guildName);
        }

        /// <summary>
        /// Each popup handler passes the current mGuild data, so it needs a loaded guild.
        /// </summary>
        public void OnClick_Setting()
        {
            PopupUI.CreateAsync<PopupGuildSetting>(mGuild.joinRoleInstant, mGuild.joinLimitIndex);
        }

        public void OnClick_Upgrade()
        {
            PopupUI.CreateAsync<PopupGuildUpgrade>(mGuild);
        }

        public void OnClick_GuildMark()
        {
            PopupUI.CreateAsync<PopupGuildMark>(mGuild.mark);
        }

        /// <summary>
        /// Init unpacks mCategory from its parameters, so a player without a guild returns to the
        /// last tab; a player in a guild goes to their own guild.
        /// </summary>
        public void OnClick_Init()
        {
            Init(mCategory);
        }
    }
}
