// Stand-in for the engine's WWW and AssetBundle: real downloads over HTTP; a bundle file is a zip archive whose entries
// are its text assets (any other asset is a blank placeholder named after it); a manifest bundle holds an
// "AssetBundleManifest" entry: {"bundles": {name: hash}, "dependencies": {name: [names]}}.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json;

namespace UnityEngine
{
	public class WWW : CustomYieldInstruction, IDisposable
	{
		static readonly HttpClient sClient = new HttpClient { Timeout = TimeSpan.FromSeconds (30) };
		volatile bool mDone;
		byte[] mBytes;
		AssetBundle mBundle;
		Texture2D mTexture;
		public string url { get; private set; }
		public string error { get; private set; }
		public bool isDone { get { return mDone; } }
		/// <summary>
		/// Progress is only 0 or 1 here, where Unity reports the share downloaded so far.
		/// </summary>
		public float progress { get { return mDone ? 1f : 0f; } }
		public override bool keepWaiting { get { return !mDone; } }
		/// <summary>
		/// Gives a blank 2 by 2 texture whatever was downloaded, where Unity decodes the image
		/// bytes.
		/// </summary>
		public Texture2D texture { get { return mTexture ?? (mTexture = new Texture2D (2, 2)); } }
		public AssetBundle assetBundle
		{
			get
			{
				if (mBundle == null && mBytes != null && error == null) mBundle = AssetBundle.LoadFromMemory (mBytes);
				return mBundle;
			}
		}

		public WWW (string url) { this.url = url; Fetch (null); }
		WWW (string url, string cacheFile) { this.url = url; Fetch (cacheFile); }

		public static WWW LoadFromCacheOrDownload (string url, Hash128 hash) { return LoadFromCacheOrDownload (url, hash, 0); }
		/// <summary>
		/// The crc is ignored here, where Unity checks the bundle against a nonzero crc.
		/// </summary>
		public static WWW LoadFromCacheOrDownload (string url, Hash128 hash, uint crc)
		{
			string file = Path.Combine (Caching.Folder, Uri.EscapeDataString (url) + "_" + hash);
			return new WWW (url, file);
		}

		void Fetch (string cacheFile)
		{
			if (cacheFile != null && File.Exists (cacheFile)) { mBytes = File.ReadAllBytes (cacheFile); mDone = true; return; }
			if (url.StartsWith ("file://")) { Finish (() => File.ReadAllBytes (new Uri (url).LocalPath), cacheFile); return; }
			MainThread.BeginWork ();
			sClient.GetAsync (url).ContinueWith (t =>
			{
				byte[] data = null; string err = null;
				try
				{
					HttpResponseMessage r = t.Result;
					data = r.Content.ReadAsByteArrayAsync ().Result;
					if (!r.IsSuccessStatusCode) err = (int)r.StatusCode + " " + r.ReasonPhrase;
				}
				catch (Exception e) { err = (e.InnerException ?? e).Message; }
				MainThread.EndWork (() =>
				{
					mBytes = data; error = err;
					if (err == null && cacheFile != null) { Directory.CreateDirectory (Path.GetDirectoryName (cacheFile)); File.WriteAllBytes (cacheFile, data); }
					mDone = true;
				});
			});
		}
		void Finish (Func<byte[]> read, string cacheFile)
		{
			try { mBytes = read (); } catch (Exception e) { error = e.Message; }
			mDone = true;
		}
		public void Dispose () { }
	}

	public class AssetBundle : Object
	{
		internal readonly Dictionary<string, byte[]> entries = new Dictionary<string, byte[]> (StringComparer.OrdinalIgnoreCase);
		static readonly List<AssetBundle> sLoaded = new List<AssetBundle> ();

		public static AssetBundle LoadFromMemory (byte[] binary)
		{
			var bundle = new AssetBundle ();
			try
			{
				using (var zip = new ZipArchive (new MemoryStream (binary), ZipArchiveMode.Read))
					foreach (ZipArchiveEntry e in zip.Entries)
					{
						if (e.FullName.EndsWith ("/")) continue;
						using (var s = e.Open ()) using (var m = new MemoryStream ()) { s.CopyTo (m); bundle.entries[e.FullName] = m.ToArray (); }
					}
			}
			catch (InvalidDataException) { Debug.LogError ("AssetBundle: not a bundle file"); return null; }
			sLoaded.Add (bundle);
			return bundle;
		}

		string Entry (string name)
		{
			name = Path.GetFileNameWithoutExtension (name);
			return entries.Keys.FirstOrDefault (k => string.Equals (Path.GetFileNameWithoutExtension (k), name, StringComparison.OrdinalIgnoreCase));
		}

		public Object LoadAsset (string name, Type type)
		{
			if (type == typeof (AssetBundleManifest))
			{
				string key = Entry ("AssetBundleManifest");
				return key == null ? null : new AssetBundleManifest (System.Text.Encoding.UTF8.GetString (entries[key]));
			}
			string entry = Entry (name);
			if (entry != null && (type == typeof (TextAsset) || type == typeof (Object)))
				return new TextAsset (entries[entry], Path.GetFileNameWithoutExtension (entry));
			if (type == typeof (TextAsset)) return null;
			return Assets.Make (string.Empty, Path.GetFileNameWithoutExtension (name), type == typeof (Object) ? typeof (GameObject) : type);
		}
		/// <summary>
		/// Completes before returning, where Unity loads the asset over later frames.
		/// </summary>
		public AssetBundleRequest LoadAssetAsync (string name, Type type) { return new AssetBundleRequest (LoadAsset (name, type)); }
		/// <summary>
		/// The argument is ignored, so loaded objects stay, where Unity destroys them when it is
		/// true.
		/// </summary>
		public void Unload (bool unloadAllLoadedObjects) { sLoaded.Remove (this); destroyed = true; }
	}

	public class AssetBundleRequest : AsyncOperation
	{
		public Object asset { get; private set; }
		public AssetBundleRequest (Object asset) { this.asset = asset; Complete (); }
	}

	public class AssetBundleManifest : Object
	{
		class Data { public Dictionary<string, string> bundles = new Dictionary<string, string> (); }
		readonly Data mData;
		public AssetBundleManifest () { mData = new Data (); }
		internal AssetBundleManifest (string json) { mData = JsonConvert.DeserializeObject<Data> (json) ?? new Data (); }
		public string[] GetAllAssetBundles () { return mData.bundles.Keys.ToArray (); }
		public Hash128 GetAssetBundleHash (string name) { return mData.bundles.TryGetValue (name, out string h) ? Hash128.Parse (h) : new Hash128 (); }
	}
}
