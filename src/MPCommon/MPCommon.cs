using System;

namespace MPCommon
{
    /// <summary>
    /// The clock shared with the multiplayer server: UTC.
    /// </summary>
    public static class UtcTimeSource
    {
        public static DateTime Now { get { return DateTime.UtcNow; } }
    }

    /// <summary>
    /// A rider colour, 0-255 per channel.
    /// </summary>
    public class MPColor
    {
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }
    }

    public enum Gender { Male, Female }
}
