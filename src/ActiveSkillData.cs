using System;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;

namespace TalvoVia
{
    /// <summary>
    /// Active skill: a list of actions, each running its functions on the targets it selects.
    /// </summary>
    public class ActiveSkillData : Data
    {
        public class Action
        {
            /// <summary>
            /// 기본 스킬, 타겟 대상
            /// </summary>
            public eSkillTarget target;

            /// <summary>
            /// 기본 스킬, 타겟 대상 필터
            /// </summary>
            public eSkillTargetFilter targetFilter;

            /// <summary>
            /// 기본 스킬, 타겟 대상 정렬순서
            /// </summary>
            public eSkillTargetOrder targetOrder;

            /// <summary>
            /// 공격 범위 타입
            /// </summary>
            public eAttackRangeType targetRangeType;

            /// <summary>
            /// 대상 수 최소
            /// </summary>
            public int targetCountMin;

            /// <summary>
            /// 대상 수 최대
            /// </summary>
            public int targetCountMax;

            /// <summary>
            /// Functions run in list order for the action's targets.
            /// </summary>
            public List<Function> functions;

            public eSkillFunction whileFunction;

            /// <summary>
            /// 수행 조건 A
            /// </summary>
            public eActionConditionTarget conditionTarget;

            /// <summary>
            /// When the condition fails, conditionFailed decides what happens next.
            /// </summary>
            public eActionCondition condition;

            public eActionConditionFailed conditionFailed;
        }

        public class Function
        {
            /// <summary>
            /// 스킬 수행 옵션
            /// </summary>
            public eSkillFunction type;

            public float valueMin;

            public float valueMax;

            public string stringValue;

            public ShotInfo shotInfo;

            public AreaInfo areaInfo;

            public BuffInfo buffInfo;

            public Dictionary<eEffectType, string> effectDictionary;
        }

        /// <summary>
        /// Projectile timing for a function.
        /// </summary>
        public class ShotInfo
        {
            /// <summary>
            /// Positive values scale the travel time against arrival distance; negative values are
            /// used as movement speed.
            /// </summary>
            public float speed;     // 양수 : 도착거리기준, speed값이 커질수록 시간 짧아짐, 음수: 이동속도값
        }

        public class AreaInfo
        {
            public Vector2 size;

            public eSkillAreaForm form;

            public eSkillTarget target;

            public eAttackRangeType rangeType;
        }

        /// <summary>
        /// Buff length and how often its tick repeats.
        /// </summary>
        public class BuffInfo
        {
            public int duration;

            public float repeatTerm;
        }

        public string id;

        public float rageCost;

        public float cooldown;

        public List<Action> actions;
    }

    /// <summary>
    /// 스킬 기능 레벨 누적 수
    /// </summary>
    public class SkillFunctionData : Data
    {
        public eSkillFunction id;

        public int maxStackNum;
    }
}
