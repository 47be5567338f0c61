using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Messaging.Data;
using Assets.Scripts.Network;
using Assets.Scripts.Riders;
using Assets.Scripts.Settings;
using Assets.Scripts.Trainings.Controllers;
using Assets.Scripts.Trainings.Samples;
using Assets.Scripts.Utils.Log;
using Assets.Scripts.Utils.Timestamp;
using UnityEngine;

namespace Assets.Scripts.Messaging
{
    /// <summary>
    /// The game's side of the companion app's messages: each message is a type and a JSON text.
    /// </summary>
    public class MessagingController : MonoBehaviourWithLog
    {
        /// <summary>
        /// Messages that need the route loaded; they wait until the route controller is initialized.
        /// </summary>
        private static readonly string[] RouteMessages = { "add_rider", "add_virtual_rider", "set_splits" };

        public RouteTrainingController routeTrainingController;
        public FreeRideTrainingController warmupController;
        public FreeRideTrainingController cooldownController;
        public SettingsController settingsController;

        /// <summary>
        /// Raised with the type and JSON of every message sent to the companion app.
        /// </summary>
        public event Action<string, string> OnSend;

        /// <summary>
        /// The multiplayer connection; null while no multiplayer is asked for.
        /// </summary>
        public NetworkController NetworkController { get; private set; }

        private readonly Dictionary<string, DateTime> lastSendTimes = new Dictionary<string, DateTime>();
        private readonly Queue<KeyValuePair<string, string>> pendingMessages = new Queue<KeyValuePair<string, string>>();

        private void Update()
        {
            while (pendingMessages.Count > 0 && routeTrainingController.Initialized)
            {
                var message = pendingMessages.Dequeue();
                Handle(message.Key, message.Value);
            }
            NetworkController?.Update();
        }

        /// <summary>
        /// Takes a message of the companion app.
        /// </summary>
        public void Receive(string type, string json)
        {
            if (RouteMessages.Contains(type) && (!routeTrainingController.Initialized || pendingMessages.Count > 0))
            {
                pendingMessages.Enqueue(new KeyValuePair<string, string>(type, json));
                return;
            }
            Handle(type, json);
        }

        private void Handle(string type, string json)
        {
            switch (type)
            {
                case "set_environment":
                    settingsController.Settings = JsonUtility.FromJson<EnvironmentData>(json);
                    DownloadManager.AvatarBaseUrl = settingsController.Settings.avatarBaseUrl;
                    break;
                case "set_route":
                    SetRouteData route = JsonUtility.FromJson<SetRouteData>(json);
                    StartNetwork(route);
                    routeTrainingController.StartCoroutine(routeTrainingController.Initialize(route));
                    break;
                case "add_rider":
                    // Read once for each training, so each rider keeps its own zone times.
                    routeTrainingController.AddRealRider(new RouteRealRider(JsonUtility.FromJson<AddRiderData>(json)));
                    warmupController.AddRealRider(new FreeRideRealRider(JsonUtility.FromJson<AddRiderData>(json)));
                    cooldownController.AddRealRider(new FreeRideRealRider(JsonUtility.FromJson<AddRiderData>(json)));
                    break;
                case "add_virtual_rider":
                    routeTrainingController.AddVirtualRider(new VirtualRider(JsonUtility.FromJson<AddVirtualRiderData>(json)));
                    break;
                case "set_splits":
                    routeTrainingController.SetSplits(JsonUtility.FromJson<SetSplitsData>(json).splits);
                    break;
                case "add_sample":
                    AddSample(JsonUtility.FromJson<AddSampleData>(json));
                    break;
                case "unload_route":
                    // The riders of the warm-up and cool-down go too, so that a new route can take them again,
                    // and the rider leaves the route's multiplayer session.
                    routeTrainingController.StartCoroutine(routeTrainingController.Destroy());
                    NetworkController?.Close();
                    NetworkController = null;
                    warmupController.Reset();
                    cooldownController.Reset();
                    break;
                case "delete_activities":
                    routeTrainingController.DeleteActivities();
                    break;
                default:
                    logger.Warn("Unknown message type: " + type);
                    break;
            }
        }

        /// <summary>
        /// A route with a multiplayer server is ridden with the others on it, or raced when it is an online race.
        /// </summary>
        private void StartNetwork(SetRouteData route)
        {
            if (string.IsNullOrEmpty(route.multiplayerServer))
            {
                return;
            }
            NetworkController = route.onlineRaceId != 0 ? new OnlineRaceNetworkController(routeTrainingController) : new NetworkController(routeTrainingController);
            NetworkController.Connect(route.multiplayerServer);
        }

        /// <summary>
        /// The sample goes to the warm-up or cool-down while one is in progress, else to the route.
        /// </summary>
        private void AddSample(AddSampleData data)
        {
            Sample sample = new Sample((SampleType)data.type, data.value, VTTimestamp.Now);
            if (warmupController.Training.InProgress)
            {
                AddSample(warmupController, data.ID, sample);
            }
            else if (cooldownController.Training.InProgress)
            {
                AddSample(cooldownController, data.ID, sample);
            }
            else
            {
                AddSample(routeTrainingController, data.ID, sample);
            }
        }

        private static void AddSample<T>(BaseTrainingController<T> controller, int userID, Sample sample) where T : RealRider
        {
            T rider = controller.RealRiders.Values.FirstOrDefault(r => r.UserID == userID);
            rider?.AddSample(sample);
        }

        /// <summary>
        /// Sends a message to the companion app; may be called from the background thread.
        /// </summary>
        public void Send(string type, string json)
        {
            lock (lastSendTimes)
            {
                lastSendTimes[type] = DateTime.UtcNow;
            }
            OnSend?.Invoke(type, json);
        }

        /// <summary>
        /// Seconds since a message of the type was last sent; double.MaxValue if never.
        /// </summary>
        public double IntervalFromLastMessageSend(string type)
        {
            lock (lastSendTimes)
            {
                return lastSendTimes.TryGetValue(type, out DateTime time) ? DateTime.UtcNow.Subtract(time).TotalSeconds : double.MaxValue;
            }
        }

        /// <summary>
        /// Tells the companion app and ends the application.
        /// </summary>
        public void Quit()
        {
            logger.Info("Quit");
            Send("quit", "{}");
            Application.Quit();
        }

        /// <summary>
        /// True without multiplayer, else once the main rider has joined the server.
        /// </summary>
        public bool IsNetworkInitializationCompleted()
        {
            return NetworkController == null || NetworkController.Joined;
        }
    }
}
