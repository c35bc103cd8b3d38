using System.Collections.Generic;
using System;

namespace TalvoVia
{
    ////////////////////////////////////////////////////////////////////////////
    // 축약본 공유정보
    ////////////////////////////////////////////////////////////////////////////
    public class PM_TombRaidMini
    {

        public int enterCount;
        /// <summary>
        /// Zero-based, so the four difficulties are 0 to 3.
        /// </summary>
        public int difficulty;         // 4난이도까지 있음. 0부터 시작
        public bool isCalculate;

    }


    ////////////////////////////////////////////////////////////////////////////
    // 상세 정보
    ////////////////////////////////////////////////////////////////////////////
    public class PM_TombRaid : PM_TombRaidMini
    {
        /// <summary>
        /// Current floor reached in the tomb raid.
        /// </summary>
        public int clearStep;  // 현재 몇층인지..

        // 분노 게이지
        public float rageCount;

        // 보유 영웅들 정보
        public string[] heroIds;
        /// <summary>
        /// Parallel to heroIds: index i holds the remaining HP rate of hero heroIds[i].
        /// </summary>
        public float[] heroHpRates;

        // 적군 층별 체력 정보
        public float[] enemyHpRates;


        // 층별 정비
        public Dictionary<int, string[]> formations;   // 1~5층은 5개 정비, 6~8힝은 3개 정비, 9~10층은 1개 정비
        public bool[] isStepRewards;


        // 상점시장 (제단)
        public DateTime shopRenewalTime;
        public int shopRenewalCount;
        /// <summary>
        /// shopItems and shopIsPurchases share indices, one purchase flag per shop slot.
        /// </summary>
        public int[] shopItems;
        public bool[] shopIsPurchases;
    }
}
