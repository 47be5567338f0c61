/*
 * Tests riding together and online races by running the game against a real multiplayer server
 * that listens on a free loopback port. xUnit creates a new instance for each test, so the
 * constructor gives every test its own started server and Dispose stops it. The other rider is a
 * NetPlayer, a TCP client that sends one JSON Message per line and collects the lines it receives
 * on a background thread. Tests send companion-app messages through GameRun, then poll with
 * RunUntil until the game, the server or the other rider shows the expected state.
 */
extern alias server;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text.Json;
using System.Threading;
using Assets.Scripts.Messaging.Data;
using Assets.Scripts.Network;
using Assets.Scripts.Riders;
using Assets.Scripts.Routes.Splits;
using Assets.Scripts.UI.AltitudeCharts;
using Assets.Scripts.UI.Splits;
using MPCommon.Messages;
using Training.Tests.Scene;
using Xunit;
using Server = server::MultiplayerServer.Server;

namespace Training.Tests.Network
{
    /// <summary>
    /// Riding with others and online races against the stand-in server, started on a free loopback
    /// port. The other rider is a client of the server's protocol over a raw socket.
    /// </summary>
    public sealed class NetworkTests : IDisposable
    {
        /// <summary>
        /// User ID of the other rider; it differs from RideTests.UserID, so messages about each
        /// rider can be told apart and net riders looked up by it.
        /// </summary>
        private const int BobID = 7;

        /// <summary>
        /// Field initializers run before the constructor body, so the port is set when the server
        /// is created with it.
        /// </summary>
        private readonly int port = HttpServer.FreePort();
        private readonly Server server;

        /// <summary>
        /// Runs once per test, so no session or race from an earlier test is left on the server.
        /// </summary>
        public NetworkTests()
        {
            server = new Server(port);
            server.Start();
        }

        /// <summary>
        /// xUnit calls this after each test, whether it passed or failed.
        /// </summary>
        public void Dispose()
        {
            server.Stop();
        }

        private SetRouteData Route(double length)
        {
            SetRouteData route = RideTests.FlatRoute(length);
            // Host and port joined by a colon; a missing port or a port with no listener gives the
            // connection error tested at the end of this class.
            route.multiplayerServer = $"127.0.0.1:{port}";
            return route;
        }

        /// <summary>
        /// A new game with the route and Anna sent as the companion app sends them.
        /// </summary>
        private static GameRun Game(SetRouteData route)
        {
            // Unlike RideTests.Ready, this does not wait for the start dialog, so callers can wait
            // for a race countdown or an error that shows instead; the environment is the default,
            // without autoPause.
            var game = new GameRun();
            game.Send("set_environment", new EnvironmentData());
            game.Send("set_route", route);
            game.Send("add_rider", new AddRiderData { ID = RideTests.UserID, name = "Anna", weight = 70, bikeWeight = 9, ftp = 250 });
            return game;
        }

        /// <summary>
        /// A raceId equal to the route's onlineRaceId puts the rider in that race; 0 is used for
        /// riding together.
        /// </summary>
        private static Message Join(int userId, string name, int routeId, int raceId = 0)
        {
            return new Message { Type = MessageType.Join, UserId = userId, RouteId = routeId, RaceId = raceId, Info = new RiderInfo { Username = name, Ftp = 200 } };
        }

        /// <summary>
        /// Power and cadence are fixed; in race tests time is the race time in milliseconds at
        /// which the data was taken.
        /// </summary>
        private static Message Data(RiderStatus status, float distance, float speed, int time = 0)
        {
            return new Message { Type = MessageType.Data, RuntimeData = new RiderRuntimeData { Status = status, Distance = distance, Speed = speed, Power = 200, CadenceInner = 90, Time = time } };
        }

        /// <summary>
        /// The other rider.
        /// </summary>
        private sealed class NetPlayer : IDisposable
        {
            private readonly TcpClient client;
            private readonly StreamWriter writer;
            /// <summary>
            /// Written by the reader thread and read by the test thread, so both sides lock on the
            /// list itself.
            /// </summary>
            private readonly List<Message> received = new List<Message>();

