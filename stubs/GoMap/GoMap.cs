// Stand-in for GoMap's location: the device position comes from the GAME_LOCATION_LAT / GAME_LOCATION_LON settings.
using System;
using System.Globalization;
using UnityEngine;

namespace GoMap
{
	public class Coordinates
	{
		public double latitude, longitude;

		public Coordinates (double latitude, double longitude)
		{
			this.latitude = latitude;
			this.longitude = longitude;
		}

		// Great-circle distance in metres.
		public double DistanceFromPoint (Coordinates other)
		{
			const double earthRadius = 6371000.0, rad = Math.PI / 180.0;
			double dLat = (other.latitude - latitude) * rad, dLon = (other.longitude - longitude) * rad;
			double h = Math.Sin (dLat / 2) * Math.Sin (dLat / 2)
				+ Math.Cos (latitude * rad) * Math.Cos (other.latitude * rad) * Math.Sin (dLon / 2) * Math.Sin (dLon / 2);
			return 2 * earthRadius * Math.Asin (Math.Min (1.0, Math.Sqrt (h)));
		}
	}

	// Without both settings there is no location and nothing is raised. The first reading raises onOriginSet,
	// later changes of the settings raise onLocationChanged.
	public class LocationManager : MonoBehaviour
	{
		public event Action<Coordinates> onOriginSet;
		public event Action<Coordinates> onLocationChanged;
		Coordinates mCurrent;

		void Update ()
		{
			double lat, lon;
			if (!Read ("GAME_LOCATION_LAT", out lat) || !Read ("GAME_LOCATION_LON", out lon))
				return;
			if (mCurrent != null && mCurrent.latitude == lat && mCurrent.longitude == lon)
				return;
			bool first = mCurrent == null;
			mCurrent = new Coordinates (lat, lon);
			if (first)
				onOriginSet?.Invoke (mCurrent);
			else
				onLocationChanged?.Invoke (mCurrent);
		}

		static bool Read (string name, out double value)
		{
			return double.TryParse (Environment.GetEnvironmentVariable (name), NumberStyles.Float, CultureInfo.InvariantCulture, out value);
		}
	}
}
