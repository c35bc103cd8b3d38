/*
 * Data record with integer level, exp and maxCampaignKey fields.
 */
using UnityEngine;

namespace TalvoVia
{
    public class PlayerData : Data
    {
        public int level;

        public int exp;

        public int maxCampaignKey;
    }
}
