/*
 * Builds in batches: one request names a building data id and any number of placements, each with
 * a client tid, grid x/z and a time. The response holds Items that pair a client tid with the
 * server-made uid and a peBuildingResult for that placement.
 */
using System.Collections.Generic;
using System;

namespace TalvoVia.C2S
{
    public class BuildingConstructRequest
    {
        public string dataId;
        public List<Item> items;

        public class Item
        {
            public string tid;
            public int x;
            public int z;
            public DateTime dateTime;
        }
    }

    public class BuildingConstructResponse
    {
        public List<Item> items;

        public class Item
        {
            public peBuildingResult result;        // 건축 결과
            public string tid;                     // 클라이언트에서 생성중인 타이밍
            public string uid;                     // 서버에서 생성된 건물 uid
        }
    }

}
