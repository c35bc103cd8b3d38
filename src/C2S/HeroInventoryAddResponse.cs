namespace TalvoVia.C2S
{
    #region Request
    #region Class
    /// <summary>
    /// 가방 칸 수 추가 요청
    /// </summary>
    public class HeroInventoryAddRequest
    {
        /// <summary>
        /// 인벤토리 칸 증가시킬 수
        /// </summary>
        public int indexCount;
    }
    #endregion
    #endregion

    #region Reponse
    #region Class
    /// <summary>
    /// 가방 칸 수 추가 요청에 대한 답
    /// </summary>
    public class HeroInventoryAddResponse
    {
        /// <summary>
        /// 추가 처리 결과
        /// </summary>
        public bool result;
        /// <summary>
        /// 보유중인 보석 수
        /// </summary>
        public int gem;
        /// <summary>
        /// 가방 칸 수
        /// </summary>
        public int heroSlotNum;
    }
    #endregion
    #endregion
}
