using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Riders;
using Assets.Scripts.Settings;
using Assets.Scripts.Trainings.Controllers;
using Assets.Scripts.Utils.UI;
using UnityEngine;

namespace Assets.Scripts.UI.AltitudeCharts
{
    /// <summary>
    /// Close-up altitude chart of the stretch around the main rider, coloured by slope like the overview
    /// chart, with the pins of the riders on that stretch. It moves along with the main rider.
    /// </summary>
    public class DetailAltitudeChart : BaseAltitudeChart
    {
        /// <summary>
        /// Metres shown behind and ahead of the main rider; near the route's ends the stretch keeps its
        /// length, and a shorter route is shown whole.
        /// </summary>
        private const float LengthBehind = 200;
        private const float LengthAhead = 800;

        /// <summary>
        /// Texels of the chart, one per column of the stretch.
        /// </summary>
        private const int Columns = 200;

        private const float PhoneScaleValue = 0.8f;

        private SettingsController settings;
        private float start;
        private float end;
        private float minAltitude;
        private float maxAltitude;

        /// <summary>
        /// Binds the chart to the training's route and draws the stretch at the route's start.
        /// </summary>
        public void Initialize(RouteTrainingController trainingController, SettingsController settingsController)
        {
            Initialize(trainingController);
            settings = settingsController;
            altitudeTexture = new Texture2D(Columns, 1, TextureFormat.RGBA32, true, true)
            {
                wrapMode = TextureWrapMode.Clamp
            };
            chartImage.sprite = Sprite.Create(altitudeTexture, new Rect(0, 0, Columns, 1), new Vector2(0.5f, 0.5f));
            chartImage.color = chartColor;
            DrawStretch(0);
            Initialized = true;
        }

        /// <summary>
        /// Moves the stretch to the main rider, then places the riders' pins on it.
        /// </summary>
        public override void UpdateRiders()
        {
            if (trainingController.MainRider == null)
            {
                return;
            }

            DrawStretch(trainingController.MainRider.RouteDistance);
            base.UpdateRiders();
        }

        /// <summary>
        /// Draws the profile of the stretch around distance: the slope picks the gradient's colour as on
        /// the overview chart, and the alpha carries the height within the stretch.
        /// </summary>
        private void DrawStretch(float distance)
        {
            float length = Mathf.Min(LengthBehind + LengthAhead, route.Length);
            start = Mathf.Clamp(distance - LengthBehind, 0, route.Length - length);
            end = start + length;

            float[] altitudes = Enumerable.Range(0, Columns).Select(i => route.GetAltitude(ColumnDistance(i))).ToArray();
            minAltitude = altitudes.Min();
            maxAltitude = altitudes.Max();

            for (int i = 0; i < Columns; i++)
            {
                Color color = chartColorGradient.GetPixelBilinear(
                    Mathf.Clamp01((route.GetSlope(ColumnDistance(i)) * 5 + 1) / 2), 0);
                color.a = NormalizedAltitude(altitudes[i]);
                altitudeTexture.SetPixel(i, 0, color);
            }
            altitudeTexture.Apply();
        }

        private float ColumnDistance(int column)
        {
            return start + column * (end - start) / (Columns - 1);
        }

        /// <summary>
        /// Maps altitude to 0.25..1 between the stretch's lowest and highest point, as the overview
        /// chart does for the whole route.
        /// </summary>
        private float NormalizedAltitude(float altitude)
        {
            float range = maxAltitude - minAltitude;
            return 0.25f + 0.75f * (range != 0 ? (altitude - minAltitude) / range : 0);
        }

        /// <summary>
        /// This chart shows the riders on its stretch.
        /// </summary>
        protected override Dictionary<int, IRouteRider> FilterRiders(Dictionary<int, IRouteRider> riders, int followedRiderId)
        {
            return riders.Where(r => r.Value.RouteDistance >= start && r.Value.RouteDistance <= end)
                .ToDictionary(r => r.Key, r => r.Value);
        }

        /// <summary>
        /// Places the pin over the profile at the rider's distance, from the chart's lower left corner.
        /// </summary>
        protected override void PositionRider(int id, float distance)
        {
            Rect rect = chartImage.rectTransform.rect;
            float scale = UIUtils.GetScale(settings.GlobalScale);
            float normalizedx = (distance - start) / (end - start);
            float normalizedy = NormalizedAltitude(route.GetAltitude(distance));

            riderPins[id].transform.position = chartImage.transform.position + new Vector3(
                (rect.x + rect.width * normalizedx) * scale,
                (rect.y + rect.height * normalizedy) * scale);
        }

        protected override GameObject CreatePinInstance(int id, float distance, bool draggable = false)
        {
            GameObject pin = Instantiate(riderPrefab, ridersCanvas.transform);
            pin.GetComponent<RiderPinScript>().Id = id;
            if (phoneSize)
            {
                pin.GetComponent<RectTransform>().localScale = new Vector3(PhoneScaleValue, PhoneScaleValue, 1f);
            }
            return pin;
        }
    }
}
