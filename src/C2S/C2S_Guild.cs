/*
 * Request and response message pairs for the guild features: looking up, searching and
 * recommending guilds, creating one and changing its settings and mark, donating, applying or
 * approving and cancelling, listing applicants, leaving, changing rank and impeaching the master.
 * Each request class is matched by name with a response class, and all of them hold only public
 * fields with no logic. Requests with no fields send no parameters.
 */
using System.Collections.Generic;

namespace TalvoVia.C2S
{
    ////////////////////////////////////////////////////////////////////////////
    // 길드 정보
    ////////////////////////////////////////////////////////////////////////////
    public class GuildInfoRequest
    {
        /// <summary>
        /// A name lookup returns one full PM_Guild, while the search, recommend and waiting calls
        /// return PM_GuildMini entries.
        /// </summary>
        public string guildName;
    }

    public class GuildInfoResponse
    {
        public PM_Guild guild;
    }

    /// <summary>
    /// Guild the player has applied to and is waiting on; elapsedTime is in seconds.
    /// </summary>
    public class WaitGuildInfoRequest
    {
    }

    public class WaitGuildInfoResponse
    {
        public bool result;
        public PM_GuildMini guild;
        public int elapsedTime;
    }

    public class GuildRecommendListRequest
    {
    }

    public class GuildRecommendListResponse
    {
        public List<PM_GuildMini> guilds;
    }

    public class GuildSearchListRequest
    {
        public string guildName;
    }

    public class GuildSearchListResponse
    {
        public List<PM_GuildMini> guilds;
    }

    ////////////////////////////////////////////////////////////////////////////
    // 길드 생성 / 설정
    ////////////////////////////////////////////////////////////////////////////
    public class GuildCreateRequest
    {
        public string guildName;
        /// <summary>
        /// mark is an int, the same type as guildMark in the create and join responses and mark in
        /// GuildMarkChangeRequest.
        /// </summary>
        public int mark;
        public bool joinRoleInstant;
        public int joinLimitIndex;
    }

    /// <summary>
    /// The guild name is checked like a nickname, so the result uses the nickname result codes.
    /// </summary>
    public class GuildCreateResponse
    {
        public peNicknameSetResult result;
        public eGuildJoinState guildJoinState;
        public int guildMark;
        public int gem;
    }

    public class GuildSettingRequest
    {
        /// <summary>
        /// These are the same two fields that GuildCreateRequest sends, so this call sets them
        /// again after creation.
        /// </summary>
        public bool joinRoleInstant;
        public int joinLimitIndex;
    }

    public class GuildSettingResponse
    {
        public bool result;
    }

    public class GuildMarkChangeRequest
    {
        public int mark;
    }

    public class GuildMarkChangeResponse
    {
        public bool result;
    }

    public class GuildDonateRequest
    {
        /// <summary>
        /// The response carries both gold and gem whichever resType was sent, and also the guild as
        /// a full PM_Guild.
        /// </summary>
        public eResourceType resType;
    }

    public class GuildDonateResponse
    {
        public bool result;
        public int gold;
        public int gem;
        public PM_Guild guild;
    }

    ////////////////////////////////////////////////////////////////////////////
    // 가입 / 탈퇴
    ////////////////////////////////////////////////////////////////////////////
    /// <summary>
    /// isMember is true when a member approves playerId into guildName, false when the player
    /// applies.
    /// </summary>
    public class GuildJoinRequest
    {
        public string guildName;
        public string playerId;
        /// <summary>
        /// A join state is sent both when joining and when cancelling, together with the player's
        /// id in both.
        /// </summary>
        public eGuildJoinState joinState;
        public int trophy;
        public bool isMember;
    }

    public class GuildJoinResponse
    {
        public peGuildJoinResult result;
        public eGuildJoinState joinState;
        public int guildMark;
    }

    public class GuildJoinCancelRequest
    {
        public string playerId;
        public eGuildJoinState joinState;
    }

    public class GuildJoinCancelResponse
    {
        public bool result;
    }

    public class GuildWaitListRequest
    {
    }

    public class GuildWaitListResponse
    {
        public bool result;
        /// <summary>
        /// The applicants come as an array, while the guild lists in the other responses are List
        /// fields.
        /// </summary>
        public PM_GuildTempMember[] waitMembers;
    }

    public class GuildDropOutRequest
    {
        public string playerId;
    }

    public class GuildDropOutResponse
    {
        public bool result;
    }

    public class GuildRankChangeRequest
    {
        public string playerId;
        /// <summary>
        /// Two separate flags are sent, and no shown code ties them together.
        /// </summary>
        public bool isDelegate;
        public bool isRankUp;
    }

    public class GuildRankChangeResponse
    {
        public bool result;
    }

    public class GuildImpeachRequest
    {
        /// <summary>
        /// The impeachment names the master by id rather than by guild name.
        /// </summary>
        public string masterId;
    }

    /// <summary>
    /// On failure remainTime is the wait in seconds before an impeachment is allowed.
    /// </summary>
    public class GuildImpeachResponse
    {
        public bool result;
        public int remainTime;
    }
}
