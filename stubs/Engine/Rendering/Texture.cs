// Stand-in of the Unity engine's Texture, Texture2D, TextureFormat, TextureWrapMode, Sprite and
// ImageConversion: a Texture2D keeps its pixels; with no renderer, a loaded image gives its size, not its pixels.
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
            SetSize(width, height);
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

        /// <summary>Makes the texture width x height pixels, all clear.</summary>
        internal void SetSize(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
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

    /// <summary>Loads image files into textures.</summary>
    public static class ImageConversion
    {
        /// <summary>
        /// Sizes the texture as the PNG (IHDR) or JPEG (SOF marker) image in data; no pixels are
        /// decoded. False for data that is neither.
        /// </summary>
        public static bool LoadImage(this Texture2D tex, byte[] data)
        {
            int width = 0, height = 0;
            if (data.Length >= 24 && data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G'
                && data[12] == 'I' && data[13] == 'H' && data[14] == 'D' && data[15] == 'R')
            {
                width = BigEndian(data, 16, 4);
                height = BigEndian(data, 20, 4);
            }
            else if (data.Length >= 4 && data[0] == 0xFF && data[1] == 0xD8)
            {
                // Markers FF xx, each but SOI followed by its 2-byte length; SOF0-SOF15 but DHT, JPG
                // and DAC hold the height and width after the precision byte.
                for (int i = 2; i + 8 < data.Length && data[i] == 0xFF; i += 2 + BigEndian(data, i + 2, 2))
                {
                    int marker = data[i + 1];
                    if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                    {
                        height = BigEndian(data, i + 5, 2);
                        width = BigEndian(data, i + 7, 2);
                        break;
                    }
                }
            }
            if (width <= 0 || height <= 0)
            {
                return false;
            }
            tex.SetSize(width, height);
            return true;
        }

        private static int BigEndian(byte[] data, int offset, int count)
        {
            int value = 0;
            for (int i = 0; i < count; i++)
            {
                value = (value << 8) | data[offset + i];
            }
            return value;
        }
    }
}
