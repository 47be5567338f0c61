using System;
using System.Threading.Tasks;
using Assets.Scripts.Routes;

namespace Mp4Reader
{
    // Plain until the video issue fills it: it reads nothing and completes with an error.
    /// <summary>
    /// Reads the route video's info (resolution, displacement) from its mp4 file.
    /// </summary>
    public class VideoInfoReader
    {
        private readonly string url;

        /// <summary>
        /// The info read, or null.
        /// </summary>
        public RouteVideoInfo Result { get; private set; }

        /// <summary>
        /// Why the read failed, or null.
        /// </summary>
        public Exception Error { get; private set; }

        public VideoInfoReader(string url)
        {
            this.url = url;
        }

        /// <summary>
        /// Reads the info into Result, or the failure into Error.
        /// </summary>
        public Task ReadVideoInfo()
        {
            Error = new NotSupportedException("no video info reader yet: " + url);
            return Task.CompletedTask;
        }
    }
}