            public NetPlayer(int port, Message join)
            {
                client = new TcpClient("127.0.0.1", port);
                // AutoFlush pushes each written line to the socket at once; without it the join
                // and later messages could stay in the writer's buffer.
                writer = new StreamWriter(client.GetStream()) { AutoFlush = true };
                // Reader and writer share the one network stream, one for each direction.
                StreamReader reader = new StreamReader(client.GetStream());
                // The reader starts before the join goes out, so every reply is collected; as a
                // background thread it does not keep the test process alive.
                new Thread(() =>
                {
                    try
                    {
                        string line;
                        // The protocol is line-based: each line is one JSON message, and null
                        // means the server closed the connection.
                        while ((line = reader.ReadLine()) != null)
                        {
                            lock (received) received.Add(JsonSerializer.Deserialize<Message>(line));
                        }
                    }
                    catch (IOException)
                    {
                    }
                }) { IsBackground = true }.Start();
                // The join is always the first message the server gets from this client.
                Send(join);
            }

            public void Send(Message message)
            {
                // The default serializer options write the message on one line, and WriteLine adds
                // the line break that ends it.
                writer.WriteLine(JsonSerializer.Serialize(message));
            }

            public List<Message> Received(string type)
            {
                // Returns a filtered copy, so the caller can enumerate it while the thread keeps
                // adding; nothing is ever removed, so it holds every message since connecting.
                lock (received) return received.Where(m => m.Type == type).ToList();
            }

            public void Dispose()
            {
                // Closing the connection makes the rider leave the session; the first test calls
                // this before the end, and the using declaration calls it again.
                client.Close();
            }
        }

        [Fact]
        public void TwoRidersRideTogetherAndSeeEachOther()
        {
            SetRouteData route = Route(200);
            // The other rider joins before the game exists, so the server already has him when the
            // game connects.
            using var bob = new NetPlayer(port, Join(BobID, "Bob", route.routeID));
            // altitudeDetail turns on the detail altitude chart, whose pins are checked below.
            GameRun game = RideTests.Ready(route, new EnvironmentData { altitudeDetail = true });
            var controller = game.Scene.RouteTrainingController;
            Assert.True(game.RunUntil(() => controller.NetRiders.Count == 1));
            RouteNetRider netRider = controller.GetNetRiderByUserID(BobID);
            Assert.Equal("Bob", netRider.Name);

            game.Input("click UIContainer/startTrainingDialog/StartButton");
            // Reports 30 m at 5 m/s; the game must place him beyond 30 m once the ride runs.
            bob.Send(Data(RiderStatus.Running, 30, 5));
            Assert.True(RideTests.Ride(game, 300, () => netRider.RouteDistance > 30 && game.Screen().Contains("Bob"), 5));
            Assert.Equal(RiderStatus.Running, netRider.Status);
            // Both the altitude chart and the detail chart must show a pin with the net rider's
            // ID.
            Assert.True(game.RunUntil(() => game.Scene.UIContainer.altitudeChart.GetComponentsInChildren<RiderPinScript>().Any(p => p.Id == netRider.ID)
                && game.Scene.UIContainer.detailAltitudeChart.GetComponentsInChildren<RiderPinScript>().Any(p => p.Id == netRider.ID), 2));

            // Bob sees Anna ride.
            Assert.True(RideTests.Ride(game, 300, () => bob.Received(MessageType.Data).Any(m => m.UserId == RideTests.UserID && m.RuntimeData.Distance > 0 && m.RuntimeData.Status == RiderStatus.Running), 5));
            // Single: the other rider is told about the main rider exactly once.
            Assert.Equal("Anna", bob.Received(MessageType.Rider).Single().Info.Username);

            bob.Dispose();
            // Closing the other rider's connection removes him from the game within 3 s.
            Assert.True(game.RunUntil(() => controller.NetRiders.Count == 0, 3));
        }

        [Fact]
        public void UnloadedRouteLeavesTheSession()
        {
            SetRouteData route = Route(200);
            using var bob = new NetPlayer(port, Join(BobID, "Bob", route.routeID));
            GameRun game = RideTests.Ready(route, new EnvironmentData());
            // The Rider message reaching the other rider shows that the game has joined the
            // session.
            Assert.True(game.RunUntil(() => bob.Received(MessageType.Rider).Any()));

            game.Input("unload_route {}");
            Assert.True(game.RunUntil(() => bob.Received(MessageType.Left).Any(m => m.UserId == RideTests.UserID), 3));
            // Unloading leaves the session but does not reset network initialization.
            Assert.True(game.Scene.MessagingController.IsNetworkInitializationCompleted());
        }

