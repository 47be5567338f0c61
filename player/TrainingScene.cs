// The start's training scene, built in code as the scene file holds it.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Assets.Scripts.Messaging;
using Assets.Scripts.Settings;
using Assets.Scripts.Trainings.Controllers;
using Assets.Scripts.UI;
using Assets.Scripts.UI.Dialog;
using Assets.Scripts.UI.Gearing;
using Assets.Scripts.UI.MainPanel;
using Assets.Scripts.UI.Menu;
using Assets.Scripts.UI.NearbyList;
using Assets.Scripts.UI.Results;
using Assets.Scripts.UI.SecondaryView;
using Assets.Scripts.UI.Splits;
using Assets.Scripts.Utils;
using Assets.Scripts.Utils.VideoInterpolation;
using RenderHeads.Media.AVProVideo;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using UnityEngine.Video;
using static Player.SceneBuilder;

namespace Player
{
    /// <summary>
    /// The training scene, built in code as the scene file holds it. Objects that a script's field names
    /// are children named after the field (e.g. "UIContainer/startTrainingDialog"); buttons that no field
    /// names are named after what they do (e.g. "UIContainer/startTrainingDialog/StartButton").
    /// </summary>
    public partial class TrainingScene
    {
        /// <summary>
        /// These are the handles Build gives callers. Route stays null unless route poses loaded.
        /// </summary>
        public RouteTrainingController RouteTrainingController;
        public FreeRideTrainingController WarmupController;
        public FreeRideTrainingController CooldownController;
        public SettingsController SettingsController;
        public MessagingController MessagingController;
        public UIContainer UIContainer;
        public TrainingPagerController TrainingPager;
        public MenuScript Menu;
        public Route Route;

        /// <summary>
        /// One builder serves the whole build. Components shared with it early are what every later
        /// Fill resolves fields against.
        /// </summary>
        private readonly SceneBuilder builder = new SceneBuilder();
        /// <summary>
        /// Build activates these roots only after everything is built.
        /// </summary>
        private readonly List<GameObject> roots = new List<GameObject>();

        /// <summary>
        /// Builds the scene on a screen of that size (1920x1080 unless given) and wakes it; with
        /// routePosesFile, a Route holding those camera poses is in the scene too, as in an AR route's scene.
        /// </summary>
        public static TrainingScene Build(string routePosesFile = null, int screenWidth = 1920, int screenHeight = 1080)
        {
            // The resolution is set before UIUtils reads the screen size and before any object
            // exists.
            Screen.SetResolution(screenWidth, screenHeight, true);
            Assets.Scripts.Utils.UI.UIUtils.ReadOriginalScreenSize();
            TrainingScene scene = new TrainingScene();
            scene.BuildScene(routePosesFile);
            // Roots wake in the order Root made them: the camera, the controllers, UIContainer,
            // then Route if it was kept.
            scene.roots.ForEach(root => root.SetActive(true));
            return scene;
        }

        /// <summary>
        /// A root object, kept inactive until the whole scene is built (as loading a scene wakes it only
        /// once all its objects are there).
        /// </summary>
        private T Root<T>(string name, bool ui = false) where T : Component
        {
            // SetActive(false) comes before AddComponent, so the component's Awake waits for
            // Build's activation. Every root component is shared, so any field of its type in a
            // later Fill points at it.
            GameObject go = Node(null, name, ui);
            go.SetActive(false);
            roots.Add(go);
            return builder.Share(go.AddComponent<T>());
        }

