// Stand-in of the Unity engine's Vector2 and Vector2Int: plain 2D vectors.
using System;

namespace UnityEngine
{
    /// <summary>A 2D vector of floats.</summary>
    public struct Vector2
    {
        /// <summary>X component.</summary>
        public float x;
        /// <summary>Y component.</summary>
        public float y;

        /// <summary>Makes a vector.</summary>
        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        /// <summary>(0, 0).</summary>
        public static Vector2 zero => new Vector2(0, 0);

        /// <summary>Sum.</summary>
        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
        /// <summary>Difference.</summary>
        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);

        /// <inheritdoc/>
        public override string ToString() => $"({x:F1}, {y:F1})";
    }

    /// <summary>A 2D vector of ints.</summary>
    public struct Vector2Int
    {
        /// <summary>X component.</summary>
        public int x;
        /// <summary>Y component.</summary>
        public int y;

        /// <summary>Makes a vector.</summary>
        public Vector2Int(int x, int y)
        {
            this.x = x;
            this.y = y;
        }

        /// <summary>(0, 0).</summary>
        public static Vector2Int zero => new Vector2Int(0, 0);

        /// <summary>Euclidean distance between a and b.</summary>
        public static float Distance(Vector2Int a, Vector2Int b)
        {
            float dx = a.x - b.x, dy = a.y - b.y;
            return (float)Math.Sqrt(dx * dx + dy * dy);
        }

        /// <summary>Equal components.</summary>
        public static bool operator ==(Vector2Int a, Vector2Int b) => a.x == b.x && a.y == b.y;
        /// <summary>Some component differs.</summary>
        public static bool operator !=(Vector2Int a, Vector2Int b) => !(a == b);
        /// <inheritdoc/>
        public override bool Equals(object obj) => obj is Vector2Int v && this == v;
        /// <inheritdoc/>
        public override int GetHashCode() => HashCode.Combine(x, y);
        /// <inheritdoc/>
        public override string ToString() => $"({x}, {y})";
    }
}
