namespace Assets.Scripts.Network
{
    // Plain until the network issue fills it: the connection to the multiplayer server.
    /// <summary>
    /// Talks to the multiplayer server for a networked training.
    /// </summary>
    public class NetworkController
    {
    }
}
