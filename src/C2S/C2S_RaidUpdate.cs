/*
 * Reports raid progress: the heroes used and those lost, stars, destruction rate, total remaining
 * gold storage HP, and gold mine HP keyed by string. The response is empty.
 */
using System.Collections.Generic;

namespace TalvoVia.C2S
{
    ////////////////////////////////////////////////////////////////////////////
    // 습격 업데이트
    ////////////////////////////////////////////////////////////////////////////
    public class RaidUpdateRequest
    {
        public List<string> heroIds;
        public List<string> deadHeroIds;
        public int star;
        public int destroyRate;
        public int reaminGoldStroageHpTotal;
        public Dictionary<string, int> goldMineHps;
    }

    public class RaidUpdateResponse
    {

    }
}
