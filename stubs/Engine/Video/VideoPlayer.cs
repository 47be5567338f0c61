// Stand-in of the Unity engine's VideoPlayer: no picture, but preparing, playing, seeking and their
// events follow the frames (events come on a later frame than the call that causes them).
using System.IO;

namespace UnityEngine.Video
{
    /// <summary>Plays a video from a url.</summary>
    public class VideoPlayer : Behaviour
    {
        /// <summary>Handler of a player event.</summary>
        public delegate void EventHandler(VideoPlayer source);

        /// <summary>Handler of an error.</summary>
        public delegate void ErrorEventHandler(VideoPlayer source, string message);

        /// <summary>Handler of a shown frame.</summary>
        public delegate void FrameReadyEventHandler(VideoPlayer source, long frameIdx);

        /// <summary>Frames a second of the stand-in's video.</summary>
        private const double FrameRate = 30;

        private bool prepared, playing;
        private float? prepareAt, seekAt;

        /// <summary>Raised when Prepare has finished.</summary>
        public event EventHandler prepareCompleted;
        /// <summary>Raised when a seek (setting time) has finished.</summary>
        public event EventHandler seekCompleted;
        /// <summary>Raised when the video cannot be read.</summary>
        public event ErrorEventHandler errorReceived;
        /// <summary>Raised for each frame shown (also the one a seek lands on) while sendFrameReadyEvents is set.</summary>
        public event FrameReadyEventHandler frameReady;

        /// <summary>Location of the video: a file path or an http(s) url.</summary>
        public string url { get; set; }

        /// <summary>Whether frameReady is raised.</summary>
        public bool sendFrameReadyEvents { get; set; }

        /// <summary>Speed factor of playback.</summary>
        public float playbackSpeed { get; set; } = 1;

        /// <summary>Playback position in seconds.</summary>
        public double clockTime { get; private set; }

        /// <summary>Sets the playback position in seconds: a seek.</summary>
        public double time
        {
            set
            {
                clockTime = value;
                seekAt ??= Time.time;
            }
        }

        /// <summary>Opens the video; prepareCompleted or errorReceived follows.</summary>
        public void Prepare() => prepareAt = Time.time;

        /// <summary>Plays (preparing first if needed).</summary>
        public void Play()
        {
            playing = true;
            if (!prepared && prepareAt == null)
            {
                Prepare();
            }
        }

        /// <summary>Pauses.</summary>
        public void Pause() => playing = false;

        /// <summary>Stops and goes back to the start; the video must be prepared again.</summary>
        public void Stop()
        {
            playing = prepared = false;
            prepareAt = seekAt = null;
            clockTime = 0;
        }

        private void Update()
        {
            if (prepareAt < Time.time)
            {
                prepareAt = null;
                prepared = File.Exists(url) || url.StartsWith("http://") || url.StartsWith("https://");
                if (prepared)
                {
                    prepareCompleted?.Invoke(this);
                }
                else
                {
                    errorReceived?.Invoke(this, "Cannot read the video at " + url);
                }
            }
            bool seeked = seekAt < Time.time;
            if (seeked)
            {
                seekAt = null;
                seekCompleted?.Invoke(this);
            }
            if (playing && prepared)
            {
                clockTime += playbackSpeed * Time.deltaTime;
            }
            if (sendFrameReadyEvents && ((playing && prepared) || seeked))
            {
                frameReady?.Invoke(this, (long)(clockTime * FrameRate));
            }
        }
    }
}
