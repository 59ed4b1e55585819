// Stand-in of the Unity engine's Mesh and MeshFilter, written from the game's calls.
using System;

namespace UnityEngine
{
    /// <summary>Keeps its vertex data; like the engine, the arrays are copied in and out. Normals
    /// are not kept, so RecalculateNormals has nothing to do.</summary>
    public class Mesh : Object
    {
        Vector3[] vertexArray = new Vector3[0];
        Vector2[] uvArray = new Vector2[0];
        int[] triangleArray = new int[0];
        Color[] colorArray = new Color[0];

        public Vector3[] vertices { get => (Vector3[])vertexArray.Clone(); set => vertexArray = Copy(value); }
        public Vector2[] uv { get => (Vector2[])uvArray.Clone(); set => uvArray = Copy(value); }
        public int[] triangles { get => (int[])triangleArray.Clone(); set => triangleArray = Copy(value); }
        public Color[] colors { get => (Color[])colorArray.Clone(); set => colorArray = Copy(value); }

        static T[] Copy<T>(T[] value) => value == null ? new T[0] : (T[])value.Clone();

        /// <summary>Drops the vertex data and triangles.</summary>
        public void Clear()
        {
            vertexArray = new Vector3[0];
            uvArray = new Vector2[0];
            triangleArray = new int[0];
            colorArray = new Color[0];
        }

        public void MarkDynamic() { }

        public void RecalculateNormals() { }

        internal Mesh Duplicate() => new Mesh
        {
            name = name + " Instance",
            vertexArray = vertexArray, uvArray = uvArray, triangleArray = triangleArray, colorArray = colorArray
        };
    }

    public class MeshFilter : Component
    {
        Mesh shared;
        /// <summary>The instance `mesh` made or was given for this filter; a copy of the filter
        /// does not own it.</summary>
        [NonSerialized] Mesh owned;

        public Mesh sharedMesh
        {
            get => shared;
            set { shared = value; owned = null; }
        }

        /// <summary>The filter's own mesh: on first access a copy of the shared one (a new empty
        /// mesh when there is none), which then becomes the shared one too, like the engine.</summary>
        public Mesh mesh
        {
            get
            {
                if (owned == null || shared != owned)
                {
                    owned = shared == null ? new Mesh() : shared.Duplicate();
                    shared = owned;
                }
                return owned;
            }
            set { shared = owned = value; }
        }
    }
}
