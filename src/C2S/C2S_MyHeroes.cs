/*
 * An empty request that returns the owned heroes as PM_Hero entries, plus a separate list of
 * locked hero ids.
 */
using System.Collections.Generic;

namespace TalvoVia.C2S
{
    ////////////////////////////////////////////////////////////////////////////
    // 보유 영웅 목록
    ////////////////////////////////////////////////////////////////////////////
    public class MyHeroesRequest
    {
    }

    public class MyHeroesResponse
    {
        public List<PM_Hero> heroes;
        public List<string> lockHeroIds;
    }
}