        [Fact]
        public void OnlineRaceRunsFromCountdownThroughSplitsToResults()
        {
            SetRouteData route = Route(20);
            route.race = true;
            route.onlineRaceId = 9;
            // The string has whole seconds in invariant culture, so dropping the fraction puts the
            // start between 2 and 3 s from now whatever the machine's locale.
            route.onlineRaceStart = DateTime.UtcNow.AddSeconds(3).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            // Bob has raced already: the server gives his split times to who joins.
            using var bob = new NetPlayer(port, Join(BobID, "Bob", route.routeID, 9));
            // Split times 2.5 s at index 0 and 5 s at index 1, which the server hands to riders
            // who join this race.
            bob.Send(new Message { Type = MessageType.Split, Split = new SplitTime { SplitIndex = 0, Time = 2.5 } });
            bob.Send(new Message { Type = MessageType.Split, Split = new SplitTime { SplitIndex = 1, Time = 5 } });

            var game = new GameRun();
            game.Send("set_environment", new EnvironmentData());
            // Kept as an action because the second race sends the same route, splits and rider
            // again.
            Action race = () =>
            {
                game.Send("set_route", route);
                // Split results start empty; they come from the server.
                game.Send("set_splits", new SetSplitsData { splits = new[]
                {
                    new SplitResult { name = "Split 1", distance = 8, results = new UserSplitResult[0] },
                    new SplitResult { name = "Finish", distance = 20, results = new UserSplitResult[0] },
                } });
                game.Send("add_rider", new AddRiderData { ID = RideTests.UserID, name = "Anna", weight = 70, bikeWeight = 9, ftp = 250 });
            };
            race();
            var controller = game.Scene.RouteTrainingController;
            Assert.True(game.RunUntil(() => game.Screen().Contains("Race starts in")));
            Assert.True(game.RunUntil(() => controller.Training.IsRunning, 5));
            // Race time of 0 to 0.5 s when the training starts shows that the clock runs from the
            // race start.
            Assert.InRange(controller.OnlineRaceTime, 0, 0.5);

            Assert.True(RideTests.Ride(game, 400, () => game.Screen().Contains("Split 1 Result"), 10));
            // Rank #2 at the first split means the other rider's 2.5 s split stays ahead.
            Assert.Contains("Rank #2", game.Screen());
            Assert.Contains(game.Scene.UIContainer.splits.GetComponentsInChildren<RiderSplitResult>(), r => r.Result.name == "Bob");
            Assert.True(RideTests.Ride(game, 400, () => controller.MainRider.IsAtFinish, 10));
            // In an online race the messaging controller's network controller is an
            // OnlineRaceNetworkController.
            var network = (OnlineRaceNetworkController)game.Scene.MessagingController.NetworkController;
            // Waits until the finish split holds both riders' results.
            Assert.True(game.RunUntil(() => network.GetSplitResults(1).Count == 2, 2));
            Assert.Equal(new[] { "Bob", "Anna" }, network.GetSplitResults(0).Select(r => r.name));
            UserSplitResult anna = network.GetSplitResults(1)[1];
            Assert.True(anna.currentRiderResult);
            Assert.Equal(2, anna.position);
            Assert.InRange(anna.time, controller.OnlineRaceFinishTime - 0.1, controller.OnlineRaceFinishTime + 0.1);
            // The latest Splits message to the other rider lists the results by user ID in rank
            // order.
            Assert.Equal(new[] { BobID, RideTests.UserID }, bob.Received(MessageType.Splits).Last().Results.Select(r => r.UserId));

            // A finished racer is placed where he reports, at the finish.
            bob.Send(Data(RiderStatus.Finished, 20, 0, 5000));
            RouteNetRider netBob = controller.GetNetRiderByUserID(BobID);
            Assert.True(game.RunUntil(() => netBob.IsAtFinish, 2));
            // Exactly the route length: the reported distance is used as it is.
            Assert.Equal(20, netBob.RouteDistance);

            Assert.True(game.RunUntil(() => game.Screen().Contains("End Race"), 7));
            var screen = game.Screen();
            // The five texts after the last End Race are rank, name and time for the winner, then
            // rank and name for the main rider.
            Assert.Equal(new[] { "1.", "Bob", "0:00:05.0", "2.", "Anna" }, screen.Skip(screen.LastIndexOf("End Race") + 1).Take(5));

            // The next race, in which Anna sets off 2 s after the start, keeps her finish time of that race.
            game.Input("unload_route {}");
            // A new race ID that the other rider never joined, so its finish split ends with one
            // result.
            route.onlineRaceId = 10;
            route.onlineRaceStart = DateTime.UtcNow.AddSeconds(3).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            race();
            // Nothing is sent until race time passes 2 s, so the main rider starts riding late.
            Assert.True(game.RunUntil(() => controller.Training.IsRunning && controller.OnlineRaceTime > 2, 8));
            Assert.True(RideTests.Ride(game, 400, () => controller.MainRider.IsAtFinish, 10));
            // Read again after the reload rather than keeping the first race's reference.
            network = (OnlineRaceNetworkController)game.Scene.MessagingController.NetworkController;
            Assert.True(game.RunUntil(() => network.GetSplitResults(1).Count == 1, 2));
            // The finish time is race time, 2 s of waiting included, and matches
            // OnlineRaceFinishTime.
            Assert.InRange(network.GetSplitResults(1)[0].time, controller.OnlineRaceFinishTime - 0.1, controller.OnlineRaceFinishTime + 0.1);
        }

