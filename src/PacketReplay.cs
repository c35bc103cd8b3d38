using System.Collections.Generic;

namespace TalvoVia
{
    // =======================================================================================================
    // PM_RaidReport
    //
    // =======================================================================================================
    public class PM_RaidReport
    {
        public eBattleResult result;
        public int star;
        public int destroyRate;

        // 약탈한 양.
        // 새로운 레포트를 보관하고 이전게 제거되는 형태이므로 이 시점에 늘어났던 자원수치를 기록해둔다.
        // 패배해도 약탈을 했을 수도 있으므로 null 체크는 별도로 해줘야 한다.
        public int? lootGold;
        public int? lootTrophy;
        public int? lootCandy;

        // OthersProfile
        public PM_RaidPlayer player;

        // HeroProfile
        public List<PM_HeroMini> attackerHeroes;
        public PM_FormationInfo attackerFormation;

        // EventHistory 관련.
        public string raidTime; // 공격한 시간.
    }

    // =======================================================================================================
    // PM_Replay
    //
    // =======================================================================================================
    public class PM_Replay
    {
        /// <summary>
        /// 다시보기 기록 형식.
        /// </summary>
        public class Record
        {
            public float time;
            public string uid;
            public float[] position;
            public int index;

            public Record() { }
            /// <summary>
            /// Leaving out position and index gives null and -1, which mark records that have no
            /// position or index.
            /// </summary>
            public Record(float fixedTime, string uid, float[] position = null, int index = -1)
            {
                this.time = fixedTime;
                this.uid = uid;
                this.position = position;
                this.index = index;
            }
        }

        /// <summary>
        /// Seed used to replay the battle with the same random sequence as the recorded fight.
        /// </summary>
        public int randomSeed;
        public float finishTime;
        public Dictionary<eRecordType, List<Record>> records;
    }
}