        private void BuildScene(string routePosesFile)
        {
            Camera camera = Root<Camera>("Main Camera");
            // The MainCamera tag is what Camera.main finds.
            camera.gameObject.tag = "MainCamera";
            // The interpolator lives under the camera, disabled. The controller gets it through
            // videoInterpolator below.
            VideoInterpolator interpolator = Add<VideoInterpolator>(Node(camera, "VideoDisplay", false).transform);
            interpolator.enabled = false;

            RouteTrainingController = Root<RouteTrainingController>("RouteTrainingController");
            // Both free-ride controllers are shared twice: without a name by Root, then by field
            // name here. A field named cooldownController gets CooldownController by name. Any
            // other FreeRideTrainingController field gets WarmupController, the first one Root
            // shared.
            WarmupController = builder.Share(Root<FreeRideTrainingController>("WarmupController"), "warmupController");
            CooldownController = builder.Share(Root<FreeRideTrainingController>("CooldownController"), "cooldownController");
            // Only the cool-down controller gets a training type here.
            CooldownController.trainingType = Assets.Scripts.Trainings.TrainingType.CoolDown;
            SettingsController = Root<SettingsController>("SettingsController");
            MessagingController = Root<MessagingController>("MessagingController");
            Root<UserInputController>("UserInputController");
            UIContainer = Root<UIContainer>("UIContainer", true);
            if (routePosesFile != null)
            {
                Route = Root<Route>("Route");
                Route.LoadCameraPoses(new FileInfo(routePosesFile));
                // A null cameraPositions makes the Length comparison false, so null and empty
                // poses both take the else branch.
                if (Route.cameraPositions?.Length > 0)
                {
                    BuildRouteMarkers();
                }
                else
                {
                    // Poses that did not load leave no Route in the scene: the route's asset file is loaded.
                    roots.Remove(Route.gameObject);
                    // The Route is taken out of roots before Destroy, so Build never activates it.
                    Object.Destroy(Route.gameObject);
                    Route = null;
                }
            }

            RouteTrainingController rtc = RouteTrainingController;
            GameObject videoPlayer = Node(rtc, "VideoPlayer", false);
            // The player's object is inactive under the controller, so it stays off even after the
            // controller's root wakes.
            videoPlayer.SetActive(false);
            rtc.videoPlayer = videoPlayer.AddComponent<VideoPlayer>();
            rtc.videoInterpolator = interpolator;
            rtc.mediaPlayer = Add<MediaPlayer>(Node(rtc, "MediaPlayer", false).transform);
            // Sets the controller's male, female and ghost templates.
            BuildRiderPrefabs();
            rtc.mapPrefab = Prefab("Map", false);
            // The map template's controller is filled as a prefab, so fields of shared types stay
            // empty.
            builder.Fill(Add<Assets.Scripts.Map.MapController>(rtc.mapPrefab.transform), true);
            rtc.roadSignControllerPrefab = RoadSignControllerPrefab();

            // BuildUI shares the pager, nearby list, menu and find-riders scripts. It runs before
            // the controllers' Fill calls below so their fields can find those scripts.
            BuildUI();

            // Fields set above are kept because Fill skips those that already hold an object.
            builder.Fill(rtc);
            builder.Fill(WarmupController);
            builder.Fill(CooldownController);
            builder.Fill(SettingsController);
            builder.Fill(MessagingController);
        }

