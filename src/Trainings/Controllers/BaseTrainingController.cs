using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Assets.Scripts.Messaging;
using Assets.Scripts.Riders;
using Assets.Scripts.Settings;
using Assets.Scripts.Trainings.Samples;
using Assets.Scripts.UI;
using Assets.Scripts.Utils.Log;
using Assets.Scripts.Utils.Timestamp;
using UnityEngine;

namespace Assets.Scripts.Trainings.Controllers
{
    /// <summary>
    /// Runs one training and its real riders; the first rider added is the main rider.
    /// </summary>
    public abstract class BaseTrainingController<T> : MonoBehaviourWithLog where T : RealRider
    {
        /// <summary>
        /// Blue, which VTColor.RiderColors leaves out for the other riders.
        /// </summary>
        protected static readonly Color MainRiderColor = VTColor.Blue;

        /// <summary>
        /// Milliseconds between the updates while the application is paused.
        /// </summary>
        private const int BackgroundUpdateInterval = 200;

        [Header("Training controller")]
        public SettingsController settingsController;
        public MessagingController messagingController;

        /// <summary>
        /// Real riders by rider ID.
        /// </summary>
        protected Dictionary<int, T> realRiders = new Dictionary<int, T>();
        /// <summary>
        /// Held while a rider is updated, as the background thread updates riders too.
        /// </summary>
        protected readonly object backgroundLock = new object();

        private volatile bool applicationPaused;

        public Training Training { get; } = new Training();
        public T MainRider { get; private set; }
        public Dictionary<int, T> RealRiders { get { return realRiders; } }

        protected virtual void Start()
        {
        }

        protected virtual void Update()
        {
            UpdateRiders();
            CheckMainRiderPedaling();
        }

        protected virtual void LateUpdate()
        {
            UpdateActivitySamples();
        }

        /// <summary>
        /// Runs on a background thread while the application is paused, as Update no longer runs.
        /// </summary>
        protected virtual void UpdateOnBackground()
        {
            UpdateRiders();
            UpdateActivitySamples();
        }

        private void OnApplicationPause(bool pause)
        {
            applicationPaused = pause;
            if (pause)
            {
                new Thread(() =>
                {
                    while (applicationPaused)
                    {
                        UpdateOnBackground();
                        Thread.Sleep(BackgroundUpdateInterval);
                    }
                }) { IsBackground = true }.Start();
            }
        }

        protected virtual void UpdateRiders()
        {
            foreach (T rider in realRiders.Values)
            {
                lock (backgroundLock)
                {
                    rider.Update();
                    rider.LateUpdate();
                }
            }
        }

        /// <summary>
        /// An invalid power reading counts as not pedaling.
        /// </summary>
        private void CheckMainRiderPedaling()
        {
            if (MainRider == null)
            {
                return;
            }

            double power = MainRider.GetCurrentValue(SampleType.Power, out bool valid);
            MainRider.CheckPedaling(valid ? power : double.MinValue);
        }

        private void UpdateActivitySamples()
        {
            foreach (T rider in realRiders.Values)
            {
                lock (backgroundLock)
                {
                    rider.UpdateActivitySamples(false);
                }
            }
        }

        protected virtual void MainRider_OnPedalingChanged(PedalingChange change)
        {
            settingsController.uiContainer.OnPedalingChanged(this, change);
        }

        /// <summary>
        /// Gives the rider an ID; the caller has initialized it with the Training. A second rider
        /// of the same user is rejected.
        /// </summary>
        public virtual bool AddRealRider(T rider)
        {
            if (realRiders.Values.Any(r => r.UserID == rider.UserID))
            {
                return false;
            }

            rider.ID = GenerateRiderId();
            realRiders.Add(rider.ID, rider);
            if (MainRider == null)
            {
                MainRider = rider;
                MainRider.OnPedalingChanged += MainRider_OnPedalingChanged;
            }
            return true;
        }

        public virtual void RemoveRealRider(int ID)
        {
            T rider = GetRealRider(ID);
            if (rider == null)
            {
                return;
            }

            if (rider == MainRider)
            {
                MainRider.OnPedalingChanged -= MainRider_OnPedalingChanged;
                MainRider = null;
            }
            rider.Dispose();
            realRiders.Remove(ID);
        }

