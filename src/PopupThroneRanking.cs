/*
 * Shows the ranking for one throne. Init sets the title and requests the ranking. The response
 * assigns shared ranks for tied scores, adds one slot per player to the grid, and then uses the
 * template slot itself to show the local player's rank and total damage.
 */
using UnityEngine;
using TalvoVia.C2S;

namespace TalvoVia
{
    public class PopupThroneRanking : PopupUI
    {
        public UILabel titleLabel;
        public GameObject rankingSlot;
        public UIGrid rankingGrid;
        public UIScrollView rankingScrollView;

        int mThroneIndex;
        System.Collections.Generic.List<PM_ThroneRank> mRankers;
        int mMyRanking;
        long mMyTotalDamage;

        /// <summary>
        /// parms[0] is the throne index into gameOfThroneData.
        /// </summary>
        public override void Init(params object[] parms)
        {
            mThroneIndex = (int)parms[0];

            GameOfThroneData throneData = DataManager.gameOfThroneData[mThroneIndex];
            string title = Localization.GetText(throneData.id);

            titleLabel.text = Localization.GetTextFormat("UI_RANKING_MODE", title);

            GameOfThroneRankingRequest();
        }

        void GameOfThroneRankingRequest()
        {
            C2S.GameOfThroneRankingRequest request = new C2S.GameOfThroneRankingRequest();
            request.throneIndex = mThroneIndex;

            Network.Instance.SendPacketAsync<C2S.GameOfThroneRankingRequest, C2S.GameOfThroneRankingResponse>(
                request, (request_, response) =>
                {
                    mRankers = response.players;
                    mMyRanking = response.myRanking;
                    mMyTotalDamage = response.myTotalDamage;

                    // Ranks are zero-based and ties share a rank. Only neighbours are compared, so
                    // the list must arrive sorted by score. Scores 100, 90, 90, 80 get ranks 0, 1,
                    // 1, 3, because the tie count is added back when the score next changes.
                    int rank = 0;
                    int sameRank = 0;

                    if( mRankers.Count > 0 ) mRankers[0].rank = rank;

                    for( int i=1;i<mRankers.Count;++i )
                    {
                        if( mRankers[i-1].score != mRankers[i].score )
                        {
                            rank += sameRank;
                            rank += 1;
                            sameRank = 0;
                        }
                        else
                        {
                            sameRank++;
                        }

                        mRankers[i].rank = rank;
                    }
            
                    SetRankList();
                }, PacketSendType.Default);
        }

        void SetRankList()
        {
            for (int i = 0; i < mRankers.Count; ++i)
            {
                GameObject rankingProfileGO = NGUITools.AddChild(rankingGrid.gameObject, rankingSlot);
                UIRankingProfile rankingProfile = rankingProfileGO.GetComponent<UIRankingProfile>();
                // Players with a score of 0 or less are shown with rank -1.
                mRankers[i].rank = mRankers[i].score > 0 ? mRankers[i].rank : -1;
                rankingProfile.Init(mRankers[i].player, mRankers[i].rank, mRankers[i].score, mThroneIndex);
                NGUITools.AddMissingComponent<UIDragScrollView>(rankingProfileGO);
            }

            UIRankingProfile myRankingProfile = rankingSlot.GetComponent<UIRankingProfile>();
            // The local player likewise gets -1 when their total damage is 0 or less.
            mMyRanking = mMyTotalDamage > 0 ? mMyRanking : -1;
            myRankingProfile.Init(Avatar.Instance, mMyRanking, mMyTotalDamage, mThroneIndex);
            rankingGrid.Reposition();
            rankingScrollView.ResetPosition();
        }
    }
}
