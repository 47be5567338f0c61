using System;
using System.Collections.Generic;
using Assets.Scripts.Maths;

namespace Assets.Scripts.Trainings.Samples
{
    /// <summary>
    /// Samples of one type, one per second of running time: sample i is the value at i seconds.
    /// An invalid sample is stored as NaN.
    /// </summary>
    public class ActivitySamples
    {
        private readonly List<double> values = new List<double>();

        public int Count { get { return values.Count; } }

        public void Add(double value)
        {
            values.Add(value);
        }

        public void AddInvalid()
        {
            values.Add(double.NaN);
        }

        /// <summary>
        /// The value at a time in seconds, interpolated between the two enclosing samples when both
        /// are valid; invalid before the first sample, after the last and on invalid samples.
        /// </summary>
        public double Value(double time, out bool valid)
        {
            int i = (int)Math.Floor(time);
            valid = i >= 0 && i < values.Count && !double.IsNaN(values[i]);
            if (!valid)
            {
                return double.NaN;
            }
            if (i + 1 < values.Count && !double.IsNaN(values[i + 1]))
            {
                return VTMath.Lerp(i, values[i], i + 1, values[i + 1], time);
            }
            return values[i];
        }

        /// <summary>
        /// Seconds for which the latest sample counts as the current value: heart-rate straps send
        /// less steadily, the others arrive (or are computed) about every second.
        /// </summary>
        public static double GetCurrentSampleValidInterval(SampleType sampleType)
        {
            return sampleType == SampleType.HeartRate ? 5 : 3;
        }

        /// <summary>
        /// Longest gap between two samples that is still interpolated: every point of it is then
        /// within the valid interval of one of its two samples.
        /// </summary>
        public static double GetSamplesGapValidInterval(SampleType sampleType)
        {
            return 2 * GetCurrentSampleValidInterval(sampleType);
        }

        /// <summary>
        /// Decimal places kept in activity samples (W, bpm, rpm, m/s, m, degrees).
        /// </summary>
        public static int GetSampleDecimalPlaces(SampleType sampleType)
        {
            switch (sampleType)
            {
                case SampleType.Speed: return 2;
                case SampleType.Distance:
                case SampleType.Altitude: return 1;
                case SampleType.Latitude:
                case SampleType.Longitude: return 6;
                default: return 0;
            }
        }
    }
}
