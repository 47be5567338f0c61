using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net.Sockets;
using System.Text.Json;
using System.Threading;
using Assets.Scripts.Riders;
using Assets.Scripts.Trainings.Controllers;
using Assets.Scripts.Trainings.Samples;
using Assets.Scripts.Utils.Log;
using MPCommon;
using MPCommon.Messages;

namespace Assets.Scripts.Network
{
    /// <summary>
    /// Talks to the multiplayer server for a networked training: joins with the main rider, sends its
    /// runtime data about once a second and keeps the net riders in step with what the server relays.
    /// The socket is read on a background thread; Update hands what came in to the scripts.
    /// </summary>
    public class NetworkController : ObjectWithLog
    {
        private const double SendInterval = 1;

        protected readonly RouteTrainingController trainingController;
        private readonly ConcurrentQueue<Message> received = new ConcurrentQueue<Message>();
        private TcpClient client;
        private StreamWriter writer;
        private volatile bool connected;
        private volatile bool closed;
        private bool failed;
        private DateTime lastSend = DateTime.MinValue;

        public NetworkController(RouteTrainingController trainingController)
        {
            this.trainingController = trainingController;
        }

        /// <summary>
        /// True once the main rider has joined; it stays so when the connection is lost later.
        /// </summary>
        public bool Joined { get; private set; }

        /// <summary>
        /// Connects to the server at "host:port" on a background thread, which then reads its lines; a
        /// value that is no "host:port" fails as a server that cannot be reached.
        /// </summary>
        public void Connect(string server)
        {
            new Thread(() => ConnectAndRead(server)) { IsBackground = true }.Start();
        }

        private void ConnectAndRead(string server)
        {
            try
            {
                int colon = server.LastIndexOf(':');
                string host = server.Substring(0, colon);
                int port = int.Parse(server.Substring(colon + 1));
                client = new TcpClient();
                client.Connect(host, port);
                writer = new StreamWriter(client.GetStream()) { AutoFlush = true };
                connected = true;
                StreamReader reader = new StreamReader(client.GetStream());
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    received.Enqueue(JsonSerializer.Deserialize<Message>(line));
                }
            }
            catch (Exception ex)
            {
                logger.Warn($"Multiplayer connection to {server}: {ex.Message}");
            }
            connected = false;
            closed = true;
        }

        /// <summary>
        /// Ends the connection, so that the server tells the others that the rider has left.
        /// </summary>
        public void Close()
        {
            client?.Close();
        }

        /// <summary>
        /// Called each frame on the main thread.
        /// </summary>
        public virtual void Update()
        {
            if (closed && !Joined && !failed)
            {
                failed = true;
                trainingController.uiContainer.ShowErrorDialog("Multiplayer server cannot be reached.", trainingController.messagingController.Quit);
            }

            RouteRealRider mainRider = trainingController.MainRider;
            if (connected && !Joined && trainingController.Initialized && mainRider != null)
            {
                Joined = true;
                Send(new Message
                {
                    Type = MessageType.Join,
                    UserId = mainRider.UserID,
                    RouteId = trainingController.RouteData.routeID,
                    RaceId = trainingController.RouteData.onlineRaceId,
                    Info = new RiderInfo { Username = mainRider.Name, AvatarUrl = mainRider.AvatarURL, Ftp = (int)mainRider.FTP, Gender = mainRider.Sex == Sex.Male ? Gender.Male : Gender.Female },
                });
            }

            if (Joined && DateTime.UtcNow.Subtract(lastSend).TotalSeconds >= SendInterval)
            {
                lastSend = DateTime.UtcNow;
                Send(new Message { Type = MessageType.Data, RuntimeData = MainRiderData(mainRider) });
            }

            while (received.TryDequeue(out Message message))
            {
                Handle(message);
            }
        }

        private RiderRuntimeData MainRiderData(RouteRealRider rider)
        {
            double power = rider.GetCurrentValue(SampleType.Power, out bool powerValid);
            double cadence = rider.GetCurrentValue(SampleType.Cadence, out bool cadenceValid);
            return new RiderRuntimeData
            {
                Status = rider.IsAtFinish ? RiderStatus.Finished : trainingController.Training.IsRunning ? RiderStatus.Running : RiderStatus.Paused,
                Speed = rider.Speed,
                CadenceInner = cadenceValid ? (byte)cadence : byte.MaxValue,
                Distance = rider.RouteDistance,
                Power = powerValid ? (float)power : 0,
                Time = DataTime,
            };
        }

        /// <summary>
        /// Time of the main rider's runtime data, in ms: 0, as it is sent as soon as it is taken.
        /// </summary>
        protected virtual int DataTime { get { return 0; } }

        /// <summary>
        /// Nothing is sent while not connected.
        /// </summary>
        protected void Send(Message message)
        {
            if (!connected)
            {
                return;
            }
            try
            {
                writer.WriteLine(JsonSerializer.Serialize(message));
            }
            catch (IOException ex)
            {
                logger.Warn("Multiplayer send failed: " + ex.Message);
            }
        }

        protected virtual void Handle(Message message)
        {
            switch (message.Type)
            {
                case MessageType.Rider:
                    RouteNetRider rider = trainingController.GetNetRiderByUserID(message.UserId) ?? new RouteNetRider(message.UserId);
                    rider.UpdateWithNetworkInfo(message.Info);
                    trainingController.AddNetRider(rider);
                    break;
                case MessageType.Data:
                    RouteNetRider netRider = trainingController.GetNetRiderByUserID(message.UserId);
                    if (netRider != null)
                    {
                        UpdateNetRider(netRider, message.RuntimeData);
                    }
                    break;
                case MessageType.Left:
                    trainingController.RemoveNetRiderByUserID(message.UserId);
                    break;
            }
        }

        protected virtual void UpdateNetRider(RouteNetRider rider, RiderRuntimeData data)
        {
            rider.UpdateWithNetworkData(data);
        }
    }
}
