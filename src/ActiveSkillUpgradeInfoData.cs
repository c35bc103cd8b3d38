/*
 * Plain data record with integer level, cost and aidSkillLevel fields and a float
 * rageCostReduction.
 */
using UnityEngine;
using Newtonsoft.Json;

namespace TalvoVia
{
    public class ActiveSkillUpgradeInfoData : Data
    {
        public int level;

        public int cost;

        public int aidSkillLevel;

        public float rageCostReduction;
    }
}
