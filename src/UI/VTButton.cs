/*
 * Lays out a button's child Image and Text rect transforms. When both have nonzero width they sit
 * side by side with a gap, centred as a group; otherwise the single present child is centred.
 * Start caches the transforms and applies the layout once, and every later size change reapplies
 * it.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.RectTransformExtension;

namespace Assets.Scripts.UI
{
    public class VTButton : Button
    {
        private float space = DefaultSpace;
        private const float DefaultSpace = 10.0f;

        /// <summary>
        /// False until Start has cached the transforms; dimension callbacks arriving earlier return
        /// at once.
        /// </summary>
        private bool initialized;
        private RectTransform rectTransform;
        private RectTransform textRectTransform;
        private RectTransform imageRectTransform;

        //Use this for initialization
        protected override void Start()
        {
            base.Start();
            initialized = true;
            rectTransform = gameObject.GetComponent<RectTransform>();
            // The button needs direct children named Image and Text.
            Transform imageTransform = gameObject.transform.Find("Image");
            imageRectTransform = imageTransform.GetComponent<RectTransform>();
            Transform textTransform = gameObject.transform.Find("Text");
            textRectTransform = textTransform.GetComponent<RectTransform>();
            // Size changes before Start were ignored, so the layout is applied once here.
            OnRectTransformDimensionsChange();
        }
        protected override void OnRectTransformDimensionsChange()
        {
            if (!initialized)
            {
                return;
            }
            if (HasImage && HasText)
            {
                // For example, a 200-wide button with a 20-wide image, a 100-wide text and a gap
                // of 10 gives content 130 and left 35. The text then starts 10 past the image's
                // right edge.
                float contentWidth = imageRectTransform.rect.width + space + textRectTransform.rect.width;
                float left = 0.5f * (rectTransform.rect.width - contentWidth);
                imageRectTransform.Layout(0.0f, 0.5f, 0.0f, 0.5f, left, 0 , 0, 0);
                textRectTransform.Layout(0, 0.5f, 0, 0.5f, imageRectTransform.GetRight() + space, 0, 0, 0);
            }
            else if (HasText)
            {
                textRectTransform.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);
            }
            else if (HasImage)
            {
                imageRectTransform.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);
            }
        }

        /// <summary>
        /// A child with zero width counts as absent.
        /// </summary>
        private bool HasImage => imageRectTransform.GetWidth() != 0;
        private bool HasText => textRectTransform.GetWidth() != 0;
    }
}
