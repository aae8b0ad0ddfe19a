using UnityEngine;
using System;

public class Vector2Double {
	public double x;
	public double y;
}

public class GpsMarker : MonoBehaviour
{
	public GeoUtil.LatLon_Decimal m_gpsLocation;
	public const double R = 6378137; // we are using spherical mercator - a.k.a. web mercator - EPSG:4326

	public Vector2Double GetWebMercator() {
		return GetWebMercator(m_gpsLocation);
	}

	// Converts from WGS84 (gps coordinates) to WebMercator to EPSG:4326
	public static Vector2Double GetWebMercator(GeoUtil.LatLon_Decimal gps) {
		// Web Mercator EPSG:4326
		const double semimajoraxis = R; // 6378137
		// Longitude of the central meridian; at zero, x is simply R times the longitude in
		// radians.
		double lon0 = 0d;               // degree
		double latrad = gps.m_lat * Mathf.Deg2Rad;
		double lonrad = gps.m_lon * Mathf.Deg2Rad;
		double x = semimajoraxis * (lonrad - lon0);
		// Mercator y = R * ln((1 + sin lat) / cos lat); it grows without bound toward the poles,
		// and at exactly ±90° cos is zero and the result is infinite.
		double y = semimajoraxis * Math.Log((Math.Sin(latrad) + 1d) / Math.Cos(latrad));
		return new Vector2Double {x = x, y = y};
	}

	// Distance from this LatLon point to that LatLon point, in meters.
	public double DistanceFrom(GeoUtil.LatLon_Decimal gps) {
		return DistanceFrom(m_gpsLocation, gps);
	}

	// Distance from this LatLon point to that LatLon point in meters, using approximation and accepting +/- 30 cm error.
	public double DistanceFrom_approx(GeoUtil.LatLon_Decimal gps) {
		return DistanceFrom_approx(m_gpsLocation, gps);
	}

	/// <summary>
	/// Distance from this LatLon point to that LatLon point, in meters.
	/// 
	/// The haversine formula determines the great-circle distance between two points on a sphere given
	/// their longitudes and latitudes.
	/// 
	/// Also see
	/// http://osdir.com/ml/lib.proj/2003-10/msg00015.html
	/// http://mathforum.org/library/drmath/view/51879.html
	/// http://mathworld.wolfram.com/GreatCircle.html
	/// </summary>
	public static double DistanceFrom(GeoUtil.LatLon_Decimal gps1, GeoUtil.LatLon_Decimal gps2) {
		double lat1 = gps1.m_lat;
		double lat2 = gps2.m_lat;
		double lon1 = gps1.m_lon;
		double lon2 = gps2.m_lon;
		double f1 = lat1 * Mathf.Deg2Rad; // Convert lat/longs to radians
		double f2 = lat2 * Mathf.Deg2Rad;
		double dLat = (lat2 - lat1) * Mathf.Deg2Rad;
		double dLon = (lon2 - lon1) * Mathf.Deg2Rad;

		double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) +
			Math.Cos(f1) * Math.Cos(f2) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
		// Atan2 keeps c in range even when rounding leaves a just outside 0..1.
		double c = 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
		return R * c;
	}

	/// <summary>
	/// Distance from this LatLon point to that LatLon point in meters, using approximation and accepting +/- 30 cm error.
	/// </summary>
	public static double DistanceFrom_approx(GeoUtil.LatLon_Decimal gps1, GeoUtil.LatLon_Decimal gps2) {
		double lat1 = gps1.m_lat;
		double lat2 = gps2.m_lat;
		double lon1 = gps1.m_lon;
		double lon2 = gps2.m_lon;
		double f1 = lat1 * Mathf.Deg2Rad;
		double f2 = lat2 * Mathf.Deg2Rad;
		double r1 = lon1 * Mathf.Deg2Rad;
		double r2 = lon2 * Mathf.Deg2Rad;
		// Equirectangular approximation: the longitude difference is shrunk by the cosine of the
		// mean latitude, so it only holds for short distances.
		double x = (r2 - r1) * Math.Cos((f1 + f2) / 2);
		double y = (f2 - f1);
		// Example: points 0.001 rad apart in latitude only give d = 0.001, so 0.001 * 6378137 ≈
		// 6378 m.
		double d = Math.Sqrt(x * x + y * y);
		return d * R;
	}

	public GeoUtil.Bearing BearingTo(GeoUtil.LatLon_Decimal gps) {
		return GeoUtil.GetBearing(m_gpsLocation, gps);
	}
}
