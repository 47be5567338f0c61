using System;

namespace Assets.Scripts.Utils.Timestamp
{
    /// <summary>
    /// The Unix clock, as activities record their start.
    /// </summary>
    public static class UnixTimestamp
    {
        /// <summary>
        /// Seconds since 1970-01-01 00:00 UTC.
        /// </summary>
        public static double Now => (DateTime.UtcNow - DateTime.UnixEpoch).TotalSeconds;
    }
}
