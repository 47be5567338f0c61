/*
 * Shows online race finish results, taking the finish split's results from the online race network
 * controller and refreshing them when that controller reports new data. AddResults builds the
 * first view: a leader row as child 0 of resultsCanvas, then the window chosen by GetResults, plus
 * the separate user row. SplitDataChanged merges later updates while keeping the main rider in the
 * list. UpdateDisplayedResults rewrites existing rows by child index and adds rows when the list
 * grows. Start subscribes to onSplitDataChanged and Destroy unsubscribes.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Messaging;
using Assets.Scripts.Network;
using Assets.Scripts.Routes.Splits;
using Assets.Scripts.UI.Splits;
using Assets.Scripts.Utils.UI;

namespace Assets.Scripts.UI.Results
{
    public class OnlineRaceResultsDialogScript : BaseResultsDialogScript
    {
        public MessagingController messagingController;
        /// <summary>
        /// This is null when the messaging controller's network controller is not an online race
        /// one; Start and Destroy check for that case.
        /// </summary>
        private OnlineRaceNetworkController OnlineRaceController => messagingController.NetworkController as OnlineRaceNetworkController;
        private UserSplitResult mainRiderResult;
        /// <summary>
        /// True once child 0 of resultsCanvas holds a leader row. GetResults then skips the first
        /// entry, and UpdateDisplayedResults begins at child 1.
        /// </summary>
        private bool leaderAdded;

        public override void AddResults(Riders.RealRider rider, double userFinishTime)
        {
            if (AllResults == null)
            {
                // The last split index is the finish, so these are the finish times known so far.
                AllResults = OnlineRaceController.GetSplitResults(trainingController.Splits.Length - 1);
            }

            if (!ShouldInitializeResults(userFinishTime, out double bestTime))
            {
                return;
            }
            
            mainRiderResult = GetUserResult(rider, userFinishTime, bestTime, AllResults, true);
            if (AllResults.Count > 0)
            {
                CreateResult(GetLeader(), bestTime, 1);
                leaderAdded = true;
                List<UserSplitResult> results = GetResults(mainRiderResult);

                UpdateDisplayedResults();
                // The extra row accounts for the leader row created above.
                SetPanelHeight(results.Count + 1);
            }
            else
            {
                SetPanelHeight(0);
            }
            SetUserResult(result, mainRiderResult, bestTime);
            dialogSet = true;
        }

        protected override void Start()
        {
            if (OnlineRaceController != null)
            {
                OnlineRaceController.onSplitDataChanged += SplitDataChanged;
            }
            base.Start();
        }

        private void SplitDataChanged(int splitIndex, List<UserSplitResult> results)
        {
            // Before AddResults has set mainRiderResult, the finish results are left for
            // AddResults to read from the network controller.
            if (splitIndex != trainingController.Splits.Length - 1 || mainRiderResult == null)
            {
                return;
            }

            // Keeps the main rider in the list if the network update does not contain them.
            if (!results.Any(r => r.userId == mainRiderResult.userId))
            {
                results.Add(mainRiderResult);
            }
            AllResults = results;
            if (!leaderAdded)
            {
                // With no leader row yet, the main rider's row is placed first and measured
                // against its own time.
                CreateResult(mainRiderResult, mainRiderResult.time, 1);
                leaderAdded = true;
            }
            UpdateDisplayedResults();
        }

        /// <summary>
        /// Display row i (counted from 1) shows results[i - 1]. Rows that already exist are
        /// rewritten in place, and the rest are created with order i - 1 for striping. Each rank is
        /// recomputed against AllResults, and AllResults[0], the fastest, supplies the best time.
        /// </summary>
        private void UpdateDisplayedResults()
        {
            int existingResultsCount = resultsCanvas.transform.childCount;
            List<UserSplitResult> results = GetResults(null);

            for (int i = 1; i <= results.Count; i++)
            {
                if (i < existingResultsCount)
                {
                    ResultScript script = resultsCanvas.transform.GetChild(i).GetComponent<ResultScript>();
                    UserSplitResult resultToShow = results[i - 1];
                    resultToShow.position = SplitPositionHelper.GetSplitRank(resultToShow.time, AllResults, true);
                    SetUserResult(script.result, resultToShow, AllResults[0].time);
                }
                else
                {
                    UserSplitResult resultToShow = results[i - 1];
                    resultToShow.position = SplitPositionHelper.GetSplitRank(resultToShow.time, AllResults, true);
                    CreateResult(resultToShow, AllResults[0].time, i - 1);
                }
            }
            SetPanelHeight(resultsCanvas.transform.childCount);
        }

        public override void Destroy()
        {
            base.Destroy();
            if (OnlineRaceController != null)
            {
                OnlineRaceController.onSplitDataChanged -= SplitDataChanged;
            }
        }

        protected override List<UserSplitResult> GetResults(UserSplitResult userResult)
        {
            // This condition reads as (phone and more than 2) or more than 4. It then keeps only
            // the last entries: 2 on phone and 4 on desktop. For example, 7 results on desktop
            // skip 3, and with the leader row that makes 5 rows.
            if (UIUtils.IsPhone && AllResults.Count > 2 || AllResults.Count > MaxResults - 1)
            {
                int firstPosition = AllResults.Count - (UIUtils.IsPhone ? PhoneMaxResults - 2 : MaxResults - 2) - 1;
                return AllResults.Skip(firstPosition).ToList();
            }
            else
            {
                // For short lists the leader entry is dropped only when its own row already
                // exists.
                return AllResults.Skip(leaderAdded ? 1 : 0).ToList();
            }
        }
    }
}
