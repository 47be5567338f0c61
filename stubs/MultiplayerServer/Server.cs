// Stand-in of the game's multiplayer server: relays each rider's info and runtime data to the others of its
// session (the riders of a route, or of an online race) and collects and shares the race's split times.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using System.Threading;
using MPCommon;
using MPCommon.Messages;

namespace MultiplayerServer
{
    /// <summary>
    /// Listens on loopback; each connection sends and gets MPCommon Messages, one JSON line each.
    /// </summary>
    public class Server
    {
        /// <summary>
        /// Milliseconds between the relays of every rider's last runtime data outside a race.
        /// </summary>
        private const int RelayInterval = 1000;

        private readonly TcpListener listener;
        private readonly List<Client> clients = new List<Client>();
        /// <summary>
        /// By race ID and split index, fastest first.
        /// </summary>
        private readonly Dictionary<(int, int), List<SplitTime>> splitTimes = new Dictionary<(int, int), List<SplitTime>>();
        private Timer relay;

        public Server(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
        }

        public void Start()
        {
            listener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
            relay = new Timer(state => Relay(), null, RelayInterval, RelayInterval);
        }

        /// <summary>
        /// Stops listening and closes every connection.
        /// </summary>
        public void Stop()
        {
            relay.Dispose();
            listener.Stop();
            lock (clients)
            {
                clients.ForEach(c => c.Tcp.Close());
            }
        }

        private void Accept()
        {
            try
            {
                while (true)
                {
                    Client client = new Client { Tcp = listener.AcceptTcpClient() };
                    client.Writer = new StreamWriter(client.Tcp.GetStream()) { AutoFlush = true };
                    lock (clients)
                    {
                        clients.Add(client);
                    }
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException)
            {
                // Stop ends the listening.
            }
        }

        private void Serve(Client client)
        {
            try
            {
                StreamReader reader = new StreamReader(client.Tcp.GetStream());
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    Handle(client, JsonSerializer.Deserialize<Message>(line));
                }
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException)
            {
            }
            lock (clients)
            {
                clients.Remove(client);
                if (client.Join != null)
                {
                    Session(client).ToList().ForEach(c => Write(c, new Message { Type = MessageType.Left, UserId = client.Join.UserId }));
                }
            }
            client.Tcp.Close();
        }

        private void Handle(Client client, Message message)
        {
            lock (clients)
            {
                switch (message.Type)
                {
                    case MessageType.Join:
                        client.Join = message;
                        foreach (Client other in Session(client))
                        {
                            Write(other, new Message { Type = MessageType.Rider, UserId = message.UserId, Info = message.Info });
                            Write(client, new Message { Type = MessageType.Rider, UserId = other.Join.UserId, Info = other.Join.Info });
                        }
                        foreach (var split in splitTimes.Where(s => message.RaceId != 0 && s.Key.Item1 == message.RaceId))
                        {
                            Write(client, new Message { Type = MessageType.Splits, Results = split.Value });
                        }
                        break;
                    case MessageType.Data:
                        client.Data = message.RuntimeData;
                        client.DataTime = message.RuntimeData.Time;
                        client.DataReceived = UtcTimeSource.Now;
                        if (client.Join != null && client.Join.RaceId != 0)
                        {
                            RelayData(client);
                        }
                        break;
                    case MessageType.Split:
                        var key = (client.Join.RaceId, message.Split.SplitIndex);
                        if (!splitTimes.TryGetValue(key, out List<SplitTime> times))
                        {
                            splitTimes[key] = times = new List<SplitTime>();
                        }
                        times.RemoveAll(t => t.UserId == client.Join.UserId);
                        message.Split.UserId = client.Join.UserId;
                        message.Split.Username = client.Join.Info.Username;
                        times.Add(message.Split);
                        times.Sort((a, b) => a.Time.CompareTo(b.Time));
                        Message splits = new Message { Type = MessageType.Splits, Results = times };
                        Write(client, splits);
                        Session(client).ToList().ForEach(c => Write(c, splits));
                        break;
                }
            }
        }

        /// <summary>
        /// Sends each rider's last runtime data outside a race to the others of its session, with its
        /// Time the age of the data in ms. A racer's data is relayed once, as it comes, with its race time.
        /// </summary>
        private void Relay()
        {
            lock (clients)
            {
                foreach (Client client in clients.Where(c => c.Join != null && c.Data != null && c.Join.RaceId == 0))
                {
                    client.Data.Time = client.DataTime + (int)UtcTimeSource.Now.Subtract(client.DataReceived).TotalMilliseconds;
                    RelayData(client);
                }
            }
        }

        private void RelayData(Client client)
        {
            foreach (Client other in Session(client))
            {
                Write(other, new Message { Type = MessageType.Data, UserId = client.Join.UserId, RuntimeData = client.Data });
            }
        }

        /// <summary>
        /// The other joined riders of the client's route and race.
        /// </summary>
        private IEnumerable<Client> Session(Client client)
        {
            return clients.Where(c => c != client && c.Join != null && c.Join.RouteId == client.Join.RouteId && c.Join.RaceId == client.Join.RaceId);
        }

        private static void Write(Client client, Message message)
        {
            try
            {
                client.Writer.WriteLine(JsonSerializer.Serialize(message));
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException)
            {
                // Its reader ends the connection.
            }
        }

        private class Client
        {
            public TcpClient Tcp;
            public StreamWriter Writer;
            public Message Join;
            public RiderRuntimeData Data;
            public int DataTime;
            public DateTime DataReceived;
        }
    }
}
