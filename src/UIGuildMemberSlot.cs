/*
 * Renders one row of a guild member list as either a full member (PM_GuildMember, join state Join)
 * or a pending applicant (PM_GuildTempMember, join state Wait), depending on which Init overload
 * ran. It also hosts that row's action handlers. Each handler shows an OK/CANCEL confirmation and,
 * on OK, sends one server request: leave or expel, rank up or down, delegate, impeach, approve an
 * application, or cancel one. Results are reported through SystemMessageUI, and most responses
 * refresh the parent GuildUI through Init, the member list or the wait list. Member actions read
 * mMember and applicant actions read mTempMember, so each handler needs the matching Init overload
 * to have run first.
 */
using UnityEngine;
using System;
using TalvoVia.C2S;

namespace TalvoVia
{
    public class UIGuildMemberSlot : MonoBehaviour 
    {
        /// <summary>
        /// Parent UI, used for the expel count and for refreshing after each response.
        /// </summary>
        public GuildUI                          guildUI;

        public UIPlayerProfile                  playerProfile;
        public UILabel                          loginTimeLabel;
        public UILabel                          rankLabel;         
        public UILabel                          donateLabel;

        public UIButton                         townButton;
        public UIButton                         dropOutButton;
        public UIButton                         impeachButton;
        public UIButton                         rankUpButton;
        public UIButton                         rankDownButton;
        public UIButton                         delegateButton;
        public UILabel                          dropOutLabel;
        public UILabel                          requestTimeLabel;
        public UIButton                         okButton;
        public UIButton                         cancelButton;

        /// <summary>
        /// Set only by the member overload of Init; used for leave, expel, rank, delegate and
        /// impeach requests.
        /// </summary>
        protected PM_GuildMember                      mMember;
        /// <summary>
        /// Set only by the applicant overload of Init; used for approve and cancel requests.
        /// </summary>
        protected PM_GuildTempMember                  mTempMember;
        /// <summary>
        /// Join for a member row and Wait for an applicant row; sent as-is in the join and cancel
        /// requests.
        /// </summary>
        private eGuildJoinState         joinState;
        
        public void Init(PM_GuildMember memberInfo)
        {
            mMember = memberInfo;
            joinState = eGuildJoinState.Join;

            // The guild member is converted to PM_Player for the profile widget.
            PM_Player playerInfo = memberInfo;
            playerProfile.Init(playerInfo, memberInfo.trophy, true);

            // Optional labels are skipped when unassigned, because Unity objects test false when
            // missing.
            if (loginTimeLabel)
            {
                // loginTime is a string. DateTime.Parse throws on text it cannot read, and a value
                // without an offset is treated as local time by ToUniversalTime.
                DateTime dateTime = DateTime.Parse(memberInfo.loginTime);
                int elapsedSec = (int)GameTime.GetElapsedTime(dateTime.ToUniversalTime());
                // This prefix is a fixed literal, whereas the applicant overload uses the UI_LOGIN
                // text.
                loginTimeLabel.text = "접속 : ";
                // Seconds are integer-divided into one band. For example, 7200 gives 2 hours, and
                // exactly 3600 gives 60 minutes. Values of 60 or less show the seconds text with
                // no number.
                if (elapsedSec > 24 * 3600)
                {
                    loginTimeLabel.text += Localization.GetTextFormat("UI_ELAPSED_DAY", elapsedSec / (24 * 3600));
                }
                else if (elapsedSec > 3600)
                {
                    loginTimeLabel.text += Localization.GetTextFormat("UI_ELAPSED_HOUR", elapsedSec / 3600);
                }
                else if (elapsedSec > 60)
                {
                    loginTimeLabel.text += Localization.GetTextFormat("UI_ELAPSED_MINUTE", elapsedSec / 60);
                }
                else
                {
                    loginTimeLabel.text += Localization.GetText("UI_ELAPSED_SECOND");
                }
            }

            if (rankLabel)
            {
                // The text key is built from the rank enum's name in upper case, so a rank named
                // Abc looks up UI_GUILD_ABC.
                string txtID = "UI_GUILD_" + memberInfo.rank.ToString().ToUpper();
                rankLabel.text = Localization.GetText(txtID);
            }

            if(donateLabel)
            {
                // The format string groups thousands, so 1234567 prints as 1,234,567 with the
                // separator of the current culture.
                donateLabel.text = Localization.GetText("UI_DONATE_POINT") + " : " + memberInfo.donateTotal.ToString("#,##0");
            }
        }

