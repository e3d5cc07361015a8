// Stand-in for the NGUI UI toolkit: layout and scrolling (UIGrid, UITable, the older UIDraggablePanel/UIDragPanelContents, UIStretch, UIAnchor, NGUIMath).
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Places its children on a grid of cellWidth x cellHeight cells, in child order (by name when sorted),
/// maxPerLine per row (Horizontal) or per column (Vertical), 0 = one line. Runs on Start and in the
/// frame's LateUpdate after repositionNow is set.
/// </summary>
public class UIGrid : MonoBehaviour
{
    public enum Arrangement { Horizontal, Vertical }

    public delegate void OnReposition();

    public Arrangement arrangement = Arrangement.Horizontal;
    public float cellWidth = 200f;
    public float cellHeight = 200f;
    public int maxPerLine;
    public bool hideInactive = true;
    public bool sorted;
    public bool repositionNow;
    public OnReposition onReposition;

    public List<Transform> GetChildList() => NGUITools.ChildList(transform, hideInactive, sorted);

    public void Reposition()
    {
        List<Transform> list = GetChildList();
        for (int i = 0; i < list.Count; i++)
        {
            int line = maxPerLine > 0 ? i / maxPerLine : 0;
            int pos = maxPerLine > 0 ? i % maxPerLine : i;
            Transform t = list[i];
            t.localPosition = arrangement == Arrangement.Horizontal
                ? new Vector3(pos * cellWidth, -line * cellHeight, t.localPosition.z)
                : new Vector3(line * cellWidth, -pos * cellHeight, t.localPosition.z);
        }
        repositionNow = false;
        onReposition?.Invoke();
    }

    void Start() => Reposition();

    void LateUpdate()
    {
        if (repositionNow) Reposition();
    }
}

/// <summary>
/// Stacks its children (their widget bounds) top-down, left to right in rows of `columns` (0 = one column),
/// with `padding` around each. Runs on Start and in LateUpdate after repositionNow is set.
/// </summary>
public class UITable : MonoBehaviour
{
    public delegate void OnReposition();

    public int columns;
    public Vector2 padding = Vector2.zero;
    public bool hideInactive = true;
    public bool sorted;
    public bool repositionNow;
    public OnReposition onReposition;

    /// <summary>The children laid out (active ones when hideInactive), in layout order.</summary>
    public List<Transform> children => NGUITools.ChildList(transform, hideInactive, sorted);

    /// <summary>The panel the table sits in.</summary>
    public UIPanel mPanel => NGUITools.FindInParents<UIPanel>(gameObject);

    public void Reposition()
    {
        List<Transform> list = children;
        int cols = columns > 0 ? columns : 1;
        float x = 0f, y = 0f, rowHeight = 0f;
        for (int i = 0; i < list.Count; i++)
        {
            if (i > 0 && i % cols == 0)
            {
                y -= rowHeight + padding.y * 2f;
                x = 0f;
                rowHeight = 0f;
            }
            Transform t = list[i];
            Vector3 size = NGUIMath.CalculateRelativeWidgetBounds(t, !hideInactive).size;
            t.localPosition = new Vector3(x + padding.x, y - padding.y, t.localPosition.z);
            x += size.x + padding.x * 2f;
            if (size.y > rowHeight) rowHeight = size.y;
        }
        repositionNow = false;
        onReposition?.Invoke();
    }

    /// <summary>Repositions the tables inside this one first, then this one.</summary>
    public void ForceReposition()
    {
        UITable[] tables = GetComponentsInChildren<UITable>();
        for (int i = tables.Length - 1; i >= 0; i--) tables[i].Reposition();
    }

    void Start() => Reposition();

    void LateUpdate()
    {
        if (repositionNow) Reposition();
    }
}

/// <summary>
/// The older scroll view. It holds the scroll position as drag amounts (0..1 on each axis) and mirrors
/// them to its scroll bars; contents are not moved (nothing is drawn).
/// </summary>
public class UIDraggablePanel : MonoBehaviour
{
    public UIScrollBar horizontalScrollBar;
    public UIScrollBar verticalScrollBar;

    /// <summary>Drag amount change per unit of mouse-wheel delta.</summary>
    public float scrollWheelFactor = 0.1f;

    Vector2 mDrag;
    UIPanel mPanel;

    /// <summary>The UIPanel on this object (added when missing).</summary>
    public UIPanel panel
    {
        get
        {
            if (mPanel == null) mPanel = GetComponent<UIPanel>() ?? gameObject.AddComponent<UIPanel>();
            return mPanel;
        }
    }

