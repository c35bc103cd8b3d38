/*
 * Building payloads: PM_BuildingMini holds a uid and an x/z position, and PM_Building adds a data
 * id, level, armor level, remaining upgrade time and an update time.
 */
using System;

namespace TalvoVia
{
    // =======================================================================================================
    // PM_BuildingMini
    // 
    // =======================================================================================================
    public class PM_BuildingMini
    {
        public string uid;
        public int x;
        public int z;
    }

    // =======================================================================================================
    // PM_Building
    // 
    // =======================================================================================================
    public class PM_Building : PM_BuildingMini
    {
        public string dataId;
        public int level;
        public int armorLevel;

        /// <summary>
        /// Remaining upgrade time is a float, stored beside updateTime.
        /// </summary>
        public float upgradeTimeLeft;
        public DateTime updateTime;
    }
}
