/*
 * Sends an identity id with its eIdentityProvider and gets back a list of login strings.
 */
using System.Collections.Generic;

namespace TalvoVia.C2S
{
    public class UpdateIdentityIdRequest
    {
        public string identityId;
        public eIdentityProvider identityProvider;
    }

    public class UpdateIdentityIdResponse
    {
        public List<string> logins;
    }
}
