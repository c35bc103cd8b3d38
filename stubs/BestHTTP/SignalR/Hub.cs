// Replacement of BestHTTP's SignalR Hub and MethodCallMessage, handing on to a hub proxy of the Microsoft.AspNet.SignalR.Client package.
using System;
using System.Collections.Generic;
using System.Linq;
using BestHTTP.SignalR.Messages;
using Microsoft.AspNet.SignalR.Client;

namespace BestHTTP.SignalR.Messages
{
    public class MethodCallMessage
    {
        public MethodCallMessage(string hub, string method, object[] arguments)
        {
            Hub = hub;
            Method = method;
            Arguments = arguments;
        }

        public string Hub { get; private set; }
        public string Method { get; private set; }
        public object[] Arguments { get; private set; }
    }
}

namespace BestHTTP.SignalR.Hubs
{
    public delegate void OnMethodCallCallbackDelegate(Hub hub, MethodCallMessage methodCall);

    public class Hub
    {
        readonly Dictionary<string, OnMethodCallCallbackDelegate> methods = new Dictionary<string, OnMethodCallCallbackDelegate>();
        Connection connection;
        IHubProxy proxy;

        public Hub(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        // Server-to-client methods; they are subscribed when the connection opens.
        public void On(string method, OnMethodCallCallbackDelegate callback)
        {
            // BestHTTP's hub looks up its handler as each call arrives. Here, a method added after
            // Open is subscribed only when the connection opens again.
            methods[method] = callback;
        }

        // Sends a call to the server; false when the connection is not up.
        public bool Call(string method, params object[] args)
        {
            if (connection == null || proxy == null || connection.State != ConnectionStates.Connected)
                return false;
            proxy.Invoke(method, args).ContinueWith(t =>
            {
                if (t.IsFaulted)
                    UnityEngine.MainThread.Post(() => UnityEngine.Debug.LogWarning(string.Format("[SignalR] {0}.{1} failed: {2}", Name, method, t.Exception.GetBaseException().Message)));
            });
            return true;
        }

        internal void Bind(Connection connection, HubConnection hubConnection, IHubProxy proxy)
        {
            this.connection = connection;
            this.proxy = proxy;
            foreach (var pair in methods)
            {
                var method = pair.Key;
                var callback = pair.Value;
                proxy.Subscribe(method).Received += args => connection.Post(hubConnection, () =>
                {
                    var arguments = connection.JsonEncoder != null ? connection.JsonEncoder.DecodeArguments(args) : args.ToArray<object>();
                    callback(this, new MethodCallMessage(Name, method, arguments));
                });
            }
        }
    }
}