        private void BuildUI()
        {
            UIContainer ui = UIContainer;
            Add<Canvas>(ui);
            Add<CanvasScaler>(ui);
            SecondaryViewScript secondaryViewScript = Add<SecondaryViewScript>(ui);

            // BuildPager runs first because it sets TrainingPager, which the UI wiring below
            // reads.
            BuildPager();

            ui.leftPanel = Ui<Canvas>(ui, "leftPanel");
            BuildCurrentValuesPanel(ui.leftPanel);
            BuildNearbyList(ui.leftPanel);

            ui.trainingButtons = Ui<Canvas>(ui, "trainingButtons");
            ui.pauseButton = Button(ui.trainingButtons, "pauseButton", "Pause", RouteTrainingController.PauseRide);
            ui.endRaceButton = Button(ui.trainingButtons, "endRaceButton", "End race", ui.ShowEndTrainingConfirmationDialog);
            ui.lapButton = Button(ui.trainingButtons, "lapButton", "Lap", ui.OnLapButtonClick);
            // The lambda reads TrainingPager at click time, not now.
            ui.changeViewButton = Button(ui.trainingButtons, "changeViewButton", "Change view", () => TrainingPager.NextPage(true));
            // Menu is assigned later, by BuildMenu. The lambda reads the field at click time, so
            // it sees that value.
            Button(ui.trainingButtons, "MenuButton", "Menu", () => Menu.Show());
            Button(ui.trainingButtons, "MapZoomInButton", "+", SettingsController.MapZoomIn);
            Button(ui.trainingButtons, "MapZoomOutButton", "-", SettingsController.MapZoomOut);

            ui.secondaryView = Ui<Canvas>(ui, "secondaryView");
            // secondaryView is set before Fill, so Fill keeps this canvas instead of adding a
            // child for it.
            secondaryViewScript.secondaryView = ui.secondaryView;
            builder.Fill(secondaryViewScript);

            ui.gearingNormal = Gearing("gearingNormal", true);
            ui.gearingMobile = Gearing("gearingMobile", false);
            // Both gearing bars exist; the vertical one starts hidden.
            ui.gearingMobile.gameObject.SetActive(false);

            BuildSplits();
            ui.flashMessage = Ui<FlashMessageScript>(ui, "flashMessage");
            // The Button makes the flash message clickable, both by a user and by the player's
            // click command.
            OnClick(Add<Button>(ui.flashMessage), ui.FlashMessageButtonClick);
            Label(ui.flashMessage, "Text", "");

            ui.loadingImage = Ui<Image>(ui, "loadingImage");
            ui.loadingInfoText = Label(ui.loadingImage, "loadingInfoText", "loading...");
            ui.modalOverlay = Ui<Image>(ui, "modalOverlay");
            ui.partialModalOverlay = Ui<Image>(ui, "partialModalOverlay");
            // Both overlays start hidden.
            ui.modalOverlay.gameObject.SetActive(false);
            ui.partialModalOverlay.gameObject.SetActive(false);

            BuildDialogs();
            BuildResults();
            BuildMenu();

            ui.altitudeChartPrefab = AltitudeChartPrefab();
            ui.detailAltitudeChartPrefab = DetailAltitudeChartPrefab();
            // The container is filled last, so every field set above is kept and only the empty
            // ones get new children.
            builder.Fill(ui);
        }

        private void BuildPager()
        {
            HorizontalScrollSnap snap = Ui<HorizontalScrollSnap>(UIContainer, "TrainingPager");
            // The scroll snap gets a "Content" child.
            Node(snap, "Content");
            TrainingPager = builder.Share(Add<TrainingPagerController>(snap));
            UIContainer.trainingPager = TrainingPager;
            // The page-changed and change-end listeners drop the page number the snap passes.
            snap.OnSelectionChangeStartEvent.AddListener(TrainingPager.OnPageChangeStart);
            snap.OnSelectionPageChangedEvent.AddListener(page => TrainingPager.OnPageChanged());
            snap.OnSelectionChangeEndEvent.AddListener(page => TrainingPager.OnPageChangeEnd());

            TrainingPager.videoPagePrefab = Prefab("VideoPage");
            Add<Image>(TrainingPager.videoPagePrefab.transform);
            TrainingPager.mapPagePrefab = Prefab("MapPage");
            Add<Image>(TrainingPager.mapPagePrefab.transform);
            // No map renderer: the map's text tells what its image would show.
            Label(Ui<RawImage>(TrainingPager.mapPagePrefab.transform, "MapRawImage"), "MapText", "");
            TrainingPager.statisticsPagePrefab = Prefab("StatisticsPage");
            Add<Canvas>(TrainingPager.statisticsPagePrefab.transform);
            var statistics = Add<Assets.Scripts.UI.Statistics.StatisticsScript>(TrainingPager.statisticsPagePrefab.transform);
            // The statistics view's parts exist only after this Fill. That is why the titles are
            // set and the layout arranged afterwards.
            builder.Fill(statistics, true);
            statistics.view.ActivityStatisticsTitle.text = "Activity statistics";
            statistics.view.RouteStatisticsTitle.text = "Route statistics";
            StatisticsLayout(statistics.view);
            TrainingPager.placeholderPrefab = Prefab("PlaceholderPrefab");
            // The pager is filled after its four template fields are set.
            builder.Fill(TrainingPager);
        }

