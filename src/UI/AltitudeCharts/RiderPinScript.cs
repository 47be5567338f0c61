using UnityEngine;

namespace Assets.Scripts.UI.AltitudeCharts
{
    /// <summary>
    /// Marks a chart pin with the ID of the rider it shows.
    /// </summary>
    public class RiderPinScript : MonoBehaviour
    {
        /// <summary>
        /// ID of the rider the pin belongs to.
        /// </summary>
        public int Id;
    }
}
