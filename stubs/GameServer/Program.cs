// The game server stand-in: the web host that joins the patch server, the game's API and SignalR, bound to 127.0.0.1.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace GameServer
{
	public static class Program
	{
		/// <summary> GameServer --port N [--state FILE] [--assets DIR]; runs until stopped (Ctrl+C). </summary>
		public static int Main (string[] args)
		{
			int port = 5080;
			string state = "GameServerState.json", assets = null;
			for (int i = 0; i + 1 < args.Length; i += 2)
			{
				switch (args[i])
				{
				case "--port": port = int.Parse (args[i + 1]); break;
				case "--state": state = args[i + 1]; break;
				case "--assets": assets = args[i + 1]; break;
				default: Console.Error.WriteLine ("usage: GameServer --port N [--state FILE] [--assets DIR]"); return 2;
				}
			}
			assets = assets ?? FindAssets ();
			Host host = Host.Start (port, state, assets);
			Console.WriteLine ("Game server stand-in on http://127.0.0.1:" + host.Port + " (assets " + assets + ", state " + Path.GetFullPath (state) + ")");
			var done = new ManualResetEventSlim ();
			using (PosixSignalRegistration.Create (PosixSignal.SIGINT, c => { c.Cancel = true; done.Set (); }))
			using (PosixSignalRegistration.Create (PosixSignal.SIGTERM, c => { c.Cancel = true; done.Set (); }))
				done.Wait ();
			host.Stop ();
			return 0;
		}

		/// <summary> The repo's Assets folder: the first one found above the program or the current folder. </summary>
		static string FindAssets ()
		{
			foreach (string start in new[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory () })
				for (var dir = new DirectoryInfo (start); dir != null; dir = dir.Parent)
					if (Directory.Exists (Path.Combine (dir.FullName, "Assets", "Bundles"))) return Path.Combine (dir.FullName, "Assets");
			return Path.Combine (Directory.GetCurrentDirectory (), "Assets");
		}
	}

	/// <summary> The server running in this process. </summary>
	public sealed class Host
	{
		WebApplication mApp;

		/// <summary> The players, saved to the state file after each change. </summary>
		public State State { get; private set; }
		public SignalR SignalR { get; private set; }
		/// <summary> The port listened on (the one asked for, or the one the system chose for 0). </summary>
		public int Port { get; private set; }

		/// <summary> Starts the web host on 127.0.0.1:port in this process and returns when it listens. </summary>
		public static Host Start (int port, string stateFile, string assetsDir)
		{
			var host = new Host ();
			host.State = State.Load (stateFile);
			host.SignalR = new SignalR ();
			var api = new Api (host.State, host.SignalR, assetsDir);
			var patch = new Patch (Path.Combine (assetsDir, "Bundles"));

			WebApplicationBuilder builder = WebApplication.CreateSlimBuilder (new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
			builder.Logging.ClearProviders ();
			builder.WebHost.UseKestrel (o => o.Listen (IPAddress.Loopback, port));
			builder.Services.Configure<HostOptions> (o => o.ShutdownTimeout = TimeSpan.FromSeconds (2));
			// The host lives inside a program of its own (the game, a test): it takes no console signals; Stop ends it.
			builder.Services.AddSingleton<IHostLifetime, Lifetime> ();
			WebApplication app = builder.Build ();
			patch.Map (app);
			api.Map (app);
			Api.MapStaticImage (app);
			host.SignalR.Map (app);
			app.StartAsync ().GetAwaiter ().GetResult ();
			host.mApp = app;
			string address = app.Services.GetRequiredService<IServer> ().Features.Get<IServerAddressesFeature> ().Addresses.First ();
			host.Port = new Uri (address).Port;
			return host;
		}

		/// <summary> Stops the web host; held polls end at once. </summary>
		public void Stop ()
		{
			if (mApp == null) return;
			SignalR.Close ();
			mApp.StopAsync ().GetAwaiter ().GetResult ();
			mApp.DisposeAsync ().AsTask ().GetAwaiter ().GetResult ();
			mApp = null;
		}

		class Lifetime : IHostLifetime
		{
			public Task WaitForStartAsync (CancellationToken token) { return Task.CompletedTask; }
			public Task StopAsync (CancellationToken token) { return Task.CompletedTask; }
		}
	}
}