        /// <summary>
        /// The statistics page as its prefab holds it: a route and an activity section, each tab
        /// with its title and values.
        /// </summary>
        private static void StatisticsLayout(Assets.Scripts.UI.Statistics.StatisticsView v)
        {
            // Fill leaves the view's parts side by side. These moves nest them: stats holds the
            // two sections, and each section holds its title and item list.
            Under(v.stats, v.routeStats, v.activityStats);
            Under(v.routeStats, v.RouteStatisticsTitle, v.routeStatsItems);
            Under(v.activityStats, v.ActivityStatisticsTitle, v.activityStatsItems);
            Tab(v.routeStatsItems, v.DistanceToFinishTab, "To finish", v.DistanceToFinish, v.DistanceToFinishUnits);
            Tab(v.routeStatsItems, v.SlopeTab, "Slope avg/max %", v.AvgSlope, v.MaxSlope);
            Tab(v.activityStatsItems, v.DistanceTab, "Distance", v.Distance, v.DistanceUnits);
            Tab(v.activityStatsItems, v.ElevationGainTab, "Elevation gain", v.ElevationGain, v.ElevationGainUnits);
            Tab(v.activityStatsItems, v.PowerTab, "Power avg/max W", v.AvgPower, v.MaxPower);
            Tab(v.activityStatsItems, v.WpKgTab, "W/kg avg/max", v.AvgWpKg, v.MaxWpKg);
            Tab(v.activityStatsItems, v.FtpTab, "%FTP avg/max", v.AvgFTP, v.MaxFTP);
            Tab(v.activityStatsItems, v.TssTab, "TSS/IF", v.TSS, v.IF);
            Tab(v.activityStatsItems, v.SpeedTab, "Speed avg/max", v.AvgSpeed, v.MaxSpeed, v.SpeedUnits);
            Tab(v.activityStatsItems, v.EnergyTab, "Energy kJ", v.Energy);
            Tab(v.activityStatsItems, v.HeartRateTab, "Heart rate avg/max bpm", v.AvgHeartRate, v.MaxHeartRate);
            Tab(v.activityStatsItems, v.CadenceTab, "Cadence avg/max rpm", v.AvgCadence, v.MaxCadence);
        }

        /// <summary>
        /// For example, DistanceTab goes under activityStatsItems, gets a "Title" reading
        /// "Distance", then takes Distance and DistanceUnits as children.
        /// </summary>
        private static void Tab(Component items, Canvas tab, string title, params Text[] values)
        {
            Under(items, tab);
            Label(tab, "Title", title);
            Under(tab, values);
        }

        /// <summary>
        /// Reparents each child in the order given.
        /// </summary>
        private static void Under(Component parent, params Component[] children)
        {
            foreach (Component child in children)
            {
                child.transform.SetParent(parent.transform);
            }
        }

        private void BuildCurrentValuesPanel(Canvas parent)
        {
            CurrentValuesPanelScript script = Ui<CurrentValuesPanelScript>(parent, "currentValuesPanel");
            UIContainer.currentValuesPanel = script;
            // trainingTimeBackground is set before Fill, so Fill keeps this Image object rather
            // than making a bare node.
            script.currentValuesPanel = new CurrentValuesPanel
            {
                trainingTimeBackground = Ui<Image>(script, "trainingTimeBackground").gameObject,
            };
            builder.Fill(script);
            CurrentValuesPanel view = script.currentValuesPanel;
            // These moves only work after Fill, which creates the panels and texts being nested.
            Under(view.trainingTimeBackground.transform, view.trainingTime);
            Under(view.heartRatePanel, view.heartRate, view.heartRateZone, view.hrIcon);
            Under(view.cadencePanel, view.cadence, view.cadenceIcon);
            // Each value shows a "Units" text next to it.
            view.unitsKmph.text = "km/h";
            view.unitsMph.text = "mph";
            Label(view.power, "Units", "W");
            Label(view.FTP, "Units", "%FTP");
            Label(view.heartRate, "Units", "bpm");
            Label(view.cadence, "Units", "rpm");
        }

        private void BuildNearbyList(Canvas parent)
        {
            // The nearby list is shared so controller fields of its type point at it.
            NearbyListScript nearby = builder.Share(Ui<NearbyListScript>(parent, "nearbyList"));
            GameObject item = Prefab("NearbyRider");
            // The rider row is filled as a prefab, so fields of shared types stay empty.
            builder.Fill(Add<NearbyRiderDetailItem>(item.transform), true);
            nearby.nearbyRiderPrefab = item;
            builder.Fill(nearby);
        }

