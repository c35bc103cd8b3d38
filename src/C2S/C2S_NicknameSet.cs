/*
 * Sends a new nickname string and gets the outcome as a peNicknameSetResult value.
 */
namespace TalvoVia.C2S
{
    ////////////////////////////////////////////////////////////////////////////////
    public class NicknameSetRequest
    {
        public string nickname;
    }

    public class NicknameSetResponse
    {
        public peNicknameSetResult result;

    }
}
