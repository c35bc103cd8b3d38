/*
 * Wraps one BestHTTP SignalR connection to the server's /signalr endpoint, reachable through the
 * static Instance that Init sets. Init must run before Open, because Open writes to and opens the
 * connection that Init created. Init replaces any earlier connection and closes it first unless it
 * is still connecting. Connection errors and state changes are logged, and reconnect events toggle
 * the bad-signal indicator once per outage. SignalRHub is a thin base for named hubs.
 */
using BestHTTP;
using BestHTTP.SignalR;
using BestHTTP.SignalR.Hubs;
using BestHTTP.SignalR.JsonEncoders;
using PlatformSupport.Collections.ObjectModel;
using System;
using UnityEngine;

namespace TalvoVia
{
    public class SignalRClient
    {
        public static SignalRClient Instance;
        private Connection mConnection;
        /// <summary>
        /// True while no outage is being shown. It lets OnReconnecting raise the indicator only
        /// once per outage, and OnReconnected clear it only after it was raised.
        /// </summary>
        private bool mIsFirstReconnecting = true;

        public ConnectionStates state
        {
            get
            {
                if (mConnection != null)
                    return mConnection.State;

                // Reports Initial before Init has created a connection.
                return ConnectionStates.Initial;
            }
        }

        public void Init(string uri)
        {
            Instance = this;
            if (mConnection != null && mConnection.State != ConnectionStates.Connecting)
            {
                mConnection.Close();
            }

            // The connection carries a single ConnectionHub, which GetHub<ConnectionHub>()
            // returns.
            mConnection = new Connection(new Uri(string.Format("{0}/signalr", uri)), new Hub[] { new ConnectionHub() });

            mConnection.JsonEncoder = new JSonDotnetEncoder();
            mConnection.OnError += OnError;
            mConnection.OnStateChanged += OnStateChanged;
            mConnection.OnReconnecting += OnReconnecting;
            mConnection.OnReconnected += OnReconnected;

            // Registered on each Init, replacing any earlier handler. At quit it closes whichever
            // connection is current in the field.
            HTTPUpdateDelegator.OnBeforeApplicationQuit = () =>
            {
                Close();
                return true;
            };
        }

        public void Open(string cliendId)
        {
            // A fresh dictionary is made on each call, so only the latest client id is sent in the
            // query string.
            mConnection.AdditionalQueryParams = new ObservableDictionary<string, string>();
            mConnection.AdditionalQueryParams.Add("clientId", cliendId);

            mConnection.Open();
        }

        public void Close()
        {
            if (mConnection != null)
            {
                mConnection.Close();
            }
        }

        public T GetHub<T>() where T : Hub
        {
            if (mConnection != null)
            {
                // Returns the first hub assignable to T, or null when none matches or no
                // connection exists.
                foreach (var hub in mConnection.Hubs)
                {
                    if (hub is T)
                    {
                        return (T)hub;
                    }
                }
            }

            return null;
        }

        private void OnError(Connection manager, string error)
        {
            Debug.LogError("[SignalR] Error : " + error);
        }

        private void OnStateChanged(Connection manager, ConnectionStates oldState, ConnectionStates newState)
        {
            Debug.Log(string.Format("[SignalR] State Change : {0} => {1}", oldState, newState));
        }

        private void OnReconnecting(Connection connection)
        {
            if (mIsFirstReconnecting)
            {
                NetworkingUI.Instance.BadSignal(true);
                mIsFirstReconnecting = false;
            }
        }

        //! 재접속시 알림창 닫기
        private void OnReconnected(Connection connection)
        {
            if (!mIsFirstReconnecting)
            {
                NetworkingUI.Instance.BadSignal(false);
                mIsFirstReconnecting = true;
            }
        }
    }

    public class SignalRHub : Hub
    {
        public SignalRHub(string name) : base(name)
        {
        }
    }
}
