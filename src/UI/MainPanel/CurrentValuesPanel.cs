/*
 * Groups the current values panel's texts, icons and canvases into one serializable class, so
 * Unity can show them as one nested group in the inspector and a script can reach each one by its
 * field.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI.MainPanel
{
    /// <summary>
    /// Texts, icons and panels of the current values panel, assigned in the inspector.
    /// </summary>
    [Serializable]
    public class CurrentValuesPanel
    {
        public GameObject trainingTimeBackground;
        public Text trainingTime;
        public Text power;
        public Text powerZone;
        public Text FTP;
        public Text heartRate;
        public Text heartRateZone;
        public Text cadence;
        public Text speed;
        /// <summary>
        /// Speed has two separate unit texts, one per unit, rather than one text whose content
        /// changes.
        /// </summary>
        public Text unitsKmph;
        public Text unitsMph;
        public Image pwrIcon;
        public Image ftpIcon;
        public Image hrIcon;
        public Image cadenceIcon;
        public Canvas heartRatePanel;
        public Canvas cadencePanel;
    }
}
