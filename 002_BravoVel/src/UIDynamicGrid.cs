/*
 * Lays out the direct children that carry a UIPanel, UIDynamicWidget or nested UIDynamicGrid in a
 * row or column, sorted by object name, and spaces each by its own size plus padding. The grid
 * exposes its total width and height, so an enclosing grid can stack it like any other widget.
 * After each layout it refreshes the scrollbars of any parent UIDraggablePanel. In play mode the
 * layout reruns every LateUpdate; in the editor it reruns only when repositionNow is ticked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[ExecuteInEditMode]
[AddComponentMenu("NGUI/Interaction/Grid")]
public class UIDynamicGrid : UIWidgetContainer
{
	public enum Arrangement
	{
		Horizontal,
		Vertical
	}

	public Arrangement arrangement;

	public bool repositionNow;

	public int padding;

	public bool hideInactive = true;

	private List<MonoBehaviour> widgets = new List<MonoBehaviour>();

	private int _height;

	private int _width;

	private void Start()
	{
		GetChildWidgets();
	}

	/// <summary>
	/// Each child is registered once, by the first of UIPanel, UIDynamicWidget or UIDynamicGrid
	/// that it has; other children are not moved.
	/// </summary>
	private void GetChildWidgets()
	{
		widgets.Clear();
		for (int i = 0; i < base.transform.childCount; i++)
		{
			Transform child = base.transform.GetChild(i);
			UIPanel component = child.GetComponent<UIPanel>();
			if (component != null)
			{
				widgets.Add(component);
				continue;
			}
			UIDynamicWidget component2 = child.GetComponent<UIDynamicWidget>();
			if (component2 != null)
			{
				widgets.Add(component2);
				continue;
			}
			UIDynamicGrid component3 = child.GetComponent<UIDynamicGrid>();
			if (component3 != null)
			{
				widgets.Add(component3);
			}
		}
		widgets.Sort(SortByName);
	}

	private void LateUpdate()
	{
		if (!Application.isPlaying)
		{
			if (repositionNow)
			{
				GetChildWidgets();
				Reposition();
				repositionNow = false;
			}
		}
		else
		{
			GetChildWidgets();
			Reposition();
		}
	}

	public int height => _height;

	public int width => _width;

	public void Reposition()
	{
		int start = 0;
		int startDown = 0;
		_height = 0;
		_width = 0;
		for (int i = 0; i < widgets.Count; i++)
		{
			MonoBehaviour monoBehaviour = widgets[i];
			// Inactive children keep their position and take no space unless hideInactive is off.
			if (!(!NGUITools.GetActive(monoBehaviour.gameObject) && hideInactive))
			{
				Transform transform = monoBehaviour.transform;
				int val = 0;
				int val2 = 0;
				if (monoBehaviour is UIPanel)
				{
					UIPanel uIPanel = monoBehaviour as UIPanel;
					// A panel's size is its clip range width (z) and height (w).
					val = (int)uIPanel.clipRange.z;
					val2 = (int)uIPanel.clipRange.w;
				}
				else if (monoBehaviour is UIDynamicGrid)
				{
					UIDynamicGrid uIDynamicGrid = monoBehaviour as UIDynamicGrid;
					// A nested grid reports the size from its own most recent Reposition.
					val = uIDynamicGrid.width;
					val2 = uIDynamicGrid.height;
				}
				else if (monoBehaviour is UIDynamicWidget)
				{
					UIDynamicWidget uIDynamicWidget = monoBehaviour as UIDynamicWidget;
					val = uIDynamicWidget.width;
					val2 = uIDynamicWidget.height;
				}
				if (arrangement == Arrangement.Horizontal)
				{
					transform.localPosition = new Vector3(start, transform.localPosition.y, transform.localPosition.z);
					start += val + padding;
					_height = Mathf.Max(_height, val2);
					// Width includes the trailing padding: two 100-wide items with padding 10 sit
					// at x 0 and x 110, giving a width of 220.
					_width = Mathf.Max(_width, start);
				}
				else
				{
					transform.localPosition = new Vector3(transform.localPosition.x, -startDown, transform.localPosition.z);
					startDown += val2 + padding;
					_height = Mathf.Max(_height, startDown);
					_width = Mathf.Max(_width, val);
				}
			}
		}
		if (NGUITools.FindInParents<UIDraggablePanel>(base.gameObject) != null)
		{
			UIDraggablePanel uIDraggablePanel = NGUITools.FindInParents<UIDraggablePanel>(base.gameObject);
			uIDraggablePanel.UpdateScrollbars(true);
		}
	}

	public static int SortByName(MonoBehaviour a, MonoBehaviour b)
	{
		return string.Compare(a.name, b.name);
	}
}
