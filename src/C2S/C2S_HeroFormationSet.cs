/*
 * Holds the formation messages. One request sets a PM_Formation for an eFormationGroup, and
 * another resets a group given only its id. Both are answered by HeroFormationResponse, which
 * echoes the group together with its resulting formation.
 */
namespace TalvoVia.C2S
{
    ////////////////////////////////////////////////////////////////////////////
    // 공격 대형 설정
    ////////////////////////////////////////////////////////////////////////////
    public class HeroFormationSetRequest
    {
        public eFormationGroup group;
        public PM_Formation formation;
    }

    ////////////////////////////////////////////////////////////////////////////
    // 공격 대형 설정
    ////////////////////////////////////////////////////////////////////////////
    public class HeroFormationGroupResetRequest
    {
        public eFormationGroup group;
    }

    public class HeroFormationResponse
    {
        public eFormationGroup group;
        public PM_Formation formation;
    }
}
