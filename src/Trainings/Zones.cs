using System;
using System.Collections.Generic;

namespace Assets.Scripts.Trainings
{
    /// <summary>
    /// Training zones of one quantity (power in W or heart rate in bpm), as the companion app sends
    /// them, e.g. {"bounds":[0,110,150,180,210,240,300]}, plus the seconds spent in each zone.
    /// </summary>
    [Serializable]
    public class Zones
    {
        /// <summary>
        /// Lower bound of each zone, ascending; values under the first bound count in the first zone.
        /// </summary>
        public List<double> bounds = new List<double>();
        /// <summary>
        /// Running seconds spent in each zone.
        /// </summary>
        public List<double> times = new List<double>();

        /// <summary>
        /// Index of the zone of the value; -1 when no zones are set.
        /// </summary>
        public int Zone(double value)
        {
            int zone = bounds.Count - 1;
            while (zone > 0 && value < bounds[zone])
            {
                zone--;
            }
            return zone;
        }

        public void AddTimeToZone(int zone, double seconds)
        {
            if (zone < 0)
            {
                return;
            }
            while (times.Count <= zone)
            {
                times.Add(0);
            }
            times[zone] += seconds;
        }

        /// <summary>
        /// Display text of the value's zone, e.g. "Z3"; empty when no zones are set.
        /// </summary>
        public string FormatVT(double value)
        {
            int zone = Zone(value);
            return zone < 0 ? "" : "Z" + (zone + 1);
        }
    }
}
