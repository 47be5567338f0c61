/*
 * Builds and tears down the pages of a horizontal scroll-snap pager for a route training session,
 * and maps between pager screen positions and the Page enum. CreatePages adds an optional video
 * page, then the map and statistics pages, each through AddPage. Each page's index is recorded as
 * PageCount - 1 right after it is appended. GetCurrentPage, GoToPage and the page-change callbacks
 * compare those stored indices against pager.CurrentPage and switch video and statistics activity
 * on the training controller. Start must run before CreatePages because it fetches the pager, and
 * DestroyPages resets every index to -1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Settings;
using Assets.Scripts.Trainings.Controllers;
using Assets.Scripts.Utils.Log;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

namespace Assets.Scripts.UI
{
    public class TrainingPagerController: MonoBehaviourWithLog
    {
        /// <summary>
        /// The numeric values are what GoToPage receives as an int; NotSet shares the -1 sentinel
        /// used for pages that were not created.
        /// </summary>
        public enum Page
        {
            NotSet = -1,
            Video = 0,
            Map = 1,
            Statistics = 2,
        }

        public RouteTrainingController trainingController;
        public SettingsController settingsController;
        public GameObject videoPagePrefab;
        public GameObject mapPagePrefab;
        public GameObject statisticsPagePrefab;
        public GameObject placeholderPrefab;
        [HideInInspector]
        public Image videoPage;
        [HideInInspector]
        public Image mapPage;
        [HideInInspector]
        public RawImage mapRawImage;
        [HideInInspector]
        public HorizontalScrollSnap pager;

        /// <summary>
        /// Counts every slot of ChildObjects, null or not, so it equals the position just filled by
        /// AddPage; NextPage counts only non-null entries instead.
        /// </summary>
        public int PageCount => pager.ChildObjects.Length;

        /// <summary>
        /// Screen index of each page inside the pager, or -1 while that page does not exist.
        /// </summary>
        private int videoPageIndex = -1;
        private int mapPageIndex = -1;
        private int statisticsPageIndex = -1;

        private GameObject mapPageGameObject;
        private GameObject statisticsPageGameObject;
        private GameObject placeholderGameObject;

        private void Start()
        {
            pager = gameObject.GetComponent<HorizontalScrollSnap>();
            // The placeholder is created once here and handed out by GetPlaceholderGameObject; it
            // is never added to the pager.
            placeholderGameObject = Instantiate(placeholderPrefab);
        }

        public void CreatePages()
        {
            logger.Info("Create pages");
            // With a video page the indices become video 0, map 1, statistics 2; without one, map
            // is 0 and statistics 1.
            if (trainingController.HasVideo)
            {
                AddVideoPage();
            }

            AddMapPage();
            // The map page starts visible with its raw image child hidden.
            mapPage.gameObject.SetActive(true);
            mapRawImage.gameObject.SetActive(false);
            AddStatisticsPage();
        }

        public void DestroyPages()
        {
            logger.Info("Destroy pages");
            // RemoveAllChildren returns the removed objects so they can be destroyed; ChildObjects
            // is reset separately because AddPage and RemovePage maintain that array by hand.
            pager.RemoveAllChildren(out var objects);
            foreach (var go in objects)
            {
                Destroy(go);
            }

            pager.ChildObjects = new GameObject[0];
            // Stale indices would otherwise match screens of the next CreatePages call.
            videoPageIndex = -1;
            mapPageIndex = -1;
            statisticsPageIndex = -1;
            videoPage = null;
            mapPage = null;
            mapRawImage = null;
        }

        public void GoToPage(int pageIndex)
        {
            // An int outside the enum, or a page that was never created, yields -1 from
            // GetScreenIndex, and the call then does nothing.
            Page page = (Page)pageIndex;
            int screenIndex = GetScreenIndex(page);
            if (screenIndex > -1)
            {
                pager.GoToScreen(screenIndex);
            }
        }

        public Page GetCurrentPage()
        {
            if (pager.CurrentPage == videoPageIndex)
            {
                return Page.Video;
            }

            if (pager.CurrentPage == mapPageIndex)
            {
                return Page.Map;
            }

            if (pager.CurrentPage == statisticsPageIndex)
            {
                return Page.Statistics;
            }

            return Page.NotSet;
        }

        private int GetScreenIndex(Page page)
        {
            switch (page)
            {
                default:
                    return -1;
                case Page.Video:
                    return videoPageIndex;
                case Page.Map:
                    return mapPageIndex;
                case Page.Statistics:
                    return statisticsPageIndex;
            }
        }

        public void OnPageChangeStart()
        {
            logger.Info("OnPageChangeStart");
        }

        public void OnPageChanged()
        {
            logger.Info($"Page changed, current page = {pager.CurrentPage}");
            // The video stays active on the video and statistics pages, so only the map page
            // switches it off.
            trainingController.SetVideoActive(pager.CurrentPage == videoPageIndex || pager.CurrentPage == statisticsPageIndex);
            if (pager.CurrentPage == statisticsPageIndex)
            {
                // Statistics are only switched on here; switching them off waits for
                // OnPageChangeEnd, once the pager has settled on another page.
                trainingController.SetStatisticsActive(true);
            }
        }

        public void OnPageChangeEnd()
        {
            logger.Info("OnPageChangeEnd");
            if (pager.CurrentPage != statisticsPageIndex)
            {
                trainingController.SetStatisticsActive(false);
            }
        }

        public void NextPage(bool cyclic)
        {
            // On the last screen the pager wraps to screen 0 only when cyclic is true. For
            // example, with 3 pages and CurrentPage 2, 2 < 2 fails, so a cyclic call jumps to 0
            // and a non-cyclic call does nothing.
            int pageCount = pager.ChildObjects.Count(c => c != null);
            logger.Info($"NextPage, cyclic = {cyclic}, pageCount = {pageCount}, pager.CurrentPage = {pager.CurrentPage}");
            if (pager.CurrentPage < pageCount - 1)
            {
                pager.NextScreen();
            }
            else
            {
                if (cyclic)
                {
                    pager.GoToScreen(0);
                }
            }
        }

        public GameObject GetPlaceholderGameObject()
        {
            return placeholderGameObject;
        }

        public GameObject GetMapPageGameObject()
        {
            return mapPageGameObject;
        }

        public GameObject GetStatisticsPageGameObject()
        {
            return statisticsPageGameObject;
        }

        private void AddVideoPage()
        {
            GameObject videoPageGameObject = Instantiate(videoPagePrefab);
            AddPage(videoPageGameObject);
            // Read after AddPage so PageCount already includes the new page, making its index the
            // last slot.
            videoPageIndex = PageCount - 1;
            videoPage = videoPageGameObject.GetComponent<Image>();
        }

        private void AddMapPage()
        {
            mapPageGameObject = Instantiate(mapPagePrefab);
            AddPage(mapPageGameObject);
            mapPageIndex = PageCount - 1;
            mapPage = mapPageGameObject.GetComponent<Image>();
            // The map prefab needs a direct child named MapRawImage; without one Find returns null
            // and the next line throws.
            Transform rawImageTransform = mapPageGameObject.transform.Find("MapRawImage");
            mapRawImage = rawImageTransform.GetComponent<RawImage>();
        }

        private void AddStatisticsPage()
        {
            statisticsPageGameObject = Instantiate(statisticsPagePrefab);
            AddPage(statisticsPageGameObject);
            statisticsPageIndex = PageCount - 1;
        }

        public void RemoveStatisticsPage()
        {
            // A repeated call returns here, so removing the page twice is harmless.
            if (statisticsPageIndex == -1)
            {
                return;
            }

            // Statistics is always added last, so removing it leaves the video and map indices
            // valid.
            RemovePage(statisticsPageIndex);
            statisticsPageIndex = -1;
        }

        private void AddPage(GameObject page)
        {
            pager.AddChild(page);
            // ChildObjects grows by one and the new page goes into the last slot, keeping the
            // array aligned with the PageCount - 1 indices.
            Array.Resize(ref pager.ChildObjects, pager.ChildObjects.Length + 1);
            pager.ChildObjects[pager.ChildObjects.Length - 1] = page;
        }

        private void RemovePage(int index)
        {
            pager.RemoveChild(index, out var page);
            Destroy(page);
            // Removes the entry by copying into a list, dropping it, shrinking the array and
            // copying back. For example, [video, map, stats] with index 2 becomes [video, map].
            List<GameObject> children = new List<GameObject>(pager.ChildObjects);
            children.RemoveAt(index);
            Array.Resize(ref pager.ChildObjects, pager.ChildObjects.Length - 1);
            Array.Copy(children.ToArray(), pager.ChildObjects, pager.ChildObjects.Length);
        }
    }
}
