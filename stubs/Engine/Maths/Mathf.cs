// Stand-in of the Unity engine's Mathf: float maths helpers.
using System;

namespace UnityEngine
{
    /// <summary>Float maths.</summary>
    public static class Mathf
    {
        /// <summary>Larger of a and b.</summary>
        public static float Max(float a, float b) => a > b ? a : b;
        /// <summary>Larger of a and b.</summary>
        public static int Max(int a, int b) => a > b ? a : b;
        /// <summary>Smaller of a and b.</summary>
        public static float Min(float a, float b) => a < b ? a : b;
        /// <summary>Smaller of a and b.</summary>
        public static int Min(int a, int b) => a < b ? a : b;
        /// <summary>Absolute value.</summary>
        public static float Abs(float f) => Math.Abs(f);
        /// <summary>Absolute value.</summary>
        public static int Abs(int i) => Math.Abs(i);
        /// <summary>value limited to [min, max].</summary>
        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
        /// <summary>value limited to [0, 1].</summary>
        public static float Clamp01(float value) => Clamp(value, 0, 1);
        /// <summary>a + (b - a) * t, t clamped to [0, 1].</summary>
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
        /// <summary>Where value lies between a and b, clamped to [0, 1].</summary>
        public static float InverseLerp(float a, float b, float value) => a != b ? Clamp01((value - a) / (b - a)) : 0;
        /// <summary>Nearest integer (halves to even).</summary>
        public static float Round(float f) => (float)Math.Round(f);
        /// <summary>Largest integer not above f.</summary>
        public static int FloorToInt(float f) => (int)Math.Floor(f);
        /// <summary>Angle of (x, y) in radians.</summary>
        public static float Atan2(float y, float x) => (float)Math.Atan2(y, x);
    }
}
