/*
 * Serializable records for split results. Each named split at a given distance holds per-user
 * results with a time, a position, an optional country and a flag marking the current rider.
 */
using System;

namespace Assets.Scripts.Routes.Splits
{
    [Serializable]
    public class SplitResult
    {
        public string name;
        public double distance;

        public UserSplitResult[] results;
    }
    
    [Serializable]
    public class UserSplitResult
    {
        public int userId;
        public string name;
        public string country;
        public double time;
        public int position;
        public bool currentRiderResult;

        /// <summary>
        /// The country defaults to an empty string and currentRiderResult to false, so callers need
        /// to pass only the id, name, time and position.
        /// </summary>
        public UserSplitResult(int userId, string name, double time, int position,
                               bool currentRiderResult = false, string country = "")
        {
            this.userId = userId;
            this.name = name;
            this.time = time;
            this.position = position;
            this.country = country;
            this.currentRiderResult = currentRiderResult;
        }
    }
}
