/*
 * Holds a per-building table of level entries plus type, resource and attack settings. GetDefine
 * turns a 1-based level into an entry of levelDefs and returns null outside the table rather than
 * clamping. Each level entry can also check the player's gold or gem balance against its price and
 * color an optional label to match.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine;

namespace TalvoVia
{
    public class BuildingData : Data
    {
        public class LevelDef
        {
            public int assetLevel;

            public int level;           // 레벨

            public int buildingTime;    // 시간

            public int price;           // 비용

            public int rewardEXP;       // 보상 경험치

            public int reqHallLevel;    // 필요 오크 타운홀 레벨 (성으로 변경)

            public int hp;              // 체력

            public int attackPower;     // 공격력

            public float attackSpeed;   // 공격 속도

            public int attackRangeMin;  // 공격 최소 범위

            public int attackRangeMax;  // 공격 최대 범위

            public bool isArmor;        // NEW, 갑옷 여부

            public int maxArmorLevel;   // NEW, 갑옷 강화 레벨 제한

            public int productionCapacity;  // 생산 최대

            public float productionRate;    // 생산 비율

            public int storageCapacity;     // 저장소 최대

            public Dictionary<eEffectType, string> effectDictionary = null;

            /// <summary>
            /// Returns true only when priceType is Gold or Gem and the matching balance on
            /// Avatar.Instance is at least price. Any other price type returns false and leaves the
            /// label untouched. When a label is given it shows the price with digit grouping, white
            /// if affordable and red if not. For example, price 12000 with 11999 gold shows 12,000
            /// in red and returns false.
            /// </summary>
            public bool PriceInfoCheck(BuildingData data, UILabel _Price)
            {
                bool _isEnableValue = false;
                // The owning BuildingData is passed in because the nested entry does not hold its
                // price type.
                if (data.priceType == eResourceType.Gold)
                {
                    if (_Price != null) _Price.text = price.ToString("#,##0");
                    if (Avatar.Instance.gold >= price)
                    {
                        if (_Price != null) _Price.color = Color.white;
                        _isEnableValue = true;
                    }
                    else
                    {
                        if (_Price != null) _Price.color = Color.red;
                        _isEnableValue = false;
                    }
                }
                else if (data.priceType == eResourceType.Gem)
                {
                    if (_Price != null) _Price.text = price.ToString("#,##0");
                    if (Avatar.Instance.gem >= price)
                    {
                        if (_Price != null) _Price.color = Color.white;
                        _isEnableValue = true;
                    }
                    else
                    {
                        if (_Price != null) _Price.color = Color.red;
                        _isEnableValue = false;
                    }
                }

                return _isEnableValue;
            }
        }

        public string id;

        public eBuildingType type;

        public eResourceType priceType;         // 가격 유형

        public eResourceType productType;       // 생산 유형

        public eResourceType storageType;       // 저장소 유형

        /// <summary>
        /// Computed from levelDefs and marked JsonIgnore, so Newtonsoft does not read or write it
        /// as a field.
        /// </summary>
        [JsonIgnore]
        public int levelDefCount
        {
            get
            {
                return levelDefs.Length;
            }
        }

        public int tileX;       // Defence Building 그룹 타일

        public int tileZ;       // Defence Building 그룹 타일

        public bool shopEnable; // 상점 활성화

        public bool variation;  // 난이도별 몬스터 변화 여부 (use monster 만)

        public eDefenseAttackType attackType;

        public bool attackLookTarget;

        public eAttackRangeType attackRangeType;

        public LevelDef[] levelDefs;

        public LevelDef GetDefine(int level)
        {
            // Unlike BuildingArmorData.GetDefine this does not clamp. With three entries, level 3
            // returns index 2 and level 4 returns null, as do level 0 and an empty array.
            int id = level - 1;
            if (levelDefs.Length > 0 && id > -1 && id < levelDefs.Length)
            {
                return levelDefs[id];
            }

            return null;
        }

        public LevelDef GetLastDefine()
        {
            // Passing levelDefCount as the level yields the last entry, or null when there are
            // none.
            return GetDefine(levelDefCount);
        }
    }
}
