// Stand-in of the Unity engine's Vector3 and Vector4: plain 3D and 4D vectors.
using System;

namespace UnityEngine
{
    /// <summary>A 3D vector (Unity's axes: x right, y up, z forward).</summary>
    public struct Vector3
    {
        /// <summary>X component.</summary>
        public float x;
        /// <summary>Y component.</summary>
        public float y;
        /// <summary>Z component.</summary>
        public float z;

        /// <summary>Makes a vector.</summary>
        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        /// <summary>Makes a vector with z = 0.</summary>
        public Vector3(float x, float y) : this(x, y, 0)
        {
        }

        /// <summary>Length.</summary>
        public float magnitude => (float)Math.Sqrt(x * x + y * y + z * z);

        /// <summary>(0, 0, 0).</summary>
        public static Vector3 zero => new Vector3(0, 0, 0);
        /// <summary>(1, 1, 1).</summary>
        public static Vector3 one => new Vector3(1, 1, 1);
        /// <summary>(0, 1, 0).</summary>
        public static Vector3 up => new Vector3(0, 1, 0);
        /// <summary>(-1, 0, 0).</summary>
        public static Vector3 left => new Vector3(-1, 0, 0);
        /// <summary>(1, 0, 0).</summary>
        public static Vector3 right => new Vector3(1, 0, 0);

        /// <summary>Linear interpolation, t clamped to [0, 1].</summary>
        public static Vector3 Lerp(Vector3 a, Vector3 b, float t)
        {
            t = Mathf.Clamp01(t);
            return a + (b - a) * t;
        }

        /// <summary>Distance between a and b.</summary>
        public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;

        /// <summary>Cross product.</summary>
        public static Vector3 Cross(Vector3 a, Vector3 b) =>
            new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);

        /// <summary>Component-wise product.</summary>
        public static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);

        /// <summary>Sum.</summary>
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        /// <summary>Difference.</summary>
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        /// <summary>Negation.</summary>
        public static Vector3 operator -(Vector3 a) => new Vector3(-a.x, -a.y, -a.z);
        /// <summary>Scaled vector.</summary>
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        /// <summary>Divided vector.</summary>
        public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);

        /// <inheritdoc/>
        public override string ToString() => $"({x:F1}, {y:F1}, {z:F1})";
    }

    /// <summary>A 4D vector.</summary>
    public struct Vector4
    {
        /// <summary>Components.</summary>
        public float x, y, z, w;

        /// <summary>Makes a vector.</summary>
        public Vector4(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }
    }
}
