// The start: does the engine's part (builds the training scene, runs frames) and the companion app's part
// (messages on stdin/stdout).
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using Assets.Scripts.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Player
{
    /// <summary>
    /// Runs the training scene in real time and plays the companion app: reads its lines from stdin and
    /// prints the game's messages on stdout.
    /// </summary>
    public static class Program
    {
        private const int FrameMilliseconds = 20;

        /// <summary>
        /// <c>[--route-poses FILE]</c>; stdin lines: <c>&lt;type&gt; &lt;json&gt;</c>, <c>click &lt;path&gt;</c>,
        /// <c>wait &lt;seconds&gt;</c>, <c>screen</c>.
        /// </summary>
        public static void Main(string[] args)
        {
            int poses = Array.IndexOf(args, "--route-poses");
            TrainingScene scene = TrainingScene.Build(poses >= 0 ? args[poses + 1] : null);
            scene.MessagingController.OnSend += (type, json) => Console.WriteLine($"{type} {json}");

            BlockingCollection<string> lines = new BlockingCollection<string>();
            Thread reader = new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    lines.Add(line);
                }
                lines.CompleteAdding();
            }) { IsBackground = true };
            reader.Start();

            Stopwatch clock = Stopwatch.StartNew();
            double lastFrame = 0, waitUntil = 0;
            while (!EngineHost.QuitRequested)
            {
                double now = clock.Elapsed.TotalSeconds;
                EngineHost.RunFrame((float)(now - lastFrame));
                lastFrame = now;
                while (now >= waitUntil && !EngineHost.QuitRequested && lines.TryTake(out string line))
                {
                    waitUntil = now + Handle(scene, line.Trim());
                }
                if (now >= waitUntil && lines.IsCompleted)
                {
                    break;
                }
                Thread.Sleep(FrameMilliseconds);
            }
        }

        /// <summary>
        /// Handles one input line; returns the seconds to keep running frames before the next one.
        /// </summary>
        public static double Handle(TrainingScene scene, string line)
        {
            string[] parts = line.Split(' ', 2);
            string rest = parts.Length > 1 ? parts[1].Trim() : "";
            switch (parts[0])
            {
                case "":
                    break;
                case "wait":
                    return double.Parse(rest, CultureInfo.InvariantCulture);
                case "screen":
                    EngineHost.ScreenTexts().ForEach(Console.WriteLine);
                    break;
                case "click":
                    Click(rest);
                    break;
                default:
                    scene.MessagingController.Receive(parts[0], rest);
                    break;
            }
            return 0;
        }

        /// <summary>
        /// Clicks the active object at path: its button (when interactable) or its VTToggle (when enabled).
        /// </summary>
        public static void Click(string path)
        {
            GameObject go = GameObject.Find(path);
            Button button = go?.GetComponent<Button>();
            VTToggle toggle = go?.GetComponent<VTToggle>();
            if (button != null && button.interactable)
            {
                button.onClick.Invoke();
            }
            else if (toggle != null && toggle.Enabled)
            {
                // The toggle's slider covers it: the slider takes the press and jumps to its other
                // end, then the toggle gets the click.
                toggle.slider.value = 1 - toggle.slider.value;
                toggle.OnPointerClick(null);
            }
            else
            {
                Console.Error.WriteLine($"click: no active, clickable object at {path}");
            }
        }
    }
}
