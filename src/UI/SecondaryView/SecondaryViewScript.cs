/*
 * Moves the map page between the training pager and a separate secondary view canvas, driven by
 * the secondaryView setting and the pager's current page. When the setting is off, the map goes
 * back into the pager if the secondary view has children. When it is on, work happens only on a
 * page change. On Map the map returns to the pager if absent; on Statistics or Video a placeholder
 * takes its pager slot and the map moves to the secondary view. Objects in the pager's mask (its
 * first child) are found by clone names, and MapController.SecondaryViewMode follows where the map
 * sits. Start disables the component, so Update runs only after something enables it.
 */
using Assets.Scripts.Settings;
using Assets.Scripts.Utils.Log;
using Assets.Scripts.Map;
using Assets.Scripts.Trainings.Controllers;
using UnityEngine;
using RectTransformExtension = UnityEngine.RectTransformExtension.RectTransformExtension;

namespace Assets.Scripts.UI.SecondaryView
{
    public class SecondaryViewScript : MonoBehaviourWithLog
    {
        /// <summary>
        /// Last page handled. NotSet makes the next Update with the setting on act regardless of
        /// the page.
        /// </summary>
        private TrainingPagerController.Page currentPage = TrainingPagerController.Page.NotSet;
        /// <summary>
        /// These exact instance names are what GetPlaceholder and MapAddedInPager match on.
        /// </summary>
        private const string PlaceholderGameObjectName = "PlaceholderPrefab(Clone)";
        private const string MapGameObjectName = "MapPage(Clone)";

        public SettingsController settingsController;

        public TrainingPagerController trainingPager;
        public RouteTrainingController routeTrainingController;
        public Canvas secondaryView;

        /// <summary>
        /// Cached map page. AddObjectToPager copies its layout and sibling index when no
        /// placeholder is in the pager.
        /// </summary>
        private GameObject mapObject;

        private void Start()
        {
            enabled = false;
        }

        private void Update()
        {
            if (!routeTrainingController.Initialized)
            {
                return;
            }
            GameObject placeholder;
            if (!settingsController.Settings.secondaryView)
            {
                if (secondaryView.transform.childCount > 0)
                {
                    GameObject map = trainingPager.GetMapPageGameObject();
                    routeTrainingController.GetComponentInChildren<MapController>().SecondaryViewMode = false;
                    // The map takes the placeholder's rect and sibling index before the
                    // placeholder is detached, so it returns to the same slot.
                    AddObjectToPager(map);

                    RemovePlaceholder();
                    // Resetting here makes a later re-enable of the setting apply the layout
                    // again.
                    currentPage = TrainingPagerController.Page.NotSet;
                }
                return;
            }

            TrainingPagerController.Page newPage = trainingPager.GetCurrentPage();
            if (newPage == currentPage)
            {
                return;
            }

            mapObject = trainingPager.GetMapPageGameObject();
            placeholder = trainingPager.GetPlaceholderGameObject();

            currentPage = newPage;

            routeTrainingController.SetMapActive(true);
            switch (currentPage)
            {
                case TrainingPagerController.Page.Map:
                    // If the map is already in the pager, showing the Map page needs no move.
                    if (!MapAddedInPager())
                    {
                        logger.Info("Showing map, add map to pager");
                        AddObjectToPager(mapObject);
                        routeTrainingController.GetComponentInChildren<MapController>().SecondaryViewMode = false;
                        RemovePlaceholder();
                    }

                    break;
                case TrainingPagerController.Page.Statistics:
                    logger.Info("Showing statistics, add map to secondary view");
                    // The placeholder is moved first: with none in the mask yet, it copies the
                    // map's rect and index. Only then does the map leave for the secondary view.
                    AddObjectToPager(placeholder);
                    AddObjectToSecondaryView(mapObject);
                    routeTrainingController.GetComponentInChildren<MapController>().SecondaryViewMode = true;
                    break;
                case TrainingPagerController.Page.Video:
                    logger.Info("Showing video, add map to secondary view");
                    AddObjectToPager(placeholder);
                    AddObjectToSecondaryView(mapObject);
                    routeTrainingController.GetComponentInChildren<MapController>().SecondaryViewMode = true;
                    break;
            }
        }

        /// <summary>
        /// Only detaches the placeholder from its parent; the object is not destroyed.
        /// </summary>
        private void RemovePlaceholder()
        {
            GameObject placeholder = GetPlaceholder();
            if (placeholder != null)
            {
                placeholder.transform.SetParent(null);
            }
        }

        /// <summary>
        /// Reparents the object and sizes it to the secondary view's width and height, at its
        /// position with zero rotation.
        /// </summary>
        private void AddObjectToSecondaryView(GameObject go)
        {
            go.transform.SetParent(secondaryView.transform);
            go.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, RectTransformExtension.GetWidth(secondaryView.GetComponent<RectTransform>()));
            go.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical,
                RectTransformExtension.GetHeight(secondaryView.GetComponent<RectTransform>()));

            go.GetComponent<RectTransform>().SetPositionAndRotation(secondaryView.transform.position, Quaternion.Euler(Vector3.zero));
        }

        private void AddObjectToPager(GameObject go)
        {
            GameObject placeholder = GetPlaceholder();
            RectTransform rt = go.GetComponent<RectTransform>();
            // Layout is copied from the placeholder when one is in the pager, otherwise from the
            // cached map. The same choice supplies the sibling index, so the object takes that
            // slot.
            SetValues(rt, placeholder == null ? mapObject.GetComponent<RectTransform>() : placeholder.GetComponent<RectTransform>());

            // The pager's first child is treated as the mask that holds the pages.
            Transform mask = trainingPager.pager.transform.GetChild(0).transform;
            rt.transform.SetParent(mask);
            rt.transform.SetSiblingIndex(placeholder == null ? mapObject.transform.GetSiblingIndex() : placeholder.transform.GetSiblingIndex());
        }

        /// <summary>
        /// Copies anchors, pivot, size and world position so the object exactly overlays the
        /// source.
        /// </summary>
        private void SetValues(RectTransform rt, RectTransform valuesSource)
        {
            rt.anchoredPosition = valuesSource.anchoredPosition;
            rt.anchorMin = valuesSource.anchorMin;
            rt.anchorMax = valuesSource.anchorMax;
            rt.pivot = valuesSource.pivot;
            rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, RectTransformExtension.GetWidth(valuesSource));
            rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, RectTransformExtension.GetHeight(valuesSource));
            rt.SetPositionAndRotation(valuesSource.position, Quaternion.Euler(Vector3.zero));
        }

        private bool MapAddedInPager()
        {
            Transform mask = trainingPager.pager.transform.GetChild(0).transform;
            for (int i = 0; i < mask.childCount; i++)
            {
                if (mask.GetChild(i).name == MapGameObjectName)
                {
                    return true;
                }
            }

            return false;
        }

        private GameObject GetPlaceholder()
        {
            Transform mask = trainingPager.pager.transform.GetChild(0).transform;
            for (int i = 0; i < mask.childCount; i++)
            {
                if (mask.GetChild(i).name == PlaceholderGameObjectName)
                {
                    return mask.GetChild(i).gameObject;
                }
            }

            return null;
        }

        /// <summary>
        /// Hides the secondary view and stops Update until the component is enabled again.
        /// </summary>
        public void Disable()
        {
            secondaryView.gameObject.SetActive(false);
            enabled = false;
        }
    }
}
