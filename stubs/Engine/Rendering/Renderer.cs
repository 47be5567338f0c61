// Stand-in of the Unity engine's Renderer, MeshRenderer, MeshFilter, LODGroup and ShadowCastingMode:
// nothing is drawn, the components keep what is set on them.
namespace UnityEngine
{
    /// <summary>Draws its GameObject with its materials (here: keeps them).</summary>
    public class Renderer : Component
    {
        private Material[] slots = new Material[0];
        [System.NonSerialized] private bool ownsSlots;

        /// <summary>Whether it draws.</summary>
        public bool enabled { get; set; } = true;

        /// <summary>How it casts shadows.</summary>
        public Rendering.ShadowCastingMode shadowCastingMode { get; set; }

        /// <summary>First material, shared with every renderer that uses it.</summary>
        public Material sharedMaterial
        {
            get { return slots.Length > 0 ? slots[0] : null; }
            set { SetSlots(new[] { value }); }
        }

        /// <summary>First material, this renderer's own copy (made on first read).</summary>
        public Material material
        {
            get { return Owned().Length > 0 ? slots[0] : null; }
            set { SetSlots(new[] { value }); }
        }

        /// <summary>All materials, this renderer's own copies (made on first read).</summary>
        public Material[] materials
        {
            get { return (Material[])Owned().Clone(); }
            set { SetSlots((Material[])value.Clone()); }
        }

        /// <summary>The slots, made this renderer's own copies on first use; a clone makes its own again.</summary>
        private Material[] Owned()
        {
            if (!ownsSlots)
            {
                for (int i = 0; i < slots.Length; i++)
                {
                    slots[i] = slots[i] == null ? null : new Material(slots[i]);
                }
                ownsSlots = true;
            }
            return slots;
        }

        private void SetSlots(Material[] value)
        {
            slots = value;
            ownsSlots = false;
        }
    }

    /// <summary>Renderer of a mesh.</summary>
    public class MeshRenderer : Renderer
    {
    }

    /// <summary>Holds the mesh that the MeshRenderer draws.</summary>
    public class MeshFilter : Component
    {
        /// <summary>The mesh, shared with others that use it.</summary>
        public Mesh sharedMesh { get; set; }
    }

    /// <summary>Switches between levels of detail of its children.</summary>
    public class LODGroup : Component
    {
        /// <summary>Whether it switches.</summary>
        public bool enabled { get; set; } = true;
    }
}

namespace UnityEngine.Rendering
{
    /// <summary>How a renderer casts shadows.</summary>
    public enum ShadowCastingMode
    {
        /// <summary>No shadows.</summary>
        Off = 0
    }
}
