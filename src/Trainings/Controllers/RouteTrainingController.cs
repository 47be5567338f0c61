/*
 * Runs a route ride in Unity. Initialize finds or builds a Route, optionally loads an AR asset
 * bundle scene and a video, prepares the UI and reshapes the route meshes, and only then sets
 * Initialized. From that point each Update keeps video playback in step with the main rider's
 * distance, moves the camera along the route in AR mode, lays out rider models in lanes, and sends
 * slope or pause power over messaging. Real riders live in the base class; network, virtual and
 * ghost riders live here, each set with its own dictionary of 3D controllers that exist only in AR
 * mode. Destroy cancels any running initialization, then unloads everything and resets state for
 * the next route.
 */
using Assets.Scripts.Utils.VideoInterpolation;
using Assets.Scripts.Messaging;
using Assets.Scripts.Maths;
using Assets.Scripts.Maths.Spline;
using Assets.Scripts.Map;
using Assets.Scripts.Messaging.Data;
using Assets.Scripts.Network;
using Assets.Scripts.Riders;
using Assets.Scripts.Routes;
using Assets.Scripts.Routes.Splits;
using Assets.Scripts.UI;
using Assets.Scripts.UI.Statistics;
using Assets.Scripts.Utils.Timestamp;
using Mp4Reader;
using MPCommon;
using RenderHeads.Media.AVProVideo;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Video;
using UnityEngine.Rendering;
using Assets.Scripts.Utils;

namespace Assets.Scripts.Trainings.Controllers
{
    public class RouteTrainingController : BaseTrainingController<RouteRealRider>
    {
        /// <summary>
        /// In UpdateVideoPlaybackSpeed, a gap larger than this between the camera's route distance
        /// and the wanted distance makes the video seek instead of changing speed; it also sets the
        /// threshold for the camera-ahead check there.
        /// </summary>
        const float MaxCameraDistanceError = 40f;
        /// <summary>
        /// Base upper clamp for the computed playback speed; UpdateVideoPlaybackSpeed adds
        /// graphicsQualityLevel / 2. For example, level 2 gives 1.25 + 1 = 2.25.
        /// </summary>
        const float MaxPlaybackSpeed = 1.25f;
        /// <summary>
        /// Used by SkipVideoToFrame: a seek is dropped if the last seek was requested or completed
        /// less than this many seconds ago.
        /// </summary>
        const float MinVideoSkipInterval = 5f; //seconds
        /// <summary>
        /// UpdateVideoPlaybackSpeed leaves the speed unchanged until this much time has passed
        /// since the last change or seek.
        /// </summary>
        const float MinVideoPlaybackChangeInterval = 0.1f; //seconds
        /// <summary>
        /// Distances kept between the main rider and the camera, picked by GetCameraFollowDistance
        /// from the CameraDistance setting. Me gives 0, which also hides the main rider's own model
        /// and title in AR mode.
        /// </summary>
        const float CameraFollowDistanceNear = 6f;
        const float CameraFollowDistanceFar = 11f;
        const float CameraFollowDistanceMe = 0f;
        /// <summary>
        /// Scene loaded additively from the AR asset bundle in Initialize and unloaded by name in
        /// Destroy.
        /// </summary>
        const string RouteSceneName = "route_scene";
        /// <summary>
        /// Lane width given to every new rider controller; DetectRidersCollisions scales it down
        /// when the lanes spread wide.
        /// </summary>
        const float DefaultLaneWidth = 0.7f;
        const float DefaultLaneCount = 6f;

        //power in watts used for pausing a training
        //always increasing the resistance
        const float PausePowerResistance = 100;

        [Header("Route training controller")]
        public VideoPlayer videoPlayer;
        public VideoInterpolator videoInterpolator;
        public MediaPlayer mediaPlayer;
        public UIContainer uiContainer;
        public GameObject malePrefab;
        public GameObject femalePrefab;
        public GameObject ghostPrefab;
        public GameObject mapPrefab;
        public GameObject roadSignControllerPrefab;
        public TrainingPagerController trainingPagerController;

        /// <summary>
        /// With showGhostRiders off, UpdateGhostRiders removes every ghost each frame. The two
        /// target powers are written by UpdateGhostRiders and are the end points it interpolates
        /// between.
        /// </summary>
        [Header("Ghosts - test")]
        public bool showGhostRiders;
        public float targetGhostPower1;
        public float targetGhostPower2;
        
        /// <summary>
        /// zDepthMaterial's _Transparency is set to 0 during initialization; zDepthShadowsMaterial
        /// replaces the material of every mesh named "RouteMesh#...".
        /// </summary>
        [Header("Materials")]
        public Material zDepthMaterial;
        public Material zDepthShadowsMaterial;        

        public Route Route { get { return route; } }
        public SplitResult[] Splits { get; private set; }
        /// <summary>
        /// Results of the last split. SetSplits pins that split's distance to the route length, so
        /// these are whole-route results, already sorted by position. Null when there are no
        /// splits.
        /// </summary>
        public UserSplitResult[] Records { get { return Splits?.LastOrDefault()?.results; } }
        /// <summary>
        /// A percentage. SendSlope uses it only outside race mode and only on climbs, e.g. an 8%
        /// slope at level 50 is sent as 4%. Reset to 100 on each initialization.
        /// </summary>
        public float RealityLevel { get; set; } = 100;
        public bool Initialized { get; private set; }
        public bool Initializing { get; private set; } 
        public bool Destroying { get; private set; }
        public bool Canceling { get; private set; }
        public bool AutoStopped { get; private set; }
        /// <summary>
        /// Both flags read false until routeData is set. A race counts as online whenever
        /// onlineRaceId is nonzero.
        /// </summary>
        public bool RaceMode { get { return routeData == null ? false : routeData.race; } }
        public bool OnlineRace { get { return routeData == null ? false : routeData.onlineRaceId != 0; } }
        /// <summary>
        /// Parses onlineRaceStart in the fixed form year-month-day hours:minutes:seconds with the
        /// invariant culture. OnlineRaceTime subtracts it from a UTC clock, so it is treated as
        /// UTC.
        /// </summary>
        public DateTime? OnlineRaceStartUTC
        {
            get
            {
                return DateTime.ParseExact(routeData?.onlineRaceStart, "yyyy-MM-dd HH\\:mm\\:ss",
                        System.Globalization.CultureInfo.InvariantCulture);
            }
        }
        /// <summary>
        /// Changed only through SetVideoActive, which ignores calls when the route has no video.
        /// </summary>
        public bool IsVideoActive { get; private set; }
        public bool IsMapActive { get { return mapController == null ? false : mapController.IsActive; } }
        public bool IsStatisticsActive { get; private set; }
        /// <summary>
        /// Once a route object exists, its own IsAR decides. Before that, which is the case when
        /// Initialize chooses how to load, AR means there is a video and a non-empty asset file
        /// path.
        /// </summary>
        public bool IsAR { get { return routeData == null ? false : (route != null ? route.IsAR : HasVideo && !string.IsNullOrEmpty(routeData.routeAssetFilePath)); } }
        public SetRouteData RouteData { get { return routeData; } }
        /// <summary>
        /// True only with routeData, a non-empty videoPoints array and a non-empty videoUrl.
        /// </summary>
        public bool HasVideo { get { return routeData == null || routeData.videoPoints == null ? false : (routeData.videoPoints.Length == 0 ? false : !String.IsNullOrEmpty(routeData.videoUrl)); } }
        /// <summary>
        /// Seconds elapsed on the race clock since the online start. This is 0 when the race is not
        /// online and negative before the start.
        /// </summary>
        public float OnlineRaceTime { get { return !OnlineRace ? 0f : (float)(UtcTimeSource.Now.Subtract(OnlineRaceStartUTC.Value)).TotalSeconds; } }        
        /// <summary>
        /// Update writes this once, when the main rider reaches the finish in an online race;
        /// CreateActivity reads it for the activity times.
        /// </summary>
        public float OnlineRaceFinishTime
        {
            get { return onlineRaceFinishTime; }
            set
            {
                // float.MinValue marks the value as unset, so only the first finish time is kept;
                // Destroy unsets it for the next route.
                if (onlineRaceFinishTime == float.MinValue)
                {
                    onlineRaceFinishTime = value;
                }
            }
        }
        /// <summary>
        /// A url beginning with "http" in any case, which includes https, is a Stream; any other
        /// url is a Download. The Stream case gets a fallback in InitializeAfterSceneLoaded when
        /// metadata reading fails.
        /// </summary>
        public VideoSource VideoSource
        {
            get
            {
                if(!HasVideo)
                {
                    return VideoSource.None;
                }
                else if(routeData.videoUrl.ToLower().StartsWith("http"))
                {
                    return VideoSource.Stream;
                }
                else
                {
                    return VideoSource.Download;
                }
            }
        }

        private void PlayVideo()
        {
            videoPlayer.Play();
        }

        private void PauseVideo()
        {
            videoPlayer.Pause();
        }

        private void StopVideo()
        {
            videoPlayer.Stop();
        }

        /// <summary>
        /// Read from the player's clockTime; Update multiplies it by route.VideoFps to get
        /// VideoFrame.
        /// </summary>
        public float VideoTime
        {
            get { return (float)videoPlayer.clockTime; }
        }

