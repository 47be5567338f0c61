using System;

namespace Assets.Scripts.Messaging.Data
{
    /// <summary>
    /// "add_virtual_rider": a recorded ride replayed on the route.
    /// </summary>
    [Serializable]
    public class AddVirtualRiderData
    {
        public int ID;
        public string name;
        public string country;
        public string avatarUrl;
        public double ftp;
        public int sex;
        public VirtualRiderSamples[] samples;
    }

    /// <summary>
    /// The recorded values of one SampleType, one per second of running time (NaN for invalid).
    /// </summary>
    [Serializable]
    public class VirtualRiderSamples
    {
        public int type;
        public float[] data;
    }
}
