// Stand-in of the Unity engine's Analytics: records nothing.
using System.Collections.Generic;

namespace UnityEngine.Analytics
{
    /// <summary>Analytics events.</summary>
    public static class AnalyticsEvent
    {
        /// <summary>Sends a custom event (dropped).</summary>
        public static void Custom(string customEventName, IDictionary<string, object> eventData)
        {
        }
    }
}