        [Fact]
        public void RiderWhoseDataStopsAgesAndPauses()
        {
            SetRouteData route = Route(200);
            using var bob = new NetPlayer(port, Join(BobID, "Bob", route.routeID));
            GameRun game = RideTests.Ready(route);
            var controller = game.Scene.RouteTrainingController;
            Assert.True(game.RunUntil(() => controller.NetRiders.Count == 1));
            RouteNetRider netRider = controller.GetNetRiderByUserID(BobID);
            bob.Send(Data(RiderStatus.Running, 10, 5));
            // Speed 5 means the game has taken in this data.
            Assert.True(game.RunUntil(() => netRider.Speed == 5, 3));
            Assert.Equal(RiderStatus.Running, netRider.Status);

            // Nothing more comes from Bob: the server relays his last data with its age.
            Assert.True(game.RunUntil(() => netRider.Status == RiderStatus.Paused, 14));
            Assert.True(netRider.LastUpdateAge > 10);
            float distance = netRider.RouteDistance;
            game.Run(0.5);
            // Half a second later the position is unchanged: a paused rider is not moved forward.
            Assert.Equal(distance, netRider.RouteDistance);

            // A racer's data is the race time it was taken at: when it stops, he stops within about 10 s.
            route.onlineRaceId = 9;
            route.race = true;
            // Start 1 to 2 s from now once the seconds are cut off in the string.
            DateTime start = DateTime.UtcNow.AddSeconds(2);
            route.onlineRaceStart = start.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            // A second client joins race 9 with the same user ID while the first one is still
            // connected.
            using var racer = new NetPlayer(port, Join(BobID, "Bob", route.routeID, 9));
            // A new game, because Ready would wait for a Start Training dialog that a race does
            // not show.
            game = Game(route);
            controller = game.Scene.RouteTrainingController;
            Assert.True(game.RunUntil(() => controller.Training.IsRunning && controller.NetRiders.Count == 1, 8));
            netRider = controller.GetNetRiderByUserID(BobID);
            // The race time in milliseconds between the start and now, as a racer reports it.
            racer.Send(Data(RiderStatus.Running, 10, 5, (int)DateTime.UtcNow.Subtract(start).TotalMilliseconds));
            Assert.True(game.RunUntil(() => netRider.Speed == 5, 3));
            distance = -1;
            // The left operand reads the previous value before the assignment stores the new one,
            // so the condition holds once two frames in a row give the same distance, meaning he
            // has stopped; -1 keeps the first check false.
            Assert.True(game.RunUntil(() => distance == (distance = netRider.RouteDistance), 13));
            game.Run(1.5);
            Assert.Equal(distance, netRider.RouteDistance);
            // He moved on from the 10 m he reported but stopped before the 200 m finish.
            Assert.InRange(distance, 10, 199);
        }

        [Fact]
        public void ServerThatCannotBeReachedShowsAnErrorThatQuits()
        {
            // A server without a port cannot be reached either.
            foreach (string address in new[] { $"127.0.0.1:{HttpServer.FreePort()}", "127.0.0.1" })
            {
                SetRouteData route = Route(200);
                route.multiplayerServer = address;
                var game = Game(route);
                Assert.True(game.RunUntil(() => game.Screen().Contains("Multiplayer server cannot be reached.")));
                // Network initialization stays incomplete, so the start dialog never shows.
                Assert.False(game.Scene.MessagingController.IsNetworkInitializationCompleted());
                Assert.DoesNotContain("Start Training", game.Screen());

                game.Input("click UIContainer/errorDialog/button");
                // The error dialog's button sends exactly one quit.
                Assert.Single(game.Sent("quit"));
            }
        }
    }
}
