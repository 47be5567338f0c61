using System;
using Assets.Scripts.Utils.Units;

namespace Assets.Scripts.Messaging.Data
{
    public enum CameraDistance { Near, Far, Me }

    public enum GraphicsQualityLevel { Low, Medium, High }

    /// <summary>
    /// "set_environment": the user's settings, sent both ways.
    /// </summary>
    [Serializable]
    public class EnvironmentData
    {
        /// <summary>
        /// A GraphicsQualityLevel: 0, 1 or 2.
        /// </summary>
        public int graphicsQualityLevel = (int)GraphicsQualityLevel.High;
        public int mapType;
        /// <summary>
        /// A CameraDistance.
        /// </summary>
        public int cameraDistance;
        /// <summary>
        /// A UnitSystem.
        /// </summary>
        public int unitSystem;
        /// <summary>
        /// Power of the simulated trainer in W; negative means none, -2 hides the control.
        /// </summary>
        public int simulatorPower = -2;
        public float mapCameraDistance = 100;
        public float mapCameraAngle = 45;
        /// <summary>
        /// One of SettingsController.GlobalScalingValues.
        /// </summary>
        public float globalScaling = 1;
        public bool mapTerrain;
        public bool videoSmooth;
        public bool autoPause = true;
        public bool altitudeDetail;
        public bool coolDown;
        public bool warmUp;
        public bool autoLoop;
        public bool secondaryView;
        /// <summary>
        /// Address of the avatar service: a user's avatar is at this address followed by the user's ID.
        /// </summary>
        public string avatarBaseUrl;

        public CameraDistance CameraDistance { get { return (CameraDistance)cameraDistance; } }
        public UnitSystem UnitSystem { get { return (UnitSystem)unitSystem; } }
    }
}
