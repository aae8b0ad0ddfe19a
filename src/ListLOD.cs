using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The target's children are LOD levels in order; child i has the distance at index i. Each frame
/// the child with the smallest distance still above the camera's distance is shown, the other
/// children with a distance are hidden, and beyond every distance none is shown. Distances are
/// read when the component is enabled.
/// </summary>
public class ListLOD : MonoBehaviour
{
    private GameObject m_target;
    private List<float> m_lodDistances = new List<float>();
    private GameObject[] m_levels = new GameObject[0];
    private float[] m_distances = new float[0];
    private Vector3 m_center;
    private int m_shownLevel;

    public void setTarget(GameObject target) { m_target = target; }

    public void setLodDistances(List<float> distances) { m_lodDistances = new List<float>(distances); }

    private void OnEnable()
    {
        if (m_target == null) m_target = gameObject;
        Transform t = m_target.transform;
        m_levels = new GameObject[Mathf.Min(t.childCount, m_lodDistances.Count)];
        for (int i = 0; i < m_levels.Length; i++) m_levels[i] = t.GetChild(i).gameObject;
        m_distances = m_lodDistances.ToArray();
        m_center = OctreeLOD.boundsCenter(t);
        m_shownLevel = -2;
    }

    private void Update()
    {
        Camera cam = Camera.main;
        if (cam == null) return;
        float distance = Vector3.Distance(cam.transform.position, m_center);
        int level = -1;
        for (int i = 0; i < m_levels.Length; i++)
            if (distance < m_distances[i] && (level < 0 || m_distances[i] < m_distances[level])) level = i;
        if (level == m_shownLevel) return;
        m_shownLevel = level;
        for (int i = 0; i < m_levels.Length; i++)
            if (m_levels[i] != null) m_levels[i].SetActive(i == level);
    }
}
