using System.Collections.Generic;
using Assets.Scripts.Riders;
using Assets.Scripts.Settings;
using Assets.Scripts.Trainings.Controllers;
using UnityEngine;

namespace Assets.Scripts.UI.AltitudeCharts
{
    // Plain until the altitude chart issue fills it: it draws no detail chart and shows no riders yet.
    /// <summary>
    /// Close-up altitude chart around the main rider.
    /// </summary>
    public class DetailAltitudeChart : BaseAltitudeChart
    {
        /// <summary>
        /// Binds the chart to the training's route.
        /// </summary>
        public void Initialize(RouteTrainingController trainingController, SettingsController settingsController)
        {
            Initialize(trainingController);
            Initialized = true;
        }

        /// <summary>
        /// Marks the chart as shown on a phone.
        /// </summary>
        public override void SetPhoneSize()
        {
            phoneSize = true;
        }

        protected override Dictionary<int, IRouteRider> FilterRiders(Dictionary<int, IRouteRider> riders, int followedRiderId)
        {
            return new Dictionary<int, IRouteRider>();
        }

        protected override void PositionRider(int id, float distance)
        {
        }

        protected override GameObject CreatePinInstance(int id, float distance, bool dragable = false)
        {
            GameObject pin = Instantiate(riderPrefab, ridersCanvas.transform);
            pin.GetComponent<RiderPinScript>().Id = id;
            return pin;
        }
    }
}
