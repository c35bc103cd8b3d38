using System.Collections.Generic;

namespace TalvoVia.C2S
{
    ////////////////////////////////////////////////////////////////////////////
    // 플레이어 마법
    ////////////////////////////////////////////////////////////////////////////
    /// <summary>
    /// magicList holds one level per entry of the magic data table, in table order.
    /// </summary>
    public class PlayerMagicInfoRequest
    {
    }

    public class PlayerMagicInfoResponse
    {
        public int[] magicList;
    }

    public class PlayerMagicEquipRequest
    {
        public int magicListIndex;
    }

    public class PlayerMagicEquipResponse
    {
        public bool result;
        public List<PM_Magic> magics;
        public int relic;
    }

    /// <summary>
    /// magicIndex is the slot in the equipped list, not the table index.
    /// </summary>
    public class PlayerMagicUnequipRequest
    {
        public int magicIndex;
    }

    public class PlayerMagicUnequipResponse
    {
        public bool result;
        public List<PM_Magic> magics;
        public int relic;
    }

    public class PlayerMagicUpgradeRequest
    {
        public int magicListIndex;
    }

    public class PlayerMagicUpgradeResponse
    {
        public bool result;
        public int[] magicList;
        public int relic;
    }

    public class PlayerMagicInstantRequest
    {
    }

    public class PlayerMagicInstantResponse
    {
        public bool result;
        public List<PM_Magic> magics;
        public int gem;
    }

    public class PlayerMagicUseRequest
    {
        public int magicIndex;
    }

    public class PlayerMagicUseResponse
    {
        public bool result;
    }
}
