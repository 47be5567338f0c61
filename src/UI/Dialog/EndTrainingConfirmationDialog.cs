/*
 * Fills the end-confirmation dialog's title and button label with "race" or "training", chosen in
 * its SetDialog override by the inherited RaceMode flag.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI.Dialog
{
    public class EndTrainingConfirmationDialog : TrainingModeDependentDialog
    {
        private const string ButtonFormat = "End {0}";
        private const string TitleFormat = "Do you want to end the {0}?";

        public Text title;
        public Text endButtonText;

        protected override void SetDialog()
        {
            title.text = string.Format(TitleFormat, RaceMode ? "race" : "training");
            endButtonText.text = string.Format(ButtonFormat, RaceMode ? "Race" : "Training");
        }
    }
}
