/*
 * Hero payloads for packets: PM_HeroMini carries only uid, data id and level, and PM_Hero extends
 * it with experience, medal, minion, skills, aid heroes, a lock flag and a creation time. Active
 * and passive skills share PM_Skill's level, and passive ones add their own uid and data id. Aid
 * heroes carry only a data id and a level. All members are plain public fields with no logic.
 */
using System;

namespace TalvoVia
{
    // =======================================================================================================
    // PM_HeroMini
    // 상대 영웅의 경우 코스츔 정보 공격방식 정보 등을 전달해 줄 필요가 없으므로 
    // PacketHero 형식을 따르지만 최소한의 정보만 담은 PM_HeroMini를 정의.
    // =======================================================================================================
    public class PM_HeroMini
    {
        public string uid;
        public string dataId;
        public int level;
    }

    // =======================================================================================================
    // PM_Hero
    // 
    // =======================================================================================================
    public class PM_Hero : PM_HeroMini
    {
        public int expNextLevel; // BH.4.4 경험치.
        /// <summary>
        /// Accumulated experience is a long, while the next-level amount is an int.
        /// </summary>
        public long expTotal;    // BH.4.4 경험치.

        public int medal;

        public PM_Minion minion;

        public PM_ActiveSkill activeSkill;
        public PM_PassiveSkill[] passiveSkills;
        public PM_AidHero[] aidHeroes;

        public bool lockUp; // HeroLockRequest
        public DateTime createTime;
    }

    // =======================================================================================================
    // PM_Minion
    // 
    // =======================================================================================================
    public class PM_Minion
    {
        public int level;
        public int count;
        public int skillLevel;
    }

    public class PM_Skill
    {
        public int level;
    }

    // =======================================================================================================
    // PM_ActiveSkill
    // 
    // =======================================================================================================
    public class PM_ActiveSkill : PM_Skill
    {
    }

    /// <summary>
    /// Unlike the single active skill, each passive skill carries its own uid and data id, so one
    /// hero can hold several of them in passiveSkills.
    /// </summary>
    public class PM_PassiveSkill : PM_Skill
    {
        public string uid;
        public string dataId;
    }

    // =======================================================================================================
    // PM_AidHero
    // 
    // =======================================================================================================
    public class PM_AidHero
    {
        public string dataId;
        public int level;
    }
}
