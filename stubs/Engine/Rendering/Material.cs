// Stand-in of the Unity engine's Material: keeps its colour; with no renderer, shader values are not kept.
namespace UnityEngine
{
    /// <summary>Shader settings of a renderer.</summary>
    public class Material : Object
    {
        /// <summary>A white material.</summary>
        public Material()
        {
        }

        /// <summary>A copy of source.</summary>
        public Material(Material source)
        {
            name = source.name;
            color = source.color;
        }

        /// <summary>Main colour.</summary>
        public Color color { get; set; } = Color.white;

        /// <summary>Sets a float shader value.</summary>
        public void SetFloat(string name, float value)
        {
        }

        /// <summary>Sets a colour shader value.</summary>
        public void SetColor(string name, Color value)
        {
        }
    }
}
