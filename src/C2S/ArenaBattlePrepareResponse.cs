using System.Collections.Generic;

namespace TalvoVia.C2S
{
    #region Request
    #region Class
    /// <summary>
    /// 아레나 대전 준비 요청
    /// </summary>
    public class ArenaBattlePrepareRequest
    {
        /// <summary>
        /// 대전할 플레이어 고유 ID
        /// </summary>
        public string uid;
    }
    #endregion
    #endregion

    #region Response
    #region Class
    /// <summary>
    /// 아레나 대전 준비
    /// </summary>
    public class ArenaBattlePrepareResponse
    {
        /// <summary>
        /// 전투 준비 처리 결과
        /// </summary>
        public peArenaBattleResult result;
        /// <summary>
        /// 대전 플레이어 정보
        /// </summary>
        public PM_ArenaPlayer playerInfo;
        /// <summary>
        /// 대전 플레이어 건물 정보
        /// </summary>
        public System.Collections.Generic.List<PM_Building>[] buildings;
        /// <summary>
        /// 대전 플레이어 파티 영웅 목록
        /// </summary>
        public List<PM_Hero> heroes;
        /// <summary>
        /// 승리시 획득 가능한 포인트
        /// </summary>
        public int rewardPoint;
        /// <summary>
        /// 남은 대전 도전 횟수
        /// </summary>
        public int remainChallengeBuyCount;
    }
    #endregion
    #endregion
}
