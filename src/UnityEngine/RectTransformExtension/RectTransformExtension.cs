namespace UnityEngine.RectTransformExtension
{
    /// <summary>
    /// Sizes and layout of UI elements; width and height are those of the element's rect.
    /// </summary>
    public static class RectTransformExtension
    {
        public static float GetWidth(this RectTransform rectTransform)
        {
            return rectTransform.rect.width;
        }

        public static float GetHeight(this RectTransform rectTransform)
        {
            return rectTransform.rect.height;
        }

        /// <summary>
        /// X of the right edge, measured from the anchor; elements on the same anchor can be put
        /// side by side with it.
        /// </summary>
        public static float GetRight(this RectTransform rectTransform)
        {
            return rectTransform.anchoredPosition.x + (1 - rectTransform.pivot.x) * rectTransform.rect.width;
        }

        /// <summary>
        /// Anchors the element to the point (anchorMinX, anchorMinY) - (anchorMaxX, anchorMaxY) and
        /// places it by its margins from there, keeping its size. The pivot moves to the anchor, so
        /// an element anchored at the left grows to the right of it, one anchored at 0.5 is centred
        /// on it: Layout(0, 0.5f, 0, 0.5f, 35, 0, 0, 0) puts the left edge 35 right of the parent's
        /// left edge, vertically centred.
        /// </summary>
        public static void Layout(this RectTransform rectTransform, float anchorMinX, float anchorMinY,
            float anchorMaxX, float anchorMaxY, float left, float top, float right, float bottom)
        {
            Vector2 size = new Vector2(rectTransform.rect.width, rectTransform.rect.height);
            rectTransform.anchorMin = new Vector2(anchorMinX, anchorMinY);
            rectTransform.anchorMax = new Vector2(anchorMaxX, anchorMaxY);
            rectTransform.pivot = new Vector2(anchorMinX, anchorMinY);
            rectTransform.anchoredPosition = new Vector2(left - right, bottom - top);
            // With point anchors (min == max, as all callers use) the size is the size delta.
            rectTransform.sizeDelta = size;
        }
    }
}
