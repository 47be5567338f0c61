using System;

namespace Assets.Scripts.Trainings.Samples
{
    public enum SampleType { Power, HeartRate, Cadence, Speed, Distance, NormalizedPower, Latitude, Longitude, Altitude }

    /// <summary>
    /// One reading; timestamp is a VTTimestamp (seconds).
    /// </summary>
    [Serializable]
    public class Sample
    {
        public SampleType type;
        public double value;
        public double timestamp;

        public Sample(SampleType type, double value, double timestamp)
        {
            this.type = type;
            this.value = value;
            this.timestamp = timestamp;
        }
    }

    /// <summary>
    /// Minimum, maximum and average of one sample type over a span (NaN when unknown).
    /// </summary>
    [Serializable]
    public class SamplesStatistics
    {
        public double min;
        public double max;
        public double avg;

        public SamplesStatistics(double min, double max, double avg)
        {
            this.min = min;
            this.max = max;
            this.avg = avg;
        }
    }
}
