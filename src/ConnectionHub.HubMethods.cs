/*
 * SignalR hub client for the server hub named ConnectionHub. The constructor registers handlers
 * for the OnError and OnAutoLogout calls the server sends, and each private handler unpacks the
 * call and forwards it to a public method. Both paths end in Network.OnGameRestart, either after
 * the player confirms an error box or at once. StillAlive sends an argument-less call to the
 * server.
 */
using System;
using BestHTTP.SignalR.Hubs;
using BestHTTP.SignalR.Messages;
using UnityEngine;

namespace TalvoVia
{
    public class ConnectionHub : SignalRHub, IConnectionHubClient, IConnectionHubServer
    {
        /// <summary>
        /// The base constructor name and the On names must match the hub and method names used on
        /// the server, or the calls are not routed here.
        /// </summary>
        public ConnectionHub() : base("ConnectionHub")
        {
            On("OnError", new OnMethodCallCallbackDelegate(OnError));
            On("OnAutoLogout", new OnMethodCallCallbackDelegate(OnAutoLogout));
        }

        private void OnError(Hub hub, MethodCallMessage methodCall)
        {
            // The first argument arrives as a JSON object and is read as a PacketError.
            this.OnError(((Newtonsoft.Json.Linq.JObject)methodCall.Arguments[0]).ToObject<PacketError>());
        }

        private void OnAutoLogout(Hub hub, MethodCallMessage methodCall)
        {
            this.OnAutoLogout();
        }

        /// <summary>
        /// Every error type shows the same server error title and restarts the game when OK is
        /// pressed. Only SessionExpired shows a fixed localized message. The other types format
        /// packet.message with packet.args through Localization.GetTextFormat.
        /// </summary>
        public void OnError(PacketError packet)
        {
            switch (packet.type)
            {
                case PacketErrorType.Title:
                    PopupMessageBox.Show(Localization.GetText("UI_SERVER_ERROR_TITLE"), Localization.GetTextFormat(packet.message, packet.args), eMessageBoxType.OK, new Action(Singleton<Network>.Instance.OnGameRestart));
                    break;
                case PacketErrorType.SessionExpired:
                    PopupMessageBox.Show(Localization.GetText("UI_SERVER_ERROR_TITLE"), Localization.GetText("UI_SERVER_SESSION_EXPIRED"), eMessageBoxType.OK, new Action(Singleton<Network>.Instance.OnGameRestart));
                    break;
                case PacketErrorType.Maintenance:
                    PopupMessageBox.Show(Localization.GetText("UI_SERVER_ERROR_TITLE"), Localization.GetTextFormat(packet.message, packet.args), eMessageBoxType.OK, new Action(Singleton<Network>.Instance.OnGameRestart));
                    break;
                default:
                    PopupMessageBox.Show(Localization.GetText("UI_SERVER_ERROR_TITLE"), Localization.GetTextFormat(packet.message, packet.args), eMessageBoxType.OK, new Action(Singleton<Network>.Instance.OnGameRestart));
                    break;
            }
        }

        public void OnAutoLogout()
        {
            // Restarts immediately with only a logged warning and no message box.
            Debug.LogWarning("OnAutoLogout");
            Singleton<Network>.Instance.OnGameRestart();
        }

        public void StillAlive()
        {
            // Invokes the server's StillAlive method and handles no result.
            this.Call("StillAlive");
        }
    }
}
