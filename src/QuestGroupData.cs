/*
 * Quest group record with an id, a category, a description key and an array of quest steps. Each
 * step has step links, acquire and require values and item rewards. GetStepByData finds a step by
 * its iStep number.
 */
using UnityEngine;
using Newtonsoft.Json;

namespace TalvoVia
{
    public class QuestGroupData : Data
    {
        public class Quest
        {
            public class Reward
            {
                public string strItemID;

                public int iRewardAmount;

            };

            public int iStep;

            public int iNextStep;

            public int iAcquire;        // 보상 받는 시점의 값 

            public int iRequire;        // 요구 값

            public bool bReceives;

            public Reward[] kRewardArr;

        };

        public string strQuestGroupID;   // 퀘스트 그룹 ID

        public eQuestTypeCategory eQuestType;

        public string strQuestDescID;   // 퀘스트 설명

        public Quest[] kQuestArr;

        public Quest GetStepByData(int _iStep)
        {
            // Linear search that returns the first quest whose iStep matches. With no match it
            // logs an error and returns null, so callers must check the result.
            for (int i = 0; i < kQuestArr.Length; i++)
            {
                if (kQuestArr[i].iStep == _iStep)
                    return kQuestArr[i];
            }

            Debug.LogError("dev01: not find Quest");
            return null;
        }
    }
}
