using System;

namespace Assets.Scripts.Utils.Timestamp
{
    /// <summary>
    /// The clock of sample timestamps (the companion app's samples use it too); the training timer
    /// turns these timestamps into training times.
    /// </summary>
    public static class VTTimestamp
    {
        private static readonly DateTime Epoch = new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Seconds since 2000-01-01 00:00 UTC, i.e. UnixTimestamp.Now - 946684800.
        /// </summary>
        public static double Now => (DateTime.UtcNow - Epoch).TotalSeconds;
    }
}
