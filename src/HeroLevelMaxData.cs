/*
 * Data record mapping each eHeroGrade to an integer through one dictionary.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace TalvoVia
{
    public class HeroLevelMaxData : Data
    {
        public Dictionary<eHeroGrade, int> dictionary;
    }
}
