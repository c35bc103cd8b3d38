using System;
using System.Collections.Generic;

namespace TalvoVia.C2S
{
    #region Request
    #region Class
    /// <summary>
    /// 무덤 보상 결산 요청
    /// </summary>
    public class TombRaidCalculateRequest
    {
        /// <summary>
        /// 난이도
        /// </summary>
        public int difficulty;
        /// <summary>
        /// 단계
        /// </summary>
        public int step;
    }
    #endregion
    #endregion

    #region Response
    #region Class
    /// <summary>
    /// 무덤 보상 결산 응답
    /// </summary>
    public class TombRaidCalculateResponse
    {
        /// <summary>
        /// 처리 결과
        /// </summary>
        public bool result;
        /// <summary>
        /// 영웅 리스트
        /// </summary>
        public List<PM_Hero> heroes;
        /// <summary>
        /// 결산처리가 가능한 상태인지
        /// </summary>
        public bool isCalculate;
        /// <summary>
        /// 상점의 물건이 갱신되는 시간
        /// </summary>
        public DateTime shopRenewalTime;
        /// <summary>
        /// 상점의 물건이 갱신된 횟수
        /// </summary>
        public int shopRenewalCount;
        /// <summary>
        /// 상점 구매 목록
        /// </summary>
        public int[] shopItems;
        /// <summary>
        /// 상점 구매 목록 중 구매한 목록
        /// </summary>
        public bool[] shopIsPurchases;
    }
    #endregion
    #endregion
}
