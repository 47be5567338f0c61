/*
 * Groups the inspector-assigned canvases, scrollbar and buttons of the modular menu into one
 * serializable value, and exposes Buttons to collect all nine button references into a list that
 * is built anew on every read.
 */
using System.Collections.Generic;
using Assets.Scripts.Utils.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI.Menu
{
    /// <summary>
    /// Struct including all the necessary references for the modular menu.
    /// </summary>
    [System.Serializable]
    public struct Menu
    {
        public Canvas menuButtons;
        public Canvas settingsPanel;
        public Canvas settingsItems;
        public Canvas findRidersPanel;
        public RectTransform settingsScrollbar;
        public Canvas trainingPagesButtons;
        public Canvas utilityButtons;

        public Button videoButton;
        public Button statisticsButton;
        public Button mapButton;
        public Button settingsButton;
        public Button endButton;
        public Button findRidersButton;
        public Button nearbyButton;
        public Button pedalDataButton;
        public Button lapButton;

        /// <summary>
        /// List of all buttons in the menu.
        /// </summary>
        public List<Button> Buttons
        {
            get
            {
                // A new list is allocated on each get, so adding to or removing from the returned
                // list leaves the struct's fields untouched.
                List<Button> buttons = new List<Button>();

                // Entries follow this listing order, not the field order, and a new button field
                // appears here only if it is added explicitly.
                buttons.Add(videoButton);
                buttons.Add(statisticsButton);
                buttons.Add(mapButton);
                buttons.Add(nearbyButton);
                buttons.Add(pedalDataButton);
                buttons.Add(lapButton);
                buttons.Add(settingsButton);
                buttons.Add(endButton);
                buttons.Add(findRidersButton);

                return buttons;
            }
        }
    }
}
