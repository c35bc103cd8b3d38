namespace TalvoVia.C2S
{
    ////////////////////////////////////////////////////////////////////////////
    // 캠페인 스테이지 패배시 경험치 보상 S2C, S2C_CampaignFinish
    ////////////////////////////////////////////////////////////////////////////
    public class CampaignFinishRequest
    {
        public eBattleResult result;            // 전투 결과

        public int stageDataIdx;
        /// <summary>
        /// Relics looted, counted as gold.
        /// </summary>
        public int lootGold;                    // 스테이지 노획한 유물 수(= 재화 골드)
        public int starNum;                     // 획득한 별 개수
    }
}