        private GearingScript Gearing(string name, bool horizontal)
        {
            GearingScript gearing = Ui<GearingScript>(UIContainer, name);
            Add<Canvas>(gearing);
            gearing.horizontal = horizontal;
            gearing.markerPrefab = Prefab("GearMarker");
            Add<Image>(gearing.markerPrefab.transform);
            // Fill creates buttonPlus and buttonMinus. Their labels and handlers can only be added
            // after this.
            builder.Fill(gearing);
            Label(gearing.buttonPlus, "Text", "+");
            Label(gearing.buttonMinus, "Text", "-");
            OnClick(gearing.buttonPlus, gearing.ButtonPlusClick);
            OnClick(gearing.buttonMinus, gearing.ButtonMinusClick);
            return gearing;
        }

        private void BuildSplits()
        {
            SplitsWrapperScript wrapper = Ui<SplitsWrapperScript>(UIContainer, "splits");
            UIContainer.splits = wrapper;
            Add<Canvas>(wrapper);
            SplitsScript splits = Add<SplitsScript>(wrapper);
            OnlineRaceSplitsScript onlineSplits = Add<OnlineRaceSplitsScript>(wrapper);
            // Both split scripts start disabled on the one wrapper object.
            splits.enabled = onlineSplits.enabled = false;
            // The same template serves as both the result row and the main rider's row.
            splits.resultPrefab = splits.mainRiderPrefab = Prefab("SplitResult");
            Add<Image>(splits.resultPrefab.transform);
            builder.Fill(Add<RiderSplitResult>(splits.resultPrefab.transform), true);
            builder.Fill(splits);
            // resultsGrid exists only after Fill(splits).
            Add<GridLayoutGroup>(splits.resultsGrid);
            Text distanceToSplitUnits = splits.approachingSplitPanel.distanceToSplitUnits;
            // The "to go" label is added last and then moved just after the units. If the units
            // are at index 2, it goes to index 3.
            Label(distanceToSplitUnits.transform.parent, "ToGo", "to go").transform
                .SetSiblingIndex(distanceToSplitUnits.transform.GetSiblingIndex() + 1);
            // After splits is filled, onlineSplits takes the same parts for every BaseSplitsScript
            // field instead of getting a second set.
            Copy<BaseSplitsScript>(splits, onlineSplits);
            builder.Fill(wrapper);
        }

        /// <summary>
        /// A dialog, hidden until the UI container shows it, with a "Title" when titled and the buttons.
        /// </summary>
        private T Dialog<T>(string name, string title = null, bool modal = true) where T : DialogScript
        {
            // Any Title is added first; then the dialog is hidden until the container shows it.
            // Dialogs are modal unless stated otherwise.
            T dialog = Ui<T>(UIContainer, name);
            dialog.modal = modal;
            if (title != null)
            {
                Label(dialog, "Title", title);
            }
            dialog.gameObject.SetActive(false);
            return dialog;
        }

