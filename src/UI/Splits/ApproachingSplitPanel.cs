using System;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI.Splits
{
    /// <summary>
    /// The panel shown while the rider approaches the next split, assigned in the inspector.
    /// </summary>
    [Serializable]
    public class ApproachingSplitPanel
    {
        public GameObject panel;
        public Text splitName;
        public Text splitDistance;
        public Text splitDistanceUnits;
        public Text distanceToSplit;
        public Text distanceToSplitUnits;
        public Slider progress;
    }
}
