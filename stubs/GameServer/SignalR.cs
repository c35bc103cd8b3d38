// The game server stand-in's SignalR: classic ASP.NET SignalR over long polling, as the Microsoft.AspNet.SignalR.Client
// package speaks it (negotiate, connect, start, poll, send, reconnect, abort), with the one hub "ConnectionHub".
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.AspNetCore.WebUtilities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public class SignalR
	{
		/// <summary> How long a poll is held when no message waits. </summary>
		static readonly TimeSpan sPollHold = TimeSpan.FromSeconds (5);

		/// <summary> One client connection: its queue of hub calls to push and the signal that wakes a held poll. </summary>
		class Client
		{
			public string id, token, clientId;
			public long messageId;
			public DateTime lastSeen = DateTime.UtcNow;
			public readonly Queue<JObject> queue = new Queue<JObject> ();
			public readonly SemaphoreSlim signal = new SemaphoreSlim (0);
		}

		readonly Dictionary<string, Client> mClients = new Dictionary<string, Client> ();
		readonly CancellationTokenSource mClosing = new CancellationTokenSource ();

		public void Map (IEndpointRouteBuilder app)
		{
			app.MapGet ("/signalr/negotiate", (HttpRequest r) =>
			{
				var client = new Client { id = Guid.NewGuid ().ToString (), token = Guid.NewGuid ().ToString ("N"), clientId = r.Query["clientId"] };
				lock (mClients) mClients[client.token] = client;
				return Json (new JObject
				{
					["Url"] = "/signalr", ["ConnectionToken"] = client.token, ["ConnectionId"] = client.id,
					["KeepAliveTimeout"] = null, ["DisconnectTimeout"] = 30.0, ["ConnectionTimeout"] = sPollHold.TotalSeconds,
					["TryWebSockets"] = false, ["ProtocolVersion"] = "2.1", ["TransportConnectTimeout"] = 5.0, ["LongPollDelay"] = 0.0,
				});
			});
			app.MapPost ("/signalr/connect", (HttpRequest r) =>
			{
				Client client = Find (r);
				return Json (new JObject { ["C"] = Id (client), ["S"] = 1, ["M"] = new JArray () });
			});
			app.MapGet ("/signalr/start", () => Json (new JObject { ["Response"] = "started" }));
			app.MapPost ("/signalr/poll", (HttpRequest r) => Poll (Find (r), r.HttpContext.RequestAborted));
			app.MapPost ("/signalr/reconnect", (HttpRequest r) => Poll (Find (r), r.HttpContext.RequestAborted));
			app.MapPost ("/signalr/send", async (HttpRequest r) =>
			{
				Find (r);
				// The form body "data=<call>" comes with no Content-Type, so it is read as text.
				string body;
				using (var reader = new StreamReader (r.Body)) body = await reader.ReadToEndAsync ();
				JObject call = JObject.Parse (QueryHelpers.ParseQuery (body)["data"].ToString ());
				// The hub's one server method, StillAlive, is taken and answered; there is nothing else to do with it.
				var reply = new JObject { ["I"] = call["I"] };
				if (!string.Equals ((string)call["M"], "StillAlive", StringComparison.OrdinalIgnoreCase))
					reply["E"] = "Unknown hub method " + call["H"] + "." + call["M"];
				return Json (reply);
			});
			app.MapPost ("/signalr/abort", (HttpRequest r) =>
			{
				lock (mClients) mClients.Remove (r.Query["connectionToken"].ToString ());
				return Results.Ok ();
			});
		}

		/// <summary> Queues a hub call to every live connection opened with this clientId (the auth1 session). </summary>
		public void Push (string clientId, string method, params object[] args)
		{
			if (string.IsNullOrEmpty (clientId)) return;
			lock (mClients)
				foreach (Client client in mClients.Values.Where (c => c.clientId == clientId).ToList ())
				{
					if (DateTime.UtcNow - client.lastSeen > sPollHold + TimeSpan.FromSeconds (30)) { mClients.Remove (client.token); continue; }
					lock (client.queue)
						client.queue.Enqueue (new JObject { ["H"] = "ConnectionHub", ["M"] = method, ["A"] = JArray.FromObject (args) });
					client.signal.Release ();
				}
		}

		/// <summary> Ends every held poll (the host is stopping). </summary>
		public void Close () { mClosing.Cancel (); }

		/// <summary> The connection of a request's token; a token not known (a restart) is taken as a connection of its own. </summary>
		Client Find (HttpRequest r)
		{
			string token = r.Query["connectionToken"];
			lock (mClients)
			{
				if (!mClients.TryGetValue (token ?? string.Empty, out Client client))
					mClients[token ?? string.Empty] = client = new Client { id = Guid.NewGuid ().ToString (), token = token, clientId = r.Query["clientId"] };
				client.lastSeen = DateTime.UtcNow;
				return client;
			}
		}

		/// <summary> Holds the poll until a call is queued or the hold time passes, then answers the queued calls. </summary>
		async Task<IResult> Poll (Client client, CancellationToken aborted)
		{
			bool empty;
			lock (client.queue) empty = client.queue.Count == 0;
			if (empty)
			{
				using (var cts = CancellationTokenSource.CreateLinkedTokenSource (aborted, mClosing.Token))
					try { await client.signal.WaitAsync (sPollHold, cts.Token); }
					catch (OperationCanceledException) { }
			}
			var messages = new JArray ();
			lock (client.queue)
			{
				while (client.queue.Count > 0) messages.Add (client.queue.Dequeue ());
				while (client.signal.CurrentCount > 0) client.signal.Wait (0);
			}
			client.lastSeen = DateTime.UtcNow;
			return Json (new JObject { ["C"] = Id (client), ["M"] = messages });
		}

		static string Id (Client client) { return Interlocked.Increment (ref client.messageId).ToString (); }

		static IResult Json (JObject o) { return Results.Text (o.ToString (Formatting.None), "application/json"); }
	}
}
