using System;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI.Splits
{
    /// <summary>
    /// The panel shown while the rider is on a split, assigned in the inspector.
    /// </summary>
    [Serializable]
    public class OnSplitPanel
    {
        public GameObject panel;
        public Text splitName;
        public Text userName;
        public Text userSplitTime;
        public Text userRank;
    }
}
