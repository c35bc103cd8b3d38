using System;
using System.Collections.Generic;

namespace TalvoVia.C2S
{
    ////////////////////////////////////////////////////////////////////////////
    // 랭킹
    ////////////////////////////////////////////////////////////////////////////
    public class RankingListRequest
    {
        public eRankingCategory category;
    }

    /// <summary>
    /// avatar is the player's own row; the client fills its identity fields itself.
    /// </summary>
    public class RankingListResponse
    {
        public List<PM_RankingPlayer> players;
        public DateTime seasonEndDate;
        public TimeSpan timeOffset;
        public PM_RankingPlayer avatar;
    }

    public class RankingDetailRequest
    {
        public eRankingCategory category;
        public string uid;
    }

    public class RankingDetailResponse
    {
        public PM_ArenaPlayer player;
    }
}
