using System;

namespace Assets.Scripts.Maths
{
    /// <summary>
    /// Interpolation and rounding.
    /// </summary>
    public static class VTMath
    {
        /// <summary>
        /// The y at x on the line through (x1, y1) and (x2, y2); not clamped, so x outside x1..x2
        /// extrapolates. x1 must differ from x2.
        /// </summary>
        public static float Lerp(float x1, float y1, float x2, float y2, float x)
        {
            return y1 + (y2 - y1) * (x - x1) / (x2 - x1);
        }

        /// <inheritdoc cref="Lerp(float, float, float, float, float)"/>
        public static double Lerp(double x1, double y1, double x2, double y2, double x)
        {
            return y1 + (y2 - y1) * (x - x1) / (x2 - x1);
        }

        /// <summary>
        /// The nearest multiple of roundTo (halves away from zero), e.g. 3.14159 to 0.01 is 3.14.
        /// </summary>
        public static double Round(double value, double roundTo)
        {
            return Math.Round(value / roundTo, MidpointRounding.AwayFromZero) * roundTo;
        }
    }
}
