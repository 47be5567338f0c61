/*
 * Represents a locally measured rider moving along a Route. Each Update turns current power into a
 * target speed through RiderMath, using the route slope with uphill scaled by RealityLevel. The
 * speed change is limited to a maximum rate and the speed is capped, then Distance and
 * RouteDistance advance by it. Reaching the end of the route records the finish time, and climb is
 * accumulated along the way. Each batch of derived samples also gets latitude, longitude and
 * altitude at the current route position.
 */
using System;
using Assets.Scripts.Maths.Spline;
using Assets.Scripts.Messaging.Data;
using Assets.Scripts.Trainings;
using Assets.Scripts.Trainings.Samples;
using Assets.Scripts.Utils.Timestamp;
using MPCommon;
using UnityEngine;

namespace Assets.Scripts.Riders
{
    public class RouteRealRider : RealRider, IRouteRider
    {
        public Route Route { get; private set; }
        public float RouteDistance { get; set; }
        
        private float climb;
        public float Climb { get { return climb; } private set { climb = value; } }

        public float RealityLevel { get; set; } = 100;

        public const float MaxSpeed = 20.0f; // [m/s]
        public const float MaxSpeedChange = 1.0f; // [m/s^2]
        
        public bool IsAtFinish
        {
            get { return RouteDistance >= Route.Length; }
        }

        public DateTime FinishTimeUtc { get; private set; }

        public RouteRealRider(int userID) : base(userID)
        {
        }

        public RouteRealRider(AddRiderData data) : base(data)
        {
            // Starts at the message's initial distance. Initialize leaves it unchanged.
            RouteDistance = (float) data.initialDistance;
        }

        public void Initialize(Training training, Route route)
        {
            base.Initialize(training);
            Route = route;
            Climb = 0;
            FinishTimeUtc = DateTime.MinValue;
        }

        /// <summary>
        /// Resets only the route position, speed and finish time. Distance and Climb keep
        /// accumulating.
        /// </summary>
        public void BackToStart()
        {
            RouteDistance = 0f;
            Speed = 0;
            FinishTimeUtc = DateTime.MinValue;
        }
        
        protected override void AddCalculatedSamples(double timestamp)
        {
            base.AddCalculatedSamples(timestamp);
            double latitude, longitude;
            // Location and altitude are looked up at RouteDistance, not at the total Distance.
            Route.GetLocation(RouteDistance, out latitude, out longitude);
            var altitude = Route.GetAltitude(RouteDistance);
            AddSample(new Sample(SampleType.Latitude, latitude, timestamp));
            AddSample(new Sample(SampleType.Longitude, longitude, timestamp));
            AddSample(new Sample(SampleType.Altitude, altitude, timestamp));
        }
        
        public override void Update()
        {
            base.Update();

			bool powerValid;
            float power = (float) GetCurrentValue(SampleType.Power, out powerValid);
            if (!powerValid) power = 0;

            var slope = Route.GetSlope(RouteDistance);
            if (slope > 0)
            {
                // Only uphill slopes are scaled by RealityLevel as a percentage, for example 0.06
                // at 50 → 0.03. Downhills keep their full value.
                slope = slope * RealityLevel * 0.01f;
            }

            var calculatedSpeed = (float)RiderMath.Speed(power, slope, Weight + BikeWeight);

            // Speed may change by at most 1 per second of running time, for example ±0.02 over a
            // 0.02 s step. Zero elapsed running time therefore freezes the speed.
            var maxSpeedChange = (float)deltaUpdateRunningTime * MaxSpeedChange;
            Speed = Mathf.Clamp(calculatedSpeed, Speed - maxSpeedChange, Speed + maxSpeedChange);

            // Cap the speed
            if (Speed > MaxSpeed) Speed = MaxSpeed;

            // Minimum speed
            if (Speed < 1f && slope <= 0 && power == 0) {
                // Below 1 with no power on a flat or downhill road, the rider stops instead of
                // creeping along.
                Speed = 0;
            }

            var previousRouteDistance = RouteDistance;
            var dist = Speed * (float)deltaUpdateRunningTime;
            Distance += dist;
            RouteDistance += dist;
            // RouteDistance is held at the route length, while Distance keeps the full amount
            // travelled.
            RouteDistance = Math.Min(RouteDistance, Route.Length);

            // FinishTimeUtc is set only on the step that crosses the route length, not on later
            // steps at the end.
            if ((previousRouteDistance < Route.Length) && (RouteDistance >= Route.Length))
            {
                FinishTimeUtc = UtcTimeSource.Now;
            }

            Climb += Route.GetClimbBetween(previousRouteDistance, RouteDistance);
        }
    }
}
