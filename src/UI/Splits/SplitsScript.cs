/*
 * A split panel for riding outside online races that merges the main rider's live running time
 * into the current split's stored results. The rider goes first when faster than the leader,
 * otherwise after the base list, and is followed by a limited number of slower results.
 * UpdateApproachingPanel re-ranks the rider on each call and rebuilds the list only when the rank
 * changes. UpdateOnSplitResults refreshes position labels on existing rows. SetSplitResults loads
 * the current split into AllResults.
 */
using System.Linq;
using UnityEngine;

namespace Assets.Scripts.UI.Splits
{
    public class SplitsScript : BaseSplitsScript
    {
        protected override void AddResults()
        {
            base.AddResults();

            resultsAdded = true;

            UpdateResults();
        }

        protected override System.Collections.Generic.List<Assets.Scripts.Routes.Splits.UserSplitResult> GetResultsToDisplay()
        {
            System.Collections.Generic.List<Assets.Scripts.Routes.Splits.UserSplitResult> results = base.GetResultsToDisplay();

            // The main rider entry carries position -1 and an empty country; its displayed rank is
            // written through mainRiderSplitResultScript instead.
            Assets.Scripts.Routes.Splits.UserSplitResult mainRiderResult = new Assets.Scripts.Routes.Splits.UserSplitResult(trainingController.MainRider.UserID,
                                                                                                                       trainingController.MainRider.Name,
                                                                                                                       trainingController.Training.RunningTime,
                                                                                                                       -1, true, "");
            // For example, a running time of 95 against a leader at 100 puts the rider first.
            if (trainingController.Training.RunningTime < GetLeader().time)
            {
                results.Insert(0, mainRiderResult);
            }
            else
            {
                results.Add(mainRiderResult);
            }

            // Skip(1) leaves out the first stored result. Only results slower than the running
            // time remain, capped by GetTakeResultsCount.
            System.Collections.Generic.IEnumerable<Assets.Scripts.Routes.Splits.UserSplitResult> worseResults = AllResults.Skip(1)
                                                                                                                           .Where(r => r.time > trainingController.Training.RunningTime);

            results.AddRange(worseResults.Take(GetTakeResultsCount()));

            return results;
        }

        protected override void UpdateApproachingPanel()
        {
            base.UpdateApproachingPanel();
            Assets.Scripts.Riders.RouteRealRider mainRider = trainingController.MainRider;
            if (mainRider == null || mainRiderSplitResultScript == null)
            {
                return;
            }

            // The time shown is the gap to the leader, for example running 105 against 100 shows
            // 5.
            int position = SplitPositionHelper.GetSplitRank(mainRider.Training.RunningTime, AllResults);
            mainRiderSplitResultScript.UpdateTime(mainRider.Training.RunningTime - GetLeader().time,
                                                  position);

            // The list is rebuilt only when the rank changes, and lastPosition is updated
            // afterwards so the same rank does not trigger it again.
            if (lastPosition != position)
            {
                UpdateResults();
                lastPosition = position;
                mainRiderSplitResultScript.Result.position = position;
            }
        }

        protected override void UpdateOnSplitResults()
        {
            // Does nothing without results or once resultsUpdated is set.
            if (AllResults.Count == 0 || resultsUpdated)
            {
                return;
            }
            mainRiderSplitResultScript.ShowPosition();
            // Labels are refreshed from child 1 when the main rider ranks first, and from child 2
            // otherwise. The leading rows keep their labels.
            int i = mainRiderSplitResultScript.Result.position == 1 ? 1 : 2;
            for (; i < resultsGrid.transform.childCount; i++)
            {
                RiderSplitResult result = resultsGrid.transform.GetChild(i).GetComponent<RiderSplitResult>();
                if (result != null)
                {
                    result.UpdatePosition();
                }
            }
        }

        protected override void SetSplitResults()
        {
            AllResults = CurrentSplit.results.ToList();
        }
    }
}
