/*
 * A message with a single field that carries a replacement auth token string.
 */
namespace TalvoVia.C2S
{
    public class AuthTokenChangedResponse
    {
        public string authToken;
    }
}
