// Stand-in of the Unity engine's Object: name, instance id, Destroy (at the end of the frame),
// Instantiate (deep copy) and FindObjectOfType; destroyed objects compare equal to null.
using System;

namespace UnityEngine
{
    /// <summary>Base of everything the engine holds.</summary>
    public class Object
    {
        private static int nextId;

        [NonSerialized] private readonly int instanceId = ++nextId;
        [NonSerialized] private string objectName = "";
        [NonSerialized] internal bool destroyed;

        /// <summary>Name (a component's name is its GameObject's).</summary>
        public string name
        {
            get { return this is Component c ? c.gameObject.name : objectName; }
            set
            {
                if (this is Component c)
                {
                    c.gameObject.name = value;
                }
                else
                {
                    objectName = value;
                }
            }
        }

        /// <summary>A number unique to this object.</summary>
        public int GetInstanceID() => instanceId;

        /// <summary>Destroys the object at the end of the frame (a GameObject with its children and components).</summary>
        public static void Destroy(Object obj)
        {
            if (obj != null)
            {
                EngineHost.pendingDestroys.Add(obj);
            }
        }

        /// <summary>A deep copy of a GameObject (or of a component's GameObject) at the scene root.</summary>
        public static T Instantiate<T>(T original) where T : Object => Clone(original, null, false, default, default);

        /// <summary>A deep copy placed under parent, keeping its local position.</summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Object =>
            Clone(original, parent, false, default, default);

        /// <summary>A deep copy under parent at the given world position and rotation.</summary>
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object =>
            Clone(original, parent, true, position, rotation);

        private static T Clone<T>(T original, Transform parent, bool placed, Vector3 position, Quaternion rotation) where T : Object
        {
            GameObject source = original as GameObject ?? ((Component)(Object)original).gameObject;
            GameObject copy = Cloner.Copy(source, parent, placed, position, rotation);
            if (original is Component component)
            {
                return (T)(Object)copy.components[source.components.IndexOf(component)];
            }
            return (T)(Object)copy;
        }

        /// <summary>The first component of type T on an active GameObject of the scene.</summary>
        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (GameObject go in EngineHost.SceneObjects())
            {
                if (go.activeInHierarchy)
                {
                    foreach (Component c in go.components)
                    {
                        if (c is T t)
                        {
                            return t;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>True when both are null or destroyed, or are the same object.</summary>
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        /// <summary>Negation of ==.</summary>
        public static bool operator !=(Object a, Object b) => !(a == b);

        /// <summary>False for null and destroyed objects.</summary>
        public static implicit operator bool(Object obj) => obj != null;

        /// <inheritdoc/>
        public override bool Equals(object other) => (other is null || other is Object) && this == (Object)other;

        /// <inheritdoc/>
        public override int GetHashCode() => instanceId;
    }
}
