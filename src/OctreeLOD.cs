using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The target's hierarchy is an octree: a node with renderers is the coarse version of its child
/// nodes. Each frame a node is refined (its own renderers off, its children evaluated) while the
/// camera is nearer to it than the distance of its level; otherwise it shows its renderers and hides
/// everything below. Nodes without renderers are always refined; the first level with renderers
/// uses distance 0, the next distance 1 and so on. Distances are read when the component is
/// enabled.
/// </summary>
public class OctreeLOD : MonoBehaviour
{
    private class Node
    {
        public Renderer[] renderers;
        public Node[] children;
        public Vector3 center;
        public int level;
    }

    private GameObject m_target;
    private List<float> m_lodDistances = new List<float>();
    private float[] m_distances = new float[0];
    private Node m_root;

    public void setTarget(GameObject target) { m_target = target; }

    public void setLodDistances(List<float> distances) { m_lodDistances = new List<float>(distances); }

    private void OnEnable()
    {
        if (m_target == null) m_target = gameObject;
        m_distances = m_lodDistances.ToArray();
        m_root = build(m_target.transform, 0);
    }

    private static Node build(Transform t, int level)
    {
        var node = new Node { renderers = t.GetComponents<Renderer>(), level = level, center = boundsCenter(t) };
        int childLevel = node.renderers.Length > 0 ? level + 1 : level;
        node.children = new Node[t.childCount];
        for (int i = 0; i < t.childCount; i++) node.children[i] = build(t.GetChild(i), childLevel);
        return node;
    }

    /// <summary>Centre of the renderers' bounds under t, or its position without renderers.</summary>
    public static Vector3 boundsCenter(Transform t)
    {
        Renderer[] renderers = t.GetComponentsInChildren<Renderer>();
        if (renderers.Length == 0) return t.position;
        Bounds bounds = renderers[0].bounds;
        foreach (Renderer r in renderers) bounds.Encapsulate(r.bounds);
        return bounds.center;
    }

    private void Update()
    {
        Camera cam = Camera.main;
        if (cam != null && m_root != null) apply(m_root, cam.transform.position, true);
    }

    private void apply(Node node, Vector3 camPos, bool visible)
    {
        bool refine = visible && node.children.Length > 0 && (node.renderers.Length == 0
            || (node.level < m_distances.Length && Vector3.Distance(camPos, node.center) < m_distances[node.level]));
        foreach (Renderer r in node.renderers)
            if (r != null) r.enabled = visible && !refine;
        foreach (Node child in node.children) apply(child, camPos, refine);
    }
}
