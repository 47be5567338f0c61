/*
 * Checks RouteRealRider on CoreTestData routes while real time passes: each test starts a
 * Training, feeds power samples stamped with VTTimestamp.Now or offsets from it, and calls Update
 * in sleep loops. The tests cover slope speed and the finish, the reality level, standing still at
 * zero power, and statistics, activity samples and laps across a pause.
 */
using System;
using System.Linq;
using System.Threading;
using Assets.Scripts.Riders;
using Assets.Scripts.Trainings.Samples;
using Assets.Scripts.Utils.Timestamp;
using Xunit;
using static Training.Tests.Core.CoreTestData;

namespace Training.Tests.Core
{
    public class RiderTests
    {
        /// <summary>
        /// The rider is initialized with the training and route, and only then is the training
        /// started.
        /// </summary>
        private static RouteRealRider StartRider(Assets.Scripts.Trainings.Training training, Route route)
        {
            var rider = new RouteRealRider(1);
            rider.Initialize(training, route);
            training.Start();
            return rider;
        }

        [Fact]
        public void RouteRiderMovesAtTheSpeedForTheSlopeClimbsAndStopsAtTheFinish()
        {
            var route = Climb(3, 0.1f);
            var training = new Assets.Scripts.Trainings.Training();
            var rider = StartRider(training, route);
            // The expected top speed is the steady speed for 100 W on a 0.1 slope with the default
            // rider and bike weights.
            float expected = (float)RiderMath.Speed(100, 0.1, Rider.DefaultWeight + Rider.DefaultBikeWeight);
            float topSpeed = 0;

            // The 10 s deadline ends the loop if the 3 m route is never finished, so the asserts
            // fail instead of the test hanging.
            var deadline = DateTime.Now.AddSeconds(10);
            while (!rider.IsAtFinish && DateTime.Now < deadline)
            {
                rider.AddSample(new Sample(SampleType.Power, 100, VTTimestamp.Now));
                rider.Update();
                topSpeed = Math.Max(topSpeed, rider.Speed);
                Thread.Sleep(20);
            }

            Assert.True(rider.IsAtFinish);
            Assert.Equal(expected, topSpeed, 4);
            // Distance stops at the route's 3 m length, and the climb is 3 × 0.1 = 0.3 m.
            Assert.Equal(3f, rider.RouteDistance);
            Assert.Equal(0.3f, rider.Climb, 3);
            Assert.NotEqual(DateTime.MinValue, rider.FinishTimeUtc);

            // One more update after the finish must not move the rider past the end.
            rider.Update();
            Assert.Equal(3f, rider.RouteDistance);
        }

        [Fact]
        public void RealityLevelScalesOnlyClimbsAndNoPowerOnTheFlatStops()
        {
            var route = Climb(100, 0.08f);
            var training = new Assets.Scripts.Trainings.Training();
            var rider = StartRider(training, route);
            // At reality level 50 the expected speed uses slope 0.04, which is half of the route's
            // 0.08.
            rider.RealityLevel = 50;

            var deadline = DateTime.Now.AddSeconds(2);
            while (DateTime.Now < deadline)
            {
                rider.AddSample(new Sample(SampleType.Power, 60, VTTimestamp.Now));
                rider.Update();
                Thread.Sleep(20);
            }
            Assert.Equal((float)RiderMath.Speed(60, 0.04f, 79), rider.Speed, 4);

            // On a flat route at 0 W, two updates 100 ms apart leave the rider with neither speed
            // nor distance.
            var flat = Climb(100, 0);
            var idle = StartRider(new Assets.Scripts.Trainings.Training(), flat);
            idle.AddSample(new Sample(SampleType.Power, 0, VTTimestamp.Now));
            idle.Update();
            Thread.Sleep(100);
            idle.Update();
            Assert.Equal(0f, idle.Speed);
            Assert.Equal(0f, idle.RouteDistance);
        }

        /// <summary>
        /// 100 W before a pause, 300 W after it: the pause is left out of the statistics, and the
        /// samples after the resume reach 40 s ahead, so the 30 s normalized-power windows fill.
        /// </summary>
        [Fact]
        public void StatisticsLeaveOutThePause()
        {
            var route = Climb(1000, 0);
            var training = new Assets.Scripts.Trainings.Training();
            var rider = StartRider(training, route);
            Thread.Sleep(600);
            training.Pause();
            Thread.Sleep(500);
            training.Resume();

            var spans = training.Timer.RunningTimes(0, 1e6);
            double pause = spans[1], resume = spans[2];
            double now = VTTimestamp.Now;
            double start = now - training.Timer.TotalAtTimestamp(now);
            rider.AddSample(new Sample(SampleType.Power, 100, start));
            rider.AddSample(new Sample(SampleType.Power, 100, start + pause));
            for (int i = 0; i <= 40; i++)
            {
                rider.AddSample(new Sample(SampleType.Power, 300, start + resume + i));
            }

            // Power is weighted by running time, 100 W over the pause position and 300 W over 40
            // s. With a pause at 0.6 that is (60 + 12000) / 40.6 ≈ 297.04.
            Assert.Equal((100 * pause + 300 * 40) / (pause + 40), rider.GetAverageValue(SampleType.Power), 6);
            Assert.True(rider.GetExtremeValues(SampleType.Power, out double min, out double max));
            Assert.Equal(100, min);
            Assert.Equal(300, max);
            // The 40 s of 300 W fill the 30 s windows, so normalized power is 300, and 300 / 200
            // gives the expected intensity factor of 1.5.
            Assert.Equal(300, rider.NormalizedPower, 6);
            Assert.Equal(1.5, rider.IntensityFactor, 6);

            while (training.RunningTime < 2.05)
            {
                Thread.Sleep(20);
            }
            // Running time keeps moving, so it is read before and after the totals and they must
            // fall between the two readings. 2.25 is 1.5 squared, which makes TSS equal to seconds
            // × IF² / 36.
            double runningBefore = training.RunningTime;
            double tss = rider.TrainingStressScore;
            double work = rider.Work;
            double runningAfter = training.RunningTime;
            Assert.InRange(tss, runningBefore / 36 * 2.25, runningAfter / 36 * 2.25);
            Assert.InRange(work / rider.GetAverageValue(SampleType.Power), runningBefore, runningAfter);

            // Activity samples are kept per running second: second 0 holds the 100 W sample, and
            // NormalizedPower gets no series.
            rider.UpdateActivitySamples(false);
            var power = rider.GetAllActivitySamples()[SampleType.Power];
            Assert.Equal(2, power.Count);
            Assert.Equal(100, power.Value(0, out bool valid0));
            Assert.True(valid0);
            // Running second 1 lies after the pause.
            Assert.Equal(300, power.Value(1, out bool valid1));
            Assert.True(valid1);
            Assert.False(rider.GetAllActivitySamples().ContainsKey(SampleType.NormalizedPower));

            // The first lap spans running time 0 to now, the second starts where the first ended,
            // and laps are named by their number.
            var lap1 = rider.Lap();
            var lap2 = rider.Lap();
            Assert.Equal(0, lap1.StartTime);
            Assert.Equal(lap1.EndTime, lap2.StartTime);
            Assert.InRange(lap1.EndTime, runningBefore, training.RunningTime);
            Assert.Equal(100, lap1.SamplesStatistics[SampleType.Power].min);
            Assert.Equal(300, lap1.SamplesStatistics[SampleType.Power].max);
            Assert.Equal(new[] { "Lap 1", "Lap 2" }, rider.Laps.Select(l => l.Name));
        }
    }
}