        public float VideoPlaybackSpeed
        {
            get { return videoPlayer.playbackSpeed; }
        }

        /// <summary>
        /// Recomputed from VideoTime in each Update, then overwritten in UpdateCamera by the last
        /// rendered frame when the two differ by more than 10 frames.
        /// </summary>
        public float VideoFrame { get; private set; }
        /// <summary>
        /// Video frames run route.frameOffset ahead of camera frames, with the result floored at 0.
        /// For example, VideoFrame 30 with frameOffset 50 gives camera frame 0.
        /// </summary>
        public float CameraFrame { get { return Mathf.Max(0, VideoFrame - route.frameOffset); } }

        /// <summary>
        /// All dictionaries are keyed by rider ID. The controller dictionaries hold the 3D models
        /// and are filled only in AR mode. Real riders themselves are kept in the base class's
        /// realRiders.
        /// </summary>
        Dictionary<int, RouteRiderController> realRiderControllers = new Dictionary<int, RouteRiderController>();
        Dictionary<int, RouteNetRider> netRiders = new Dictionary<int, RouteNetRider>();
        Dictionary<int, RouteRiderController> netRiderControllers = new Dictionary<int, RouteRiderController>();
        Dictionary<int, GhostRider> ghostRiders = new Dictionary<int, GhostRider>();
        Dictionary<int, RouteRiderController> ghostRiderControllers = new Dictionary<int, RouteRiderController>();
        Dictionary<int, VirtualRider> virtualRiders = new Dictionary<int, VirtualRider>();
        Dictionary<int, RouteRiderController> virtualRiderControllers = new Dictionary<int, RouteRiderController>();

        Route route;
        SetRouteData routeData;
        /// <summary>
        /// Bundle loaded for AR routes; Destroy unloads it together with its loaded objects.
        /// </summary>
        AssetBundle assetBundle;

        MapController mapController;
        StatisticsScript statisticsScript;
        RoadSignController roadSignController;

        /// <summary>
        /// Throttling timestamps. Initialization resets four of them to DateTime.MinValue so that
        /// the first check passes at once.
        /// </summary>
        DateTime lastPlaybackSpeedChange;
        DateTime lastTargetGhostPowerUpdate;
        DateTime lastGhostPowerUpdate;
        DateTime lastDetectRiderTitlesCollisions;
        DateTime lastRiderGameObjectEnableCheck;

        private float prevVideoFrame;
        private double updateCameraTimestamp;
        /// <summary>
        /// Target speed set by UpdateVideoPlaybackSpeed and applied in UpdateVideoPlayback; a value
        /// of 0 pauses the video.
        /// </summary>
        private float videoPlaybackSpeed;
        private float onlineRaceFinishTime = float.MinValue;
        /// <summary>
        /// Set both when a seek is requested and when it completes, so the seek interval counts
        /// from the later of the two.
        /// </summary>
        private DateTime lastSeekFinished;
        /// <summary>
        /// Latest frame index reported by the player's frameReady event; UpdateCamera uses it to
        /// correct VideoFrame.
        /// </summary>
        private int lastRenderedFrame;

        protected override void Start()
        {
            base.Start();
        }

        /// <summary>
        /// AutoStop always finishes the ride, race or not. Auto pause and auto resume apply only
        /// when the autoPause setting is on and the ride is not a race. Resume is refused at the
        /// finish, so a rider stopped there stays paused.
        /// </summary>
        protected override void MainRider_OnPedalingChanged(PedalingChange change)
        {
            base.MainRider_OnPedalingChanged(change);

            if(change.ChangeType == PedalingChangeType.AutoStop)
            {
                logger.Info("Training auto stopped");
                AutoStopped = true;
                FinishRide();
            }
            else if(settingsController.Settings.autoPause && !RaceMode)
            {
                if (change.ChangeType == PedalingChangeType.AutoPause && Training.IsRunning)
                {
                    PauseRide();
                }
                else if (change.ChangeType == PedalingChangeType.AutoResume && Training.IsPaused && !MainRider.IsAtFinish)
                {
                    ResumeRide();
                }
            }
        }

        /// <summary>
        /// Deletes each real rider's main training file when it exists; null entries are skipped.
        /// </summary>
        public void DeleteActivities()
        {
            foreach (RouteRealRider rider in realRiders.Values)
            {
                if (rider != null)
                {
                    DeleteActivity(rider);
                }
            }
        }

        private void DeleteActivity(RealRider rider)
        {
            string path = rider.MainTrainingFilePath;
            if (File.Exists(path))
            {
                logger.Info("Delete activity filepath=" + path);
                File.Delete(path);
            }
        }

        /// <summary>
        /// Hands back the same bundle both as the return value and as the out parameter. On an
        /// exception it logs the error and yields null for both, and Initialize then checks
        /// assetBundle.
        /// </summary>
        private AssetBundle LoadAssetFile(string path, out AssetBundle bundle)
        {
            try
            {
                bundle = AssetBundle.LoadFromFile(path);
                return bundle;
            }
            catch (Exception ex)
            {
                bundle = null;
                logger.Error(ex, "Asset file load failed");
                return null;
            }
        }
      
        /// <summary>
        /// Coroutine that runs once per route: calls made while initializing or after
        /// initialization return at once. It gets the route in one of three ways: a Route already
        /// in the scene, a route scene from the AR asset bundle, or a new empty Route object. All
        /// three continue in InitializeAfterSceneLoaded. On a load error it shows a quitting error
        /// dialog and clears Initializing, which lets a waiting Destroy proceed.
        /// </summary>
        public IEnumerator Initialize(SetRouteData data)
        {
            if (Initialized || Initializing)
            {               
                yield break;
            }
            
            Initializing = true;
            routeData = data;
            AutoStopped = false;

            // Pages are created here so that the statistics page exists when SetStatisticsActive
            // runs later in initialization.
            trainingPagerController.CreatePages();

            //try to find route object in this scene            
            route = FindObjectOfType<Route>();
            if (route != null)
            {
                yield return StartCoroutine(InitializeAfterSceneLoaded());
            }
            //load route from asset file
            else if (IsAR)
            {               
                uiContainer.ShowLoadingInfoText("loading asset...");
                // Yielding one frame lets the loading text appear before the blocking file load.
                yield return null;

                yield return LoadAssetFile(data.routeAssetFilePath, out assetBundle);

                if (assetBundle != null)
                {
                    // Loads the scene additively, so this controller's scene stays loaded, and
                    // polls every frame until loading is done.
                    AsyncOperation asyncLoad = SceneManager.LoadSceneAsync(RouteSceneName, LoadSceneMode.Additive);
                    while (!asyncLoad.isDone)
                    {
                        yield return null;
                    }                                    

                    // The loaded scene has to contain a Route; without one the ride cannot start
                    // and the app quits through the dialog.
                    route = FindObjectOfType<Route>();
                    if(route == null)
                    {
                        uiContainer.ShowErrorDialog("AR asset file loading error.", messagingController.Quit);
                        Initializing = false;
                        yield break;
                    }

                    yield return StartCoroutine(InitializeAfterSceneLoaded());
                }
                else
                {
                    uiContainer.ShowErrorDialog("AR asset file loading error.", messagingController.Quit);
                    Initializing = false;
                    yield break;
                }
            }
            //no route object --> create empty route object
            else
            {
                // Routes without a scene or bundle get an empty Route object, which LoadRouteData
                // fills in next.
                GameObject routeObject = new GameObject("Route");
                route = routeObject.AddComponent<Route>();
                                
                yield return StartCoroutine(InitializeAfterSceneLoaded());                               
            }
        }

