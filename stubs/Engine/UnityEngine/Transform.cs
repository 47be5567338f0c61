// Stand-in of the Unity engine's Transform and RectTransform: the hierarchy, positions and UI sizes.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Position, rotation, scale and place in the hierarchy of a GameObject.</summary>
    public class Transform : Component
    {
        [NonSerialized] internal Transform parentTransform;
        [NonSerialized] internal List<Transform> children = new List<Transform>();

        /// <summary>Position relative to the parent.</summary>
        public Vector3 localPosition { get; set; }

        /// <summary>Rotation relative to the parent.</summary>
        public Quaternion localRotation { get; set; } = Quaternion.identity;

        /// <summary>Scale relative to the parent.</summary>
        public Vector3 localScale { get; set; } = Vector3.one;

        /// <summary>The parent, or null at the root.</summary>
        public Transform parent => parentTransform;

        /// <summary>Number of children.</summary>
        public int childCount => children.Count;

        internal Vector3 lossyScale => parent is null ? localScale : Vector3.Scale(parent.lossyScale, localScale);

        /// <summary>World position.</summary>
        public Vector3 position
        {
            get { return parent is null ? localPosition : parent.position + parent.rotation * Vector3.Scale(parent.lossyScale, localPosition); }
            set
            {
                localPosition = parent is null ? value
                    : Divide(Quaternion.Inverse(parent.rotation) * (value - parent.position), parent.lossyScale);
            }
        }

        /// <summary>World rotation.</summary>
        public Quaternion rotation
        {
            get { return parent is null ? localRotation : parent.rotation * localRotation; }
            set { localRotation = parent is null ? value : Quaternion.Inverse(parent.rotation) * value; }
        }

        private static Vector3 Divide(Vector3 a, Vector3 b) => new Vector3(a.x / b.x, a.y / b.y, a.z / b.z);

        /// <summary>Sets world position and rotation.</summary>
        public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
        {
            this.position = position;
            this.rotation = rotation;
        }

        /// <summary>The child at index.</summary>
        public Transform GetChild(int index) => children[index];

        /// <summary>The descendant at a path of child names like "bike/lod0", or null.</summary>
        public Transform Find(string path)
        {
            Transform t = this;
            foreach (string part in path.Split('/'))
            {
                t = t.children.Find(c => c.owner.name == part);
                if (t is null)
                {
                    return null;
                }
            }
            return t;
        }

        /// <summary>Moves it under newParent (null: the scene root), keeping its world position, rotation and scale.</summary>
        public void SetParent(Transform newParent)
        {
            if (ReferenceEquals(newParent, parent) && (newParent is not null || owner.inScene))
            {
                return;
            }
            Vector3 p = position, s = lossyScale;
            Quaternion r = rotation;
            EngineHost.ChangeActivation(owner, () =>
            {
                Detach();
                Attach(newParent);
                position = p;
                rotation = r;
                localScale = newParent is null ? s : Divide(s, newParent.lossyScale);
            });
        }

        internal void Detach()
        {
            if (parent is not null)
            {
                parent.children.Remove(this);
                parentTransform = null;
            }
            else if (owner.inScene)
            {
                EngineHost.roots.Remove(owner);
                owner.inScene = false;
            }
        }

        internal void Attach(Transform newParent)
        {
            if (newParent is null)
            {
                owner.inScene = true;
                EngineHost.roots.Add(owner);
            }
            else
            {
                parentTransform = newParent;
                newParent.children.Add(this);
            }
        }

        private List<Transform> Siblings()
        {
            return parent?.children ?? EngineHost.roots.ConvertAll(go => go.transform);
        }

        /// <summary>Index among its siblings.</summary>
        public int GetSiblingIndex() => Siblings().IndexOf(this);

        /// <summary>Moves it to index among its siblings.</summary>
        public void SetSiblingIndex(int index)
        {
            if (parent is null)
            {
                EngineHost.roots.Remove(owner);
                EngineHost.roots.Insert(Math.Min(index, EngineHost.roots.Count), owner);
                return;
            }
            parent.children.Remove(this);
            parent.children.Insert(Math.Min(index, parent.children.Count), this);
        }

        internal RectTransform ToRectTransform()
        {
            if (this is RectTransform existing)
            {
                return existing;
            }
            RectTransform rt = new RectTransform
            {
                owner = owner, parentTransform = parentTransform, children = children,
                localPosition = localPosition, localRotation = localRotation, localScale = localScale
            };
            parent?.children.Insert(parent.children.IndexOf(this), rt);
            parent?.children.Remove(this);
            children.ForEach(c => c.parentTransform = rt);
            owner.components[0] = rt;
            return rt;
        }
    }

    /// <summary>A Transform with the rectangle of a UI element.</summary>
    public class RectTransform : Transform
    {
        /// <summary>Rectangle axes.</summary>
        public enum Axis
        {
            /// <summary>Width.</summary>
            Horizontal,
            /// <summary>Height.</summary>
            Vertical
        }

        private Vector2 size = new Vector2(100, 100);
        private Vector2 min = new Vector2(0.5f, 0.5f);
        private Vector2 max = new Vector2(0.5f, 0.5f);

        /// <summary>Position of the pivot relative to the anchors.</summary>
        public Vector2 anchoredPosition { get; set; }

        /// <summary>Pivot as a fraction of the rectangle.</summary>
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);

        /// <summary>Size beyond the distance between the anchors.</summary>
        public Vector2 sizeDelta
        {
            get { return size; }
            set { Set(ref size, value); }
        }

        /// <summary>Lower-left anchor as a fraction of the parent's rectangle.</summary>
        public Vector2 anchorMin
        {
            get { return min; }
            set { Set(ref min, value); }
        }

        /// <summary>Upper-right anchor as a fraction of the parent's rectangle.</summary>
        public Vector2 anchorMax
        {
            get { return max; }
            set { Set(ref max, value); }
        }

        /// <summary>Lower-left corner relative to the lower-left anchor.</summary>
        public Vector2 offsetMin
        {
            get { return anchoredPosition - Scale(sizeDelta, pivot); }
            set
            {
                Vector2 upper = offsetMax;
                sizeDelta = upper - value;
                anchoredPosition = value + Scale(sizeDelta, pivot);
            }
        }

        /// <summary>Upper-right corner relative to the upper-right anchor.</summary>
        public Vector2 offsetMax
        {
            get { return anchoredPosition + Scale(sizeDelta, new Vector2(1 - pivot.x, 1 - pivot.y)); }
            set
            {
                Vector2 lower = offsetMin;
                sizeDelta = value - lower;
                anchoredPosition = lower + Scale(sizeDelta, pivot);
            }
        }

        /// <summary>The rectangle around the pivot: sizeDelta plus the parent's size between the anchors (a root canvas fills the screen).</summary>
        public Rect rect
        {
            get
            {
                Vector2 s = sizeDelta;
                if (parent is RectTransform p)
                {
                    Rect r = p.rect;
                    s = new Vector2(s.x + r.width * (max.x - min.x), s.y + r.height * (max.y - min.y));
                }
                else if (owner.GetComponent<Canvas>() is not null)
                {
                    s = new Vector2(Screen.width, Screen.height);
                }
                return new Rect(-pivot.x * s.x, -pivot.y * s.y, s.x, s.y);
            }
        }

        /// <summary>Sets the width or height, keeping the anchors.</summary>
        public void SetSizeWithCurrentAnchors(Axis axis, float value)
        {
            Rect r = parent is RectTransform p ? p.rect : default;
            sizeDelta = axis == Axis.Horizontal
                ? new Vector2(value - r.width * (max.x - min.x), size.y)
                : new Vector2(size.x, value - r.height * (max.y - min.y));
        }

        private static Vector2 Scale(Vector2 a, Vector2 b) => new Vector2(a.x * b.x, a.y * b.y);

        private void Set(ref Vector2 field, Vector2 value)
        {
            if (field.x != value.x || field.y != value.y)
            {
                field = value;
                EngineHost.SendAll(owner, "OnRectTransformDimensionsChange");
            }
        }
    }
}
