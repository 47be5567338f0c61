/*
 * Checks what the training screens show and do: pause, end and start-again dialogs, errors,
 * cool-down, a race with splits and results, current values, statistics and laps, the pager and
 * the map camera. Each test builds a GameRun, mostly with RideTests.Ready, clicks UI paths through
 * Input and compares the texts from Screen, using Shows to require several texts at once. Some
 * tests add an HttpServer for avatars or an empty temporary video file, and the map test reads the
 * camera's transform.
 */
using System;
using System.IO;
using System.Linq;
using Assets.Scripts.Map;
using Assets.Scripts.Messaging.Data;
using Assets.Scripts.Routes;
using Assets.Scripts.Routes.Splits;
using Assets.Scripts.UI;
using Assets.Scripts.Trainings;
using UnityEngine;
using Xunit;
using static Training.Tests.Scene.RideTests;

namespace Training.Tests.Scene
{
    /// <summary>
    /// The training screens as the player shows them: dialogs, race mode, current values,
    /// statistics, laps, pager and map.
    /// </summary>
    public class ScreensATests
    {
        /// <summary>
        /// The screen is read once, so all texts come from the same frame; with no texts the result
        /// is true.
        /// </summary>
        private static bool Shows(GameRun game, params string[] texts)
        {
            var screen = game.Screen();
            return texts.All(screen.Contains);
        }

        [Fact]
        public void TrainingDialogsPauseEndOrStartAgain()
        {
            // An 8 m route, so the ride at 700 W ends quickly.
            var game = Ready(FlatRoute(8));
            var controller = game.Scene.RouteTrainingController;
            // No warm-up, as warmUp is not set.
            Assert.DoesNotContain("Warm-up", game.Screen());

            game.Input("click UIContainer/startTrainingDialog/StartButton");
            game.Input("click UIContainer/trainingButtons/pauseButton");
            // A frame after the click lets the pause dialog appear before the screen is read.
            game.Frame();
            Assert.True(Shows(game, "Training paused", "Resume", "End training"));
            game.Input("click UIContainer/trainingPausedDialog/EndButton");
            Assert.True(Shows(game, "Do you want to end the training?", "End Training", "Cancel"));
            game.Input("click UIContainer/endTrainingConfirmationDialog/CancelButton");
            game.Input("click UIContainer/trainingPausedDialog/ResumeButton");
            game.Frame();
            Assert.True(controller.Training.IsRunning);
            Assert.DoesNotContain("Training paused", game.Screen());

            Assert.True(Ride(game, 700, () => Shows(game, "Start again", "End Training")));
            game.Input("click UIContainer/trainingFinishedDialog/panel/buttonGroup/startAgainButton");
            game.Frame();
            Assert.True(controller.Training.IsRunning);
            // Start again puts the rider back at 0 m, to one decimal.
            Assert.Equal(0, controller.MainRider.RouteDistance, 1);
            Assert.DoesNotContain("Start again", game.Screen());
        }

        [Fact]
        public void ErrorDialogButtonQuits()
        {
            // No environment or rider is sent: the route alone raises the error.
            var game = new GameRun();
            var route = FlatRoute(80);
            // A path to a video that does not exist, which gives the video loading error.
            route.videoUrl = Path.Combine(Path.GetTempPath(), "no-such-video.mp4");
            route.videoPoints = new[] { new VideoPoint { distance = 0, time = 0 }, new VideoPoint { distance = 80, time = 10 } };
            game.Send("set_route", route);
            Assert.True(game.RunUntil(() => Shows(game, "Error", "Video loading error.")));

            game.Input("click UIContainer/errorDialog/button");
            Assert.Single(game.Sent("quit"));
            Assert.DoesNotContain("Video loading error.", game.Screen());
        }

