using System;
using Assets.Scripts.Routes.Splits;

namespace Assets.Scripts.Messaging.Data
{
    /// <summary>
    /// "set_splits": the splits of a race with their records; the last split is the finish.
    /// </summary>
    [Serializable]
    public class SetSplitsData
    {
        public SplitResult[] splits;
    }
}