        public T GetRealRider(int ID)
        {
            return realRiders.GetValueOrDefault(ID);
        }

        /// <summary>
        /// IDs of every rider of the training; derived controllers add their other riders.
        /// </summary>
        public virtual List<int> GetAllRidersIds()
        {
            return new List<int>(realRiders.Keys);
        }

        /// <summary>
        /// One more than the highest ID in use, starting at 1.
        /// </summary>
        protected int GenerateRiderId()
        {
            List<int> ids = GetAllRidersIds();
            return ids.Count == 0 ? 1 : ids.Max() + 1;
        }

        /// <summary>
        /// Removes the real riders and sets the training back to NeverStarted.
        /// </summary>
        public virtual void Reset()
        {
            foreach (int ID in new List<int>(realRiders.Keys))
            {
                RemoveRealRider(ID);
            }
            Training.Reset();
        }

        public virtual void StartRide()
        {
            logger.Info("Start ride");
            Training.Start();
        }

        public virtual void PauseRide()
        {
            if (Training.IsRunning)
            {
                logger.Info("Pause ride");
            }
            Training.Pause();
        }

        public virtual void ResumeRide()
        {
            if (Training.IsPaused)
            {
                logger.Info("Resume ride");
            }
            Training.Resume();
        }

        /// <summary>
        /// Ends a training in progress with a last lap and writes each real rider's activity; a
        /// training never started is only marked finished.
        /// </summary>
        public virtual void FinishRide()
        {
            bool inProgress = Training.InProgress;
            Training.Finish();
            if (!inProgress)
            {
                return;
            }

            logger.Info("Finish ride");
            foreach (T rider in realRiders.Values)
            {
                lock (backgroundLock)
                {
                    rider.UpdateActivitySamples(true);
                    rider.Lap();
                }
                WriteActivity(rider);
            }
        }

        /// <summary>
        /// A new lap for every real rider.
        /// </summary>
        public void Lap()
        {
            foreach (T rider in realRiders.Values)
            {
                lock (backgroundLock)
                {
                    rider.Lap();
                }
            }
        }

        /// <summary>
        /// The activity file of the rider for this training.
        /// </summary>
        protected virtual string GetActivityFilePath(T rider)
        {
            return rider.MainTrainingFilePath;
        }

        private void WriteActivity(T rider)
        {
            string path = GetActivityFilePath(rider);
            if (string.IsNullOrEmpty(path))
            {
                return;
            }

            logger.Info("Write activity filepath=" + path);
            File.WriteAllText(path, JsonUtility.ToJson(CreateActivity(rider.ID)));
        }

        protected virtual Activity CreateActivity(int riderId)
        {
            T rider = GetRealRider(riderId);
            Activity activity = new Activity
            {
                startTime = UnixTimestamp.Now - Training.Timer.TotalAtTimestamp(VTTimestamp.Now),
                totalTime = Training.TotalTime,
                movingTime = Training.RunningTime,
                distance = rider.Distance,
                powerZones = rider.PowerZones,
                heartRateZones = rider.HeartRateZones
            };

            foreach (KeyValuePair<SampleType, ActivitySamples> pair in rider.GetAllActivitySamples())
            {
                double[] data = new double[pair.Value.Count];
                for (int i = 0; i < data.Length; i++)
                {
                    data[i] = pair.Value.Value(i, out bool valid);
                }
                activity.samples.Add(new ActivitySampleValues { type = (int)pair.Key, data = data });
            }

            foreach (Lap lap in rider.Laps)
            {
                ActivityLap activityLap = new ActivityLap
                {
                    name = lap.Name,
                    startTime = lap.StartTime,
                    endTime = lap.EndTime,
                    startDistance = lap.StartDistance,
                    endDistance = lap.EndDistance
                };
                foreach (KeyValuePair<SampleType, SamplesStatistics> pair in lap.SamplesStatistics.Where(p => p.Value != null))
                {
                    activityLap.statistics.Add(new ActivityLapStatistics
                    {
                        type = (int)pair.Key,
                        min = pair.Value.min,
                        max = pair.Value.max,
                        avg = pair.Value.avg
                    });
                }
                activity.laps.Add(activityLap);
            }
            return activity;
        }
    }
}
