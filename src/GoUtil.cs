using UnityEngine;

public static class GoUtil
{
    /// <summary>
    /// The children as they are now, so the caller may reparent or destroy them while iterating.
    /// </summary>
    public static Transform[] GetChildren(Transform parent)
    {
        var children = new Transform[parent.childCount];
        for (int i = 0; i < children.Length; i++) children[i] = parent.GetChild(i);
        return children;
    }

    /// <summary>
    /// Puts a copy of prefab named newName where old is (same parent, sibling index and position;
    /// the prefab keeps its own rotation and scale) and destroys old at the end of the frame, so
    /// old can still be read until then.
    /// </summary>
    public static GameObject ReplaceGameObject(Transform old, GameObject prefab, string newName)
    {
        GameObject obj = Object.Instantiate(prefab, old.parent, false);
        obj.name = newName;
        Transform t = obj.transform;
        t.position = old.position;
        t.SetSiblingIndex(old.GetSiblingIndex());
        Object.Destroy(old.gameObject);
        return obj;
    }
}
