// Stand-in of the Unity engine's Color: RGBA with float channels in [0, 1].
namespace UnityEngine
{
    /// <summary>An RGBA colour.</summary>
    public struct Color
    {
        /// <summary>Channels.</summary>
        public float r, g, b, a;

        /// <summary>An opaque colour.</summary>
        public Color(float r, float g, float b) : this(r, g, b, 1)
        {
        }

        /// <summary>A colour.</summary>
        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        /// <summary>Opaque white.</summary>
        public static Color white => new Color(1, 1, 1);
        /// <summary>Opaque black.</summary>
        public static Color black => new Color(0, 0, 0);
        /// <summary>Opaque mid grey.</summary>
        public static Color gray => new Color(0.5f, 0.5f, 0.5f);
        /// <summary>Transparent black.</summary>
        public static Color clear => new Color(0, 0, 0, 0);

        /// <summary>Channel-wise sum.</summary>
        public static Color operator +(Color p, Color q) => new Color(p.r + q.r, p.g + q.g, p.b + q.b, p.a + q.a);
        /// <summary>Channels scaled.</summary>
        public static Color operator *(Color p, float f) => new Color(p.r * f, p.g * f, p.b * f, p.a * f);

        /// <inheritdoc/>
        public override string ToString() => $"RGBA({r:F3}, {g:F3}, {b:F3}, {a:F3})";
    }
}
