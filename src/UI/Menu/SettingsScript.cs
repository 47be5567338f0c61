/*
 * Settings panel that copies the SettingsController values onto its toggles, dropdowns and sliders
 * each time it is enabled, and keeps the numeric labels current every frame. Controls that don't
 * apply are disabled or hidden according to race mode, IsAR, the route's optical-flow support and
 * a simulator power of -2. Opening one dropdown collapses the others, and phone size hides the
 * secondary-view option.
 */
using System.Linq;
using Assets.Scripts.Settings;
using Assets.Scripts.Trainings.Controllers;
using Assets.Scripts.Utils.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI.Menu
{
    public class SettingsScript : PhoneSizeScalingScript
    {
        public SettingsController settingsController;
        public RouteTrainingController trainingController;
  
        //labels
        public Text mapCameraDistanceText;
        public Text mapCameraAngleText;
        public Text simulatorPowerText;

        public Text simulatorPowerTitle;
        public Text realityLevelText;
        public Text realityLevelTitle;
        public Text cameraDistanceText;
        public Text secondaryViewTitle;

        //dropdowns
        public Dropdown cameraDistanceDropdown;
        public Dropdown mapTypeDropdown;
        public Dropdown qualityDropDown;


        //Toggles
        public VTToggle autoPauseToggle;
        public VTToggle mapTerrainToggle;
        public VTToggle altitudeDetailToggle;
        public VTToggle warmupToggle;
        public VTToggle cooldownToggle;
        public VTToggle secondaryViewToggle;
        public VTToggle autoloopToggle;
        public VTToggle videoSmoothToggle;

        //sliders
        public Slider mapCameraDistanceSlider;
        public Slider mapCameraAngleSlider;
        public Slider simulatorPowerSlider;
        public Slider realityLevelSlider;
        public Dropdown globalScalingDropdown;

        private void Awake()
        {

            // Quality level names are appended once per instance, so an option's index matches its
            // quality level index when the dropdown starts empty.
            qualityDropDown.AddOptions(QualitySettings.names.ToList());
        }

        void OnEnable()
        {
            // Values are reloaded and all dropdowns collapsed on each enable, so the panel
            // reflects settings changed since it was last open.
            LoadSettings();

            cameraDistanceDropdown.Hide();
            qualityDropDown.Hide();
            mapTypeDropdown.Hide();
            globalScalingDropdown.Hide();
        }

        private void Update()
        {
            var values = settingsController.Settings;
            mapCameraDistanceText.text = values.mapCameraDistance.ToString("0");
            mapCameraAngleText.text = values.mapCameraAngle.ToString("0");
            // A negative simulator power is shown as N/A.
            simulatorPowerText.text = values.simulatorPower >= 0 ? values.simulatorPower.ToString("0") : "N/A";

            realityLevelText.text = $"{trainingController.RealityLevel}";
        }

        void LoadSettings()
        {
            var values = settingsController.Settings;

            // Auto-pause can't be changed in race mode, but its checked state still shows the
            // stored value.
            autoPauseToggle.Enabled = !trainingController.RaceMode;
            autoPauseToggle.SetChecked(values.autoPause);

            mapTypeDropdown.value = values.mapType;

            cameraDistanceDropdown.value = values.cameraDistance;

            mapCameraDistanceSlider.value = values.mapCameraDistance;

            mapCameraAngleSlider.value = values.mapCameraAngle;

            mapTerrainToggle.SetChecked(values.mapTerrain);

            altitudeDetailToggle.SetChecked(values.altitudeDetail);

            warmupToggle.SetChecked(values.warmUp);

            cooldownToggle.SetChecked(values.coolDown);

            autoloopToggle.SetChecked(values.autoLoop);

            // Video smoothing shows as on only when both the setting and the route's optical flow
            // are set; without optical flow the toggle is also disabled.
            videoSmoothToggle.SetChecked(values.videoSmooth && trainingController.RouteData.useOpticalFlow);
            videoSmoothToggle.Enabled = trainingController.RouteData.useOpticalFlow;

            globalScalingDropdown.value = GetScaleItemFromValue(values.globalScaling);

            secondaryViewToggle.SetChecked(values.secondaryView);

            // The stored quality is clamped to the last option, e.g. level 7 with 6 options
            // selects index 5.
            qualityDropDown.value = Mathf.Min(qualityDropDown.options.Count - 1, values.graphicsQualityLevel);

            // -2 hides the simulator power controls entirely; every other value, other negatives
            // included, goes to the slider.
            if (values.simulatorPower == -2)
            {
                simulatorPowerTitle.gameObject.SetActive(false);
                simulatorPowerText.gameObject.SetActive(false);
                simulatorPowerSlider.gameObject.SetActive(false);
            }
            else
            {
                simulatorPowerSlider.value = values.simulatorPower;
            }

            cameraDistanceDropdown.gameObject.SetActive(trainingController.IsAR);
            cameraDistanceText.gameObject.SetActive(trainingController.IsAR);
            
            // In race mode the reality level slider's parent is hidden along with its title.
            realityLevelSlider.transform.parent.gameObject.SetActive(!trainingController.RaceMode);
            realityLevelTitle.gameObject.SetActive(!trainingController.RaceMode);
        }

        public void DropdownClicked(Dropdown dropdown)
        {
            // Each branch collapses every dropdown except the clicked one; an unrecognised
            // dropdown collapses nothing.
            if (dropdown == mapTypeDropdown)
            {
                cameraDistanceDropdown.Hide();
                qualityDropDown.Hide();
                globalScalingDropdown.Hide();
                return;
            }

            if (dropdown == cameraDistanceDropdown)
            {
                mapTypeDropdown.Hide();
                qualityDropDown.Hide();
                globalScalingDropdown.Hide();
            }
            else if (dropdown == qualityDropDown)
            {
                cameraDistanceDropdown.Hide();
                mapTypeDropdown.Hide();
                globalScalingDropdown.Hide();
            }
            else if (dropdown == globalScalingDropdown)
            {
                qualityDropDown.Hide();
                cameraDistanceDropdown.Hide();
                mapTypeDropdown.Hide();
            }
        }

        public override void SetPhoneSize()
        {
            secondaryViewTitle.gameObject.SetActive(false);
            secondaryViewToggle.gameObject.SetActive(false);
        }

        private int GetScaleItemFromValue(float value)
        {
            // Values not in GlobalScalingValues select the first item. Matching uses exact float
            // equality, so a value that differs slightly also falls back to item 0.
            if (!SettingsController.GlobalScalingValues.Contains(value))
            {
                return 0;
            }

            return System.Array.IndexOf(SettingsController.GlobalScalingValues, value);
        }
    }
}