        [Fact]
        public void CooldownShowsItsValuesStepsDownAndQuitsWhenFinished()
        {
            var game = Ready(FlatRoute(100), new EnvironmentData { coolDown = true });
            game.Input("click UIContainer/startTrainingDialog/StartButton");
            game.Input("click UIContainer/trainingButtons/pauseButton");
            game.Frame();
            game.Input("click UIContainer/trainingPausedDialog/EndButton");
            game.Input("click UIContainer/endTrainingConfirmationDialog/EndButton");
            Assert.True(game.Scene.CooldownController.Training.IsRunning);
            // No quit while the cool-down runs.
            Assert.Empty(game.Sent("quit"));

            game.Input("click UIContainer/cooldownDialog/DecreaseButton");
            Assert.True(game.RunUntil(() =>
            {
                // A heart-rate sample every frame, so the 120 bpm value shows.
                game.Send("add_sample", new AddSampleData { ID = UserID, type = 1, value = 120 });
                return Shows(game, "Cool-down", "95", "W", "120", "bpm", "00:00:01", "Finish cool-down");
            }, 3));
            // One decrease gives 95 W sent to the trainer.
            Assert.Equal(95, game.LastSent<SetPowerData>("set_power").power);

            game.Input("click UIContainer/cooldownDialog/FinishButton");
            Assert.True(game.Scene.CooldownController.Training.IsFinished);
            Assert.Single(game.Sent("quit"));
            Assert.DoesNotContain("Cool-down", game.Screen());
        }

        [Fact]
        public void RaceCountsDownShowsSplitsAndTheResults()
        {
            var game = new GameRun();
            var route = FlatRoute(16);
            route.race = true;
            // The avatar server answers every request with 404 and an empty body; the race still
            // shows.
            using var avatars = new HttpServer(path => (404, Array.Empty<byte>()));
            game.Send("set_environment", new EnvironmentData { avatarBaseUrl = avatars.Url + "avatar/" });
            game.Send("set_route", route);
            game.Send("add_rider", new AddRiderData { ID = UserID, name = "Anna", weight = 70, ftp = 250 });
            // The first rider's values (1, 2) are far below the second's (100, 200), so the main
            // rider finishes between them at both splits.
            UserSplitResult[] Records(double bob, double carl) => new[]
            {
                new UserSplitResult(1, "Bob", bob, 1), new UserSplitResult(2, "Carl", carl, 2),
            };
            game.Send("set_splits", new SetSplitsData
            {
                splits = new[]
                {
                    new SplitResult { name = "Bridge", distance = 6, results = Records(1, 100) },
                    new SplitResult { name = "Finish", distance = 16, results = Records(2, 200) },
                },
            });
            // Before the start the dialog shows the first split, the 6 m to go and both recorded
            // riders.
            Assert.True(game.RunUntil(() => Shows(game, "Start Race", "Bridge", "6", "to go", "Bob", "Carl")));
            // The avatar for user 2 is requested under the environment's base URL.
            Assert.True(game.RunUntil(() => avatars.Requested("/avatar/2"), 3));
            var training = game.Scene.RouteTrainingController.Training;

            game.Input("click UIContainer/startTrainingDialog/StartButton");
            game.Frame();
            // The countdown starts at 10 on the first frame, and GO! follows within 11 s.
            Assert.True(Shows(game, "10"));
            Assert.DoesNotContain("Start Race", game.Screen());
            Assert.True(game.RunUntil(() => Shows(game, "GO!"), 11));
            Assert.True(training.IsRunning);

            // At 800 W the main rider is ranked second at the Bridge split.
            Assert.True(Ride(game, 800, () => Shows(game, "Bridge Result", "Anna", "Rank #2")));
            Assert.True(Ride(game, 800, () => training.IsFinished));
            Assert.True(game.RunUntil(() => Shows(game, "End Race"), 6));
            var screen = game.Screen();
            int bob = screen.IndexOf("Bob"), anna = screen.IndexOf("Anna"), carl = screen.IndexOf("Carl");
            // Order on the results screen: first rider, main rider, second rider.
            Assert.True(bob > 0 && bob < anna && anna < carl);
            Assert.Equal("2.", screen[anna - 1]);
            // The first and last Anna texts are each preceded by rank 2.
            Assert.Equal("2.", screen[screen.LastIndexOf("Anna") - 1]);
            // A race offers no Start again.
            Assert.DoesNotContain("Start again", screen);
        }

