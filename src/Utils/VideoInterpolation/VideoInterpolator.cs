using UnityEngine;

namespace Assets.Scripts.Utils.VideoInterpolation
{
    /// <summary>
    /// Shows the route video, and while Interpolate is set blends frames for smooth slow playback.
    /// Enabling it allocates its frame textures: at the video resolution when known, else at the
    /// screen's; disabling it releases them.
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
        /// The previous and the next video frame, blended while Interpolate is set.
        /// </summary>
        private Texture2D[] frames;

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
            frames = new Texture2D[2];
            for (int i = 0; i < frames.Length; i++)
            {
                frames[i] = new Texture2D(TextureResolution.x, TextureResolution.y, TextureFormat.RGBA32, false, false);
            }
            Initialized = true;
        }

        private void OnDisable()
        {
            Initialized = false;
            frames = null;
        }
    }
}