    public Vector2 dragAmount => mDrag;

    /// <summary>True when the content is taller than the panel's clip area.</summary>
    public bool shouldMoveVertically
    {
        get
        {
            float clip = panel.clipRange.w;
            return clip > 0f && NGUIMath.CalculateRelativeWidgetBounds(transform).size.y > clip;
        }
    }

    /// <summary>True when the content is wider than the panel's clip area.</summary>
    public bool shouldMoveHorizontally
    {
        get
        {
            float clip = panel.clipRange.z;
            return clip > 0f && NGUIMath.CalculateRelativeWidgetBounds(transform).size.x > clip;
        }
    }

    public void SetDragAmount(float x, float y, bool updateScrollbars)
    {
        mDrag = new Vector2(Mathf.Clamp01(x), Mathf.Clamp01(y));
        if (updateScrollbars) UpdateScrollbars(false);
    }

    /// <summary>Back to the top-left.</summary>
    public void ResetPosition() => SetDragAmount(0f, 0f, true);

    /// <summary>Mouse-wheel scroll: a positive delta moves towards the top.</summary>
    public void Scroll(float delta) => SetDragAmount(mDrag.x, mDrag.y - delta * scrollWheelFactor, true);

    /// <summary>Sets the vertical drag amount to where the element sits within the content (0 = top, 1 = bottom).</summary>
    public void ScrollToShowElement(Transform element)
    {
        if (element == null) return;
        Bounds b = NGUIMath.CalculateRelativeWidgetBounds(transform);
        float y = (element.position - transform.position).y;
        float span = b.size.y;
        SetDragAmount(mDrag.x, span > 0f ? (b.center.y + b.extents.y - y) / span : 0f, true);
    }

    /// <summary>Copies the drag amounts to the scroll bars (their onChange runs when a value changes).</summary>
    public void UpdateScrollbars(bool recalculateBounds)
    {
        if (horizontalScrollBar != null) horizontalScrollBar.value = mDrag.x;
        if (verticalScrollBar != null) verticalScrollBar.value = mDrag.y;
    }
}

/// <summary>The older companion of UIDraggablePanel on scrollable items: forwards mouse-wheel scrolling to it.</summary>
public class UIDragPanelContents : MonoBehaviour
{
    public UIDraggablePanel draggablePanel;

    void OnScroll(float delta)
    {
        if (draggablePanel == null) draggablePanel = NGUITools.FindInParents<UIDraggablePanel>(gameObject);
        if (draggablePanel != null) draggablePanel.Scroll(delta);
    }
}

/// <summary>Stretches a widget relative to the screen or a container (values held; nothing is laid out).</summary>
public class UIStretch : MonoBehaviour
{
    public Vector2 relativeSize = Vector2.one;

    public void UpdateStretch() { }
}

/// <summary>Anchors an object to a container (held only).</summary>
public class UIAnchor : MonoBehaviour
{
    public GameObject container;
}

public static class NGUIMath
{
    public static Bounds CalculateRelativeWidgetBounds(Transform trans) => CalculateRelativeWidgetBounds(trans, false);

    /// <summary>
    /// The box around every widget on and under trans (each widget centred on its position, width x height),
    /// relative to trans's position; all zero when there is none.
    /// </summary>
    public static Bounds CalculateRelativeWidgetBounds(Transform trans, bool considerInactive)
    {
        if (trans == null) return new Bounds(Vector3.zero, Vector3.zero);
        bool any = false;
        Vector3 min = Vector3.zero, max = Vector3.zero;
        foreach (UIWidget w in trans.GetComponentsInChildren<UIWidget>(considerInactive))
        {
            if (!considerInactive && !w.enabled) continue;
            Vector3 c = w.transform.position - trans.position;
            Vector3 half = new Vector3(w.width * 0.5f, w.height * 0.5f, 0f);
            Vector3 lo = c - half, hi = c + half;
            if (!any) { min = lo; max = hi; any = true; continue; }
            min = new Vector3(System.Math.Min(min.x, lo.x), System.Math.Min(min.y, lo.y), System.Math.Min(min.z, lo.z));
            max = new Vector3(System.Math.Max(max.x, hi.x), System.Math.Max(max.y, hi.y), System.Math.Max(max.z, hi.z));
        }
        return new Bounds((min + max) * 0.5f, max - min);
    }
}
