using System;

namespace Assets.Scripts.Maths
{
    /// <summary>
    /// Bearings are degrees clockwise from north, in -180..180 (east 90, west -90).
    /// </summary>
    public static class GeoMath
    {
        /// <summary>
        /// Initial bearing of the great circle from point 1 to point 2 (degrees of latitude and
        /// longitude).
        /// </summary>
        public static double BearingTo(double lat1, double lon1, double lat2, double lon2)
        {
            double phi1 = ToRadians(lat1), phi2 = ToRadians(lat2), dLambda = ToRadians(lon2 - lon1);
            double y = Math.Sin(dLambda) * Math.Cos(phi2);
            double x = Math.Cos(phi1) * Math.Sin(phi2) - Math.Sin(phi1) * Math.Cos(phi2) * Math.Cos(dLambda);
            return Math.Atan2(y, x) * 180 / Math.PI;
        }

        /// <summary>
        /// A bearing in -180..180 as 0..360, e.g. -90 is 270.
        /// </summary>
        public static double ToBearing360(double bearing)
        {
            return bearing < 0 ? bearing + 360 : bearing;
        }

        /// <summary>
        /// A bearing in 0..360 back to -180..180, e.g. 270 is -90.
        /// </summary>
        public static double FromBearing360(double bearing)
        {
            return bearing > 180 ? bearing - 360 : bearing;
        }

        private static double ToRadians(double degrees)
        {
            return degrees * Math.PI / 180;
        }
    }
}
