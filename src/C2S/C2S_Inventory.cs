/*
 * An empty request that fetches the inventory; the response is a list of PM_Item entries.
 */
using System.Collections.Generic;

namespace TalvoVia.C2S
{
    ////////////////////////////////////////////////////////////////////////////
    public class InventoryRequest
    {

    }

    public class InventoryResponse
    {
        public List<PM_Item> items;
    }
}
