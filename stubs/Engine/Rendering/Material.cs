// Stand-in of the Unity engine's Material: keeps its colour and the shader values set on it.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Shader settings of a renderer.</summary>
    public class Material : Object
    {
        private Dictionary<string, float> floats = new Dictionary<string, float>();
        private Dictionary<string, Color> colors = new Dictionary<string, Color>();

        /// <summary>A white material.</summary>
        public Material()
        {
        }

        /// <summary>A copy of source.</summary>
        public Material(Material source)
        {
            name = source.name;
            color = source.color;
            floats = new Dictionary<string, float>(source.floats);
            colors = new Dictionary<string, Color>(source.colors);
        }

        /// <summary>Main colour.</summary>
        public Color color { get; set; } = Color.white;

        /// <summary>Sets a float shader value.</summary>
        public void SetFloat(string name, float value) => floats[name] = value;

        /// <summary>Sets a colour shader value.</summary>
        public void SetColor(string name, Color value) => colors[name] = value;
    }
}
