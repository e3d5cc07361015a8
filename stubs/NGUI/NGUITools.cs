// Stand-in for the NGUI UI toolkit: NGUITools, helpers to activate, add, find and destroy UI objects.
using System.Collections.Generic;
using UnityEngine;

public static class NGUITools
{
    public static void SetActive(GameObject go, bool state)
    {
        if (go != null) go.SetActive(state);
    }

    /// <summary>Whether the object is active in the hierarchy.</summary>
    public static bool GetActive(GameObject go) => go != null && go.activeInHierarchy;

    /// <summary>Whether the behaviour is enabled and its object active in the hierarchy.</summary>
    public static bool GetActive(Behaviour mb) => mb != null && mb.enabled && mb.gameObject.activeInHierarchy;

    /// <summary>A new empty child of parent.</summary>
    public static GameObject AddChild(GameObject parent)
    {
        var go = new GameObject("GameObject");
        Attach(parent, go);
        return go;
    }

    /// <summary>A copy of prefab made a child of parent, at local position zero and scale one.</summary>
    public static GameObject AddChild(GameObject parent, GameObject prefab)
    {
        var go = (GameObject)UnityEngine.Object.Instantiate(prefab);
        Attach(parent, go);
        return go;
    }

    static void Attach(GameObject parent, GameObject go)
    {
        if (parent != null) go.transform.SetParent(parent.transform, false);
        go.transform.localPosition = Vector3.zero;
        go.transform.localScale = Vector3.one;
    }

    /// <summary>The nearest T on this object or one of its parents, or null.</summary>
    public static T FindInParents<T>(GameObject go) where T : Component
    {
        if (go == null) return null;
        for (Transform t = go.transform; t != null; t = t.parent)
        {
            T comp = t.GetComponent<T>();
            if (comp != null) return comp;
        }
        return null;
    }

    public static T FindInParents<T>(Transform trans) where T : Component => trans == null ? null : FindInParents<T>(trans.gameObject);

    /// <summary>Destroys the object at the end of the frame; a GameObject leaves its parent at once (so grids and tables skip it).</summary>
    public static void Destroy(UnityEngine.Object obj)
    {
        if (obj == null) return;
        if (obj is GameObject go) go.transform.SetParent(null);
        UnityEngine.Object.Destroy(obj);
    }

    // The children a grid or table lays out: active ones only when hideInactive, by name when sorted.
    internal static List<Transform> ChildList(Transform parent, bool hideInactive, bool sorted)
    {
        var list = new List<Transform>();
        for (int i = 0; i < parent.childCount; i++)
        {
            Transform t = parent.GetChild(i);
            if (!hideInactive || t.gameObject.activeSelf) list.Add(t);
        }
        if (sorted) list.Sort((a, b) => string.CompareOrdinal(a.name, b.name));
        return list;
    }
}
