// Stand-in of the Unity engine's Component and Behaviour: parts attached to a GameObject.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>A part of a GameObject.</summary>
    public class Component : Object
    {
        [NonSerialized] internal GameObject owner;

        /// <summary>The GameObject this component is attached to.</summary>
        public GameObject gameObject => owner;

        /// <summary>The GameObject's Transform.</summary>
        public Transform transform => owner.transform;

        /// <summary>The first component of type T on this GameObject, or null.</summary>
        public T GetComponent<T>() => owner.GetComponent<T>();

        /// <summary>Every component of type T on this GameObject.</summary>
        public T[] GetComponents<T>()
        {
            List<T> found = new List<T>();
            foreach (Component c in owner.components)
            {
                if (c is T t)
                {
                    found.Add(t);
                }
            }
            return found.ToArray();
        }

        /// <summary>The first component of type T on this or an active descendant GameObject.</summary>
        public T GetComponentInChildren<T>() => owner.GetComponentInChildren<T>();

        /// <summary>Every component of type T on this and its active descendant GameObjects.</summary>
        public T[] GetComponentsInChildren<T>() => owner.GetComponentsInChildren<T>();

        /// <summary>The first component of type T on this GameObject or one of its ancestors.</summary>
        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t is not null; t = t.parent)
            {
                T found = t.owner.GetComponent<T>();
                if (found != null)
                {
                    return found;
                }
            }
            return default;
        }
    }

    /// <summary>A component that can be enabled and receives the life-cycle messages.</summary>
    public class Behaviour : Component
    {
        private bool isEnabled = true;
        [NonSerialized] internal bool awoken;
        [NonSerialized] internal bool started;

        /// <summary>Enabled behaviours get Start, Update and LateUpdate; changes raise OnEnable/OnDisable.</summary>
        public bool enabled
        {
            get { return isEnabled; }
            set
            {
                if (isEnabled != value)
                {
                    isEnabled = value;
                    if (awoken && !destroyed && owner.activeInHierarchy)
                    {
                        EngineHost.Send(this, value ? "OnEnable" : "OnDisable");
                    }
                }
            }
        }
    }
}
