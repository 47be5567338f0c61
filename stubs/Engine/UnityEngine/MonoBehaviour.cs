// Stand-in of the Unity engine's MonoBehaviour, Coroutine and WaitForSeconds: scripts with
// coroutines and delayed calls by method name.
using System.Collections;

namespace UnityEngine
{
    /// <summary>Base of the scripts.</summary>
    public class MonoBehaviour : Behaviour
    {
        /// <summary>Runs routine up to its first yield now, then on later frames as its yields say.</summary>
        public Coroutine StartCoroutine(IEnumerator routine) => EngineHost.StartCoroutine(this, routine);

        /// <summary>Starts the coroutine method of that name.</summary>
        public Coroutine StartCoroutine(string methodName) =>
            StartCoroutine((IEnumerator)EngineHost.Call(this, methodName));

        /// <summary>Calls the method of that name after time seconds.</summary>
        public void Invoke(string methodName, float time) => EngineHost.AddInvoke(this, methodName, time, -1);

        /// <summary>Calls the method of that name after time seconds, then every repeatRate seconds.</summary>
        public void InvokeRepeating(string methodName, float time, float repeatRate) =>
            EngineHost.AddInvoke(this, methodName, time, repeatRate);

        /// <summary>Cancels the pending calls of that method.</summary>
        public void CancelInvoke(string methodName) =>
            EngineHost.invokes.RemoveAll(i => ReferenceEquals(i.Owner, this) && i.Method == methodName);
    }

    /// <summary>A running coroutine; yielding it waits until it ends.</summary>
    public sealed class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal bool done;
        internal object wait;
        internal int resumeFrame;
        internal float resumeTime;
    }

    /// <summary>Yielded by a coroutine: resume after that many seconds of game time.</summary>
    public sealed class WaitForSeconds
    {
        internal readonly float seconds;

        /// <summary>A wait of seconds.</summary>
        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }
}
