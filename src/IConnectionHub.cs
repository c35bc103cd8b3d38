namespace TalvoVia
{
    /// <summary>
    /// Methods the server calls on the client through the SignalR hub.
    /// </summary>
    public interface IConnectionHubClient
    {
        void OnError(PacketError packet);

        void OnAutoLogout();
    }

    /// <summary>
    /// Methods the client calls on the server through the SignalR hub.
    /// </summary>
    public interface IConnectionHubServer
    {
        void StillAlive();
    }
}
