/*
 * Sends a list of wall ids with a timestamp, and gets back one eAdminResult code.
 */
using System;
using System.Collections.Generic;

namespace TalvoVia.C2A
{
    public class DevWallLineUpgradeRequest
    {
        public List<string> wallIds;
        public DateTime dateTime;
    }

    public class DevWallLineUpgradeResponse
    {
        public eAdminResult result;
    }
}
