/*
 * Sends an identity id and gets an eIdentityCheckResult with the list of linked login strings.
 */
using System.Collections.Generic;

namespace TalvoVia.C2L
{
    public class ConnectedProviderRequest
    {
        public string identityId;
    }

    public class ConnectedProviderResponse
    {
        public eIdentityCheckResult result;		// 연동 여부
        public List<string> logins;
    }
}
