using System;
using System.Globalization;
using Assets.Scripts.Maths;
using Assets.Scripts.Messaging.Data;
using Assets.Scripts.Riders;
using Assets.Scripts.Routes;
using Assets.Scripts.Trainings.Controllers;
using Assets.Scripts.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Map
{
    /// <summary>
    /// The map view of the route, made by the route training controller from its map prefab. Its
    /// camera follows the main rider's location from the settings' map camera distance and angle, with
    /// the settings' map type and terrain;
    /// the map page's image shows the view, and its "MapText" tells what the view shows.
    /// </summary>
    public class MapController : MonoBehaviour
    {
        private const double MetresPerDegree = 111319.49;

        /// <summary>
        /// The settings' map types by EnvironmentData.mapType, named as its dropdown offers them.
        /// </summary>
        private static readonly string[] MapTypes = { "Map", "Satellite" };

        /// <summary>
        /// The map camera, in metres east (x), up (y) and north (z) of the route's start.
        /// </summary>
        public Transform mapCamera;

        private RouteTrainingController trainingController;
        private RawImage mapImage;
        private Text mapText;

        /// <summary>
        /// True while the map's object is shown.
        /// </summary>
        public bool IsActive { get { return gameObject.activeSelf; } }

        /// <summary>
        /// True while the map is shown as the secondary view, so it is seen whatever page the pager
        /// shows.
        /// </summary>
        public bool SecondaryViewMode { get; set; }

        /// <summary>
        /// Binds the map to the training's route and to the map page's image.
        /// </summary>
        public void Initialize(RouteTrainingController trainingController)
        {
            this.trainingController = trainingController;
            mapImage = trainingController.trainingPagerController.mapRawImage;
            mapText = mapImage.transform.Find("MapText").GetComponent<Text>();
        }

        /// <summary>
        /// Shows or hides the map, and its view on the map page.
        /// </summary>
        public void SetActive(bool active)
        {
            gameObject.SetActive(active);
            mapImage.gameObject.SetActive(active);
        }

        private void LateUpdate()
        {
            RouteRealRider rider = trainingController.MainRider;
            if (rider == null)
            {
                return;
            }

            Route route = trainingController.Route;
            EnvironmentData settings = trainingController.settingsController.Settings;
            route.GetLocation(rider.RouteDistance, out double latitude, out double longitude);
            float bearing = (float)GeoMath.ToBearing360(route.GetBearingSmooth(rider.RouteDistance));
            RoutePoint start = route.Points[0];
            Vector3 location = new Vector3(
                (float)((longitude - start.longitude) * MetresPerDegree * Math.Cos(start.latitude * Math.PI / 180)),
                0,
                (float)((latitude - start.latitude) * MetresPerDegree));

            // Looks down at the rider along the route's bearing, from the camera distance away.
            Quaternion rotation = Quaternion.Euler(settings.mapCameraAngle, bearing, 0);
            mapCamera.SetPositionAndRotation(location - rotation * new Vector3(0, 0, 1) * settings.mapCameraDistance, rotation);

            mapText.enabled = SecondaryViewMode
                || trainingController.trainingPagerController.GetCurrentPage() == TrainingPagerController.Page.Map;
            // A map type without a name shows its number.
            string mapType = settings.mapType >= 0 && settings.mapType < MapTypes.Length ? MapTypes[settings.mapType] : settings.mapType.ToString(CultureInfo.InvariantCulture);
            mapText.text = string.Format(CultureInfo.InvariantCulture, "Map: {0:0.00000}, {1:0.00000}, heading {2:0}°, camera {3:0} m at {4:0}°, {5}, terrain {6}",
                latitude, longitude, bearing, settings.mapCameraDistance, settings.mapCameraAngle, mapType, settings.mapTerrain ? "on" : "off");
        }
    }
}
