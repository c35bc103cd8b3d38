/*
 * Player payload hierarchy: PM_Player carries identity, race, level, guild data and a thumbnail
 * id. PM_Avatar extends it with resources, items, shield, per-group formations, hero hall ids and
 * magics. PM_TownPlayer instead adds a single formation and hero hall ids. PM_RaidPlayer,
 * PM_RankPlayer, PM_ArenaPlayer and PM_RankingPlayer build on PM_TownPlayer with trophy, magics,
 * score, rank, arena reward points and heroes. PM_NicknameConfig stands apart and only carries
 * name limits and patterns.
 */
using System;
using System.Collections.Generic;

namespace TalvoVia
{
    // =======================================================================================================
    // PM_Player
    // 
    // =======================================================================================================
    public class PM_Player
    {
        public string uid;
        public string name;
        public eRaceType race;
        public int level;
        public string guildId;      // BH.4.3 길드
        public int guildMark;       // BH.4.3 길드
        public string guildName;    // BH.4.3 길드
        /// <summary>
        /// Guild membership state, kept alongside the guild id, mark and name.
        /// </summary>
        public eGuildJoinState guildJoinState;
        public string thumbnailId;
    }

    // =======================================================================================================
    // PM_Avatar
    // 
    // =======================================================================================================
    public class PM_Avatar : PM_Player
    {
        // resource
        public int activeTownIndex; // PlayerCommon
        public int expNextLevel; // BH.4.4 경험치.
        /// <summary>
        /// Accumulated experience is a long, and the next-level amount fits in an int.
        /// </summary>
        public long expTotal;    // BH.4.4 경험치.
        public int gem;
        public int gold;
        public int scroll;
        public int candy;
        public int trophy;
        public int relic;

        // item
        public int heroSlotNum;
        public int key;
        /// <summary>
        /// Time the key was last used, kept beside the key count.
        /// </summary>
        public DateTime keyUsedTime;

        // shield
        public int shield; // PlayerTown
        public DateTime shieldStartTime; // PlayerTown

        // formation
        public Dictionary<eFormationGroup, PM_FormationInfo> formations;
        /// <summary>
        /// Per-group active flags, keyed by the same eFormationGroup values as formations; together
        /// the two dictionaries hold what PM_Formation holds for one group.
        /// </summary>
        public Dictionary<eFormationGroup, bool> bFormationActive;

        // heroHall
        public List<string> heroHallIds;

        // magic
        public List<PM_Magic> magics;
    }

    // =======================================================================================================
    // PM_TownPlayer
    //
    // =======================================================================================================
    public class PM_TownPlayer : PM_Player
    {
        /// <summary>
        /// Only one formation here, not one per group as in PM_Avatar.
        /// </summary>
        public PM_FormationInfo formation;
        public List<string> heroHallIds;
    }

    // =======================================================================================================
    // PM_RaidPlayer
    //
    // =======================================================================================================
    public class PM_RaidPlayer : PM_TownPlayer
    {
        // PlayerCommon
        public int trophy;

        // magic
        public List<PM_Magic> magics;
    }

    // =======================================================================================================
    // PM_RankPlayer
    //
    // =======================================================================================================
    public class PM_RankPlayer : PM_TownPlayer
    {
        /// <summary>
        /// Score and rank are carried as plain ints; nothing here orders players.
        /// </summary>
        public int score;
        public int rank;
    }

    // =======================================================================================================
    // PM_ArenaPlayer
    //
    // =======================================================================================================
    public class PM_ArenaPlayer : PM_RankPlayer
    {
        // resource
        public int rewardArenaPoint;
        
        // hero
        public PM_HeroMini[] heroes;
    }

    // =======================================================================================================
    // PM_RankingPlayer
    //
    // =======================================================================================================
    public class PM_RankingPlayer : PM_RankPlayer
    {
        /// <summary>
        /// This is the only field added to PM_RankPlayer; score and rank come from the base class.
        /// </summary>
        public int rankOffset;
    }

    // =======================================================================================================
    // PM_NicknameConfig
    //
    // =======================================================================================================
    public class PM_NicknameConfig
    {
        /// <summary>
        /// Length limits and two pattern strings are carried as data only; no validation happens in
        /// this class.
        /// </summary>
        public int lengthMin;
        public int lengthMax;
        public string regexSpecial;
        public string regex;
    }
}
