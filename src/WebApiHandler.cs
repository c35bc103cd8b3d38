/*
 * Turns BestHTTP responses into typed callbacks for WebApiClient. SendPacketAsync creates one
 * WebApiHandler per request, holding the sent packet and the typed callback, and Handle is that
 * request's completion delegate. Handle routes transport failures and non-success statuses to
 * client.HandleError. It then reads the PacketCore envelope, sends foreign or attached packets to
 * common handlers registered by type name, and finally deserializes the matching payload into
 * RecvT. NetworkCommonHandler is what AddCommonHandler stores per type name; it only deserializes
 * and forwards.
 */
using BestHTTP;
using Newtonsoft.Json;
using System;
using UnityEngine;

namespace TalvoVia
{
    public class WebApiHandler<SendT, RecvT> : INetworkHandler where SendT : class where RecvT : class
    {
        private Action<SendT, RecvT> callback;
        private WebApiClient client;
        private SendT sendPacket;
        private PacketSendType sendType;

        public WebApiHandler(WebApiClient client, Action<SendT, RecvT> callback, PacketSendType sendType, SendT sendPacket)
        {
            this.client = client;
            this.callback = callback;
            this.sendType = sendType;
            this.sendPacket = sendPacket;
        }

        /// <summary>
        /// Full type name of the expected reply. It is matched against the envelope's name and used
        /// as the label in error logs.
        /// </summary>
        public string name { get { return typeof(RecvT).FullName; } }

        /// <summary>
        /// 패킷을 수신한 경우
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        public void Handle(HTTPRequest request, HTTPResponse response)
        {
            if (request.State != HTTPRequestStates.Finished)
            {
                Debug.LogWarningFormat("Error in {0} : [ServerError:{1}] {2}", name, request.State, request.Exception != null ? request.Exception.Message : "Network Error");
                // Only the two timeout states raise the bad-signal indicator; other failures just
                // report the error. The response is passed as null because none arrived.
                if(request.State == HTTPRequestStates.ConnectionTimedOut || request.State == HTTPRequestStates.TimedOut)
                {
                    NetworkingUI.Instance.BadSignal(true);
                }
                client.HandleError(name, request, null);
                return;
            }

            // Any finished request, even one with an error status, counts as connectivity
            // restored.
            NetworkingUI.Instance.BadSignal(false);

            //! response가 200 응답이 아닌 경우
            if (!response.IsSuccess)
            {
                Debug.LogWarningFormat("Error in {0} : [ServerError] StatusCode : {1}", name, response.StatusCode);

                if (!string.IsNullOrEmpty(response.DataAsText))
                {
                    Debug.LogError(response.DataAsText);
                }

                client.HandleError(name, request, response);
                return;
            }

            // The body is an envelope: its name says which packet type data holds, and data is
            // that packet's own JSON. A null result skips all handling except the final
            // postCallback.
            var packet = JsonConvert.DeserializeObject<PacketCore>(response.DataAsText, PacketUtil.json_ops);
            if (packet != null)
            {
                // A reply of another type goes to a common handler registered under that name. If
                // none exists, the request ends with an exception.
                if (packet.name != typeof(RecvT).FullName)
                {
                    if (client.HandleCommon(request, sendPacket, packet))
                    {
                        return;
                    }

                    if (client.postCallback != null)
                    {
                        client.postCallback();
                    }

                    throw new Exception(string.Format("packet name({0}) != {1}", packet.name, typeof(RecvT).FullName));
                }

                // Sub-packets arrive alongside the reply and are dispatched to common handlers
                // before the main callback runs, so their effects are in place when it fires. A
                // sub-packet without a handler is logged and skipped.
                if (packet.subPackets != null && packet.subPackets.Count > 0)
                {
                    foreach (var subPacket in packet.subPackets)
                    {
                        if (!client.HandleCommon(request, sendPacket, subPacket))
                        {
                            Debug.LogErrorFormat("can't find sub packet handler : {0}", subPacket.name);
                        }
                        else
                        {
                            Debug.LogFormat("[PacketSub:{0}] {1}", subPacket.name, subPacket.data);
                        }
                    }
                }

                Debug.Log(string.Format("[Packet:{0}] {1}", typeof(RecvT).FullName, packet.data));

                if (callback != null)
                {
                    // The callback receives both the packet object originally sent and the typed
                    // reply.
                    callback(sendPacket, JsonConvert.DeserializeObject<RecvT>(packet.data, PacketUtil.json_ops));
                }
            }

            // Runs at the end of every path that reaches it, including a null envelope.
            if (client.postCallback != null)
            {
                client.postCallback();
            }
        }
    }

    public class NetworkCommonHandler<RecvT> : INetworkCommonHandler where RecvT : class
    {
        public WebApiClient client { get; private set; }
        public string name { get { return typeof(RecvT).FullName; } }

        /// <summary>
        /// 핸들러 생성
        /// </summary>
        /// <param name="client"></param>
        /// <param name="callback"></param>
        public NetworkCommonHandler(WebApiClient client, Action<WebApiClient, HTTPRequest, object, RecvT> callback)
        {
            this.client = client;
            this.callback = callback;
        }

        private Action<WebApiClient, HTTPRequest, object, RecvT> callback;

        /// <summary>
        /// Uses the server argument rather than the stored client, and deserializes packetCore.data
        /// to RecvT on each call.
        /// </summary>
        public void Handle(WebApiClient server, HTTPRequest request, object sendPacket, Packet packetCore)
        {
            callback(server, request, sendPacket, JsonConvert.DeserializeObject<RecvT>(packetCore.data, PacketUtil.json_ops));
        }
    }
}