        /// <summary>
        /// Loads the route data and resets the per-ride counters. When the video uses optical flow,
        /// it reads the video metadata asynchronously and polls each frame, giving up after 10 s or
        /// when canceled. The last stage is started with StartCoroutine and not awaited, so
        /// Initialize finishes before it does. Initializing then stays true until that stage clears
        /// it.
        /// </summary>
        private IEnumerator InitializeAfterSceneLoaded()
        {
            if (Initialized)
            {
                yield break;
            }

            if (Canceling)
            {
                Initializing = false;
                yield break;
            }

            uiContainer.ShowLoadingInfoText("loading route...");
            yield return null;
            
            route.LoadRouteData(routeData);
            RealityLevel = 100;
            lastPlaybackSpeedChange = DateTime.MinValue;
            lastTargetGhostPowerUpdate = DateTime.MinValue;
            lastGhostPowerUpdate = DateTime.MinValue;
            lastDetectRiderTitlesCollisions = DateTime.MinValue;
            videoPlaybackSpeed = 0;
                 
            if (HasVideo && routeData.useOpticalFlow)
            {                
                uiContainer.ShowLoadingInfoText("reading video metadata...");
                yield return null;

                // The timeout only breaks the wait and chooses the logged message; the result and
                // error are checked the same way afterwards.
                DateTime startTime = DateTime.UtcNow;
                bool timeouted = false;
                VideoInfoReader reader = new VideoInfoReader(routeData.videoUrl);
                var task = reader.ReadVideoInfo();
                while (!task.IsCompleted)
                {
                    if(DateTime.UtcNow.Subtract(startTime).TotalSeconds > 10)
                    {
                        timeouted = true;
                        break;
                    }

                    if (Canceling)
                    {
                        Initializing = false;
                        yield break;
                    }
                    yield return null;
                }

                var videoInfo = reader.Result;
                var error = reader.Error;
                
                if(videoInfo != null && error == null)
                {
                    logger.Debug("Video metadata loaded.");
                    // Resolution and displacement from the metadata go to the interpolator;
                    // otherwise the resolution is taken from the texture later.
                    videoInterpolator.videoResolution = new Vector2Int(videoInfo.ow, videoInfo.oh);
                    videoInterpolator.displacement = videoInfo.di;                                                               
                    StartCoroutine(InitializeAfterVideoInfoLoaded());
                }
                else
                {
                    string errormsg = timeouted ? "timeout" : (error != null ? error.Message : "");
                    logger.Debug("Video metadata loading failed: " + errormsg);

                    if (VideoSource == VideoSource.Stream)
                    {
                        // For streamed video, the "_ar.mp4" part of the url is replaced with
                        // ".mp4" and optical flow is turned off, so loading goes on without
                        // metadata. A downloaded file has no such fallback and quits through the
                        // dialog.
                        routeData.videoUrl = routeData.videoUrl.Replace("_ar.mp4", ".mp4");
                        routeData.useOpticalFlow = false;

                        StartCoroutine(InitializeAfterVideoInfoLoaded());
                    }
                    else
                    {
                        uiContainer.ShowErrorDialog("Video metadata loading error.", messagingController.Quit);
                        Initializing = false;
                        yield break;
                    }
                }
            }
            else
            {
                StartCoroutine(InitializeAfterVideoInfoLoaded());
            }
        }

        /// <summary>
        /// Hooks up the player events and prepares the video; prepareCompleted then starts
        /// playback. It waits each frame for the interpolator, checking for cancellation. In AR
        /// mode it adds road signs, then sets up the UI and rebuilds the route meshes. It sets
        /// Initialized last, so Update and LateUpdate stay idle until every step has run.
        /// </summary>
        private IEnumerator InitializeAfterVideoInfoLoaded()
        {
            if (Canceling)
            {
                Initializing = false;
                yield break;
            }

            if (HasVideo)
            {
                uiContainer.ShowLoadingInfoText("loading video...");
                yield return null;

                lastRenderedFrame = 0;

                videoPlayer.gameObject.SetActive(true);
                videoPlayer.url = routeData.videoUrl;
                videoPlayer.sendFrameReadyEvents = true;
                // These four handlers are removed in Destroy under the same HasVideo check, so the
                // two lists must stay matched.
                videoPlayer.frameReady += VideoPlayer_frameReady;
                //NOTE: aspect ratio works only if VideoPlayer component is not on the same gameobject (and display gameobject)
                videoPlayer.prepareCompleted += VideoPlayer_prepareCompleted;
                videoPlayer.seekCompleted += VideoPlayer_seekCompleted;
                videoPlayer.errorReceived += VideoPlayer_ErrorReceived;
                videoPlayer.Prepare();

                videoInterpolator.enabled = true;
                while (!videoInterpolator.Initialized)
                {
                    if (Canceling)
                    {
                        Initializing = false;
                        yield break;
                    }
                    yield return null;
                }    
                
                // A zero resolution means no metadata supplied one, because optical flow was off
                // or fell back; Destroy also resets it to zero.
                if (videoInterpolator.videoResolution == Vector2Int.zero)
                {                    
                    videoInterpolator.videoResolution = videoInterpolator.TextureResolution;
                }               

                SetVideoActive(true);
            }

            if (IsAR)
            {
                roadSignController = Instantiate(roadSignControllerPrefab, transform).GetComponent<RoadSignController>();
                roadSignController.Initialize(this);
            }

            uiContainer.ShowLoadingInfoText("initializing UI...");
            yield return null;

            // The map is shown only when there is no video. With video the ride starts in video
            // view, and the map is created later if it is switched on.
            SetMapActive(!HasVideo);
            SetStatisticsActive(false);
            uiContainer.Initialize();           

            zDepthMaterial.SetFloat("_Transparency", 0);

            uiContainer.ShowLoadingInfoText("initializing route mesh...");
            yield return null;

            // Shadow casting is turned off on every mesh under the route. Meshes named
            // "RouteMesh#..." also get the shadow material and extra geometry.
            foreach(MeshRenderer meshRenderer in route.GetComponentsInChildren<MeshRenderer>())
            {
                meshRenderer.shadowCastingMode = ShadowCastingMode.Off;

                if (meshRenderer.gameObject.name.StartsWith("RouteMesh#"))
                {
                    meshRenderer.material = zDepthShadowsMaterial;                    

                    //temp - try to create shadow vertices and triangles
                    Mesh mesh = meshRenderer.gameObject.GetComponent<MeshFilter>().sharedMesh;
                    // uv2.y of each vertex holds a frame number. The vertex array grows by half
                    // and the index array doubles, and the original triangles keep the first
                    // triangleCount slots.
                    Vector2[] mesh_uv = mesh.uv2;
                    Vector3[] vertices = mesh.vertices;
                    int resize = vertices.Length;
                    Array.Resize(ref vertices, resize + resize / 2);
                    int[] indices = mesh.GetIndices(0);
                    int triangleCount = indices.Length;
                    Array.Resize(ref indices, 2 * triangleCount);

                    // Works on vertex pairs: i and i+1 are moved to the camera pose for the pair's
                    // frame, lowered by routeYOffset * 0.96, with i+1 shifted right by 2 * scale.
                    // A new vertex at resize + i/2 is shifted left by 4 * scale.
                    for (int i = 0; i < resize; i += 2)
                    {
                        //take from the frame (0.frame.frame.frame..)
                        int frame = (int)mesh_uv[i].y;
                        // The frame goes to a distance and back to a frame, and the pose is then
                        // read from filteredCameraPositions at that frame.
                        float distance = Route.GetDistanceForFrame(frame);
                        float firstFrame = Route.GetFrameForDistance(distance);
                        Quaternion firstCameraRotation = Route.GetCameraRotation(firstFrame);
                        Vector3 first = Route.GetCameraPosition(firstFrame, Route.filteredCameraPositions);
                        float shadowOffset = 0.96f;
                        vertices[i] =
                            first +
                            firstCameraRotation *
                             (-Vector3.up * Route.routeYOffset * shadowOffset);

                        vertices[i + 1] =
                            first +
                            firstCameraRotation *
                             (Vector3.right * Route.scale * 2 -
                              Vector3.up * Route.routeYOffset * shadowOffset);
                        vertices[i / 2 + resize] =
                            first +
                            firstCameraRotation *
                             (Vector3.left * Route.scale * 4 -
                              Vector3.up * Route.routeYOffset * shadowOffset);

                        // Every pair after the first adds two triangles that join it to the
                        // previous pair's new left vertex. For example, with resize 8 and i = 2,
                        // the indices are (2, 0, 8) and (2, 8, 9).
                        if (i > 0)
                        {
                            indices[triangleCount + (i / 2 - 1) * 6] = i;
                            indices[triangleCount + (i / 2 - 1) * 6 + 1] = i - 2;
                            indices[triangleCount + (i / 2 - 1) * 6 + 2] = i / 2 + resize - 1;
                            indices[triangleCount + (i / 2 - 1) * 6 + 3] = i;
                            indices[triangleCount + (i / 2 - 1) * 6 + 4] = i / 2 + resize - 1;
                            indices[triangleCount + (i / 2 - 1) * 6 + 5] = i / 2 + resize;
                        }
                    }
                    mesh.vertices = vertices;
                    mesh.SetIndices(indices, MeshTopology.Triangles, 0);
                    // Bounds are recalculated because the vertices moved. With the MeshCollider
                    // removed, physics raycasts no longer hit these meshes.
                    mesh.RecalculateBounds();
                    Destroy(meshRenderer.gameObject.GetComponent<MeshCollider>());
                }
            }
            
            Initialized = true;
            Initializing = false;
        }

        /// <summary>
        /// Sorts each split's results by ascending position and sets the last split's distance to
        /// the route length, so Route must already be loaded. Null or empty arrays are accepted.
        /// </summary>
        public void SetSplits(SplitResult[] splits)
        {
            Splits = splits;
            if (splits != null)
            {
                foreach(SplitResult split in splits)
                {
                    split.results = split.results.OrderBy(r => r.position).ToArray();
                }
            }

            if(splits != null && splits.Length > 0)
            {
                splits[splits.Length-1].distance = Route.Length;
            }
        }

        /// <summary>
        /// The player can still report frames after Destroy has cleared route, so those reports are
        /// ignored.
        /// </summary>
        private void VideoPlayer_frameReady(VideoPlayer source, long frameIdx)
        {
            if (route == null) //route destroyed already
                return;
            lastRenderedFrame = (int)frameIdx;
        }

