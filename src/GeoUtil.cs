using System;
using System.Globalization;

/// <summary>
/// WGS84 positions in decimal degrees and in degrees, minutes and seconds, and bearings.
/// </summary>
public static class GeoUtil
{
    [Serializable]
    public class LatLon_Decimal
    {
        public double m_lat;
        public double m_lon;

        public override string ToString()
        {
            return m_lat.ToString("0.000000", CultureInfo.InvariantCulture) + ", " + m_lon.ToString("0.000000", CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// Sign true means north / east. Seconds are rounded to secondDecimals places; a carry goes on
    /// into minutes and degrees.
    /// </summary>
    public class LatLon_DegMinSec
    {
        public bool m_lat_sign, m_lon_sign;
        public int m_lat_deg, m_lat_min, m_lon_deg, m_lon_min;
        public double m_lat_sec, m_lon_sec;

        public LatLon_DegMinSec(double lat, double lon, int secondDecimals)
        {
            m_lat_sign = lat >= 0;
            m_lon_sign = lon >= 0;
            split(lat, secondDecimals, out m_lat_deg, out m_lat_min, out m_lat_sec);
            split(lon, secondDecimals, out m_lon_deg, out m_lon_min, out m_lon_sec);
        }

        static void split(double value, int decimals, out int deg, out int min, out double sec)
        {
            double total = Math.Round(Math.Abs(value) * 3600.0, Math.Max(0, decimals));
            deg = (int)(total / 3600.0);
            total -= deg * 3600.0;
            min = (int)(total / 60.0);
            sec = Math.Round(total - min * 60.0, Math.Max(0, decimals));
        }

        /// <summary>Degrees and decimal minutes, e.g. 27°12.345'N 33°50.123'E.</summary>
        public string toDegMinDecString()
        {
            return part(m_lat_deg, m_lat_min, m_lat_sec) + (m_lat_sign ? "N" : "S") + " " + part(m_lon_deg, m_lon_min, m_lon_sec) + (m_lon_sign ? "E" : "W");
        }

        static string part(int deg, int min, double sec)
        {
            return deg + "°" + (min + sec / 60.0).ToString("0.000", CultureInfo.InvariantCulture) + "'";
        }
    }

    /// <summary>Degrees clockwise from north, 0 up to 360.</summary>
    public class Bearing
    {
        public double m_bearing;

        public Bearing(double bearing)
        {
            m_bearing = ((bearing % 360.0) + 360.0) % 360.0;
        }
    }

    /// <summary>Initial great-circle bearing from one position to another.</summary>
    public static Bearing GetBearing(LatLon_Decimal from, LatLon_Decimal to)
    {
        const double d2r = Math.PI / 180.0;
        double f1 = from.m_lat * d2r, f2 = to.m_lat * d2r, dl = (to.m_lon - from.m_lon) * d2r;
        double y = Math.Sin(dl) * Math.Cos(f2);
        double x = Math.Cos(f1) * Math.Sin(f2) - Math.Sin(f1) * Math.Cos(f2) * Math.Cos(dl);
        return new Bearing(Math.Atan2(y, x) / d2r);
    }
}
