// Stand-in of the Unity engine's Texture, Texture2D, TextureFormat, TextureWrapMode and Sprite:
// a Texture2D keeps its pixels.
namespace UnityEngine
{
    /// <summary>Pixel format.</summary>
    public enum TextureFormat
    {
        /// <summary>8 bits a channel.</summary>
        RGBA32 = 4
    }

    /// <summary>What reads outside [0, 1] give.</summary>
    public enum TextureWrapMode
    {
        /// <summary>The edge pixel.</summary>
        Clamp = 1
    }

    /// <summary>An image.</summary>
    public class Texture : Object
    {
        /// <summary>Width in pixels.</summary>
        public int width { get; protected set; }

        /// <summary>Height in pixels.</summary>
        public int height { get; protected set; }

        /// <summary>Wrap mode of reads (the stand-in always clamps).</summary>
        public TextureWrapMode wrapMode { get; set; }
    }

    /// <summary>An image whose pixels are kept.</summary>
    public class Texture2D : Texture
    {
        private Color[] pixels;

        /// <summary>A texture of width x height pixels, all clear.</summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }

        /// <summary>Sets the pixel at (x, y), y from the bottom.</summary>
        public void SetPixel(int x, int y, Color color) => pixels[y * width + x] = color;

        /// <summary>Colour at (u, v) in [0, 1], blended from the four nearest pixels, clamped at the edges.</summary>
        public Color GetPixelBilinear(float u, float v)
        {
            float x = Mathf.Clamp(u * width - 0.5f, 0, width - 1), y = Mathf.Clamp(v * height - 0.5f, 0, height - 1);
            int x0 = (int)x, y0 = (int)y, x1 = Mathf.Min(x0 + 1, width - 1), y1 = Mathf.Min(y0 + 1, height - 1);
            float fx = x - x0, fy = y - y0;
            Color bottom = pixels[y0 * width + x0] * (1 - fx) + pixels[y0 * width + x1] * fx;
            Color top = pixels[y1 * width + x0] * (1 - fx) + pixels[y1 * width + x1] * fx;
            return bottom * (1 - fy) + top * fy;
        }

        /// <summary>Uploads the pixels set (nothing to do here).</summary>
        public void Apply()
        {
        }
    }

    /// <summary>A part of a texture shown by an Image.</summary>
    public class Sprite : Object
    {
        /// <summary>The texture.</summary>
        public Texture2D texture { get; private set; }

        /// <summary>A sprite of texture.</summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture };
    }
}
