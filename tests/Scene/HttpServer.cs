/*
 * Runs an HTTP listener on a loopback port for tests: the constructor starts it and a background
 * loop that answers each request with the status and body the respond callback gives for its path,
 * recording every path. Requested lets a test check afterwards that a path was asked for. Dispose
 * closes the listener, which makes the pending GetContextAsync throw and ends the loop. FreePort
 * is also used alone to pick ports for other servers.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Training.Tests.Scene
{
    /// <summary>
    /// An HTTP server on a free loopback port, until disposed: each request gets the status and body
    /// that respond gives for its path; the paths asked for are kept.
    /// </summary>
    public sealed class HttpServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly List<string> paths = new List<string>();
        private readonly Func<string, (int status, byte[] body)> respond;
        public readonly string Url = $"http://127.0.0.1:{FreePort()}/";

        public HttpServer(Func<string, (int status, byte[] body)> respond)
        {
            this.respond = respond;
            listener.Prefixes.Add(Url);
            listener.Start();
            Task.Run(Serve);
        }

        /// <summary>
        /// Binding to port 0 lets the system pick an unused port; stopping the probe releases it
        /// for the caller to bind.
        /// </summary>
        public static int FreePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int free = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return free;
        }

        private async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    // Reached when the listener is closed, which ends the serving task.
                    return;
                }
                string path = context.Request.Url.AbsolutePath;
                // Locked because Requested runs on the test thread.
                lock (paths) paths.Add(path);
                var (status, body) = respond(path);
                context.Response.StatusCode = status;
                // An empty body array gives a response with no content.
                context.Response.OutputStream.Write(body);
                // Close sends the response and frees the request.
                context.Response.Close();
            }
        }

        public bool Requested(string path)
        {
            lock (paths) return paths.Contains(path);
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
