/*
 * Start dialog whose title and start button read "Start Race" or "Start Training" depending on
 * RaceMode, with a switch that shows or hides the warm-up button.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI.Dialog
{
    public class StartTrainingDialogScript : TrainingModeDependentDialog
    {
        public Button warmupButton;
        public Text startButtonText;
        public Text title;

        private const string StartTrainingText = "Start Training";
        private const string StartRaceText = "Start Race";

        public void SetWarmupButtonVisibility(bool visible)
        {
            warmupButton.gameObject.SetActive(visible);
        }

        /// <summary>
        /// Runs on every RaceMode assignment; the title and the button always carry the same text.
        /// </summary>
        protected override void SetDialog()
        {
            startButtonText.text = RaceMode ? StartRaceText : StartTrainingText;
            title.text = RaceMode ? StartRaceText : StartTrainingText;
        }
    }
}