        private void VideoPlayer_seekCompleted(VideoPlayer source)
        {
            lastSeekFinished = DateTime.UtcNow;

            //reset lastPlaybackSpeedChange (keeping last playback speed) to prevent playback adjustments after seek
            lastPlaybackSpeedChange = DateTime.UtcNow;
        }
        
        /// <summary>
        /// Playback starts at half speed; from the next frame on, UpdateVideoPlayback sets the
        /// speed or pauses every frame.
        /// </summary>
        private void VideoPlayer_prepareCompleted(VideoPlayer source)
        {
            videoPlayer.playbackSpeed = 0.5f;
            PlayVideo();
        }

        /// <summary>
        /// Every player error quits through a dialog. On Windows 7 with a url ending in "_hd.mp4"
        /// or "_hd_ar.mp4", the dialog also suggests a non-HD video.
        /// </summary>
        private void VideoPlayer_ErrorReceived(VideoPlayer source, string message)
        {
            logger.Error("VideoPlayer error: {0}", message);

            //video plugin incompatibility on Windows 7 for HD videos
            if (SystemInfo.operatingSystem.ToLower().StartsWith("windows 7"))
            {                
                if (routeData.videoUrl.ToLower().EndsWith("_hd.mp4") || routeData.videoUrl.ToLower().EndsWith("_hd_ar.mp4"))
                {
                    uiContainer.ShowErrorDialog("Video loading error." + Environment.NewLine +
                        "HD Video quality sometimes not supported on Windows 7. Try use non-HD video quality.", messagingController.Quit);
                    return;
                }
            }

            uiContainer.ShowErrorDialog("Video loading error.", messagingController.Quit);
        }

        /// <summary>
        /// Coroutine; a second call made while it runs returns at once. While initialization is
        /// running it sets Canceling each frame, so the next cancellation check in each stage
        /// clears Initializing. After that it unloads the route, bundle, video hooks, map, signs,
        /// pages, UI and riders. Initialized turns false only at the very end.
        /// </summary>
        public IEnumerator Destroy()
        {
            if (Destroying)
            {
                yield break;
            }

            while(Initializing)
            {
                Canceling = true;
                yield return null;
            }
            Canceling = false;

            Destroying = true;

            // IsAR is read while route is still set, so the route's own flag decides. An AR route
            // lives in the additive scene and goes away with it; any other route object is
            // destroyed directly.
            if (IsAR)
            {
                if (SceneManager.GetSceneByName(RouteSceneName).isLoaded)
                {
                    AsyncOperation unloadOperation = SceneManager.UnloadSceneAsync(RouteSceneName);
                    while (!unloadOperation.isDone)
                    {
                        yield return null;
                    }
                }
            }
            else if (route != null)
            {
                Destroy(route.gameObject);
            }

            if (assetBundle != null)
            {
                // Unload(true) also unloads objects created from the bundle; the unused-asset pass
                // then runs until done.
                assetBundle.Unload(true);
                assetBundle = null;

                AsyncOperation unloadOperation = Resources.UnloadUnusedAssets();
                while (!unloadOperation.isDone)
                {
                    yield return null;
                }
            }

            if (HasVideo)
            {
                videoPlayer.Stop();
                videoPlayer.frameReady -= VideoPlayer_frameReady;
                videoPlayer.prepareCompleted -= VideoPlayer_prepareCompleted;
                videoPlayer.seekCompleted -= VideoPlayer_seekCompleted;
                videoPlayer.errorReceived -= VideoPlayer_ErrorReceived;           
            }

            //disable to release vidoe textures
            videoInterpolator.enabled = false; 
            videoInterpolator.videoResolution = Vector2Int.zero;

            if(mapController != null)
            {
               Destroy(mapController.gameObject);
            }

            if(roadSignController != null)
            {
                Destroy(roadSignController.gameObject);
            }

            trainingPagerController.DestroyPages();
            uiContainer.Destroy();

            // Reset removes ghost, network and virtual riders, plus whatever the base class
            // resets.
            Reset();
            route = null;
            Splits = null;
            // Restores the unset marker so the next online race can store its finish time.
            onlineRaceFinishTime = float.MinValue;

            GC.Collect();
            GC.WaitForPendingFinalizers();

            Initialized = false;
            Destroying = false;
        }

        public override void Reset()
        {
            base.Reset();
            RemoveGhostRiders();
            RemoveNetRiders();
            RemoveVirtualRiders();
        }

        /// <summary>
        /// Does nothing until initialization completes. At the finish line a race is finished once
        /// (Training.IsFinished guards it), recording the online race clock first, while a normal
        /// ride is paused. It then advances the video frame and, in AR mode, the camera, ghosts,
        /// lanes, visibility and titles. Resistance and playback run for every route type.
        /// </summary>
        protected override void Update()
        {
            if (!Initialized)
            {
                return;
            }

            base.Update();

            if (MainRider != null && MainRider.IsAtFinish)
            {
                if(RaceMode && !Training.IsFinished)
                {
                    if (OnlineRace)
                    {
                        OnlineRaceFinishTime = OnlineRaceTime;
                    }
                    FinishRide();
                }
                else if(!RaceMode && !Training.IsPaused)
                {
                    PauseRide();
                }
            }

            if (HasVideo)
            {
                prevVideoFrame = VideoFrame;
                VideoFrame = VideoTime * route.VideoFps;
                UpdateVideo();
            }
            
            if (IsAR)
            {
                UpdateCamera();

                if (MainRider != null)
                {
                    // The main rider's model shows only when the camera follows from behind (Near
                    // or Far) and the video is visible; in Me mode the camera sits at the rider.
                    bool active = GetCameraFollowDistance(settingsController.Settings.CameraDistance) > 0 &&
                        IsVideoActive;

                    realRiderControllers[MainRider.ID].gameObject.SetActive(active);
                }                

                UpdateGhostRiders();                
                // The camera's route distance is the reference point for the lane window and the
                // visibility window.
                float cameraDistance = route.GetDistanceForFrame(CameraFrame);
                DetectRidersCollisions(cameraDistance);
                CheckRidersGameObjectsEnable(cameraDistance);

                // Title occlusion is rechecked every 2 s, because it casts a ray for each rider.
                if (DateTime.UtcNow.Subtract(lastDetectRiderTitlesCollisions).TotalSeconds > 2)
                {
                    DetectRiderTitlesCollisions();
                }
            }

            UpdateResistance();            
            UpdateVideoPlayback();
        }

        protected override void LateUpdate()
        {
            if (!Initialized)
            {
                return;
            }

            base.LateUpdate();          
        }

        /// <summary>
        /// Resistance is sent from this path as well; the one-second message interval check in
        /// UpdateResistance keeps the two paths from sending twice within a second.
        /// </summary>
        protected override void UpdateOnBackground()
        {
            base.UpdateOnBackground();
            UpdateResistance();
        }

        /// <summary>
        /// Places the main camera and its projection at CameraFrame on the route. If VideoFrame is
        /// more than 10 frames from the last rendered frame, it is reset first; for example, 120
        /// against 105 becomes 105.
        /// </summary>
        private void UpdateCamera()
        {
            double timestamp = UnixTimestamp.Now;

            //NOTE: videoPlayer.frame (videoTime) is updated usually onnce per second, so timed camera update did not work
            // we remeber the last rendered frame (using VideoPlayer_frameReady), so we just compare the frames and if they differ too much than
            //VideoFrame is set to match lastest rendered frame
            if (Math.Abs(VideoFrame - lastRenderedFrame) > 10)
            {
                VideoFrame = lastRenderedFrame;
            }

            route.SetCameraTransform(CameraFrame, Camera.main.transform);
            route.SetCameraProjection(CameraFrame, Camera.main, false);
            updateCameraTimestamp = timestamp;
        }

        /// <summary>
        /// Keeps the interpolator 0.1 beyond the main camera's near clip plane on local z.
        /// Interpolation runs only with the videoSmooth setting, optical flow, and a playback speed
        /// below 1.
        /// </summary>
        private void UpdateVideo()
        {                          
            videoInterpolator.transform.localPosition =
                new Vector3(0,
                            0,
                            Camera.main.nearClipPlane + 0.1f);

            if (!videoInterpolator.Initialized)
            {
                return;
            }

            bool interpolate = settingsController.Settings.videoSmooth 
                && routeData.useOpticalFlow
                && VideoPlaybackSpeed < 1;

            videoInterpolator.Interpolate = interpolate;
        }

        /// <summary>
        /// While running, the slope is sent at most once per second; while paused, the fixed pause
        /// power is sent instead. In any other training state nothing is sent.
        /// </summary>
        private void UpdateResistance()
        {
            if (Training.IsRunning && messagingController.IntervalFromLastMessageSend("set_slope") >= 1d)
            {
                SendSlope();
            }

            if (Training.IsPaused && messagingController.IntervalFromLastMessageSend("set_power") >= 1d)
            {
                SendPower(PausePowerResistance);
            }
        }

