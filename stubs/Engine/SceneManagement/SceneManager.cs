// Stand-in of the Unity engine's SceneManager, Scene and LoadSceneMode. Scenes are engine content the
// stand-in does not hold: loading one adds nothing, it only becomes "loaded" on the next frame.
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    /// <summary>How a scene is loaded.</summary>
    public enum LoadSceneMode
    {
        /// <summary>Beside the scenes already loaded.</summary>
        Additive = 1
    }

    /// <summary>A scene by name.</summary>
    public struct Scene
    {
        /// <summary>Whether the scene's load has finished.</summary>
        public bool isLoaded { get; internal set; }
    }

    /// <summary>Loads and unloads scenes.</summary>
    public static class SceneManager
    {
        internal static readonly Dictionary<string, AsyncOperation> loads = new Dictionary<string, AsyncOperation>();

        /// <summary>Starts loading the scene.</summary>
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) => loads[sceneName] = new AsyncOperation();

        /// <summary>Starts unloading the scene.</summary>
        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            loads.Remove(sceneName);
            return new AsyncOperation();
        }

        /// <summary>The scene of that name.</summary>
        public static Scene GetSceneByName(string name) =>
            new Scene { isLoaded = loads.TryGetValue(name, out AsyncOperation load) && load.isDone };
    }
}
