/*
 * A quest progress record: group id, type as an int, step, acquired and required counts, and a
 * received flag.
 */
using System;

namespace TalvoVia
{
    public class PM_Quest
    {
        public string questGroupID;
        public int questType; // QuestDataManager.eQuestType
        public int step;
        public int iAcquire;
        public int iRequire;
        public Boolean bReceives;
    }
}
