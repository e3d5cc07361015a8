/*
 * Finds a descendant Transform by exact name through a depth-first search, then returns the first
 * T on it or below it; either miss logs an error and returns null.
 */
using UnityEngine;

public static class ComponentSearch
{
	public static T GetFirstComp<T>(GameObject go, string goName) where T : Component
	{
		Transform transform = RecursiveFind(go.transform, goName);
		if (!transform)
		{
			Debug.LogError("*** couldn't find: transform " + goName + " from " + go);
			return null;
		}
		// Includes inactive objects; the found transform itself is checked before its children.
		Component[] componentsInChildren = transform.GetComponentsInChildren(typeof(T), includeInactive: true);
		if (componentsInChildren.Length == 0)
		{
			Debug.LogError("*** couldn't find: " + typeof(T).ToString() + " on " + goName + " from " + go);
			return null;
		}
		return (T)componentsInChildren[0];
	}

	/// <summary>
	/// Checks start before its children, and earlier children before later ones.
	/// </summary>
	public static Transform RecursiveFind(Transform start, string name)
	{
		Transform transform = null;
		if (start.name == name)
		{
			return start;
		}
		if (start.childCount > 0)
		{
			for (int i = 0; i < start.childCount; i++)
			{
				transform = RecursiveFind(start.GetChild(i), name);
				if (transform != null)
				{
					break;
				}
			}
		}
		return transform;
	}
}
