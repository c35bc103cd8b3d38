/*
 * Reports a cleared campaign stage with its star count, and gets the previous stars and amounts of
 * four resources.
 */
namespace TalvoVia.C2S
{
    // 캠페인 스테이지 클리어 보상
    public class CampaignClearRewardRequest
    {
        public int stageDataIdx;
        public int curStar;
    }

    public class CampaignClearRewardResponse
    {
        public int prevStar;
        public int gold;
        public int candy;
        public int scroll;
        public int gem;
    }
}
