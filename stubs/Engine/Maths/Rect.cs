// Stand-in of the Unity engine's Rect, RectOffset and TextAnchor.
namespace UnityEngine
{
    /// <summary>A rectangle: position of its minimum corner and size.</summary>
    public struct Rect
    {
        /// <summary>Minimum corner and size.</summary>
        public float x, y, width, height;

        /// <summary>Makes a rectangle.</summary>
        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }
    }

    /// <summary>Padding of a layout.</summary>
    public class RectOffset
    {
        /// <summary>Top padding.</summary>
        public int top { get; set; }
    }

    /// <summary>Where text or children sit in their box.</summary>
    public enum TextAnchor
    {
        /// <summary>Centred both ways.</summary>
        MiddleCenter = 4
    }
}
