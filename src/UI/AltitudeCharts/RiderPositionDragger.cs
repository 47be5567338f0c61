using Assets.Scripts.Settings;
using Assets.Scripts.Trainings.Controllers;
using Assets.Scripts.Utils.Formatters;
using Assets.Scripts.Utils.UI;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Scripts.UI.AltitudeCharts
{
    /// <summary>
    /// Lets the main rider's marker on the altitude chart be dragged along the route: the marker, its
    /// distance and the progress fill follow the pointer, and the main rider moves there when the drag
    /// ends. The UI container disables it in race mode.
    /// </summary>
    public class RiderPositionDragger : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        /// <summary>
        /// How near the marker, in canvas units, a drag must start to take it.
        /// </summary>
        private const float GrabRadius = 30;

        private AltitudeChart chart;
        private RouteTrainingController trainingController;
        private SettingsController settings;
        private bool dragging;

        /// <summary>
        /// Binds the dragger to its chart, the training and the settings.
        /// </summary>
        public void Initialize(RouteTrainingController trainingController, SettingsController settingsController)
        {
            this.trainingController = trainingController;
            settings = settingsController;
            chart = GetComponent<AltitudeChart>();
        }

        /// <summary>
        /// Takes the marker when the drag starts on it.
        /// </summary>
        public void OnBeginDrag(PointerEventData eventData)
        {
            if (trainingController.MainRider == null)
            {
                return;
            }

            Vector3 marker = chart.mainRiderInfo.ProgressIcon.transform.position;
            float radius = GrabRadius * UIUtils.GetScale(settings.GlobalScale);
            dragging = Mathf.Abs(eventData.position.x - marker.x) <= radius
                       && Mathf.Abs(eventData.position.y - marker.y) <= radius;
            chart.SetMainRiderDragging(dragging);
        }

        /// <summary>
        /// Moves the marker along the chart and shows the distance under the pointer.
        /// </summary>
        public void OnDrag(PointerEventData eventData)
        {
            if (!dragging)
            {
                return;
            }

            float distance = DistanceAt(eventData.position.x);
            Route route = trainingController.Route;
            Vector3 position = chart.mainRiderInfo.ProgressIcon.transform.position;
            position.x = chart.chartImage.rectTransform.rect.width * distance / route.Length
                         * UIUtils.GetScale(settings.GlobalScale);
            chart.mainRiderInfo.ProgressIcon.transform.position = position;

            string[] text = VTUnits.FormatDistanceParts(distance, settings.Settings.UnitSystem);
            chart.mainRiderInfo.CurrentDistance.text = text[0];
            chart.mainRiderInfo.DistanceUnits.text = text[1];
            chart.overlay.fillAmount = distance / route.Length;
            chart.AdjustDistanceWrapperPosition();
        }

        /// <summary>
        /// Moves the main rider to the distance under the pointer and gives the marker back to the chart.
        /// </summary>
        public void OnEndDrag(PointerEventData eventData)
        {
            if (!dragging)
            {
                return;
            }

            OnDrag(eventData);
            trainingController.MainRider.RouteDistance = DistanceAt(eventData.position.x);
            dragging = false;
            chart.SetMainRiderDragging(false);
        }

        /// <summary>
        /// The route distance at a screen x on the chart, which spans the route from x 0.
        /// </summary>
        private float DistanceAt(float x)
        {
            float width = chart.chartImage.rectTransform.rect.width * UIUtils.GetScale(settings.GlobalScale);
            return Mathf.Clamp01(x / width) * trainingController.Route.Length;
        }
    }
}