        private void BuildDialogs()
        {
            UIContainer ui = UIContainer;
            RouteTrainingController rtc = RouteTrainingController;

            ui.startTrainingDialog = Dialog<StartTrainingDialogScript>("startTrainingDialog");
            ui.startTrainingDialog.warmupButton = Button(ui.startTrainingDialog, "warmupButton", "Warm-up", ui.StartWarmup);
            // startButtonText points at the Start button's own "Text" label.
            ui.startTrainingDialog.startButtonText = LabelOf(Button(ui.startTrainingDialog, "StartButton", "Start", ui.StartTraining));

            ui.warmupDialog = FreeRideDialog<TrainingDialogScript>("warmupDialog", "Warm-up", WarmupController);
            Button(ui.warmupDialog, "FinishButton", "Finish warm-up", ui.FinishWarmup);
            ui.cooldownDialog = FreeRideDialog<TrainingDialogScript>("cooldownDialog", "Cool-down", CooldownController);
            Button(ui.cooldownDialog, "FinishButton", "Finish cool-down", ui.FinishCooldown);
            // The online race countdown runs on the warm-up controller.
            ui.onlineRacewarmupDialogScript = FreeRideDialog<OnlineRaceCountdownDialogScript>("onlineRacewarmupDialog",
                "Race starts in", WarmupController);

            ui.trainingPausedDialog = PartiallyModal("trainingPausedDialog", "Training paused");
            Button(ui.trainingPausedDialog, "ResumeButton", "Resume", rtc.ResumeRide);
            Button(ui.trainingPausedDialog, "EndButton", "End training", ui.ShowEndTrainingConfirmationDialog);
            ui.trainingAutoStoppedDialog = PartiallyModal("trainingAutoStoppedDialog", "Training auto stopped");
            Button(ui.trainingAutoStoppedDialog, "EndButton", "OK", ui.StartCooldown);

            ui.endTrainingConfirmationDialog = Dialog<EndTrainingConfirmationDialog>("endTrainingConfirmationDialog");
            ui.endTrainingConfirmationDialog.endButtonText = LabelOf(Button(ui.endTrainingConfirmationDialog, "EndButton", "End",
                ui.HideEndTrainingConfirmationDialog, ui.FinishTraining));
            Button(ui.endTrainingConfirmationDialog, "CancelButton", "Cancel", ui.HideEndTrainingConfirmationDialog);

            ui.trainingFinishedDialog = Dialog<TrainingFinishedDialogScript>("trainingFinishedDialog");
            // Node gives UI objects a RectTransform, so this cast yields the panel.
            ui.trainingFinishedDialog.panel = Node(ui.trainingFinishedDialog, "panel").transform as RectTransform;
            ui.trainingFinishedDialog.buttonGroup = Ui<HorizontalLayoutGroup>(ui.trainingFinishedDialog.panel, "buttonGroup");
            ui.trainingFinishedDialog.startAgainButton = Button(ui.trainingFinishedDialog.buttonGroup, "startAgainButton",
                "Start again", rtc.RestartTraining);
            ui.trainingFinishedDialog.endButtonText = LabelOf(Button(ui.trainingFinishedDialog.buttonGroup, "EndButton", "End",
                ui.FinishTraining));

            // The countdown dialog does not go through Dialog. Fill guarantees
            // countdownFinishedEvent exists before the listener is added.
            ui.startRaceCountdownDialog = Ui<StartRaceCountdownDialogScript>(ui, "startRaceCountdownDialog");
            ui.startRaceCountdownDialog.gameObject.SetActive(false);
            builder.Fill(ui.startRaceCountdownDialog);
            ui.startRaceCountdownDialog.countdownFinishedEvent.AddListener(rtc.StartRide);

            ui.errorDialog = Dialog<ErrorDialogScript>("errorDialog", "Error");
            // The OK button gets no handler here.
            ui.errorDialog.button = Button(ui.errorDialog, "button", "OK");

            // These four dialogs are filled only after their hand-set fields, so Fill keeps them.
            // The other dialogs are filled in FreeRideDialog, PartiallyModal or above, so each
            // dialog is filled once.
            foreach (DialogScript dialog in new DialogScript[] { ui.startTrainingDialog, ui.trainingFinishedDialog,
                ui.endTrainingConfirmationDialog, ui.errorDialog })
            {
                builder.Fill(dialog);
            }
        }

        private T FreeRideDialog<T>(string name, string title, FreeRideTrainingController controller) where T : TrainingDialogScript
        {
            T dialog = Dialog<T>(name, title, false);
            // Without this, Fill would point trainingController at the first shared free-ride
            // controller, WarmupController, even for the cool-down dialog.
            dialog.trainingController = controller;
            builder.Fill(dialog);
            // CurrentPowerText and HeartRateText exist only after Fill, so their units come after
            // it.
            Label(dialog.Dialog.CurrentPowerText, "Units", "W");
            Label(dialog.Dialog.HeartRateText, "Units", "bpm");
            Button(dialog, "IncreaseButton", "+", dialog.IncreaseResistance);
            Button(dialog, "DecreaseButton", "-", dialog.DecreaseResistance);
            return dialog;
        }

        private PartiallyModalDialogScript PartiallyModal(string name, string title)
        {
            PartiallyModalDialogScript dialog = Dialog<PartiallyModalDialogScript>(name, title, false);
            ((DialogScript)dialog).partiallyModal = true;
            // Unlike the other dialogs, partially modal ones carry an Image.
            Add<Image>(dialog);
            builder.Fill(dialog);
            return dialog;
        }

