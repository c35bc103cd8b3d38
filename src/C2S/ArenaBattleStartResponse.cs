namespace TalvoVia.C2S
{
    #region Request
    #region Class
    /// <summary>
    /// 아레나 대전 시작 요청
    /// </summary>
    public class ArenaBattleStartRequest
    {
        /// <summary>
        /// 전투전에 적용할 건물 데이터
        /// </summary>
        public System.Collections.Generic.List<PM_BuildingMini> updateBuildings;
    }
    #endregion
    #endregion

    #region Response
    #region Class
    /// <summary>
    /// 아레나 대전 시작 요청에 대한 답
    /// </summary>
    public class ArenaBattleStartResponse
    {
        /// <summary>
        /// 시작 처리 결과
        /// </summary>
        public peArenaBattleResult result;
    }
    #endregion
    #endregion
}
