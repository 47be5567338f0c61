/*
 * Shared palette of UI colours plus alpha and opacity constants; the three-argument Color
 * constructor leaves alpha at 1. RiderColors fixes the order in which these colours are offered
 * for riders.
 */
using UnityEngine;

namespace Assets.Scripts.UI
{
    public static class VTColor
    {
        public static float DefaultIconAlpha = 0.6f;
        public static float DefaultTextAlpha = 1.0f;
        public static float DisabledAlpha = 0.3f;
        public static float DarkItemOpacity = 0.25f;
        public static float LightItemOpacity = 0.0f;
        public static Color Orange = new Color(0.89f, 0.36f, 0.18f);
        public static Color Green = new Color(0.36f, 0.7843f, 0.172549f);
        public static Color Blue = new Color(0.217647f, 0.6588f, 0.8588f);
        public static Color Black = new Color(0.0f, 0.0f, 0.0f);
        public static Color Yellow = new Color(1.0f, 0.8f, 0.0078431f);
        public static Color Pink = new Color(0.894f, 0.18f, 0.38f);
        public static Color Purple = new Color(0.549f, 0.18f, 0.894f);
        public static Color Brown = new Color(0.5686f, 0.4745f, 0.18f);
        public static Color DarkGreen = new Color(0.2f, 0.5647f, 0.48f);
        public static Color Red = new Color(0.9294f, 0.1372549f, 0.1372549f);
        public static Color DarkPurple = new Color(0.2196f, 0.145f, 0.372549f);
        
        /// <summary>
        /// Static initializers run in textual order, so the colours above are already set here.
        /// Color is a struct, so later reassignment of a field such as Green does not change the
        /// nine copied entries.
        /// </summary>
        public static readonly Color[] RiderColors = { Green, Orange, Yellow, Pink, Purple, Brown,  DarkGreen, Red, DarkPurple };
    }
}
