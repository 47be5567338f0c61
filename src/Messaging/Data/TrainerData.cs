using System;

namespace Assets.Scripts.Messaging.Data
{
    /// <summary>
    /// "set_slope": the slope the trainer of rider ID simulates, as a fraction (0.05 = 5%).
    /// </summary>
    [Serializable]
    public class SetSlopeData
    {
        public int ID;
        public float slope;
    }

    /// <summary>
    /// "set_power": a fixed trainer resistance in W for rider ID.
    /// </summary>
    [Serializable]
    public class SetPowerData
    {
        public int ID;
        public float power;
    }

    /// <summary>
    /// "set_gear": the gear index chosen by rider ID.
    /// </summary>
    [Serializable]
    public class SetGearData
    {
        public int ID;
        public int gear;
    }
}
