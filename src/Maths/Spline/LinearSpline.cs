using System;
using System.Collections.Generic;

namespace Assets.Scripts.Maths.Spline
{
    /// <summary>
    /// Points (x, y) with growing x, joined by straight lines. The riders keep one per sample type,
    /// with x the training timer's total time (s). Outside its points the curve keeps its first and
    /// last y.
    /// </summary>
    public class LinearSpline
    {
        private readonly List<double> xs = new List<double>();
        private readonly List<double> ys = new List<double>();

        public int Count => xs.Count;
        public double FirstX => xs[0];
        public double FirstY => ys[0];
        public double LastX => xs[xs.Count - 1];
        public double LastY => ys[ys.Count - 1];

        /// <summary>
        /// Appends a point; x must not be below LastX.
        /// </summary>
        public void AddPoint(double x, double y)
        {
            xs.Add(x);
            ys.Add(y);
        }

        public double XAt(int index)
        {
            return xs[index];
        }

        public double YAt(int index)
        {
            return ys[index];
        }

        /// <summary>
        /// Index of the last point at or before x, or 0 when x is before the first point.
        /// </summary>
        public int Index(double x)
        {
            int low = 0, high = xs.Count - 1;
            while (low < high)
            {
                int middle = (low + high + 1) / 2;
                if (xs[middle] <= x)
                {
                    low = middle;
                }
                else
                {
                    high = middle - 1;
                }
            }
            return low;
        }

        /// <summary>
        /// The curve's mean over x1..x2, e.g. points (0, 100) and (10, 200) give 150 over 0..10 and
        /// 100 over -10..0. x2 not above x1 gives the value at x1.
        /// </summary>
        public double Average(double x1, double x2)
        {
            if (x2 <= x1)
            {
                return ValueAt(x1);
            }

            double integral = 0, previousX = x1, previousY = ValueAt(x1);
            for (int i = Index(x1); i < xs.Count && xs[i] < x2; i++)
            {
                if (xs[i] > x1)
                {
                    integral += (previousY + ys[i]) / 2 * (xs[i] - previousX);
                    previousX = xs[i];
                    previousY = ys[i];
                }
            }
            integral += (previousY + ValueAt(x2)) / 2 * (x2 - previousX);
            return integral / (x2 - x1);
        }

        /// <summary>
        /// Integral of the curve over x1..x2 within the points, leaving out the spans between two
        /// points that are validInterval or more apart (no data there). interval is the length that
        /// was integrated; 0 when nothing was.
        /// </summary>
        public double Integrate(double x1, double x2, double validInterval, out double interval)
        {
            double integral = 0;
            interval = 0;
            for (int i = Index(x1); i < xs.Count - 1 && xs[i] < x2; i++)
            {
                double from = Math.Max(xs[i], x1), to = Math.Min(xs[i + 1], x2);
                if (xs[i + 1] - xs[i] >= validInterval || to <= from)
                {
                    continue;
                }

                double yFrom = VTMath.Lerp(xs[i], ys[i], xs[i + 1], ys[i + 1], from);
                double yTo = VTMath.Lerp(xs[i], ys[i], xs[i + 1], ys[i + 1], to);
                integral += (yFrom + yTo) / 2 * (to - from);
                interval += to - from;
            }
            return integral;
        }

        /// <summary>
        /// Lowest and highest value of the curve over x1..x2. False, with NaN, when there are no
        /// points or x2 is below x1.
        /// </summary>
        public bool Extrema(double x1, double x2, out double min, out double max)
        {
            if (xs.Count == 0 || x2 < x1)
            {
                min = max = double.NaN;
                return false;
            }

            min = Math.Min(ValueAt(x1), ValueAt(x2));
            max = Math.Max(ValueAt(x1), ValueAt(x2));
            for (int i = Index(x1); i < xs.Count && xs[i] < x2; i++)
            {
                if (xs[i] > x1)
                {
                    min = Math.Min(min, ys[i]);
                    max = Math.Max(max, ys[i]);
                }
            }
            return true;
        }

        private double ValueAt(double x)
        {
            if (x <= xs[0])
            {
                return ys[0];
            }
            if (x >= LastX)
            {
                return LastY;
            }
            int i = Index(x);
            return VTMath.Lerp(xs[i], ys[i], xs[i + 1], ys[i + 1], x);
        }
    }
}
