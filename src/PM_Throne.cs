/*
 * Throne info holds an active flag, the season end and a player; each rank row pairs a player with
 * a score and a rank.
 */
namespace TalvoVia
{
    // 왕좌 내 정보 스트립트
    public class PM_ThroneInfo
    {
        public bool isActive;
        public System.DateTime seasonEndTime;
        public PM_Player player;
    }

    public class PM_ThroneRank
    {
        public PM_Player player;
        public long score;
        public int rank;
    }
}
