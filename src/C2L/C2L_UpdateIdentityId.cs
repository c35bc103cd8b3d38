/*
 * Asks to replace an old identity id with a new one; the response is empty.
 */
namespace TalvoVia.C2L
{
    public class UpdateIdentityIdRequest
    {
        public string oldIdentityId;
        public string newIdentityId;
    }

    public class UpdateIdentityIdResponse
    {
    }
}
