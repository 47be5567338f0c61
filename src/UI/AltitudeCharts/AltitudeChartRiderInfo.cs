using System;
using UnityEngine.UI;

namespace Assets.Scripts.UI.AltitudeCharts
{
    /// <summary>
    /// The main rider's progress icon and distance label on the altitude chart, assigned in the inspector.
    /// </summary>
    [Serializable]
    public class AltitudeChartRiderInfo
    {
        public Image ProgressIcon;
        public Image DistanceWrapper;
        public Text CurrentDistance;
        public Text DistanceUnits;
    }
}
