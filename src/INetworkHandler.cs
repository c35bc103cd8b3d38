using BestHTTP;

namespace TalvoVia
{
    /// <summary>
    /// Handles the answer to one web API request; name is the expected response type.
    /// </summary>
    public interface INetworkHandler
    {
        string name { get; }

        void Handle(HTTPRequest request, HTTPResponse response);
    }

    /// <summary>
    /// Handles a packet that can come with any response (a sub packet or an error), found by name.
    /// </summary>
    public interface INetworkCommonHandler
    {
        string name { get; }

        void Handle(WebApiClient server, HTTPRequest request, object sendPacket, Packet packetCore);
    }
}
