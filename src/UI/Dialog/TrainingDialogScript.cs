/*
 * Free-ride training dialog. Its buttons step every real rider's power resistance up or down, and
 * StartTraining starts the ride once the training is prepared. Each frame, Update copies each real
 * rider's power and heart rate, and the training's running time, into the dialog texts. Because
 * every rider writes to the same texts, the last rider enumerated is the one left on screen.
 */
using Assets.Scripts.Riders;
using Assets.Scripts.Trainings.Controllers;
using Assets.Scripts.Trainings.Samples;
using Assets.Scripts.Utils.Formatters;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI.Dialog
{
    public class TrainingDialogScript : DialogScript
    {
        [System.Serializable]
        public struct TrainingDialog
        {
            public Text CurrentPowerText;
            public Text HeartRateText;
            public Text TrainingTimeText;
        }

        public FreeRideTrainingController trainingController;

        /// <summary>
        /// Resistance moves in steps of 5 and is accepted only while the result stays strictly
        /// between 5 and 500.
        /// </summary>
        private const float ResistanceDifference = 5f;
        private const float MinimumResistance = 5f;
        private const float MaximumResistance = 500f;

        public TrainingDialog Dialog;

        public void IncreaseResistance()
        {
            if (trainingController == null)
            {
                return;
            }

            logger.Info("increase resistance");

            foreach (FreeRideRealRider rider in trainingController.RealRiders.Values)
            {
                // For example, 495 + 5 = 500 is not below 500, so 495 is the highest value reached
                // by stepping, and 10 is the lowest.
                if (CheckResistance(rider.PowerResistance, ResistanceDifference))
                {
                    rider.PowerResistance += ResistanceDifference;
                }
            }
        }

        public void DecreaseResistance()
        {
            if (trainingController == null)
            {
                return;
            }

            logger.Info("decrease resistance");

            foreach (FreeRideRealRider rider in trainingController.RealRiders.Values)
            {
                if (CheckResistance(rider.PowerResistance, -ResistanceDifference))
                {
                    rider.PowerResistance -= ResistanceDifference;
                }
            }
        }

        public void UpdateValues(FreeRideRealRider rider, double trainingTime)
        {
            // Only the time text is optional; the power and heart-rate texts are written without a
            // check.
            if (this.Dialog.TrainingTimeText != null)
            {
                this.Dialog.TrainingTimeText.text = TimeFormatter.Format(
                    trainingTime,
                    TimeFormat.Style1);
            }

            // Only the value part is shown, without its units.
            string[] powerText = VTUnits.FormatPowerParts(rider.PowerResistance);
            this.Dialog.CurrentPowerText.text = powerText[0];

            bool valid;
            double heartRate = rider.GetCurrentValue(SampleType.HeartRate, out valid);
            this.SetHeartRate((float)heartRate, valid);
        }

        public void StartTraining()
        {
            // Nothing happens until a training exists and reports itself prepared.
            if (trainingController.Training == null)
            {
                return;
            }

            if (trainingController.Training.IsPrepared)
            {
                trainingController.StartRide();
            }
        }

        protected virtual void Update()
        {
            foreach (FreeRideRealRider rider in trainingController.RealRiders.Values)
            {
                this.UpdateValues(rider, trainingController.Training.RunningTime);
            }
        }

        private bool CheckResistance(float current, float diff)
        {
            // Both bounds are exclusive.
            return current + diff < MaximumResistance && current + diff > MinimumResistance;
        }

        private void SetHeartRate(float value, bool valid)
        {
            string[] heartRateText = VTUnits.FormatHeartRateParts(value);
            // An invalid reading shows "N/A" and dims the text to the disabled alpha.
            this.Dialog.HeartRateText.text = valid ? heartRateText[0] : "N/A";
            Color valueColor = this.Dialog.HeartRateText.color;
            valueColor.a = valid ? VTColor.DefaultTextAlpha : VTColor.DisabledAlpha;
            this.Dialog.HeartRateText.color = valueColor;
        }

    }
}
