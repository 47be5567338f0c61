// Stand-in of the copying done by the Unity engine's Object.Instantiate: a deep copy of a GameObject
// tree whose references into the tree point at the copies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    /// <summary>
    /// Copying here works by reflection over every instance field instead of by serialization as in
    /// Unity's Instantiate, so private fields without SerializeField, dictionaries and delegates
    /// reach the copy too; only [NonSerialized] fields keep the value the constructor gave them.
    /// </summary>
    internal static class Cloner
    {
        /// <summary>Copies source's tree, names the copy "(Clone)", places it and wakes it if it is active.</summary>
        internal static GameObject Copy(GameObject source, Transform parent, bool placed, Vector3 position, Quaternion rotation)
        {
            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject copy = CopyTree(source, map);
            foreach (KeyValuePair<object, object> pair in new List<KeyValuePair<object, object>>(map))
            {
                CopyFields(pair.Key, pair.Value, pair.Key.GetType(), map);
            }
            copy.name = source.name + "(Clone)";
            EngineHost.ChangeActivation(copy, () =>
            {
                copy.transform.Attach(parent);
                if (placed)
                {
                    copy.transform.SetPositionAndRotation(position, rotation);
                }
            });
            return copy;
        }

        private static GameObject CopyTree(GameObject source, Dictionary<object, object> map)
        {
            GameObject copy = new GameObject(source.name, (Transform)New(source.transform.GetType()), false)
            {
                active = source.active, tag = source.tag, layer = source.layer
            };
            map[source.transform] = copy.transform;
            for (int i = 1; i < source.components.Count; i++)
            {
                Component c = (Component)New(source.components[i].GetType());
                c.owner = copy;
                copy.components.Add(c);
                map[source.components[i]] = c;
            }
            map[source] = copy;
            foreach (Transform child in source.transform.children)
            {
                Transform t = CopyTree(child.owner, map).transform;
                t.parentTransform = copy.transform;
                copy.transform.children.Add(t);
            }
            return copy;
        }

        private static object New(Type type) => Activator.CreateInstance(type, true);

        private static void CopyFields(object from, object to, Type type, Dictionary<object, object> map)
        {
            for (Type t = type; t is not null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!f.IsDefined(typeof(NonSerializedAttribute)))
                    {
                        f.SetValue(to, Value(f.GetValue(from), map));
                    }
                }
            }
        }

        /// <summary>Objects of the tree become their copies, other engine objects are shared; collections, delegates,
        /// [Serializable] and engine classes are copied.</summary>
        private static object Value(object value, Dictionary<object, object> map)
        {
            if (value is null || value is string || value.GetType().IsPrimitive || value.GetType().IsEnum)
            {
                return value;
            }
            if (value.GetType().IsValueType)
            {
                // A struct is copied field by field, so its references into the tree point at the copies.
                object boxed = RuntimeHelpers.GetUninitializedObject(value.GetType());
                CopyFields(value, boxed, value.GetType(), map);
                return boxed;
            }
            if (map.TryGetValue(value, out object copy))
            {
                return copy;
            }
            if (value is Object)
            {
                return value;
            }
            Type type = value.GetType();
            if (value is Delegate d)
            {
                Delegate result = null;
                foreach (Delegate part in d.GetInvocationList())
                {
                    result = Delegate.Combine(result, part.Target is not null && map.TryGetValue(part.Target, out object target)
                        ? Delegate.CreateDelegate(type, target, part.Method) : part);
                }
                return result;
            }
            if (value is Array array)
            {
                if (array.Rank > 1)
                {
                    return array.Clone();
                }
                Array a = Array.CreateInstance(type.GetElementType(), array.Length);
                map[value] = a;
                for (int i = 0; i < a.Length; i++)
                {
                    a.SetValue(Value(array.GetValue(i), map), i);
                }
                return a;
            }
            if (value is IList list && type.IsGenericType)
            {
                IList l = (IList)New(type);
                map[value] = l;
                foreach (object item in list)
                {
                    l.Add(Value(item, map));
                }
                return l;
            }
            if (value is IDictionary dictionary && type.IsGenericType)
            {
                IDictionary n = (IDictionary)New(type);
                map[value] = n;
                foreach (DictionaryEntry e in dictionary)
                {
                    n.Add(Value(e.Key, map), Value(e.Value, map));
                }
                return n;
            }
            if (type.Assembly != typeof(object).Assembly && (type.IsDefined(typeof(SerializableAttribute), false) || type.Assembly == typeof(Object).Assembly))
            {
                object o = RuntimeHelpers.GetUninitializedObject(type);
                map[value] = o;
                CopyFields(value, o, type, map);
                return o;
            }
            // A reference to any other class is shared by the copy and the source, while Unity's
            // Instantiate does not serialize such a field and leaves the clone with the field's
            // initial value.
            return value;
        }
    }
}
