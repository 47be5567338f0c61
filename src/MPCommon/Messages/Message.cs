using System.Collections.Generic;

namespace MPCommon.Messages
{
    /// <summary>
    /// The types of Message.
    /// </summary>
    public static class MessageType
    {
        /// <summary>
        /// To the server: UserId, RouteId, RaceId (0 outside a race) and Info of the rider who joins.
        /// </summary>
        public const string Join = "join";
        /// <summary>
        /// To the server: the sender's RuntimeData; from the server: another rider's, by UserId.
        /// </summary>
        public const string Data = "data";
        /// <summary>
        /// To the server: the sender's time at a split of the race.
        /// </summary>
        public const string Split = "split";
        /// <summary>
        /// From the server: Info of another rider of the session, by UserId.
        /// </summary>
        public const string Rider = "rider";
        /// <summary>
        /// From the server: the rider with UserId has left.
        /// </summary>
        public const string Left = "left";
        /// <summary>
        /// From the server: Results, every racer's time at one split, fastest first.
        /// </summary>
        public const string Splits = "splits";
    }

    /// <summary>
    /// One JSON line of the exchange with the multiplayer server; Type tells which fields it carries.
    /// </summary>
    public class Message
    {
        public string Type { get; set; }
        public int UserId { get; set; }
        public int RouteId { get; set; }
        public int RaceId { get; set; }
        public RiderInfo Info { get; set; }
        public RiderRuntimeData RuntimeData { get; set; }
        public SplitTime Split { get; set; }
        public List<SplitTime> Results { get; set; }
    }

    /// <summary>
    /// A racer's time at a split.
    /// </summary>
    public class SplitTime
    {
        public int SplitIndex { get; set; }
        public int UserId { get; set; }
        public string Username { get; set; }
        /// <summary>
        /// Seconds of race time.
        /// </summary>
        public double Time { get; set; }
    }
}
