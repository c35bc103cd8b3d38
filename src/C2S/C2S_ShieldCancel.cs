/*
 * An empty request message, answered by a response carrying one boolean result.
 */
namespace TalvoVia.C2S
{
    public class ShieldCancelRequest
    {
    }

    public class ShieldCancelResponse
    {
        public bool result;
    }
}
