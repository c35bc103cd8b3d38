/*
 * An empty request; the response gives the active town index, its PM_Building list, level and
 * experience values, and hall ids.
 */
using System.Collections.Generic;

namespace TalvoVia.C2S
{
    public class MyActiveTownRequest
    {
    }

    public class MyActiveTownResponse
    {
        public int activeTownIndex;
        public List<PM_Building> buildings;
        public int level;
        public int expNextLevel;
        public long expTotal;

        public List<string> heroHallIds;
    }
}
