using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

/// <summary>
/// Finds GameObjects by a regular expression on their names.
/// </summary>
public static class Finder
{
    /// <summary>
    /// The shallowest active GameObject of the loaded scenes whose name matches, or null.
    /// </summary>
    public static GameObject MatchFirst(string regex)
    {
        var queue = new Queue<Transform>(roots());
        while (queue.Count > 0)
        {
            Transform t = queue.Dequeue();
            if (!t.gameObject.activeInHierarchy) continue;
            if (Regex.IsMatch(t.name, regex)) return t.gameObject;
            for (int i = 0; i < t.childCount; i++) queue.Enqueue(t.GetChild(i));
        }
        return null;
    }

    /// <summary>
    /// Adds every transform under parent (itself included, inactive ones too) whose name matches,
    /// in hierarchy order.
    /// </summary>
    public static void MatchAll(string regex, ref List<Transform> result, Transform parent)
    {
        if (result == null) result = new List<Transform>();
        collect(parent, new Regex(regex), result);
    }

    static void collect(Transform t, Regex regex, List<Transform> result)
    {
        if (regex.IsMatch(t.name)) result.Add(t);
        for (int i = 0; i < t.childCount; i++) collect(t.GetChild(i), regex, result);
    }

    static List<Transform> roots()
    {
        var list = new List<Transform>();
        foreach (Transform t in Object.FindObjectsOfType<Transform>())
            if (t.parent == null) list.Add(t);
        return list;
    }
}
