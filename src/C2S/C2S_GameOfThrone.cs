using System;
using System.Collections.Generic;

namespace TalvoVia.C2S
{
    ////////////////////////////////////////////////////////////////////////////
    // 왕좌 쟁탈전
    ////////////////////////////////////////////////////////////////////////////
    public class GameOfThroneDataResponse
    {
        public bool result;
        public int challengeCount;
        public List<PM_ThroneInfo> thrones;
        public int retainTime;
    }

    public class GameOfThroneRankingRequest
    {
        public int throneIndex;
    }

    /// <summary>
    /// myRanking is zero-based; a negative value means unranked.
    /// </summary>
    public class GameOfThroneRankingResponse
    {
        public List<PM_ThroneRank> players;
        public int myRanking;
        public long myTotalDamage;
    }

    public class GameOfThroneBattleRequest
    {
        public int throneIndex;
    }

    /// <summary>
    /// playerInfo is the throne holder; it is null while the throne is held by no player.
    /// </summary>
    public class GameOfThroneBattleResponse
    {
        public bool result;
        public PM_RaidPlayer playerInfo;
        public List<PM_Hero> heroes;
        public List<PM_Building> buildings;
        public int throneDefIndex;
        public DateTime seasonEndTime;
        public long myTotalDamage;
    }

    public class GameOfThroneBattleStartRequest
    {
    }

    public class GameOfThroneBattleStartResponse
    {
    }

    public class GameOfThroneBattleFinishRequest
    {
        public bool isGiveUp;
        public eBattleResult battleResult;
        public int throneIndex;
        public long damage;
        public int throneDefIndex;
        public DateTime seasonEndTime;
        public List<PM_Magic> magics;
        public PM_Replay replayData;
    }

    /// <summary>
    /// Rankings are zero-based; a negative value means unranked.
    /// </summary>
    public class GameOfThroneBattleFinishResponse
    {
        public string messageId;
        public int challengeReward;
        public long totalDamage;
        public long damage;
        public int prevRanking;
        public int currentRanking;
    }

    public class GameOfThroneReplayRequest
    {
        public int throneIndex;
        public string uid;
    }

    /// <summary>
    /// Carries the battle data of the throne fight plus the attacker, so the replay loads like a
    /// battle.
    /// </summary>
    public class GameOfThroneReplayResponse : GameOfThroneBattleResponse
    {
        // Sent under a name of its own: the hidden base field keeps "result".
        [Newtonsoft.Json.JsonProperty("replayResult")]
        public new peRaidReplayResult result;
        public PM_RaidPlayer attacker;
        public List<PM_Hero> attackerHeroes;
        public PM_Replay replayData;
    }
}
