using Newtonsoft.Json;
using UnityEngine;

namespace TalvoVia
{
    /// <summary>
    /// Level limits and material value for a grade, with a separate row when awakened.
    /// </summary>
    public class HeroGradeInfoData : Data
    {
        public int idn;

        /// <summary>
        /// 영웅 등급
        /// </summary>
        public eHeroGrade grade;

        public bool isWaken;

        public int medalCount;

        public int minLevel;

        public int maxLevel;

        public int maxLevelMedal;

        public int maxLevelMedalWaken;

        /// <summary>
        /// 영웅 사용 시 경험치 제공량
        /// </summary>
        public int materialExp;

        /// <summary>
        /// 레벨업 비용 보정 비율
        /// </summary>
        public float expRate;
    }
}
