/*
 * Moves buildings: each Item gives a building uid and its new x/z. The request derives from
 * LazyRequest, and the response is one bool.
 */
using System.Collections.Generic;

namespace TalvoVia.C2S
{
    public class BuildingPosUpdateRequest : LazyRequest
    {
        public List<Item> items;

        public class Item
        {
            public string uid;
            public int x;
            public int z;
        }
    }

    public class BuildingPosUpdateResponse
    {
        public bool result;
    }
}
