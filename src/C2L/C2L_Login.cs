/*
 * Sends the identity id, platform and app version, and gets a peLoginResult, two auth strings and
 * a value string.
 */
namespace TalvoVia.C2L
{
    public class LoginRequest
    {
        public string identityId;
        public eApplicationPlatform applicationPlatform;
        public string applicationVersion;
    }

    public class LoginResponse
    {
        public peLoginResult result;
        public string auth1;
        public string auth2;    // AuthTables용 token
        public string value;
    }
}
