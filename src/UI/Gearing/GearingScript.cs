/*
 * Shows the main rider's gear as a bar: a mask whose width grows with the gear index, divider
 * markers between gears, and plus and minus buttons. Update watches the route controller's
 * MainRider and rebuilds the markers and mask when that rider changes. Each button click moves
 * BikeGear within range, sends a set_gear message with the rider ID and gear, and resizes the
 * mask.
 */
using Assets.Scripts.Messaging;
using Assets.Scripts.Messaging.Data;
using Assets.Scripts.Riders;
using Assets.Scripts.Settings;
using Assets.Scripts.Trainings.Controllers;
using Assets.Scripts.Utils.Log;
using Assets.Scripts.Utils.UI;
using UnityEngine;
using UnityEngine.UI;


namespace Assets.Scripts.UI.Gearing
{
    public class GearingScript : MonoBehaviourWithLog
    {
        // Control widths
        const float HorizontalControlWidth = 198;
        const float VerticalControlWidth = 160;

        public RouteTrainingController routeTrainingController;
        public MessagingController messagingController;
        public Image mask;
        public GameObject markerPrefab;
        public Canvas markersCanvas;
        public Button buttonPlus;
        public Button buttonMinus;

        public bool horizontal;
        public SettingsController settings;

        /// <summary>
        /// Marker instances for the current rider; they are destroyed and cleared before each
        /// rebuild and on destroy.
        /// </summary>
        private System.Collections.Generic.List<GameObject> markerGameObjects = new System.Collections.Generic.List<GameObject>();
        private RouteRealRider mainRider;
        float gearWidth;
        /// <summary>
        /// Reset to false whenever MainRider changes, so the next Update recomputes gear width and
        /// markers for the new rider.
        /// </summary>
        bool initialized;

        /// <summary>
        /// Splits the control length evenly across gears, e.g. 198 / 11 gears = 18 per gear
        /// horizontally. The mask and markers both depend on gearWidth, so it is set first.
        /// </summary>
        void Initialize()
        {
            if (initialized)
            {
                return;
            }

            // Calculate width of each gear
            if (horizontal)
                gearWidth = HorizontalControlWidth / mainRider.BikeGearCount;
            else
                gearWidth = VerticalControlWidth / mainRider.BikeGearCount;

            CreateMarkers();
            UpdateMask();
            initialized = true;
        }

        void OnDestroy()
        {
            logger.Info("Destroy");
            foreach (GameObject markerGameObject in markerGameObjects)
            {
                Destroy(markerGameObject);
            }
        }

        void Update()
        {
            // Until the controller has a main rider, nothing is built and the buttons are left as
            // they are.
            if (routeTrainingController.MainRider == null)
            {
                return;
            }

            if (mainRider != routeTrainingController.MainRider)
            {
                mainRider = routeTrainingController.MainRider;
                initialized = false;
            }

            if (!initialized)
            {
                Initialize();
            }

            // Gear indices run from 0 to BikeGearCount - 1 and each button disables at its end,
            // e.g. with 11 gears plus turns off at gear 10.
            buttonPlus.interactable = mainRider.BikeGear < mainRider.BikeGearCount - 1;
            buttonMinus.interactable = mainRider.BikeGear > 0;
        }

        public void ButtonPlusClick()
        {
            if (mainRider.BikeGear < mainRider.BikeGearCount - 1)
            {
                mainRider.BikeGear++;
            }
            // The message and mask update still run when the gear was already at its limit and did
            // not change.
            logger.Info($"GearUp clicked, set gear index {mainRider.BikeGear}");
            SendSetGearMessage();
            UpdateMask();
        }

        public void ButtonMinusClick()
        {
            if (mainRider.BikeGear > 0)
            {
                mainRider.BikeGear--;
            }
            logger.Info($"GearDown clicked, set gear index {mainRider.BikeGear}");
            SendSetGearMessage();
            UpdateMask();
        }

        private void SendSetGearMessage()
        {
            logger.Info("Send gearing message");
            SetGearData gearData = new SetGearData
            {
                ID = mainRider.UserID,
                gear = mainRider.BikeGear
            };

            // The gear travels as the JSON of SetGearData under the set_gear message name.
            messagingController.Send("set_gear", JsonUtility.ToJson(gearData));
        }

        void CreateMarkers()
        {

            foreach (GameObject markerGameObject in markerGameObjects)
            {
                Destroy(markerGameObject);
            }

            markerGameObjects.Clear();

            logger.Info($"Creating {mainRider.BikeGearCount} gearing segments");
            // Markers sit on the boundaries between gears, so BikeGearCount - 1 are made. With 11
            // gears and gearWidth 18, they are offset 18, 36 … 180 from the canvas origin, times
            // the global UI scale, along the bar's axis.
            for (int i = 1; i < mainRider.BikeGearCount; i++)
            {
                if (horizontal)
                {
                    var marker = Instantiate(markerPrefab,
                        new Vector3(
                            (markersCanvas.transform.position.x + (i * gearWidth) * UIUtils.GetScale(settings.GlobalScale)),
                            markersCanvas.transform.position.y),
                        markersCanvas.transform.rotation,
                        markersCanvas.transform);

                    markerGameObjects.Add(marker);
                }
                else
                {
                    var marker = Instantiate(markerPrefab,
                        new Vector3(
                            markersCanvas.transform.position.x,
                            (markersCanvas.transform.position.y + (i * gearWidth) * UIUtils.GetScale(settings.GlobalScale))),
                        markersCanvas.transform.rotation,
                        markersCanvas.transform);

                    markerGameObjects.Add(marker);
                }
            }
        }

        void UpdateMask()
        {
            // The width covers gears 0 through the current one, e.g. with 11 horizontal gears,
            // gear 0 gives 18 and gear 10 gives 198. The height is kept.
            mask.rectTransform.sizeDelta = new Vector2((mainRider.BikeGear + 1) * gearWidth, mask.rectTransform.sizeDelta.y);
        }
    }
}
