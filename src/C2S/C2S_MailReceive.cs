/*
 * Claims mail by uid and index. The response gives an isReceives flag array, the items, heroes and
 * keyed resource amounts that were gained, and six resource values.
 */
using System.Collections.Generic;

namespace TalvoVia.C2S
{
    ////////////////////////////////////////////////////////////////////////////
    public class MailReceiveRequest
    {
        public string uid;
        public int index;
    }

    public class MailReceiveResponse
    {
        public bool[] isReceives;

        // 선물상자의 획득한 아이템 목록
        public List<PM_Item> getItems;

        // 선물상자의 획득한 영웅 목록
        public List<PM_Hero> getHeroes;

        // 재화
        public Dictionary<eResourceType, int> getResources;

        /// <summary>
        /// These six plain int fields stand apart from getResources, which holds amounts keyed by
        /// eResourceType.
        /// </summary>
        public int gold;
        public int gem;
        public int scroll;
        public int candy;
        public int key;
        public int relic;
    }
}
