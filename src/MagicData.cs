using UnityEngine;
using Newtonsoft.Json;

namespace TalvoVia
{
    /// <summary>
    /// Magic definitions, each holding a list of level entries.
    /// </summary>
    public class MagicData : Data
    {
        public class MagicDef
        {
            /// <summary>
            /// 특정 레벨
            /// </summary>
            public int level;

            /// <summary>
            /// 특정 레벨까지 오르는 비용
            /// </summary>
            public int luinsLevel;

            public int levelUpPrice;

            /// <summary>
            /// 특정 레벨에 슬롯에 등록하는데 드는 시간
            /// </summary>
            public int equipTime;

            public int equipPrice;
        }

        public string id;

        public MagicDef[] magicDefs;
    }
}
