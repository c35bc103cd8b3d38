// Stand-in for the engine's device services: fixed headless screen, settings in memory, bundle cache, no sign-in, location from settings.
using System;
using System.Globalization;
using System.IO;
using UnityEngine.Rendering;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
    public static class Screen
    {
        /// <summary>
        /// These are fixed numbers here, while Unity reports the current screen or window size in
        /// pixels.
        /// </summary>
        public static int width => 1280;
        public static int height => 720;
        public static int sleepTimeout = SleepTimeout.SystemSetting;

        // The headless screen keeps its size.
        public static void SetResolution(int width, int height, bool fullscreen) { }
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class QualitySettings
    {
        public static int masterTextureLimit;
        public static int antiAliasing;
    }

    public static class Graphics
    {
        public static GraphicsTier activeTier = GraphicsTier.Tier3;
    }

    // Downloaded bundles are kept as files (WWW.LoadFromCacheOrDownload writes them) in one folder.
    public static class Caching
    {
        internal static string Folder => Path.Combine(Application.temporaryCachePath, "bundles");

        public static bool IsVersionCached(string url, Hash128 hash) =>
            File.Exists(Path.Combine(Folder, Uri.EscapeDataString(url) + "_" + hash));

        public static bool CleanCache()
        {
            try
            {
                if (Directory.Exists(Folder)) Directory.Delete(Folder, true);
                return true;
            }
            catch (IOException) { return false; }
            catch (UnauthorizedAccessException) { return false; }
        }
    }

    public static class Social
    {
        public static ILocalUser localUser { get; } = new LocalUser();

        // No sign-in service here: every sign-in answers "not authenticated".
        class LocalUser : ILocalUser
        {
            public string id => "0";
        }
    }

    public struct LocationInfo
    {
        public float latitude { get; internal set; }
        public float longitude { get; internal set; }
        public float horizontalAccuracy { get; internal set; }
        public float verticalAccuracy { get; internal set; }
        public double timestamp { get; internal set; }
    }

    // The device position is the GAME_LOCATION_LAT / GAME_LOCATION_LON settings; without both the service is off.
    public class LocationService
    {
        LocationInfo mLast;
        float mAccuracy = 10f;

        public LocationServiceStatus status { get; private set; } = LocationServiceStatus.Stopped;

        public bool isEnabledByUser => Read(out _, out _);

        public LocationInfo lastData
        {
            get
            {
                if (status == LocationServiceStatus.Running && Read(out float lat, out float lon))
                    mLast = new LocationInfo
                    {
                        latitude = lat, longitude = lon, horizontalAccuracy = mAccuracy, verticalAccuracy = mAccuracy,
                        timestamp = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() / 1000.0
                    };
                return mLast;
            }
        }

        public void Start() => Start(10f, 10f);
        public void Start(float desiredAccuracyInMeters, float updateDistanceInMeters)
        {
            mAccuracy = desiredAccuracyInMeters;
            // Here the status goes straight to Running or Failed, and the update distance is
            // ignored; in Unity, Start puts the service in Initializing and it reaches Running
            // later.
            status = isEnabledByUser ? LocationServiceStatus.Running : LocationServiceStatus.Failed;
        }

        static bool Read(out float lat, out float lon) =>
            Parse("GAME_LOCATION_LAT", out lat) & Parse("GAME_LOCATION_LON", out lon);

        static bool Parse(string setting, out float value) =>
            float.TryParse(Environment.GetEnvironmentVariable(setting), NumberStyles.Float, CultureInfo.InvariantCulture, out value);
    }
}

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        string id { get; }
    }
}