        public void Init(PM_GuildTempMember memberInfo)
        {
            mTempMember = memberInfo;
            joinState = eGuildJoinState.Wait;

            playerProfile.Init(memberInfo, memberInfo.trophy, true);

            if (loginTimeLabel)
            {
                DateTime dateTime = DateTime.Parse(memberInfo.loginTime);
                int elapsedSec = (int)GameTime.GetElapsedTime(dateTime.ToUniversalTime());
                loginTimeLabel.text = Localization.GetText("UI_LOGIN") + " : ";
                if (elapsedSec > 24 * 3600)
                {
                    loginTimeLabel.text += Localization.GetTextFormat("UI_ELAPSED_DAY", elapsedSec / (24 * 3600));
                }
                else if (elapsedSec > 3600)
                {
                    loginTimeLabel.text += Localization.GetTextFormat("UI_ELAPSED_HOUR", elapsedSec / 3600);
                }
                else if (elapsedSec > 60)
                {
                    loginTimeLabel.text += Localization.GetTextFormat("UI_ELAPSED_MINUTE", elapsedSec / 60);
                }
                else
                {
                    loginTimeLabel.text += Localization.GetText("UI_ELAPSED_SECOND");
                }
            }

            if (requestTimeLabel)
            {
                // requestTime is passed straight to GetElapsedTime without parsing, unlike
                // loginTime, and the result uses the same day/hour/minute bands.
                int elapsedSec = (int)GameTime.GetElapsedTime(memberInfo.requestTime);
                requestTimeLabel.text = Localization.GetText("UI_REQUEST") + " : ";
                if (elapsedSec > 24 * 3600)
                {
                    requestTimeLabel.text += Localization.GetTextFormat("UI_ELAPSED_DAY", elapsedSec / (24 * 3600));
                }
                else if (elapsedSec > 3600)
                {
                    requestTimeLabel.text += Localization.GetTextFormat("UI_ELAPSED_HOUR", elapsedSec / 3600);
                }
                else if (elapsedSec > 60)
                {
                    requestTimeLabel.text += Localization.GetTextFormat("UI_ELAPSED_MINUTE", elapsedSec / 60);
                }
                else
                {
                    requestTimeLabel.text += Localization.GetText("UI_ELAPSED_SECOND");
                }
            }
        }

        /// <summary>
        /// Handles both leaving (the row is the player's own) and expelling (the row is anyone
        /// else).
        /// </summary>
        public void GuildDropOut()
        {
            if (mMember.uid != Avatar.Instance.uid)
            {
                // The limit of five expels is checked on the client only for other members;
                // leaving yourself skips it.
                int expelCount = guildUI.GetExpelCount();
                if (expelCount >= 5)
                {
                    SystemMessageUI.Show(Localization.GetText("UI_CANT_EXPEL"));
                    return;
                }
            }

            GuildDropOutRequest request = new GuildDropOutRequest();
            request.playerId = mMember.uid;

            Network.Instance.SendPacketAsync<GuildDropOutRequest, GuildDropOutResponse>(request, (request0, response) =>
            {
                if (response.result)
                {
                    if (mMember.uid == Avatar.Instance.uid)
                    {
                        // After leaving, the avatar's guild name is cleared to null and its state
                        // set to Out before the parent UI is rebuilt.
                        Avatar.Instance.guildName = null;
                        Avatar.Instance.guildJoinState = eGuildJoinState.Out;

                        SystemMessageUI.Show(Localization.GetText("UI_DROP_OUT_DONE"));
                        guildUI.Init();
                    }
                    else
                    {
                        SystemMessageUI.Show(Localization.GetText("UI_EXPEL_DONE"));
                        guildUI.Init();
                    }
                }
                else
                {
                    // Every failed response shows the guild-master message, whatever the reason
                    // was.
                    SystemMessageUI.Show(Localization.GetText("UI_CANT_DROP_OUT_GUILD_MASTER"));
                }
            });
        }

