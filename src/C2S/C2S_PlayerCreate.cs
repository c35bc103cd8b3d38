/*
 * Creates a player of a chosen race and returns the result, the new PM_Avatar and the server time.
 */
using System;

namespace TalvoVia.C2S
{
    public class PlayerCreateRequest
    {
        public eRaceType race;
    }

    public class PlayerCreateResponse
    {
        public pePlayerCreateResult result;
        public PM_Avatar avatarInfo;

        public DateTime currentTime;   // 현재 서버 시간
    }
}
