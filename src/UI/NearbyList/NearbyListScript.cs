using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Network;
using Assets.Scripts.Riders;
using Assets.Scripts.Settings;
using Assets.Scripts.Trainings.Controllers;
using Assets.Scripts.Trainings.Samples;
using Assets.Scripts.Utils.Formatters;
using Assets.Scripts.Utils.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI.NearbyList
{
    public class NearbyListScript: PhoneSizeScalingScript, IGlobalScalingUIScript
    {
        /// <summary>
        /// Actual maximum of item limit, when displaying them on a phone
        /// </summary>
        private const int PhoneItemsLimit = 3;

        /// <summary>
        /// How often (in seconds) the list will be updated
        /// </summary>
        private const float ListUpdateInterval = 0.5f;

        // Opacity for color of items, 0 = transparent, 1 = fully visible
        // we are using 0 because transparent images, 
        // because on android images can with parent alpha(because of object layering) even when its alpha is set to 0
        // NOTE: only UI Images have this issue, not any other UI elements
        private const float DetailDarkItemOpacity = 0.25f;
        /// <summary>
        /// Row backgrounds alternate between these two alphas by list index, so odd rows get the
        /// dark alpha and even rows are fully transparent.
        /// </summary>
        private const float DetailLightItemOpacity = 0.0f;

        // Maximum number of riders in the list
        private const int DefaultItemLimit = 10;

        // Number of actually loaded (and rendered) items. We need to load some more than we need,
        // because items that will be removed are not immediatelly destroyed
        private const int AddedMiniItems = 3;

        /// <summary>
        /// Starts at the default of 10 and is lowered by SetGlobalUIScale; it only limits the list
        /// when not on a phone.
        /// </summary>
        private int DisplayItemLimit { get; set; } = DefaultItemLimit;

        private Dictionary<int, GameObject> displayedDetailViews = new Dictionary<int, GameObject>();

        public Image panelHeader;
        public Image panelFooter;
        public RouteTrainingController trainingController;
        public SettingsController settings;
        public GameObject nearbyRiderPrefab;
        public Canvas nearbyRidersCanvas;

        public void Destroy()
        {
            foreach (var key in displayedDetailViews.Keys)
            {
                Destroy(displayedDetailViews[key]);
            }
        }

        protected override void Start()
        {
            base.Start();

            //Invoke UpdateList() every ListUpdateInterval
            InvokeRepeating("UpdateList", 0, ListUpdateInterval);
        }

        /// <summary>
        /// Calling this method will update the list.
        /// </summary>
		private void UpdateList()
        {
            if (trainingController.MainRider == null) return;

            if (phoneSize || settings.GlobalScale > 1.1f)
            {
                // switching Nearby-list and Statistics from coroutine - NearbyListView is invisible when they should it shouldn't be
                // to prevent situation when user idle on statistics page (where should be invisible), so we
                // need to make NearbyListView invisible on this site
                if (trainingController.trainingPagerController.GetCurrentPage() == TrainingPagerController.Page
                        .Statistics)
                {
                    if (gameObject.activeInHierarchy) gameObject.SetActive(false);

                    return;
                }
            }

            if (!CheckVisibility()) return;
            UpdateDetailedList();
        }

        private void UpdateDetailedList()
        {
            // Collects every rider including the main rider, so the main rider competes for a slot
            // in the closest-first selection and always wins with a gap of zero.
            var ridersToUpdate = trainingController.GetAllRiders(false).Values.ToList();

            if (!phoneSize && ridersToUpdate.Count > DisplayItemLimit)
            {
                // if the rider count is more the we want to display, filter them
                // we take DisplayItemLimit riders closest to the main rider, ordered by their route distance
                ridersToUpdate = ridersToUpdate.OrderBy(r => Mathf.Abs(trainingController.MainRider.RouteDistance - r.RouteDistance))
                    .Take(DisplayItemLimit)
                    .OrderByDescending(r => r.RouteDistance)
                    .ToList();
            }
            else if (phoneSize && ridersToUpdate.Count > PhoneItemsLimit)
            {
                // we are using differtent selection of riders, because there is space for only 3 riders
                // so: we are choosing 3 riders: me and closest riders before and behind us
                ridersToUpdate = SelectRidersForPhone(ridersToUpdate);

                logger.Info($"select riders for phone, count = {ridersToUpdate.Count}");
            }

            // Views must be dropped before the loop, because a view is reused purely by rider ID
            // and a stale one would otherwise stay in the canvas.
            CheckRemoveRiders(displayedDetailViews, ridersToUpdate);

            foreach (var rider in ridersToUpdate)
            {
                GameObject nearbyRider = displayedDetailViews.ContainsKey(rider.ID) ?
                    displayedDetailViews[rider.ID] : Instantiate(nearbyRiderPrefab, nearbyRidersCanvas.transform);

                // check if has correct script attached
                var script = nearbyRider.GetComponent<NearbyRiderDetailItem>();

                // update distance
                script.RouteDistance = rider.RouteDistance;

                // update name
                script.RiderName.text = rider.Name;

                // update rider image color
                script.RiderImage.color = rider.Color;

                // default background color
                var backgroundColor = script.BackgroundImage.color;

                // if the rider is not me
                if (rider.ID != trainingController.MainRider.ID)
                {
                    // IndexOf follows the order of ridersToUpdate, not the final on-screen order
                    // set by SortItems, so the stripes can come out uneven after sorting.
                    backgroundColor.a = (ridersToUpdate.IndexOf(rider) % 2 == 1) ? DetailDarkItemOpacity : DetailLightItemOpacity;

                    SetDistanceDifference(script, rider.RouteDistance);
                    // SetAvatar returns early after the first attempt, so calling it every tick
                    // starts at most one download per view.
                    SetAvatar(script, rider.AvatarURL);
                }
                else
                {
                    // ignore alpha, because I am always on the top and I want to have blue I will use this:
                    backgroundColor = VTColor.Blue;

                    // setting color of rider image
                    script.RiderImage.color = rider.Color;
                    SetAvatar(script, rider.AvatarURL);
                    script.RiderDistanceDifference.gameObject.SetActive(false);
                    script.Units.gameObject.SetActive(false);
                    
                    // changing the back ground of riders image, because we have different color then indigo-white rider
                    nearbyRider.GetComponentInChildren<Image>().color = backgroundColor;
                }

                // For other riders only alpha changes, and the prefab's RGB is kept.
                script.BackgroundImage.color = backgroundColor;

                bool available;
                // Power as a percentage of FTP, for example 250 W at an FTP of 200 gives 125. When
                // FTP is zero this divides by zero, so the text check below guards the output
                // instead.
                float ftpPercentage =
                    (float)rider.GetCurrentValue(SampleType.Power, out available)
                    / rider.FTP
                    * 100f;

                script.RiderFTP.text = available && rider.FTP != 0f ? ftpPercentage.ToString("0") : "N/A";

                // Reused views are already stored; only new instances are registered under the
                // rider ID.
                if (!displayedDetailViews.ContainsKey(rider.ID))
                    displayedDetailViews.Add(rider.ID, nearbyRider);
            }

            //Sort items according to their distance to me
            SortItems();
        }

        /// <summary>
        /// Downloads the avatar.
        /// </summary>
        /// <param name="script">Script.</param>
        /// <param name="avatarUrl">Avatar URL.</param>
        private void SetAvatar(NearbyRiderDetailItem script, string avatarUrl)
        {
            // Runs once per view. A failed download is never retried, because only NotStarted
            // starts one.
            if (script.AvatarState != NearbyRiderDetailItem.AvatarDownloadState.NotStarted) return;

            script.AvatarState = NearbyRiderDetailItem.AvatarDownloadState.Loading;

            StartCoroutine(DownloadManager.LoadAvatarCoroutine(avatarUrl,
                (texture, error) =>
                {
                    // The callback may run after the view was destroyed; Avatar is null-checked,
                    // but the state write is not.
                    if (texture)
                    {
                        if (script.Avatar != null)
                        {
                            script.Avatar.gameObject.SetActive(true);
                            script.Avatar.sprite = Sprite.Create(texture,
                                new Rect(0, 0, texture.width, texture.height), Vector2.zero);
                        }


                        script.AvatarState = NearbyRiderDetailItem.AvatarDownloadState.Succeed;
                    }
                    else
                    {
                        if (script.Avatar != null)
                            script.Avatar.gameObject.SetActive(false);
                        script.AvatarState = NearbyRiderDetailItem.AvatarDownloadState.Failed;
                    }
                },
                (int)DownloadManager.AvatarSize.Small
            ));
        }

        /// <summary>
        /// Sets the distance difference between me and the rider
        /// </summary>
        /// <param name="script">Script attached to a prefab</param>
        /// <param name="riderDistance">Route distance of the rider</param>
        private void SetDistanceDifference(NearbyRiderItem script, double riderDistance)
        {
            // Positive means the rider is behind me and negative means ahead, since the rider's
            // distance is subtracted from mine.
            var distanceDifferenceParts =
                VTUnits.FormatDistanceParts(trainingController.MainRider.RouteDistance - riderDistance, settings.Settings.UnitSystem);

            if (script.RiderDistanceDifference != null)
                script.RiderDistanceDifference.text = distanceDifferenceParts[0];

            if (script.Units != null)
                script.Units.text = distanceDifferenceParts[1];
        }


        /// <summary>
        /// Sorts the items of the canvas in the aspect of the distance.
        /// </summary>
		private void SortItems()
        {
            // get components with IRiderItem interface as a list
            var items = nearbyRidersCanvas.GetComponentsInChildren<Transform>().ToList();
            // GetComponentsInChildren includes the canvas itself and nested parts, so only
            // transforms that carry an IRiderItem are kept.
            items.RemoveAll(c => c.GetComponent<IRiderItem>() == null);

            // sort it
            items = items.OrderByDescending(c => c.GetComponent<IRiderItem>().RouteDistance).ToList();

            // set sibling index to it
            for (int i = 0; i < items.Count; ++i)
                items[i].SetSiblingIndex(i);
        }

        /// <summary>
        /// Check if there are more than one actual riders.
        /// </summary>
        private bool CheckVisibility()
        {
            var visibility = trainingController.GetAllRiders(false).Count > 1;
            // Hides this object when the main rider is alone; UpdateList keeps running through
            // InvokeRepeating, so the list comes back once a second rider appears.
            gameObject.SetActive(visibility);

            return visibility;
        }

        /// <summary>
        /// Removes given riders.
        /// </summary>
        private void RemoveRiders(ref Dictionary<int, GameObject> ridersList)
        {
            if (ridersList.Count == 0) return;

            foreach (var key in new List<int>(ridersList.Keys))
            {
                logger.Info($"removing rider key {key}");
                Destroy(ridersList[key]);
                ridersList.Remove(key);
            }
        }

        /// <summary>
        /// Last displayed items has to be removed when there are less actual riders then we last time displayed
        /// </summary>
        /// <param name="objects"> currently displayed items</param>
        /// <param name="riders"> riders updated from server</param>
        private void CheckRemoveRiders(Dictionary<int, GameObject> objects, List<IRouteRider> riders)
        {
            // Without a main rider there is nothing to compare against, so the current views are
            // left as they are.
            if (trainingController.MainRider == null) return;

            // if we have displayed more objects then actual riders
            // so we need to remove some, when rider isn't found in objects and is not me.
            // it means rider left our location zone

            // riders, that left our location zone
            var toRemove = new List<int>();
            foreach (var key in objects.Keys)
            {
                // IDs come from the selection, which includes the main rider, so the main rider's
                // own row is never removed here.
                if (!riders.Any(r => r.ID == key))
                    toRemove.Add(key);
            }

            foreach (var key in toRemove)
            {
                Destroy(objects[key]);
                objects.Remove(key);
            }

        }

        private List<IRouteRider> SelectRidersForPhone(List<IRouteRider> riders)
        {
            var ridersToUpdate = new List<IRouteRider>();

            var refDistance  = trainingController.MainRider.RouteDistance;

            // Riders at exactly my distance count as in front. My own rider is excluded here and
            // added once at the end.
            var ridersFront = riders
                //at the front or as me riders
                .Where(r => r.RouteDistance >= refDistance && r.ID != trainingController.MainRider.ID)
                // sort from closest to the biggest
                .OrderBy(r => r.RouteDistance)
                // display only 2
                .Take(2).ToList();

            var ridersBack = riders
                //riders behind me
                .Where(r => r.RouteDistance < refDistance && r.ID != trainingController.MainRider.ID)
                // sort from closest to the farthest
                .OrderByDescending(r => r.RouteDistance)
                // display only 2
                .Take(2).ToList();

            // one of the groups is empty, take the other one
            if (ridersFront.Count == 0)
            {
                ridersToUpdate = ridersBack;
            }
            else if (ridersBack.Count == 0)
            {
                ridersToUpdate = ridersFront;
            }

            // both groups are not empty
            // compare closest rider from each group
            // take the one with lesser distance
            else if (Mathf.Abs(refDistance - ridersBack.First().RouteDistance) >
                     Mathf.Abs(refDistance - ridersFront.Last().RouteDistance) && ridersFront.Count == 2)
            {
                ridersToUpdate = ridersFront;
            }
            else if (Mathf.Abs(refDistance - ridersFront.First().RouteDistance) >
                     Mathf.Abs(refDistance - ridersBack.Last().RouteDistance) && ridersBack.Count == 2)
            {
                ridersToUpdate = ridersBack;
            }
            else // else, when we can take 1 from each group, so take closest rider from each group
            {
                // Reached only when both groups are non-empty, so First() cannot throw.
                ridersToUpdate = new List<IRouteRider>
                {
                    ridersFront.First(),
                    ridersBack.First()
                };
            }

            // add my rider as the most important
            ridersToUpdate.Add(trainingController.MainRider);

            return ridersToUpdate;
        }

        public override void SetPhoneSize()
        {
            phoneSize = true;

            // The header and footer are hidden on phone screens.
            panelHeader.gameObject.SetActive(!phoneSize);

            panelFooter.gameObject.SetActive(!phoneSize);
        }

        public void SetGlobalUIScale(float scale)
        {
            DisplayItemLimit = GetItemLimitFromScale(scale);
        }

        private int GetItemLimitFromScale(float scale)
        {
            // Exact float equality: only these literal values match, and any other scale falls
            // back to the default limit.
            switch (scale)
            {
                case 1f:
                    return DefaultItemLimit;
                case 1.1f:
                    return 9;
                case 1.2f:
                    return 8;
                case 1.3f:
                    return 7;
                case 1.4f:
                    return 6;
                case 1.5f:
                    return 5;
                default:
                    return DefaultItemLimit;
            }
        }
    }
}
