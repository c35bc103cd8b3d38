using System;

namespace TalvoVia
{
    // =======================================================================================================
    // PM_GuildMini
    //
    // =======================================================================================================
    public class PM_GuildMini
    {
        public string uid;
        public string name;
        public int mark; // 마크.
        public int level;
        public bool joinRoleInstant; // 가입 즉시 등업 여부..
        /// <summary>
        /// An index into a join-limit table, not a value.
        /// </summary>
        public int joinLimitIndex; // 가입 제한도 인덱스.
        public int count; // 멤버 숫자.
        public int point; // 적 처치 포인트.
    }


    // =======================================================================================================
    // PM_Guild
    //
    // =======================================================================================================
    public class PM_Guild : PM_GuildMini
    {
        public int expNextLevel;
        public long expTotal; // 누계경험치.
        public int expelCount; // 추방된 횟수.
        public PM_GuildMember[] members; // 길드 멤버 정보.
        public PM_GuildTempMember[] waitMembers; // 가입 대기 유저.
        public PM_GuildTempMember[] outMembers; // 탈퇴 유저.
    }

    // =======================================================================================================
    // PM_GuildMember
    //
    // =======================================================================================================
    public class PM_GuildMember : PM_Player
    {
        public eRankType rank; // 등급.
        public int donatePoint; // 기부 포인트.
        public int donateTotal; // 기부 정량.
        public int donateCount; // 기부 갯수.
        public int trophy; // 트로피 수.
        /// <summary>
        /// Kept as a string, not a DateTime, so it is not parsed by the date converter.
        /// </summary>
        public string loginTime; // 로그인 시간.
    }

    // =======================================================================================================
    // PM_GuildTempMember
    // 가입 대기 중이거나 탈퇴한 유저 정보.
    // =======================================================================================================
    public class PM_GuildTempMember : PM_Player
    {
        /// <summary>
        /// When the player applied to join; only filled in for waiting members.
        /// </summary>
        public DateTime requestTime; // 가입 신청 날짜.
        public int trophy;
        public string loginTime;
    }
}
