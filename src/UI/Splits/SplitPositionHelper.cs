/*
 * Computes the rank a time would take among split results. Online races rank directly by sorted
 * times. Otherwise the code reads the positions stored on the results and returns a negative
 * number when the positions around the insertion point are not consecutive. Callers show such a
 * rank as its absolute value with a plus.
 */
using Assets.Scripts.Routes.Splits;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Assets.Scripts.UI.Splits
{
    public static class SplitPositionHelper
    {
        public static int GetSplitRank(double time, IEnumerable<UserSplitResult> results, bool onlineRace = false)
        {
            if (onlineRace)
                return GetOnlineRaceRank(time, results);

            // Finds the first result, in the given order, that is slower than the time. With
            // positions 1, 2, 3 at times 100, 120, 140, a time of 110 meets position 2, whose
            // previous entry holds 1, so the result is rank 2.
            foreach (var r in results)
            {
                if (time < r.time)
                {
                    if (CheckContinuousRank(r, results.ToArray()))
                    {
                        var position = r.position;
                        if (position > 100)
                        {
                            // Positions above 100 are skipped, and the scan moves on to the next
                            // slower result.
                            continue;
                        }
                        return position > 0 ? position : 1;
                    }
                    // With positions 1, 2, 50 at times 100, 120, 300, a time of 200 meets position
                    // 50, whose previous entry holds 2, so the result is -2.
                    return -GetPreviousRank(r, results.ToArray());
                }
            }

            // This branch is reached when the time is slower than every result.
            if (results.Count() > 0)
            {
                var lastRider = results.Last();
                if (lastRider.position < 100 && CheckContinuousRank(lastRider, results.ToArray()))
                    return results.Count() + 1;
                return -results.Last().position;
            }

            // An empty list gives rank 1.
            return 1;
        }

        private static int GetOnlineRaceRank(double time, IEnumerable<UserSplitResult> results)
        {
            // The rank is the time's index in the sorted times plus one, and an equal time is not
            // inserted, so ties share a rank. For times 100, 130, 160, a time of 140 gives 3, and
            // a time of 130 gives 2.
            var times = results.OrderBy(r => r.time).Select(x => x.time).ToList();
            if (!times.Contains(time))
            {
                times.Add(time);
                times = times.OrderBy(t => t).ToList();
            }
            return times.IndexOf(time) + 1;
        }

        private static bool CheckContinuousRank(UserSplitResult result, UserSplitResult[] results)
        {
            var resultIndex = Array.IndexOf(results, result);
            var position = result.position;
            if (resultIndex > 0)
                return results[resultIndex - 1].position == position - 1;
            // The first entry has no predecessor, so it is compared with the next one and needs at
            // least two entries.
            return results.Length > 1 && results[resultIndex + 1].position == position + 1;
        }

        private static int GetPreviousRank(UserSplitResult result, UserSplitResult[] results)
        {
            var resultIndex = Array.IndexOf(results, result);
            if (resultIndex > 0)
            {
                return results[resultIndex - 1].position;
            }
            // Returns 0 for the first entry, which GetSplitRank then returns as -0, that is 0.
            return 0;
        }
    }
}
