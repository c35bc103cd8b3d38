using System.Collections.Generic;

namespace TalvoVia.C2S
{
    ////////////////////////////////////////////////////////////////////////////
    // 퀘스트
    ////////////////////////////////////////////////////////////////////////////
    public class QuestListRequest
    {
    }

    public class QuestListResponse
    {
        public List<PM_Quest> questList;
    }

    public class QuestRewardRequest
    {
        public string questGroupID;
        public int step;
    }

    /// <summary>
    /// getResources holds the amounts gained, which the client adds to its own totals.
    /// </summary>
    public class QuestRewardResponse
    {
        public bool result;
        public Dictionary<eResourceType, int> getResources;
    }
}
