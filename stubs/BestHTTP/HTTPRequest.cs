// Replacement of BestHTTP's HTTPRequest on System.Net.Http: one shared HttpClient, the finished callback runs on the frame loop.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace BestHTTP
{
    public delegate void OnRequestFinishedDelegate(HTTPRequest originalRequest, HTTPResponse response);

    public enum HTTPMethods { Post }

    public enum HTTPRequestStates { Initial, Queued, Processing, Finished, Error, Aborted, ConnectionTimedOut, TimedOut }

    public class HTTPRequest
    {
        // BestHTTP's default limits: 20 s to connect, 60 s for the whole request.
        static readonly TimeSpan ConnectTimeout = TimeSpan.FromSeconds(20);
        static readonly TimeSpan RequestTimeout = TimeSpan.FromSeconds(60);
        static HttpClient client;

        readonly Uri uri;
        readonly HTTPMethods method;
        readonly OnRequestFinishedDelegate callback;
        readonly List<KeyValuePair<string, string>> headers = new List<KeyValuePair<string, string>>();

        public HTTPRequest(Uri uri, HTTPMethods method, OnRequestFinishedDelegate callback)
        {
            this.uri = uri;
            this.method = method;
            this.callback = callback;
        }

        public byte[] RawData { get; set; }
        public HTTPRequestStates State { get; private set; }
        public Exception Exception { get; private set; }

        // Values add up under one name, as in BestHTTP; the same pair twice (a second resend) is kept once.
        public void AddHeader(string name, string value)
        {
            var pair = new KeyValuePair<string, string>(name, value);
            if (!headers.Contains(pair))
                headers.Add(pair);
        }

        static HttpClient Client
        {
            get
            {
                if (client == null)
                {
                    var handler = new SocketsHttpHandler { ConnectTimeout = ConnectTimeout, UseCookies = HTTPManager.IsCookiesEnabled };
                    if (HTTPManager.IsCookiesEnabled)
                        handler.CookieContainer = new CookieContainer();
                    client = new HttpClient(handler) { Timeout = Timeout.InfiniteTimeSpan };
                }
                return client;
            }
        }

        // Each send builds a fresh message, so the same request can be sent again (resend).
        public void Send()
        {
            State = HTTPRequestStates.Processing;
            Exception = null;
            var message = new HttpRequestMessage(new HttpMethod(method.ToString().ToUpperInvariant()), uri);
            message.Content = new ByteArrayContent(RawData ?? Array.Empty<byte>());
            foreach (var h in headers)
            {
                // Content headers (Content-Type) are refused on the message and belong on the content.
                if (!message.Headers.TryAddWithoutValidation(h.Key, h.Value))
                    message.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
            }
            // The frame loop holds game time still until the answer is handed back.
            UnityEngine.MainThread.BeginWork();
            _ = Run(message);
        }

        async Task Run(HttpRequestMessage message)
        {
            HTTPResponse response = null;
            Exception error = null;
            var state = HTTPRequestStates.Finished;
            using (var cts = new CancellationTokenSource(RequestTimeout))
            {
                try
                {
                    using (var reply = await Client.SendAsync(message, cts.Token).ConfigureAwait(false))
                    {
                        var data = await reply.Content.ReadAsByteArrayAsync(cts.Token).ConfigureAwait(false);
                        response = new HTTPResponse((int)reply.StatusCode, data);
                    }
                }
                catch (Exception e)
                {
                    error = e;
                    if (e is OperationCanceledException && e.InnerException is TimeoutException)
                        state = HTTPRequestStates.ConnectionTimedOut;
                    else if (e is OperationCanceledException && cts.IsCancellationRequested)
                        state = HTTPRequestStates.TimedOut;
                    else
                        state = HTTPRequestStates.Error;
                }
                finally
                {
                    message.Dispose();
                }
            }
            UnityEngine.MainThread.EndWork(() =>
            {
                State = state;
                Exception = error;
                if (callback != null)
                    callback(this, response);
            });
        }
    }
}
