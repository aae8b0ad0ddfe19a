// Stand-in for the Unity engine: renderers (materials, world bounds), LineRenderer, TextMesh and static batching; nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        Material[] m_materials = new Material[0];
        bool m_enabled = true;
        // The material instances this renderer made or was given through .material(s): .material hands them out uncopied.
        [NonSerialized] HashSet<Material> m_owned = new HashSet<Material>();

        public bool enabled { get => m_enabled; set => m_enabled = value; }

        public Material sharedMaterial
        {
            get => m_materials.Length > 0 ? m_materials[0] : null;
            set { if (m_materials.Length == 0) m_materials = new Material[1]; m_materials[0] = value; }
        }
        public Material[] sharedMaterials { get => (Material[])m_materials.Clone(); set => m_materials = (Material[])(value ?? new Material[0]).Clone(); }

        /// <summary>The renderer's own copy of its first material, made on first access as Unity does.</summary>
        public Material material
        {
            get => m_materials.Length > 0 ? Own(0) : null;
            set { sharedMaterial = value; if (value != null) m_owned.Add(value); }
        }
        public Material[] materials
        {
            get { for (int i = 0; i < m_materials.Length; i++) Own(i); return (Material[])m_materials.Clone(); }
            set { sharedMaterials = value; foreach (var m in m_materials) if (m != null) m_owned.Add(m); }
        }
        Material Own(int i)
        {
            Material m = m_materials[i];
            if (m == null || m_owned.Contains(m)) return m;
            var copy = new Material(m) { name = m.name + " (Instance)" };
            m_owned.Add(copy);
            return m_materials[i] = copy;
        }

        /// <summary>World-space box around what the renderer draws.</summary>
        public Bounds bounds => WorldBounds();
        internal virtual Bounds WorldBounds() => new Bounds(transform.position, Vector3.zero);

        internal static Bounds TransformBounds(Bounds b, Matrix4x4 m)
        {
            Vector3 e = b.extents;
            var ext = new Vector3(
                Mathf.Abs(m.m00) * e.x + Mathf.Abs(m.m01) * e.y + Mathf.Abs(m.m02) * e.z,
                Mathf.Abs(m.m10) * e.x + Mathf.Abs(m.m11) * e.y + Mathf.Abs(m.m12) * e.z,
                Mathf.Abs(m.m20) * e.x + Mathf.Abs(m.m21) * e.y + Mathf.Abs(m.m22) * e.z);
            return new Bounds(m.MultiplyPoint3x4(b.center), ext * 2f);
        }
    }

    public class MeshRenderer : Renderer
    {
        internal override Bounds WorldBounds()
        {
            Mesh m = GetComponent<MeshFilter>()?.sharedMesh;
            return m != null ? TransformBounds(m.bounds, transform.localToWorldMatrix) : base.WorldBounds();
        }
    }

    public sealed class LineRenderer : Renderer
    {
        Vector3[] m_positions = new Vector3[0];
        public bool useWorldSpace { get; set; } = true;
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public int positionCount { get => m_positions.Length; set => Array.Resize(ref m_positions, Math.Max(0, value)); }
        public void SetVertexCount(int count) => positionCount = count;
        public void SetWidth(float start, float end) { startWidth = start; endWidth = end; }
        public void SetColors(Color start, Color end) { startColor = start; endColor = end; }
        public Vector3 GetPosition(int index) => m_positions[index];
        public void SetPositions(Vector3[] positions) { for (int i = 0; i < positions.Length && i < m_positions.Length; i++) m_positions[i] = positions[i]; }

        internal override Bounds WorldBounds()
        {
            if (m_positions.Length == 0) return base.WorldBounds();
            Matrix4x4 toWorld = useWorldSpace ? Matrix4x4.identity : transform.localToWorldMatrix;
            var b = new Bounds(toWorld.MultiplyPoint3x4(m_positions[0]), Vector3.zero);
            foreach (var p in m_positions) b.Encapsulate(toWorld.MultiplyPoint3x4(p));
            b.Expand(Mathf.Max(startWidth, endWidth));
            return b;
        }
    }

    public sealed class TextMesh : Component
    {
        public string text { get; set; } = "";
        public Color color { get; set; } = Color.white;
    }

    /// <summary>
    /// Both overloads leave the objects as they are, unlike Unity, which merges the given objects'
    /// meshes into combined static-batch meshes.
    /// </summary>
    public static class StaticBatchingUtility
    {
        /// <summary>A static batch only speeds up drawing, and nothing is drawn here.</summary>
        public static void Combine(GameObject staticBatchRoot) { }
        public static void Combine(GameObject[] gos, GameObject staticBatchRoot) { }
    }
}
