namespace TalvoVia.C2S
{
    ////////////////////////////////////////////////////////////////////////////
    // 습격 결과 집계
    ////////////////////////////////////////////////////////////////////////////
    public class RaidRankingBattleRequest
    {
        public string uid;
    }

    public class RaidRankingBattleResponse : RaidBattleResponse
    {
        /// <summary>
        /// Trophies gained on win and lost on defeat.
        /// </summary>
        public int rewardTrophy;        // 획득할 트로피
        public int lossTrophy;          // 잃어버릴 트로피

        public int rewardCandy;     //  습격의 부스러기 보상 
    }


}
