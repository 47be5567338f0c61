using System;
using System.Globalization;
using Assets.Scripts.Utils.Units;

namespace Assets.Scripts.Utils.Formatters
{
    /// <summary>
    /// Formats values for display as { value, unit }.
    /// </summary>
    public static class VTUnits
    {
        private const double MetresPerMile = 1609.344;
        private const double MetresPerFoot = 0.3048;
        private const double MetresPerSecondToKmph = 3.6;
        private const double MetresPerSecondToMph = 3600 / MetresPerMile;

        /// <summary>Watts, whole, e.g. { "250", "W" }.</summary>
        public static string[] FormatPowerParts(double watts)
        {
            return Parts(watts, "0", "W");
        }

        /// <summary>Beats per minute, whole, e.g. { "142", "bpm" }.</summary>
        public static string[] FormatHeartRateParts(double bpm)
        {
            return Parts(bpm, "0", "bpm");
        }

        /// <summary>Revolutions per minute, whole, e.g. { "90", "rpm" }.</summary>
        public static string[] FormatCadenceParts(double rpm)
        {
            return Parts(rpm, "0", "rpm");
        }

        /// <summary>
        /// Speed in m/s shown in km/h or mph with one decimal, e.g. 10 m/s is { "36.0", "km/h" }.
        /// </summary>
        public static string[] FormatSpeedParts(double metresPerSecond, UnitSystem units)
        {
            return units == UnitSystem.Imperial
                ? Parts(metresPerSecond * MetresPerSecondToMph, "0.0", "mph")
                : Parts(metresPerSecond * MetresPerSecondToKmph, "0.0", "km/h");
        }

        /// <summary>
        /// Metres shown whole below 1 km (imperial: feet below 0.1 mi), else in km or mi with two
        /// decimals, e.g. { "850", "m" }, { "12.35", "km" }. The sign is kept.
        /// </summary>
        public static string[] FormatDistanceParts(double metres, UnitSystem units)
        {
            if (units == UnitSystem.Imperial)
            {
                return Math.Abs(metres) < 0.1 * MetresPerMile
                    ? Parts(metres / MetresPerFoot, "0", "ft")
                    : Parts(metres / MetresPerMile, "0.00", "mi");
            }
            return Math.Abs(metres) < 1000
                ? Parts(metres, "0", "m")
                : Parts(metres / 1000, "0.00", "km");
        }

        /// <summary>Height in metres, whole, in m or ft, e.g. { "350", "m" }.</summary>
        public static string[] FormatClimbParts(double metres, UnitSystem units)
        {
            return units == UnitSystem.Imperial
                ? Parts(metres / MetresPerFoot, "0", "ft")
                : Parts(metres, "0", "m");
        }

        /// <summary>
        /// Slope as rise over run (0.053, as Route.GetSlope gives it) in percent with one decimal:
        /// { "5.3", "%" }.
        /// </summary>
        public static string[] FormatSlopeParts(double slope)
        {
            return Parts(slope * 100, "0.0", "%");
        }

        private static string[] Parts(double value, string format, string unit)
        {
            return new[] { value.ToString(format, CultureInfo.InvariantCulture), unit };
        }
    }
}
