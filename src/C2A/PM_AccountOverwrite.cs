/*
 * Wraps one PM_AccountOverwrite payload; the response type has no fields.
 */
namespace TalvoVia.C2A
{
    public class AccountOverwriteRequest
    {
        public PM_AccountOverwrite data;
    }
    public class AccountOverwriteResponse
    {

    }
}