        /// <summary>
        /// Runs every frame: the video plays only while it is active and the training is running,
        /// at the speed from UpdateVideoPlaybackSpeed. Any other state, or a speed of 0, pauses it.
        /// </summary>
        private void UpdateVideoPlayback()
        {
            if (HasVideo && IsVideoActive && Training.IsRunning)
            {
                UpdateVideoPlaybackSpeed();
                if (videoPlaybackSpeed > 0)
                {
                    videoPlayer.playbackSpeed = videoPlaybackSpeed;
                    PlayVideo();
                }
                else
                {
                    PauseVideo();
                    if(Training.IsRunning)
                    {
                        logger.Debug("Video paused - playback speed was set to 0");
                    }
                }
            }
            else
            {
                PauseVideo();
            }
        }                   

        /// <summary>
        /// Shows or hides every rider model and the road signs along with the video view; without a
        /// video the call does nothing.
        /// </summary>
        public void SetVideoActive(bool active)
        {
            if (!HasVideo)
            {
                return;
            }

            IsVideoActive = active;
            foreach (RouteRiderController rrc in GetAllRiderControllers().Values)
            {
                rrc.gameObject.SetActive(active);
            }

            if (roadSignController != null)
            {
                roadSignController.SetActive(active);
            }
        }

        /// <summary>
        /// The map is created on its first activation only; deactivating before then does nothing.
        /// </summary>
        public void SetMapActive(bool active)
        {
            if(mapController == null && active)
            {
                GameObject mapObject = GameObject.Instantiate(mapPrefab, transform);
                mapObject.name = "Map";
                mapController = mapObject.GetComponent<MapController>();
                mapController.Initialize(this);
            }

            if(mapController != null)
            {
                mapController.SetActive(active);
            }
        }

        /// <summary>
        /// The flag is stored even when the pager has no statistics page. The statistics script is
        /// fetched and initialized once, on the first activation.
        /// </summary>
        public void SetStatisticsActive(bool active)
        {
            IsStatisticsActive = active;

            GameObject statisticsGameObject = trainingPagerController.GetStatisticsPageGameObject();
            if (statisticsGameObject == null)
                return;

            statisticsGameObject.SetActive(active);
            if (statisticsScript == null && active)
            {
                statisticsScript = statisticsGameObject.GetComponent<StatisticsScript>();
                statisticsScript.Initialize(this, settingsController.Settings.UnitSystem);
            }
        }       

        /// <summary>
        /// After the base update, each network, ghost and virtual rider runs Update then LateUpdate
        /// while holding the inherited backgroundLock, taken separately for each rider.
        /// </summary>
        protected override void UpdateRiders()
        {
            base.UpdateRiders();

            //update all the net riders
            foreach (RouteNetRider netRider in netRiders.Values)
            {
                lock (backgroundLock)
                {
                    netRider.Update();
                    netRider.LateUpdate();
                }                
            }

            //update all the ghost riders
            foreach (GhostRider ghostRider in ghostRiders.Values)
            {
                lock (backgroundLock)
                {
                    ghostRider.Update();
                    ghostRider.LateUpdate();
                }
            }

            //update virtual rider
            foreach (VirtualRider rider in virtualRiders.Values)
            {
                lock (backgroundLock)
                {
                    rider.Update();
                    rider.LateUpdate();
                }
            }
        }

        /// <summary>
        /// Runs at most every 0.3 s; a negative span after a clock change does not block. Riders
        /// other than the main one are candidates from 10 behind the camera to 500 ahead, and all
        /// others are hidden. Candidates are sorted by distance, nearest to the camera first, and
        /// the first 50, 30 or 15, by graphics quality, are shown.
        /// </summary>
        private void CheckRidersGameObjectsEnable(float cameraDistance)
        {
            if (!IsVideoActive)
            {
                return;
            }

            //skip check interval 0.3s
            double checkInterval = DateTime.UtcNow.Subtract(lastRiderGameObjectEnableCheck).TotalSeconds;
            if(checkInterval >= 0.0 && checkInterval <= 0.3)
            {
                return;
            }
            lastRiderGameObjectEnableCheck = DateTime.UtcNow;

            //max number of visible rider game objects
            int limit = 50;
            if(settingsController.Settings.graphicsQualityLevel == (int)GraphicsQualityLevel.Medium)
            {
                limit = 30;
            }
            else if (settingsController.Settings.graphicsQualityLevel == (int)GraphicsQualityLevel.Low)
            {
                limit = 15;
            }

            var riderControllers = GetAllRiderControllers().Values.Where(x => x.Rider != MainRider);
            List<RouteRiderController> available = new List<RouteRiderController>();
            foreach(RouteRiderController controller in riderControllers)
            {
                if (controller.Rider.RouteDistance > cameraDistance - 10 &&
                    controller.Rider.RouteDistance < cameraDistance + 500)
                {
                    available.Add(controller);
                }
                else
                {
                    controller.gameObject.SetActive(false);
                }
            }

            available.Sort((a, b) => a.Rider.RouteDistance.CompareTo(b.Rider.RouteDistance));
            
            for(int i = 0; i < available.Count; i++)
            {
                available[i].gameObject.SetActive(i < limit);
            }
        }

        /// <summary>
        /// Lays out riders within 50 behind and 200 ahead of the camera that have not finished.
        /// Each rider is pushed outward past any inner rider it collides with, and its lane eases
        /// toward that target. The lane width then shrinks if the lanes spread far, and riders near
        /// the camera get a LaneCamera offset.
        /// </summary>
        private void DetectRidersCollisions(float cameraDistance)
        {
            List<RouteRiderController> controllers = new List<RouteRiderController>(
                GetAllRiderControllers().Values
                    .Where(x => x.Rider.RouteDistance > cameraDistance - 50 && x.Rider.RouteDistance < cameraDistance + 200 && !x.Rider.IsAtFinish));

            // Ordered by lane from inside out and, within a lane, by distance with the leader
            // first, so every rider is compared only with riders already placed.
            controllers.Sort((r1, r2) => { 
                int result = r1.Lane.CompareTo(r2.Lane);
                if(result == 0)
                {
                    result = r2.Rider.RouteDistance.CompareTo(r1.Rider.RouteDistance);
                }
                return result;
            });

            float maxLaneOffset = 0;

            //controllers are ordered by inner lane to outer lane
            for (int i = 0; i < controllers.Count; i++)
            {
                RouteRiderController current = controllers[i];
                float maxLane = 0;

                //check all lanes from inside to outside -- there are riders back and forth
                for(int j = i - 1; j >= 0; j--)
                {
                    RouteRiderController prev = controllers[j];

                    float parameter = current.GetCollisionParameter(prev);

                    if(parameter > 0)
                    {
                        // The target lane is the furthest-out lane among the collisions: the inner
                        // rider's lane plus the collision parameter.
                        maxLane = Mathf.Max(prev.Lane + parameter, maxLane);
                    }
                }                

                // The lane change rate moves 5 per second toward the target and is capped at plus
                // or minus laneDiff, which is at least 1. With no target change it decays back to
                // 0.
                float laneDiff = Math.Max(1, Math.Abs(maxLane - current.Lane));

                if(maxLane > current.Lane)
                {
                    current.LaneChangeVector = Mathf.Clamp(current.LaneChangeVector + Time.deltaTime * 5, -laneDiff, laneDiff);
                }
                else if(maxLane < current.Lane)
                {
                    current.LaneChangeVector = Mathf.Clamp(current.LaneChangeVector - Time.deltaTime * 5, -laneDiff, laneDiff);
                }
                else if (current.LaneChangeVector > 0)
                {
                    current.LaneChangeVector = Mathf.Clamp(current.LaneChangeVector - Time.deltaTime * 5, 0, laneDiff);
                }
                else if (current.LaneChangeVector < 0)
                {
                    current.LaneChangeVector = Mathf.Clamp(current.LaneChangeVector + Time.deltaTime * 5, -laneDiff, 0);
                }                

                // The move is clamped between the current lane and the target, so it never
                // overshoots. For example, lane 0, target 1.5 and rate 0.1 at 0.02 s per frame
                // give lane 0.002.
                current.Lane = Mathf.Clamp(current.Lane + current.LaneChangeVector * Time.deltaTime, Math.Min(current.Lane, maxLane), Math.Max(current.Lane, maxLane));
                maxLaneOffset = Mathf.Max(current.Lane, maxLaneOffset);
            }

            float laneWidth = DefaultLaneWidth;
            if(maxLaneOffset != 0)
            {                      
                // The width shrinks once the outermost lane passes 5. For example, a lane offset
                // of 7 gives 0.7 * 5 / 7 = 0.5.
                laneWidth *= Mathf.Min(5f / maxLaneOffset, 1); //lanes must be in alley
            }

            for (int i = 0; i < controllers.Count; i++)
            {
                controllers[i].LaneWidth = laneWidth;
            }

            for (int i = 0; i < controllers.Count; i++)
            {
                RouteRiderController current = controllers[i];

                float distance = Math.Abs(current.Rider.RouteDistance - cameraDistance);
                float maxDistance = 10;
                float laneOffset = 2;

                // 2 at the camera's distance, falling linearly to 0 at 10 away. For example, a
                // rider 4 away gets 2 / 10 * 6 = 1.2.
                current.LaneCamera = Math.Max(laneOffset/maxDistance * (maxDistance - distance), 0);
            }
        }

