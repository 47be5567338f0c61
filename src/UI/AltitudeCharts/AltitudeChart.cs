/*
 * Draws a route's altitude profile as a one-pixel-high texture coloured by slope, then keeps rider
 * pins, split markers and the main rider's progress icon placed on top of it. Initialize must run
 * first: it fills the header texts from the route and builds the chart textures, and until a route
 * exists Update switches the component off. Each frame Update lays out the split markers, while
 * UpdateRiders, called from outside, moves pins through the base class and then the progress icon,
 * the grey overlay fill and the distance label. Every marker uses one mapping: x is distance over
 * route length, y is NormalizedAltitude, both multiplied by a rect size and the global UI scale.
 */
using Assets.Scripts.UI.AltitudeCharts;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.RectTransformExtension;

using System.Collections.Generic;

using Assets.Scripts.Utils.Formatters;
using Assets.Scripts.Utils.UI;

using Assets.Scripts.Settings;
using Assets.Scripts.Riders;
using Assets.Scripts.Routes;
using Assets.Scripts.Trainings.Controllers;

namespace Assets.Scripts.UI.AltitudeCharts
{
    public class AltitudeChart : BaseAltitudeChart
    {
        /// <summary>
        /// Shrinks x and y to 80% for phone layouts through PhoneScale, while z stays 1.
        /// </summary>
        private const float PhoneScaleValue = 0.8f;
        private static readonly Vector3 PhoneScale = new Vector3(PhoneScaleValue, PhoneScaleValue, 1f);
        public AltitudeChartRouteInfo routeInfo;
        public AltitudeChartRiderInfo mainRiderInfo;
        public Image overlay;
        public Canvas splitsCanvas;
        public GameObject splitPrefab;
        /// <summary>
        /// Kept in the same order as trainingController.Splits, because UpdateSplits pairs markers
        /// and splits by index.
        /// </summary>
        private List<GameObject> splitGameObjects = new List<GameObject>();

        /// <summary>
        /// Set from outside through SetMainRiderDragging; while true, UpdateProgressIcon leaves the
        /// icon and label where the drag put them.
        /// </summary>
        private bool mainRiderDragging;

        /// <summary>
        /// Stays false until GenerateSplits has built markers, so UpdateSplits uses it to build
        /// them lazily.
        /// </summary>
        public bool ContainsSplits
        {
            get
            {
                return splitGameObjects.Count > 0;
            }
        }

        private SettingsController settings;

        protected override void Start()
        {
            base.Start();
            chartImage.color = chartColor;
        }

        /// <summary>
        /// The chart image and the progress icon are shown and hidden together with the component.
        /// </summary>
        private void OnEnable()
        {
            chartImage.enabled = true;
            mainRiderInfo.ProgressIcon.enabled = true;
        }

        private void OnDisable()
        {
            chartImage.enabled = false;
            mainRiderInfo.ProgressIcon.enabled = false;
        }

        private void OnDestroy()
        {
            DestroySplits();
            DestroyPins();
        }

        public void Update()
        {
            // With no route or controller there is nothing to map, so the component turns itself
            // off; GenerateChart turns it back on during Initialize.
            if (route == null || trainingController == null)
            {
                enabled = false;
                return;
            }

            UpdateSplits();
        }

        public void Initialize(RouteTrainingController trainingController, SettingsController settingsController)
        {
            // The base call must come first, because it sets route, which every following line
            // reads.
            Initialize(trainingController);
            settings = settingsController;
            routeInfo.RouteName.text = route.title;

            // The formatters return a value part at index 0 and a units part at index 1, each
            // written to its own text.
            var routeLength = VTUnits.FormatDistanceParts(route.Length, settings.Settings.UnitSystem);
            routeInfo.RouteLength.text = routeLength[0];
            routeInfo.RouteLengthUnits.text = routeLength[1];

            var maxAltitude = VTUnits.FormatClimbParts(route.MaxAltitude, settings.Settings.UnitSystem);
            routeInfo.RouteMaxAltitudeText.text = maxAltitude[0];
            routeInfo.RouteMaxAltitudeUnits.text = maxAltitude[1];

            var minAltitude = VTUnits.FormatClimbParts(route.MinAltitude, settings.Settings.UnitSystem);
            routeInfo.RouteMinAltitudeText.text = minAltitude[0];
            routeInfo.RouteMinAltitudeUnits.text = minAltitude[1];

            GenerateChart();

            // Set last, so GenerateSplits, which checks this flag, never runs against a half-built
            // chart.
            Initialized = true;
        }

