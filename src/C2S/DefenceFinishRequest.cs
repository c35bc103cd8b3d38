namespace TalvoVia.C2S
{
    ////////////////////////////////////////////////////////////////////////////
    // 수호 던전 스테이지 완료, 화폐량은 그냥 시뮬하도록 S2C, S2C_DefenceFinish
    ////////////////////////////////////////////////////////////////////////////
    public class DefenceFinishRequest
    {
        public eBattleResult result;           // 전투 결과

        /// <summary>
        /// Stage played and the stars earned.
        /// </summary>
        public int stageIdx;
        public int starNum;
    }
}
