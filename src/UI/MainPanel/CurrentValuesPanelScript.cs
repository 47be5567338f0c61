/*
 * Refreshes the main panel's live readouts from a rider: training time, power with zone and
 * percent of FTP, heart rate with zone, cadence, and speed in the chosen unit system. Each reading
 * passes through CheckValue. A NaN value hides the heart-rate or cadence panel; any other value
 * dims or restores that sensor's elements depending on whether it was valid.
 * SetUIFromTrainingState separately colours the training-time background by state, only when the
 * state changes.
 */
using Assets.Scripts.Messaging.Data;
using Assets.Scripts.Riders;
using Assets.Scripts.Settings;
using Assets.Scripts.Trainings;
using Assets.Scripts.Trainings.Samples;
using Assets.Scripts.Utils.Formatters;
using Assets.Scripts.Utils.Log;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI.MainPanel
{
    public class CurrentValuesPanelScript : MonoBehaviourWithLog
    {
        private const float PhoneComponentScale = 0.8f;

        public CurrentValuesPanel currentValuesPanel;
        public SettingsController settings;

        /// <summary>
        /// These flags hold the last connection state applied to each sensor. All start false, so
        /// the first valid value of each sensor restores its alpha, and later calls only rewrite
        /// alpha on a change.
        /// </summary>
        private bool powerConnected = false;
        private bool hrConnected = false;
        private bool cadenceConnected = false;
        private bool speedConnected = false;

        /// <summary>
        /// Starts at Finished, so a first call with Finished leaves the background colour as it is.
        /// </summary>
        private TrainingState lastState = TrainingState.Finished;

        public void SetUIFromTrainingState(TrainingState trainingState)
        {
            if (trainingState == lastState)
            {
                return;
            }

            logger.Info($"Training state changed, new state: {trainingState}");

            switch (trainingState)
            {
                case TrainingState.Prepared :
                    currentValuesPanel.trainingTimeBackground.GetComponent<Image>().color = VTColor.Blue;
                    break;
                case TrainingState.Running :
                    currentValuesPanel.trainingTimeBackground.GetComponent<Image>().color = VTColor.Black;
                    break;
                case TrainingState.Paused :
                    currentValuesPanel.trainingTimeBackground.GetComponent<Image>().color = VTColor.Orange;
                    break;
                case TrainingState.Finished :
                    currentValuesPanel.trainingTimeBackground.GetComponent<Image>().color = VTColor.Green;
                    break;
            }

            lastState = trainingState;
        }

        public void UpdateValues(RealRider rider, float trainingTime, TrainingState trainingState)
        {
            // Both unit labels are toggled on every call, so the shown speed unit follows the
            // current setting.
            var isMetric = settings.Settings.UnitSystem == Assets.Scripts.Utils.Units.UnitSystem.Metric;
            currentValuesPanel.unitsKmph.enabled = isMetric;
            currentValuesPanel.unitsMph.enabled = !isMetric;

            // Only states other than Prepared and Finished, such as Running and Paused, refresh
            // the time label.
            switch (trainingState)
            {
                case TrainingState.Prepared:
                case TrainingState.Finished:
                    //keep the time from the last training displayed
                    break;
                default:
                    currentValuesPanel.trainingTime.text = TimeFormatter.Format(trainingTime, TimeFormat.Style1);
                    break;
            }

            bool valueIsValid;

            // The out flag is reused for each sensor in turn and is read right after each call,
            // before the next reading overwrites it.
            var powerValue = (float) rider.GetCurrentValue(SampleType.Power, out valueIsValid);
            CheckValue(powerValue, SampleType.Power, valueIsValid);
            // Only the first part of the formatted power is shown; an invalid reading shows N/A
            // and an empty zone.
            var powerParts = VTUnits.FormatPowerParts(powerValue);
            currentValuesPanel.power.text = valueIsValid
                ? powerParts[0]
                : "N/A";
            currentValuesPanel.powerZone.text = valueIsValid ? rider.PowerZones.FormatVT(powerValue) : "";

           
            // Percent of FTP, e.g. 250 W with an FTP of 200 gives 125. The text falls back to N/A
            // when the value is invalid or FTP is zero.
            var ftpPercentage = (powerValue / rider.FTP) * 100f;
            currentValuesPanel.FTP.text = valueIsValid && rider.FTP != 0f ? ftpPercentage.ToString("0") : "N/A"; 

            var hrValue = (float)rider.GetCurrentValue(SampleType.HeartRate, out valueIsValid);
            CheckValue(hrValue, SampleType.HeartRate, valueIsValid);
            var hrParts = VTUnits.FormatHeartRateParts(hrValue);
            currentValuesPanel.heartRate.text = valueIsValid
                ? hrParts[0]
                : "N/A";
            currentValuesPanel.heartRateZone.text = valueIsValid
                ? rider.HeartRateZones.FormatVT(hrValue)
                : "";

            var cadenceValue = (float)rider.GetCurrentValue(SampleType.Cadence, out valueIsValid);
            CheckValue(cadenceValue, SampleType.Cadence, valueIsValid);
            var cadenceParts = VTUnits.FormatCadenceParts(cadenceValue);
            currentValuesPanel.cadence.text = valueIsValid
                ? cadenceParts[0]
                : "N/A";

            var speedValue = (float)rider.GetCurrentValue(SampleType.Speed, out valueIsValid);
            CheckValue(speedValue, SampleType.Speed, valueIsValid);
            var speedParts = VTUnits.FormatSpeedParts(speedValue, settings.Settings.UnitSystem);
            currentValuesPanel.speed.text = valueIsValid
                ? speedParts[0]
                : "N/A";
        }

        /// <summary>
        /// Heart-rate and cadence panels are made visible on every call, which undoes a NaN hide.
        /// Alpha changes only when the connection state differs from the stored flag. Power and
        /// speed have no panel to show.
        /// </summary>
        private void SensorConnectionChanged(SampleType type, bool connected)
        {
            switch (type)
            {
                case SampleType.Power:
                    if (powerConnected != connected)
                    {
                        SetElementAlpha(currentValuesPanel.power, connected);
                        SetElementAlpha(currentValuesPanel.powerZone, connected);
                        SetElementAlpha(currentValuesPanel.pwrIcon, connected);

                        SetElementAlpha(currentValuesPanel.FTP, connected);
                        SetElementAlpha(currentValuesPanel.ftpIcon, connected);

                        powerConnected = connected;
                    }
                    break;
                case SampleType.Speed:
                    if (speedConnected != connected)
                    {
                        SetElementAlpha(currentValuesPanel.speed, connected);
                        SetElementAlpha(currentValuesPanel.unitsKmph, connected);
                        SetElementAlpha(currentValuesPanel.unitsMph, connected);

                        speedConnected = connected;
                    }
                    break;
                case SampleType.HeartRate:
                    SetPanelVisibility(currentValuesPanel.heartRatePanel, true);
                    if (hrConnected != connected)
                    {
                        SetElementAlpha(currentValuesPanel.heartRate, connected);
                        SetElementAlpha(currentValuesPanel.heartRateZone, connected);
                        SetElementAlpha(currentValuesPanel.hrIcon, connected);

                        hrConnected = connected;
                    }

                    break;
                case SampleType.Cadence:
                    SetPanelVisibility(currentValuesPanel.cadencePanel, true);
                    if (cadenceConnected != connected)
                    {
                        SetElementAlpha(currentValuesPanel.cadence, connected);
                        SetElementAlpha(currentValuesPanel.cadenceIcon, connected);

                        cadenceConnected = connected;
                    }

                    break;
            }
        }

        /// <summary>
        /// A NaN value hides the sensor's panel without touching its connection flag. Any other
        /// value, valid or not, goes to SensorConnectionChanged.
        /// </summary>
        private void CheckValue(float value, SampleType sampleType, bool valid)
        {
            if (float.IsNaN(value))
            {
                DisablePanel(sampleType);
            }
            else
            {
                SensorConnectionChanged(sampleType, valid);
            }
        }

        /// <summary>
        /// Only heart rate and cadence have panels to hide; a NaN power or speed leaves their
        /// elements as they are.
        /// </summary>
        private void DisablePanel(SampleType sampleType)
        {
            switch (sampleType)
            {
                case SampleType.HeartRate:
                    SetPanelVisibility(currentValuesPanel.heartRatePanel, false);
                    break;
                case SampleType.Cadence:
                    SetPanelVisibility(currentValuesPanel.cadencePanel, false);
                    break;
            }
        }

        private void SetPanelVisibility(Canvas panel, bool visible)
        {
            panel.enabled = visible;
        }

        /// <summary>
        /// Connected elements get the default text alpha or icon alpha, depending on whether they
        /// are Text. Disconnected ones all get the disabled alpha. Only alpha changes; the colour's
        /// RGB is kept.
        /// </summary>
        private void SetElementAlpha(MaskableGraphic element, bool enabled)
        {
            Color color = element.color;
            color.a = enabled
                ? element is Text
                    ? VTColor.DefaultTextAlpha
                    : VTColor.DefaultIconAlpha
                : VTColor.DisabledAlpha;

            element.color = color;
        }
    }
}
