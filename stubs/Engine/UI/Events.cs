// Stand-in of the Unity engine's UnityEngine.Events: UnityAction and UnityEvent with runtime listeners.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    /// <summary>A callback without arguments.</summary>
    public delegate void UnityAction();

    /// <summary>A callback with one argument.</summary>
    public delegate void UnityAction<T0>(T0 arg0);

    /// <summary>Base of the events: holds the listeners.</summary>
    [Serializable]
    public abstract class UnityEventBase
    {
        /// <summary>The listeners, in the order they were added.</summary>
        protected List<Delegate> listeners = new List<Delegate>();

        /// <summary>Removes every listener.</summary>
        public void RemoveAllListeners() => listeners.Clear();
    }

    /// <summary>An event without arguments.</summary>
    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        /// <summary>Adds a listener.</summary>
        public void AddListener(UnityAction call) => listeners.Add(call);

        /// <summary>Calls every listener.</summary>
        public void Invoke()
        {
            foreach (UnityAction call in listeners.ToArray())
            {
                call();
            }
        }
    }

    /// <summary>An event with one argument.</summary>
    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        /// <summary>Adds a listener.</summary>
        public void AddListener(UnityAction<T0> call) => listeners.Add(call);

        /// <summary>Calls every listener with arg0.</summary>
        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> call in listeners.ToArray())
            {
                call(arg0);
            }
        }
    }
}
