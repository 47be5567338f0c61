/*
 * A Unity base for finish-results dialogs that fills a results panel and reveals its canvas five
 * seconds after Start. Subclasses implement AddResults and GetResults. The shown subclasses use
 * ShouldInitializeResults to get the best time and to skip a repeat setup, GetUserResult to rank
 * the rider, CreateResult to instantiate rows under resultsCanvas, SetPanelHeight to size the
 * panel and SetUserResult to fill the separate user row. The AllResults setter keeps the list
 * sorted by time, so index 0 is the fastest for GetLeader and the best-time math. The dialogSet
 * flag blocks a second setup until Destroy clears it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Network;
using Assets.Scripts.Riders;
using Assets.Scripts.Routes.Splits;
using Assets.Scripts.Trainings.Controllers;
using Assets.Scripts.UI.Dialog;
using Assets.Scripts.UI.Splits;
using Assets.Scripts.Utils;
using Assets.Scripts.Utils.Formatters;
using Assets.Scripts.Utils.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI.Results
{
    public abstract class BaseResultsDialogScript : PartiallyModalDialogScript
    {
        /// <summary>
        /// These heights feed SetPanelHeight, for example 5 rows give 5 * 44 + 35 + 45 = 300.
        /// </summary>
        private const int ResultHeight = 44;
        private const int FooterHeight = 45;
        private const int HeaderHeight = 35;

        /// <summary>
        /// Stays null until a subclass assigns AllResults; once assigned it is sorted by ascending
        /// time.
        /// </summary>
        private List<UserSplitResult> allResults;
        /// <summary>
        /// These limits cap how many rows subclasses show: 5 on desktop and 3 on phones.
        /// </summary>
        protected const int MaxResults = 5;
        protected const int PhoneMaxResults = 3;

        public VerticalLayoutGroup layout;
        public Canvas resultsCanvas;
        public RectTransform panel;
        public Result result;
        public RouteTrainingController trainingController;
        public GameObject resultPrefab;

        /// <summary>
        /// Subclasses set this when the dialog is filled. ShouldInitializeResults refuses to run
        /// while it is true, and Destroy resets it.
        /// </summary>
        protected bool dialogSet;

        public abstract void AddResults(RealRider rider, double userFinishTime);
        protected abstract List<UserSplitResult> GetResults(UserSplitResult userResult);

        protected List<UserSplitResult> AllResults
        {
            get => allResults;
            // OrderBy needs a non-null value. The sort puts the fastest time at index 0, which
            // GetLeader and ShouldInitializeResults rely on.
            set => allResults = value.OrderBy(r => r.time).ToList();
        }

        protected virtual void Start()
        {
            // The reveal coroutine is started before the phone check, so it runs on every device.
            // Only phones get the wider spacing of 20.
            StartCoroutine("Show");
            if (!UIUtils.IsPhone)
            {
                return;
            }
            layout.spacing = 20;
        }

        /// <summary>
        /// Returns the fastest result because the list is kept sorted, or null when the list is
        /// empty. AllResults must already be assigned.
        /// </summary>
        protected UserSplitResult GetLeader()
        {
            return allResults.FirstOrDefault();
        }

        private IEnumerator Show()
        {
            // WaitForSeconds counts scaled game time, so the canvas on this object stays hidden
            // for five scaled seconds.
            yield return new WaitForSeconds(5);
            GetComponent<Canvas>().enabled = true;
        }

        protected void SetUserResult(Result view, UserSplitResult result, double bestTime)
        {
            // A positive position gets a trailing ".", and zero or a negative one shows its
            // absolute value with "+". For example, 3 becomes "3." and -5 becomes "5+".
            view.userRank.text = $"{Mathf.Abs(result.position)}{(result.position > 0 ? "." : "+")}";
            view.userName.text = result.name ?? "";
            view.userTime.text = TimeFormatter.Format(result.time, TimeFormat.Style13) ?? "";
            // The leader row hides its difference label. Every other row shows its gap to
            // bestTime, for example 610 - 600 shows as "+" followed by 10 s in Style13.
            if (result.position == 1)
            {
                view.userTimeDifference.gameObject.SetActive(false);
            }
            else
            {
                view.userTimeDifference.text = "+" + TimeFormatter.Format(result.time - bestTime, TimeFormat.Style13);
            }
            // The color cycles through RiderColors by absolute position modulo the palette length,
            // so negative ranks map to the same colors as positive ones.
            view.avatarBackground.color = VTColor.RiderColors[Mathf.Abs(result.position) % VTColor.RiderColors.Length];

            LoadAvatar(result.userId, view.userAvatar);
        }

        protected UserSplitResult GetUserResult(RealRider rider, double userTime, double bestTime, List<UserSplitResult> results, bool onlineRace = false)
        {
            // With no other results the rider is ranked 1. Otherwise SplitPositionHelper ranks the
            // user time against the list, with the online flag passed through.
            if (results != null && results.Count > 0)
            {
                int position = SplitPositionHelper.GetSplitRank(userTime, results, onlineRace);
                return new UserSplitResult(rider.UserID, rider.Name, userTime, position, true, rider.Country);
            }
            else
            {
                return new UserSplitResult(rider.UserID, rider.Name, userTime, 1, true, rider.Country);
            }
        }

        protected void SetPanelHeight(int resultsCount)
        {
            Vector2 panelSize = panel.sizeDelta;
            // The height is rows times 44 plus the header and footer, so zero rows still leave 80.
            panelSize.y = resultsCount * ResultHeight + HeaderHeight + FooterHeight;
            panel.sizeDelta = panelSize;
        }

        /// <summary>
        /// Returns false, with bestTime left at double.MaxValue, once the dialog is set. Otherwise
        /// bestTime is the smaller of the user time and the stored leader time, for example user
        /// 610 and leader 600 give 600.
        /// </summary>
        protected bool ShouldInitializeResults(double userFinishTime, out double bestTime)
        {
            bestTime = double.MaxValue;
            if (dialogSet)
            {
                return false;
            }
            if (allResults != null && allResults.Count > 0)
            {
                bestTime = Math.Min(userFinishTime, allResults[0].time);
            }
            else
            {
                bestTime = userFinishTime;
            }

            return true;
        }

        /// <summary>
        /// A null result creates nothing. Rows alternate opacity by order: even orders are light
        /// and odd orders are dark.
        /// </summary>
        protected void CreateResult(UserSplitResult result, double bestTime, int order)
        {
            if (result == null)
            {
                return;
            }

            GameObject go = Instantiate(resultPrefab, resultsCanvas.transform);
            ResultScript script = go.GetComponent<ResultScript>();
            SetUserResult(script.result, result, bestTime);
            Color background = script.result.background.color;
            background.a = order % 2 == 0 ? VTColor.LightItemOpacity : VTColor.DarkItemOpacity;
            script.result.background.color = background;
        }

        /// <summary>
        /// Loads the small avatar asynchronously. On success the image is shown with a sprite
        /// covering the whole texture and its pivot at the bottom-left (Vector2.zero). On failure
        /// the image object is hidden.
        /// </summary>
        private void LoadAvatar(int userId, Image avatar)
        {
            string avatarUrl = DownloadManager.GetAvatarUrl(userId);
            StartCoroutine(DownloadManager.LoadAvatarCoroutine(avatarUrl, (texture, error) =>
            {
                if (texture)
                {
                    avatar.gameObject.SetActive(true);
                    avatar.sprite = Sprite.Create(texture,
                        new Rect(0, 0, texture.width, texture.height),
                        Vector2.zero);
                }
                else
                {
                    avatar.gameObject.SetActive(false);
                }
            }, (int)DownloadManager.AvatarSize.Small));
        }

        /// <summary>
        /// Clears only dialogSet, so a later AddResults can rebuild. Rows that were already created
        /// stay under resultsCanvas.
        /// </summary>
        public virtual void Destroy()
        {
            dialogSet = false;
        }
    }
}
