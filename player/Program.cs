// The start: does the engine's part (builds the training scene, runs frames) and the companion app's part
// (messages on stdin/stdout).
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using Assets.Scripts.UI;
using UnityEngine;
using UnityEngine.EventSystems;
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
        /// <c>[--route-poses FILE] [--screen WIDTHxHEIGHT] [--ghost-riders]</c>; stdin lines: <c>&lt;type&gt; &lt;json&gt;</c>,
        /// <c>click &lt;path&gt;</c>, <c>set &lt;path&gt; &lt;value&gt;</c>, <c>drag &lt;path&gt; &lt;dx&gt; &lt;dy&gt;</c>,
        /// <c>wait &lt;seconds&gt;</c>, <c>screen</c>.
        /// </summary>
        public static void Main(string[] args)
        {
            int poses = Array.IndexOf(args, "--route-poses");
            int screen = Array.IndexOf(args, "--screen");
            int[] size = screen >= 0 ? Array.ConvertAll(args[screen + 1].Split('x'), int.Parse) : new[] { 1920, 1080 };
            TrainingScene scene = TrainingScene.Build(poses >= 0 ? args[poses + 1] : null, size[0], size[1]);
            scene.RouteTrainingController.showGhostRiders = Array.IndexOf(args, "--ghost-riders") >= 0;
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
                case "set":
                    Set(rest);
                    break;
                case "drag":
                    Drag(rest);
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

        /// <summary>
        /// Sets the interactable control at "path value" as a user does: types the text into its input
        /// field, moves its slider to the value or picks the option of that index in its dropdown.
        /// </summary>
        public static void Set(string pathAndValue)
        {
            string[] parts = pathAndValue.Split(' ', 2);
            string value = parts.Length > 1 ? parts[1] : "";
            Selectable control = GameObject.Find(parts[0])?.GetComponent<Selectable>();
            switch (control != null && control.interactable ? control : null)
            {
                case InputField input:
                    input.text = value;
                    break;
                case Slider slider:
                    slider.value = float.Parse(value, CultureInfo.InvariantCulture);
                    break;
                case Dropdown dropdown:
                    dropdown.value = int.Parse(value);
                    break;
                default:
                    Console.Error.WriteLine($"set: no active input field, slider or dropdown at {parts[0]}");
                    break;
            }
        }

        /// <summary>
        /// Drags the active object at "path dx dy": the pointer goes down on it, moves by dx, dy screen
        /// pixels and lets go; the enabled drag handler on the object or its parents takes the drag.
        /// </summary>
        public static void Drag(string line)
        {
            string[] parts = line.Split(' ');
            GameObject go = GameObject.Find(parts[0]);
            if (go?.transform.GetComponentInParent<IDragHandler>() is not Behaviour { enabled: true } handler)
            {
                Console.Error.WriteLine($"drag: no active, draggable object at {parts[0]}");
                return;
            }
            Vector3 from = go.transform.position;
            PointerEventData down = new PointerEventData { position = new Vector2(from.x, from.y) };
            PointerEventData up = new PointerEventData
            {
                position = new Vector2(from.x + float.Parse(parts[1], CultureInfo.InvariantCulture),
                    from.y + float.Parse(parts[2], CultureInfo.InvariantCulture)),
            };
            (handler as IBeginDragHandler)?.OnBeginDrag(down);
            ((IDragHandler)handler).OnDrag(up);
            (handler as IEndDragHandler)?.OnEndDrag(up);
        }
    }
}
