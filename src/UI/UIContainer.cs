/*
 * Drives the in-training HUD. Initialize instantiates the altitude charts, configures widgets for
 * race or free-ride mode and starts a half-second timer that refreshes the charts. Each frame,
 * Update shows the loading overlay while the route controller or network is not ready. Otherwise
 * it refreshes gearing, current values, dialogs and results, and chooses chart and secondary-view
 * visibility from screen size, global scale and the pager's current page. Dialog flags come from
 * the warmup, cooldown and main training states and are applied through SetDialogVisibility, which
 * also drives the overlays. Pedaling events and button handlers move the session from warmup to
 * training, directly or via a race countdown, then to cooldown and finally to a messaging quit.
 * Initialize and Destroy are both guarded by Initialized.
 */
using Assets.Scripts.Messaging;
using Assets.Scripts.Network;
using Assets.Scripts.Riders;
using Assets.Scripts.Settings;
using Assets.Scripts.Trainings;
using Assets.Scripts.Trainings.Controllers;
using Assets.Scripts.UI.AltitudeCharts;
using Assets.Scripts.UI.Dialog;
using Assets.Scripts.UI.Gearing;
using Assets.Scripts.UI.MainPanel;
using Assets.Scripts.UI.Results;
using Assets.Scripts.UI.Splits;
using Assets.Scripts.UI.SecondaryView;
using Assets.Scripts.Utils.Log;
using Assets.Scripts.Utils.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI
{
    public class UIContainer : MonoBehaviourWithLog, IGlobalScalingUIScript
    {
        public RouteTrainingController routeTrainingController;
        public FreeRideTrainingController warmupController;
        public FreeRideTrainingController cooldownController;
        public SettingsController settingsController;
        public MessagingController messagingController;
        public Image loadingImage;
        public Text loadingInfoText;
        public SplitsWrapperScript splits;
        public ResultsWrapperScript results;
        public RouteResultsDialogScript routeResults;
        public OnlineRaceResultsDialogScript onlineRaceResults;
        public CurrentValuesPanelScript currentValuesPanel;
        public FlashMessageScript flashMessage;
        public TrainingDialogScript cooldownDialog;
        public GearingScript gearingNormal;
        public GearingScript gearingMobile;
        public TrainingDialogScript warmupDialog;
        public OnlineRaceCountdownDialogScript onlineRacewarmupDialogScript;
        public StartTrainingDialogScript startTrainingDialog;
        public TrainingFinishedDialogScript trainingFinishedDialog;
        public StartRaceCountdownDialogScript startRaceCountdownDialog;
        public PartiallyModalDialogScript trainingPausedDialog;
        public PartiallyModalDialogScript trainingAutoStoppedDialog;
        public EndTrainingConfirmationDialog endTrainingConfirmationDialog;
        public ErrorDialogScript errorDialog;
        public Image modalOverlay;
        public Image partialModalOverlay;
        public Button pauseButton;
        public Button endRaceButton;
        public Button lapButton;
        public Button changeViewButton;
        public Canvas leftPanel;
        public Canvas trainingButtons;
        public Canvas secondaryView;
        public TrainingPagerController trainingPager;

        public GameObject altitudeChartPrefab;
        [HideInInspector]
        public AltitudeChart altitudeChart;

        public GameObject detailAltitudeChartPrefab;
        [HideInInspector]
        public DetailAltitudeChart detailAltitudeChart;
        private GameObject detailAltitudeChartGameObject;

        /// <summary>
        /// Set only at the end of Initialize and cleared by Destroy; Update skips all HUD work
        /// while it is false.
        /// </summary>
        public bool Initialized { get; private set; }
        public NetworkController NetworkController { get; set; }
        /// <summary>
        /// These labels are joined with commas in the loading text.
        /// </summary>
        private readonly string MPInfoString = "initializing multiplayer";
        private readonly string UnloadingInfoString = "unloading";

        /// <summary>
        /// Captured once in Initialize and not re-read afterwards.
        /// </summary>
        private bool phoneSize;
        private GearingScript gearing;

        public void Initialize()
        {
            // A second call would duplicate the charts and the repeating timer.
            if (Initialized)
            {
                return;
            }
            // The chart is parented under this container.
            GameObject go = Instantiate(altitudeChartPrefab, transform);
            go.transform.SetSiblingIndex(modalOverlay.transform.GetSiblingIndex());
            altitudeChart = go.GetComponent<AltitudeChart>();
            altitudeChart.Initialize(routeTrainingController, settingsController);
            altitudeChart.transform.SetSiblingIndex(5);
            go.GetComponent<RiderPositionDragger>().Initialize(routeTrainingController, settingsController);

            // The detail chart lives in the left panel at sibling index 1.
            detailAltitudeChartGameObject = Instantiate(detailAltitudeChartPrefab, leftPanel.transform);
            detailAltitudeChartGameObject.transform.SetSiblingIndex(1);
            detailAltitudeChart = detailAltitudeChartGameObject.GetComponent<DetailAltitudeChart>();
            detailAltitudeChart.Initialize(routeTrainingController, settingsController);

            // Must follow the altitudeChart assignment because it reads that chart's
            // RiderPositionDragger.
            InitializeFromTrainingMode(routeTrainingController.RaceMode);
            GetComponent<SecondaryViewScript>().enabled = true;
            // The timer refers to the method by name; Destroy cancels it with the same name.
            InvokeRepeating("UpdateAltitudeCharts", 0f, 0.5f);
            gearing = gearingNormal;
            phoneSize = UIUtils.IsPhone;
            settingsController.SetGlobalUIScale();
            Initialized = true;
        }

        public void Destroy()
        {
            if (!Initialized)
            {
                return;
            }

            // The timer is cancelled before the charts are destroyed so its callback cannot reach
            // destroyed objects.
            CancelInvoke("UpdateAltitudeCharts");
            Destroy(altitudeChart.gameObject);
            Destroy(detailAltitudeChart.gameObject);
            results.Destroy();
            splits.Destroy();
            startRaceCountdownDialog.CancelCountdown();
            warmupDialog.SetVisibility(false);
            onlineRacewarmupDialogScript.SetVisibility(false);
            cooldownDialog.SetVisibility(false);
            Initialized = false;
        }

        private void Update()
        {
            // Loading means one of three things: the route controller is not initialized, it is
            // destroying, or network initialization has not completed.
            bool loading = !routeTrainingController.Initialized || routeTrainingController.Destroying || !messagingController.IsNetworkInitializationCompleted();
            // Text is shown only once the route controller is initialized, so the first load keeps
            // whatever text was set elsewhere.
            if (loading && routeTrainingController.Initialized)
            {
                // Starts null so the first label is used alone and later labels follow a comma.
                // For example, with the network pending while destroying, the text reads
                // "initializing multiplayer,unloading...".
                string infoText = null;
                if (!messagingController.IsNetworkInitializationCompleted())
                {
                    infoText = string.IsNullOrEmpty(infoText) ? MPInfoString : infoText + "," + MPInfoString;    
                }
                if (routeTrainingController.Destroying || routeTrainingController.Canceling)
                {
                    infoText = string.IsNullOrEmpty(infoText) ? UnloadingInfoString : infoText + "," + UnloadingInfoString;
                }
                ShowLoadingInfoText(infoText + "...");
            }
            // The overlay follows the loading flag on every frame, on and off.
            loadingImage.gameObject.SetActive(loading);
            if (loading)
            {
                return;
            }
            if (!Initialized)
            {
                return;
            }
            RouteRealRider mainRider = routeTrainingController.MainRider;
            if (mainRider == null)
            {
                return;
            }

            // Gears are shown only for bikes that have gears, and their canvas is enabled only
            // while the training runs.
            gearing.gameObject.SetActive(mainRider.BikeGearCount > 0);
            gearing.gameObject.GetComponent<Canvas>().enabled = routeTrainingController.Training.IsRunning;
            // Online races use the race clock; other rides use the training's running time cast to
            // float.
            UpdateCurrentValuesPanel(mainRider, routeTrainingController.OnlineRace ? routeTrainingController.OnlineRaceTime : (float)routeTrainingController.Training.RunningTime);
            UpdateDialogsVisibility();
            // Results are pushed every frame while the rider is at the finish in race mode;
            // UpdateResultsDialog drops them unless a results dialog is active.
            if (mainRider.IsAtFinish && routeTrainingController.RaceMode)
            {
                UpdateResultsDialog(mainRider, routeTrainingController.OnlineRace ? routeTrainingController.OnlineRaceFinishTime : routeTrainingController.Training.RunningTime);
            }

            // Compact layout applies on phones or above a scale of 1.1. On the statistics page the
            // secondary view and detail chart are hidden, and the main chart is kept only on
            // non-phones above 1.2. For example, at 1.15 the chart is hidden, while at 1.25 it
            // stays. The activeInHierarchy checks make these toggles fire only when the current
            // state differs.
            if (phoneSize || settingsController.GlobalScale > 1.1f)
            {
                if (trainingPager.GetCurrentPage() == TrainingPagerController.Page.Statistics && (altitudeChart.gameObject.activeInHierarchy || detailAltitudeChart.gameObject.activeInHierarchy))
                {
                    if (secondaryView != null)
                    {
                        secondaryView.gameObject.SetActive(false);
                    }
                    altitudeChart.gameObject.SetActive(!phoneSize && settingsController.GlobalScale > 1.2f);
                    detailAltitudeChart.gameObject.SetActive(false);
                }
                else if ((trainingPager.GetCurrentPage() != TrainingPagerController.Page.Statistics) && (!altitudeChart.gameObject.activeInHierarchy || !detailAltitudeChart.gameObject.activeInHierarchy))
                {
                    if (secondaryView != null)
                    {
                        secondaryView.gameObject.SetActive(true);
                    }
                    altitudeChart.gameObject.SetActive(true);
                    detailAltitudeChart.gameObject.SetActive(settingsController.Settings.altitudeDetail);
                }
            }
            else
            {
                // Normal layout always shows the secondary view and main chart; the detail chart
                // follows the setting.
                if (secondaryView != null)
                {
                    secondaryView.gameObject.SetActive(true);
                }
                altitudeChart.gameObject.SetActive(true);
                detailAltitudeChart.gameObject.SetActive(settingsController.Settings.altitudeDetail);
            }
        }

        private void UpdateDialogsVisibility()
        {
            // Every flag is applied at the end, so each of these dialogs is shown or hidden on
            // every frame; SetDialogVisibility ignores calls that change nothing.
            bool showTrainingPausedDialog = false;
            bool showStartTrainingDialog = false;
            bool showTrainingFinishedDialog = false;
            bool showTrainingAutoStoppedDialog = false;

            var warmupState = warmupController.Training.State;
            var cooldownState = cooldownController.Training.State;
            var mainTrainingState = routeTrainingController.Training.State;

            // A warmup that has finished closes whichever warmup dialog is open.
            if (warmupState == TrainingState.Finished)
            {
                if (warmupDialog.IsVisible || onlineRacewarmupDialogScript.IsVisible)
                {
                    SetWarmupVisibility(false);
                }
            }

            // In online races the warmup dialog opens by itself while warmup has never started.
            if (warmupState == TrainingState.NeverStarted 
                && !onlineRacewarmupDialogScript.IsVisible 
                && routeTrainingController.OnlineRace)
            {
                SetWarmupVisibility(true);
            }

            if (cooldownState == TrainingState.Finished && cooldownDialog.IsVisible)
            {
                SetCooldown(false);
            }

            // Main-training dialogs are decided only when neither warmup nor cooldown is running
            // or paused; otherwise all flags stay false and those dialogs close.
            if (warmupState != TrainingState.Running && warmupState != TrainingState.Paused
                && cooldownState != TrainingState.Running && cooldownState != TrainingState.Paused)
            {
                currentValuesPanel.SetUIFromTrainingState(mainTrainingState);

                if (mainTrainingState == TrainingState.Paused)
                {
                    // Pausing at the finish counts as finished rather than paused.
                    if (routeTrainingController.MainRider.IsAtFinish) showTrainingFinishedDialog = true;
                    else showTrainingPausedDialog = true;
                }
                else if (mainTrainingState == TrainingState.NeverStarted)
                {
                    if (routeTrainingController.Initialized)
                    {
                        startTrainingDialog.SetWarmupButtonVisibility(settingsController.Settings.warmUp);
                        // The start dialog is never shown for online races, and in race mode it
                        // hides while the countdown runs.
                        showStartTrainingDialog = !routeTrainingController.OnlineRace 
                                                  && (routeTrainingController.RaceMode ? !startRaceCountdownDialog.CountdownRunning : true);
                    }
                }
                else if (mainTrainingState == TrainingState.Finished)
                {
                    if (routeTrainingController.MainRider.IsAtFinish) showTrainingFinishedDialog = true;
                    else if (routeTrainingController.AutoStopped) showTrainingAutoStoppedDialog = true;
                }
            }

            SetDialogVisibility(trainingPausedDialog, showTrainingPausedDialog);
            SetDialogVisibility(startTrainingDialog, showStartTrainingDialog);
            // In race mode the finished dialog also needs the online race results canvas to be
            // enabled, and the route results dialog opens with it.
            bool showRaceFinished = routeTrainingController.RaceMode ? showTrainingFinishedDialog && onlineRaceResults.GetComponent<Canvas>().enabled : showTrainingFinishedDialog;
            SetDialogVisibility(trainingFinishedDialog, showRaceFinished);
            SetDialogVisibility(routeResults, showTrainingFinishedDialog && routeTrainingController.RaceMode);
            SetDialogVisibility(trainingAutoStoppedDialog, showTrainingAutoStoppedDialog);
        }

        private void UpdateResultsDialog(RealRider rider, double time)
        {
            // Results are only added while one of the two results dialogs is active.
            if (!routeResults.gameObject.activeSelf && !onlineRaceResults.gameObject.activeSelf)
            {
                return;
            }

            if (routeTrainingController.OnlineRace)
            {
                onlineRaceResults.AddResults(rider, time);
            }
            else
            {
                routeResults.AddResults(rider, time);
            }
        }

        private void InitializeFromTrainingMode(bool raceMode)
        {
            splits.gameObject.SetActive(raceMode);
            // Dragging the rider position along the chart is allowed only outside race mode.
            altitudeChart.GetComponent<RiderPositionDragger>().enabled = !raceMode;

            startTrainingDialog.RaceMode = raceMode;
            trainingFinishedDialog.RaceMode = raceMode;
            endTrainingConfirmationDialog.RaceMode = raceMode;
            pauseButton.gameObject.SetActive(!raceMode);
            endRaceButton.gameObject.SetActive(raceMode);
        }

        public DetailAltitudeChart GetDetailAltitudeChart()
        {
            return detailAltitudeChart;
        }

        private void UpdateAltitudeCharts()
        {
            altitudeChart.UpdateRiders();
            detailAltitudeChart.UpdateRiders();
        }

        public void OnPedalingChanged(UnityEngine.Object sender, PedalingChange change)
        {
            // Online races ignore pedaling changes entirely.
            if (routeTrainingController.OnlineRace)
            {
                return;
            }

            // Stopping pedaling ends a running warmup or cooldown; starting to pedal starts a
            // prepared route training unless a warmup is in progress.
            if (sender == warmupController)
            {
                if (warmupController.Training.IsRunning && !change.IsPedaling)
                {
                    FinishWarmup();
                }
            }
            else if (sender == cooldownController)
            {
                if (cooldownController.Training.IsRunning && !change.IsPedaling)
                {
                    FinishCooldown();
                }
            }
            else if (sender == routeTrainingController)
            {  
                if (routeTrainingController.Training.IsPrepared && !warmupController.Training.InProgress
                    && change.IsPedaling)
                {
                    StartTraining();
                }
            }
        }

        public void OnLapButtonClick()
        {
            routeTrainingController.Lap();
            flashMessage.ShowFlashMessage("New lap created!");
        }

        public void ShowEndTrainingConfirmationDialog()
        {
            SetDialogVisibility(endTrainingConfirmationDialog, true);
        }

        public void HideEndTrainingConfirmationDialog()
        {
            SetDialogVisibility(endTrainingConfirmationDialog, false);
        }

        public void UpdateCurrentValuesPanel(RealRider rider, float trainingTime)
        {
            currentValuesPanel.UpdateValues(rider, trainingTime, routeTrainingController.Training.State);
        }

        public void FlashMessageButtonClick()
        {
            flashMessage.Hide();
        }

        public void SetDetailAltitudeChartVisibility(bool show)
        {
            detailAltitudeChart.gameObject.SetActive(show);
        }

        public void ShowLoadingInfoText(string text)
        {
            loadingInfoText.text = text;
        }

        public void SetLoadingUIVisibility(bool visible)
        {
            for (int i = 0; i < loadingImage.transform.childCount; ++i)
            {
                loadingImage.transform.GetChild(i).gameObject.SetActive(visible);
            }
        }

        public void ShowErrorDialog(string title, System.Action action)
        {
            // The loading overlay's children are hidden so they do not sit alongside the error.
            SetLoadingUIVisibility(false);
            errorDialog.message.text = title;
            // Clearing listeners first stops callbacks from earlier calls from firing again.
            errorDialog.button.onClick.RemoveAllListeners();
            errorDialog.button.onClick.AddListener(() =>
            {
                // The caller's action runs before the dialog closes.
                action();
                SetDialogVisibility(errorDialog, false);
            });
            SetDialogVisibility(errorDialog, true);
        }

        public void StartWarmup()
        {
            SetWarmupVisibility(true);
            warmupController.StartRide();
        }

        public void FinishWarmup()
        {
            SetWarmupVisibility(false);
            warmupController.FinishRide();
            // Finishing warmup in an online race quits through messaging; otherwise it moves on to
            // the training.
            if (routeTrainingController.OnlineRace)
            {
                messagingController.Quit();
            }
            else
            {
                StartTraining();
            }
        }

        public void StartTraining()
        {
            // Race mode starts a countdown with 10.0f instead of the ride, and repeated calls are
            // ignored while the countdown runs.
            if (routeTrainingController.RaceMode)
            {
                if (!startRaceCountdownDialog.CountdownRunning)
                {
                    startRaceCountdownDialog.gameObject.SetActive(true);
                    startRaceCountdownDialog.StartCountdown(10.0f);
                }
            }
            else
            {
                routeTrainingController.StartRide();
            }
        }

        public void FinishTraining()
        {
            // Cooldown follows the finish, and it may quit at once when cooldown is disabled in
            // settings.
            routeTrainingController.FinishRide();
            StartCooldown();
        }

        public void StartCooldown()
        {
            SetCooldown(true);
        }

        public void SetGlobalUIScale(float scale)
        {
            // The reference height is divided by scale, which makes the UI larger as scale grows.
            // For example, scale 2 on a non-phone gives 1024×384, and on a phone 1024×160.
            float height = UIUtils.IsPhone ? 320 : 768; // bigger for phone because too small
            GetComponent<CanvasScaler>().referenceResolution = new Vector2(1024, height / scale);
        }

        public void FinishCooldown()
        {
            cooldownController.FinishRide();
            SetCooldown(false);
            messagingController.Quit();
        }

        private void SetDialogVisibility(DialogScript dialog, bool show)
        {
            // Null dialogs and unchanged states return early, so per-frame calls do not re-toggle
            // the overlays.
            if (dialog == null || dialog.IsVisible == show)
            {
                return;
            }

            // The modal overlay follows whichever modal dialog last changed state.
            if (dialog.modal)
            {
                modalOverlay.gameObject.SetActive(show);
            }

            if (dialog.partiallyModal)
            {
                // The partial overlay is shown only over the statistics page, and the dialog is
                // told whether that page is visible.
                bool statsVisible = trainingPager.GetCurrentPage() == TrainingPagerController.Page.Statistics;
                partialModalOverlay.gameObject.SetActive(statsVisible && show);
                // If the dialog lacks a PartiallyModalDialogScript component, the call is skipped.
                dialog.GetComponent<PartiallyModalDialogScript>()?.SetVisibility(show, statsVisible);
            }
            else
            {
                dialog.SetVisibility(show);
            }
        }

        private void SetCooldown(bool visible)
        {
            // Runs on both show and hide; it is a no-op once the page is gone.
            trainingPager.RemoveStatisticsPage();
            // With cooldown disabled, showing cooldown quits immediately and hiding it does
            // nothing.
            if (settingsController.Settings.coolDown)
            {
                cooldownDialog.SetVisibility(visible);
                if (visible)
                {
                    cooldownController.StartRide();
                }
            }
            else
            {
                if (visible && !settingsController.Settings.coolDown)
                {
                    messagingController.Quit();
                }
            }
        }

        private void SetWarmupVisibility(bool visible)
        {
            // Online races use their own warmup dialog.
            if (routeTrainingController.OnlineRace)
            {
                onlineRacewarmupDialogScript.SetVisibility(visible);
            }
            else
            {
                warmupDialog.SetVisibility(visible);
            }
        }
    }
}
