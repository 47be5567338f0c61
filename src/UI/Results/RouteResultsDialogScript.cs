/*
 * Shows route finish results from the training controller's stored records. The user's time is
 * merged into a copy of the records, the list is sorted and cut to the phone or desktop limit, and
 * one row is created per entry. The separate user row gets the user's computed rank.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Riders;
using Assets.Scripts.Routes.Splits;
using Assets.Scripts.Utils.UI;

namespace Assets.Scripts.UI.Results
{
    public class RouteResultsDialogScript : BaseResultsDialogScript
    {
        protected override void Start()
        {
            // Loads the records at Start; AddResults reloads them if AllResults is still null.
            AllResults = trainingController.Records.ToList();
            base.Start();
        }

        public override void AddResults(RealRider rider, double userFinishTime)
        {
            if (AllResults == null)
            {
                AllResults = trainingController.Records.ToList();
            }

            if (!ShouldInitializeResults(userFinishTime, out double bestTime))
            {
                return;
            }
            
            UserSplitResult userResult = GetUserResult(rider, userFinishTime, bestTime, AllResults);
            List<UserSplitResult> results = GetResults(userResult);

            // Unlike the online dialog, there is no separate leader row here, so the height counts
            // only these rows.
            SetPanelHeight(results.Count);
            for (int i = 0; i < results.Count; i ++)
            {
                CreateResult(results[i], bestTime, i);
            }
            SetUserResult(result, userResult, bestTime);

            dialogSet = true;
        }

        /// <summary>
        /// Adds the user to a copy of the records, sorts by time, keeps 3 or 5, and renumbers
        /// positions from 1. For example, records at 600 and 620 with the user at 610 give
        /// positions 1, 2 and 3, with the user at 2.
        /// </summary>
        protected override List<UserSplitResult> GetResults(UserSplitResult userResult)
        {
            List<UserSplitResult> results;
            if (AllResults != null && AllResults.Count > 0)
            {
                results = AllResults.ToList();
            }
            else
            {
                results = new List<UserSplitResult>();
            }
            results.Add(userResult);

            int position = 0;
            results = results.OrderBy(r => r.time)
                             .Take(UIUtils.IsPhone ? PhoneMaxResults : MaxResults)
                             .ToList();
            results.ForEach(r => r.position = ++position);

            return results;
        }
    }
}