        private void GenerateChart()
        {
            // Re-enables Update, which may have switched itself off before a route was set.
            enabled = true;

            // One texel per screen column and a single row; Clamp stops sampling at either edge
            // from wrapping round to the other end.
            altitudeTexture = new Texture2D(Screen.width, 1, TextureFormat.RGBA32, true, true)
            {
                wrapMode = TextureWrapMode.Clamp
            };
            // White copy with the same altitude alpha, used as the progress overlay.
            var grey = new Texture2D(Screen.width, 1, TextureFormat.RGBA32, true, true)
            {
                wrapMode = TextureWrapMode.Clamp
            };

            float distance, altitude, slope;
            Color color;
            // Dividing by width - 1 puts the last column exactly at the route's end: width 1001
            // and length 10000 give 10 per column, so column 1000 reads distance 10000.
            var distancePerPixel = route.Length / (altitudeTexture.width - 1);
            for (var i = 0; i < altitudeTexture.width; i++)
            {
                distance = i * distancePerPixel;
                altitude = route.GetAltitude(distance);
                slope = route.GetSlope(distance);

                // The slope picks a gradient position: 0 gives (0 + 1) / 2 = 0.5, 0.2 gives 1 and
                // -0.2 gives 0, and anything steeper is clamped to an end.
                color = chartColorGradient
                    .GetPixelBilinear(Mathf.Clamp01((slope * 5 + 1) / 2), 0);

                color.a = NormalizedAltitude(altitude);
                altitudeTexture.SetPixel(i, 0, color);

                color = Color.white;
                color.a = NormalizedAltitude(altitude);
                grey.SetPixel(i, 0, color);
            }

            // Apply uploads the SetPixel writes; without it the sprites would not show the new
            // pixels.
            altitudeTexture.Apply();
            grey.Apply();

            chartImage.sprite = Sprite.Create(
                altitudeTexture,
                new Rect(0, 0, altitudeTexture.width, altitudeTexture.height),
                new Vector2(0.5f, 0.5f));

            overlay.sprite = Sprite.Create(
                grey,
                new Rect(0, 0, grey.width, grey.height),
                new Vector2(0.5f, 0.5f));
            // A horizontal fill at 0 hides the overlay; UpdateProgressIcon raises fillAmount to
            // the main rider's fraction of the route.
            overlay.type = Image.Type.Filled;
            overlay.fillMethod = Image.FillMethod.Horizontal;
            overlay.fillAmount = 0;
        }

        private void GenerateSplits()
        {
            // Before Initialize this returns quietly, and UpdateSplits calls it again next frame
            // because no markers exist yet.
            if (!Initialized)
            {
                return;
            }

            Routes.Splits.SplitResult[] splits = trainingController.Splits;
            if (splits == null || splits.Length == 0)
            {
                return;
            }

            // Old markers go first, so the list stays one-to-one with Splits.
            DestroySplits();

            foreach (Routes.Splits.SplitResult split in splits)
            {
                float normalizedx = (float)split.distance / route.Length;
                float normalizedy = NormalizedAltitude(route.GetAltitude((float)split.distance));

                GameObject splitObject = Instantiate(splitPrefab, Vector3.zero,
                    Quaternion.Euler(0, 0, 0), splitsCanvas.transform);

                Rect rect = splitsCanvas.transform.GetComponent<RectTransform>().rect;
                // For example, a canvas 800 wide, a split halfway along the route and a scale of 1
                // give x = 800 * 0.5 * 1 = 400.
                splitObject.transform.position = new Vector3(
                    rect.width * normalizedx * UIUtils.GetScale(settings.GlobalScale),
                    rect.height * normalizedy * UIUtils.GetScale(settings.GlobalScale));
                splitGameObjects.Add(splitObject);
            }
        }

