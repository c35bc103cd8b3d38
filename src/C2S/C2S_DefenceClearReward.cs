namespace TalvoVia.C2S
{
    // 수호 던전 스테이지 클리어 보상
    public class DefenceClearRewardRequest
    {
        public int stageIdx;
        public int curStar;
    }

    public class DefenceClearRewardResponse
    {
        /// <summary>
        /// Star count before this clear.
        /// </summary>
        public int prevStar;
    }
}
