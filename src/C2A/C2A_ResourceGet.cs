/*
 * Names one eResourceType, but the response always carries all four counts.
 */
namespace TalvoVia.C2A
{
    public class ResourceGetRequest
    {
        public eResourceType resType;
    }

    public class ResourceGetResponse
    {
        public int gold, scroll, candy, gem;
    }
}