        private void BuildResults()
        {
            ResultsWrapperScript results = Ui<ResultsWrapperScript>(UIContainer, "results");
            UIContainer.results = results;
            // The results start with their canvas and both dialog scripts disabled.
            Add<Canvas>(results).enabled = false;
            Add<Image>(results);
            RouteResultsDialogScript route = UIContainer.routeResults = Add<RouteResultsDialogScript>(results);
            OnlineRaceResultsDialogScript online = UIContainer.onlineRaceResults = Add<OnlineRaceResultsDialogScript>(results);
            route.enabled = online.enabled = false;
            ((DialogScript)route).partiallyModal = true;
            route.resultPrefab = Prefab("Result");
            Add<Image>(route.resultPrefab.transform);
            builder.Fill(Add<ResultScript>(route.resultPrefab.transform), true);
            builder.Fill(route);
            // Fill(online) comes after Copy. Since Fill skips set fields, it only adds what Copy
            // left empty.
            Copy<BaseResultsDialogScript>(route, online);
            builder.Fill(online);
            builder.Fill(results);
            // The whole results object is hidden after filling.
            results.gameObject.SetActive(false);
        }

        private void BuildMenu()
        {
            UIContainer ui = UIContainer;
            // The menu is shared and stored in Menu, which the Menu button's lambda reads.
            MenuScript menu = Menu = builder.Share(Ui<MenuScript>(ui, "menu"));
            Assets.Scripts.UI.Menu.Menu view = new Assets.Scripts.UI.Menu.Menu();
            view.menuButtons = Ui<Canvas>(menu, "menuButtons");
            view.trainingPagesButtons = Ui<Canvas>(view.menuButtons, "trainingPagesButtons");
            // Each page button moves the pager, then hides the menu.
            view.videoButton = MenuButton(view.trainingPagesButtons, "videoButton", "Video", () => TrainingPager.GoToPage(0), menu.Hide);
            view.mapButton = MenuButton(view.trainingPagesButtons, "mapButton", "Map", () => TrainingPager.GoToPage(1), menu.Hide);
            view.statisticsButton = MenuButton(view.trainingPagesButtons, "statisticsButton", "Statistics",
                () => TrainingPager.GoToPage(2), menu.Hide);
            view.utilityButtons = Ui<Canvas>(view.menuButtons, "utilityButtons");
            // The Nearby and Pedal data buttons get no handlers here.
            view.nearbyButton = MenuButton(view.utilityButtons, "nearbyButton", "Nearby");
            view.pedalDataButton = MenuButton(view.utilityButtons, "pedalDataButton", "Pedal data");
            view.lapButton = MenuButton(view.utilityButtons, "lapButton", "Lap", ui.OnLapButtonClick, menu.Hide);
            view.settingsButton = MenuButton(view.utilityButtons, "settingsButton", "Settings", menu.ShowSettings);
            view.findRidersButton = MenuButton(view.utilityButtons, "findRidersButton", "Find riders", menu.ShowFindRider);
            view.endButton = MenuButton(view.utilityButtons, "endButton", "End", ui.ShowEndTrainingConfirmationDialog, menu.Hide);
            Button(view.menuButtons, "CloseButton", "Close", menu.Hide);

            view.settingsPanel = Ui<Canvas>(menu, "settingsPanel");
            view.settingsPanel.gameObject.SetActive(false);
            view.settingsItems = Ui<Canvas>(view.settingsPanel, "settingsItems");
            view.settingsScrollbar = Node(view.settingsPanel, "settingsScrollbar").transform as RectTransform;
            // OK hides the settings first, then applies them.
            Button(view.settingsPanel, "CloseButton", "OK", menu.HideSettings, SettingsController.Apply);
            BuildSettings(view.settingsPanel, view.settingsItems);

            view.findRidersPanel = Ui<Canvas>(menu, "findRidersPanel");
            view.findRidersPanel.gameObject.SetActive(false);
            // Find riders is shared so fields of its type find it.
            FindRidersScript findRiders = builder.Share(Add<FindRidersScript>(view.findRidersPanel));
            findRiders.panel = view.findRidersPanel;
            findRiders.riderSearchResultPrefab = Prefab("SearchResult");
            FindRidersSearchResultScript result = Add<FindRidersSearchResultScript>(findRiders.riderSearchResultPrefab.transform);
            builder.Fill(result, true);
            // Clicking a search result row calls Follow on that row's script.
            OnClick(Add<Button>(result), result.Follow);
            builder.Fill(findRiders);
            // searchInput exists only after Fill(findRiders).
            findRiders.searchInput.onValueChanged.AddListener(findRiders.UpdateResults);
            Button(view.findRidersPanel, "CloseButton", "Close", menu.HideFindRider);

            // The hand-built view is assigned before Fill, so the buttons and panels made here
            // stay.
            menu.view = view;
            builder.Fill(menu);
        }