        private void DestroySplits()
        {
            foreach (GameObject split in splitGameObjects)
            {
                Destroy(split);
            }

            splitGameObjects.Clear();
        }

        private void DestroyPins()
        {
            // Destroys every child of the riders canvas, hidden pins included.
            for (var i = 0; i < ridersCanvas.transform.childCount; i++)
            {
                Destroy(ridersCanvas.transform.GetChild(i).gameObject);
            }
        }

        private void UpdateSplits()
        {
            if (!ContainsSplits)
            {
                GenerateSplits();
            }

            // Repositioned every frame from the current rect and scale, so markers follow size or
            // scale changes.
            for (var i = 0; i < splitGameObjects.Count; i++)
            {
                // Index i of Splits matches marker i because GenerateSplits created the markers in
                // that order.
                float normalizedx = (float)trainingController.Splits[i].distance / route.Length;
                float normalizedy = NormalizedAltitude(route.GetAltitude((float)trainingController.Splits[i].distance));

                Rect rect = splitsCanvas.transform.GetComponent<RectTransform>().rect;

                splitGameObjects[i].transform.position = new Vector3(
                    rect.width * normalizedx * UIUtils.GetScale(settings.GlobalScale),
                    rect.height * normalizedy * UIUtils.GetScale(settings.GlobalScale));
            }
        }

        public void SetMainRiderDragging(bool dragging)
        {
            mainRiderDragging = dragging;
        }

        /// <summary>
        /// Centres the distance label on the progress icon but clamps its x so the label stays
        /// fully on screen. The margin is half the label width, with the label's own scale applied,
        /// times the global UI scale: width 100, local scale 0.8 and global scale 1 give 40, so an
        /// icon at x 10 puts the label at 40, and on a 1920-wide screen an icon at 1900 puts it at
        /// 1880.
        /// </summary>
        public void AdjustDistanceWrapperPosition()
        {
            float scale = mainRiderInfo.DistanceWrapper.rectTransform.localScale.x;
            float wrapperWidth = mainRiderInfo.DistanceWrapper.rectTransform.GetWidth() * scale;

            if (mainRiderInfo.ProgressIcon.transform.position.x < wrapperWidth / 2 * UIUtils
                .GetScale(settings.GlobalScale))
            {
                Vector3 v = mainRiderInfo.DistanceWrapper.transform.position;
                v.x = wrapperWidth / 2 * UIUtils.GetScale(settings.GlobalScale);
                mainRiderInfo.DistanceWrapper.transform.position = v;
            }
            else if (mainRiderInfo.ProgressIcon.transform.position.x > Screen.width -
                     wrapperWidth / 2 * UIUtils.GetScale(settings.GlobalScale))
            {
                Vector3 v = mainRiderInfo.DistanceWrapper.transform.position;
                v.x = Screen.width - (wrapperWidth / 2 * UIUtils.GetScale(settings.GlobalScale));
                mainRiderInfo.DistanceWrapper.transform.position = v;
            }
            else
            {
                Vector3 v = mainRiderInfo.DistanceWrapper.transform.position;
                v.x = mainRiderInfo.ProgressIcon.transform.position.x;
                mainRiderInfo.DistanceWrapper.transform.position = v;
            }
        }

        /// <summary>
        /// This chart keeps every rider.
        /// </summary>
        protected override Dictionary<int, IRouteRider> FilterRiders(
            Dictionary<int, IRouteRider> riders,
            int followedRiderId)
        {
            return riders;
        }

        protected override void PositionRider(int id, float distance)
        {
            GameObject pin = riderPins[id];

            float normalizedx = distance / route.Length;
            float normalizedy = NormalizedAltitude(route.GetAltitude(distance));

            // Pins use the chart image's rect, while split markers use the splits canvas rect.
            Rect rect = chartImage.rectTransform.rect;

            pin.transform.position = new Vector3(
                rect.width * normalizedx * UIUtils.GetScale(settings.GlobalScale),
                rect.height * normalizedy * UIUtils.GetScale(settings.GlobalScale));
        }

