/*
 * Prepares a hierarchy for Unity static batching. tryStaticCombine keeps the hierarchy, combining
 * each mesh-holding parent once and marking the subtree static.
 * tryStaticCombineWithHierarchyModification moves every mesh object directly under the root and
 * combines them all with it.
 */
using System.Collections.Generic;
using UnityEngine;

public static class Batching
{
    public static void tryStaticCombine(Transform parent)
    {
        var transforms = parent.GetComponentsInChildren<Transform>();

        var combinables = new Dictionary<Transform, Transform>();

        foreach (Transform t in transforms)
        {
            // A parent is combined when one of its children is a MeshFilter leaf and the parent
            // itself has no MeshFilter; the dictionary only records parents already combined.
            if (t.parent != null && !combinables.ContainsKey(t.parent) && t.childCount == 0 && t.GetComponent<MeshFilter>() != null &&
                t.parent.GetComponent<MeshFilter>() == null)
            {
                StaticBatchingUtility.Combine(t.parent.gameObject);
                combinables.Add(t.parent, t.parent);
            }

            t.gameObject.isStatic = true;
        }

        parent.gameObject.isStatic = true;
    }

    public static void tryStaticCombineWithHierarchyModification(Transform parent)
    {
        var staticMeshFilters = parent.GetComponentsInChildren<MeshFilter>();
        var staticBatchGameObjects = new GameObject[staticMeshFilters.Length];

        int i = 0;
        foreach (MeshFilter meshFilter in staticMeshFilters)
        {
            // Setting transform.parent keeps world positions, so the flattened objects stay where
            // they were.
            meshFilter.transform.parent = parent;
            meshFilter.gameObject.isStatic = true;
            staticBatchGameObjects[i] = meshFilter.gameObject;
            i++;
        }

        parent.gameObject.isStatic = true;
        StaticBatchingUtility.Combine(staticBatchGameObjects, parent.gameObject);
    }
}
