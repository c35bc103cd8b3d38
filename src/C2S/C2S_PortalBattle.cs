/*
 * Message types for the portal battle: the request carries no fields, and the others add no
 * members to the raid types they derive from.
 */
namespace TalvoVia.C2S
{
    ////////////////////////////////////////////////////////////////////////////
    // 포탈 전투: 습격 작전과 같은 형식
    ////////////////////////////////////////////////////////////////////////////
    public class PortalBattleRequest
    {
    }

    public class PortalBattleResponse : RaidBattleResponse
    {
    }

    public class PortalBattleFinishRequest : RaidFinishRequest
    {
    }

    public class PortalBattleFinishResponse : RaidFinishResponse
    {
    }
}