        protected override GameObject CreatePinInstance(int id, float distance, bool draggable = false)
        {
            // place in center and set at the right position after are frames, to reduce artifacts
            GameObject pin = Instantiate(riderPrefab, ridersCanvas.transform);

            if (draggable)
            {
                pin.tag = "Dragable";
            }

            // The base class finds hidden pins again through this Id.
            pin.GetComponent<RiderPinScript>().Id = id;

            // Only pins created after SetPhoneSize get the phone scale here.
            if (phoneSize)
            {
                pin.GetComponent<RectTransform>().localScale = PhoneScale;
            }

            return pin;
        }

        public override void UpdateRiders()
        {
            // Pins are updated first, then the main rider's icon.
            base.UpdateRiders();
            UpdateProgressIcon();
        }

        private void UpdateProgressIcon()
        {
            RouteRealRider mainRider = trainingController.MainRider;

            if (mainRider == null)
            {
                return;
            }

            // While the icon is dragged, its position, label and overlay fill are left alone.
            if (mainRiderDragging)
            {
                return;
            }

            float distance = mainRider.RouteDistance;
            float normalizedx = distance / route.Length;
            float normalizedy = NormalizedAltitude(route.GetAltitude(distance));

            Rect rect = chartImage.rectTransform.rect;

            string[] distanceText = VTUnits.FormatDistanceParts(distance, settings.Settings.UnitSystem);
            mainRiderInfo.CurrentDistance.text = distanceText[0];
            mainRiderInfo.DistanceUnits.text = distanceText[1];

            mainRiderInfo.ProgressIcon.rectTransform.position = new Vector3(
                rect.width * normalizedx * UIUtils.GetScale(settings.GlobalScale),
                rect.height * normalizedy * UIUtils.GetScale(settings.GlobalScale));
            mainRiderInfo.ProgressIcon.color = mainRider.Color;

            // The overlay shows the share of the route ridden: 2500 of 10000 gives a quarter.
            overlay.fillAmount = normalizedx;

            // Must run after the icon moves, because it reads the icon's new position.
            AdjustDistanceWrapperPosition();
        }

        /// <summary>
        /// Maps MinAltitude..MaxAltitude onto 0.25..1, so the lowest point keeps some height. A
        /// flat route, with zero range, gives 0.25. With min 100, max 300 and altitude 200 the
        /// result is 0.25 + 0.75 * 0.5 = 0.625. Values outside the range are not clamped.
        /// </summary>
        private float NormalizedAltitude(float altitude)
        {
            float minAlt = route.MinAltitude;
            float altitudeRange = route.MaxAltitude - minAlt;
            float normalizedAlt = altitudeRange != 0 ? (altitude - minAlt) / altitudeRange : 0;
            return 0.25f + 0.75f * normalizedAlt;
        }

        public override void SetPhoneSize()
        {
            Vector2 pos;

            var chartTransform = GetComponent<RectTransform>();
            if (chartTransform == null)
            {
                return;
            }
            // Set only when a RectTransform exists; CreatePinInstance reads it for pins made
            // later.
            phoneSize = true;
            // The chart is set to a height of 40 with a sizeDelta x of 0.
            chartTransform.sizeDelta = new Vector2(0, 40);

            routeInfo.RouteLength.GetComponent<RectTransform>().localScale = PhoneScale;
            routeInfo.RouteName.enabled = false;

            pos = routeInfo.AltitudeInfoDelimiter.GetComponent<RectTransform>().anchoredPosition;
            pos.y = 6;
            routeInfo.AltitudeInfoDelimiter.GetComponent<RectTransform>().anchoredPosition = pos;
            routeInfo.AltitudeInfoDelimiter.GetComponent<RectTransform>().localScale = PhoneScale;

            mainRiderInfo.ProgressIcon.GetComponent<RectTransform>().localScale = PhoneScale;

            mainRiderInfo.DistanceWrapper.GetComponent<RectTransform>().localScale = PhoneScale;
        }
    }
}
