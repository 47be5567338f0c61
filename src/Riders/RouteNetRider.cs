/*
 * Represents another rider whose values arrive over the network, not from a local sensor. Each
 * network update stores speed, power and cadence, sets a status, and reconciles a reported
 * distance with the local one. Between updates, Update advances Distance from the last speed plus
 * a correction, and that movement fades out as the data ages. GetCurrentValue serves the stored
 * values.
 */
using System;
using System.Linq;
using Assets.Scripts.Messaging.Data;
using Assets.Scripts.Trainings;
using Assets.Scripts.Trainings.Samples;
using Assets.Scripts.Utils.Timestamp;
using MPCommon;
using MPCommon.Messages;
using UnityEngine;

namespace Assets.Scripts.Riders
{
    public class RouteNetRider : Rider, IRouteRider
    {
        public RiderStatus Status { get; private set; }
        public float DataAge { get; private set; }
        private DateTime lastNetUpdate = DateTime.UtcNow;
        private DateTime lastUpdate = DateTime.UtcNow;

        private int power;
        /// <summary>
        /// Byte.MaxValue marks "no value", which GetCurrentValue reports as invalid.
        /// </summary>
        private byte cadence = Byte.MaxValue;
        private byte heartRate = Byte.MaxValue;
        /// <summary>
        /// Remaining gap in metres between the reported and local distance. Update adds it to
        /// speed, so a 2 m lag adds 2 per second until the next update replaces it.
        /// </summary>
        private float distanceSpeedCorrection;

        public RouteNetRider(int userID) : base(userID)
        {
        }
        public RouteNetRider(AddRiderData data) : base(data)
        {
        }

        public void Initialize(Training training, Route route)
        {
            base.Initialize(training);
            Route = route;
        }

        public void BackToStart()
        {
        }

        public override void Update()
        {
            base.Update();
            var extrapolatedSpeed = Speed + distanceSpeedCorrection;
            var age = LastUpdateAge;
            const float decayAge = 5f;
            var decayFactor = 1f;
            const float extrapolateAge = 10f;
            if (age > decayAge)
            {
                // Movement runs at full rate up to 5 s of data age, then fades linearly to zero at
                // 10 s. For example, an age of 7.5 s gives a factor of 0.5.
                decayFactor = Mathf.Max((extrapolateAge - age) / decayAge, 0);
            }
            extrapolatedSpeed = decayFactor * extrapolatedSpeed;
            // Wall-clock seconds since the previous Update. Clamping at 0 keeps a backwards clock
            // from moving the rider backwards.
            var delta = Mathf.Max(0, (float)DateTime.UtcNow.Subtract(lastUpdate).TotalSeconds);
            lastUpdate = DateTime.UtcNow;
            var extrapolatedMoveDist = extrapolatedSpeed * delta;
            Distance += extrapolatedMoveDist;
        }

        private Color GetColorFromMPColor(MPColor mpColor)
        {
            // Scales 0–255 channel values to the 0–1 range of Unity's Color.
            return new Color(mpColor.R / 255.0f, mpColor.G / 255.0f, mpColor.B / 255.0f);
        }

        public void UpdateWithNetworkInfo(RiderInfo info)
        {
            AvatarURL = info.AvatarUrl;
            FTP = info.Ftp;
            Name = info.Username;
            Sex = info.Gender == Gender.Male ? Sex.Male : Sex.Female;
            lastNetUpdate = DateTime.UtcNow;
        }

        public void UpdateWithNetworkOnlineRaceData(RiderRuntimeData data, DateTime raceStart)
        {
            lastNetUpdate = DateTime.UtcNow;
            DataAge = 0;
            if (LastUpdateAge > 10)
            {
                Status = RiderStatus.Paused;
            }
            else
            {
                Status = data.Status;
            }

            // Any status other than Running forces speed and cadence to 0 in the passed data
            // before it is used.
            if (Status != RiderStatus.Running)
            {
                data.Speed = 0;
                data.CadenceInner = 0;
            }

            // Age of the report: time since race start minus the report's Time in milliseconds.
            // For example, 60 s since the start and a Time of 59500 ms give 500 ms, which advances
            // the reported distance by 0.5 × speed.
            var extrapolatedMillis = (float)((UtcTimeSource.Now - raceStart)
                - TimeSpan.FromMilliseconds(data.Time)).TotalMilliseconds;
            data.Distance += extrapolatedMillis * 0.001f * data.Speed;
            // A gap above 20 m, or a finished status, snaps Distance to the report. Smaller gaps
            // are closed gradually through the correction.
            if (Math.Abs(data.Distance - Distance) > 20.0f ||
                data.Status == RiderStatus.Finished)
            {
                // Too large deviation, just update
                Distance = data.Distance;
                distanceSpeedCorrection = 0;
            }
            else
            {
                distanceSpeedCorrection = data.Distance - Distance;
            }

            power = (int)data.Power;
            Speed = data.Speed; // m/s!!
            cadence = data.CadenceInner;
            // Every network update resets heart rate to the "no value" marker.
            heartRate = Byte.MaxValue;

        }
        public void UpdateWithNetworkData(RiderRuntimeData data)
        {
            lastNetUpdate = DateTime.UtcNow;
            // Here Time is read as the report's age in ms. It is stored in seconds and adds to
            // LastUpdateAge.
            DataAge = data.Time * 0.001f;
            if (LastUpdateAge > 10)
            {
                Status = RiderStatus.Paused;
            }
            else
            {
                Status = data.Status;
            }

            if (Status != RiderStatus.Running)
            {
                data.Speed = 0;
                data.CadenceInner = 0;
            }

            var extrapolatedSeconds = data.Time * 0.001f;
            // Moves the reported distance forward by that age times speed before comparing, for
            // example 0.4 s at 8 → +3.2 m.
            data.Distance += extrapolatedSeconds * data.Speed;
            if (Math.Abs(data.Distance - Distance) > 20.0f)
            {
                // Too large deviation, just update
                Distance = data.Distance;
                distanceSpeedCorrection = 0;
            }
            else
            {
                distanceSpeedCorrection = data.Distance - Distance;
            }

            power = (int)data.Power;
            Speed = data.Speed; // m/s!!
            cadence = data.CadenceInner;
            heartRate = Byte.MaxValue;
        }
        /// <summary>
        /// Seconds since the last network message plus the age the message itself reported.
        /// </summary>
        public float LastUpdateAge
        {
            get
            {
                return (float) DateTime.UtcNow.Subtract(lastNetUpdate).TotalSeconds + DataAge;
            }
        }
        public float Climb { get { return 0; } }
        public Route Route { get; private set; }
        public float RouteDistance { get { return this.Distance; } set { } }
        public bool IsAtFinish
        {
            get { return Status == RiderStatus.Finished; }
        }

        public override double GetCurrentValue(SampleType sampleType, out bool valid)
        {
            if (sampleType == SampleType.Power)
            {
                valid = true;
                return this.power;
            }
			else if (sampleType == SampleType.Speed)
			{
				valid = true;
				return Speed;
			}
			else if (sampleType == SampleType.Distance)
			{
				valid = true;
				return Distance;
			}
            else if (sampleType == SampleType.Cadence)
            {
                valid = cadence != byte.MaxValue;
                return cadence;
            }
            else if (sampleType == SampleType.HeartRate)
            {
                valid = heartRate != byte.MaxValue;
                return heartRate;
            }
            else
            {
                valid = false;
                return double.NaN;
            }
        }
    }
}
