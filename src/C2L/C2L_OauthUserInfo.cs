/*
 * Looks up an identity id and reports whether an account exists, with its player name.
 */
namespace TalvoVia.C2L
{
    public class ConnectedAccountRequest
    {
        public string identityId;		// CognitoId
    }

    public class ConnectedAccountResponse
    {
        public bool isExists;
        public string playerName;
    }
}
