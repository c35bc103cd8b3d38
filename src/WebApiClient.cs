using BestHTTP;
using BestHTTP.SignalR;
using BestHTTP.SignalR.Hubs;
using BestHTTP.SignalR.JsonEncoders;
using DG.Tweening;
using Newtonsoft.Json;
using PlatformSupport.Collections.ObjectModel;
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace TalvoVia
{
    /// <summary>
    /// 보내는 패킷을 수정하고자 한다면 {namespace : controller}을 추가한다
    /// mControllerDictionary
    /// </summary>
    public class WebApiClient
    {
        /// <summary>
        /// Web Api 서버 주소
        /// </summary>
        private Uri mServerUri;

        /// <summary>
        /// 패킷 인덱스
        /// </summary>
        private long mPacketIndex = 0;

        /// <summary>
        /// 세션 헤더
        /// </summary>
        private Dictionary<string, string> mHeaders;

        /// <summary>
        /// 백그라운드로 인하여 통신을 실패한 경우 여기로 옴
        /// </summary>
        public Action postCallback { get; set; }

        /// <summary>
        /// 공통 패킷 받은 패킷을 처리하는 핸들러(DB에서 읽어온 데이터의 경우 모두 여기로 들어온다)
        /// </summary>
        private Dictionary<string, INetworkCommonHandler> mCommonHandlers;

        /// <summary>
        /// 패킷 통신 중 에러가 난 경우 처리하는 곳
        /// </summary>
        private Action<WebApiClient, string, HTTPRequest, HTTPResponse> mErrorCallback;

        /// <summary>
        /// 보내는 패킷의 복사가 사용하는 패킷(수정시 signalr-helper.js, signalr-helper.cs 수정)
        /// </summary>
        private Dictionary<string, string> mControllerDictionary;

        /// <summary>
        /// 보내는 패킷 -> 컨트롤러 라우터
        /// </summary>
        public WebApiClient()
        {
            mHeaders = new Dictionary<string, string>();
            mCommonHandlers = new Dictionary<string, INetworkCommonHandler>();
            // Keyed by the send type's namespace, not its full name: a packet in TalvoVia.C2S
            // posts to {server}/api/service, and any other namespace throws in SendPacketAsync.
            mControllerDictionary = new Dictionary<string, string> {
                {"TalvoVia.C2L", "login"},
                {"TalvoVia.C2S", "service"},
                {"TalvoVia.C2A", "admin" },
            };
        }

        /// <summary>
        /// 서버 초기화
        /// </summary>
        /// <param name="serverUri"></param>
        /// <param name="errorCallback"></param>
        public void Init(string serverUri, Action<WebApiClient, string, HTTPRequest, HTTPResponse> errorCallback)
        {
            Debug.LogWarning(string.Format("[NetworkClient] InitServer : {0}", serverUri));
            mErrorCallback = errorCallback;
            mServerUri = new Uri(serverUri + "/api/");
            // Re-initializing drops auth1 and auth2.
            ClearSession();

            // Static BestHTTP settings, so they apply to every request in the process, not just
            // this client.
            HTTPManager.IsCachingDisabled = true; // 캐쉬를 사용하지 않는다
            HTTPManager.IsCookiesEnabled = true;  // Cookie를 사용한다
        }

        /// <summary>
        /// 클라이언트 식별자(계정 ID, signalR 연결 식별자 등으로 쓰인다)
        /// </summary>
        /// <param name="auth1"></param>
        public void InitSession(string auth1)
        {
            Debug.LogWarning(string.Format("[NetworkClient] InitSession : {0}", auth1));
            // Dictionary.Add throws on an existing key, so the old value is removed first.
            mHeaders.Remove("auth1"); // 최초 로그인시 세션 1을 초기화한다
            mHeaders.Add("auth1", auth1);
        }

        /// <summary>
        /// 인증 토큰
        /// </summary>
        /// <param name="authToken"></param>
        public void SetAuthToken(string authToken)
        {
            Debug.LogWarning("[NetworkClient] AuthToken : ******");
            mHeaders.Remove("auth2");
            mHeaders.Add("auth2", authToken);
        }

        /// <summary>
        /// 세션 삭제
        /// </summary>
        public void ClearSession()
        {
            // Clears the auth headers too; only the two defaults survive.
            mHeaders.Clear();
            mHeaders.Add("Content-Type", "application/json");
            mHeaders.Add("User-Agent", "E1Client");
        }

        /// <summary>
        /// 공통 패킷 핸들러 추가(RecvT가 같은 패킷에 대해서만 처리 가능)
        /// </summary>
        /// <typeparam name="RecvT"></typeparam>
        /// <param name="callback"></param>
        public void AddCommonHandler<RecvT>(Action<WebApiClient, HTTPRequest, object, RecvT> callback) where RecvT : class
        {
            // Keyed by RecvT's full name, which HandleCommon matches against packet.name;
            // registering the same type twice throws.
            mCommonHandlers.Add(typeof(RecvT).FullName, new NetworkCommonHandler<RecvT>(this, callback));
        }

        /// <summary>
        /// 비동기 패킷 전송
        /// </summary>
        /// <typeparam name="SendT"></typeparam>
        /// <typeparam name="RecvT"></typeparam>
        /// <param name="packet"></param>
        /// <param name="callback"></param>
        public HTTPRequest SendPacketAsync<SendT, RecvT>(SendT packet, Action<SendT, RecvT> callback, PacketSendType sendType = PacketSendType.Default)
            where SendT : class where RecvT : class
        {
            if (mServerUri == null)
            {
                throw new Exception("Please call NetworkClient.InitServer");
            }

            var wrapper = new PacketCore();

            var sendType2 = typeof(SendT); // 보내는 패킷
            wrapper.name = sendType2.FullName;
            // Pre-increment, so the first packet sent has index 1.
            wrapper.index = ++mPacketIndex;
            // data is serialized on its own and then again inside the wrapper, so it travels as a
            // JSON string within JSON.
            wrapper.data = JsonConvert.SerializeObject(packet, Formatting.None, PacketUtil.json_ops);

            string controllerName;
            if (!mControllerDictionary.TryGetValue(sendType2.Namespace, out controllerName))
            {
                throw new Exception(string.Format("controller not found : {0}", wrapper.name));
            }

            var request = new HTTPRequest(new Uri(mServerUri, controllerName), HTTPMethods.Post,
                new WebApiHandler<SendT, RecvT>(this, callback, sendType, packet).Handle);

            // Headers are copied at send time; a later resend reuses this request with its
            // original headers.
            foreach (var item in mHeaders)
            {
                request.AddHeader(item.Key, item.Value);
            }

            request.RawData = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(wrapper, Formatting.None, PacketUtil.json_ops));

            Debug.Log(string.Format("[Packet:{0}] {1}", wrapper.name, wrapper.data));
            // Input is blocked only when postCallback is set, since every WebApiHandler outcome
            // calls it.
            if (postCallback != null && sendType == PacketSendType.Default)
            {
                NetworkingUI.Instance.BlockInput(true);
            }
            request.Send();

            return request;
        }

        public void ResendPacket(HTTPRequest request, PacketSendType sendType = PacketSendType.Default)
        {
            if (postCallback != null && sendType == PacketSendType.Default)
            {
                NetworkingUI.Instance.BlockInput(true);
            }
            request.AddHeader("resend", "true");
            Debug.Log(string.Format("[Resend] {0}", Encoding.UTF8.GetString(request.RawData)));
            request.Send();
        }

        public bool HandleCommon(HTTPRequest request, object sendPacket, Packet packet)
        {
            INetworkCommonHandler handler;
            if (mCommonHandlers.TryGetValue(packet.name, out handler))
            {
                handler.Handle(this, request, sendPacket, packet);

                // postCallback runs on every call, so a response with sub-packets triggers it once
                // per sub-packet as well as at the end.
                if (postCallback != null)
                {
                    postCallback();
                }

                return true;
            }

            if (postCallback != null)
            {
                postCallback();
            }

            return false;
        }

        public void HandleError(string name, HTTPRequest request, HTTPResponse response)
        {
            if (mErrorCallback != null)
            {
                // response is null when the request never finished.
                mErrorCallback(this, name, request, response);
            }

            if (postCallback != null)
            {
                postCallback();
            }
        }
    }
}