        /// <summary>
        /// A title is shown only when its name object is inside the viewport and in front of the
        /// camera, and is not the main rider's in Me mode. A ray from the camera on the
        /// controller's titleLayerMask, up to (500 + 1) * route.scale long, must also hit the name
        /// object first. Every other title is hidden.
        /// </summary>
        private void DetectRiderTitlesCollisions()
        {
            foreach (RouteRiderController controller in GetAllRiderControllers().Values)
            {
                if (controller.nameGameObject == null)
                {
                    continue;
                }

                bool showTitle = false;

                Vector3 nameLocalPosition = controller.nameGameObject.transform.position;
                Vector3 nameViewport = Camera.main.WorldToViewportPoint(nameLocalPosition);
                bool inCameraView =
                    nameViewport.x > 0 && nameViewport.x < 1 &&
                    nameViewport.y > 0 && nameViewport.y < 1 &&
                    nameViewport.z > 0;

                float cameraFollowDistance = GetCameraFollowDistance(settingsController.Settings.CameraDistance);
                if(inCameraView && (MainRider != controller.Rider || cameraFollowDistance != 0))
                {
                    Vector3 rayStart = Camera.main.transform.position;
                    Vector3 rayDirection = nameLocalPosition - rayStart;

                    Ray ray = new Ray(rayStart, rayDirection);
                    float distance = (500+1) * route.scale;
                    RaycastHit hitInfo;
                    if (Physics.Raycast(ray, out hitInfo, distance, controller.titleLayerMask))
                    {
                        showTitle = hitInfo.transform == controller.nameGameObject.transform;
                    }
                }

                controller.showTitle = showTitle;
            }
            lastDetectRiderTitlesCollisions = DateTime.UtcNow;
        }       

        /// <summary>
        /// The camera should sit followDistance behind the main rider, floored at 0. It seeks when
        /// the camera frame is past the rider's frame by more than 40 - 2 * followDistance (40, 28
        /// or 18), or when the distance gap exceeds 40. Otherwise it changes the speed at most
        /// every 0.1 s, and only when the one-second look-ahead gap is larger than the current gap.
        /// </summary>
        private void UpdateVideoPlaybackSpeed()
        {
            IRouteRider mainRider = MainRider;

            if (mainRider == null)
                return;

            float mainRiderFrame = route.GetFrameForDistance(mainRider.RouteDistance);

            float followDistance = GetCameraFollowDistance(settingsController.Settings.CameraDistance);

            float rewindDistance = Math.Max(0, mainRider.RouteDistance - followDistance);

            //HACK: skip missing offset (lag) when "Me" camera mode is changed from another camera mode
            float hackCameraDistanceLimitShift = MaxCameraDistanceError - followDistance * 2;
            if (CameraFrame > mainRiderFrame + hackCameraDistanceLimitShift)
            {
                SkipVideoToDistance(rewindDistance);
                return;
            }

            float desiredCameraDistance = rewindDistance;
            float currentCameraDistance = route.GetDistanceForFrame(CameraFrame);
            float cameraDistanceOffset = desiredCameraDistance - currentCameraDistance;

            if (Math.Abs(cameraDistanceOffset) > MaxCameraDistanceError)
            {
                SkipVideoToDistance(rewindDistance);
                return;
            }

            double sinceLastPlaybackSpeedChange = DateTime.UtcNow.Subtract(lastPlaybackSpeedChange).TotalSeconds;
            if (sinceLastPlaybackSpeedChange >= 0 && sinceLastPlaybackSpeedChange < MinVideoPlaybackChangeInterval)
            {
                return;
            }

            // Looks one second ahead: desiredVideoDistance is where the rider will be after 1 s at
            // the current speed, and futureCameraDistance is where the video will be after 1 s
            // at the current playback speed.
            float lookAheadTime = 1f;
            float lookAheadDistance = lookAheadTime * mainRider.Speed;
            float desiredVideoDistance = desiredCameraDistance + lookAheadDistance; //future distance

            float desiredCameraFrame = CameraFrame + lookAheadTime * videoPlaybackSpeed * route.VideoFps;
            float futureCameraDistance = route.GetDistanceForFrame(desiredCameraFrame);

            if (Mathf.Abs(desiredVideoDistance - futureCameraDistance) > Mathf.Abs(cameraDistanceOffset))
            {
                // The look-ahead frame is taken from the rider's own distance, not the camera's,
                // and the average video speed is measured from the rider's frame up to it.
                float desiredVideoFrame = route.GetFrameForDistance(mainRider.RouteDistance + lookAheadDistance);

                float averageVideoSpeed = route.AverageVideoSpeed(mainRiderFrame, desiredVideoFrame);
                // A zero average video speed gives playback speed 0, which pauses the video.
                float newVideoPlaybackSpeed = averageVideoSpeed != 0 ? mainRider.Speed / averageVideoSpeed : 0;

                // Half of the frame gap to the target camera frame, in seconds of video, is added
                // as a catch-up term. For example, rider speed 10 over video speed 8 gives 1.25; a
                // 30-frame gap at 30 fps adds 0.5, giving 1.75 before the clamp.
                float cameraOffset = (route.GetFrameForDistance(rewindDistance) - CameraFrame) / 2; //middle offset
                newVideoPlaybackSpeed += cameraOffset / route.VideoFps;

                float max = MaxPlaybackSpeed;
                max += settingsController.Settings.graphicsQualityLevel / 2f;

                newVideoPlaybackSpeed = Mathf.Clamp(newVideoPlaybackSpeed, 0.0f, max);
                // The change time restarts only when the speed actually changes.
                if (newVideoPlaybackSpeed != videoPlaybackSpeed)
                {
                    videoPlaybackSpeed = newVideoPlaybackSpeed;
                    lastPlaybackSpeedChange = DateTime.UtcNow;
                }
            }
        }

        /// <summary>
        /// Seeks are dropped for 5 s after the last seek started or completed. Without this,
        /// repeated seeks while the video decoder catches up would keep restarting playback. A
        /// negative span, after a clock change, does not block.
        /// </summary>
        public void SkipVideoToFrame(long frame)
        {
            //if there was a seek request in last x seconds skip
            TimeSpan span = DateTime.UtcNow.Subtract(lastSeekFinished);
            if (span.TotalSeconds >= 0 && span.TotalSeconds < MinVideoSkipInterval)
            {
                return;
            }

            // Frames become seconds, e.g. frame 300 at 30 fps seeks to 10 s. seekCompleted later
            // moves lastSeekFinished forward again.
            videoPlayer.time = (double)frame / route.VideoFps;
            lastSeekFinished = DateTime.UtcNow;
        }

        public void SkipVideoToDistance(float distance)
        {
            // The route's frames are camera frames; the video runs frameOffset frames ahead.
            float frame = route.GetFrameForDistance(distance);
            // For example, a distance at camera frame 120.7 with frameOffset 50 seeks to video
            // frame 170.
            SkipVideoToFrame((int)frame + route.frameOffset);
        }

        public override void StartRide()
        {
            base.StartRide();
        } 

        /// <summary>
        /// Ignored in race mode, which also blocks auto pause and the pause at the finish.
        /// </summary>
        public override void PauseRide()
        {
            if(RaceMode)
            {
                return;
            }

            base.PauseRide();
        }

        public override void ResumeRide()
        {
            base.ResumeRide();
        }

        public override void FinishRide()
        {
            base.FinishRide();
        }

        /// <summary>
        /// Sends real and virtual riders back to the start and removes the ghosts, which
        /// UpdateGhostRiders creates again after 100 m. Network riders are left untouched. The ride
        /// then resumes.
        /// </summary>
        public void RestartTraining()
        {
            foreach(RouteRealRider rider in realRiders.Values)
            {
                rider.BackToStart();
            }

            foreach(VirtualRider rider in virtualRiders.Values)
            {
                rider.BackToStart();
            }

            RemoveGhostRiders();

            ResumeRide();
        }

        /// <summary>
        /// The rider gets the training and route before the base class registers it. Once it is
        /// added, the main rider gets MainRiderColor and every other rider the least used palette
        /// color. In AR mode a model by sex is created on lane 0, visible only while the video is.
        /// </summary>
        public override bool AddRealRider(RouteRealRider rider)
        {
            rider.Initialize(Training, route);

            bool added = base.AddRealRider(rider);

            if (added)
            {
                rider.Color = rider == MainRider ? MainRiderColor : GetNextRiderColor();                

                if (IsAR)
                {
                    GameObject riderObject = GameObject.Instantiate(rider.Sex == Sex.Male ? malePrefab : femalePrefab, transform);
                    riderObject.SetActive(IsVideoActive);

                    RouteRiderController controller = riderObject.GetComponent<RouteRiderController>();

                    controller.Rider = rider;
                    controller.Lane = 0;
                    controller.LaneWidth = DefaultLaneWidth;

                    realRiderControllers.Add(rider.ID, controller);
                }
            }

            return added;
        }

        /// <summary>
        /// The base class removes the rider first; the model, if one exists, is then destroyed and
        /// unregistered.
        /// </summary>
        public override void RemoveRealRider(int ID)
        {
            base.RemoveRealRider(ID);

            if (realRiderControllers.TryGetValue(ID, out RouteRiderController controller))
            {
                GameObject.Destroy(controller.gameObject);
                realRiderControllers.Remove(ID);
            }            
        }       

