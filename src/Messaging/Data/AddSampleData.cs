using System;

namespace Assets.Scripts.Messaging.Data
{
    /// <summary>
    /// "add_sample": a sensor reading of the rider with user ID, taken now.
    /// </summary>
    [Serializable]
    public class AddSampleData
    {
        public int ID;
        /// <summary>
        /// A SampleType.
        /// </summary>
        public int type;
        public double value;
    }
}
