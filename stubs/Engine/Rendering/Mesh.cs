// Stand-in of the Unity engine's Mesh and MeshTopology: keeps vertices, second UVs and indices.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>How indices make primitives.</summary>
    public enum MeshTopology
    {
        /// <summary>Three indices a triangle.</summary>
        Triangles = 0
    }

    /// <summary>Vertices and indices of a shape.</summary>
    public class Mesh : Object
    {
        private List<int[]> submeshes = new List<int[]>();

        /// <summary>Vertex positions (a copy each way).</summary>
        public Vector3[] vertices
        {
            get { return (Vector3[])verticesKept.Clone(); }
            set { verticesKept = (Vector3[])value.Clone(); }
        }

        private Vector3[] verticesKept = new Vector3[0];

        /// <summary>Second texture coordinates of the vertices.</summary>
        public Vector2[] uv2 { get; set; } = new Vector2[0];

        /// <summary>Indices of a submesh (a copy).</summary>
        public int[] GetIndices(int submesh) => (int[])submeshes[submesh].Clone();

        /// <summary>Sets the indices of a submesh.</summary>
        public void SetIndices(int[] indices, MeshTopology topology, int submesh)
        {
            while (submeshes.Count <= submesh)
            {
                submeshes.Add(new int[0]);
            }
            submeshes[submesh] = (int[])indices.Clone();
        }

        /// <summary>Recomputes the bounds from the vertices; the stand-in keeps no bounds.</summary>
        public void RecalculateBounds()
        {
        }
    }
}
