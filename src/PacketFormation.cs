/*
 * Formation data sent in packets: PM_FormationInfo maps a position index to an array of hero uids,
 * and PM_Formation pairs one such map with an active flag.
 */
using System.Collections.Generic;

namespace TalvoVia
{
    // =======================================================================================================
    // PM_FormationInfo
    // 편성 정보.
    // <PosIndex, HeroUid>
    // =======================================================================================================
    public class PM_FormationInfo : Dictionary<int, string[]>
    {
        public PM_FormationInfo() { }
        /// <summary>
        /// Copies the entries of the given dictionary; the string arrays are shared with it, not
        /// cloned.
        /// </summary>
        public PM_FormationInfo(Dictionary<int, string[]> dictionary)
            : base(dictionary)
            { }
    }

    // =======================================================================================================
    // PM_Formation
    // 편성 그룹에 해당되는 편성 정보.
    // =======================================================================================================
    public class PM_Formation
    {
        public PM_FormationInfo formations;
        /// <summary>
        /// Flag kept beside the formation map; PM_Avatar keeps the same pairing per group in two
        /// separate dictionaries.
        /// </summary>
        public bool bFormationActive;

        public PM_Formation() { }
    }
}
