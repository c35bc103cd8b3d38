// Replacement of BestHTTP's SignalR Connection, handing on to the Microsoft.AspNet.SignalR.Client package (long polling); events run on the frame loop.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using BestHTTP.SignalR.Hubs;
using BestHTTP.SignalR.JsonEncoders;
using Microsoft.AspNet.SignalR.Client;
using Microsoft.AspNet.SignalR.Client.Transports;
using PlatformSupport.Collections.ObjectModel;

namespace BestHTTP.SignalR
{
    public enum ConnectionStates { Initial, Authenticating, Negotiating, Connecting, Connected, Reconnecting, Closed }

    public class Connection
    {
        readonly Uri uri;
        HubConnection hubConnection;

        public Connection(Uri uri, params Hub[] hubs)
        {
            this.uri = uri;
            Hubs = hubs;
        }

        public Hub[] Hubs { get; private set; }
        public ConnectionStates State { get; private set; }
        /// <summary>
        /// This starts null here, so Hub.Bind hands received arguments on as JToken values.
        /// BestHTTP's connection starts with a default encoder instead.
        /// </summary>
        public IJsonEncoder JsonEncoder { get; set; }
        // Added to the query of every SignalR request; read by Open.
        public ObservableDictionary<string, string> AdditionalQueryParams { get; set; }

        public event Action<Connection, string> OnError;
        public event Action<Connection, ConnectionStates, ConnectionStates> OnStateChanged;
        public event Action<Connection> OnReconnecting;
        public event Action<Connection> OnReconnected;

        public void Open()
        {
            if (State != ConnectionStates.Initial && State != ConnectionStates.Closed)
                return;
            // The uri already ends in /signalr, so the package must not add it again.
            IDictionary<string, string> query = AdditionalQueryParams ?? new Dictionary<string, string>();
            var conn = new HubConnection(uri.ToString(), query, false);
            foreach (var hub in Hubs)
                hub.Bind(this, conn, conn.CreateHubProxy(hub.Name));
            conn.StateChanged += change => Post(conn, () => SetState(Map(change.NewState)));
            conn.Error += e => Post(conn, () => RaiseError(e));
            conn.Reconnecting += () => Post(conn, () => { if (OnReconnecting != null) OnReconnecting(this); });
            conn.Reconnected += () => Post(conn, () => { if (OnReconnected != null) OnReconnected(this); });
            hubConnection = conn;
            // Goes straight to Connecting: the Authenticating and Negotiating states, which
            // BestHTTP's connection passes through first, are never set here.
            SetState(ConnectionStates.Connecting);
            conn.Start(new LongPollingTransport()).ContinueWith(t =>
            {
                if (t.IsFaulted)
                    Post(conn, () => { RaiseError(t.Exception.GetBaseException()); Close(); });
            });
        }

        public void Close()
        {
            var conn = hubConnection;
            hubConnection = null;
            if (conn != null)
                Task.Run(() => conn.Stop(TimeSpan.FromSeconds(2)));
            SetState(ConnectionStates.Closed);
        }

        // Runs an action of the package's connection on the frame loop, unless that connection was closed since.
        internal void Post(HubConnection conn, Action action)
        {
            UnityEngine.MainThread.Post(() =>
            {
                if (conn == hubConnection)
                    action();
            });
        }

        void RaiseError(Exception e)
        {
            if (OnError != null)
                OnError(this, e.Message);
        }

        void SetState(ConnectionStates state)
        {
            if (state == State)
                return;
            var old = State;
            State = state;
            if (OnStateChanged != null)
                OnStateChanged(this, old, state);
        }

        static ConnectionStates Map(ConnectionState state)
        {
            switch (state)
            {
                case ConnectionState.Connecting: return ConnectionStates.Connecting;
                case ConnectionState.Connected: return ConnectionStates.Connected;
                case ConnectionState.Reconnecting: return ConnectionStates.Reconnecting;
                default: return ConnectionStates.Closed;
            }
        }
    }
}