        /// <summary>
        /// Rejects a second rider with the same UserID. Otherwise it replaces the rider's ID with a
        /// generated one and picks the color before registering, so the new rider is not counted in
        /// the color usage.
        /// </summary>
        public bool AddNetRider(RouteNetRider rider)
        {
            if (GetNetRiderByUserID(rider.UserID) != null)
            {
                return false;
            }

            rider.ID = GenerateRiderId();
            rider.Color = GetNextRiderColor();

            netRiders.Add(rider.ID, rider);
            rider.Initialize(Training, route);

            if (IsAR)
            {
                GameObject riderObject = GameObject.Instantiate(rider.Sex == Sex.Male ? malePrefab : femalePrefab, transform);
                riderObject.SetActive(IsVideoActive);

                RouteRiderController controller = riderObject.GetComponent<RouteRiderController>();
                controller.Rider = rider;
                controller.Lane = 0;
                controller.LaneWidth = DefaultLaneWidth;

                netRiderControllers.Add(rider.ID, controller);
            }

            return true;
        }

        /// <summary>
        /// The rider and its model are looked up and removed separately, so an ID present in only
        /// one of the two dictionaries is still cleaned up.
        /// </summary>
        public void RemoveNetRider(int ID)
        {
            RouteNetRider rider = GetNetRider(ID);
            if (rider != null)
            {
                rider.Dispose();
                netRiders.Remove(ID);
            }

            if (netRiderControllers.TryGetValue(ID, out RouteRiderController controller))
            {
                GameObject.Destroy(controller.gameObject);
                netRiderControllers.Remove(ID);
            }
        }

        public void RemoveNetRiderByUserID(int userID)
        {
            RouteNetRider rider = GetNetRiderByUserID(userID);
            if (rider != null)
            {
                RemoveNetRider(rider.ID);
            }
        }

        public virtual void RemoveNetRiders()
        {
            foreach(int key in new List<int>(netRiders.Keys)) //copy to temp variable because RemoveNetRider() is modifying netRiders
            {
                RemoveNetRider(key);
            }
        }

        public RouteNetRider GetNetRider(int ID)
        {
            RouteNetRider result;
            netRiders.TryGetValue(ID, out result);
            return result;
        }        

