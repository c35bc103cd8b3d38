/*
 * Adds exp to the hero with the given uid and lists the material heroes to remove. The response
 * returns a success flag and the updated PM_Hero.
 */
using System.Collections.Generic;

namespace TalvoVia.C2S
{
    ////////////////////////////////////////////////////////////////////////////
    public class HeroGainExpRequest
    {
        public string uid;
        public int exp;

        // heroIndex : avatar.heroes의 index
        public List<string> materialHeroIndexList;  // 제거되어야 하는 영웅 index 목록. 
    }

    public class HeroGainExpResponse
    {
        public bool result;
        public PM_Hero hero;
    }
}
