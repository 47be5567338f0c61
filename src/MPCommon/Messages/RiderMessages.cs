namespace MPCommon.Messages
{
    public enum RiderStatus { Running, Paused, Finished }

    /// <summary>
    /// Profile of a rider on the multiplayer server.
    /// </summary>
    public class RiderInfo
    {
        public string Username { get; set; }
        public string AvatarUrl { get; set; }
        /// <summary>
        /// W.
        /// </summary>
        public int Ftp { get; set; }
        public Gender Gender { get; set; }
    }

    /// <summary>
    /// Live state of a rider, as the server relays it.
    /// </summary>
    public class RiderRuntimeData
    {
        public RiderStatus Status { get; set; }
        /// <summary>
        /// m/s.
        /// </summary>
        public float Speed { get; set; }
        /// <summary>
        /// rpm; byte.MaxValue when unknown.
        /// </summary>
        public byte CadenceInner { get; set; }
        /// <summary>
        /// Metres along the route.
        /// </summary>
        public float Distance { get; set; }
        /// <summary>
        /// W.
        /// </summary>
        public float Power { get; set; }
        /// <summary>
        /// Milliseconds: the race time of the sample in an online race, else the sample's age.
        /// </summary>
        public int Time { get; set; }
    }
}
