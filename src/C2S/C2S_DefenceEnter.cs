namespace TalvoVia.C2S
{
    ////////////////////////////////////////////////////////////////////////////
    //  수호 던전 스테이지 입장시 정보 S2C, S2C_DefenceEnter, 비용이 있으니 ticket 방식으로 처리하자
    ////////////////////////////////////////////////////////////////////////////
    public class DefenceEnterRequest
    {
        public int stageIdx;
    }

    public class DefenceEnterResponse
    {
        /// <summary>
        /// False when entry is denied; gold is the balance after the entry cost.
        /// </summary>
        public bool result; // 입장 가능 여부
        public int gold;    // 남은 골드 reportResource
    }
}
