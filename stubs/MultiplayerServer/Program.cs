// Stand-in of the game's multiplayer server: the console program; it listens on the loopback port given
// on its command line until its stdin closes or Ctrl+C.
using System;
using System.Threading;

namespace MultiplayerServer
{
    public static class Program
    {
        /// <summary>
        /// <c>PORT</c>.
        /// </summary>
        public static void Main(string[] args)
        {
            Server server = new Server(int.Parse(args[0]));
            server.Start();
            Console.WriteLine($"Multiplayer server on 127.0.0.1:{args[0]}; it stops when stdin closes or on Ctrl+C.");

            ManualResetEventSlim stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                stop.Set();
            };
            new Thread(() =>
            {
                while (Console.ReadLine() != null)
                {
                }
                stop.Set();
            }) { IsBackground = true }.Start();
            stop.Wait();
            server.Stop();
        }
    }
}
