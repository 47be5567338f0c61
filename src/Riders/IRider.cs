using Assets.Scripts.Trainings;
using Assets.Scripts.Trainings.Samples;
using UnityEngine;

namespace Assets.Scripts.Riders
{
    public enum PedalingChangeType { None, AutoPause, AutoResume, AutoStop }

    /// <summary>
    /// Any rider: a user (UserID) drawn in a colour.
    /// </summary>
    public interface IRider
    {
        int UserID { get; }
        Color Color { get; }
    }

    /// <summary>
    /// A rider on a route: real, network, virtual or ghost.
    /// </summary>
    public interface IRouteRider : IRider
    {
        /// <summary>
        /// Id within the training (not the user's).
        /// </summary>
        int ID { get; }
        string Name { get; }
        string AvatarURL { get; }
        /// <summary>
        /// m/s.
        /// </summary>
        float Speed { get; }
        float FTP { get; }
        Sex Sex { get; }
        Training Training { get; }
        Route Route { get; }
        /// <summary>
        /// Metres from the route's start.
        /// </summary>
        float RouteDistance { get; }
        bool IsAtFinish { get; }

        double GetCurrentValue(SampleType sampleType, out bool valid);
    }

    /// <summary>
    /// A rider of a warm-up or cool-down free ride.
    /// </summary>
    public interface IFreeRideRider : IRider
    {
    }
}
