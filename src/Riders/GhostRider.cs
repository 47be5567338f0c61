/*
 * Simulates a ghost rider moving along a route by replaying recorded samples. SetCurrentSample
 * keeps the latest value per sample type. Each Update turns the stored power into a target speed
 * through RiderMath, using the slope at the current route distance and the combined rider and bike
 * weight. Speed then moves toward that target by at most 1 m/s per second of update time and is
 * capped at RouteRealRider.MaxSpeed. Distance, route distance and climb then advance by that
 * speed. Initialize must run before SetCurrentSample or Update, because it sets the route and
 * creates the sample dictionary both of them use.
 */
using Assets.Scripts.Trainings;
using Assets.Scripts.Trainings.Samples;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.Riders
{
    public class GhostRider : Rider, IRouteRider
    {
        public Route Route { get; private set; }
        public float RouteDistance { get; set; }
        public float Climb { get; private set; }
        /// <summary>
        /// Update clamps RouteDistance to Route.Length, so reaching the end makes this true rather
        /// than overshooting it.
        /// </summary>
        public bool IsAtFinish { get { return RouteDistance >= Route.Length; } }

        /// <summary>
        /// Floor on the power used for speed, so a missing or weak power sample still moves the
        /// ghost forward.
        /// </summary>
        private const float MinPower = 100f;

        protected Dictionary<SampleType, double> allSamples;

        public GhostRider() : base(0)
        {
        }

        public void Initialize(Training training, Route route)
        {
            base.Initialize(training);

            this.Route = route;
            RouteDistance = 0f;
            Climb = 0f;
            allSamples = new Dictionary<SampleType, double>();
        }

        public void BackToStart()
        {
        }

        public void SetCurrentSample(Sample sample)
        {
            // A later sample of the same type overwrites the earlier one, so only the latest value
            // per type is kept.
            allSamples[sample.type] = sample.value;
        }

        /// <summary>
        /// Distance and speed come from the rider's own state. Other types come from the last
        /// stored sample, or NaN with valid set to false if none has arrived.
        /// </summary>
        public override double GetCurrentValue(SampleType sampleType, out bool valid)
        {
            if (sampleType == SampleType.Distance)
            {
                valid = true;
                return Distance;
            }
            if (sampleType == SampleType.Speed)
            {
                valid = true;
                return Speed;
            }

            if (allSamples.TryGetValue(sampleType, out var value))
            {
                valid = true;
                return value;
            }

            valid = false;
            return double.NaN;
        }

        public override void Update()
        {
            base.Update();

            // An invalid power reading becomes 0 and is then raised to MinPower. For example, 40 W
            // becomes 100 W.
            float power = (float)GetCurrentValue(SampleType.Power, out var isValid);

            if (!isValid)
            {
                power = 0;
            }

            if (power < MinPower)
            {
                power = MinPower;
            }
            
            float slope = Route.GetSlope(RouteDistance);

            float calculatedSpeed = (float)RiderMath.Speed(power, slope, Weight + BikeWeight);

            const float speedDeltaMax = 1f; // meters per second
            // The allowed change scales with elapsed update time. With 0.5 s since the last
            // update, speed can move at most 0.5 m/s toward the calculated value.
            float speedDelta = (float)deltaUpdateRunningTime * speedDeltaMax;
            Speed = Mathf.Clamp(calculatedSpeed, Speed - speedDelta, Speed + speedDelta);
            if (Speed > RouteRealRider.MaxSpeed)
            {
                Speed = RouteRealRider.MaxSpeed;
            }
            if (Speed < 1f && slope <= 0 && power == 0)
            {
                Speed = 0f;
            }

            float oldRouteDistance = RouteDistance;
            float distanceInMeters = Speed * (float)deltaUpdateRunningTime;
            Distance += distanceInMeters;
            RouteDistance += distanceInMeters;
            // Clamped so the ghost never passes the finish. Climb is then measured only over the
            // stretch actually covered on the route.
            RouteDistance = Math.Min(RouteDistance, Route.Length);
            Climb += Route.GetClimbBetween(oldRouteDistance, RouteDistance);
        }
    }
}
