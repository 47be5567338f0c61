using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Player;
using UnityEngine;

namespace Training.Tests.Scene
{
    /// <summary>
    /// The training scene as the player builds it, run frame by frame in real time, with the
    /// companion app's messages in and out.
    /// </summary>
    public sealed class GameRun
    {
        public readonly TrainingScene Scene;
        private readonly List<KeyValuePair<string, string>> sent = new List<KeyValuePair<string, string>>();
        private readonly Stopwatch clock = Stopwatch.StartNew();
        private double lastFrame;

        public GameRun(string routePosesFile = null, int screenWidth = 1920, int screenHeight = 1080)
        {
            EngineHost.Reset();
            Scene = TrainingScene.Build(routePosesFile, screenWidth, screenHeight);
            Scene.MessagingController.OnSend += (type, json) => { lock (sent) sent.Add(new KeyValuePair<string, string>(type, json)); };
            Frame();
        }

        /// <summary>
        /// A companion-app line: "type json", "click path".
        /// </summary>
        public void Input(string line)
        {
            Program.Handle(Scene, line);
        }

        public void Send(string type, object data)
        {
            Scene.MessagingController.Receive(type, JsonUtility.ToJson(data));
        }

        public void Frame()
        {
            double now = clock.Elapsed.TotalSeconds;
            EngineHost.RunFrame((float)(now - lastFrame));
            lastFrame = now;
        }

        public void Run(double seconds)
        {
            RunUntil(() => false, seconds);
        }

        /// <summary>
        /// Runs frames until the condition holds; false when the time is up first.
        /// </summary>
        public bool RunUntil(Func<bool> condition, double seconds = 10)
        {
            var end = clock.Elapsed.TotalSeconds + seconds;
            while (clock.Elapsed.TotalSeconds < end)
            {
                Thread.Sleep(20);
                Frame();
                if (condition())
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The messages of a type sent so far, as JSON.
        /// </summary>
        public List<string> Sent(string type)
        {
            lock (sent) return sent.Where(m => m.Key == type).Select(m => m.Value).ToList();
        }

        public T LastSent<T>(string type)
        {
            return JsonUtility.FromJson<T>(Sent(type).Last());
        }

        public List<string> Screen()
        {
            return EngineHost.ScreenTexts();
        }
    }
}