        /// <summary>
        /// Rank up sends (false, true), rank down sends (false, false), and delegate sends (true,
        /// true).
        /// </summary>
        private void GuildRankChangeRequest(bool isDelegate, bool isRankUp = true)
        {
            GuildRankChangeRequest request = new GuildRankChangeRequest();
            request.playerId = mMember.uid;
            request.isDelegate = isDelegate;
            request.isRankUp = isRankUp;

            Network.Instance.SendPacketAsync<GuildRankChangeRequest, GuildRankChangeResponse>(request, (request0, response) =>
            {
                if (response.result)
                {
                    SystemMessageUI.Show(Localization.GetText("UI_CHANGED"));
                    guildUI.OnClick_Member();
                }
                else
                {
                    SystemMessageUI.Show(Localization.GetText("UI_CANT_CHANGE"));
                }
            });
        }

        private void GuildJoinRequest()
        {
            GuildJoinRequest request = new GuildJoinRequest();
            // The approver's own guild name is sent along with the applicant's uid, trophy and the
            // row's Wait state.
            request.guildName = Avatar.Instance.guildName;
            request.playerId = mTempMember.uid;
            request.joinState = joinState;
            request.trophy = mTempMember.trophy;
            request.isMember = true;

            Network.Instance.SendPacketAsync<GuildJoinRequest, GuildJoinResponse>(request, (request0, response) =>
            {
                // A SUCCESS result shows a message only when the returned state is Join. Result
                // values not listed here show nothing, and the member list is refreshed in every
                // case.
                if (response.result == peGuildJoinResult.SUCCESS)
                {
                    if (response.joinState == eGuildJoinState.Join)
                    {
                        SystemMessageUI.Show(Localization.GetText("UI_GUILD_JOIN_DONE"));
                    }
                }
                else if (response.result == peGuildJoinResult.JOIN_WAIT)
                { 
                    SystemMessageUI.Show(Localization.GetText("UI_CANT_GUILD_JOIN"));
                }
                else if (response.result == peGuildJoinResult.REJOIN_WAIT)
                { 
                    SystemMessageUI.Show(Localization.GetText("UI_CANT_GUILD_REJOIN"));
                }
                else if (response.result == peGuildJoinResult.UNGRATIFIED_TROPHY)
                { 
                    SystemMessageUI.Show(Localization.GetText("UI_CANT_GUILD_JOIN_LIMIT"));
                }
                else if (response.result == peGuildJoinResult.MEMBER_OVER)
                { 
                    SystemMessageUI.Show(Localization.GetText("UI_CANT_GUILD_JOIN_MAX"));
                }
                guildUI.OnClick_Member();
            });
        }

        private void GuildJoinCancelRequest()
        {
            GuildJoinCancelRequest request = new GuildJoinCancelRequest();
            request.playerId = mTempMember.uid;
            request.joinState = joinState;

            Network.Instance.SendPacketAsync<GuildJoinCancelRequest, GuildJoinCancelResponse>(request, (request0, response) =>
            {
                if (response.result)
                {
                    SystemMessageUI.Show(Localization.GetText("UI_GUILD_JOIN_CANCEL_DONE"));
                    // Only the local copy is changed on success; the wait list is then reloaded
                    // whether the request succeeded or not.
                    mTempMember.name = string.Empty;
                    joinState = eGuildJoinState.Out;
                }
                else
                {
                    SystemMessageUI.Show(Localization.GetText("UI_DONE_PROCESS"));
                }
                guildUI.OnClick_WaitList();
            });
        }

