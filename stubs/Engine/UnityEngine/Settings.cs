// Stand-in of the Unity engine's Time, Screen, SystemInfo, QualitySettings, Application, Random and
// Debug: plain static state that the host sets (EngineHost).
using System;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    /// <summary>Frame time, set by EngineHost.RunFrame.</summary>
    public static class Time
    {
        /// <summary>Seconds the current frame advanced.</summary>
        public static float deltaTime { get; internal set; }

        /// <summary>Seconds since the start (sum of the frames' deltaTime).</summary>
        public static float time { get; internal set; }
    }

    /// <summary>The screen's size in pixels.</summary>
    public static class Screen
    {
        /// <summary>Width (1920 unless set).</summary>
        public static int width { get; private set; } = 1920;

        /// <summary>Height (1080 unless set).</summary>
        public static int height { get; private set; } = 1080;

        /// <summary>Sets the size.</summary>
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
        }
    }

    /// <summary>The machine.</summary>
    public static class SystemInfo
    {
        /// <summary>Name and version of the operating system.</summary>
        public static string operatingSystem => RuntimeInformation.OSDescription;
    }

    /// <summary>Graphics quality levels.</summary>
    public static class QualitySettings
    {
        private static int level = 2;

        /// <summary>Names of the levels.</summary>
        public static string[] names => new[] { "Low", "Medium", "High" };

        /// <summary>Highest level of detail that is left out.</summary>
        public static int maximumLODLevel { get; set; }

        /// <summary>The current level (index into names).</summary>
        public static int GetQualityLevel() => level;

        /// <summary>Sets the current level.</summary>
        public static void SetQualityLevel(int index, bool applyExpensiveChanges) => level = index;
    }

    /// <summary>The running application.</summary>
    public static class Application
    {
        /// <summary>Asks the host to end (EngineHost.QuitRequested).</summary>
        public static void Quit() => EngineHost.QuitRequested = true;
    }

    /// <summary>Random numbers.</summary>
    public static class Random
    {
        private static readonly System.Random random = new System.Random();

        /// <summary>A number from min to max.</summary>
        public static float Range(float min, float max) => min + (float)random.NextDouble() * (max - min);
    }

    /// <summary>Logging.</summary>
    public static class Debug
    {
        /// <summary>Writes message to stderr (stdout carries the game's messages).</summary>
        public static void Log(object message) => Console.Error.WriteLine(message);
    }
}
