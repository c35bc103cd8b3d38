// The game server stand-in's patch server: every folder under Assets/Bundles that holds files is a bundle (a zip of those
// files); the manifest bundle, named after the platform, lists them with the MD5 of their zip.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Newtonsoft.Json;

namespace GameServer
{
	public class Patch
	{
		static readonly DateTimeOffset sEntryTime = new DateTimeOffset (2000, 1, 1, 0, 0, 0, TimeSpan.Zero);
		readonly string mRoot;

		public Patch (string bundlesDir) { mRoot = bundlesDir; }

		public void Map (IEndpointRouteBuilder app)
		{
			app.MapGet ("/patch/{platform}/{**bundle}", (string platform, string bundle) =>
				Results.Bytes (string.Equals (platform, bundle, StringComparison.OrdinalIgnoreCase) ? Manifest () : Bundle (bundle), "application/octet-stream"));
		}

		/// <summary> Bundle name (path under Bundles with '/', lower case) to its folder, for every folder that holds files. </summary>
		Dictionary<string, string> Folders ()
		{
			var folders = new Dictionary<string, string> ();
			if (!Directory.Exists (mRoot)) return folders;
			foreach (string dir in Directory.GetDirectories (mRoot, "*", SearchOption.AllDirectories))
				if (Directory.GetFiles (dir).Length > 0)
					folders[Path.GetRelativePath (mRoot, dir).Replace ('\\', '/').ToLowerInvariant ()] = dir;
			return folders;
		}

		/// <summary> The manifest bundle: one entry "AssetBundleManifest" with {"bundles": {name: hash}, "dependencies": {}}. </summary>
		byte[] Manifest ()
		{
			var bundles = new SortedDictionary<string, string> (StringComparer.Ordinal);
			foreach (var pair in Folders ())
				bundles[pair.Key] = Convert.ToHexString (MD5.HashData (Zip (pair.Value))).ToLowerInvariant ();
			string json = JsonConvert.SerializeObject (new { bundles, dependencies = new Dictionary<string, string[]> () });
			return Zip (new[] { new KeyValuePair<string, byte[]> ("AssetBundleManifest", Encoding.UTF8.GetBytes (json)) });
		}

		/// <summary> A bundle: the files directly in its folder; a name with no folder (art) is an empty zip. </summary>
		byte[] Bundle (string name)
		{
			return Folders ().TryGetValue (name.Trim ('/').ToLowerInvariant (), out string dir) ? Zip (dir) : Zip (new KeyValuePair<string, byte[]>[0]);
		}

		static byte[] Zip (string dir)
		{
			return Zip (Directory.GetFiles (dir).OrderBy (f => f, StringComparer.Ordinal)
				.Select (f => new KeyValuePair<string, byte[]> (Path.GetFileName (f), File.ReadAllBytes (f))));
		}

		/// <summary> The same entries always give the same bytes (fixed entry times), so the hash changes only with the content. </summary>
		static byte[] Zip (IEnumerable<KeyValuePair<string, byte[]>> entries)
		{
			using (var memory = new MemoryStream ())
			{
				using (var zip = new ZipArchive (memory, ZipArchiveMode.Create, true))
					foreach (var pair in entries)
					{
						ZipArchiveEntry entry = zip.CreateEntry (pair.Key);
						entry.LastWriteTime = sEntryTime;
						using (Stream s = entry.Open ()) s.Write (pair.Value, 0, pair.Value.Length);
					}
				return memory.ToArray ();
			}
		}
	}
}