        [Fact]
        public void CurrentValuesShowZonesUnitsAndDimAStoppedSensor()
        {
            var game = new GameRun();
            // unitSystem 1 shows speed in mph instead of km/h.
            game.Send("set_environment", new EnvironmentData { unitSystem = 1 });
            game.Send("set_route", FlatRoute(100));
            game.Send("add_rider", new AddRiderData
            {
                ID = UserID, name = "Anna", weight = 70, ftp = 250,
                powerZones = new Zones { bounds = { 0, 150, 250, 350 } },
                heartRateZones = new Zones { bounds = { 0, 100, 140 } },
            });
            Assert.True(game.RunUntil(() => Shows(game, "Start Training")));
            // No heart-rate value shows before a sample arrives.
            Assert.DoesNotContain("bpm", game.Screen());
            game.Input("click UIContainer/startTrainingDialog/StartButton");

            void Samples(bool cadence)
            {
                Power(game, 300);
                game.Send("add_sample", new AddSampleData { ID = UserID, type = 1, value = 120 });
                if (cadence)
                {
                    game.Send("add_sample", new AddSampleData { ID = UserID, type = 2, value = 90 });
                }
            }
            Samples(true);
            Assert.True(game.RunUntil(() => Shows(game, "00:00:01", "300", "W", "Z3", "120", "%FTP", "Z2", "bpm", "90", "rpm", "mph")));
            var view = game.Scene.UIContainer.currentValuesPanel.currentValuesPanel;
            Assert.DoesNotContain("km/h", game.Screen());
            // The shown speed is the rider's speed times about 2.24, the m/s to mph ratio.
            Assert.InRange(double.Parse(view.speed.text) / game.Scene.RouteTrainingController.MainRider.Speed, 2.1, 2.4);

            // Once cadence samples stop, cadence shows N/A within 4 s.
            Assert.True(game.RunUntil(() => { Samples(false); return view.cadence.text == "N/A"; }, 4));
            // The stopped sensor's text is dimmed while power keeps the default alpha.
            Assert.Equal(VTColor.DisabledAlpha, view.cadence.color.a);
            Assert.Equal(VTColor.DefaultTextAlpha, view.power.color.a);
        }

        [Fact]
        public void StatisticsPageFromTheMenuAndLapFlash()
        {
            var game = Ready(FlatRoute(100));
            game.Input("click UIContainer/startTrainingDialog/StartButton");
            // Rides 1.2 s at 300 W; the condition never holds, and the result is ignored.
            Ride(game, 300, () => false, 1.2);

            game.Input("click UIContainer/trainingButtons/lapButton");
            Assert.Single(game.Scene.RouteTrainingController.MainRider.Laps);
            Assert.True(Shows(game, "New lap created!"));
            // Clicking the flash message dismisses it.
            game.Input("click UIContainer/flashMessage");
            Assert.DoesNotContain("New lap created!", game.Screen());

            game.Input("click UIContainer/trainingButtons/MenuButton");
            game.Input("click UIContainer/menu/menuButtons/trainingPagesButtons/statisticsButton");
            Assert.Equal(TrainingPagerController.Page.Statistics, game.Scene.TrainingPager.GetCurrentPage());
            Assert.True(game.RunUntil(() =>
            {
                var screen = game.Screen();
                int power = screen.IndexOf("Power avg/max W");
                // Average and maximum are both 300, as the power was constant.
                return screen.Contains("Activity statistics") && power > 0 && screen[power + 1] == "300" && screen[power + 2] == "300";
            }, 2));

            game.Input("click UIContainer/trainingButtons/changeViewButton");
            Assert.DoesNotContain("Activity statistics", game.Screen());
        }

