/*
 * Logout request and response, both without fields, so the type alone marks the call.
 */
namespace TalvoVia.C2S
{
    public class PlayerLogoutRequest
    {
    }

    public class PlayerLogoutResponse
    {
    }
}
