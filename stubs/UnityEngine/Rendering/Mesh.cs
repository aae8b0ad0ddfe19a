// Stand-in for the Unity engine: Mesh (vertex data, sub-meshes, bounds, combining) and MeshFilter.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum MeshTopology { Triangles = 0, Quads = 2, Lines = 3, LineStrip = 4, Points = 5 }

    public struct CombineInstance
    {
        public Mesh mesh { get; set; }
        public int subMeshIndex { get; set; }
        public Matrix4x4 transform { get; set; }
    }

    public sealed class Mesh : Object
    {
        Vector3[] m_vertices = new Vector3[0], m_normals = new Vector3[0];
        Vector4[] m_tangents = new Vector4[0];
        Vector2[] m_uv = new Vector2[0];
        int[][] m_indices = { new int[0] };
        MeshTopology[] m_topology = { MeshTopology.Triangles };
        Bounds m_bounds;

        public Mesh() { }

        public Vector3[] vertices { get => (Vector3[])m_vertices.Clone(); set => m_vertices = (Vector3[])(value ?? new Vector3[0]).Clone(); }
        public Vector3[] normals { get => (Vector3[])m_normals.Clone(); set => m_normals = Checked(value); }
        public Vector4[] tangents { get => (Vector4[])m_tangents.Clone(); set => m_tangents = Checked(value); }
        public Vector2[] uv { get => (Vector2[])m_uv.Clone(); set => m_uv = Checked(value); }
        public int vertexCount => m_vertices.Length;
        public int subMeshCount { get => m_indices.Length; set { Array.Resize(ref m_indices, Math.Max(1, value)); Array.Resize(ref m_topology, m_indices.Length); for (int i = 0; i < m_indices.Length; i++) m_indices[i] ??= new int[0]; } }
        public Bounds bounds { get => m_bounds; set => m_bounds = value; }

        // A per-vertex array must match the vertex count (Unity refuses it otherwise and logs an error).
        T[] Checked<T>(T[] value)
        {
            value ??= new T[0];
            if (value.Length != 0 && value.Length != m_vertices.Length) { Debug.LogError("Mesh.set: The supplied array needs to be the same size as the Mesh.vertices array."); return new T[0]; }
            return (T[])value.Clone();
        }

        /// <summary>The triangle indices of every triangle sub-mesh; setting them makes one sub-mesh.</summary>
        public int[] triangles
        {
            get
            {
                var all = new List<int>();
                for (int i = 0; i < m_indices.Length; i++) if (m_topology[i] == MeshTopology.Triangles) all.AddRange(m_indices[i]);
                return all.ToArray();
            }
            set
            {
                m_indices = new int[1][]; m_topology = new[] { MeshTopology.Triangles };
                SetIndices(value, MeshTopology.Triangles, 0);
            }
        }
        public MeshTopology GetTopology(int submesh) => m_topology[submesh];
        public void SetIndices(int[] indices, MeshTopology topology, int submesh) => SetIndices(indices, topology, submesh, true);
        public void SetIndices(int[] indices, MeshTopology topology, int submesh, bool calculateBounds)
        {
            indices ??= new int[0];
            foreach (int i in indices)
                if (i < 0 || i >= m_vertices.Length) throw new UnityException("Mesh.SetIndices: some indices are referencing out of bounds vertices. IndexCount: " + indices.Length + ", VertexCount: " + m_vertices.Length);
            if (topology == MeshTopology.Triangles && indices.Length % 3 != 0) throw new UnityException("Mesh.SetIndices: the number of indices must be a multiple of 3 for triangles.");
            if (submesh >= subMeshCount) subMeshCount = submesh + 1;
            m_indices[submesh] = (int[])indices.Clone();
            m_topology[submesh] = topology;
            if (calculateBounds) RecalculateBounds();
        }

        public void Clear() => Clear(true);
        /// <summary>
        /// keepVertexLayout is ignored here; in Unity it only decides whether the vertex attribute
        /// layout survives, and the vertex and index data are cleared either way.
        /// </summary>
        public void Clear(bool keepVertexLayout)
        {
            m_vertices = new Vector3[0]; m_normals = new Vector3[0]; m_tangents = new Vector4[0]; m_uv = new Vector2[0];
            m_indices = new[] { new int[0] }; m_topology = new[] { MeshTopology.Triangles };
            m_bounds = default;
        }

        public void RecalculateBounds()
        {
            if (m_vertices.Length == 0) { m_bounds = default; return; }
            Vector3 min = m_vertices[0], max = m_vertices[0];
            foreach (var v in m_vertices) { min = Vector3.Min(min, v); max = Vector3.Max(max, v); }
            m_bounds = new Bounds((min + max) * 0.5f, max - min);
        }

        /// <summary>Appends the meshes, each moved by its matrix, as one sub-mesh (or one sub-mesh each).</summary>
        public void CombineMeshes(CombineInstance[] combine) => CombineMeshes(combine, true, true);
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes, bool useMatrices = true)
        {
            var verts = new List<Vector3>(); var norms = new List<Vector3>(); var tans = new List<Vector4>(); var uvs = new List<Vector2>();
            var subs = new List<int[]>(); var merged = new List<int>();
            bool hasN = false, hasT = false, hasUv = false;
            foreach (var ci in combine) if (ci.mesh != null) { hasN |= ci.mesh.m_normals.Length > 0; hasT |= ci.mesh.m_tangents.Length > 0; hasUv |= ci.mesh.m_uv.Length > 0; }
            foreach (var ci in combine)
            {
                Mesh m = ci.mesh;
                if (m == null) continue;
                Matrix4x4 mat = useMatrices ? ci.transform : Matrix4x4.identity, normalMat = mat.inverse;
                int offset = verts.Count;
                for (int i = 0; i < m.m_vertices.Length; i++)
                {
                    verts.Add(mat.MultiplyPoint3x4(m.m_vertices[i]));
                    if (hasN)
                    {
                        Vector3 n = i < m.m_normals.Length ? m.m_normals[i] : Vector3.zero;
                        norms.Add(new Vector3(normalMat.m00 * n.x + normalMat.m10 * n.y + normalMat.m20 * n.z, normalMat.m01 * n.x + normalMat.m11 * n.y + normalMat.m21 * n.z, normalMat.m02 * n.x + normalMat.m12 * n.y + normalMat.m22 * n.z).normalized);
                    }
                    if (hasT) { Vector4 t = i < m.m_tangents.Length ? m.m_tangents[i] : Vector4.zero; Vector3 d = mat.MultiplyVector(t).normalized; tans.Add(new Vector4(d.x, d.y, d.z, t.w)); }
                    if (hasUv) uvs.Add(i < m.m_uv.Length ? m.m_uv[i] : Vector2.zero);
                }
                int[] idx = m.m_indices[Mathf.Clamp(ci.subMeshIndex, 0, m.m_indices.Length - 1)];
                var shifted = Array.ConvertAll(idx, x => x + offset);
                if (mergeSubMeshes) merged.AddRange(shifted); else subs.Add(shifted);
            }
            Clear();
            m_vertices = verts.ToArray(); m_normals = norms.ToArray(); m_tangents = tans.ToArray(); m_uv = uvs.ToArray();
            if (mergeSubMeshes) subs.Add(merged.ToArray());
            m_indices = subs.Count > 0 ? subs.ToArray() : new[] { new int[0] };
            m_topology = new MeshTopology[m_indices.Length];
            RecalculateBounds();
        }

    }

    public sealed class MeshFilter : Component
    {
        Mesh m_mesh;
        [NonSerialized] bool m_ownsMesh;

        public Mesh sharedMesh { get => m_mesh; set { m_mesh = value; m_ownsMesh = false; } }
        /// <summary>The filter's own copy of the mesh, made on first access as Unity does.</summary>
        public Mesh mesh
        {
            get
            {
                if (m_mesh == null) { m_mesh = new Mesh(); m_ownsMesh = true; }
                else if (!m_ownsMesh) { var copy = Instantiate(m_mesh); copy.name = m_mesh.name + " Instance"; m_mesh = copy; m_ownsMesh = true; }
                return m_mesh;
            }
            set { m_mesh = value; m_ownsMesh = true; }
        }
    }
}