        [Fact]
        public void PagerPagesAndTheMapInTheSecondaryView()
        {
            string video = Path.Combine(Path.GetTempPath(), $"screens-a-{Guid.NewGuid():N}.mp4");
            // An empty file is enough for the route to take the video path; it is deleted once the
            // route is ready.
            File.WriteAllBytes(video, new byte[0]);
            var route = FlatRoute(100);
            route.videoUrl = video;
            route.videoPoints = new[] { new VideoPoint { distance = 0, time = 0 }, new VideoPoint { distance = 100, time = 20 } };
            var game = Ready(route, new EnvironmentData { secondaryView = true });
            File.Delete(video);
            var pager = game.Scene.TrainingPager;
            Transform map() => pager.GetMapPageGameObject().transform;
            // The map's text starts with the route's start position.
            bool mapShown() => game.Screen().Any(t => t.StartsWith("Map: 48.00000, 17.00000"));

            Assert.Equal(TrainingPagerController.Page.Video, pager.GetCurrentPage());
            game.Frame();
            // With secondaryView on, the map sits in the secondary view while the video page
            // shows.
            Assert.Equal("secondaryView", map().parent.name);
            Assert.True(mapShown());

            game.Input("click UIContainer/trainingButtons/MenuButton");
            game.Input("click UIContainer/menu/menuButtons/trainingPagesButtons/mapButton");
            game.Frame();
            Assert.Equal(TrainingPagerController.Page.Map, pager.GetCurrentPage());
            // Picking the map page moves it into the pager, as the second of three children.
            Assert.Equal(1, map().GetSiblingIndex());
            Assert.Equal(3, map().parent.childCount);
            Assert.True(mapShown());

            game.Input("click UIContainer/trainingButtons/changeViewButton");
            game.Frame();
            // Change view goes from the map to statistics, and the map returns to the secondary
            // view.
            Assert.Equal(TrainingPagerController.Page.Statistics, pager.GetCurrentPage());
            Assert.Equal("secondaryView", map().parent.name);
            Assert.True(Shows(game, "Activity statistics"));

            game.Send("set_environment", new EnvironmentData { secondaryView = false });
            // Two frames let the setting take effect before the map is checked in Content.
            game.Frame();
            game.Frame();
            Assert.Equal("Content", map().parent.name);
            Assert.False(mapShown());
            game.Input("click UIContainer/trainingButtons/changeViewButton");
            // Change view from statistics wraps round to the video page.
            Assert.Equal(TrainingPagerController.Page.Video, pager.GetCurrentPage());
            Assert.DoesNotContain("Activity statistics", game.Screen());
        }

        [Fact]
        public void MapCameraFollowsTheRiderAtTheZoomedDistanceAndAngle()
        {
            var game = Ready(FlatRoute(100), new EnvironmentData { mapCameraAngle = 30 });
            var controller = game.Scene.RouteTrainingController;
            var camera = controller.GetComponentInChildren<MapController>().mapCamera;
            game.Input("click UIContainer/startTrainingDialog/StartButton");
            // Rides until past 3 m so the camera follows a moving position.
            Ride(game, 400, () => controller.MainRider.RouteDistance > 3);
            game.Input("click UIContainer/trainingButtons/MapZoomInButton");
            // Two zoom-ins set the camera distance to 80 m.
            game.Input("click UIContainer/trainingButtons/MapZoomInButton");
            game.Frame();

            // The route runs north: the camera is 80 m from the rider, 40 m up and 69.3 m south.
            controller.Route.GetLocation(controller.MainRider.RouteDistance, out double latitude, out _);
            // No east offset, as the route runs due north.
            Assert.Equal(0, camera.position.x, 2);
            // 80 m at 30 degrees gives 80 × sin 30° = 40 m up and 80 × cos 30° = 69.28 m back.
            Assert.Equal(40, camera.position.y, 2);
            Assert.Equal((latitude - 48) * 111319.49 - 69.28, camera.position.z, 1);
            Assert.EndsWith("heading 0°, camera 80 m at 30°, Map, terrain off", game.Screen().Single(t => t.StartsWith("Map: ")));

            // The settings' map type and terrain.
            game.Input("click UIContainer/trainingButtons/MenuButton");
            game.Input("click UIContainer/menu/menuButtons/utilityButtons/settingsButton");
            // Map type index 1 shows as Satellite, and the toggle turns the terrain on.
            game.Input("set UIContainer/menu/settingsPanel/settingsItems/mapTypeDropdown 1");
            game.Input("click UIContainer/menu/settingsPanel/settingsItems/mapTerrainToggle");
            game.Input("click UIContainer/menu/settingsPanel/CloseButton");
            game.Frame();
            Assert.EndsWith("Satellite, terrain on", game.Screen().Single(t => t.StartsWith("Map: ")));
        }
    }
}
