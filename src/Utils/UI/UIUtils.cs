using System;
using UnityEngine;

namespace Assets.Scripts.Utils.UI
{
    /// <summary>
    /// Screen size and UI scale.
    /// </summary>
    public static class UIUtils
    {
        /// <summary>
        /// The screen size at the scene's start, before the quality settings lower the resolution.
        /// </summary>
        public static int originalScreenWidth { get; private set; } = Screen.width;
        public static int originalScreenHeight { get; private set; } = Screen.height;

        /// <summary>
        /// Reference canvas heights of the UI container's canvas scaler at scale 1.
        /// </summary>
        private const float PhoneReferenceHeight = 320;
        private const float ReferenceHeight = 768;

        /// <summary>
        /// A phone is told by the shape of the original screen: a short side below 600 pixels, or a
        /// long side at least 1.9 times the short one (phones are about 2:1 and wider, tablets and
        /// monitors 4:3 to 16:9).
        /// </summary>
        public static bool IsPhone
        {
            get
            {
                int shortSide = Math.Min(originalScreenWidth, originalScreenHeight);
                int longSide = Math.Max(originalScreenWidth, originalScreenHeight);
                return shortSide < 600 || longSide >= 1.9f * shortSide;
            }
        }

        /// <summary>
        /// Takes the screen's size as the original one; called as the scene starts.
        /// </summary>
        public static void ReadOriginalScreenSize()
        {
            originalScreenWidth = Screen.width;
            originalScreenHeight = Screen.height;
        }

        /// <summary>
        /// Screen pixels per canvas unit: the canvas height is the reference height divided by the
        /// global scale, fitted to the screen height. At scale 1 on a 768-pixel-high screen it is 1.
        /// </summary>
        public static float GetScale(float globalScale)
        {
            return Screen.height * globalScale / (IsPhone ? PhoneReferenceHeight : ReferenceHeight);
        }
    }
}
