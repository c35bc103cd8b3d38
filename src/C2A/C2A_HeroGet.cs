/*
 * Asks for heroes by eHeroGetRequestType and gets an eAdminResult with a PM_Hero list.
 */
using System.Collections.Generic;

namespace TalvoVia.C2A
{
    public class HeroGetRequest
    {
        public eHeroGetRequestType type;
    }

    public class HeroGetResponse
    {
        public eAdminResult result;
        public List<PM_Hero> heroes;
        
    }
}
