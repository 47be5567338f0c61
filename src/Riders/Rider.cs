/*
 * Base for every rider kind, holding identity, body and bike profile, zones, distance and speed.
 * It binds to a Training through Initialize and unbinds in Dispose. It also measures how much
 * running time passed between consecutive Update calls and between consecutive LateUpdate calls,
 * for subclasses to integrate with. Subclasses supply current values through GetCurrentValue.
 */
using System;
using Assets.Scripts.Messaging.Data;
using Assets.Scripts.Trainings;
using Assets.Scripts.Trainings.Samples;
using Assets.Scripts.Utils.Log;
using UnityEngine;

namespace Assets.Scripts.Riders
{
    public abstract class Rider : ObjectWithLog, IRider
    {
        public int ID { get; set; }
        public int UserID { get; private set; }
        public string Name { get; set; }
        public string Country { get; set; }
        public string AvatarURL { get; set; }

        public Color Color { get; set; }
        public float Distance { get; set; }
        public float Speed { get; protected set; }
        
        public float Weight { get; set; }
        public float Age { get; set; }
        public Sex Sex { get; set; }

        public float BikeWeight { get; set; }
        public float FTP { get; set; }

        public Zones PowerZones { get; set; }
        public Zones HeartRateZones { get; set; }

        public int BikeGearCount { get; set; }
        public int BikeGear { get; set; }

        public Training Training { get; private set; }

        /// <summary>
        /// Fallback profile used by the userID constructor.
        /// </summary>
        public const float DefaultWeight = 70; // kg
        public const float DefaultAge = 30; // years
        public const Sex DefaultSex = Sex.Male;
        public const float DefaultBikeWeight = 9; // kg
        public const float DefaultFTP = 200; // W

        protected double deltaUpdateRunningTime;
        protected double deltaLateUpdateRunningTime;
        public abstract double GetCurrentValue(SampleType sampleType, out bool valid);

        /// <summary>
        /// -1 marks "no previous call yet". Update and LateUpdate keep separate markers, so each
        /// gets its own delta.
        /// </summary>
        private double lastUpdateRunningTime = -1;
        private double lastLateUpdateRunningTime = -1;

        protected Rider(int userID)
        {
            ID = 0;
            UserID = userID;
            Name = "Rider " + userID;
            Country = "US";

            Distance = 0f;
            Speed = 0f;

            Weight = DefaultWeight;
            Age = DefaultAge;
            Sex = DefaultSex;
            BikeWeight = DefaultBikeWeight;
            FTP = DefaultFTP;
            PowerZones = null;
            HeartRateZones = null;
        }
        /// <summary>
        /// Copies the profile from the message, narrowing numeric fields to float and casting the
        /// sex code to the Sex enum. An empty or null country falls back to "US".
        /// </summary>
        protected Rider(AddRiderData data)
        {
            ID = 0;
            UserID = data.ID;
            Name = data.name;
            Country = String.IsNullOrEmpty(data.country) ? "US" : data.country;
            AvatarURL = data.avatarUrl;
            
            Distance = 0f;
            Speed = 0f;

            Weight = (float)data.weight;
            Age = (float)data.age;
            Sex = (Sex)data.sex;
            BikeWeight = (float)data.bikeWeight;
            FTP = (float)data.ftp;
            PowerZones = data.powerZones;
            HeartRateZones = data.heartRateZones;

            BikeGearCount = data.bikeGearCount;
            BikeGear = data.bikeGear;
        }

        /// <summary>
        /// Must be called before Update, LateUpdate or Dispose, since each of them dereferences
        /// Training. It subscribes OnTrainingStateChanged to the training's state changes.
        /// </summary>
        public virtual void Initialize(Training training)
        {
            Training = training;
            Training.OnStateChanged += OnTrainingStateChanged;
        }
        
        /// <summary>
        /// Removes the subscription added in Initialize.
        /// </summary>
        public virtual void Dispose()
        {
            Training.OnStateChanged -= OnTrainingStateChanged;
        }

        public virtual void Update()
        {
            var runningTimeNow = Training.RunningTime;
            if (lastUpdateRunningTime == -1) {
                lastUpdateRunningTime = runningTimeNow;
            }
            // Change in Training.RunningTime since the previous Update. The first call yields 0.
            deltaUpdateRunningTime = runningTimeNow - lastUpdateRunningTime;
            lastUpdateRunningTime = runningTimeNow;
        }

        public virtual void LateUpdate()
        {
            var runningTimeNow = Training.RunningTime;
            if (lastLateUpdateRunningTime == -1) {
                lastLateUpdateRunningTime = runningTimeNow;
            }
            deltaLateUpdateRunningTime = runningTimeNow - lastLateUpdateRunningTime;
            lastLateUpdateRunningTime = runningTimeNow;
        }

        public virtual void OnTrainingStateChanged(){}

    }
}
