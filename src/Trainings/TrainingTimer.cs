using System;
using System.Collections.Generic;
using Assets.Scripts.Utils.Timestamp;

namespace Assets.Scripts.Trainings
{
    /// <summary>
    /// Wall-clock timer of a training. A "total" is seconds since the start (pauses included), an
    /// "elapsed" time is seconds of running only. Every member locks, so a background thread may
    /// read while the main thread changes the state.
    /// </summary>
    public class TrainingTimer
    {
        private readonly object sync = new object();
        /// <summary>
        /// VTTimestamp of the start; NaN until started.
        /// </summary>
        private double startTimestamp = double.NaN;
        private double finishTotal = double.NaN;
        /// <summary>
        /// Running spans as flat [start, end] totals; the last end is missing while running.
        /// </summary>
        private readonly List<double> spans = new List<double>();

        /// <summary>
        /// The total now: 0 before the start, the finish total after the finish.
        /// </summary>
        public double Total
        {
            get
            {
                lock (sync)
                {
                    return double.IsNaN(finishTotal) ? TotalAtTimestamp(VTTimestamp.Now) : finishTotal;
                }
            }
        }

        /// <summary>
        /// The total of a VTTimestamp (seconds); 0 while the timer is not started.
        /// </summary>
        public double TotalAtTimestamp(double timestamp)
        {
            lock (sync)
            {
                return double.IsNaN(startTimestamp) ? 0 : timestamp - startTimestamp;
            }
        }

        /// <summary>
        /// Running time up to the given total.
        /// </summary>
        public double ElapsedAtTotal(double total)
        {
            lock (sync)
            {
                double elapsed = 0;
                for (int i = 0; i < spans.Count && spans[i] < total; i += 2)
                {
                    double end = i + 1 < spans.Count ? Math.Min(spans[i + 1], total) : total;
                    elapsed += end - spans[i];
                }
                return elapsed;
            }
        }

        /// <summary>
        /// The total at which the running time reached the given elapsed time; past the last span
        /// it is extrapolated as if running went on.
        /// </summary>
        public double TotalAtElapsed(double elapsed)
        {
            lock (sync)
            {
                for (int i = 0; i < spans.Count; i += 2)
                {
                    if (i + 2 >= spans.Count || elapsed <= spans[i + 1] - spans[i])
                    {
                        return spans[i] + elapsed;
                    }
                    elapsed -= spans[i + 1] - spans[i];
                }
                return elapsed;
            }
        }

        /// <summary>
        /// The running parts of [total1, total2] as flat [start, end] pairs (even count).
        /// </summary>
        public List<double> RunningTimes(double total1, double total2)
        {
            lock (sync)
            {
                var result = new List<double>();
                for (int i = 0; i < spans.Count; i += 2)
                {
                    double start = Math.Max(spans[i], total1);
                    double end = i + 1 < spans.Count ? Math.Min(spans[i + 1], total2) : total2;
                    if (start < end)
                    {
                        result.Add(start);
                        result.Add(end);
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Runs several queries as one, with no state change in between.
        /// </summary>
        public void PerformQuery(Action query)
        {
            lock (sync)
            {
                query();
            }
        }

        internal void Start()
        {
            lock (sync)
            {
                startTimestamp = VTTimestamp.Now;
                finishTotal = double.NaN;
                spans.Clear();
                spans.Add(0);
            }
        }

        /// <summary>
        /// Ends the running span (pause) or opens a new one (resume) at the total now.
        /// </summary>
        internal void ToggleRunning()
        {
            lock (sync)
            {
                spans.Add(Total);
            }
        }

        internal void Finish()
        {
            lock (sync)
            {
                double total = Total;
                if (spans.Count % 2 == 1)
                {
                    spans.Add(total);
                }
                finishTotal = total;
            }
        }

        internal void Reset()
        {
            lock (sync)
            {
                startTimestamp = double.NaN;
                finishTotal = double.NaN;
                spans.Clear();
            }
        }
    }
}
