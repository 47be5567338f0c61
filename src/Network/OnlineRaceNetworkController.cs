using System;
using System.Collections.Generic;
using Assets.Scripts.Routes.Splits;

namespace Assets.Scripts.Network
{
    // Plain until the network issue fills it: it receives no split results yet.
    /// <summary>
    /// Network controller of an online race: keeps every racer's results at each split.
    /// </summary>
    public class OnlineRaceNetworkController : NetworkController
    {
        /// <summary>
        /// Raised with the split index and its results when the server sends new ones.
        /// </summary>
        public event Action<int, List<UserSplitResult>> onSplitDataChanged;

        /// <summary>
        /// The results known so far at the split with that index.
        /// </summary>
        public List<UserSplitResult> GetSplitResults(int splitIndex)
        {
            return new List<UserSplitResult>();
        }
    }
}
