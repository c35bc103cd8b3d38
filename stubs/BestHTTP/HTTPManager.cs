// Replacement of BestHTTP's HTTPManager and HTTPUpdateDelegator on System.Net.Http: the settings src writes.
using System;

namespace BestHTTP
{
    public static class HTTPManager
    {
        // Read when the shared HttpClient is made, at the first send.
        public static bool IsCookiesEnabled = true;
        // HttpClient keeps no response cache; the flag is only held.
        public static bool IsCachingDisabled;
    }

    public static class HTTPUpdateDelegator
    {
        // Asked by the engine when the application quits; held for it.
        public static Func<bool> OnBeforeApplicationQuit;
    }
}
