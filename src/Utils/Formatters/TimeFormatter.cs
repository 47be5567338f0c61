using System;

namespace Assets.Scripts.Utils.Formatters
{
    /// <summary>
    /// Time layouts. Times are cut (not rounded) to the last shown digit, and a negative time
    /// gets a leading "-".
    /// </summary>
    public enum TimeFormat
    {
        /// <summary>"h:mm:ss", e.g. "0:05:07".</summary>
        Default,
        /// <summary>"hh:mm:ss", e.g. "00:05:07" (the training clock and countdowns).</summary>
        Style1,
        /// <summary>"h:mm:ss.f", e.g. "0:05:07.2" (race results).</summary>
        Style13,
        /// <summary>"mm:ss" below an hour, else "h:mm:ss", e.g. "05:07", "1:05:07".</summary>
        Hms,
        /// <summary>Hms with milliseconds, e.g. "00:03.250".</summary>
        HmsMs,
        /// <summary>HmsMs with a "+" or "-" sign, e.g. "+00:03.250".</summary>
        SignedHmsMs
    }

    /// <summary>
    /// Formats times in seconds as text.
    /// </summary>
    public static class TimeFormatter
    {
        /// <summary>
        /// Formats seconds; NaN or infinite seconds (no time) give null.
        /// </summary>
        public static string Format(double seconds, TimeFormat format)
        {
            if (double.IsNaN(seconds) || double.IsInfinity(seconds))
            {
                return null;
            }

            string sign = seconds < 0 ? "-" : format == TimeFormat.SignedHmsMs ? "+" : "";
            // The small addition keeps e.g. 0.29 s from becoming 289 ms.
            long ms = (long)Math.Floor(Math.Abs(seconds) * 1000 + 1e-6);
            long h = ms / 3600000, m = ms / 60000 % 60, s = ms / 1000 % 60, f = ms % 1000;
            string hms = h > 0 ? $"{h}:{m:00}:{s:00}" : $"{m:00}:{s:00}";

            switch (format)
            {
                case TimeFormat.Style1:
                    return $"{sign}{h:00}:{m:00}:{s:00}";
                case TimeFormat.Style13:
                    return $"{sign}{h}:{m:00}:{s:00}.{f / 100}";
                case TimeFormat.Hms:
                    return sign + hms;
                case TimeFormat.HmsMs:
                case TimeFormat.SignedHmsMs:
                    return $"{sign}{hms}.{f:000}";
                default:
                    return $"{sign}{h}:{m:00}:{s:00}";
            }
        }
    }
}
