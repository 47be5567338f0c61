/*
 * Holds the user's environment settings, applies graphics quality and UI scale, and sends the
 * settings to the messaging layer. Until Settings is assigned, reads and writes go to a shared
 * static default instance, and Apply sends nothing. Update watches Unity's quality level; when it
 * differs from the stored level, Update sets it and recomputes the LOD limit and screen
 * resolution. The Update* methods only change fields on Settings, which are sent only when Apply
 * is called. Scaling is pushed to the UI parts through SetGlobalUIScale.
 */
using Assets.Scripts.Messaging;
using Assets.Scripts.Messaging.Data;
using Assets.Scripts.UI;
using Assets.Scripts.UI.Menu;
using Assets.Scripts.UI.NearbyList;
using Assets.Scripts.UI.Statistics;
using Assets.Scripts.Utils.UI;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Analytics;

namespace Assets.Scripts.Settings
{
    public class SettingsController : MonoBehaviour
    {
        /// <summary>
        /// Fallback returned by Settings while none are assigned. Because it is static, writes made
        /// through Settings at that time change this one shared instance.
        /// </summary>
        static readonly EnvironmentData defaultSettings = new EnvironmentData();
        /// <summary>
        /// UI scale factors selectable by index. Any other stored value is reset to 1 by
        /// CheckGlobalScaleValue.
        /// </summary>
        public static float[] GlobalScalingValues = { 1, 1.1f, 1.2f, 1.3f, 1.4f, 1.5f };
        
        public float GlobalScale { get; private set; } = 1;

        /// <summary>
        /// Map zoom runs from 20 to 500 in steps of 10.
        /// </summary>
        const float MapCameraDistanceMin = 20;
        const float MapCameraDistanceMax = 500;
        const float MapCameraDistanceZoomStep = 10;

        private EnvironmentData settings;
        
        public EnvironmentData Settings {
            get { return settings != null ? settings : defaultSettings; }
            set { settings = value; }
        }
        
        public MessagingController messagingController;
        public UIContainer uiContainer;
        public MenuScript menuScript;
        public NearbyListScript nearbyList;
        public TrainingPagerController pager;

        private void Start()
        {
            UpdateQualitySettings();
        }
        
        private void Update()
        {
            // Checked every frame, so a changed graphicsQualityLevel is applied on the next frame
            // without another call.
            if (QualitySettings.GetQualityLevel() != Settings.graphicsQualityLevel)
            {
                QualitySettings.SetQualityLevel(Settings.graphicsQualityLevel, true);
                UpdateQualitySettings();
            }
        }

        public void UpdateQualitySettings()
        {
            int qualityLevel = Settings.graphicsQualityLevel;
            // graphicsQualityLevel indexes these three-element tables, so it must be 0, 1 or 2.
            // Any other value throws IndexOutOfRangeException.
            QualitySettings.maximumLODLevel = new[] {2, 1, 1}[qualityLevel];
            
            // Width is the level's target capped at the original screen width, and height keeps
            // the original aspect ratio. For example, level 1 on a 2560×1440 screen gives
            // 1440×810.
            int width = Mathf.Min(new[] { 1024, 1440, 1920 }[qualityLevel], UIUtils.originalScreenWidth);
            int height = width * UIUtils.originalScreenHeight / UIUtils.originalScreenWidth;
            
            Screen.SetResolution(width, height, true);
        }

        public void Apply()
        {
            // Nothing is sent while only the default settings exist.
            if (settings == null)
            {
                return;
            }
            
            messagingController.Send("set_environment", JsonUtility.ToJson(Settings));
        }

        public void MapZoomOut()
        {
            float distance = Settings.mapCameraDistance + MapCameraDistanceZoomStep;
            // For example, zooming out from 495 gives 505, which is clamped to 500.
            Settings.mapCameraDistance = distance <= MapCameraDistanceMax
                ? distance
                : MapCameraDistanceMax;
        }

        public void MapZoomIn()
        {
            float distance = Settings.mapCameraDistance - MapCameraDistanceZoomStep;
            Settings.mapCameraDistance = distance >= MapCameraDistanceMin
                ? distance
                : MapCameraDistanceMin;
        }

        public void UpdateMapCameraDistance(float value)
        {
            Settings.mapCameraDistance = value;
        }

        public void UpdateMapCameraAngle(float value)
        {
            Settings.mapCameraAngle = value;
        }

        public void UpdateMapTerrain(bool value)
        {
            Settings.mapTerrain = value;
        }
        
        public void UpdateVideoSmmoth(bool value)
        {
            // Smoothing can only change on routes using optical flow; otherwise the call has no
            // effect.
            if (messagingController.routeTrainingController.RouteData.useOpticalFlow)
            {
                Settings.videoSmooth = value;
            }
        }

        public void UpdateMapType(int value)
        {
            Settings.mapType = value;
        }

        public void UpdateAutoPause(bool value)
        {
            Settings.autoPause = value;
        }

        public void UpdateAltitudeDetail(bool value)
        {
            Settings.altitudeDetail = value;
        }

        public void UpdateCameraDistance(int value)
        {
            Settings.cameraDistance = value;
        }
        
        public void UpdateCooldown(bool value)
        {
            Settings.coolDown = value;
        }
        
        public void UpdateWarmup(bool value)
        {
            Settings.warmUp = value;
        }

        public void UpdateAutoloop(bool value)
        {
            Settings.autoLoop = value;
        }
        
        public void UpdateSecondaryView(bool value)
        {
            Settings.secondaryView = value;
        }

        public void UpdateSimulatorPower(float value)
        {
            // The fraction is truncated, so 149.7 becomes 149.
            Settings.simulatorPower = (int) value;
        }

        public void UpdateGraphicsQualityLevel(int index)
        {
            Settings.graphicsQualityLevel = index;
        }
        
        public void SetUIScaling(int index)
        {
            // An index of 6 or more gives scale 1.
            Settings.globalScaling = GetUIScaleValue(index);
            SetGlobalUIScale();
        }

        public void SetGlobalUIScale()
        {
            // Runs first, so an invalid stored scale is replaced by 1 before it is logged and
            // applied.
            CheckGlobalScaleValue();
            AnalyticsEvent.Custom("SetGlobalUIScale", new Dictionary<string, object>
            {
                {"globalScaling", Settings.globalScaling}
            });

            uiContainer.SetGlobalUIScale(Settings.globalScaling);
            menuScript.SetGlobalUIScale(Settings.globalScaling);
            nearbyList.SetGlobalUIScale(Settings.globalScaling);
            var statistics = pager.GetStatisticsPageGameObject();

            // When the statistics page is absent, only the other three UI parts are scaled.
            if (null != statistics)
            {
                var statisticsScript = statistics.GetComponent<StatisticsScript>();
                statisticsScript.SetGlobalUIScale(Settings.globalScaling);
            }

            // GlobalScale holds the value after validation, not necessarily the one requested.
            GlobalScale = Settings.globalScaling;
        }

        private void CheckGlobalScaleValue()
        {
            // Uses exact float equality, so only the listed values pass.
            if (GlobalScalingValues.Any(v => v == Settings.globalScaling))
            {
                return;
            }

            Settings.globalScaling = 1;
        }
        
        private float GetUIScaleValue(int index)
        {
            return index >= GlobalScalingValues.Length ? 1 : GlobalScalingValues[index];
        }
    }
}