        private void GuildImpeachRequest()
        {
            GuildImpeachRequest impeachRequest = new GuildImpeachRequest();
            // The impeachment targets this row's member as the master.
            impeachRequest.masterId = mMember.uid;

            Network.Instance.SendPacketAsync<GuildImpeachRequest, GuildImpeachResponse>(impeachRequest, (request, response) =>
            {
                if (response.result)
                {
                    SystemMessageUI.Show(Localization.GetText("UI_IMPEACH_DONE"));
                    guildUI.OnClick_Member();
                }
                else
                {
                    string warning = string.Empty;
                    // remainTime is in seconds and uses the same bands as the elapsed labels. The
                    // last band still passes the raw seconds, for example 45 → the 45-second text.
                    if (response.remainTime > 24 * 3600)
                    {
                        warning = Localization.GetTextFormat("UI_IMPEACH_REMAIN_DAY", response.remainTime / (24 * 3600));
                    }
                    else if (response.remainTime > 3600)
                    {
                        warning = Localization.GetTextFormat("UI_IMPEACH_REMAIN_HOUR", response.remainTime / 3600);
                    }
                    else if (response.remainTime > 60)
                    {
                        warning = Localization.GetTextFormat("UI_IMPEACH_REMAIN_MINUTE", response.remainTime / 60);
                    }
                    else
                    {
                        warning = Localization.GetTextFormat("UI_IMPEACH_REMAIN_SEC", response.remainTime);
                    }
                    SystemMessageUI.Show(warning);
                }
            });
        }

        public void OnClick_Town()
        {
            string caption = Localization.GetText("UI_ENTER_TOWN");
            PopupMessageBox.Show(string.Empty, caption, eMessageBoxType.OK_CANCEL, () =>
            {
                // A member row takes precedence; the applicant is used only when no member was
                // set.
                if (mMember != null)
                {
                    Network.Instance.OtherTownInfoRequest(mMember, mMember.trophy);
                }
                else if(mTempMember != null)
                {
                    Network.Instance.OtherTownInfoRequest(mTempMember, mTempMember.trophy);
                }
            });
        }

        public void OnClick_DropOut()
        {
            // The confirmation text joins the question and its description on two lines.
            string caption = Localization.GetText("UI_QUESTION_DROP_OUT") + "\n" + Localization.GetText("UI_QUESTION_DROP_OUT_DESC");
            PopupMessageBox.Show(string.Empty, caption, eMessageBoxType.OK_CANCEL, () =>
            {
                GuildDropOut();
            });
        }

        public void OnClick_Impeach()
        {
            string caption = Localization.GetText("UI_QUESTION_IMPEACH");
            PopupMessageBox.Show(string.Empty, caption, eMessageBoxType.OK_CANCEL, () =>
            {
                GuildImpeachRequest();
            });
        }

        public void OnClick_RankUp()
        {
            string caption = Localization.GetText("UI_QUESTION_RANK_UP");
            PopupMessageBox.Show(string.Empty, caption, eMessageBoxType.OK_CANCEL, () =>
            {
                GuildRankChangeRequest(false, true);
            });
        }

        public void OnClick_RankDown()
        {
            string caption = Localization.GetText("UI_QUESTION_RANK_DOWN");
            PopupMessageBox.Show(string.Empty, caption, eMessageBoxType.OK_CANCEL, () =>
            {
                GuildRankChangeRequest(false, false);
            });
        }

        public void OnClick_Delegate()
        {
            string caption = Localization.GetText("UI_QUESTION_DELEGATE");
            PopupMessageBox.Show(string.Empty, caption, eMessageBoxType.OK_CANCEL, () =>
            {
                // Delegation goes through the rank-change request with isDelegate set.
                GuildRankChangeRequest(true, true);
            });
        }

        public void OnClick_OK()
        {
            // Confirms approval of the applicant shown in this row.
            string caption = Localization.GetText("UI_QUESTION_APPROVAL");
            PopupMessageBox.Show(string.Empty, caption, eMessageBoxType.OK_CANCEL, () =>
            {
                GuildJoinRequest();
            });
        }

        public void OnClick_Cancel()
        {
            // Confirms rejection of the applicant shown in this row.
            string caption = Localization.GetText("UI_QUESTION_JOIN_CANCEL");
            PopupMessageBox.Show(string.Empty, caption, eMessageBoxType.OK_CANCEL, () =>
            {
                GuildJoinCancelRequest();
            });
        }
    }
}
