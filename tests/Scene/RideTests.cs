/*
 * Holds the helpers other test classes build on, route builders, Ready and Ride, and tests
 * single-rider rides with them. Ready sends environment, route and rider as the companion app does
 * and waits for the start dialog; Ride runs frames while sending power twice a second. Each test
 * drives a new GameRun through messages and UI clicks, then checks the messages the game sent out
 * (set_slope, set_power, quit), the screen texts and the activity files it wrote.
 */
using System;
using System.IO;
using System.Linq;
using Assets.Scripts.Messaging.Data;
using Assets.Scripts.Riders;
using Assets.Scripts.Routes;
using Assets.Scripts.Trainings;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Training.Tests.Scene
{
    /// <summary>
    /// A route ridden from the companion app's messages, as the player runs it.
    /// </summary>
    public class RideTests
    {
        /// <summary>
        /// The main rider's ID in every add_rider and add_sample; tests check that outgoing
        /// messages carry it.
        /// </summary>
        public const int UserID = 42;

        public static RoutePoint Point(double distance, double altitude)
        {
            // Latitude grows by 1e-5 degree per metre and longitude stays 17, so every route runs
            // due north from 48, 17; the map tests depend on that start.
            return new RoutePoint { distance = distance, altitude = altitude, latitude = 48 + distance * 1e-5, longitude = 17 };
        }

        /// <summary>
        /// 10 m up at 10 %, then 10 m down at 2 %.
        /// </summary>
        public static SetRouteData HillRoute()
        {
            // From 0 to 10 m the altitude rises 1 m (10 %), from 10 to 20 m it falls 0.2 m (2 %);
            // avgSlope and maxSlope are set here, not computed from the points.
            return new SetRouteData
            {
                routeID = 3,
                routeName = "Short hill",
                points = new[] { Point(0, 100), Point(10, 101), Point(20, 100.8) },
                avgSlope = 0.04f,
                maxSlope = 0.1f,
            };
        }

        public static SetRouteData FlatRoute(double length)
        {
            // Keeps HillRoute's ID, name and slope fields, and only the two points change.
            SetRouteData route = HillRoute();
            route.points = new[] { Point(0, 100), Point(length, 100) };
            return route;
        }

        public static string ActivityPath(string name)
        {
            // A random GUID in the file name gives each call its own file in the temp folder.
            return Path.Combine(Path.GetTempPath(), $"training-tests-{name}-{Guid.NewGuid():N}.json");
        }

        /// <summary>
        /// Settings, route and the rider sent as the companion app does (to a new game unless given),
        /// until the start dialog shows.
        /// </summary>
        public static GameRun Ready(SetRouteData route, EnvironmentData settings = null, string activityPath = "", string warmupPath = "", GameRun game = null)
        {
            // A new game only when none is given; passing one loads a second route into the same
            // scene.
            game ??= new GameRun();
            // The default turns on autoPause; a given settings object replaces it wholly, so
            // autoPause is then off unless it sets it.
            game.Send("set_environment", settings ?? new EnvironmentData { autoPause = true });
            game.Send("set_route", route);
            game.Send("add_rider", new AddRiderData
            {
                ID = UserID, name = "Anna", weight = 70, bikeWeight = 9, ftp = 250,
                mainTrainingFilePath = activityPath, warmupFilePath = warmupPath,
            });
            // Asserting here makes a setup failure show at Ready, not later in the test.
            Assert.True(game.RunUntil(() => game.Screen().Contains("Start Training")));
            return game;
        }

        internal static void Power(GameRun game, double power)
        {
            // Type 0 is the power sample.
            game.Send("add_sample", new AddSampleData { ID = UserID, type = 0, value = power });
        }

        /// <summary>
        /// Sends the power twice a second until the condition holds.
        /// </summary>
        public static bool Ride(GameRun game, double power, Func<bool> until, double seconds = 15)
        {
            // next starts at now, so power goes out on the first frame and then every 0.5 s at the
            // earliest, between the 20 ms frame sleeps.
            var next = DateTime.Now;
            return game.RunUntil(() =>
            {
                if (DateTime.Now >= next)
                {
                    Power(game, power);
                    next = DateTime.Now.AddSeconds(0.5);
                }
                // The condition is checked on every frame, not only when power is sent.
                return until();
            }, seconds);
        }

        [Fact]
        public void RouteRiddenFromMessagesSendsTheSlopeAndPausesAtTheFinish()
        {
            var game = Ready(HillRoute());
            var controller = game.Scene.RouteTrainingController;
            game.Input("click UIContainer/trainingButtons/MenuButton");
            game.Input("click UIContainer/menu/menuButtons/utilityButtons/settingsButton");
            // Reality level 50 halves the climb's slope sent to the trainer.
            game.Input("set UIContainer/menu/settingsPanel/settingsItems/realityLevel/realityLevelSlider 50");
            game.Input("click UIContainer/menu/settingsPanel/CloseButton");
            game.Input("click UIContainer/startTrainingDialog/StartButton");
            // The click starts the training at once, with no frame in between.
            Assert.True(controller.Training.IsRunning);

            Assert.True(Ride(game, 400, () => controller.MainRider.IsAtFinish));
            var slopes = game.Sent("set_slope").Select(j => JObject.Parse(j)).ToList();
            Assert.All(slopes, s => Assert.Equal(UserID, (int)s["ID"]));
            // The first slope is 0.05, half the 10 % climb, while the 2 % descent is sent as
            // -0.02.
            Assert.Equal(0.05, (double)slopes.First()["slope"], 4);
            Assert.Equal(-0.02, (double)slopes.Last()["slope"], 4);
            // At least one slope per segment, and no more than one per second of training plus
            // one.
            Assert.InRange(slopes.Count, 2, 1 + controller.Training.TotalTime);

            // At the finish the training pauses and sends set_power 100.
            Assert.True(game.RunUntil(() => game.Sent("set_power").Count > 0, 3));
            Assert.True(controller.Training.IsPaused);
            Assert.Equal(100, game.LastSent<SetPowerData>("set_power").power);
            Assert.Contains("Start again", game.Screen());
        }

        [Fact]
        public void PedalingStartsStoppingAutoPausesAndPedalingAutoResumes()
        {
            var route = HillRoute();
            // 10 m of climb over 100 m is 10 %.
            route.points = new[] { Point(0, 100), Point(100, 110) };
            var game = Ready(route);
            var training = game.Scene.RouteTrainingController.Training;

            // Pedaling starts the ride; on 10 % at 50 W the rider stays below 3 km/h, so only the
            // power tells pedaling.
            Assert.True(Ride(game, 50, () => training.IsRunning, 6));
            // With autoPause from Ready's default settings, zero power pauses the ride within 6 s.
            Assert.True(Ride(game, 0, () => training.IsPaused, 6));
            Assert.Contains("Training paused", game.Screen());
            Assert.True(Ride(game, 50, () => training.IsRunning, 6));
        }

        [Fact]
        public void ActivityIsWrittenAtTheFinishAndDeleted()
        {
            string path = ActivityPath("route");
            var game = Ready(HillRoute(), activityPath: path);
            var controller = game.Scene.RouteTrainingController;
            game.Input("click UIContainer/startTrainingDialog/StartButton");
            Assert.True(Ride(game, 400, () => controller.MainRider.IsAtFinish));
            Assert.True(game.RunUntil(() => game.Screen().Contains("Start again")));

            // Ending writes the activity before the click returns; the file is read right after.
            game.Input("click UIContainer/trainingFinishedDialog/panel/buttonGroup/EndButton");
            Assert.True(controller.Training.IsFinished);
            var activity = JObject.Parse(File.ReadAllText(path));
            Assert.Equal("Short hill", (string)activity["name"]);
            Assert.Equal(3, (int)activity["routeId"]);
            // About 20 m for the 20 m route; the climb is only the 1 m rise, the descent is not
            // subtracted.
            Assert.InRange((double)activity["distance"], 19.9, 21);
            Assert.InRange((double)activity["climb"], 0.99, 1.01);
            // Moving time is at least 1 s and no more than total time.
            Assert.InRange((double)activity["movingTime"], 1, (double)activity["totalTime"]);
            Assert.NotEmpty(activity["samples"]);
            // Cool-down is off, so the end quits.
            Assert.Single(game.Sent("quit"));

            // delete_activities removes the file written above.
            game.Input("delete_activities {}");
            Assert.False(File.Exists(path));
        }

        [Fact]
        public void UnloadedRouteIsFollowedByAnotherRouteWithTheSameRider()
        {
            var game = Ready(HillRoute(), new EnvironmentData { autoPause = true, coolDown = true });
            var controller = game.Scene.RouteTrainingController;
            game.Input("click UIContainer/startTrainingDialog/StartButton");
            Assert.True(Ride(game, 400, () => controller.MainRider.IsAtFinish));
            Assert.True(game.RunUntil(() => game.Screen().Contains("Start again")));
            game.Input("click UIContainer/trainingFinishedDialog/panel/buttonGroup/EndButton");
            // With coolDown on, ending the route starts the cool-down rather than quitting.
            Assert.True(game.Scene.CooldownController.Training.IsRunning);

            // A route without an AR scene or bundle is torn down within the message, the cool-down with it.
            game.Input("unload_route {}");
            // The route controller is reset and both controllers lose their riders within the
            // unload message.
            Assert.False(controller.Initialized);
            Assert.Empty(controller.RealRiders);
            Assert.Empty(game.Scene.WarmupController.RealRiders);

            string path = ActivityPath("second");
            var route = HillRoute();
            route.routeName = "Second hill";
            // Loads the second route into the same game, with its own activity path.
            Ready(route, activityPath: path, game: game);
            Assert.Contains("Second hill", game.Screen());
            // The cool-down of the first route is gone.
            Assert.DoesNotContain("Cool-down", game.Screen());
            game.Input("click UIContainer/startTrainingDialog/StartButton");
            Assert.True(Ride(game, 400, () => controller.MainRider.IsAtFinish));
            Assert.True(game.RunUntil(() => game.Screen().Contains("Start again")));
            game.Input("click UIContainer/trainingFinishedDialog/panel/buttonGroup/EndButton");
            // The activity carries the second route's name, not the first one's.
            Assert.Equal("Second hill", (string)JObject.Parse(File.ReadAllText(path))["name"]);
            File.Delete(path);
        }

        [Fact]
        public void WarmupStepsTheResistanceAndSendsIt()
        {
            string path = ActivityPath("warmup");
            var game = Ready(HillRoute(), new EnvironmentData { warmUp = true }, warmupPath: path);
            var warmup = game.Scene.WarmupController;
            // With warmUp on, the start dialog offers a warm-up.
            Assert.Contains("Warm-up", game.Screen());

            game.Input("click UIContainer/startTrainingDialog/warmupButton");
            Assert.True(warmup.Training.IsRunning);
            // The result is not asserted; this only lets a first set_power go out before the
            // buttons are clicked.
            Ride(game, 150, () => game.Sent("set_power").Count >= 1, 3);
            game.Input("click UIContainer/warmupDialog/IncreaseButton");
            game.Input("click UIContainer/warmupDialog/IncreaseButton");
            // Two increases give 110 W.
            Assert.True(Ride(game, 150, () => game.LastSent<SetPowerData>("set_power").power == 110, 3));
            game.Input("click UIContainer/warmupDialog/DecreaseButton");
            // One decrease takes 5 W off: 110 to 105.
            Assert.True(Ride(game, 150, () => game.LastSent<SetPowerData>("set_power").power == 105, 3));

            game.Input("click UIContainer/warmupDialog/FinishButton");
            // Finishing the warm-up writes its file and starts the route training.
            Assert.True(warmup.Training.IsFinished);
            Assert.True(File.Exists(path));
            File.Delete(path);
            Assert.True(game.Scene.RouteTrainingController.Training.IsRunning);
        }

        [Fact]
        public void VirtualRiderReplaysItsSamples()
        {
            var game = Ready(FlatRoute(1000));
            game.Send("add_virtual_rider", new AddVirtualRiderData
            {
                ID = 7, name = "Ghost", ftp = 300,
                samples = new[]
                {
                    new VirtualRiderSamples { type = 3, data = new float[] { 5, 5, 5, 5, 5, 5 } },
                    new VirtualRiderSamples { type = 4, data = new float[] { 0, 5, 10, 15, 20, 25 } },
                },
            });
            // A rider without samples stays at the start.
            game.Input("add_virtual_rider {\"ID\":8,\"name\":\"Idle\"}");
            var controller = game.Scene.RouteTrainingController;
            // Three riders: the main rider and the two virtual ones.
            Assert.True(game.RunUntil(() => controller.GetAllRouteRiders().Count == 3));
            var virtualRider = controller.GetAllRouteRiders().OfType<VirtualRider>().Single(r => r.UserID == 7);

            game.Input("click UIContainer/startTrainingDialog/StartButton");
            game.Run(2.5);
            // At 5 m/s the distance should be 5 times the running time; the range allows 1 m
            // behind and 0.2 m ahead.
            double expected = 5 * controller.Training.RunningTime;
            Assert.InRange(virtualRider.RouteDistance, expected - 1, expected + 0.2);
            Assert.Equal(5f, virtualRider.Speed);
            Assert.Equal("Ghost", virtualRider.Name);
            // The rider without samples stays at 0.
            Assert.Equal(0, controller.GetAllRouteRiders().OfType<VirtualRider>().Single(r => r.Name == "Idle").RouteDistance);
        }
    }
}
