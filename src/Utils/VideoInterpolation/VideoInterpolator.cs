// The route video's display. Blending frames (Interpolate, displacement) is the renderer's work, and there
// is no renderer here: the frames are not blended, only the texture's size is kept.
using UnityEngine;

namespace Assets.Scripts.Utils.VideoInterpolation
{
    /// <summary>
    /// Shows the route video; Interpolate asks for blended frames for smooth slow playback.
    /// Enabling it sets its texture to the video resolution when known, else to the screen's.
    /// </summary>
    public class VideoInterpolator : MonoBehaviour
    {
        /// <summary>
        /// Size of the video frames; zero until known.
        /// </summary>
        public Vector2Int videoResolution;

        /// <summary>
        /// Displacement value from the video's metadata.
        /// </summary>
        public int displacement;

        /// <summary>
        /// True while enabled and set up.
        /// </summary>
        public bool Initialized { get; private set; }

        /// <summary>
        /// Size of the texture the video is shown on.
        /// </summary>
        public Vector2Int TextureResolution { get; private set; }

        /// <summary>
        /// Whether frames are blended (else each video frame is shown as it comes).
        /// </summary>
        public bool Interpolate { get; set; }

        private void OnEnable()
        {
            TextureResolution = videoResolution != Vector2Int.zero ? videoResolution : new Vector2Int(Screen.width, Screen.height);
            Initialized = true;
        }

        private void OnDisable()
        {
            Initialized = false;
        }
    }
}
