// The start's scene builder: objects with their components and inspector fields, as a scene file holds them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Assets.Scripts.UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Player
{
    /// <summary>
    /// Builds objects as a scene file holds them: UI objects with a RectTransform, their components, and
    /// for each script the objects its inspector fields name.
    /// </summary>
    public class SceneBuilder
    {
        /// <summary>
        /// Scene objects that every field of their type points at (controllers and the like).
        /// </summary>
        private readonly List<Component> shared = new List<Component>();
        private readonly Dictionary<string, Component> sharedByName = new Dictionary<string, Component>();

        /// <summary>
        /// Makes the component the one that fields of its type point at (or only fields of that name).
        /// </summary>
        public T Share<T>(T component, string fieldName = null) where T : Component
        {
            if (fieldName == null)
            {
                shared.Add(component);
            }
            else
            {
                sharedByName[fieldName] = component;
            }
            return component;
        }

        /// <summary>
        /// A new object under parent (at the scene root when null); a UI object gets a RectTransform.
        /// </summary>
        public static GameObject Node(Component parent, string name, bool ui = true)
        {
            GameObject go = new GameObject(name);
            if (ui)
            {
                go.AddComponent<RectTransform>();
            }
            go.transform.SetParent(parent?.transform);
            return go;
        }

        /// <summary>
        /// A new UI object under parent carrying a component of type T.
        /// </summary>
        public static T Ui<T>(Component parent, string name) where T : Component
        {
            return Node(parent, name).AddComponent<T>();
        }

        /// <summary>
        /// Adds a component of type T to the object of c.
        /// </summary>
        public static T Add<T>(Component c) where T : Component
        {
            return c.gameObject.AddComponent<T>();
        }

        /// <summary>
        /// A new UI text under parent.
        /// </summary>
        public static Text Label(Component parent, string name, string text)
        {
            Text label = Ui<Text>(parent, name);
            label.text = text;
            return label;
        }

        /// <summary>
        /// A button with a "Text" label under parent; a click calls every handler.
        /// </summary>
        public static Button Button(Component parent, string name, string label, params UnityAction[] handlers)
        {
            Button button = Ui<Button>(parent, name);
            Label(button, "Text", label);
            OnClick(button, handlers);
            return button;
        }

        /// <summary>
        /// The "Text" label of a button made by Button.
        /// </summary>
        public static Text LabelOf(Button button)
        {
            return button.transform.Find("Text").GetComponent<Text>();
        }

        /// <summary>
        /// Adds the handlers to the button's click event.
        /// </summary>
        public static void OnClick(Button button, params UnityAction[] handlers)
        {
            foreach (UnityAction handler in handlers)
            {
                button.onClick.AddListener(handler);
            }
        }

        /// <summary>
        /// Wires a VTToggle: its slider reports to the toggle, and the toggle's change to the handler.
        /// </summary>
        public static void OnChecked(VTToggle toggle, UnityAction<bool> handler)
        {
            toggle.slider.onValueChanged.AddListener(toggle.ValueChanged);
            toggle.checkedChanged.AddListener(handler);
        }

        /// <summary>
        /// Gives every inspector field of the script that is still empty its object, as the scene file
        /// would: shared scene objects for controller fields; for UI fields a child named after the field
        /// with that component (filled in turn); a view holder's fields likewise (under its "panel",
        /// named after the view, if it has one); events, textures and materials new ones. In a prefab, fields of shared types stay
        /// empty (a prefab cannot point into the scene). Prefab fields (GameObject) are set by the caller.
        /// </summary>
        public void Fill(Component script, bool prefab = false)
        {
            FillFields(script, script.transform, prefab);
        }

        /// <summary>
        /// Fill, with the new objects under parent instead of under the script.
        /// </summary>
        public void Fill(Component script, Transform parent)
        {
            FillFields(script, parent, false);
        }

        /// <summary>
        /// Points the inspector fields of TBase on to at the same objects as on from (two scripts of one
        /// object that share their parts).
        /// </summary>
        public static void Copy<TBase>(TBase from, TBase to)
        {
            foreach (FieldInfo field in InspectorFields(typeof(TBase)))
            {
                field.SetValue(to, field.GetValue(from));
            }
        }

        private void FillFields(object holder, Transform parent, bool prefab)
        {
            foreach (FieldInfo field in InspectorFields(holder.GetType()))
            {
                object value = field.GetValue(holder);
                Type type = field.FieldType;
                bool isHolder = type.IsDefined(typeof(SerializableAttribute)) && (type.Namespace ?? "").StartsWith("Assets.Scripts")
                    && !type.IsEnum && !typeof(UnityEventBase).IsAssignableFrom(type);
                if (!isHolder && (value is UnityEngine.Object obj ? obj != null : value != null && !type.IsValueType))
                {
                    continue;
                }
                if (typeof(Component).IsAssignableFrom(type))
                {
                    Component found = sharedByName.TryGetValue(field.Name, out Component named) && type.IsInstanceOfType(named)
                        ? named : shared.FirstOrDefault(c => type.IsInstanceOfType(c));
                    if (found != null || !IsView(type))
                    {
                        if (!prefab)
                        {
                            field.SetValue(holder, found);
                        }
                        continue;
                    }
                    GameObject child = Node(parent, field.Name, type != typeof(Transform));
                    Component created = typeof(Transform).IsAssignableFrom(type) ? child.transform : Add(child, type);
                    field.SetValue(holder, created);
                    FillFields(created, created.transform, prefab);
                }
                else if (type == typeof(GameObject) && !field.Name.EndsWith("Prefab"))
                {
                    field.SetValue(holder, Node(parent, field.Name));
                }
                else if (typeof(UnityEventBase).IsAssignableFrom(type))
                {
                    field.SetValue(holder, Activator.CreateInstance(type));
                }
                else if (type == typeof(Texture2D))
                {
                    field.SetValue(holder, new Texture2D(16, 16, TextureFormat.RGBA32, false, false));
                }
                else if (type == typeof(Material))
                {
                    field.SetValue(holder, new Material());
                }
                else if (isHolder)
                {
                    object view = value ?? Activator.CreateInstance(type);
                    FieldInfo panel = type.GetField("panel");
                    if (panel?.FieldType == typeof(GameObject) && panel.GetValue(view) == null)
                    {
                        panel.SetValue(view, Node(parent, field.Name));
                    }
                    FillFields(view, (panel?.GetValue(view) as GameObject)?.transform ?? parent, prefab);
                    field.SetValue(holder, view);
                }
            }
        }

        /// <summary>
        /// The fields a scene file sets: public or [SerializeField], not [HideInInspector], of the type and
        /// its bases.
        /// </summary>
        private static FieldInfo[] InspectorFields(Type type)
        {
            List<FieldInfo> fields = new List<FieldInfo>();
            for (Type t = type; t != null && t.Assembly != typeof(GameObject).Assembly; t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                {
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsDefined(typeof(HideInInspector))
                        && !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute)))
                    {
                        fields.Add(f);
                    }
                }
            }
            return fields.ToArray();
        }

        /// <summary>
        /// UI parts, which the scene holds as children of the script that names them.
        /// </summary>
        private static bool IsView(Type type)
        {
            string ns = type.Namespace ?? "";
            return ns.StartsWith("UnityEngine.UI") || ns.StartsWith("Assets.Scripts.UI")
                || type == typeof(Canvas) || typeof(Transform).IsAssignableFrom(type);
        }

        /// <summary>
        /// Adds a component of a type known only at run time.
        /// </summary>
        public static Component Add(GameObject go, Type type)
        {
            return (Component)typeof(GameObject).GetMethod("AddComponent", Type.EmptyTypes)
                .MakeGenericMethod(type).Invoke(go, null);
        }
    }
}
