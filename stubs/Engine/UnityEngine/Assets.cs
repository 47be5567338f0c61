// Stand-in of the Unity engine's asset loading: Resources, AssetBundle, TextAsset and AsyncOperation.
// There is no art: Resources.Load gives a blank placeholder texture.
using System.IO;

namespace UnityEngine
{
    /// <summary>Progress of an asynchronous load or unload: done on the next frame.</summary>
    public class AsyncOperation
    {
        private readonly int doneFrame = EngineHost.frame + 1;

        /// <summary>True once a frame has run since it began.</summary>
        public bool isDone => EngineHost.frame >= doneFrame;
    }

    /// <summary>Assets built into the application.</summary>
    public static class Resources
    {
        /// <summary>A blank placeholder texture named path.</summary>
        public static Object Load(string path) => new Texture2D(1, 1, TextureFormat.RGBA32, false, false) { name = path };

        /// <summary>Nothing to free: an operation done on the next frame.</summary>
        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation();
    }

    /// <summary>A file of assets; its scenes are engine content the stand-in does not hold.</summary>
    public class AssetBundle : Object
    {
        /// <summary>The bundle in that file, or null when it is missing.</summary>
        public static AssetBundle LoadFromFile(string path) => File.Exists(path) ? new AssetBundle { name = path } : null;

        /// <summary>Unloads the bundle.</summary>
        public void Unload(bool unloadAllLoadedObjects)
        {
        }
    }

    /// <summary>A text file asset.</summary>
    public class TextAsset : Object
    {
        /// <summary>The file's text.</summary>
        public string text { get; }
    }
}
