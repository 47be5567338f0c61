using System;
using UnityEngine.UI;

namespace Assets.Scripts.UI.AltitudeCharts
{
    /// <summary>
    /// Route name, length and altitude range texts of the altitude chart, assigned in the inspector.
    /// </summary>
    [Serializable]
    public class AltitudeChartRouteInfo
    {
        public Text RouteName;
        public Text RouteLength;
        public Text RouteLengthUnits;
        public Text RouteMaxAltitudeText;
        public Text RouteMaxAltitudeUnits;
        public Text RouteMinAltitudeText;
        public Text RouteMinAltitudeUnits;
        public Image AltitudeInfoDelimiter;
    }
}
