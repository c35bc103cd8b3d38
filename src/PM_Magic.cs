/*
 * A single magic entry: its id, its level and the time its cast ends.
 */
using System;

namespace TalvoVia
{
    public class PM_Magic
    {
        public string id;
        public int level;
        public DateTime castEndTime;
    }
}
