/*
 * Gives NGUI tables and grids a ForceRefresh that repositions them over two frames from a
 * coroutine hosted on a hidden shared GameObject, so callers need no MonoBehaviour of their own.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public static class NGUIExtensions
{
	public class ExtensionCoroutine : MonoBehaviour
	{
		private static GameObject coroutineGameObject;

		private static ExtensionCoroutine coroutineController;

		private bool isEnabled;

		/// <summary>
		/// Creates the hidden host and its component once, and recreates either one if it has been
		/// destroyed.
		/// </summary>
		public static void Start(IEnumerator routine)
		{
			if (coroutineGameObject == null)
			{
				coroutineGameObject = new GameObject("Extension Coroutine");
				coroutineGameObject.hideFlags = HideFlags.HideInHierarchy;
			}
			if (coroutineController == null)
			{
				coroutineController = coroutineGameObject.AddComponent<ExtensionCoroutine>();
			}
			coroutineController.StartCoroutine(routine);
		}
	}

	public static void ForceRefresh(this UITable table, Action callback = null)
	{
		ExtensionCoroutine.Start(RefreshCo(table, null, callback));
	}

	public static void ForceRefresh(this UIGrid grid, Action callback = null)
	{
		ExtensionCoroutine.Start(RefreshCo(null, grid, callback));
	}

	/// <summary>
	/// Repositions and invokes callback once in the current frame and again in the next, so
	/// callback runs twice.
	/// </summary>
	private static IEnumerator RefreshCo(UITable table = null, UIGrid grid = null, Action callback = null)
	{
		int ticks = 2;
		int i = 0;
		while (i < ticks)
		{
			if (table != null)
			{
				table.Reposition();
			}
			if (grid != null)
			{
				grid.Reposition();
			}
			callback?.Invoke();
			yield return null;
			int num = i;
			i = num + 1;
		}
	}
}
