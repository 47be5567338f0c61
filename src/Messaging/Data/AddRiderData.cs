using System;
using Assets.Scripts.Trainings;

namespace Assets.Scripts.Messaging.Data
{
    /// <summary>
    /// "add_rider": a real rider of this device.
    /// </summary>
    [Serializable]
    public class AddRiderData
    {
        public int ID;
        public string name;
        public string country;
        public string avatarUrl;
        /// <summary>
        /// Where the activities of the warm-up, cool-down and main training are written.
        /// </summary>
        public string warmupFilePath;
        public string cooldownFilePath;
        public string mainTrainingFilePath;
        /// <summary>
        /// Rider and bike weights in kg, age in years, FTP in W.
        /// </summary>
        public double weight;
        public double age;
        public double bikeWeight;
        public double ftp;
        /// <summary>
        /// Start position on the route in metres.
        /// </summary>
        public double initialDistance;
        /// <summary>
        /// 0 male, 1 female.
        /// </summary>
        public int sex;
        public Zones powerZones;
        public Zones heartRateZones;
        public int bikeGearCount;
        public int bikeGear;
    }
}
