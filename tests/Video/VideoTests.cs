using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using Assets.Scripts.Messaging.Data;
using Assets.Scripts.Riders;
using Assets.Scripts.Routes;
using Assets.Scripts.Trainings.Samples;
using Mp4Reader;
using Training.Tests.Scene;
using UnityEngine;
using Xunit;

namespace Training.Tests.Video
{
    /// <summary>
    /// Video and AR routes as the player runs them: playback that follows the rider, the video's
    /// optical-flow metadata, riders, road signs, route markers and ghosts on the shipped AR route.
    /// </summary>
    public class VideoTests
    {
        private static string Data(string file, [CallerFilePath] string source = "")
        {
            return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(source), "..", "Data", file));
        }

        /// <summary>
        /// The shipped AR route: 400 m, flat to 250 m, then 6 % up; its video is 60 frames, one a pose.
        /// </summary>
        private static SetRouteData ArRoute()
        {
            var route = JsonUtility.FromJson<SetRouteData>(File.ReadAllText(Data("ar-route.json")));
            route.videoUrl = Data("ar-route_ar.mp4");
            route.routeAssetFilePath = Data("ar-route.poses");
            return route;
        }

        /// <summary>
        /// A 1 km flat route filmed at 10 m/s, its video a file made here.
        /// </summary>
        private static SetRouteData VideoRoute(string videoUrl)
        {
            var route = RideTests.FlatRoute(1000);
            route.videoPoints = new[] { new VideoPoint { distance = 0, time = 0 }, new VideoPoint { distance = 1000, time = 100 } };
            route.videoUrl = videoUrl;
            return route;
        }

        private static AddRiderData Rider(int id, string name, double initialDistance)
        {
            return new AddRiderData { ID = id, name = name, weight = 70, bikeWeight = 9, ftp = 250, initialDistance = initialDistance };
        }

        private static GameRun Game(SetRouteData route, double initialDistance, bool ar = false, EnvironmentData settings = null)
        {
            var game = new GameRun(ar ? Data("ar-route.poses") : null);
            game.Send("set_environment", settings ?? new EnvironmentData());
            game.Send("set_route", route);
            game.Send("add_rider", Rider(RideTests.UserID, "Anna", initialDistance));
            return game;
        }

        private static GameRun Started(SetRouteData route, double initialDistance, bool ar = false, EnvironmentData settings = null)
        {
            var game = Game(route, initialDistance, ar, settings);
            Assert.True(game.RunUntil(() => game.Screen().Contains("Start Training")));
            game.Input("click UIContainer/startTrainingDialog/StartButton");
            return game;
        }

        private static byte[] Box(string type, byte[] body)
        {
            byte[] size = BitConverter.GetBytes(8 + body.Length);
            Array.Reverse(size);
            return size.Concat(Encoding.ASCII.GetBytes(type)).Concat(body).ToArray();
        }

        private static byte[] Mp4(params byte[][] boxes)
        {
            return Box("ftyp", Encoding.ASCII.GetBytes("isom\0\0\0\0isom")).Concat(boxes.SelectMany(b => b)).ToArray();
        }

        private static readonly byte[] Info = Box("udta", Encoding.UTF8.GetBytes("{\"ow\":1280,\"oh\":720,\"di\":12}"));
        private static readonly byte[] Mdat = Box("mdat", new byte[64]);

        private static string TempFile(string name, byte[] content)
        {
            string path = Path.Combine(Path.GetTempPath(), $"video-tests-{Guid.NewGuid():N}-{name}");
            File.WriteAllBytes(path, content);
            return path;
        }

        /// <summary>
        /// Serves the file at /route_ar.mp4 on the loopback, anything else 404, until disposed.
        /// </summary>
        private static HttpServer VideoServer(byte[] video)
        {
            return new HttpServer(path => path == "/route_ar.mp4" ? (200, video) : (404, new byte[0]));
        }

        [Fact]
        public void VideoPlaybackSeeksToTheRiderThenFollowsHimBySpeed()
        {
            string video = TempFile("route.mp4", Mp4(Mdat));
            var game = Started(VideoRoute(video), 300);
            var controller = game.Scene.RouteTrainingController;
            var rider = controller.MainRider;

            // 300 m is far off the video's start: it seeks to 6 m (the near camera) behind the rider.
            Assert.True(RideTests.Ride(game, 400, () => controller.VideoTime > 0, 3));
            Assert.InRange(controller.VideoTime, 29.3, 29.6);

            RideTests.Ride(game, 400, () => false, 3);
            float cameraDistance = controller.Route.GetDistanceForFrame(controller.CameraFrame);
            Assert.InRange(cameraDistance, rider.RouteDistance - 8, rider.RouteDistance - 4);
            // Filmed at 10 m/s: the speed is the rider's over the filmed one, and a little to catch up.
            Assert.InRange(controller.VideoPlaybackSpeed, rider.Speed / 10 - 0.05, rider.Speed / 10 + 0.15);
            File.Delete(video);
        }

        [Fact]
        public void OpticalFlowMetadataIsReadFromTheVideoFileOrStream()
        {
            byte[] mp4 = Mp4(Info, Mdat);
            string file = TempFile("route_ar.mp4", mp4);
            var settings = new EnvironmentData { videoSmooth = true };
            var route = VideoRoute(file);
            route.useOpticalFlow = true;
            var game = Game(route, 0, settings: settings);
            var interpolator = game.Scene.RouteTrainingController.videoInterpolator;
            Assert.True(game.RunUntil(() => game.Screen().Contains("Start Training")));
            Assert.Equal(new Vector2Int(1280, 720), interpolator.videoResolution);
            Assert.Equal(new Vector2Int(1280, 720), interpolator.TextureResolution);
            Assert.Equal(12, interpolator.displacement);
            // Smooth video is on and the video plays slower than filmed.
            Assert.True(interpolator.Interpolate);
            File.Delete(file);

            using var server = VideoServer(mp4);
            route = VideoRoute(server.Url + "route_ar.mp4");
            route.useOpticalFlow = true;
            game = Game(route, 0, settings: settings);
            interpolator = game.Scene.RouteTrainingController.videoInterpolator;
            Assert.True(game.RunUntil(() => game.Screen().Contains("Start Training")));
            Assert.Equal(new Vector2Int(1280, 720), interpolator.videoResolution);
            Assert.True(game.Scene.RouteTrainingController.RouteData.useOpticalFlow);
        }

        [Fact]
        public void WithoutMetadataAStreamFallsBackToThePlainVideoAndAFileFails()
        {
            using var server = VideoServer(Mp4(Info, Mdat));
            var route = VideoRoute(server.Url + "missing_ar.mp4");
            route.useOpticalFlow = true;
            var game = Game(route, 0, settings: new EnvironmentData { videoSmooth = true });
            var controller = game.Scene.RouteTrainingController;
            Assert.True(game.RunUntil(() => game.Screen().Contains("Start Training")));
            Assert.Equal(server.Url + "missing.mp4", controller.RouteData.videoUrl);
            Assert.False(controller.RouteData.useOpticalFlow);
            // The texture's resolution (the screen's) stands in, and no frames are blended.
            Assert.Equal(new Vector2Int(1920, 1080), controller.videoInterpolator.videoResolution);
            Assert.False(controller.videoInterpolator.Interpolate);

            string file = TempFile("route_ar.mp4", Mp4(Mdat));
            route = VideoRoute(file);
            route.useOpticalFlow = true;
            game = Game(route, 0);
            Assert.True(game.RunUntil(() => game.Screen().Contains("Video metadata loading error.")));
            File.Delete(file);
        }

        [Fact]
        public async Task TheReaderWalksTheTopLevelBoxesToTheUserDataBox()
        {
            // The info after a 64-bit sized mdat.
            byte[] large = new byte[] { 0, 0, 0, 1 }.Concat(Encoding.ASCII.GetBytes("mdat"))
                .Concat(new byte[] { 0, 0, 0, 0, 0, 0, 0, 20, 1, 2, 3, 4 }).ToArray();
            string file = TempFile("large.mp4", Mp4(Mdat, large, Info));
            var reader = new VideoInfoReader(file);
            await reader.ReadVideoInfo();
            Assert.Null(reader.Error);
            Assert.Equal(720, reader.Result.oh);

            // The info in a last box of size 0, which runs to the end of the file.
            File.WriteAllBytes(file, Mp4(Mdat, new byte[4].Concat(Info.Skip(4)).ToArray()));
            reader = new VideoInfoReader(file);
            await reader.ReadVideoInfo();
            Assert.Equal(12, reader.Result.di);

            File.WriteAllBytes(file, Mp4(Mdat));
            reader = new VideoInfoReader(file);
            await reader.ReadVideoInfo();
            Assert.IsType<InvalidDataException>(reader.Error);
            Assert.Null(reader.Result);

            reader = new VideoInfoReader(file + ".missing");
            await reader.ReadVideoInfo();
            Assert.IsType<FileNotFoundException>(reader.Error);
            File.Delete(file);
        }

        [Fact]
        public void ArRoutePlacesRidersInLanesBehindTheCameraWithTitles()
        {
            var game = Game(ArRoute(), 200, ar: true);
            game.Send("add_rider", Rider(43, "Ben", 200));
            Assert.True(game.RunUntil(() => game.Screen().Contains("Start Training")));
            game.Input("click UIContainer/startTrainingDialog/StartButton");
            var controller = game.Scene.RouteTrainingController;
            var riders = controller.GetComponentsInChildren<RouteRiderController>();
            Assert.Equal(new[] { "Anna", "Ben" }, riders.Select(r => r.Rider.Name));
            Assert.All(riders, r => Assert.Equal("MaleRider(Clone)", r.name));

            // Side by side, Ben moves out to the next lane.
            Assert.True(game.RunUntil(() => riders[1].Lane > 0.9f, 3));
            Assert.Equal(0, riders[0].Lane);
            Assert.True(riders[1].transform.position.x < riders[0].transform.position.x - 1);

            // Both tags are seen from the camera, which is on the poses 6 m behind.
            Assert.True(game.RunUntil(() => riders.All(r => r.showTitle), 3));
            Assert.InRange(Camera.main.transform.position.z, 17 * 28, 17 * 29);
            Assert.Equal(new[] { "Anna", "Ben" }, riders.Select(r => r.nameGameObject.transform.Find("Text").GetComponent<UnityEngine.UI.Text>().text));
            Assert.Contains("Anna", game.Screen().Take(2));
            Assert.Contains("Ben", game.Screen().Take(2));

            // A woman whose model has no hair at its last LOD, 30 m ahead, fades with distance.
            UnityEngine.Object.Destroy(controller.femalePrefab.transform.Find("hair_lod3").gameObject);
            game.Frame();
            var cleo = Rider(44, "Cleo", 230);
            cleo.sex = (int)Sex.Female;
            game.Send("add_rider", cleo);
            Func<float> alpha = () => controller.GetComponentsInChildren<RouteRiderController>().SingleOrDefault(r => r.Rider.Name == "Cleo")?
                .transform.Find("shoes_lod0").GetComponent<MeshRenderer>().sharedMaterial.color.a ?? 1;
            Assert.True(game.RunUntil(() => alpha() < 0.9f, 2));
        }

        [Fact]
        public void RoadSignShowsTheGradientBeforeTheChangeButNotOnASteadyClimb()
        {
            var game = Game(ArRoute(), 225, ar: true);
            var controller = game.Scene.RouteTrainingController;
            Assert.True(game.RunUntil(() => controller.GetComponentsInChildren<TextMesh>().Length > 0));
            Assert.Equal("6.0%", controller.GetComponentsInChildren<TextMesh>().Single().text);

            // 290 m is 10 m before 300 m, in the middle of the climb.
            game = Game(ArRoute(), 290, ar: true);
            controller = game.Scene.RouteTrainingController;
            Assert.True(game.RunUntil(() => game.Screen().Contains("Start Training")));
            game.Run(0.5);
            Assert.Empty(controller.GetComponentsInChildren<TextMesh>());
        }

        [Fact]
        public void RouteMarkersAreShownAheadOfTheVideoFrameAndHiddenOncePassed()
        {
            var game = Game(ArRoute(), 200, ar: true);
            Assert.True(game.RunUntil(() => game.Screen().Contains("Start Training")));
            var markers = game.Scene.Route.GetComponentsInChildren<RouteObject>().ToDictionary(m => m.name);
            Func<string, bool> shown = name => markers[name].gameObject.activeSelf && markers[name].GetComponent<MeshRenderer>().enabled;
            Assert.Equal(new[] { "Marker15", "Marker30", "Marker45", "Finish" }, markers.Keys);
            Assert.True(shown("Marker15"));
            Assert.False(shown("Marker30"));
            // A second split at frame 30, and all markers and split spheres share one material, as
            // a scene's markers share their prefab's.
            var split = UnityEngine.Object.Instantiate(markers["Finish"], markers["Finish"].transform.parent);
            split.videoFrame = 30;
            split.visibleFromFrame = 15;
            split.transform.position = game.Scene.Route.GetCameraPosition(30);
            var shared = new Material();
            foreach (MeshRenderer renderer in markers.Values.Append(split).SelectMany(m => m.GetComponentsInChildren<MeshRenderer>()))
            {
                renderer.sharedMaterial = shared;
            }
            Func<RouteObject, float> sphere = s => s.transform.Find("SplitSphere").GetComponent<MeshRenderer>().sharedMaterial.color.a;

            // The start seeks to frame 28.6; markers 30 and 45 come into view, 15 is passed.
            game.Input("click UIContainer/startTrainingDialog/StartButton");
            Assert.True(RideTests.Ride(game, 400, () => !markers["Marker15"].gameObject.activeSelf, 3));
            Assert.True(shown("Marker30"));
            Assert.True(shown("Marker45"));
            Assert.False(shown("Finish"));
            // Marker 30 is near: it fades in fully; 45 is at the far end of its window. The near
            // split's sphere fades out as its marker shows, the far one's stays.
            Assert.True(game.RunUntil(() => markers["Marker30"].GetComponent<MeshRenderer>().sharedMaterial.color.a == 1
                && sphere(split) == 0 && sphere(markers["Finish"]) == 0.8f, 2));
            Assert.True(markers["Marker45"].GetComponent<MeshRenderer>().sharedMaterial.color.a < 0.5f);
        }

        [Fact]
        public void GhostRidersPaceTheRiderFromAheadAndBehind()
        {
            var game = Game(ArRoute(), 200, ar: true);
            var controller = game.Scene.RouteTrainingController;
            controller.showGhostRiders = true;
            Assert.True(game.RunUntil(() => game.Screen().Contains("Start Training")));
            game.Input("click UIContainer/startTrainingDialog/StartButton");
            // They come 25 m behind and 75 m ahead of the rider, who started at 200 m.
            Assert.True(RideTests.Ride(game, 300, () => controller.GhostRiders.Count == 2, 3));
            var ghosts = controller.GhostRiders.Values.OrderBy(g => g.RouteDistance).ToList();
            float at = controller.MainRider.RouteDistance;
            Assert.Equal(new[] { -25f, 75f }, ghosts.Select(g => (float)Math.Round(g.RouteDistance - at)));
            var models = Enumerable.Range(0, controller.transform.childCount).Select(i => controller.transform.GetChild(i).gameObject)
                .Where(m => m.name == "GhostRider(Clone)").ToList();
            Assert.Equal(2, models.Count);

            // Both ride at one power, weighted by where the rider is between them: both start at his 300 W.
            RideTests.Ride(game, 300, () => false, 1.5);
            double power = ghosts[0].GetCurrentValue(SampleType.Power, out _);
            Assert.Equal(power, ghosts[1].GetCurrentValue(SampleType.Power, out _));
            Assert.Equal(300, power, 0.5);
            // The model of the one behind the camera is hidden.
            Assert.Single(models, m => m.activeSelf);
        }

        [Fact]
        public void ErrorDialogForAMissingArAssetFile()
        {
            var route = ArRoute();
            route.routeAssetFilePath = Data("no-such-asset");
            var game = Game(route, 0);
            Assert.True(game.RunUntil(() => game.Screen().Contains("AR asset file loading error.")));
            game.Input("click UIContainer/errorDialog/button");
            Assert.Single(game.Sent("quit"));
        }
    }
}
