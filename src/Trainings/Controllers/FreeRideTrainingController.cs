/*
 * Runs a warm-up or cool-down ride on the base training controller. While the training runs, each
 * frame after the base rider updates, it sends every real rider's PowerResistance as "set_power"
 * messages once a second has passed since the last such send. Riders are initialized with this
 * Training before they are registered. The finished activity goes to the warm-up or cool-down file
 * with a matching type and name.
 */
using Assets.Scripts.Messaging.Data;
using Assets.Scripts.Riders;
using UnityEngine;

namespace Assets.Scripts.Trainings.Controllers
{
    /// <summary>
    /// A warm-up or cool-down ride: the trainers hold each rider's PowerResistance.
    /// </summary>
    public class FreeRideTrainingController : BaseTrainingController<FreeRideRealRider>
    {
        /// <summary>
        /// TrainingType.WarmUp or TrainingType.CoolDown; picks the activity file and type.
        /// </summary>
        [Header("Free ride training controller")]
        public TrainingType trainingType = TrainingType.WarmUp;

        protected override void Update()
        {
            base.Update();

            if (Training.IsRunning && messagingController.IntervalFromLastMessageSend("set_power") >= 1d)
            {
                SendPower();
            }
        }

        public override bool AddRealRider(FreeRideRealRider rider)
        {
            // Initialization comes before registration, so a rider rejected as a duplicate user
            // has still been initialized.
            rider.Initialize(Training);
            return base.AddRealRider(rider);
        }

        protected override string GetActivityFilePath(FreeRideRealRider rider)
        {
            // Any type other than CoolDown, Route included, falls back to the warm-up file.
            return trainingType == TrainingType.CoolDown ? rider.CooldownFilePath : rider.WarmupFilePath;
        }

        protected override Activity CreateActivity(int riderId)
        {
            Activity activity = base.CreateActivity(riderId);
            activity.trainingType = trainingType;
            activity.name = trainingType == TrainingType.CoolDown ? "Cool-down" : "Warm-up";
            return activity;
        }

        private void SendPower()
        {
            // Each message carries the user's UserID, not the rider ID within the training.
            foreach (FreeRideRealRider rider in realRiders.Values)
            {
                SetPowerData data = new SetPowerData()
                {
                    ID = rider.UserID,
                    power = rider.PowerResistance
                };

                messagingController.Send("set_power", JsonUtility.ToJson(data));
            }
        }
    }
}
