/*
 * Shared base for altitude charts that keeps one pin per shown rider under a riders canvas and
 * leaves drawing to subclasses. Initialize stores the controller and its route. UpdateRiders
 * copies all riders, lets FilterRiders narrow them, and hides pins whose riders are gone. For each
 * remaining rider it reuses, reactivates or creates a pin before PositionRider places it. Pins are
 * hidden rather than destroyed and are matched back to riders through RiderPinScript.Id.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

using Assets.Scripts.Riders;
using Assets.Scripts.Trainings.Controllers;
using Assets.Scripts.Utils.UI;

namespace Assets.Scripts.UI.AltitudeCharts
{
    public abstract class BaseAltitudeChart : PhoneSizeScalingScript
    {
        public Image chartImage;
        public Texture2D chartColorGradient;

        public Color chartColor = Color.white;

        public GameObject riderPrefab;
        public Canvas ridersCanvas;

        protected Texture2D altitudeTexture;

        protected RouteTrainingController trainingController;
        protected Route route;

        /// <summary>
        /// Maps a rider ID to its active pin; hidden pins leave this map but stay under
        /// ridersCanvas.
        /// </summary>
        protected Dictionary<int, GameObject> riderPins = new Dictionary<int, GameObject>();

        public bool Initialized { get; protected set; }

        protected void Initialize(RouteTrainingController trainingController)
        {
            this.trainingController = trainingController;
            route = trainingController.Route;
        }

        public virtual void UpdateRiders()
        {
            IRouteRider mainRider = trainingController.MainRider;
            if (mainRider == null)
            {
                return;
            }

            // Copying gives FilterRiders and the removal step a dictionary of their own instead of
            // the controller's.
            Dictionary<int, IRouteRider> riders = new Dictionary<int, IRouteRider>(trainingController.GetAllRiders(false));

            if (riders.Count > 0)
            {
                riders = FilterRiders(riders, mainRider.ID);

                CheckRemoveRiders(riders);

                foreach (int id in riders.Keys)
                {
                    IRouteRider rider = riders[id];
                    float distance = rider.RouteDistance;

                    // CheckShowPin runs only when no active pin is registered, and it registers a
                    // hidden pin again if it finds one.
                    if (riderPins.ContainsKey(rider.ID) || CheckShowPin(rider.ID))
                    {
                        // update existing pin
                        PositionRider(rider.ID, distance);
                    }
                    else if (id != mainRider.ID)
                    {
                        // Reached only for riders other than the main rider, so the main rider
                        // never gets a pin here; real riders get draggable pins.
                        GameObject pin = CreatePinInstance(rider.ID, distance, rider is RouteRealRider);
                        pin.GetComponent<Image>().color = rider.Color;
                        riderPins.Add(rider.ID, pin);
                        PositionRider(rider.ID, rider.RouteDistance);
                    }
                }
            }
            else
            {
                // With no riders every pin is hidden, to be reused when its rider returns.
                CheckRemoveRiders(riders);
            }
        }

        protected abstract Dictionary<int, IRouteRider> FilterRiders(
            Dictionary<int, IRouteRider> riders,
            int followedRiderId);

        protected void CheckRemoveRiders(Dictionary<int, IRouteRider> riders)
        {
            // Ids are collected first because removing from riderPins while enumerating its keys
            // would throw.
            List<int> removedIds = new List<int>();

            foreach (int id in riderPins.Keys)
            {
                if (!riders.ContainsKey(id))
                {
                    removedIds.Add(id);
                }
            }

            foreach (int id in removedIds)
            {
                riderPins.Remove(id);
                HidePin(id);
            }
        }

        private void HidePin(int riderId)
        {
            // for some reason Destroy(child.gameObject) destroys the game objects in the next
            // frame. And that messes things up
            for (int i = 0, length = ridersCanvas.transform.childCount; i < length; i++)
            {
                Transform child = ridersCanvas.transform.GetChild(i);
                // Every child of ridersCanvas must carry RiderPinScript, or this lookup has
                // nothing to read Id from.
                if (child.GetComponent<RiderPinScript>().Id == riderId)
                {
                    child.gameObject.SetActive(false);
                }
            }
        }

        private bool CheckShowPin(int riderId)
        {
            for (int i = 0, length = ridersCanvas.transform.childCount; i < length; i++)
            {
                Transform child = ridersCanvas.transform.GetChild(i);
                // Only inactive pins match, so a pin that is already visible is never registered
                // twice.
                if (child.GetComponent<RiderPinScript>().Id == riderId && !child.gameObject.activeInHierarchy)
                {
                    child.gameObject.SetActive(true);
                    riderPins.Add(riderId, child.gameObject);
                    return true;
                }
            }

            return false;
        }

        protected abstract void PositionRider(int id, float distance);

        protected abstract GameObject CreatePinInstance(int id, float distance, bool draggable = false);

    }
}
