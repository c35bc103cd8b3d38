namespace TalvoVia.C2S
{
    #region Request
    #region Class
    /// <summary>
    /// 아레나 대전 리스트 요청
    /// </summary>
    public class ArenaOpponentListRequest
    {
        /// <summary>
        /// 새로고침 여부
        /// </summary>
        public bool refresh;
    }
    #endregion
    #endregion

    #region Response
    #region Class
    /// <summary>
    /// 아레나 대전 리스트 정보
    /// </summary>
    public class ArenaOpponentListResponse
    {
        /// <summary>
        /// 처리 결과
        /// </summary>
        public peArenaBattleResult result;
        /// <summary>
        /// 보유중인 골드
        /// </summary>
        public int gold;
        /// <summary>
        /// 보유중인 투기장 포인트
        /// </summary>
        public int arenaPoint;
        /// <summary>
        /// 갱신 비용
        /// </summary>
        public int refreshPrice;
        /// <summary>
        /// 잔여 무료 갱신 횟수
        /// </summary>
        public int remainChallengeCount;
        /// <summary>
        /// 상대 리스트
        /// </summary>
        public System.Collections.Generic.List<PM_ArenaPlayer> opponents;
        /// <summary>
        /// 추천 아이디
        /// </summary>
        public string recommendId;
        /// <summary>
        /// 추천 버튼 연출 가능 여부
        /// </summary>
        public bool recommendEnable;
    }
    #endregion
    #endregion
}
