using UnityEngine;

namespace Assets.Scripts.Utils.VideoInterpolation
{
    /// <summary>
    /// Shows the route video, and while Interpolate is set blends frames for smooth slow playback.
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

        public bool Interpolate { get; set; }

        private void OnEnable()
        {
            Initialized = true;
        }

        private void OnDisable()
        {
            Initialized = false;
        }
    }
}
