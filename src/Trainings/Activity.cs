using System;
using System.Collections.Generic;

namespace Assets.Scripts.Trainings
{
    /// <summary>
    /// A finished training of one rider, written as JSON to the rider's training file.
    /// </summary>
    [Serializable]
    public class Activity
    {
        public TrainingType trainingType;
        public int onlineRaceId;
        public string name;
        public int routeId;
        /// <summary>
        /// True only for a finished race.
        /// </summary>
        public bool race;
        /// <summary>
        /// Unix timestamp (s) of the start.
        /// </summary>
        public double startTime;
        /// <summary>
        /// Seconds with pauses, and seconds of running only.
        /// </summary>
        public double totalTime;
        public double movingTime;
        /// <summary>
        /// Metres ridden and metres climbed.
        /// </summary>
        public double distance;
        public double climb;
        public Zones powerZones;
        public Zones heartRateZones;
        public List<ActivitySampleValues> samples = new List<ActivitySampleValues>();
        public List<ActivityLap> laps = new List<ActivityLap>();
    }

    /// <summary>
    /// The samples of one SampleType, one per second of running time (NaN for invalid).
    /// </summary>
    [Serializable]
    public class ActivitySampleValues
    {
        public int type;
        public double[] data;
    }

    /// <summary>
    /// A lap: running seconds and metres from the start, with the statistics of each sample type.
    /// </summary>
    [Serializable]
    public class ActivityLap
    {
        public string name;
        public double startTime;
        public double endTime;
        public double startDistance;
        public double endDistance;
        public List<ActivityLapStatistics> statistics = new List<ActivityLapStatistics>();
    }

    [Serializable]
    public class ActivityLapStatistics
    {
        public int type;
        public double min;
        public double max;
        public double avg;
    }
}
