/*
 * Scene tests that build a GameRun at a given screen size, feed it set_environment, set_route and
 * add_rider messages, and wait for the UI. They then drive the screens through text Input commands
 * ("click", "drag", "set") and check scene objects, the rendered screen text and the last messages
 * the scene sent back. Route, Start and Rider build the fixture, while Pins, Id and Interactable
 * read state back. Each test starts its own game, and the marker test starts two. The avatar tests
 * share a local HTTP server that their using declaration disposes at the end.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Messaging.Data;
using Assets.Scripts.UI;
using Assets.Scripts.UI.AltitudeCharts;
using Assets.Scripts.UI.NearbyList;
using Assets.Scripts.UI.Statistics;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Training.Tests.Scene
{
    /// <summary>
    /// Charts, nearby list, find riders, menu and settings, gearing and the phone layout, driven as the
    /// player drives them.
    /// </summary>
    public class ScreensBTests
    {
        /// <summary>
        /// Scene paths for GameObject.Find and Input; Settings is built on Menu, so moving the menu
        /// root moves both.
        /// </summary>
        private const string Menu = "UIContainer/menu/";
        private const string Settings = Menu + "settingsPanel/settingsItems/";
        private const string Marker = "UIContainer/AltitudeChart(Clone)/ProgressIcon";

        /// <summary>
        /// 3 km: 1.5 km up at 6 %, then down again.
        /// </summary>
        private static SetRouteData Route(bool race = false)
        {
            // The three points climb 90 m over the first 1500 m and drop the same 90 m over the
            // last 1500 m; routeID and race pass straight into the message.
            return new SetRouteData
            {
                routeID = 5, routeName = "Long hill", race = race,
                points = new[] { RideTests.Point(0, 200), RideTests.Point(1500, 290), RideTests.Point(3000, 200) },
            };
        }

        /// <summary>
        /// The scene on that screen with the route and the main rider (11 gears, in gear 3), until the UI is up.
        /// </summary>
        private static GameRun Start(SetRouteData route, EnvironmentData settings, int width = 1920, int height = 1080)
        {
            // Messages go in this order: environment, then route, then the main rider.
            var game = new GameRun(null, width, height);
            game.Send("set_environment", settings);
            game.Send("set_route", route);
            game.Send("add_rider", new AddRiderData
            {
                ID = RideTests.UserID, name = "Anna", weight = 70, bikeWeight = 9, ftp = 250, bikeGearCount = 11, bikeGear = 3,
            });
            // Waits on both the initialized UI and a non-null MainRider, so every test can use the
            // rider and the charts right after Start returns; RunUntil gives false on timeout and
            // the assert fails the setup.
            Assert.True(game.RunUntil(() => game.Scene.UIContainer.Initialized && game.Scene.RouteTrainingController.MainRider != null));
            return game;
        }

        /// <summary>
        /// A virtual rider that stays at distance, riding at 150 W.
        /// </summary>
        private static void Rider(GameRun game, int id, string name, float distance, string avatarUrl = null)
        {
            // Every sample series holds 60 equal values; the three series differ only in type tag
            // and constant.
            float[] Repeat(float v) => Enumerable.Repeat(v, 60).ToArray();
            game.Send("add_virtual_rider", new AddVirtualRiderData
            {
                ID = id, name = name, ftp = 300, avatarUrl = avatarUrl,
                samples = new[]
                {
                    new VirtualRiderSamples { type = 0, data = Repeat(150) },
                    new VirtualRiderSamples { type = 3, data = Repeat(0) },
                    new VirtualRiderSamples { type = 4, data = Repeat(distance) },
                },
            });
        }

        private static List<int> Pins(BaseAltitudeChart chart)
        {
            // Only active pins count and ids are sorted, so comparisons ignore pin creation order
            // and any inactive pins left under the canvas.
            return chart.ridersCanvas.GetComponentsInChildren<RiderPinScript>()
                .Where(p => p.gameObject.activeSelf).Select(p => p.Id).OrderBy(id => id).ToList();
        }

        private static int Id(GameRun game, string name)
        {
            // Single throws when no rider or more than one rider has that name, so rider names in
            // a test must be unique.
            return game.Scene.RouteTrainingController.GetAllRouteRiders().Single(r => r.Name == name).ID;
        }

        private static bool Interactable(string path)
        {
            // GameObject.Find returns null for missing or inactive objects, so the button must be
            // active or this throws instead of returning false.
            return GameObject.Find(path).GetComponent<Button>().interactable;
        }

        [Fact]
        public void AltitudeChartsShowTheRouteRidersAndSplitsAndTheMarkerDragsTheMainRider()
        {
            // altitudeDetail is on so the detail chart exists for the checks below.
            var game = Start(Route(), new EnvironmentData { altitudeDetail = true });
            var ui = game.Scene.UIContainer;
            var rider = game.Scene.RouteTrainingController.MainRider;
            Rider(game, 7, "Ghost", 300);
            Rider(game, 9, "Far", 2000);
            // Splits without results read as splits that have none.
            game.Input("set_splits {\"splits\":[{\"name\":\"Top\",\"distance\":1500},{\"name\":\"Finish\",\"distance\":3000}]}");
            // Waits until both virtual riders have active pins before reading the chart.
            Assert.True(game.RunUntil(() => Pins(ui.altitudeChart).Count == 2));

            // Uphill is redder than downhill; the alpha carries the height, the top is full.
            Texture2D texture = ui.altitudeChart.chartImage.sprite.texture;
            // u 0.25 is 750 m on the climb and u 0.75 is 2250 m on the descent.
            Color up = texture.GetPixelBilinear(0.25f, 0), down = texture.GetPixelBilinear(0.75f, 0);
            Assert.True(up.r - up.g > 0.3f && down.g - down.r > 0.3f);
            // The start sits at the lowest altitude (200) and gets alpha 0.25; the summit at 290,
            // sampled at u 0.5, gets 1.
            Assert.Equal(0.25f, texture.GetPixelBilinear(0, 0).a, 2);
            Assert.Equal(1f, texture.GetPixelBilinear(0.5f, 0).a, 2);
            // One child per split sent above, Top and Finish.
            Assert.Equal(2, ui.altitudeChart.splitsCanvas.transform.childCount);
            // Nothing is ridden yet, so the progress overlay is empty.
            Assert.Equal(0, ui.altitudeChart.overlay.fillAmount);
            Assert.Contains("Long hill", game.Screen());

            // The detail chart shows the first kilometre, with Ghost on it but not Far.
            Assert.True(ui.detailAltitudeChart.gameObject.activeInHierarchy);
            // Ghost at 300 m falls in the first kilometre, Far at 2000 m does not.
            Assert.Equal(new List<int> { Id(game, "Ghost") }, Pins(ui.detailAltitudeChart));

            // 70.3 px is half the chart (100 units at 1.406 px each): the middle of the route.
            game.Input($"drag {Marker} 70.3125 0");
            Assert.Equal(1500, rider.RouteDistance, tolerance: 0.1);
            // The overlay fill is route progress: 1500 / 3000 = 0.5.
            Assert.Equal(0.5f, ui.altitudeChart.overlay.fillAmount, 3);
            Assert.Equal(70.3125f, ui.altitudeChart.mainRiderInfo.ProgressIcon.transform.position.x, 2);
            // 1500 m is shown in kilometres with two decimals.
            Assert.Equal("1.50", ui.altitudeChart.mainRiderInfo.CurrentDistance.text);
            Assert.Equal("km", ui.altitudeChart.mainRiderInfo.DistanceUnits.text);

            // The detail chart moves along: now Far is on its stretch and Ghost is not.
            Assert.True(game.RunUntil(() => Pins(ui.detailAltitudeChart).SequenceEqual(new[] { Id(game, "Far") }), 2));
            // Running those frames did not move the main rider from where the drag put it.
            Assert.Equal(1500, rider.RouteDistance, tolerance: 0.1);

            // A fresh environment without altitudeDetail hides the detail chart after one frame.
            game.Send("set_environment", new EnvironmentData { altitudeDetail = false });
            game.Frame();
            Assert.False(ui.detailAltitudeChart.gameObject.activeInHierarchy);
        }

        [Fact]
        public void MarkerDragsOnlyFromTheMarkerAndNotInRaceMode()
        {
            var game = Start(Route(), new EnvironmentData());
            var rider = game.Scene.RouteTrainingController.MainRider;
            // The short run lets the chart settle before the drag.
            game.Run(0.6);
            game.Input($"drag {Marker} 70.3125 0");
            game.Run(0.6);
            // A drag that starts off the marker (at the chart's corner, where the route's name is) does not take it.
            game.Input("drag UIContainer/AltitudeChart(Clone)/RouteName 10 0");
            Assert.Equal(1500, rider.RouteDistance, tolerance: 0.1);

            // A second, separate game on the same route flagged as race.
            game = Start(Route(race: true), new EnvironmentData());
            rider = game.Scene.RouteTrainingController.MainRider;
            game.Run(0.6);
            game.Input($"drag {Marker} 70 0");
            // In race mode the same drag leaves the rider at the start.
            Assert.Equal(0, rider.RouteDistance);
            // Race mode also closes finding riders and the auto pause and reality level settings.
            game.Input("click UIContainer/trainingButtons/MenuButton");
            Assert.False(Interactable(Menu + "menuButtons/utilityButtons/findRidersButton"));
            game.Input("click " + Menu + "menuButtons/utilityButtons/settingsButton");
            // In race mode the auto-pause toggle exists but is disabled.
            Assert.False(GameObject.Find(Settings + "autoPauseToggle").GetComponent<Assets.Scripts.UI.VTToggle>().Enabled);
            // Null covers both a missing and an inactive realityLevel object.
            Assert.Null(GameObject.Find(Settings + "realityLevel"));
        }

        [Fact]
        public void NearbyListShowsTheClosestRidersWithGapsFtpAndAvatars()
        {
            using var server = AvatarServer();
            // autoPause is on in this environment.
            var game = Start(Route(), new EnvironmentData { autoPause = true });
            var nearby = game.Scene.SettingsController.nearbyList;
            var rider = game.Scene.RouteTrainingController.MainRider;
            game.Run(0.6);
            // The nearby list stays hidden before the ride starts.
            Assert.False(nearby.gameObject.activeSelf);

            // The trailing numbers pick the server's reply: Ghost and Cleo get images, Bob's path
            // gives 404, Dora's gives text that is not an image.
            Rider(game, 7, "Ghost", 300, server.Url + "avatars/32");
            Rider(game, 8, "Bob", 100, server.Url + "missing/8");
            Rider(game, 9, "Cleo", 310, server.Url + "avatars/48");
            Rider(game, 10, "Dora", 320, server.Url + "text/10");
            game.Input("click UIContainer/startTrainingDialog/StartButton");
            NearbyRiderDetailItem Item(string name) =>
                nearby.GetComponentsInChildren<NearbyRiderDetailItem>().FirstOrDefault(i => i.RiderName.text == name);
            // The FTP figures agree with power as a percentage of FTP: 300 W on Anna's 250 gives
            // 120, and Ghost's 150 W on 300 gives 50. The trailing 5 bounds the wait.
            Assert.True(RideTests.Ride(game, 300, () => nearby.gameObject.activeSelf && Item("Anna")?.RiderFTP.text == "120"
                && Item("Ghost").AvatarState == NearbyRiderDetailItem.AvatarDownloadState.Succeed
                && Item("Cleo").AvatarState == NearbyRiderDetailItem.AvatarDownloadState.Succeed
                && Item("Dora").AvatarState == NearbyRiderDetailItem.AvatarDownloadState.Failed
                && Item("Bob").AvatarState == NearbyRiderDetailItem.AvatarDownloadState.Failed, 5));

            // Rows are ordered by distance, each other rider with the gap to the main rider.
            var screen = game.Screen();
            // String positions in the screen text give the row order.
            Assert.True(screen.IndexOf("Ghost") < screen.IndexOf("Bob") && screen.IndexOf("Bob") < screen.IndexOf("Anna"));
            Assert.Equal("50", Item("Ghost").RiderFTP.text);
            // The gap is parsed from the row text and checked against the live distance within 5
            // m.
            Assert.Equal(rider.RouteDistance - 300, float.Parse(Item("Ghost").RiderDistanceDifference.text), tolerance: 5);
            Assert.Equal("m", Item("Ghost").Units.text);
            // The main rider's own row hides the gap field.
            Assert.False(Item("Anna").RiderDistanceDifference.gameObject.activeSelf);
            Assert.True(Item("Ghost").Avatar.gameObject.activeSelf);
            // The texture sizes follow the numbers in the avatar paths, 32 and 48.
            Assert.Equal(32, Item("Ghost").Avatar.sprite.texture.width);
            Assert.Equal(48, Item("Cleo").Avatar.sprite.texture.height);
            // Failed downloads, 404 or a body that is not an image, hide the avatar image instead
            // of showing a placeholder.
            Assert.False(Item("Dora").Avatar.gameObject.activeSelf);
            Assert.False(Item("Bob").Avatar.gameObject.activeSelf);
        }

        [Fact]
        public void FindRidersListsUpToThreeAndFollowingMovesTheMainRider()
        {
            using var server = AvatarServer();
            // Here avatars come from a base URL plus rider id, not from a per-rider avatarUrl.
            var game = Start(Route(), new EnvironmentData { avatarBaseUrl = server.Url + "avatars/" });
            foreach (var (id, name, distance) in new[] { (9, "Gordon", 400f), (10, "Golda", 200f), (11, "Gopher", 100f), (12, "Gonzo", 700f), (7, "Ghost", 300f) })
            {
                Rider(game, id, name, distance);
            }
            // Five virtual riders plus the main rider make 6.
            Assert.True(game.RunUntil(() => game.Scene.RouteTrainingController.GetAllRouteRiders().Count == 6));
            game.Input("click UIContainer/trainingButtons/MenuButton");
            game.Input("click " + Menu + "menuButtons/utilityButtons/findRidersButton");

            // "go" matches four names regardless of case, but only three results are shown; Ghost
            // does not contain "go".
            game.Input("set " + Menu + "findRidersPanel/searchInput go");
            var screen = game.Screen();
            Assert.Equal(3, new[] { "Gordon", "Golda", "Gopher", "Gonzo" }.Count(screen.Contains));
            Assert.DoesNotContain("Ghost", screen);
            game.Input("set " + Menu + "findRidersPanel/searchInput ann");
            // The main rider is never a search result.
            Assert.DoesNotContain("Anna", game.Screen());

            game.Input("set " + Menu + "findRidersPanel/searchInput gor");
            Assert.Contains("Gordon", game.Screen());
            // Gordon's result row shows his 400 m distance.
            Assert.Contains("400", game.Screen());
            // Gordon's id 9 is appended to the base URL, giving /avatars/9.
            Assert.True(game.RunUntil(() => server.Requested("/avatars/9"), 3));
            game.Input("click " + Menu + "findRidersPanel/searchResultsCanvas/SearchResult(Clone)");
            // Following the only result puts the main rider at Gordon's 400 m.
            Assert.Equal(400, game.Scene.RouteTrainingController.MainRider.RouteDistance);
            // Following also closes the menu, so Find gets null.
            Assert.Null(GameObject.Find("UIContainer/menu"));
        }

        [Fact]
        public void MenuAndSettingsChangeTheEnvironmentAndApplySendsIt()
        {
            var game = Start(Route(), new EnvironmentData { warmUp = true, simulatorPower = 100 });
            var sc = game.Scene.SettingsController;
            for (int i = 0; i < 5; i++)
            {
                // Riders R0 to R4 stand at 100 to 500 m; their count is checked in the nearby list
                // below.
                Rider(game, 20 + i, "R" + i, 100 * (i + 1));
            }

            // In the warm-up the menu cannot end the ride or open statistics; there is no video.
            game.Input("click UIContainer/startTrainingDialog/warmupButton");
            game.Input("click UIContainer/trainingButtons/MenuButton");
            Assert.False(Interactable(Menu + "menuButtons/utilityButtons/endButton"));
            Assert.False(Interactable(Menu + "menuButtons/trainingPagesButtons/statisticsButton"));
            Assert.False(Interactable(Menu + "menuButtons/trainingPagesButtons/videoButton"));
            Assert.True(Interactable(Menu + "menuButtons/utilityButtons/findRidersButton"));
            // A menu button's icon and label sit side by side, 10 apart.
            game.Frame();
            var icon = GameObject.Find(Menu + "menuButtons/utilityButtons/settingsButton/Image").GetComponent<RectTransform>();
            var label = GameObject.Find(Menu + "menuButtons/utilityButtons/settingsButton/Text").GetComponent<RectTransform>();
            Assert.Equal(icon.anchoredPosition.x + icon.rect.width + 10, label.anchoredPosition.x);

            game.Input("click " + Menu + "menuButtons/utilityButtons/settingsButton");
            // Each toggle is clicked once, flipping it from its starting state.
            foreach (string toggle in new[] { "autoPause", "mapTerrain", "altitudeDetail", "warmup", "cooldown", "secondaryView", "autoloop", "videoSmooth" })
            {
                game.Input($"click {Settings}{toggle}Toggle");
            }
            // A click beside the toggle's slider flips it each time: twice is where it was.
            var autoPause = GameObject.Find(Settings + "autoPauseToggle").GetComponent<VTToggle>();
            // Called directly with a null event.
            autoPause.OnPointerClick(null);
            autoPause.OnPointerClick(null);
            game.Input($"set {Settings}mapCameraDistanceSlider 200");
            game.Input($"set {Settings}mapCameraAngleSlider 30");
            // simulatorPower keeps 150 from 150.7, as checked below, not 151.
            game.Input($"set {Settings}simulatorPowerSlider 150.7");
            game.Input($"set {Settings}realityLevel/realityLevelSlider 60");
            game.Input($"set {Settings}mapTypeDropdown 1");
            game.Input($"set {Settings}qualityDropDown 0");
            // Dropdown index 5 gives the global scale of 1.5 checked below.
            game.Input($"set {Settings}globalScalingDropdown 5");
            var env = sc.Settings;
            Assert.False(env.autoPause || env.warmUp || env.videoSmooth);
            Assert.True(env.mapTerrain && env.altitudeDetail && env.coolDown && env.secondaryView && env.autoLoop);
            // Toggles, sliders and dropdowns write into the live Settings at once, before any
            // Apply.
            Assert.Equal((200f, 30f, 150, 1), (env.mapCameraDistance, env.mapCameraAngle, env.simulatorPower, env.mapType));
            Assert.Equal(60, game.Scene.RouteTrainingController.RealityLevel);

            // Quality: the next frame lowers the resolution.
            game.Frame();
            // Quality 0 brings the 1024 x 576 resolution after one frame.
            Assert.Equal(0, QualitySettings.GetQualityLevel());
            Assert.Equal((1024, 576), (Screen.width, Screen.height));

            // UI scale 1.5 reaches every scaling script: canvas, menu, statistics and nearby list (5 rows).
            Assert.Equal(1.5f, sc.GlobalScale);
            // 768 / 1.5 = 512 for the canvas reference height.
            Assert.Equal(768 / 1.5f, game.Scene.UIContainer.GetComponent<CanvasScaler>().referenceResolution.y, 2);
            // 576 / 1.5 = 384 for the settings panel height.
            Assert.Equal(576 / 1.5f, GameObject.Find(Menu + "settingsPanel").GetComponent<RectTransform>().sizeDelta.y, 2);
            var statistics = game.Scene.TrainingPager.GetStatisticsPageGameObject().GetComponent<StatisticsScript>();
            Assert.False(statistics.view.CadenceTab.gameObject.activeSelf);
            Assert.True(game.RunUntil(() => sc.nearbyList.GetComponentsInChildren<NearbyRiderDetailItem>().Length == 5, 2));

            // Map zoom steps by 10; the settings page shows the distance.
            game.Input("click UIContainer/trainingButtons/MapZoomInButton");
            game.Frame();
            // One zoom-in from 200 gives 190.
            Assert.Contains("190", game.Screen());
            game.Input("click UIContainer/trainingButtons/MapZoomOutButton");
            // Two zoom-outs from 190 give 210.
            game.Input("click UIContainer/trainingButtons/MapZoomOutButton");

            game.Input($"click {Menu}settingsPanel/CloseButton");
            // Closing the settings panel sends set_environment; LastSent reads the most recent
            // one.
            var sent = game.LastSent<EnvironmentData>("set_environment");
            Assert.Equal((210f, 1.5f, 0, true), (sent.mapCameraDistance, sent.globalScaling, sent.graphicsQualityLevel, sent.coolDown));
        }

        [Fact]
        public void ZoomStopsAtItsLimits()
        {
            // 25 minus a step of 10 would be 15; the in-zoom stops at 20.
            var game = Start(Route(), new EnvironmentData { mapCameraDistance = 25 });
            game.Input("click UIContainer/trainingButtons/MapZoomInButton");
            Assert.Equal(20, game.Scene.SettingsController.Settings.mapCameraDistance);
            // A new environment sets the distance directly; 495 plus 10 would be 505, and the
            // out-zoom stops at 500.
            game.Send("set_environment", new EnvironmentData { mapCameraDistance = 495 });
            game.Input("click UIContainer/trainingButtons/MapZoomOutButton");
            Assert.Equal(500, game.Scene.SettingsController.Settings.mapCameraDistance);
        }

        [Fact]
        public void GearingChangesTheGearSendsItAndDrawsTheBar()
        {
            var game = Start(Route(), new EnvironmentData());
            var gearing = game.Scene.UIContainer.gearingNormal;
            game.Input("click UIContainer/startTrainingDialog/StartButton");
            game.Frame();
            Assert.True(gearing.GetComponent<Canvas>().enabled);
            // 11 gears: 10 dividers across 198 units, 18 each; the mask covers gears 0..3.
            Assert.Equal(10, gearing.markersCanvas.transform.childCount);
            Assert.Equal(72, gearing.mask.rectTransform.sizeDelta.x, 2);

            game.Input("click UIContainer/gearingNormal/buttonPlus");
            // Each press sends set_gear with the new gear and the main rider's ID.
            Assert.Equal(4, game.LastSent<SetGearData>("set_gear").gear);
            Assert.Equal(RideTests.UserID, game.LastSent<SetGearData>("set_gear").ID);
            game.Input("click UIContainer/gearingNormal/buttonMinus");
            game.Input("click UIContainer/gearingNormal/buttonMinus");
            Assert.Equal(2, game.LastSent<SetGearData>("set_gear").gear);
            // Gear 2 covers three gears: 3 × 18 = 54.
            Assert.Equal(54, gearing.mask.rectTransform.sizeDelta.x, 2);

            // At the lowest gear minus is off.
            game.Input("click UIContainer/gearingNormal/buttonMinus");
            // Two presses from 2 reach 0.
            game.Input("click UIContainer/gearingNormal/buttonMinus");
            // The frame lets the button state follow the gear.
            game.Frame();
            Assert.False(gearing.buttonMinus.interactable);
            Assert.Equal(0, game.Scene.RouteTrainingController.MainRider.BikeGear);
        }

        [Fact]
        public void PhoneScreenAppliesEachPhoneLayout()
        {
            // A 2340 x 1080 screen selects the phone layout; the detail chart is on so its pins
            // can be checked.
            var game = Start(Route(), new EnvironmentData { altitudeDetail = true }, 2340, 1080);
            var ui = game.Scene.UIContainer;
            Rider(game, 7, "Ghost", 300);
            Assert.True(game.RunUntil(() => Pins(ui.detailAltitudeChart).Count == 1));

            Assert.Equal(new Vector2(0, 40), ui.altitudeChart.GetComponent<RectTransform>().sizeDelta);
            Assert.False(ui.altitudeChart.routeInfo.RouteName.enabled);
            Assert.All(new BaseAltitudeChart[] { ui.altitudeChart, ui.detailAltitudeChart },
                chart => Assert.Equal(0.8f, chart.ridersCanvas.GetComponentInChildren<RiderPinScript>().transform.localScale.x, 3));
            Assert.Equal(320, ui.GetComponent<CanvasScaler>().referenceResolution.y);
            Assert.Equal(new Vector2(62, 62), game.Scene.Menu.view.videoButton.GetComponent<RectTransform>().sizeDelta);
            Assert.False(game.Scene.SettingsController.nearbyList.panelHeader.gameObject.activeSelf);
            // Uses == null instead of Assert.Null, because Unity's == also treats a destroyed
            // object as null.
            Assert.True(game.Scene.TrainingPager.GetStatisticsPageGameObject().GetComponent<StatisticsScript>().view.CadenceTab == null);

            // The settings and find-riders panels take their phone layout when first opened.
            game.Input("click UIContainer/trainingButtons/MenuButton");
            game.Input("click " + Menu + "menuButtons/utilityButtons/settingsButton");
            game.Frame();
            // The phone settings layout leaves out the secondary-view row.
            Assert.DoesNotContain("Secondary view", game.Screen());
            game.Input("click " + Menu + "settingsPanel/CloseButton");
            game.Input("click " + Menu + "menuButtons/utilityButtons/findRidersButton");
            game.Frame();
            // The find-riders panel sits 10 units down in its phone layout.
            Assert.Equal(-10, game.Scene.Menu.findRidersScript.GetComponent<RectTransform>().anchoredPosition.y);

            // The statistics page has no room for the altitude charts.
            game.Input("click UIContainer/trainingButtons/changeViewButton");
            Assert.Equal(TrainingPagerController.Page.Statistics, game.Scene.TrainingPager.GetCurrentPage());
            // Both altitude charts go inactive on the statistics page within the 1 given.
            Assert.True(game.RunUntil(() => !ui.altitudeChart.gameObject.activeSelf && !ui.detailAltitudeChart.gameObject.activeSelf, 1));
        }

        /// <summary>
        /// Serves at a path ending in n a PNG avatar n pixels square, under /text/ a text, and under
        /// /missing/ nothing.
        /// </summary>
        private static HttpServer AvatarServer()
        {
            // The handler returns a status code and a body for each request path.
            return new HttpServer(path =>
            {
                // byte.Parse throws when the last path segment is not a number from 0 to 255, so
                // every requested path must end in one, as /avatars/9 also does.
                byte side = byte.Parse(path.Substring(path.LastIndexOf('/') + 1));
                // /missing/ still sends the byte array as its body, but with status 404.
                return (path.StartsWith("/missing/") ? 404 : 200, path.StartsWith("/text/") ? System.Text.Encoding.ASCII.GetBytes("not an image")
                    : new byte[] { 0x89, 0x50, 0x4E, 0x47, 13, 10, 26, 10, 0, 0, 0, 13, 0x49, 0x48, 0x44, 0x52, 0, 0, 0, side, 0, 0, 0, side, 8, 6, 0, 0, 0 });
            });
        }
    }
}
