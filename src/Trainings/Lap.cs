using System.Collections.Generic;
using Assets.Scripts.Trainings.Samples;

namespace Assets.Scripts.Trainings
{
    /// <summary>
    /// A part of a training; times are running seconds and distances metres from the start.
    /// </summary>
    public class Lap
    {
        public string Name { get; private set; }
        public double StartTime { get; private set; }
        public double EndTime { get; private set; }
        public double StartDistance { get; private set; }
        public double EndDistance { get; private set; }
        /// <summary>
        /// Statistics of each recorded sample type over the lap (null for a type without samples).
        /// </summary>
        public Dictionary<SampleType, SamplesStatistics> SamplesStatistics { get; set; }

        public Lap(string name, double startTime, double endTime, double startDistance, double endDistance)
        {
            Name = name;
            StartTime = startTime;
            EndTime = endTime;
            StartDistance = startDistance;
            EndDistance = endDistance;
        }
    }
}