        /// <summary>
        /// Linear scan that returns the first rider with that UserID, or null.
        /// </summary>
        public RouteNetRider GetNetRiderByUserID(int userID)
        {
            foreach(RouteNetRider rider in netRiders.Values)
            {
                if(rider.UserID == userID)
                {
                    return rider;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the live dictionary, so callers see later additions and removals.
        /// </summary>
        public Dictionary<int, RouteNetRider> NetRiders
        {
            get { return netRiders; }
        }

        /// <summary>
        /// Unlike network riders there is no duplicate check; it always registers the rider and
        /// returns true.
        /// </summary>
        public bool AddVirtualRider(VirtualRider rider)
        {
            rider.ID = GenerateRiderId();
            rider.Color = GetNextRiderColor();
            virtualRiders.Add(rider.ID, rider);
            rider.Initialize(Training, route);

            if (IsAR)
            {
                GameObject riderObject = GameObject.Instantiate(rider.Sex == Sex.Male ? malePrefab : femalePrefab, transform);
                riderObject.SetActive(IsVideoActive);

                RouteRiderController controller = riderObject.GetComponent<RouteRiderController>();
                controller.Rider = rider;
                controller.Lane = 0;
                controller.LaneWidth = DefaultLaneWidth;

                virtualRiderControllers.Add(rider.ID, controller);
            }

            return true;
        }

        public void RemoveVirtualRider(int ID)
        {
            VirtualRider rider = GetVirtualRider(ID);
            if (rider != null)
            {
                rider.Dispose();
                virtualRiders.Remove(ID);
            }

            if (virtualRiderControllers.TryGetValue(ID, out RouteRiderController controller))
            {
                GameObject.Destroy(controller.gameObject);
                virtualRiderControllers.Remove(ID);
            }
        }

        public virtual void RemoveVirtualRiders()
        {
            foreach (int key in new List<int>(virtualRiders.Keys)) //copy to temp variable because RemoveVirtualRider() is modifying virtualRiders
            {
                RemoveVirtualRider(key);
            }
        }

        public VirtualRider GetVirtualRider(int ID)
        {
            VirtualRider result;
            virtualRiders.TryGetValue(ID, out result);
            return result;
        }

        public Dictionary<int, VirtualRider> VirtualRiders
        {
            get { return virtualRiders; }
        }

        /// <summary>
        /// IDs in the order real, network, virtual, ghost.
        /// </summary>
        public override List<int> GetAllRidersIds()
        {
            List<int> result = new List<int>();
            result.AddRange(RealRiders.Keys);
            result.AddRange(NetRiders.Keys);
            result.AddRange(VirtualRiders.Keys);
            result.AddRange(GhostRiders.Keys);
            return result;
        }

        /// <summary>
        /// Ghosts are left out by default here, while GetAllRiders includes them by default.
        /// </summary>
        public List<IRouteRider> GetAllRouteRiders(bool addGhosts = false)
        {
            List<IRouteRider> result = new List<IRouteRider>();
            result.AddRange(RealRiders.Values);
            result.AddRange(NetRiders.Values);
            result.AddRange(VirtualRiders.Values);
            if (addGhosts)
            {
                result.AddRange(GhostRiders.Values);
            }
            return result;
        }

        /// <summary>
        /// Dictionary.Add throws on a repeated key, so rider IDs must differ across all four sets.
        /// </summary>
        public Dictionary<int, IRouteRider> GetAllRiders(bool addGhosts = true)
        {
            Dictionary<int, IRouteRider> result = new Dictionary<int, IRouteRider>();

            foreach (IRouteRider rider in realRiders.Values)
            {
                result.Add(rider.ID, rider);
            }

            foreach (IRouteRider rider in netRiders.Values)
            {
                result.Add(rider.ID, rider);
            }

            foreach (IRouteRider rider in virtualRiders.Values)
            {
                result.Add(rider.ID, rider);
            }

            if (addGhosts)
            {
                foreach (IRouteRider rider in ghostRiders.Values)
                {
                    result.Add(rider.ID, rider);
                }
            }

            return result;
        }

        /// <summary>
        /// Built fresh on each call, keyed by each controller's rider ID, and empty outside AR
        /// mode.
        /// </summary>
        private Dictionary<int, RouteRiderController> GetAllRiderControllers()
        {
            Dictionary<int, RouteRiderController> result = new Dictionary<int, RouteRiderController>();

            foreach (RouteRiderController controller in realRiderControllers.Values)
            {
                result.Add(controller.Rider.ID, controller);
            }

            foreach (RouteRiderController controller in netRiderControllers.Values)
            {
                result.Add(controller.Rider.ID, controller);
            }

            foreach (RouteRiderController controller in virtualRiderControllers.Values)
            {
                result.Add(controller.Rider.ID, controller);
            }            

            foreach (RouteRiderController controller in ghostRiderControllers.Values)
            {
                result.Add(controller.Rider.ID, controller);
            }

            return result;
        }

        /// <summary>
        /// The ghost copies the main rider's weight and bike weight, so MainRider must be set;
        /// UpdateGhostRiders checks this before calling.
        /// </summary>
        private GhostRider AddGhostRider()
        {
            GhostRider rider = new GhostRider()
            {
                ID = GenerateRiderId(),
                Name = "Ghost",
                Weight = MainRider.Weight,
                BikeWeight = MainRider.BikeWeight
            };      

            ghostRiders.Add(rider.ID, rider);
            rider.Initialize(Training, route);

            if (IsAR)
            {
                GameObject riderObject = GameObject.Instantiate(ghostPrefab, transform);
                riderObject.SetActive(IsVideoActive);

                RouteRiderController controller = riderObject.GetComponent<RouteRiderController>();
                controller.Rider = rider;
                controller.Lane = 0;
                controller.LaneWidth = DefaultLaneWidth;

                ghostRiderControllers.Add(rider.ID, controller);
            }

            return rider;
        }    

        private void RemoveGhostRider(int ID)
        {
            GhostRider rider = GetGhostRider(ID);
            if (rider != null)
            {
                rider.Dispose();
                ghostRiders.Remove(ID);
            }

            if (ghostRiderControllers.TryGetValue(ID, out RouteRiderController controller))
            {
                GameObject.Destroy(controller.gameObject);
                ghostRiderControllers.Remove(ID);
            }
        }

        private GhostRider GetGhostRider(int ID)
        {
            GhostRider result;
            ghostRiders.TryGetValue(ID, out result);
            return result;
        }

        public Dictionary<int, GhostRider> GhostRiders
        {
            get { return ghostRiders; }
        }

        private void RemoveGhostRiders()
        {
            //copy to temp variable because RemoveGhostRider() is modifying ghostRiders
            foreach (int key in new List<int>(ghostRiders.Keys))
            {
                RemoveGhostRider(key);
            }
        }
       
        /// <summary>
        /// Keeps two pacing ghosts around the main rider. It needs at least 100 m ridden and at
        /// least 100 m left.
        /// </summary>
        private void UpdateGhostRiders()
        {
            if (!showGhostRiders)
            {
                RemoveGhostRiders();
                return;
            }

            if (MainRider == null)
            {
                RemoveGhostRiders();
                return;
            }

            // Ghosts are removed within 100 of the route end; before 100 ridden, existing ghosts
            // are kept but not updated.
            if (MainRider.RouteDistance + 100 > route.Length)
            {
                RemoveGhostRiders();
                return;
            }

            if (MainRider.RouteDistance < 100)
            {
                return;
            }

            LinearSpline samples = MainRider.GetSamples(Trainings.Samples.SampleType.Power);
            if (samples == null)
                return;

            // On first use, one ghost starts 75 ahead and one 25 behind the main rider, both at
            // the main rider's average power over the last 20 s of training time.
            if (ghostRiders.Count == 0)
            {
                GhostRider firstGhostRider = AddGhostRider();
                GhostRider secondGhostRider = AddGhostRider();
                firstGhostRider.RouteDistance = MainRider.RouteDistance + 75;
                secondGhostRider.RouteDistance = MainRider.RouteDistance - 25;

                double time = Training.TotalTime;
                float targetPower = (float)samples.Average(time - 20, time);

                firstGhostRider.SetCurrentSample(new Trainings.Samples.Sample(Trainings.Samples.SampleType.Power, targetPower, VTTimestamp.Now));
                secondGhostRider.SetCurrentSample(new Trainings.Samples.Sample(Trainings.Samples.SampleType.Power, targetPower, VTTimestamp.Now));
                targetGhostPower1 = targetPower;
                targetGhostPower2 = targetPower;

                return;
            }
            
           
            // Sorted with the furthest along first, so slowerGhostRider starts as the leading
            // ghost.
            List<GhostRider> ghostRidersList = new List<GhostRider>(GhostRiders.Values);
            ghostRidersList.Sort((g1, g2) => g2.RouteDistance.CompareTo(g1.RouteDistance));
            GhostRider slowerGhostRider = ghostRidersList[0];
            GhostRider fasterGhostRider = ghostRidersList[1];

            int isLastOrFirst = 0; //1 - last, -1 - first
            // When the main rider passes the leading ghost, the trailing ghost jumps 100 ahead of
            // it and the roles swap. For example, ghosts at 575 and 475 with the rider at 580 move
            // the rear ghost to 675. Falling behind the trailing ghost mirrors this.
            if (MainRider.RouteDistance > slowerGhostRider.RouteDistance)
            {
                isLastOrFirst = 1;
                fasterGhostRider.RouteDistance = slowerGhostRider.RouteDistance + 100;
                var t = slowerGhostRider;
                slowerGhostRider = fasterGhostRider;
                fasterGhostRider = t;
            }
            else if (MainRider.RouteDistance < fasterGhostRider.RouteDistance)
            {
                isLastOrFirst = -1;
                slowerGhostRider.RouteDistance = fasterGhostRider.RouteDistance - 100;
                var t = slowerGhostRider;
                slowerGhostRider = fasterGhostRider;
                fasterGhostRider = t;
            }

            // After a jump, and at most every 5 s, the new target is halfway between
            // slowerGhostRider's current power and the 20 s average, plus or minus 5, floored at
            // 0. For example, 200 and 220 after passing give 215.
            double targetGhostPowerUpdateElapsed = DateTime.UtcNow.Subtract(lastTargetGhostPowerUpdate).TotalSeconds;
            if (isLastOrFirst != 0 && targetGhostPowerUpdateElapsed > 5)
            {
                float prev = (float)slowerGhostRider.GetCurrentValue(Trainings.Samples.SampleType.Power, out bool hasPrev);
                if (!hasPrev)
                {
                    prev = 0;
                }

                double time = Training.TotalTime;
                float average = (float)samples.Average(time - 20, time);

                float target = Mathf.Lerp(prev, average, 0.5f) + 5 * isLastOrFirst;
                target = Mathf.Max(0, target);

                if (isLastOrFirst > 0)
                {
                    targetGhostPower1 = target;
                    targetGhostPower2 = prev;
                }
                else
                {
                    targetGhostPower1 = prev;
                    targetGhostPower2 = target;
                }

                lastTargetGhostPowerUpdate = DateTime.UtcNow;
            }

            //target gost power should be change smoothly
            double elapsed = DateTime.UtcNow.Subtract(lastGhostPowerUpdate).TotalSeconds;
            // About once a second both ghosts get the same power, from VTMath.Lerp over the two
            // ghosts' distances paired with targetGhostPower2 and targetGhostPower1, at the main
            // rider's distance.
            if (elapsed > 1)
            {
                float power = VTMath.Lerp(fasterGhostRider.RouteDistance, targetGhostPower2,
                    slowerGhostRider.RouteDistance, targetGhostPower1,
                    MainRider.RouteDistance);

                slowerGhostRider.SetCurrentSample(new Trainings.Samples.Sample(Trainings.Samples.SampleType.Power, power, VTTimestamp.Now));
                fasterGhostRider.SetCurrentSample(new Trainings.Samples.Sample(Trainings.Samples.SampleType.Power, power, VTTimestamp.Now));
                lastGhostPowerUpdate = DateTime.UtcNow;
            }
        }

        /// <summary>
        /// An online race sets its type and race ID and, for a rider who finished with a recorded
        /// positive finish time, uses the race clock for both total and moving time. The race flag
        /// is set only for a finished rider in race mode.
        /// </summary>
        protected override Activity CreateActivity(int riderId)
        {
            RouteRealRider rider = GetRealRider(riderId);

            Activity activity = base.CreateActivity(riderId);

            if (OnlineRace)
            {
                activity.trainingType = TrainingType.OnlineRace;
                activity.onlineRaceId = routeData.onlineRaceId;
                
                if(rider.IsAtFinish && OnlineRaceFinishTime > 0)
                {
                    activity.totalTime = OnlineRaceFinishTime;
                    activity.movingTime = OnlineRaceFinishTime;
                }
            }
            else
            {
                activity.trainingType = TrainingType.Route;
                
                //clear online race id, otherwise the activity will not appear in local history activities list 
                //route created for AR riding has usually online_race_id > 0 and training type must be set as TrainingType.Route
                activity.onlineRaceId = 0;
            }

            activity.name = Route.title;
            activity.routeId = Route.ID;
            activity.race = RaceMode && rider.IsAtFinish;

            activity.climb = rider.Climb;
            return activity;
        }

        /// <summary>
        /// Sends each real rider the slope at its own distance, keyed by UserID. Outside races,
        /// climbs are scaled by RealityLevel, descents are sent unchanged, and the rider's
        /// RealityLevel is updated; races send the raw slope.
        /// </summary>
        private void SendSlope()
        {
            foreach (RouteRealRider rider in realRiders.Values)
            {
                float slope = route.GetSlope(rider.RouteDistance);

                if (!RaceMode)
                {
                    if (slope > 0)
                    {
                        slope *= (RealityLevel * 0.01f);
                    }

                    //HACK: set rider.RealityLevel together with slope
                    rider.RealityLevel = RealityLevel;
                }

                SetSlopeData data = new SetSlopeData()
                {
                    ID = rider.UserID,
                    slope = slope
                };

                messagingController.Send("set_slope", JsonUtility.ToJson(data));
            }
        }

        /// <summary>
        /// Every real rider gets the same power, keyed by UserID.
        /// </summary>
        private void SendPower(float power)
        {
            foreach (RouteRealRider rider in realRiders.Values)
            {
                SetPowerData data = new SetPowerData()
                {
                    ID = rider.UserID,
                    power = power
                };

                messagingController.Send("set_power", JsonUtility.ToJson(data));
            }
        }

        /// <summary>
        /// Counts how often each palette color is used among all riders, ghosts included, and
        /// ignores colors outside the palette. The first least used color wins; for example, counts
        /// [2, 1, 1, 3] give index 1.
        /// </summary>
        private Color GetNextRiderColor()
        {
            int[] riderColorsUsage = new int[VTColor.RiderColors.Length];
            Array.Clear(riderColorsUsage, 0, riderColorsUsage.Length);

            foreach (IRouteRider rider in GetAllRiders().Values)
            {
                int index = Array.IndexOf(VTColor.RiderColors, rider.Color);
                if (index != -1)
                {
                    riderColorsUsage[index]++;
                }
            }

            //find least used color
            int minimum = riderColorsUsage.Min();
            int leastUsedIndex = Array.IndexOf(riderColorsUsage, minimum);

            return VTColor.RiderColors[leastUsedIndex];
        }

        /// <summary>
        /// Any value other than Far, Me or Near gives 0, the same as Me.
        /// </summary>
        private float GetCameraFollowDistance(CameraDistance cameraDistance)
        {
            switch (cameraDistance)
            {
                case CameraDistance.Far: return CameraFollowDistanceFar;
                case CameraDistance.Me: return CameraFollowDistanceMe;
                case CameraDistance.Near: return CameraFollowDistanceNear;
                default: return 0f;
            }
        }
    }
}
