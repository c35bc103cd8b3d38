/*
 * Per-race record of float hero hp and attack values, plus a defence building id with its own
 * float hp and attack values.
 */
using UnityEngine;

namespace TalvoVia
{
    public class RacePropertyData : Data
    {
        public string id;

        public float heroHp;

        public float heroAttackPower;

        public string defenceBuildingId;

        public float defenceBuildingHp;     

        public float defenceBuildingAttackPower;
    }
}
