/*
 * Plain data holders for server choices: each entry pairs a display name with a URI, and entries
 * are grouped into patch and game server lists.
 */
using System.Collections.Generic;

namespace TalvoVia 
{
    public class ServerConnectInfo
    {
        public string uri;
        public string name;
    }

    public class ServerList
    {
        public List<ServerConnectInfo> patchServers;
        public List<ServerConnectInfo> gameServers;
    }
}
