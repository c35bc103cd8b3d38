/*
 * The empty RaidGoldBattleRequest is answered by RaidGoldBattleResponse. That response extends the
 * shared RaidBattleResponse (result, player info, heroes, buildings, storage gold) with lootable
 * gold and a gold count.
 */
using System.Collections.Generic;

namespace TalvoVia.C2S
{
    ////////////////////////////////////////////////////////////////////////////
    // 습격 작전
    ////////////////////////////////////////////////////////////////////////////
    public class RaidGoldBattleRequest
    {
    }

    /// <summary>
    /// RaidRankingBattleResponse also derives from this base, so fields added here reach both raid
    /// responses.
    /// </summary>
    public class RaidBattleResponse
    {
        public peRaidBattleResult result;

        public PM_RaidPlayer playerInfo;
        public List<PM_Hero> heroes;
        public List<PM_Building> buildings;

        public int storageGold;
    }

    public class RaidGoldBattleResponse : RaidBattleResponse
    {
        public int lootableGold;            // 획득 가능한 유물
        public int gold;
    }
}
