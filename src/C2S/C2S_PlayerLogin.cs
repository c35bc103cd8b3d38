/*
 * An empty login request. The response returns a pePlayerLoginResult with an extra resultValue
 * string, the PM_Avatar and the server's current time.
 */
using System;

namespace TalvoVia.C2S
{
    ////////////////////////////////////////////////////////////////////////////
    // PlayerLogin
    ////////////////////////////////////////////////////////////////////////////
    public class PlayerLoginRequest
    {
    }

    public class PlayerLoginResponse
    {
        public pePlayerLoginResult result;
        public string resultValue;
        public PM_Avatar avatarInfo;

        public DateTime currentTime;   // 현재 서버 시간
    }
}
