using System;
using System.Collections;
using System.Net.Http;
using System.Threading.Tasks;
using UnityEngine;

namespace Assets.Scripts.Network
{
    /// <summary>
    /// Downloads the riders' avatars.
    /// </summary>
    public static class DownloadManager
    {
        /// <summary>
        /// Sizes of avatar, numbered as the callers pass them.
        /// </summary>
        public enum AvatarSize { Small = 1 }

        /// <summary>
        /// The avatar service's address, from the settings' avatarBaseUrl.
        /// </summary>
        public static string AvatarBaseUrl = "";

        private static readonly HttpClient client = new HttpClient();

        /// <summary>
        /// The avatar address of a user.
        /// </summary>
        public static string GetAvatarUrl(int userId)
        {
            return AvatarBaseUrl + userId;
        }

        /// <summary>
        /// Downloads the avatar in the background and calls back with its texture, or with null and
        /// the error when the download fails or gives no image.
        /// </summary>
        /// <param name="size">The AvatarSize wanted.</param>
        public static IEnumerator LoadAvatarCoroutine(string url, Action<Texture2D, string> callback, int size)
        {
            Task<byte[]> download = Task.Run(() => client.GetByteArrayAsync(url));
            while (!download.IsCompleted)
            {
                yield return null;
            }

            if (!download.IsCompletedSuccessfully)
            {
                callback(null, download.Exception?.GetBaseException().Message ?? "download canceled");
                yield break;
            }

            Texture2D texture = new Texture2D(2, 2, TextureFormat.RGBA32, false, false);
            if (!texture.LoadImage(download.Result))
            {
                callback(null, "not an image: " + url);
                yield break;
            }
            callback(texture, null);
        }
    }
}
