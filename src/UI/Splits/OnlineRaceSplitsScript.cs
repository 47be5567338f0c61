/*
 * Feeds the split overlay with online race results. The network controller supplies a result list
 * per split, both on request when a split becomes current and through the onSplitDataChanged event
 * while the panel is up. Rows are built once results first arrive. While the rider approaches, the
 * main rider's row shows a live gap to the leader and a rank from the race clock; on the split
 * that rank is revealed.
 */
using Assets.Scripts.Network;
using Assets.Scripts.Routes.Splits;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Assets.Scripts.UI.Splits
{
    public class OnlineRaceSplitsScript : BaseSplitsScript
    {
        private bool splitEventAssigned;

        private OnlineRaceNetworkController OnlineRaceController => messagingController.NetworkController as OnlineRaceNetworkController;

        protected override void Start()
        {
            base.Start();
            // The flag prevents double subscription; Update repeats this check because the network
            // controller may be absent at Start.
            if (!splitEventAssigned && OnlineRaceController != null)
            {
                splitEventAssigned = true;
                OnlineRaceController.onSplitDataChanged += SplitDataChanged;
            }
        }

        /// <summary>
        /// Unsubscribes before hiding, so later split events no longer reach this panel.
        /// </summary>
        public override void Destroy()
        {
            if (OnlineRaceController != null && splitEventAssigned)
            {
                splitEventAssigned = false;
                OnlineRaceController.onSplitDataChanged -= SplitDataChanged;
            }
            base.Destroy();
        }

        protected override void Update()
        {
            if (!splitEventAssigned && OnlineRaceController != null)
            {
                splitEventAssigned = true;
                OnlineRaceController.onSplitDataChanged += SplitDataChanged;
            }
            base.Update();
        }

        protected override void AddResults()
        {
            base.AddResults();
            resultsAdded = true;
            UpdateResults();
        }

        protected override void UpdateApproachingPanel()
        {
            base.UpdateApproachingPanel();
            if (trainingController.MainRider == null || mainRiderSplitResultScript == null) return;
            // Gap to the leader from the race clock and the rank among all results; the row keeps
            // the rank hidden until UpdateOnSplitResults reveals it on the split.
            mainRiderSplitResultScript.UpdateTime(trainingController.OnlineRaceTime - GetLeader().time, SplitPositionHelper.GetSplitRank(trainingController.OnlineRaceTime, AllResults, true));
        }

        protected override List<UserSplitResult> GetResultsToDisplay()
        {
            var listToDisplay = base.GetResultsToDisplay();
            // With 10 results and a take count of 4, Skip(1) then Skip(6) leaves the three
            // slowest. With 3 results, Skip(-1) skips nothing, so both non-leaders are kept.
            listToDisplay.AddRange(AllResults.Skip(1).Skip(AllResults.Count - GetTakeResultsCount()));
            // Ranks are recomputed within the shown list, so equal times share a rank; this writes
            // position on the same objects held in AllResults.
            listToDisplay.ForEach(r => r.position = SplitPositionHelper.GetSplitRank(r.time, listToDisplay, true));
            // The main rider's entry is appended after ranking, timed at the current race clock;
            // its rank comes from UpdateApproachingPanel instead.
            listToDisplay.Add(new UserSplitResult(trainingController.MainRider.UserID, trainingController.MainRider.Name, trainingController.OnlineRaceTime, -1, true, ""));
            return listToDisplay;
        }

        protected override void SetSplitResults()
        {
            AllResults = OnlineRaceController.GetSplitResults(GetCurrentSplitIndex()).OrderBy(r => r.time).ToList();
        }

        protected override void UpdateOnSplitResults()
        {
            if (mainRiderSplitResultScript != null)
                mainRiderSplitResultScript.ShowPosition();
        }

        private void SplitDataChanged(int splitIndex, List<UserSplitResult> results)
        {
            // Updates for any other split are ignored.
            if (splitIndex != GetCurrentSplitIndex()) return;
            AllResults = results;
            // Before rows exist the list is only stored; AddResults builds the rows from it later.
            if (resultsAdded)
                UpdateResults();
        }

        private int GetCurrentSplitIndex()
        {
            if (CurrentSplit != null)
                return Array.IndexOf(trainingController.Splits, CurrentSplit);
            return -1;
        }
    }
}
