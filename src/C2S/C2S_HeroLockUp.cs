/*
 * Sets or clears the lock on one hero by uid; the response carries only a bool result.
 */
namespace TalvoVia.C2S
{
    ////////////////////////////////////////////////////////////////////////////
    public class HeroLockUpRequest
    {
        public string uid;      // heroIndex : avatar.heroes의 index
        public bool lockUp;     // 잠금 설정 여부
    }

    public class HeroLockUpResponse
    {
        public bool result;
    }
}
