/*
 * Replays a recorded rider's samples as a route rider. The message constructor fills a table of
 * samples per type, and Initialize binds the training and route that Update, GetCurrentValue and
 * IsAtFinish rely on. Update reads speed and distance at the training's running time minus
 * timeOffset, and BackToStart moves that offset so playback restarts at time zero.
 */
using System.Collections.Generic;
using Assets.Scripts.Messaging.Data;
using Assets.Scripts.Trainings;
using Assets.Scripts.Trainings.Samples;

namespace Assets.Scripts.Riders
{
    public class VirtualRider : Rider, IRouteRider
    {
        public VirtualRider(int userID) : base(userID)
        {

        }

        public VirtualRider(AddVirtualRiderData data) : base(data.ID)
        {
            Name = data.name;
            Country = data.country;
            AvatarURL = data.avatarUrl;
            FTP = (float)data.ftp;
            Sex = (Sex)data.sex;

            foreach (VirtualRiderSamples samples in data.samples)
            {
                ActivitySamples activitySamples = new ActivitySamples();
                foreach (float value in samples.data)
                    activitySamples.Add(value);

                // Dictionary.Add throws if the data holds the same sample type twice.
                allSamples.Add((SampleType)samples.type, activitySamples);
            }
        }

        public Route Route { get; private set; }
        public float RouteDistance { get; set; }
        public float Climb { get; private set; }
        /// <summary>
        /// Uses Route, so Initialize must come first.
        /// </summary>
        public bool IsAtFinish { get { return this.RouteDistance >= this.Route.Length; } }

        protected Dictionary<SampleType, ActivitySamples> allSamples = new Dictionary<SampleType, ActivitySamples>();
        /// <summary>
        /// Subtracted from the training's running time, so playback time is measured from the last
        /// BackToStart.
        /// </summary>
        private double timeOffset;

        /// <summary>
        /// Bind virtual rider to the training. Training is needed for older simulated data.
        /// Route is needed.
        /// </summary>
        /// <param name="training">Training.</param>
        /// <param name="route">Route.</param>
        public void Initialize(Training training, Route route)
        {
            base.Initialize(training);

            this.Route = route;
            this.RouteDistance = 0;
            this.Climb = 0;

            this.timeOffset = 0;
        }

        public void BackToStart()
        {
            this.Speed = 0;
            this.timeOffset = Training.RunningTime;
        }

        /// <summary>
        /// Returns NaN with valid false when no samples of that type exist.
        /// </summary>
        public override double GetCurrentValue(SampleType sampleType, out bool valid)
        {
            var samples = this.GetSamples(sampleType);
            if (samples != null && samples.Count > 0)
            {
                var currentTime = Training.RunningTime - this.timeOffset;
                return samples.Value(currentTime, out valid);
            }
            else
            {
                valid = false;
                return double.NaN;
            }

        }

        public ActivitySamples GetSamples(SampleType sampleType)
        {
            ActivitySamples samples;
            if (allSamples.TryGetValue(sampleType, out samples))
                return samples;

            return null;
        }

        /// <summary>
        /// Speed and distance keep their previous values when the samples are invalid; Climb is
        /// recomputed on every call.
        /// </summary>
        override public void Update()
        {
            base.Update();

            var sampleSpeed = GetCurrentValue(SampleType.Speed, out bool valid);

            if (valid)
            {
                Speed = (float)sampleSpeed;
            }

            var sampleDistance = GetCurrentValue(SampleType.Distance, out valid);

            if (valid)
            {
                RouteDistance = (float)sampleDistance;
                Distance = (float)sampleDistance;
            }

            Climb = Route.GetClimb(RouteDistance);
        }
    }
}
