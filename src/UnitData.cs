using Newtonsoft.Json;
using UnityEngine;

namespace TalvoVia
{
    /// <summary>
    /// Combat stats shared by heroes and minions, loaded from JSON.
    /// </summary>
    public class UnitData : CharacterData
    {
        public bool isAirUnit;              // 유닛 종류 (지상형, 비행형) 지상/비행 유닛 구분

        public int minHP;

        public int maxHP;

        public int minAttack;               // 공격력 최소

        public int maxAttack;               // 공격력 최대

        public float attackSpeed;           // 타격속도

        public eAttackRange attackRange;    // 공격타입 (근접, 원거리) 근거리/원거리 구분

        public eAttackRangeType attackRangeType;

        public float attackDistance;        // 공격거리

        public bool attackLookTarget;

        /// <summary>
        /// Any value of -1 means the number of attacks has no cap.
        /// </summary>
        public int attackCountLimit;        // 최대 공격 수 제한, -1: 제한없음

        public float addDistance;           // 이동시 거리값

        public float hitRate;               // 명중률

        public float criticalRate;          // 치명타율

        public float criticalDamageRate;    // 치명타 데미지율

        public float dodgeRate;             // 회피율

        public float blockRate;             // 방어력
    }
}
