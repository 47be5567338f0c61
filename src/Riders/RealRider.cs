/*
 * Stores a local rider's measured values as one linear spline per sample type, with the training
 * timer's total time as the X axis. From these splines it derives averages, extremes, normalized
 * power, training stress, lap statistics and a series with one value per elapsed second.
 * Initialize must run before any sample is added, because it creates every dictionary and list the
 * other methods read. AddSample feeds the splines, LateUpdate adds distance and speed samples at
 * most once per second of total time and books time into zones, and UpdateActivitySamples
 * resamples the splines. Whole-training averages and extremes are cached per type and extended
 * only over newly added spans.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Maths;
using Assets.Scripts.Maths.Spline;
using Assets.Scripts.Messaging.Data;
using Assets.Scripts.Trainings;
using Assets.Scripts.Trainings.Samples;
using Assets.Scripts.Utils;
using Assets.Scripts.Utils.Timestamp;
using UnityEngine;

namespace Assets.Scripts.Riders
{
    /// <summary>
    /// Represents a Rider (a person on a bike) that has real samples from the outside world (a sensor or the network),
    /// in opposite to ghosts or network riders that just receive data and replay it
    /// </summary>
    public abstract class RealRider : Rider
    {
        public string WarmupFilePath { get; private set; }
        public string CooldownFilePath { get; private set; }
        public string MainTrainingFilePath { get; private set; }

        /// <summary>
        /// Created empty by Initialize; each call to Lap() appends one entry.
        /// </summary>
        public List<Lap> Laps { get; private set; }

        /// <summary>
        /// Raised when an "auto pause" or "forced pedaling" change happens
        /// </summary>
        public event PedalingChangedEvent OnPedalingChanged;

        /// <summary>
        /// Averages the stored fourth powers of the 30-second rolling power and takes the fourth
        /// root. For example, stored values averaging 1.6e9 give 200. The result is NaN until the
        /// NormalizedPower spline holds two points, which only happens after power has been
        /// recorded past the first 30 elapsed seconds.
        /// </summary>
        public double NormalizedPower
        {
            get
            {
                var averagePow4 = GetAverageValue(SampleType.NormalizedPower);
                if (double.IsNaN(averagePow4))
                    return double.NaN;
                return Math.Pow(averagePow4, 1.0 / 4);
            }
        }
        /// <summary>
        /// Running time in hours × 100 × IF². For example, 1800 s at IF 0.9 gives 0.5 × 100 × 0.81
        /// = 40.5. The result is NaN whenever IntensityFactor is NaN.
        /// </summary>
        public double TrainingStressScore
        {
            get
            {
                var intensityFactor = IntensityFactor;
                if (double.IsNaN(intensityFactor))
                    return double.NaN;
                return Training.RunningTime / 3600.0 * 100.0 * intensityFactor * intensityFactor;
            }
        }
        /// <summary>
        /// Normalized power divided by FTP, for example 220 / 200 = 1.1. A zero FTP returns NaN
        /// instead of dividing by zero.
        /// </summary>
        public double IntensityFactor
        {
            get
            {
                if (FTP == 0)
                    return double.NaN;
                var np = NormalizedPower;
                if (double.IsNaN(np))
                    return double.NaN;
                return np / FTP;
            }
        }
        /// <summary>
        /// Whole-training average power multiplied by running seconds, for example 200 × 600 =
        /// 120000. This is joules when power is in watts.
        /// </summary>
        public double Work
        {
            get
            {
                double averagePower = GetAverageValue(SampleType.Power);
                if (double.IsNaN(averagePower))
                    return double.NaN;

                return averagePower * Training.RunningTime;
            }
        }

        /// <summary>
        /// Keeps state between CheckPedaling calls and decides when a pedaling change is reported.
        /// </summary>
        private PedalingChecker pedalingChecker = new PedalingChecker();

        /// <summary>
        /// A dictionary of all samples
        /// </summary>
        protected Dictionary<SampleType, LinearSpline> allSamples;
        /// <summary>
        /// Activity samples are one sample per second
        /// </summary>
        protected Dictionary<SampleType, ActivitySamples> allActivitySamples;

        /// <summary>
        /// Per type, a three-value array: accumulated integral, covered interval, and the spline X
        /// up to which they were taken. GetAverageValue(type) reads and extends it.
        /// </summary>
        protected Dictionary<SampleType, double[]> averageValues;
        /// <summary>
        /// Per type, a three-value array: minimum, maximum, and the spline X up to which they were
        /// taken. It is maintained by GetExtremeValues(type, out, out).
        /// </summary>
        protected Dictionary<SampleType, double[]> extremeValues;
        protected RealRider(int userID) : base(userID)
        {
        }

        /// <summary>
        /// Copies the three training file paths. The userID constructor leaves them null.
        /// </summary>
        protected RealRider(AddRiderData data) : base(data)
        {
            WarmupFilePath = data.warmupFilePath;
            CooldownFilePath = data.cooldownFilePath;
            MainTrainingFilePath = data.mainTrainingFilePath;
        }

        /// <summary>
        /// Replaces every sample store, cache, the per-second time table and the lap list. Calling
        /// it again discards everything recorded before.
        /// </summary>
        public override void Initialize(Training training)
        {
            base.Initialize(training);
            allSamples = new Dictionary<SampleType, LinearSpline>();
            allActivitySamples = new Dictionary<SampleType, ActivitySamples>();
            averageValues = new Dictionary<SampleType, double[]>();
            extremeValues = new Dictionary<SampleType, double[]>();
            activitySamplesTotalTimes = new List<double>();
            Laps = new List<Lap>();
        }

        public override void LateUpdate()
        {
            base.LateUpdate();

            // Throttles the derived samples to one batch per second of total time. Because the
            // marker starts at 0, the first batch comes once total time reaches 1 s.
            if (Training.TotalTime - lastAddCalculatedSamplesTotalTime >= MinAddCalculatedSamplesInterval) {
                AddCalculatedSamples(VTTimestamp.Now);
                lastAddCalculatedSamplesTotalTime = Training.TotalTime;
            }
            // Books the running time that passed since the previous LateUpdate into the zone of
            // the current value. Nothing is booked while the value is stale or missing.
            if (PowerZones != null) {
                var power = GetCurrentValue(SampleType.Power, out var power_valid);
                if (power_valid) {
                    var zone = PowerZones.Zone(power);
                    PowerZones.AddTimeToZone(zone, deltaLateUpdateRunningTime);
                }
            }
            if (HeartRateZones != null) {
                var hr = GetCurrentValue(SampleType.HeartRate, out var hr_valid);
                if (hr_valid) {
                    var zone = HeartRateZones.Zone(hr);
                    HeartRateZones.AddTimeToZone(zone, deltaLateUpdateRunningTime);
                }
            }
        }
        /// <summary>
        /// Records the Distance and Speed properties as samples at the given timestamp; subclasses
        /// append further derived samples.
        /// </summary>
        protected virtual void AddCalculatedSamples(double timestamp)
        {
            AddSample(new Sample(SampleType.Distance, Distance, timestamp));
            AddSample(new Sample(SampleType.Speed, Speed, timestamp));
        }

        public override void OnTrainingStateChanged()
        {
            base.OnTrainingStateChanged();
            // Records distance and speed at every training state change, independent of the
            // one-second throttle in LateUpdate.
            AddCalculatedSamples(VTTimestamp.Now);
        }

        /// <summary>
        /// Add a sample
        /// </summary>
        public void AddSample(Sample sample)
        {
            // A spline for a type is created on its first sample.
            if (!allSamples.ContainsKey(sample.type)) {
                allSamples.Add(sample.type, new LinearSpline());
            }

            var spline = allSamples[sample.type];
            // Samples are placed on the timer's total-time axis at their timestamp, not on
            // wall-clock time.
            var total = Training.Timer.TotalAtTimestamp(sample.timestamp);
            spline.AddPoint(total, sample.value);

            if (sample.type == SampleType.Power) {
                var elapsedTime = Training.Timer.ElapsedAtTotal(total);
                // No normalized-power point is produced until a full 30-second window of elapsed
                // time exists.
                if (elapsedTime < NormalizedPowerWindow) {
                    return;
                }

                // The window is measured in elapsed time and mapped back to a total time, which
                // becomes the start bound for averaging.
                var start = Training.Timer.TotalAtElapsed(elapsedTime - NormalizedPowerWindow);
                var averagePower = GetAverageValue(SampleType.Power, start, total);
                if (double.IsNaN(averagePower)) {
                    return;
                }
                // Stores the fourth power of the 30-second average, for example 200 → 1.6e9.
                // NormalizedPower later averages these values and takes the fourth root.
                var normalizedPow4 = Math.Pow(averagePower, 4);
                // This recursive call stops after one level, because its type is NormalizedPower,
                // not Power.
                AddSample(new Sample(SampleType.NormalizedPower, normalizedPow4, sample.timestamp));
            }
        }

		public delegate void PedalingChangedEvent(PedalingChange change); 
        public void CheckPedaling(double power)
        {
            bool pedaling = false;
            // Only a reading above double.MinValue is evaluated. Otherwise pedaling stays false.
            if (power > double.MinValue) {
                pedaling = power > 0;
                if (!pedaling && Training.IsRunning)
                {
                    bool speedValid = false;
                    var speed = GetCurrentValue(SampleType.Speed, out speedValid);
                    // While running, zero or negative power still counts as pedaling if the last
                    // valid speed exceeds 3 km/h. That threshold is 3 / 3.6 ≈ 0.83 in the speed
                    // samples' per-second unit.
                    if (speedValid && speed > AutoPauseSpeedKmph / 3.6f)
                        pedaling = true;
                }
            }
            // A null change means no auto pause, resume or stop is due, so nothing is raised.
            var change = pedaling ? pedalingChecker.CheckPedaling(DateTime.Now) : pedalingChecker.CheckNotPedaling(Training.TotalTime);
            if (change == null) return;
			OnPedalingChanged?.Invoke(change);
		}

        /// <summary>
        /// Distance comes straight from the property and is always valid. Every other type returns
        /// the last spline value, which is valid only while the age of that value on the total-time
        /// axis is below the type's current-sample interval.
        /// </summary>
        public override double GetCurrentValue(SampleType sampleType, out bool valid)
        {
            if (sampleType == SampleType.Distance)
            {
                valid = true;
                return Distance;
            }
            else
            {
                var spline = GetSamples(sampleType);
                if (spline != null && spline.Count > 0) {
                    double totalTimeNow = Training.TotalTime;
                    double totalTimeLast = spline.LastX;
                    double interval = totalTimeNow - totalTimeLast;
                    double validInterval = ActivitySamples.GetCurrentSampleValidInterval(sampleType);
                    // A stale value is still returned; only the valid flag reports that it is too
                    // old.
                    valid = interval < validInterval;
                    return spline.LastY;
                }
                else
                {
                    valid = false;
                    return double.NaN;
                }
            }
        }

        /// <param name="total1">A total time of the training timer.</param>
        /// <param name="total2">A later total time of the training timer.</param>
        public double GetAverageValue(SampleType sampleType, double total1, double total2)
        {
            double interval;
            double integral = Integrate(sampleType, total1, total2, out interval);
            // A zero covered interval returns NaN instead of dividing by zero.
            if (interval == 0) return double.NaN;
            return integral / interval;
        }
        /// <summary>
        /// Returns the average from time 0 to the spline's last point. The first call integrates
        /// the whole range and caches it. Later calls only integrate the span added since the
        /// cached X.
        /// </summary>
        public double GetAverageValue(SampleType sampleType)
        {
            var spline = GetSamples(sampleType);
            // This two-point check runs before the cache is read.
            if (spline == null || spline.Count < 2) return double.NaN;
            var total = spline.LastX;
            double interval;
            if (averageValues.TryGetValue(sampleType, out var values)) {
                var valuesIntegral = values[0];
                var valuesInterval = values[1];
                var valuesTotal = values[2];
                // Extends the cache with the new span. For example, a cached 6000 over 30 up to X
                // 30, plus 2000 over 10 up to X 40, gives 8000 / 40 = 200.
                if (total > valuesTotal) {
                    var integral = Integrate(sampleType, valuesTotal, total, out interval);
                    // A new span with no covered interval leaves the cache untouched and returns
                    // the cached ratio.
                    if (interval == 0) return valuesIntegral / valuesInterval;
                    var newValuesIntegral = valuesIntegral + integral;
                    var newValuesInterval = valuesInterval + interval;
                    values[0] = newValuesIntegral;
                    values[1] = newValuesInterval;
                    values[2] = total;
                    return newValuesIntegral / newValuesInterval;
                }
                
                return valuesIntegral / valuesInterval;
            }

            // A first integral with no covered interval is not cached, so the next call tries
            // again from 0.
            var integral2 = Integrate(sampleType, 0, total, out interval);
            if (interval != 0) {
                averageValues.Add(sampleType, new double[] { integral2, interval, total });
                return integral2 / interval;
            }
            return double.NaN;
        }

        /// <summary>
        /// Asks Timer.RunningTimes for bounds between the two totals. Each consecutive pair is
        /// integrated on the spline using the type's current-sample interval, and both the integral
        /// and the covered interval are summed. The result is 0 with a zero interval when there are
        /// fewer than two points or no bounds.
        /// </summary>
        private double Integrate(SampleType sampleType, double total1, double total2, out double interval)
        {
            interval = 0;
            var spline = GetSamples(sampleType);
            if (spline == null || spline.Count < 2) return 0f;
            var runningTimes = Training.Timer.RunningTimes(total1, total2);
            if (runningTimes.Count == 0) return 0f;
            var validInterval = ActivitySamples.GetCurrentSampleValidInterval(sampleType);
            double integral = 0f;
            // The bounds list is consumed as consecutive pairs, index i and i + 1.
            for (int i = 0; i < runningTimes.Count; i += 2) {
                double runningTime1 = runningTimes[i];
                double runningTime2 = runningTimes[i + 1];
                double thisInterval;
                var thisIntegral = spline.Integrate(runningTime1, runningTime2, validInterval, out thisInterval);
                integral += thisIntegral;
                interval += thisInterval;
            }
            return integral;
        }

        /// <summary>
        /// Minimum and maximum over the same paired bounds that Integrate uses. The result is
        /// false, with NaN outputs, when the type has no samples or there are no bounds.
        /// </summary>
        public bool GetExtremeValues(SampleType sampleType, double total1, double total2, out double min, out double max)
        {
            var spline = GetSamples(sampleType);
            if (spline == null || spline.Count == 0) {
                min = max = double.NaN;
                return false;
            }

            var runningTimes = Training.Timer.RunningTimes(total1, total2);
            if (runningTimes.Count == 0) {
                min = max = double.NaN;
                return false;
            }
            // Seeded so that the first pair's extrema replace them.
            min = double.MaxValue;
            max = double.MinValue;
            for (int i = 0; i < runningTimes.Count; i += 2) {
                double runningTime1 = runningTimes[i];
                double runningTime2 = runningTimes[i + 1];
                double localMin, localMax;
                spline.Extrema(runningTime1, runningTime2, out localMin, out localMax);
                min = Math.Min(localMin, min);
                max = Math.Max(localMax, max);
            }
            
            return true;
        }
        /// <summary>
        /// Cached counterpart for the whole training. The first call takes extrema from 0 to the
        /// last X. Later calls only examine the span after the cached X.
        /// </summary>
        public bool GetExtremeValues(SampleType sampleType, out double min, out double max)
        {
            var spline = GetSamples(sampleType);
            if (spline == null || spline.Count == 0) {
                min = max = double.NaN;
                return false;
            }
            var total = spline.LastX;
            if (extremeValues.TryGetValue(sampleType, out var values)) {
                var valuesMin = values[0];
                var valuesMax = values[1];
                var valuesTotal = values[2];
                if (total > valuesTotal) {
                    double newMin, newMax;
                    // The cache is extended only when Extrema reports success. Otherwise the
                    // cached values are returned unchanged.
                    if (spline.Extrema(valuesTotal, total, out newMin, out newMax)) {
                        min = Math.Min(valuesMin, newMin);
                        max = Math.Max(valuesMax, newMax);
                        values[0] = min;
                        values[1] = max;
                        values[2] = total;
                    }
                    else {
                        min = valuesMin;
                        max = valuesMax;
                    }
                }
                else {
                    min = valuesMin;
                    max = valuesMax;
                }
                
                return true;
            }
            
            // The cache entry is created only if the first Extrema call succeeds.
            if (spline.Extrema(0, total, out min, out max)) {
                extremeValues.Add(sampleType, new double[] { min, max, total });
                return true;
            }
            return false;
        }

        public LinearSpline GetSamples(SampleType sampleType)
        {
            LinearSpline spline;
            if (allSamples.TryGetValue(sampleType, out spline)) {
                return spline;
            }
            return null;
        }
        /// <summary>
        /// Returns the live dictionary the rider keeps adding to, not a copy. The same holds for
        /// GetAllActivitySamples.
        /// </summary>
        public Dictionary<SampleType, LinearSpline> GetAllSamples()
        {
            return allSamples;
        }
        public Dictionary<SampleType, ActivitySamples> GetAllActivitySamples()
        {
            return allActivitySamples;
        }

        /// <summary>
        /// A time from the beginning of the training in seconds.
        /// Computed from the beginning of this training, and not from the beginning of the timer
        /// </summary>
        private List<double> activitySamplesTotalTimes;

        private double lastAddCalculatedSamplesTotalTime;
        private const float MinAddCalculatedSamplesInterval = 1.0f;
        /// <summary>
        /// Kilometres per hour; it is divided by 3.6 where it is compared with speed samples.
        /// </summary>
        private const float AutoPauseSpeedKmph = 3f;
        /// <summary>
        /// Window length in elapsed seconds for the normalized-power average.
        /// </summary>
        private const double NormalizedPowerWindow = 30;
        
        /// <summary>
        /// Update Activity samples
        /// </summary>
        public void UpdateActivitySamples(bool appendInvalid)
        {
            if (Training == null) {
                return;
            }

            // One activity value is due for each whole elapsed second, so 12.7 s of running time
            // calls for 12 values. Each type resumes from the values it already holds.
            int activitySampleCount = (int)Training.RunningTime;

            // Extends the cached table that maps elapsed second i to a total time. The table only
            // grows, and each entry is computed once.
            Training.Timer.PerformQuery(() => {
                for (int i = activitySamplesTotalTimes.Count; i < activitySampleCount; i++) {
                    double total = Training.Timer.TotalAtElapsed(i);
                    activitySamplesTotalTimes.Add(total);
                }
            });

            foreach (var type in allSamples.Keys) {
                if (type == SampleType.NormalizedPower) continue; // This is stored separated
                
                if (!allActivitySamples.ContainsKey(type)) {
                    allActivitySamples[type] = new ActivitySamples();
                }
                var activity = allActivitySamples[type];
                // Only types still short of the due count are processed, so repeated calls append
                // and never rewrite.
                if (activity.Count < activitySampleCount) {
                    var spline = allSamples[type];
                    if (spline.Count == 0)
                        continue;
                    // Without appendInvalid, a type waits until its spline reaches the next due
                    // second. This keeps seconds from being filled before their data arrives.
                    if (!appendInvalid && activitySamplesTotalTimes[activity.Count] > spline.LastX)
                        continue;
                    
                    var validInterval = ActivitySamples.GetSamplesGapValidInterval(type);
                    var decimalPlaces = ActivitySamples.GetSampleDecimalPlaces(type);
                    // Rounding step from the type's decimal places, for example 1 place → 0.1.
                    var roundTo = Math.Pow(10, -decimalPlaces);
                    
                    // searching for the both points in the spline that enclose a specific total time
                    // this algorithm relies on the fact that [activitySamplesTotalTimes] is increasing (it's sorted)
                    
                    int firstIndexInSpline = spline.Index(activitySamplesTotalTimes[activity.Count]);
                    for (int i = activity.Count; i < activitySampleCount; i++) {
                        var forTotalTime = activitySamplesTotalTimes[i];
                        // Advances to the first point at or after the target time. The targets
                        // increase, so the scan never moves back and the whole pass is linear.
                        for (; firstIndexInSpline < spline.Count && spline.XAt(firstIndexInSpline) < forTotalTime; firstIndexInSpline++) { }

                        double stepInterval;
                        double stepValue;
                        // The target lies at or before the first point. The step interval is zero
                        // or negative, and the first value is used.
                        if (firstIndexInSpline == 0) {
                            // first sample
                            stepInterval = forTotalTime - spline.FirstX;
                            stepValue = spline.FirstY;
                        }
                        else if (firstIndexInSpline == spline.Count) {
                            // The target lies past the last point, which is accepted only with
                            // appendInvalid. The negative distance beyond the last point becomes
                            // the step interval.
                            if (!appendInvalid)
                                break;
                            
                            // last sample
                            stepInterval = spline.LastX - forTotalTime;
                            stepValue = spline.LastY;
                        }
                        else {
                            // Interpolates between the enclosing points, with their gap as the
                            // step interval. For example, 100 at X 10 and 200 at X 12 give 150 at
                            // X 11 with a gap of 2.
                            stepInterval = spline.XAt(firstIndexInSpline) - spline.XAt(firstIndexInSpline - 1);
                            stepValue = VTMath.Lerp(spline.XAt(firstIndexInSpline - 1), spline.YAt(firstIndexInSpline - 1),
                                spline.XAt(firstIndexInSpline), spline.YAt(firstIndexInSpline),
                                forTotalTime);
                        }

                        // A value is kept only if it lies no more than 1.5 s outside the data, or
                        // if the gap between enclosing points is below the type's gap interval.
                        // Anything else becomes an invalid entry, so the series keeps one entry
                        // per second.
                        if (stepInterval > -1.5 && stepInterval < validInterval) {
                            stepValue = VTMath.Round(stepValue, roundTo);
                            activity.Add(stepValue);
                        }
                        else {
                            activity.AddInvalid();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Closes a lap from the previous lap's end, or 0 and 0 for the first, to the current
        /// running time and Distance. The name is numbered from 1, for example "Lap 3" when two
        /// laps exist.
        /// </summary>
        public Lap Lap()
        {
            double startTime = 0;
            double startDistance = 0;
            if (Laps.Count > 0) {
                var lastLap = Laps.Last();
                startTime = lastLap.EndTime;
                startDistance = lastLap.EndDistance;
            }
            double endTime = Training.RunningTime;
            double endDistance = Distance;
            var lap = new Lap(string.Format("Lap {0}", Laps.Count + 1), 
                              startTime: startTime, endTime: endTime,
                              startDistance: startDistance, endDistance: endDistance);
            // Statistics are computed before the lap is appended to Laps.
            lap.SamplesStatistics = GetLapSamplesStatistics(lap);
            Laps.Add(lap);
            return lap;
        }

        /// <summary>
        /// A type without samples maps to null in the result.
        /// </summary>
        public Dictionary<SampleType, SamplesStatistics> GetLapSamplesStatistics(Lap lap)
        {
            Dictionary<SampleType, SamplesStatistics> dict = new Dictionary<SampleType, SamplesStatistics>();
            
            foreach (var sampleType in allSamples.Keys) {
                dict.Add(sampleType, GetLapSamplesStatistics(sampleType, lap));
            }

            return dict;
        }
        
        public SamplesStatistics GetLapSamplesStatistics(SampleType sampleType, Lap lap)
        {
            var spline = GetSamples(sampleType);
            if (spline == null || spline.Count == 0) {
                return null;
            }

            // The lap bounds are elapsed times and are mapped to timer totals before querying the
            // splines.
            var timeStart = Training.Timer.TotalAtElapsed(lap.StartTime);
            var timeEnd = Training.Timer.TotalAtElapsed(lap.EndTime);

            var avg = GetAverageValue(sampleType, timeStart, timeEnd);
            // The success flag is ignored. When no extrema exist, min and max arrive as NaN.
            GetExtremeValues(sampleType, timeStart, timeEnd, out double min, out double max);

            return new SamplesStatistics(min, max, avg);
        }
    }
}
