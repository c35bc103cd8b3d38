/*
 * Connects the game client to its server through a Web API client for request/response packets and
 * a SignalR connection. Each game action becomes a packet whose response updates Avatar,
 * Inventory, town or UI state. Transport and server errors become message boxes that either retry
 * the request or return to the title. A successful login sets the Web API session and auth token,
 * opens SignalR and starts a keep-alive loop. Building placements and moves are queued, then
 * flushed by Update timers or when focus is lost, and entering town chains the town info,
 * inventory, heroes, mail and quest requests.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using BestHTTP.SignalR;
using System.Linq;

namespace TalvoVia
{
    /// <summary>
    /// Holds the network clients, the pending building batches and the timers used to flush them,
    /// all as per-instance state on this component.
    /// </summary>
    public class Network : Singleton<Network>
    {
        public static bool IsLoggedIn = false;
        /// <summary>
        /// Sent in every LoginRequest; it is readonly, so each login reports this same platform
        /// value.
        /// </summary>
        private readonly eApplicationPlatform applicationPlatform = eApplicationPlatform.Android;

        /// <summary>
        /// Pending batch of building placements that BuildingConstructRequest_Add fills and
        /// BuildingConstructRequest_Send sends and clears; null means nothing is queued.
        /// </summary>
        private TalvoVia.C2S.BuildingConstructRequest mBuildingConstructRequest = null;
        /// <summary>
        /// Unscaled time of the last flush attempt, or of the first placement added to an empty
        /// batch; Update flushes once more than 180 seconds have passed since it.
        /// </summary>
        private float mBuildingConstructCheckTime = 0f;
        /// <summary>
        /// Pending building moves, at most one entry per building uid; null or an empty list means
        /// there is nothing to send.
        /// </summary>
        private TalvoVia.C2S.BuildingPosUpdateRequest mLazyBuildingPosUpdateRequest = null;
        /// <summary>
        /// Reset on every flush attempt, so Update calls BuildingPosUpdateRequest_Send about every
        /// 5 seconds whether or not anything is queued.
        /// </summary>
        private float mLazyBuildingPosCheckTime = 0f;
        
        public static int DailyIndex { get; private set; }
        public static int WeeklyIndex { get; private set; }

        /// <summary>
        /// Returns the device's local clock, not a value received from the server.
        /// </summary>
        public DateTime ServerTime { get { return DateTime.Now; } }

        /// <summary>
        /// Set after every Web API response through OnPacketResponsePost; StillAlive reads it to
        /// skip keep-alive pings while responses keep arriving.
        /// </summary>
        private float mLastPacketReceivedTime = 0f;
        private WebApiClient mWebApi = new WebApiClient();
        private SignalRClient mSignalR = new SignalRClient();

        /// <summary>
        /// UTC moment the app last lost focus; OnApplicationFocus measures the time spent away
        /// against it.
        /// </summary>
        private DateTime mFoucusOutStartTime = DateTime.UtcNow;

        public Network()
            
        {
        }

        /// <summary>
        /// ============================================
        /// MonoBehaviour Method
        /// ------------------------------------------
        /// </summary>

        void Awake()
        {
            // Registers handlers for error packets and auth-token changes with the Web API client,
            // so the request callbacks below do not deal with these cases themselves.
            mWebApi.AddCommonHandler<PacketError>(OnPacketError);
            mWebApi.AddCommonHandler<TalvoVia.C2S.AuthTokenChangedResponse>(OnAuthTokenChangedHandler);
            // Runs after a response is handled: it releases the input block and records the
            // receive time used by the keep-alive loop.
            mWebApi.postCallback = OnPacketResponsePost;
        }

        void Start()
        {
        }

        /// <summary>
        /// On losing focus, both pending building batches are sent before the app goes to the
        /// background. On regaining focus, an absence over 60 seconds reloads the title scene, and
        /// a shorter one is handed to GameTime; for example, 42.5 seconds away sets focusOutTime to
        /// 42.5.
        /// </summary>
        void OnApplicationFocus(bool focus)
        {
            if(!focus)
            {
                BuildingConstructRequest_Send();
                BuildingPosUpdateRequest_Send();

                mFoucusOutStartTime = DateTime.UtcNow;
            }
            else
            {
                // UtcNow is used at both ends, so time-zone or daylight-saving changes while away
                // do not distort the gap.
                float total = (float)(DateTime.UtcNow - mFoucusOutStartTime).TotalSeconds;

                Debug.LogFormat("Focus out time : {0}", total);

                if(total > 60f)
                {
                    Singleton<GameMain>.Instance.LoadTitleScene();
                }
                else
                {
                    GameTime.focusOutTime = total;
                }
            }
        }

        void Update()
        {
            // Unscaled time keeps both flush timers running at real speed even when Time.timeScale
            // is changed or set to zero.
            float time = Time.unscaledTime;
            // Each flush method resets its own check time, so each fires once per interval. For
            // example, a move queued at 12.0s after a flush at 10.0s is sent on the first frame
            // past 15.0s.
            if(time - mLazyBuildingPosCheckTime > 5f)
            {
                BuildingPosUpdateRequest_Send();
            }
            if(time - mBuildingConstructCheckTime > 180f)
            {
                BuildingConstructRequest_Send();
            }
        }

        /// <summary>
        /// ============================================
        /// Server Control Method
        /// ------------------------------------------
        /// </summary>

        public void InitServer(string uri)
        {
            // Must run before any request is sent. Both clients use the same server URI, and Web
            // API transport failures are routed to OnError.
            mWebApi.Init(uri, OnError);
            mSignalR.Init(uri);
        }

        /// <summary>
        /// Passes straight through to the Web API client. The callback receives both the sent
        /// packet and the decoded response, and sendType is forwarded unchanged; the building
        /// batches pass Silent.
        /// </summary>
        public void SendPacketAsync<SendT, RecvT>(SendT packet, Action<SendT, RecvT> callback = null, PacketSendType sendType = PacketSendType.Default)
            where SendT : class
            where RecvT : class
        {
            mWebApi.SendPacketAsync<SendT, RecvT>(packet, callback, sendType);
        }

        /// <summary>
        /// Web API 콜백 처리 시
        /// </summary>
        void OnPacketResponsePost()
        {
            // Releases the networking UI's input block once a response has been handled.
            NetworkingUI.Instance.BlockInput(false);
            mLastPacketReceivedTime = Time.unscaledTime;
        }

        /// <summary>
        /// Separates requests that never finished (timeouts, connection failures, exceptions) from
        /// those that finished with an error status. Only a timeout outside the title screen offers
        /// to retry the same request; every other case leads to OnGameRestart.
        /// </summary>
        void OnError(WebApiClient webApi, string name, BestHTTP.HTTPRequest request, BestHTTP.HTTPResponse response)
        {
            // Any state other than Finished means there is no usable server reply, so this branch
            // reads only the request and never the response.
            if (request.State != BestHTTP.HTTPRequestStates.Finished)
            {
                switch (request.State)
                {
                    case BestHTTP.HTTPRequestStates.ConnectionTimedOut:
                    case BestHTTP.HTTPRequestStates.TimedOut:
                        // On the title screen a timeout is not retried: the fixed message box
                        // leads to OnGameRestart, which shows the start button again.
                        if(Singleton<GameMain>.Instance.gameMode == eGameMode.Title)
                        {
                            PopupMessageBox.Show(Localization.GetText("UI_NETWORK_ERROR_HTTP_TITLE"), "서버에 접속할 수 없습니다.", eMessageBoxType.OK,
                                OnGameRestart);
                        }
                        else
                        {
                            PopupMessageBox.Show(Localization.GetText("UI_NETWORK_ERROR_HTTP_TITLE"), Localization.GetText("UI_NETWORK_HTTP_TIMEOUT"), eMessageBoxType.OK,
                                () =>
                                {
                                    // Resends the same HTTPRequest with the default send type once
                                    // the player confirms.
                                    OnPacketRetry(webApi, request);
                                });
                        }
                        break;

                    default:
                        // Uses the exception message as the format argument when there is one;
                        // otherwise the request state name fills the same localized text.
                        if(request.Exception != null)
                        {
                            PopupMessageBox.Show(Localization.GetText("UI_NETWORK_ERROR_HTTP_TITLE"), Localization.GetTextFormat("UI_NETWORK_HTTP_ERROR", request.Exception.Message), eMessageBoxType.OK,
                                OnGameRestart);
                        }
                        else
                        {
                            PopupMessageBox.Show(Localization.GetText("UI_NETWORK_ERROR_HTTP_TITLE"), Localization.GetTextFormat("UI_NETWORK_HTTP_ERROR", request.State), eMessageBoxType.OK,
                                OnGameRestart);
                        }
                        break;
                }
            }
            else
            {
                // A finished request that reaches OnError is reported by its HTTP status code; for
                // example, a 500 reply shows "[StatusCode : 500]" inside the localized error text.
                string _message = Localization.GetTextFormat("UI_NETWORK_HTTP_ERROR", string.Format("[StatusCode : {0}]", response.StatusCode));
                PopupMessageBox.Show(Localization.GetText("UI_NETWORK_ERROR_HTTP_TITLE"), _message, eMessageBoxType.OK,
                    OnGameRestart);
            }
        }

        void OnPacketRetry(WebApiClient webApi, BestHTTP.HTTPRequest request)
        {
            webApi.ResendPacket(request, PacketSendType.Default);
        }

        /// <summary>
        /// When the title scene is loaded, restarting turns off auto-login and shows the start
        /// button, so the player must log in by hand. From any other scene it reloads the title
        /// scene instead.
        /// </summary>
        public void OnGameRestart()
        {
            TitleScene _title = Singleton<GameMain>.Instance.GetElement<TitleScene>();
            if(_title != null)
            {
                // Saved at once so the cleared flag also applies to the next launch.
                GameSetting.Instance.autoLogin = false;
                GameSetting.Save();

                _title.ui.ShowGameStartButton(true);
            }
            else
            {
                Singleton<GameMain>.Instance.LoadTitleScene();
            }
        }

        /// <summary>
        /// Handles error packets sent by the server. Title, SessionExpired and Maintenance end in
        /// OnGameRestart, Retry offers to resend the same request, and any other type only shows
        /// the message. Every case except SessionExpired treats packet.message as a localization
        /// key formatted with packet.args.
        /// </summary>
        void OnPacketError(WebApiClient webApi, BestHTTP.HTTPRequest request, object send_packet, PacketError packet)
        {
            // send_packet is dereferenced for its type name, so it must not be null when this
            // handler runs.
            Debug.LogWarningFormat("OnPacketError({0}, {1}) : {2}", packet.type, send_packet.GetType().FullName, packet.message);

            switch(packet.type)
            {
                case PacketErrorType.Title:
                    PopupMessageBox.Show(Localization.GetText("UI_SERVER_ERROR_TITLE"), Localization.GetTextFormat(packet.message, packet.args), eMessageBoxType.OK,
                        OnGameRestart);
                    break;

                case PacketErrorType.SessionExpired:
                    PopupMessageBox.Show(Localization.GetText("UI_SERVER_ERROR_TITLE"), Localization.GetText("UI_SERVER_SESSION_EXPIRED"), eMessageBoxType.OK,
                        OnGameRestart);
                    break;

                case PacketErrorType.Retry:
                    PopupMessageBox.Show(Localization.GetText("UI_SERVER_ERROR_TITLE"), Localization.GetTextFormat(packet.message, packet.args), eMessageBoxType.OK,
                        () =>
                        {
                            OnPacketRetry(webApi, request);
                        });
                    break;

                case PacketErrorType.Maintenance:
                    PopupMessageBox.Show(Localization.GetText("UI_SERVER_ERROR_TITLE"), Localization.GetTextFormat(packet.message, packet.args), eMessageBoxType.OK,
                        OnGameRestart);
                    break;

                default:
                    PopupMessageBox.Show(Localization.GetText("UI_SERVER_ERROR_TITLE"), Localization.GetTextFormat(packet.message, packet.args), eMessageBoxType.OK, null);
                    break;
            }
        }

        void OnAuthTokenChangedHandler(WebApiClient webApi, BestHTTP.HTTPRequest request, object sendPacket, TalvoVia.C2S.AuthTokenChangedResponse response)
        {
            // Stores the new token through SetAuthToken whenever any response carries an
            // AuthTokenChangedResponse.
            mWebApi.SetAuthToken(response.authToken);
        }

        /// <summary>
        /// ============================================
        /// Packet
        /// ------------------------------------------
        /// </summary>
        
        public void LoginRequest(string identityId, Action<TalvoVia.C2L.LoginResponse> callback)
        {
            // Sends identity, platform and app version. A non-OK result goes to the callback
            // without opening a session. On OK, auth1 starts the Web API session and opens
            // SignalR, auth2 becomes the auth token, and the callback runs. Then every coroutine
            // on this component is stopped and a fresh StillAlive starts, so repeated logins leave
            // a single keep-alive loop.
            var packet = new TalvoVia.C2L.LoginRequest();
            packet.applicationPlatform = applicationPlatform;
            packet.identityId = identityId;
            // Application.version comes from the Unity player settings of the running build.
            packet.applicationVersion = Application.version;

            mWebApi.SendPacketAsync<TalvoVia.C2L.LoginRequest, TalvoVia.C2L.LoginResponse>(packet,
                (request, response) =>
                {
                    if(response.result != TalvoVia.C2L.peLoginResult.OK)
                    {
                        if(callback != null)
                        {
                            callback(response);
                        }
                        return;
                    }

                    // Session and token are set before the callback runs, because the callback may
                    // start further requests.
                    mWebApi.InitSession(response.auth1);
                    mWebApi.SetAuthToken(response.auth2);

                    mSignalR.Open(response.auth1);
                    
                    if(callback != null)
                    {
                        callback(response);
                    }

                    // StopAllCoroutines stops every coroutine on this component, not only an
                    // earlier StillAlive.
                    StopAllCoroutines();
                    StartCoroutine(StillAlive());
                });
        }

        /// <summary>
        /// Keep-alive loop for the SignalR connection. Without a ConnectionHub it ends at once.
        /// While connected, it pings only when no Web API response has arrived for 20 seconds and
        /// otherwise sleeps for the remainder: a response 8 seconds ago gives _period 8 and a
        /// 12-second wait before checking again. While disconnected, it checks every frame.
        /// </summary>
        IEnumerator StillAlive()
        {
            var conHub = mSignalR.GetHub<ConnectionHub>();
            if(conHub != null)
            {
                while(true)
                {
                    if (mSignalR.state == ConnectionStates.Connected)
                    {
                        float _period = Time.unscaledTime - mLastPacketReceivedTime;
                        if (_period >= 20f)
                        {
                            conHub.StillAlive();
                            // After a ping the loop waits the full 20 seconds before it checks
                            // again.
                            yield return new WaitForSeconds(20f);
                        }
                        else
                        {
                            yield return new WaitForSeconds(20f - _period);
                        }
                    }
                    else
                    {
                        yield return Const.WAIT_FOR_END_OF_FRAME;
                    }
                }
            }
        }

        public void MyTownInfoRequest()
        {
            // First step of loading the player's own town. Town index, buildings and level/exp go
            // onto the Avatar, then inventory, mail and quest requests are started in that order.
            // The inventory reply requests heroes, and the hero handler switches to town mode, so
            // the town opens only after both inventory and heroes have arrived.
            var packet = new TalvoVia.C2S.MyActiveTownRequest();
            Singleton<Network>.Instance.SendPacketAsync<TalvoVia.C2S.MyActiveTownRequest, TalvoVia.C2S.MyActiveTownResponse>(packet,
                (townRequest, townResponse) =>
                {
                    Avatar.Instance.activeTownIndex = (eTownIndex)townResponse.activeTownIndex;
                    Avatar.Instance.buildingCaches = townResponse.buildings;
                    Avatar.Instance.level = townResponse.level;
                    Avatar.Instance.expNextLevel = townResponse.expNextLevel;
                    Avatar.Instance.expTotal = townResponse.expTotal;

                    // Hero hall ids from the server are taken only when the avatar has none yet,
                    // so ids already added by OnBuildingConstructResponse are kept on a repeat
                    // request.
                    if(Avatar.Instance.heroHallIds.Count == 0)
                    {
                        Avatar.Instance.heroHallIds = townResponse.heroHallIds;
                    }

                    InventoryRequest();
                    MailListRequest();
                    QuestRequest();
                });
        }

        private void QuestRequest()
        {
            // The quest alarm is reset to 0 before sending. The reply counts quests with bReceives
            // false and iAcquire equal to iRequire; for example, quests (false,3,3), (true,5,5)
            // and (false,1,2) give an alarm of 1.
            int iCount = 0;
            Inventory.IsQuestAlarm = iCount;

            var packet = new TalvoVia.C2S.QuestListRequest();
            Singleton<Network>.Instance.SendPacketAsync<TalvoVia.C2S.QuestListRequest, TalvoVia.C2S.QuestListResponse>(packet, (request, response) =>
            {
                for (int i = 0; i < response.questList.Count; i++)
                {
                    if (response.questList[i].bReceives == false && response.questList[i].iAcquire == response.questList[i].iRequire)
                    {
                        iCount++;
                    }
                    Inventory.IsQuestAlarm = iCount;
                }
            });
        }

        public void InventoryRequest()
        {
            var packet = new TalvoVia.C2S.InventoryRequest();
            Singleton<Network>.Instance.SendPacketAsync<TalvoVia.C2S.InventoryRequest, TalvoVia.C2S.InventoryResponse>(packet,
                (inventoryRequest, inventoryResponse) =>
                {
                    // Replaces the whole item cache with entries converted from the packets, then
                    // chains to the hero request.
                    Inventory.itemCaches = inventoryResponse.items.Select(ItemCache.FromPacket).ToList();

                    MyHeroInfoRequest();
                });
        }

        public void MyHeroInfoRequest()
        {
            var packet = new TalvoVia.C2S.MyHeroesRequest();
            Singleton<Network>.Instance.SendPacketAsync<TalvoVia.C2S.MyHeroesRequest, TalvoVia.C2S.MyHeroesResponse>(packet,
                (heroesRequest, heroesResponse) =>
                {
                    // lockHeroIds is stored after SetHeroCacheAndGoTown, so it is set after the
                    // switch to town mode has been requested.
                    SetHeroCacheAndGoTown(heroesResponse.heroes);

                    Avatar.Instance.lockHeroIds = heroesResponse.lockHeroIds;
                });
        }

        public void SetHeroCacheAndGoTown(List<PM_Hero> _PM_Heroes)
        {
            // Rebuilds the hero cache and asks for revival times of every hero that is not
            // material-only. It then turns auto-login on and saves it, the counterpart of
            // OnGameRestart turning it off, and enters town mode.
            Inventory.heroCaches = _PM_Heroes.Select(HeroCache.FromPacket).ToList();
            // The revival request is asynchronous, so town mode is set before the revival times
            // come back.
            GetHeroRevivalTimeRequest(Inventory.heroCaches.Where(h => !h.IsMaterialOnly()).Select(h => h.uid).ToList());

            GameSetting.Instance.autoLogin = true;
            GameSetting.Save();

            Singleton<GameMain>.Instance.SetMode(eGameMode.Town);
        }

        public void OtherTownInfoRequest(PM_Player player, int trophy)
        {
            // Visits another player's town. On OK with at least one building, the current town is
            // left and town mode is re-entered as OtherTown with the fetched buildings, heroes,
            // formation and hall ids. An OK reply without buildings does nothing, and a failure
            // shows a message keyed "UI_" plus the result name.
            var packet = new TalvoVia.C2S.OtherTownRequest();
            packet.uid = player.uid;
            Singleton<Network>.Instance.SendPacketAsync<TalvoVia.C2S.OtherTownRequest, TalvoVia.C2S.OtherTownResponse>(packet,
                (request, response) =>
                {
                    if(response.result == TalvoVia.C2S.peOtherTownResult.OK)
                    {
                        if(response.buildings != null && response.buildings.Count > 0)
                        {
                            TownMain.Instance.Leave(() =>
                            {
                                Singleton<GameMain>.Instance.SetMode(eGameMode.Town, eTownMode.OtherTown, player, trophy, response.buildings, response.heroes, response.formation, response.hallIds);
                            });
                        }
                    }
                    else
                    {
                        SystemMessageUI.Show(Localization.GetText("UI_"+response.result));
                    }
                });
        }

        public void MailListRequest()
        {
            // The reply is applied only when response.update is set; otherwise the cached mail
            // stays as it is. The cache is replaced or set to null, and every false entry in each
            // mail's isReceives array is counted, so [false,true] and [false,false] give 3. That
            // count feeds mailPresentNum, the open town UI and the mail alarm.
            var packet = new TalvoVia.C2S.MailListRequest();
            
            Singleton<Network>.Instance.SendPacketAsync<TalvoVia.C2S.MailListRequest, TalvoVia.C2S.MailListResponse>(packet,
                (request, response) =>
                {
                    if(response.update)
                    {
                        if(response.mails != null)
                        {
                            Inventory.mailCaches = response.mails.Select(MailCache.FromPacket).ToList();
                        }
                        else
                        {
                            Inventory.mailCaches = null;
                        }

                        int iCount = 0;

                        if (Inventory.mailCaches != null)
                        {
                            for (int i = 0; i < Inventory.mailCaches.Count; i++)
                            {
                                bool[] j = Inventory.mailCaches[i].isReceives;

                                if (j != null)
                                {
                                    for (int m = 0; m < j.Length; m++)
                                    {
                                        if (j[m] == false)
                                        {
                                            iCount++;
                                        }
                                    }
                                }
                            }
                        }
                        Inventory.mailPresentNum = iCount;

                        var townUI = Singleton<UIManager>.Instance.GetUI<TownUI>();
                        if (townUI)
                        {
                            townUI.SetMailPresent();
                        }

                        Inventory.IsMailAlarm = iCount;
                    }
                });
        }

        public void SetBuildingLevelRequet(string uid, int level)
        {
            // A C2A request that sets a building's level by uid; the response handler then
            // reinitializes that building locally.
            var packet = new TalvoVia.C2A.SetBuildingLevelRequet();
            packet.uid = uid;
            packet.level = level;

            Singleton<Network>.Instance.SendPacketAsync<TalvoVia.C2A.SetBuildingLevelRequet, TalvoVia.C2A.SetBuildingLevelResponse>(packet, SetBuildingLevelResponse);
        }

        void SetBuildingLevelResponse(TalvoVia.C2A.SetBuildingLevelRequet requet, TalvoVia.C2A.SetBuildingLevelResponse response)
        {
            // The building is found by the uid in the sent request. It is reinitialized with its
            // dataId, armor level and the avatar's race kept, so only the level changes. Capacity
            // is refreshed only when the building's definition has a nonzero storage capacity.
            if(response.result == TalvoVia.C2A.eAdminResult.Success)
            {
                Building _building = Ground.Instance.GetBuilding(requet.uid);
                _building.Init(_building.dataId, requet.level, _building.armorLevel, Avatar.Instance.race);

                if (_building.def.storageCapacity != 0)
                {
                    TownMain.Instance.RefreshCapacity();
                }

                TownMain.Instance.SelectBuilding();

                EffectPool.Play("BuildingUpgradeComplete", _building.cachedTransform.position);
                DarkTonic.MasterAudio.MasterAudio.PlaySound("UpgradeComplete");
            }
        }


        // 건물 배치
        public void BuildingConstructRequest_Add(string dataId, string tid, Int2 tilePos)
        {
            // Starts a batch on first use and stamps the check time, so the 180-second timer
            // counts from the first queued placement. The batch's dataId comes from that first
            // call, and later calls add their items under it. A tid already in the batch is
            // ignored, so the first position queued for a tid is the one sent.
            if(mBuildingConstructRequest == null)
            {
                mBuildingConstructCheckTime = Time.unscaledTime;
                mBuildingConstructRequest = new TalvoVia.C2S.BuildingConstructRequest();
                mBuildingConstructRequest.items = new List<TalvoVia.C2S.BuildingConstructRequest.Item>();
                mBuildingConstructRequest.dataId = dataId;
            }

            var item = mBuildingConstructRequest.items.Find(p => p.tid == tid);
            if(item == null)
            {
                item = new TalvoVia.C2S.BuildingConstructRequest.Item();
                item.tid = tid;
                item.x = tilePos.x;
                // Int2.y is sent as the packet's z coordinate.
                item.z = tilePos.y;
                // Stamped with GameTime.UtcNow when the placement is queued, not when the batch is
                // sent.
                item.dateTime = GameTime.UtcNow;

                mBuildingConstructRequest.items.Add(item);
            }
        }

        public void BuildingConstructRequest_Send()
        {
            // The check time is reset even when nothing is queued, so the timer restarts on every
            // call. The batch is sent Silent and the field is cleared at once, so placements added
            // while the reply is pending start a new batch.
            mBuildingConstructCheckTime = Time.unscaledTime;

            if(mBuildingConstructRequest == null)
            {
                return;
            }

            SendPacketAsync<TalvoVia.C2S.BuildingConstructRequest, TalvoVia.C2S.BuildingConstructResponse>(mBuildingConstructRequest, OnBuildingConstructResponse, PacketSendType.Silent);
            mBuildingConstructRequest = null;
        }

        void OnBuildingConstructResponse(TalvoVia.C2S.BuildingConstructRequest request, TalvoVia.C2S.BuildingConstructResponse response)
        {
            // Response items are matched to request items by index, so request.items[i] is read as
            // the same placement as response.items[i]. A failed placement shows a message and
            // removes the locally placed building by tid. A success gives that building its server
            // uid, and HeroHall uids join the avatar's hall list without duplicates.
            for(int i = 0; i < response.items.Count; ++i)
            {
                var item = response.items[i];
                if(item.result != TalvoVia.C2S.peBuildingResult.OK)
                {
                    SystemMessageUI.Show(Localization.GetText("UI_" + item.result));
                    Debug.LogWarningFormat("Construct Failed : {0}, {1}, {2}", request.dataId, item.result, request.items[i].tid);

                    Ground.Instance.RemoveBuilding(item.tid);
                }
                else
                {
                    Building _building = Ground.Instance.GetBuilding(item.tid);
                    if (_building)
                    {
                        _building.uid = item.uid;
                    }
                    if (request.dataId == "HeroHall" && !Avatar.Instance.heroHallIds.Contains(item.uid))
                    {
                        Avatar.Instance.heroHallIds.Add(item.uid);
                    }
                }
            }
        }


        // 위치 동기화
        public void BuildingPosUpdateRequest_Add(Building building)
        {
            if(mLazyBuildingPosUpdateRequest == null)
            {
                mLazyBuildingPosUpdateRequest = new TalvoVia.C2S.BuildingPosUpdateRequest();
                mLazyBuildingPosUpdateRequest.items = new List<TalvoVia.C2S.BuildingPosUpdateRequest.Item>();
            }

            // Keeps at most one entry per building uid. While isTilePosSynced is false, the entry
            // is created or updated to the current tile. Otherwise any pending entry is dropped,
            // so a building moved away and back before the flush sends nothing.
            var item = mLazyBuildingPosUpdateRequest.items.Find(p => p.uid == building.uid);

            if (!building.isTilePosSynced)
            {
                if (item == null)
                {
                    item = new TalvoVia.C2S.BuildingPosUpdateRequest.Item();
                    mLazyBuildingPosUpdateRequest.items.Add(item);
                }
                item.uid = building.uid;
                item.x = building.tilePos.x;
                item.z = building.tilePos.y;
            }
            else
            {
                if(item != null)
                {
                    mLazyBuildingPosUpdateRequest.items.Remove(item);
                }
            }
        }

        public void BuildingPosUpdateRequest_Send()
        {
            // Only a non-empty batch is sent, and it has no response callback. Right after
            // sending, each building still on the ground gets tilePosSync set to the sent position
            // without waiting for a reply, and the batch is then dropped.
            mLazyBuildingPosCheckTime = Time.unscaledTime;

            if(mLazyBuildingPosUpdateRequest != null && mLazyBuildingPosUpdateRequest.items.Count > 0)
            {
                SendPacketAsync<TalvoVia.C2S.BuildingPosUpdateRequest, TalvoVia.C2S.BuildingPosUpdateResponse>(mLazyBuildingPosUpdateRequest, null, PacketSendType.Silent);

                for(int i = 0; i < mLazyBuildingPosUpdateRequest.items.Count; ++i)
                {
                    Building _building = Ground.Instance.GetBuilding(mLazyBuildingPosUpdateRequest.items[i].uid);
                    if(_building != null)
                    {
                        _building.tilePosSync.x = mLazyBuildingPosUpdateRequest.items[i].x;
                        _building.tilePosSync.y = mLazyBuildingPosUpdateRequest.items[i].z;
                    }
                }
                mLazyBuildingPosUpdateRequest = null;
            }
        }


        public void ResourceGetRequest(eResourceType resourceType)
        {
        }

        void ResourceGetResponse(TalvoVia.C2A.ResourceGetRequest request, TalvoVia.C2A.ResourceGetResponse response)
        {
            // Overwrites all four resource values with the server's totals instead of adjusting
            // them locally.
            Avatar.Instance.gold.value = response.gold;
            Avatar.Instance.scroll.value = response.scroll;
            Avatar.Instance.candy.value = response.candy;
            Avatar.Instance.gem.value = response.gem;
        }

        public void RaidGoldBattleRequest(Action callback = null)
        {
            // Needs 100 gold up front, then checks the main heroes of the campaign/player-battle
            // formation. Heroes not yet revived are collected, but price adds
            // GetReviveInstantPrice for every formation hero found, revived or not. For example,
            // down heroes priced 10 and 20 plus a revived one priced 0 give two heroes to revive
            // at 30.
            if(!Avatar.Instance.IsEnoughResource(eResourceType.Gold, 100))
            {
                return;
            }

            eFormationGroup battleGroup = eFormationGroup.CampaignAndPlayerBattle;
            var formationHeroIds = Avatar.Instance.GetFormationMainHeroIds(battleGroup);
            
            int price = 0;
            List<string> revivalHeroIds = new List<string>();
            foreach (var heroId in formationHeroIds)
            {
                var hero = Inventory.GetHero(heroId);
                if(hero != null)
                {
                    price += hero.GetReviveInstantPrice();

                    if(!hero.isRevive)
                    {
                        revivalHeroIds.Add(heroId);
                    }
                }
            }

            // With heroes to revive, the player chooses. OK pays gems for an instant revive and
            // then continues, or stops if gems are short. Cancel continues with the heroes as they
            // are, unless every formation hero needs revival, in which case no raid starts.
            if(revivalHeroIds.Count > 0)
            {
                string _msg = Localization.GetTextFormat("UI_REVIVAL_HERO_COUNT", revivalHeroIds.Count) + Localization.GetTextFormat("UI_INSTANT_REVIVAL", price);

                PopupMessageBox.ShowEx(string.Empty, _msg, eMessageBoxType.OK_CANCEL, (result) =>
                {
                    if (result == eMessageBoxResult.OK)
                    {
                        if (!Avatar.Instance.IsEnoughResource(eResourceType.Gem, price))
                        {
                            return;
                        }

                        // The revival request is asynchronous; the slot check after this branch
                        // runs right after sending it, without waiting for the reply.
                        Network.Instance.HeroRevivalTimeUpdateRequest(revivalHeroIds, true, price);
                    }
                    else if(revivalHeroIds.Count == formationHeroIds.Length)
                    {
                        SystemMessageUI.Show(Localization.GetText("UI_REVIVAL_HERO_ALL"));
                        return;
                    }

                    RaidGoldBattleHeroSlotCheck(callback);
                });
            }
            else
            {
                RaidGoldBattleHeroSlotCheck(callback);
            }
        }

        void RaidGoldBattleHeroSlotCheck(Action callback = null)
        {
            // If IsEnoughHeroSlotNum(3) fails, the player is warned and can still confirm to go
            // on; otherwise the raid request is sent directly.
            if(!Inventory.IsEnoughHeroSlotNum(3))
            {
                PopupMessageBox.Show(string.Empty, Localization.GetText("UI_LOW_HERO_SLOT_NUM_CONFIRM"), eMessageBoxType.OK_CANCEL, () =>
                {
                    _RaidGoldBattleRequest(callback);
                });
            }
            else
            {
                _RaidGoldBattleRequest(callback);
            }
        }

        void _RaidGoldBattleRequest(Action callback = null)
        {
            // On OK, the reply records quest progress, cancels the shield, takes gold from the
            // response, runs the caller's callback, then leaves town for Raid battle mode with the
            // response. NOT_ENOUGH_COST and other results only show messages, and other results
            // use "UI_" plus the upper-cased result name.
            var packet = new TalvoVia.C2S.RaidGoldBattleRequest();
            Singleton<Network>.Instance.SendPacketAsync<TalvoVia.C2S.RaidGoldBattleRequest, TalvoVia.C2S.RaidGoldBattleResponse>(packet,
                (request, response) =>
                {
                    if (response.result == TalvoVia.C2S.peRaidBattleResult.OK)
                    {
                        Inventory.QuestUpdate("playRaid", 1);

                        // 빈슬롯 없을 때 경고알림 후 공격 진입일때(골드약탈공격, 13 종류 상관없이) 쉴드시간 해제 연출을 보여주고 진입 처리.
                        ShieldCancelRequest();

                        // Gold is set to the server's total rather than reduced locally.
                        Avatar.Instance.gold.value = response.gold;

                        if(callback != null)
                        {
                            callback();
                        }

                        TownMain.Instance.Leave(() =>
                        {
                            Singleton<GameMain>.Instance.SetMode(eGameMode.Battle, eBattleMode.Raid, response);
                        });
                    }
                    else if(response.result == TalvoVia.C2S.peRaidBattleResult.NOT_ENOUGH_COST)
                    {
                        SystemMessageUI.Show(Localization.GetText("UI_INSUFFICIENT_GOLD"));
                    }
                    else
                    {
                        SystemMessageUI.Show(Localization.GetText("UI_"+response.result.ToString().ToUpper()));
                    }
                });
        }

        public void ShopGemPurchaseRequest(string shopItemId, Action callback = null)
        {
            // On OK only the gem total is taken from the response. The purchase popup, if open, is
            // notified after success and failure alike.
            var packet = new TalvoVia.C2S.ShopItemPurchaseRequest();
            packet.shopItemId = shopItemId;
            Singleton<Network>.Instance.SendPacketAsync<TalvoVia.C2S.ShopItemPurchaseRequest, TalvoVia.C2S.ShopItemPurchaseResponse>(packet, 
                (request, response) =>
                {
                    if(response.result == TalvoVia.C2S.peShopItemPurchaseResult.OK)
                    {
                        Avatar.Instance.gem.value = response.gem;

                        SystemMessageUI.Show(Localization.GetText("UI_PURCHASE_COMPLETE"));
                    }
                    else
                    {
                        Debug.LogError(string.Format("Purchase faile. Product: '{0}'", shopItemId));
                    }

                    var popupShopItemPurchase = Singleton<UIManager>.Instance.GetUI<PopupShopItemPurchase>();
                    if (popupShopItemPurchase)
                    {
                        popupShopItemPurchase.OnGemPurchaseRequest();
                    }
                });
        }

        public void ShopItemPurchaseRequest(string shopItemId, eResourceType priceType, int price, int? remainFreePurchaseCount, Action callback)
        {
            // remainFreePurchaseCount separates free items (non-null) from paid ones (null). A
            // free item with fewer than 1 purchase left is refused with a message; a paid item the
            // avatar cannot afford is refused without one here. The callback runs on both refusal
            // paths and after every server reply.
            if(remainFreePurchaseCount != null && remainFreePurchaseCount < 1)
            {
                SystemMessageUI.Show(Localization.GetText("UI_NO_MORE_FREE_PURCHASE"));
                if (callback != null)
                {
                    callback();
                }

                return;
            }
            else if(remainFreePurchaseCount == null && !Avatar.Instance.IsEnoughResource(priceType, price))
            {
                if (callback != null)
                {
                    callback();
                }

                return;
            }

            var packet = new TalvoVia.C2S.ShopItemPurchaseRequest();
            packet.shopItemId = shopItemId;
            Singleton<Network>.Instance.SendPacketAsync<TalvoVia.C2S.ShopItemPurchaseRequest, TalvoVia.C2S.ShopItemPurchaseResponse>(packet,
                (request, response) =>
                {
                    ShopUI shopUI = Singleton<UIManager>.Instance.GetUI<ShopUI>();
                    // On OK, resources and shield come from the response, and the current popup
                    // closes unless it is the hero-hire result. If the shop is open, it records
                    // the next free purchase time for this item.
                    if(response.result == TalvoVia.C2S.peShopItemPurchaseResult.OK)
                    {
                        Inventory.QuestUpdate("heroSummon", 1);
                        Avatar.Instance.gold.value = response.gold;
                        Avatar.Instance.gem.value = response.gem;
                        Avatar.Instance.scroll.value = response.scroll;
                        Avatar.Instance.shield = response.shield;
                        Avatar.Instance.shieldStartTime = response.shieldStartTime;

                        // The hire-result popup stays open, so repeated hires reuse it through
                        // Init instead of opening another one.
                        if (PopupUI.current != null && !(PopupUI.current is PopupHeroHireResult))
                        {
                            PopupUI.current.Close();
                        }

                        if (shopUI)
                        {
                            if(response.freePurchaseTime != null)
                            {
                                shopUI.freePurchaseTimes[request.shopItemId] = response.freePurchaseTime.Value;
                            }

                            // Hero-category purchases show the hired heroes and other categories
                            // show a completion message; without an open shop, only the message is
                            // shown.
                            if (ShopUI.latestCategory == eShopCategory.Hero)
                            {
                                if (PopupUI.current is PopupHeroHireResult)
                                {
                                    PopupUI.current.Init(response.getHeroes, ShopUI.latestCategory, shopUI.GetShopItem(request.shopItemId));
                                }
                                else
                                {
                                    PopupUI.CreateAsync<PopupHeroHireResult>(response.getHeroes, ShopUI.latestCategory, shopUI.GetShopItem(request.shopItemId));
                                }
                            }
                            else
                            {
                                SystemMessageUI.Show(Localization.GetText("UI_PURCHASE_COMPLETE"));
                            }
                        }
                        else
                        {
                            SystemMessageUI.Show(Localization.GetText("UI_PURCHASE_COMPLETE"));
                        }

                        // Items and heroes enter the inventory after the UI work, so the popup
                        // receives packet heroes rather than cache entries.
                        if (response.getItems != null)
                        {
                            foreach (var item in response.getItems)
                            {
                                Inventory.AddItem(item, true);
                            }
                        }

                        if (response.getHeroes != null)
                        {
                            foreach (var hero in response.getHeroes)
                            {
                                Inventory.AddHero(HeroCache.FromPacket(hero));
                            }
                        }

                        if (shopUI != null)
                        {
                            shopUI.Refresh();
                        }
                    }
                    else if(response.result == TalvoVia.C2S.peShopItemPurchaseResult.NOT_ENOUGH_COST && shopUI != null)
                    {
                        SystemMessageUI.Show(Localization.GetText("UI_INSUFFICIENT_" + shopUI.GetShopItem(request.shopItemId).priceType.ToString().ToUpper()));
                    }
                    else
                    {
                        SystemMessageUI.Show(Localization.GetText("UI_"+response.result));
                    }

                    if(callback != null)
                    {
                        callback();
                    }
                });
        }

        public void CampaignKeyResetRequest()
        {
            // Asks the server to reset campaign keys; only a true result updates key and
            // keyUsedTime on the avatar.
            var packet = new TalvoVia.C2S.CampaignKeyUpdateRequest();
            packet.isReset = true;

            Singleton<Network>.Instance.SendPacketAsync<TalvoVia.C2S.CampaignKeyUpdateRequest, TalvoVia.C2S.CampaignKeyUpdateResponse>(packet,
                (request, response) =>
                {
                    if(response.result)
                    {
                        Avatar.Instance.key = response.key;
                        Avatar.Instance.keyUsedTime = response.keyUsedTime;
                    }
                });
        }

        public void FormationSetRequest(eFormationGroup formationGroup, PM_FormationInfo formation, bool active)
        {
            // The avatar's formation and active flag are taken from the response, not from the
            // sent values, and stored under the group the server returns.
            var packet = new TalvoVia.C2S.HeroFormationSetRequest();
            packet.group = formationGroup;
            packet.formation = new PM_Formation()
            {
                formations = formation,
                bFormationActive = active,
            };

            Singleton<Network>.Instance.SendPacketAsync<TalvoVia.C2S.HeroFormationSetRequest, TalvoVia.C2S.HeroFormationResponse>(packet,
                (request, response) =>
                {
                    Avatar.Instance.formations[response.group] = response.formation.formations;
                    Avatar.Instance.bFormationActive[response.group] = response.formation.bFormationActive;
                });
        }

        public void ShieldCancelRequest()
        {
            // A true result clears the shield. The town UI's shield timer restarts either way
            // whenever that UI is open.
            var packet = new TalvoVia.C2S.ShieldCancelRequest();

            Singleton<Network>.Instance.SendPacketAsync<TalvoVia.C2S.ShieldCancelRequest, TalvoVia.C2S.ShieldCancelResponse>(packet,
                (request, response) =>
                {
                    if(response.result)
                    {
                        Avatar.Instance.shield = 0;
                    }

                    var townUI = Singleton<UIManager>.Instance.GetUI<TownUI>();
                    if (townUI)
                    {
                        townUI.StartUpdateShieldTimer();
                    }
                });
        }

        public void GetHeroRevivalTimeRequest(List<string> heroIds)
        {
            // Revival times are matched to hero ids by index, and the whole reply is ignored if
            // the counts differ. Each hero stores its end time and counts as revived when no time
            // remains, with negative remainders clamped to 0: -4.2 seconds counts as revived, 3.0
            // does not.
            var packet = new TalvoVia.C2S.GetHeroRevivalTimeRequest();
            packet.heroIds = heroIds;

            Singleton<Network>.Instance.SendPacketAsync<TalvoVia.C2S.GetHeroRevivalTimeRequest, TalvoVia.C2S.GetHeroRevivalTimeResponse>(packet,
                (request, response) =>
                {
                    if(request.heroIds.Count != response.revivalTime.Count)
                    {
                        return;
                    }

                    for (int i = 0; i < request.heroIds.Count; ++i)
                    {
                        // GetHero's result is used without a null check, so every requested id
                        // must still be in the inventory when the reply arrives.
                        var hero = Inventory.GetHero(request.heroIds[i]);
                        hero.revivalEndTime = response.revivalTime[i];

                        float remainTime = GameTime.GetRemainTime(hero.revivalEndTime);
                        remainTime = remainTime > 0f ? remainTime : 0f;

                        hero.isRevive = remainTime == 0f;

                        hero.GetRemainRevivalTime();
                    }
                });
        }

        public void HeroRevivalTimeUpdateRequest(List<string> heroIds, bool isInstantRevive = false, int price = 0)
        {
            // Updates revival times for the given heroes, optionally as a paid instant revive.
            // Gems are refreshed only for an instant revive with a positive price. isRevive
            // follows the request's isInstantRevive flag rather than the returned time, and any
            // selected building is deselected afterwards.
            var packet = new TalvoVia.C2S.HeroRevivalTimeUpdateRequest();
            packet.heroIds = heroIds;
            packet.isInstantRevive = isInstantRevive;
            packet.price = price;

            Singleton<Network>.Instance.SendPacketAsync<TalvoVia.C2S.HeroRevivalTimeUpdateRequest, TalvoVia.C2S.HeroRevivalTimeUpdateResponse>(packet,
                (request, response) =>
                {
                    if (request.heroIds.Count != response.revivalTime.Count)
                    {
                        return;
                    }

                    if(isInstantRevive && request.price > 0)
                    {
                        Avatar.Instance.gem.value = response.gem;
                    }

                    for (int i = 0; i < request.heroIds.Count; ++i)
                    {
                        var hero = Inventory.GetHero(request.heroIds[i]);
                        hero.revivalEndTime = response.revivalTime[i];
                        hero.isRevive = request.isInstantRevive;
                    }

                    if(TownMain.BuildingSelected != null)
                    {
                        TownMain.Instance.DeselectBuilding();
                    }
                });
        }

        public void DefenceEnterableRequest()
        {
            // Opens the defence UI only when the server allows entry; otherwise it shows the
            // season message.
            var packet = new TalvoVia.C2S.DefenceEnterableRequest();

            Singleton<Network>.Instance.SendPacketAsync<TalvoVia.C2S.DefenceEnterableRequest, TalvoVia.C2S.DefenceEnterableResponse>(packet,
                (request, response) =>
                {
                    if(response.isEnter)
                    {
                        TopFrameUI.Create<DefenceUI>();
                    }
                    else
                    {
                        SystemMessageUI.Show(Localization.GetText("UI_DEFNECE_SEASON"));
                    }
                });
        }

        public void ExtendHeroInventory(Action callback = null)
        {
            // Refuses at 280 slots or with fewer than 5 gems, then asks for confirmation with 5 as
            // the price and 4 as the added slots. On success, gems come from the server while
            // Inventory.heroSlotNum grows by 4 locally instead of being read from the response.
            if(Avatar.Instance.heroSlotNum >= 280)
            {
                SystemMessageUI.Show("UI_HERO_INVENTORY_MAX");
                return;
            }
            else if(!Avatar.Instance.IsEnoughResource(eResourceType.Gem, 5))
            {
                return;
            }

            PopupMessageBox.Show(string.Empty, string.Format(Localization.GetText("UI_HERO_INVENTORY_BUY"), 5, 4), eMessageBoxType.OK_CANCEL, () =>
            {
                var packet = new TalvoVia.C2S.HeroInventoryAddRequest();

                Singleton<Network>.Instance.SendPacketAsync<TalvoVia.C2S.HeroInventoryAddRequest, TalvoVia.C2S.HeroInventoryAddResponse>(packet,
                    (request, response) =>
                    {
                        if (response.result)
                        {
                            Avatar.Instance.gem.value = response.gem;
                            Inventory.heroSlotNum += 4;

                            if (callback != null)
                            {                                
                                callback();
                            }
                        }
                        else
                        {
                            SystemMessageUI.Show(Localization.GetText("UI_" + response.result.ToString().ToUpper()));
                        }
                    });
            });
        }

        public void PlayerMagicUseRequest(int index)
        {
            // Sent Silent with the chosen magic index, so only a failed result gives visible
            // feedback.
            var packet = new TalvoVia.C2S.PlayerMagicUseRequest();
            packet.magicIndex = index;

            Singleton<Network>.Instance.SendPacketAsync<TalvoVia.C2S.PlayerMagicUseRequest, TalvoVia.C2S.PlayerMagicUseResponse>(packet,
                (request, response) =>
                {
                    if(response.result)
                    {

                    }
                    else
                    {
                        SystemMessageUI.Show(Localization.GetText("UI_"));
                    }
                }, PacketSendType.Silent);
        }
    }
}
