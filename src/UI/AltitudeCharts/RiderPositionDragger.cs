using Assets.Scripts.Settings;
using Assets.Scripts.Trainings.Controllers;
using UnityEngine;

namespace Assets.Scripts.UI.AltitudeCharts
{
    // Plain until the altitude chart issue fills it: dragging a rider's pin along the chart.
    /// <summary>
    /// Lets the riders' pins on the altitude chart be dragged; disabled in race mode.
    /// </summary>
    public class RiderPositionDragger : MonoBehaviour
    {
        /// <summary>
        /// Binds the dragger to the training and its settings.
        /// </summary>
        public void Initialize(RouteTrainingController trainingController, SettingsController settingsController)
        {
        }
    }
}