        /// <summary>
        /// A menu button: a VTButton with an "Image" and a "Text".
        /// </summary>
        private static VTButton MenuButton(Component parent, string name, string label, params UnityEngine.Events.UnityAction[] handlers)
        {
            // Unlike Button, a menu button carries an "Image" child as well as the "Text".
            VTButton button = Ui<VTButton>(parent, name);
            Ui<Image>(button, "Image");
            Label(button, "Text", label);
            OnClick(button, handlers);
            return button;
        }

        private void BuildSettings(Canvas panel, Canvas items)
        {
            SettingsController sc = SettingsController;
            SettingsScript settings = Add<SettingsScript>(panel);
            // The reality level slider sits one level down, under a "realityLevel" node.
            settings.realityLevelSlider = Ui<Slider>(Node(items, "realityLevel").transform, "realityLevelSlider");
            // Filling under items puts the other controls inside settingsItems rather than on the
            // panel.
            builder.Fill(settings, items.transform);
            settings.realityLevelTitle.text = "Reality level";
            settings.simulatorPowerTitle.text = "Simulator power";
            settings.secondaryViewTitle.text = "Secondary view";
            settings.cameraDistanceDropdown.AddOptions(new List<string> { "Near", "Far", "Me" });
            settings.mapTypeDropdown.AddOptions(new List<string> { "Map", "Satellite" });
            // Each scaling factor becomes a whole percent; for example, 0.75 shows as "75%".
            settings.globalScalingDropdown.AddOptions(SettingsController.GlobalScalingValues.Select(v => $"{v * 100:0}%").ToList());

            // OnChecked links each toggle's slider to the toggle and the toggle's change to the
            // controller.
            OnChecked(settings.autoPauseToggle, sc.UpdateAutoPause);
            OnChecked(settings.mapTerrainToggle, sc.UpdateMapTerrain);
            OnChecked(settings.altitudeDetailToggle, sc.UpdateAltitudeDetail);
            OnChecked(settings.warmupToggle, sc.UpdateWarmup);
            OnChecked(settings.cooldownToggle, sc.UpdateCooldown);
            OnChecked(settings.secondaryViewToggle, sc.UpdateSecondaryView);
            OnChecked(settings.autoloopToggle, sc.UpdateAutoloop);
            OnChecked(settings.videoSmoothToggle, sc.UpdateVideoSmmoth);
            settings.mapCameraDistanceSlider.onValueChanged.AddListener(sc.UpdateMapCameraDistance);
            settings.mapCameraAngleSlider.onValueChanged.AddListener(sc.UpdateMapCameraAngle);
            settings.simulatorPowerSlider.onValueChanged.AddListener(sc.UpdateSimulatorPower);
            // The reality level goes straight to the route controller, not through the settings
            // controller.
            settings.realityLevelSlider.onValueChanged.AddListener(v => RouteTrainingController.RealityLevel = v);
            settings.cameraDistanceDropdown.onValueChanged.AddListener(sc.UpdateCameraDistance);
            settings.mapTypeDropdown.onValueChanged.AddListener(sc.UpdateMapType);
            settings.qualityDropDown.onValueChanged.AddListener(sc.UpdateGraphicsQualityLevel);
            settings.globalScalingDropdown.onValueChanged.AddListener(sc.SetUIScaling);
        }
    }
}
