// Stand-in of the Unity engine's GameObject: a named node of the scene with active flags, tag,
// layer, a Transform and components.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>An object of the scene: a Transform plus components.</summary>
    public sealed class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> components = new List<Component>();
        [NonSerialized] internal bool inScene;
        [NonSerialized] internal bool active = true;

        /// <summary>A new active GameObject at the root of the scene.</summary>
        public GameObject(string name) : this(name, new Transform(), true)
        {
        }

        internal GameObject(string name, Transform transform, bool addToScene)
        {
            this.name = name;
            transform.owner = this;
            components.Add(transform);
            if (addToScene)
            {
                inScene = true;
                EngineHost.roots.Add(this);
            }
        }

        /// <summary>Its Transform (a RectTransform on UI objects).</summary>
        public Transform transform => (Transform)components[0];

        /// <summary>Itself.</summary>
        public GameObject gameObject => this;

        /// <summary>Its own active flag.</summary>
        public bool activeSelf => active;

        /// <summary>Active itself, with all its ancestors, and in the scene (not a prefab).</summary>
        public bool activeInHierarchy =>
            active && (transform.parent is null ? inScene : transform.parent.owner.activeInHierarchy);

        /// <summary>Tag ("MainCamera" marks the main camera).</summary>
        public string tag { get; set; } = "Untagged";

        /// <summary>Layer number (0..31), matched against ray cast layer masks.</summary>
        public int layer { get; set; }

        /// <summary>Activates or deactivates it; raises OnEnable/OnDisable down the tree (and Awake on first activation).</summary>
        public void SetActive(bool value)
        {
            if (active != value)
            {
                EngineHost.ChangeActivation(this, () => active = value);
            }
        }

        /// <summary>The first component of type T (class or interface), or null.</summary>
        public T GetComponent<T>()
        {
            foreach (Component c in components)
            {
                if (c is T t)
                {
                    return t;
                }
            }
            return default;
        }

        /// <summary>The first component of type T on this or an active descendant GameObject.</summary>
        public T GetComponentInChildren<T>()
        {
            T[] found = GetComponentsInChildren<T>();
            return found.Length > 0 ? found[0] : default;
        }

        /// <summary>Every component of type T on this and its active descendants, in hierarchy order.</summary>
        public T[] GetComponentsInChildren<T>()
        {
            List<T> found = new List<T>();
            foreach (GameObject go in EngineHost.Tree(this))
            {
                if (go.activeInHierarchy)
                {
                    foreach (Component c in go.components)
                    {
                        if (c is T t)
                        {
                            found.Add(t);
                        }
                    }
                }
            }
            return found.ToArray();
        }

        /// <summary>Adds a new component (Awake and OnEnable at once when active); a RectTransform replaces the Transform.</summary>
        public T AddComponent<T>() where T : Component
        {
            if (typeof(T) == typeof(RectTransform))
            {
                return (T)(Component)transform.ToRectTransform();
            }
            T component = (T)Activator.CreateInstance(typeof(T), true);
            component.owner = this;
            components.Add(component);
            if (activeInHierarchy && component is Behaviour b)
            {
                EngineHost.Wake(b);
            }
            return component;
        }

        /// <summary>The active GameObject with that name, or at that "a/b" path from the scene's roots.</summary>
        public static GameObject Find(string path)
        {
            if (!path.Contains('/'))
            {
                return EngineHost.SceneObjects().Find(go => go.name == path && go.activeInHierarchy);
            }
            string[] parts = path.TrimStart('/').Split('/', 2);
            foreach (GameObject root in EngineHost.roots)
            {
                if (root.name == parts[0])
                {
                    Transform found = root.transform.Find(parts[1]);
                    if (found is not null && found.owner.activeInHierarchy)
                    {
                        return found.owner;
                    }
                }
            }
            return null;
        }
    }
}
