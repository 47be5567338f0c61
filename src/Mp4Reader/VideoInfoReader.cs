using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Assets.Scripts.Routes;
using UnityEngine;

namespace Mp4Reader
{
    /// <summary>
    /// Reads the route video's info (resolution, displacement) from its mp4 file: the JSON
    /// {"ow", "oh", "di"} held by the file's own top-level 'udta' box. Top-level boxes are walked
    /// (32-bit size, or 64-bit when the size is 1, or to the end when it is 0) until that box.
    /// </summary>
    public class VideoInfoReader
    {
        private const string UserDataBoxType = "udta";

        private static readonly HttpClient client = new HttpClient();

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
        /// Reads the info into Result, or the failure into Error. A file is read from its path, an
        /// http(s) url as a stream only up to the user data box.
        /// </summary>
        public Task ReadVideoInfo()
        {
            return Task.Run(async () =>
            {
                try
                {
                    bool http = url.StartsWith("http://", StringComparison.OrdinalIgnoreCase)
                        || url.StartsWith("https://", StringComparison.OrdinalIgnoreCase);
                    using (HttpResponseMessage response = http ? await client.GetAsync(url, HttpCompletionOption.ResponseHeadersRead) : null)
                    using (Stream stream = http ? await response.EnsureSuccessStatusCode().Content.ReadAsStreamAsync() : File.OpenRead(url))
                    {
                        Result = JsonUtility.FromJson<RouteVideoInfo>(Encoding.UTF8.GetString(ReadUserDataBox(stream)));
                    }
                }
                catch (Exception e)
                {
                    Error = e;
                }
            });
        }

        private static byte[] ReadUserDataBox(Stream stream)
        {
            byte[] header = new byte[8];
            while (true)
            {
                if (stream.ReadAtLeast(header, 8, false) < 8)
                {
                    throw new InvalidDataException("The video has no '" + UserDataBoxType + "' box with its info.");
                }
                long size = ReadUInt(header, 0, 4);
                string type = Encoding.ASCII.GetString(header, 4, 4);
                long headerSize = 8;
                if (size == 1)
                {
                    stream.ReadExactly(header, 0, 8);
                    size = ReadUInt(header, 0, 8);
                    headerSize = 16;
                }
                else if (size == 0)
                {
                    size = long.MaxValue;
                }
                if (type == UserDataBoxType)
                {
                    if (size == long.MaxValue)
                    {
                        MemoryStream rest = new MemoryStream();
                        stream.CopyTo(rest);
                        return rest.ToArray();
                    }
                    byte[] body = new byte[size - headerSize];
                    stream.ReadExactly(body);
                    return body;
                }
                Skip(stream, size - headerSize);
            }
        }

        private static long ReadUInt(byte[] bytes, int offset, int count)
        {
            long value = 0;
            for (int i = 0; i < count; i++)
            {
                value = (value << 8) | bytes[offset + i];
            }
            return value;
        }

        private static void Skip(Stream stream, long count)
        {
            if (stream.CanSeek)
            {
                stream.Seek(Math.Min(count, stream.Length - stream.Position), SeekOrigin.Current);
                return;
            }
            byte[] buffer = new byte[81920];
            int read;
            while (count > 0 && (read = stream.Read(buffer, 0, (int)Math.Min(buffer.Length, count))) > 0)
            {
                count -= read;
            }
        }
    }
}
