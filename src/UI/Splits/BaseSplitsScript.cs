/*
 * Drives the split overlay for the main rider. Each frame it looks for the first split that lies
 * less than SplitDisplayDistance ahead and shows an approaching panel with distance and progress.
 * Once the rider reaches the split, it switches to an on-split panel and hides everything
 * OnSplitDisplayDuration seconds later. Assigning a split to CurrentSplit shows the canvas and
 * asks the subclass to load results through SetSplitResults. Subclasses then rebuild the row grid
 * with UpdateResults, which reuses existing child rows by index. The column count is recomputed
 * from the screen width every frame, and Hide resets all per-split state so the next split starts
 * fresh.
 */
using Assets.Scripts.Riders;
using Assets.Scripts.Routes.Splits;
using Assets.Scripts.Trainings.Controllers;
using Assets.Scripts.Utils.Formatters;
using Assets.Scripts.Utils.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI.Splits
{
    public abstract class BaseSplitsScript : PhoneSizeScalingScript
    {
        /// <summary>
        /// Rows per grid column, so 2 columns give 6 cells; GetTakeResultsCount derives the result
        /// slice from it.
        /// </summary>
        private const int ResultsPerColumn = 3;
        /// <summary>
        /// Window before a split, in route-distance units, in which CheckCurrentSplit picks the
        /// split and ComputeProgress runs the bar.
        /// </summary>
        private const int SplitDisplayDistance = 500;
        private const int PhoneResultWidth = 250;
        private const int PhonePanelWidth = 250;
        private const int EndMargin = 10;
        private const int PanelWidth = 368;
        private const int ResultWidth = 311;
        private const int ResultsMargin = 4;
        /// <summary>
        /// Seconds the on-split panel stays up before HideAfterDelay calls Hide.
        /// </summary>
        private const float OnSplitDisplayDuration = 15;
        private const float PhoneScale = 0.75f;
        /// <summary>
        /// Smallest screen-to-layout width ratio at which CheckSize shrinks the layout to fit
        /// instead of rejecting the column count.
        /// </summary>
        private const float RatioLimit = 0.97f;

        public RouteTrainingController trainingController;
        public Messaging.MessagingController messagingController;
        public Settings.SettingsController settings;
        public GameObject resultPrefab;
        public GameObject mainRiderPrefab;
        public Canvas resultsGrid;
        public Canvas splitInfoPanel;
        public Canvas panel;
        public OnSplitPanel onSplitPanel;
        public ApproachingSplitPanel approachingSplitPanel;

        protected List<UserSplitResult> resultsToDisplay = new List<UserSplitResult>();
        protected RiderSplitResult mainRiderSplitResultScript;
        protected int createdResults;
        protected int lastPosition = -1;
        protected int passedResults;
        protected bool resultsAdded;
        protected bool resultsUpdated;
        protected bool onSplit;
        /// <summary>
        /// Last column count that fit; it is kept from the previous frame when even one column does
        /// not fit.
        /// </summary>
        protected int resultsColumns = 2;

        private SplitResult currentSplit;
        private List<UserSplitResult> allResults;
        /// <summary>
        /// Set while a HideAfterDelay coroutine is pending, so SetPanelVisibility starts only one
        /// per split; Hide clears it.
        /// </summary>
        private bool hiding;

        protected abstract void SetSplitResults();
        protected abstract void UpdateOnSplitResults();

        public SplitResult CurrentSplit
        {
            get => currentSplit;
            // Assigning null only stores it, which lets Hide clear the split without re-showing
            // the canvas; a non-null split shows the canvas and loads its results.
            set
            {
                currentSplit = value;
                if (value != null)
                {
                    Show();
                    SetSplitResults();
                }
            }
        }

        protected List<UserSplitResult> AllResults
        {
            get => allResults;
            // Stored sorted by ascending time so that the first entry is the leader for GetLeader;
            // null stays null.
            set => allResults = value?.OrderBy(r => r.time).ToList();
        }

        protected override void Start()
        {
            base.Start();
            // The canvas stays hidden until CheckCurrentSplit finds a split.
            GetComponent<Canvas>().enabled = false;
            passedResults = 0;
            createdResults = 0;
        }

        /// <summary>
        /// Syncs the grid's child rows with GetResultsToDisplay. Surplus rows are destroyed from
        /// the end, rows below the old child count are reused by index, and extra ones are
        /// instantiated from resultPrefab. Unity's Destroy takes effect at frame end, so
        /// resultsCount stays a valid index bound while the loops run.
        /// </summary>
        protected void UpdateResults()
        {
            resultsToDisplay = GetResultsToDisplay();
            var resultsCount = resultsGrid.transform.childCount;
            if (resultsToDisplay.Count < resultsCount)
            {
                for (var i = resultsCount - 1; i >= resultsToDisplay.Count; i--)
                    Destroy(resultsGrid.transform.GetChild(i).gameObject);
            }

            // A list of only the leader shows no rows: rows past the first were destroyed above,
            // and the first goes here.
            if (resultsToDisplay.Count == 1)
            {
                if (resultsCount > 0)
                    Destroy(resultsGrid.transform.GetChild(0).gameObject);
                return;
            }

            for (var i = 0; i < resultsToDisplay.Count; i++)
            {
                RiderSplitResult resultScript = null;
                var r = resultsToDisplay[i];
                if (i < resultsCount)
                    resultScript = resultsGrid.transform.GetChild(i).GetComponent<RiderSplitResult>();
                else
                    resultScript = Instantiate(resultPrefab, resultsGrid.transform).GetComponent<RiderSplitResult>();

                SetResultData(resultScript, r);
            }
        }

        private void SetResultData(RiderSplitResult resultScript, UserSplitResult result)
        {
            // Leader and LeaderTime are set before SetResult because it formats the time as
            // absolute for the leader and as a gap to LeaderTime for everyone else.
            resultScript.Leader = result.position == 1;
            resultScript.MainRider = result.currentRiderResult;
            resultScript.LeaderTime = GetLeader().time;
            resultScript.SetResult(result, trainingController.GetAllRouteRiders().ToArray());
            resultScript.LoadAvatar();
            // Remembers the main rider's row so the subclass can refresh its live time and rank.
            if (result.currentRiderResult)
                mainRiderSplitResultScript = resultScript;
        }

        /// <summary>
        /// The base list holds only the leader, or nothing when there are no results; subclasses
        /// append the rest.
        /// </summary>
        protected virtual List<UserSplitResult> GetResultsToDisplay()
        {
            var toReturn = new List<UserSplitResult>();
            var leader = GetLeader();
            if (leader == null) return toReturn;

            toReturn.Add(leader);

            return toReturn;
        }

        protected UserSplitResult GetLeader()
        {
            return AllResults?.FirstOrDefault();
        }

        public virtual void Destroy()
        {
            Hide();
        }

        /// <summary>
        /// The displayed time is the race clock in online races and the training's running time
        /// otherwise, while the offline rank uses TotalTime. A negative rank from GetSplitRank is
        /// shown as its absolute value followed by a plus, so -12 becomes "Rank #12+".
        /// </summary>
        protected virtual void SetOnSplitPanel(IRouteRider rider)
        {
            logger.Info($"Rider {rider.Name} arrived on split {CurrentSplit.name}");
            onSplitPanel.splitName.text = CurrentSplit.name + " Result";
            onSplitPanel.userName.text = rider.Name;
            onSplitPanel.userSplitTime.text = TimeFormatter.Format(trainingController.OnlineRace ? trainingController.OnlineRaceTime : rider.Training.RunningTime, TimeFormat.Hms);
            var rank = SplitPositionHelper.GetSplitRank((trainingController.OnlineRace ? trainingController.OnlineRaceTime : rider.Training.TotalTime), AllResults, trainingController.OnlineRace);
            onSplitPanel.userRank.gameObject.SetActive(true);
            onSplitPanel.userRank.text = $"Rank #{Mathf.Abs(rank)}{(rank > 0 ? "" : "+")}";
        }

        protected virtual void AddResults()
        {
            logger.Info("Add split results");
            ClearResults();
        }

        protected virtual void UpdateApproachingPanel()
        {
            IRouteRider rider;
            if (!CheckUpdateApproachingPanel(out rider)) return;
            // Rows are added once, on the first frame that has results; the subclass sets
            // resultsAdded and Hide clears it.
            if (!resultsAdded && AllResults != null && AllResults.Count > 0)
                AddResults();

            approachingSplitPanel.splitName.text = CurrentSplit.name;
            var splitDistance = VTUnits.FormatDistanceParts(CurrentSplit.distance, settings.Settings.UnitSystem);
            approachingSplitPanel.splitDistance.text = splitDistance[0];
            approachingSplitPanel.splitDistanceUnits.text = splitDistance[1];
            var distanceToSplit = VTUnits.FormatDistanceParts(CurrentSplit.distance - rider.RouteDistance, settings.Settings.UnitSystem);
            approachingSplitPanel.distanceToSplit.text = distanceToSplit[0];
            approachingSplitPanel.distanceToSplitUnits.text = distanceToSplit[1];
            approachingSplitPanel.progress.value = (float) ComputeProgress(rider.RouteDistance);

            // Reaching the split flips onSplit. From then on, Update stops calling this method and
            // SetPanelVisibility starts the hide timer.
            if (rider.RouteDistance >= CurrentSplit.distance)
            {
                onSplit = true;
                SetOnSplitPanel(rider);
            }
        }

        protected bool CheckUpdateApproachingPanel(out IRouteRider rider)
        {
            if (CurrentSplit == null)
            {
                rider = null;
                return false;
            }
            rider = trainingController.MainRider;
            if (rider == null) return false;
            return true;
        }

        /// <summary>
        /// The order matters. A split must be found first. SetPanelVisibility may Hide at the
        /// finish, which clears CurrentSplit so the approaching update returns early. The column
        /// count is refreshed before any rows are built this frame.
        /// </summary>
        protected virtual void Update()
        {
            if (!trainingController.Initialized) return;
            if (CurrentSplit == null && !CheckCurrentSplit()) return;

            SetPanelVisibility();
            CheckResultsColumns();

            if (!onSplit)
            {
                UpdateApproachingPanel();
                return;
            }

            UpdateOnSplitResults();
        }

        private bool CheckCurrentSplit()
        {
            var mainRider = trainingController.MainRider;
            if (mainRider == null) return false;
            if (trainingController.Splits == null) return false;
            // At the finish no split is chosen, and the setter leaves the canvas hidden.
            if (mainRider.IsAtFinish)
                CurrentSplit = null;
            else
            {
                var riderDistance = mainRider.RouteDistance;
                // Picks the first split, in array order, whose window strictly contains the rider.
                // For example, a split at 2000 is chosen for any distance between 1500 and 2000,
                // excluding both ends.
                CurrentSplit = trainingController.Splits.FirstOrDefault(s => riderDistance > s.distance - SplitDisplayDistance && riderDistance < s.distance);
            }
            return CurrentSplit != null;
        }

        /// <summary>
        /// Returns the fraction of the display window already covered; a split closer than
        /// SplitDisplayDistance to the start shrinks the window. For a split at 2000 and a rider at
        /// 1750, (1750 - 1500) / 500 = 0.5. For a split at 300 the window becomes 0 to 300, so a
        /// rider at 150 also gives 0.5.
        /// </summary>
        private double ComputeProgress(double riderDistance)
        {
            var splitStart = CurrentSplit.distance - SplitDisplayDistance;
            double distanceToSplit = SplitDisplayDistance;
            if (splitStart < 0)
            {
                distanceToSplit += splitStart;
                splitStart = 0;
            }
            return (riderDistance - splitStart) / distanceToSplit;
        }

        protected void ClearResults()
        {
            resultsToDisplay.Clear();
            logger.Info("Destroy split results objects");
            for (int i = 0; i < resultsGrid.transform.childCount; i++)
                Destroy(resultsGrid.transform.GetChild(i).gameObject);

            createdResults = 0;
        }

        /// <summary>
        /// Tries 1 to 9 columns and stops at the first count that does not fit, keeping the last
        /// one that did.
        /// </summary>
        private void CheckResultsColumns()
        {
            for (var i = 1; i < 10; i++)
            {
                if (!CheckSize(Screen.width, i))
                    break;
                resultsColumns = i;
            }
        }

        /// <summary>
        /// A count fits if its full width fits the screen, or if it overflows by less than 3% and
        /// the floored, ratio-scaled widths then fit. For example, with a scale of 1 and no phone
        /// size, two columns need 368 + 2*311 + 3*4 = 1002. On a 990-wide screen the ratio is about
        /// 0.988, which gives 363 + 2*307 + 12 = 989, and that fits.
        /// </summary>
        private bool CheckSize(int screenWidth, int columns)
        {
            GetPanelResultWidth(out var panelWidth, out var resultWidth);
            var width = GetResultsWidth(panelWidth, resultWidth, columns);

            if (width > screenWidth && CheckMinSize(width, out var ratio))
            {
                GetPanelResultWidth(out panelWidth, out resultWidth, ratio);
                width = GetResultsWidth(panelWidth, resultWidth, columns);
            }

            return width <= screenWidth;
        }

        private bool CheckMinSize(float width, out float ratio)
        {
            ratio = Screen.width / width;
            return ratio >= RatioLimit;
        }

        private float GetResultsWidth(int panelWidth, int resultWidth, int columns)
        {
            // Panel, columns and the margins between and around them, all times the global UI
            // scale, then times PhoneScale on phones, where the grid is scaled down.
            var width = panelWidth * UIUtils.GetScale(settings.GlobalScale) + columns * resultWidth * UIUtils.GetScale(settings.GlobalScale) +
                        (columns + 1) * ResultsMargin * UIUtils.GetScale(settings.GlobalScale);
            return phoneSize ? width * PhoneScale : width;
        }

        private void GetPanelResultWidth(out int panelWidth, out int resultWidth, float ratio = 1)
        {
            panelWidth = Mathf.FloorToInt((phoneSize ? PhonePanelWidth : PanelWidth) * ratio);
            resultWidth = Mathf.FloorToInt((phoneSize ? PhoneResultWidth : ResultWidth) * ratio);
        }

        /// <summary>
        /// Grid cells minus two, so 2 columns give 6 - 2 = 4; the online subclass sizes its slice
        /// of results beside the leader and main rider rows with it.
        /// </summary>
        protected int GetTakeResultsCount()
        {
            return resultsColumns * ResultsPerColumn - 2;
        }

        private void SetPanelVisibility()
        {
            var mainRider = trainingController.MainRider;
            if (mainRider != null && mainRider.IsAtFinish)
            {
                Hide();
                return;
            }

            onSplitPanel.panel.gameObject.SetActive(onSplit);
            approachingSplitPanel.panel.gameObject.SetActive(!onSplit);

            // This runs every frame while on the split, so the hiding flag keeps a new coroutine
            // from starting each frame.
            if (onSplit && !hiding)
                StartCoroutine(HideAfterDelay(OnSplitDisplayDuration));
        }

        private void Show()
        {
            logger.Info("Show splits panel");
            GetComponent<Canvas>().enabled = true;
        }

        private IEnumerator HideAfterDelay(float delay)
        {
            logger.Info($"Hide splits panel after {delay}s delay");
            hiding = true;
            yield return new WaitForSeconds(delay);
            Hide();
        }

        /// <summary>
        /// Resets every per-split field and destroys all rows so the next split found by
        /// CheckCurrentSplit starts clean; clearing hiding lets a new timer start.
        /// </summary>
        public void Hide()
        {
            logger.Info("Hide splits panel");
            GetComponent<Canvas>().enabled = false;
            CurrentSplit = null;
            resultsAdded = false;
            resultsUpdated = false;
            allResults = null;
            onSplit = false;
            hiding = false;
            mainRiderSplitResultScript = null;
            ClearResults();
        }

        public override void SetPhoneSize()
        {
            // The flag is set before anything else because GetResultsWidth and GetPanelResultWidth
            // read it when sizing columns.
            phoneSize = true;
            SetPanelPhoneSize(splitInfoPanel.GetComponent<RectTransform>());

            resultsGrid.GetComponent<RectTransform>().anchoredPosition = new Vector2(191.5f, resultsGrid.GetComponent<RectTransform>().anchoredPosition.y);
            resultsGrid.GetComponent<RectTransform>().localScale = new Vector3(PhoneScale, PhoneScale, 1);
            resultsGrid.GetComponent<GridLayoutGroup>().cellSize = new Vector2(250, 29f);

            onSplitPanel.userSplitTime.fontSize = 30;
            onSplitPanel.userName.fontSize = 24;
            onSplitPanel.userName.GetComponent<RectTransform>().sizeDelta = new Vector2(99, onSplitPanel.userName.GetComponent<RectTransform>().sizeDelta.y);
            onSplitPanel.userRank.fontSize = 16;

            panel.GetComponent<RectTransform>().offsetMin = new Vector2(7.5f, 7.5f);
            panel.GetComponent<RectTransform>().offsetMax = new Vector2(-7.5f, 0);
        }

        private void SetPanelPhoneSize(RectTransform panel)
        {
            panel.sizeDelta = new Vector2(PhonePanelWidth, panel.sizeDelta.y);
            panel.localScale = new Vector3(PhoneScale, PhoneScale, 1);
        }
    }
}
