/*
 * End-of-session dialog whose labels and layout follow RaceMode, with the start-again button
 * offered only outside race mode.
 */
using Assets.Scripts.Utils.UI;
using Assets.Scripts.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI.Dialog
{
    public class TrainingFinishedDialogScript : TrainingModeDependentDialog
    {
        public Text title;
        public Text endButtonText;
        public Button startAgainButton;
        public RectTransform panel;
        public HorizontalLayoutGroup buttonGroup;

        private const string EndTrainingText = "End Training";
        private const string EndRaceText = "End Race";

        protected override void SetDialog()
        {
            // On phones in race mode the title is hidden, the panel keeps its width but shrinks to
            // 58.5 high, and the buttons are centred.
            if (UIUtils.IsPhone && RaceMode)
            {
                title.gameObject.SetActive(false);

                Vector2 panelDefaultSize = panel.sizeDelta;
                panel.sizeDelta = new Vector2(panelDefaultSize.x, 58.5f);

                buttonGroup.childAlignment = TextAnchor.MiddleCenter;
            }
            else
            {
                title.text = RaceMode ? EndRaceText : EndTrainingText;
            }

            endButtonText.text = RaceMode ? EndRaceText : EndTrainingText;

            startAgainButton.gameObject.SetActive(!RaceMode);
        }
    }
}
