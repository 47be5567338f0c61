// Stand-in of the Unity engine's UI graphics: Graphic, MaskableGraphic, Text, Image, RawImage.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>A drawn UI element.</summary>
    public abstract class Graphic : UIBehaviour
    {
        /// <summary>Tint.</summary>
        public Color color { get; set; } = Color.white;

        /// <summary>The RectTransform.</summary>
        public RectTransform rectTransform => transform as RectTransform;
    }

    /// <summary>A graphic that masks can clip.</summary>
    public abstract class MaskableGraphic : Graphic
    {
    }

    /// <summary>A text label.</summary>
    public class Text : MaskableGraphic
    {
        /// <summary>The text shown.</summary>
        public string text { get; set; } = "";

        /// <summary>Font size.</summary>
        public int fontSize { get; set; } = 14;
    }

    /// <summary>Shows a sprite.</summary>
    public class Image : MaskableGraphic
    {
        /// <summary>How the sprite is drawn.</summary>
        public enum Type
        {
            /// <summary>Only the fill part is drawn.</summary>
            Filled = 3
        }

        /// <summary>How a filled image fills.</summary>
        public enum FillMethod
        {
            /// <summary>From left to right.</summary>
            Horizontal = 0
        }

        /// <summary>The sprite.</summary>
        public Sprite sprite { get; set; }

        /// <summary>How the sprite is drawn.</summary>
        public Type type { get; set; }

        /// <summary>How a filled image fills.</summary>
        public FillMethod fillMethod { get; set; }

        /// <summary>Part drawn of a filled image, 0 to 1.</summary>
        public float fillAmount { get; set; } = 1;
    }

    /// <summary>Shows a texture.</summary>
    public class RawImage : MaskableGraphic
    {
    }
}
