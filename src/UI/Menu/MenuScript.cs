/*
 * Controls the in-training menu and its settings and find-riders subpanels. Opening a subpanel
 * hides the menu buttons and enables the panel's Canvas. Closing it restores the buttons and
 * disables the Canvas, and the find-riders panel also switches the user input controller off while
 * it is open. Show refuses to open before the route controller is initialised and sets which
 * buttons are usable. Layout sizes change for phones and for the global UI scale.
 */
using Assets.Scripts.Trainings.Controllers;
using Assets.Scripts.Utils;
using Assets.Scripts.Utils.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI.Menu
{
    public class MenuScript : PhoneSizeScalingScript, IGlobalScalingUIScript
    {
        private const float PhoneButtonSize = 62f;

        public RouteTrainingController trainingController;
        public FreeRideTrainingController warmupController;
        public FreeRideTrainingController cooldownController;
        public UserInputController userInputController;
        public FindRidersScript findRidersScript;

        public Assets.Scripts.UI.Menu.Menu view;

        protected override void Start()
        {
            base.Start();

            // Hiding both subpanels explicitly leaves user input active and both panel canvases
            // disabled at start.
            Hide();
            HideSettings();
            HideFindRider();

            // Without the phone layout, this sets up the same vertical button stacking and top
            // pivots that SetPhoneSize applies, but without the smaller buttons.
            if (!phoneSize)
            {
                view.menuButtons.gameObject.AddComponent<VerticalLayoutGroup>().spacing = 40;
                view.trainingPagesButtons.GetComponent<RectTransform>().pivot = new Vector2(0.5f, 1f);
                view.utilityButtons.GetComponent<RectTransform>().pivot = new Vector2(0.5f, 1f);
            }
        }

        private void SetButton(Button button, bool enabled)
        {
            button.interactable = enabled;
        }

        public void ShowSettings()
        {
            logger.Info("show settings");
            ShowPanel(view.settingsPanel);
        }

        public void HideSettings()
        {
            logger.Info("hide settings");
            HidePanel(view.settingsPanel);
        }

        public void ShowFindRider()
        {
            logger.Info("Show find rider");
            userInputController.gameObject.SetActive(false);
            ShowPanel(view.findRidersPanel);
            // findRidersScript.Init runs after the panel is activated, on each opening.
            findRidersScript.Init();
        }

        public void HideFindRider()
        {
            logger.Info("hide find rider");
            userInputController.gameObject.SetActive(true);
            HidePanel(view.findRidersPanel);
        }

        private void ShowPanel(Canvas panel)
        {
            view.menuButtons.gameObject.SetActive(false);
            panel.gameObject.SetActive(true);
            panel.GetComponent<Canvas>().enabled = true;
        }

        private void HidePanel(Canvas panel)
        {
            view.menuButtons.gameObject.SetActive(true);
            // Only the Canvas is disabled; the panel's GameObject stays active, which is what Hide
            // checks with activeInHierarchy.
            panel.GetComponent<Canvas>().enabled = false;
        }

        public void Show()
        {
            // Before the route controller is initialised the menu stays hidden, since the checks
            // below read its route and training state.
            if (!trainingController.Initialized)
            {
                return;
            }

            logger.Info("show menu");

            gameObject.SetActive(true);
            // The video button is usable only for routes that have video.
            SetButton(view.videoButton, trainingController.Route.HasVideo);
            // End is unusable while the warm-up or cool-down training runs.
            SetButton(view.endButton, !warmupController.Training.IsRunning && !cooldownController.Training.IsRunning);

            SetButton(view.statisticsButton, !warmupController.Training.IsRunning && !cooldownController.Training.IsRunning); //disable only during warmup/cooldown
            // Finding riders is unavailable in race mode.
            SetButton(view.findRidersButton, !trainingController.RaceMode);
        }

        public void Hide()
        {
            logger.Info("hide menu");

            // Open subpanels are closed first, so HideFindRider can switch user input back on
            // before the menu is deactivated.
            if (view.settingsPanel.gameObject.activeInHierarchy)
            {
                HideSettings();
            }

            if (view.findRidersPanel.gameObject.activeInHierarchy)
            {
                HideFindRider();
            }

            gameObject.SetActive(false);
        }

        public override void SetPhoneSize()
        {
            phoneSize = true;
            view.Buttons.ForEach(button =>
                button.GetComponent<RectTransform>().sizeDelta = new Vector2(PhoneButtonSize, PhoneButtonSize));

            view.menuButtons.gameObject.AddComponent<VerticalLayoutGroup>().spacing = 40;
            view.trainingPagesButtons.GetComponent<RectTransform>().pivot = new Vector2(0.5f, 1f);
            view.utilityButtons.GetComponent<RectTransform>().pivot = new Vector2(0.5f, 1f);

            view.lapButton.gameObject.SetActive(true);

            // Phone heights are fixed: the settings panel and scrollbar are 300 high and the items
            // 265, matching SetGlobalUIScale's phone values at scale 1.
            var sizeDelta = view.settingsPanel.GetComponent<RectTransform>().sizeDelta;
            sizeDelta.y = 300;
            view.settingsPanel.GetComponent<RectTransform>().sizeDelta = sizeDelta;

            sizeDelta = view.settingsItems.GetComponent<RectTransform>().sizeDelta;
            sizeDelta.y = 265;
            view.settingsItems.GetComponent<RectTransform>().sizeDelta = sizeDelta;

            sizeDelta = view.settingsScrollbar.sizeDelta;
            sizeDelta.y = 300;
            view.settingsScrollbar.sizeDelta = sizeDelta;

            var anchoredPosition = view.settingsScrollbar.anchoredPosition;
            anchoredPosition.y = 0;
            view.settingsScrollbar.anchoredPosition = anchoredPosition;

            view.settingsScrollbar.pivot = new Vector2(1f, 0.5f);
        }

        public void SetGlobalUIScale(float scale)
        {
            var sizeDelta = view.settingsPanel.GetComponent<RectTransform>().sizeDelta;
            // Heights shrink as the scale grows, e.g. desktop at scale 1.5 gives 576 / 1.5 = 384
            // and items 520 / 1.5 ≈ 346.7.
            sizeDelta.y = (phoneSize ? 300 : 576) / scale;
            view.settingsPanel.GetComponent<RectTransform>().sizeDelta = sizeDelta;

            sizeDelta = view.settingsItems.GetComponent<RectTransform>().sizeDelta;
            sizeDelta.y = (phoneSize ? 265 : 520) / scale;
            view.settingsItems.GetComponent<RectTransform>().sizeDelta = sizeDelta;

            sizeDelta = view.settingsScrollbar.sizeDelta;
            sizeDelta.y = (phoneSize ? 300 : 576) / scale;
            view.settingsScrollbar.sizeDelta = sizeDelta;

            var anchoredPosition = view.settingsScrollbar.anchoredPosition;
            anchoredPosition.y = 0;
            view.settingsScrollbar.anchoredPosition = anchoredPosition;

            view.settingsScrollbar.pivot = new Vector2(1f, 0.5f);
        }
    }
}
