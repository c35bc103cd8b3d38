/*
 * Looks up another player's town through its uid and nickname fields. The response gives a
 * peOtherTownResult with the player summary, buildings, heroes, formation and hall ids.
 */
using System.Collections.Generic;

namespace TalvoVia.C2S
{
    ////////////////////////////////////////////////////////////////////////////
    // 타 유저 성 정보
    ////////////////////////////////////////////////////////////////////////////
    public class OtherTownRequest
    {
        public string uid;
        public string nickname;
    }

    public class OtherTownResponse
    {
        public peOtherTownResult result;

        public PM_RaidPlayer player;
        public List<PM_Building> buildings;
        public List<PM_Hero> heroes;
        public PM_FormationInfo formation;

        public List<string> hallIds;
    }
}
