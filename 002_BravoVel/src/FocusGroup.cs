/*
 * Keeps an ordered list of UI widgets and tracks the focused one by index, stepping forwards or
 * backwards past null or inactive entries. Focus changes are signalled by sending "OnSelected"
 * with true or false to the widget's GameObject and by raising OnFocus. FocusedIndex of -1 means
 * nothing is focused; Refocus picks the first usable widget when the current one is unusable.
 * Unfocus and Refocus send selection messages only while the Steam controller manager reports an
 * active controller. FocusGroupController drives several of these groups through FocusNext,
 * FocusPrev, Refocus and Unfocus.
 */
using System.Collections.Generic;
using UnityEngine;

public class FocusGroup
{
    public delegate void OnFocusEvent(UIWidgetContainer button);
    public event OnFocusEvent OnFocus;

    /// <summary>
    /// -1 means no widget is focused; any value outside the list makes ActiveWidget return null.
    /// </summary>
    public int FocusedIndex = -1;
    public List<UIWidgetContainer> Widgets = new List<UIWidgetContainer>();

    /// <summary>
    /// FocusGroupController skips groups with this off when moving between groups.
    /// </summary>
    public bool IsActive = true;

    public EFocusGroupAxis GroupAxis;

    /// <summary>
    /// When false, stepping past either end clamps to the end widget instead of wrapping round.
    /// </summary>
    public bool CanWrap;

    public FocusGroup(EFocusGroupAxis axis, params UIWidgetContainer[] widgets)
    {
        GroupAxis = axis;

        Widgets.AddRange(widgets);
    }

    public UIWidgetContainer ActiveWidget
    {
        get
        {
            if (FocusedIndex >= 0 && FocusedIndex < Widgets.Count)
            {
                return Widgets[FocusedIndex];
            }
            return null;
        }
    }

    public void Unfocus()
    {
        // Only the selection message is sent; FocusedIndex is kept, so Refocus can restore the
        // same widget later.
        if (CSteamControllerManager.instance.controllerActive && ActiveWidget != null)
        {
            Select(ActiveWidget, false);
        }
    }

    public void AddWidget(UIWidgetContainer widget)
    {
        Widgets.Add(widget);
    }

    void Select(UIWidgetContainer button, bool selected)
    {
        // DontRequireReceiver lets widgets without an OnSelected handler be focused without an
        // error.
        button.gameObject.SendMessage("OnSelected", selected, SendMessageOptions.DontRequireReceiver);
    }

    public void FocusNext()
    {
        if (Widgets.Count > 0)
        {
            int oldIndex = FocusedIndex;
            bool didLoop = false;
            bool foundValidWidget = false;
            // With 3 widgets at index 2 and CanWrap false, the index goes to 3 and clamps back to
            // 2; if widget 2 is usable the index is unchanged and nothing is signalled. With
            // CanWrap true it moves on to 0.
            while (foundValidWidget == false)
            {
                FocusedIndex++;

                if (FocusedIndex >= Widgets.Count)
                {
                    // Running off the end a second time means no usable widget was found, so the
                    // old index is restored and no signals are sent; this is what ends the loop.
                    if (didLoop == true)
                    {
                        FocusedIndex = oldIndex;
                        return;
                    }

                    didLoop = true;

                    if(CanWrap)
                    {
                        FocusedIndex = 0;
                    }
                    else
                    {
                        FocusedIndex = Widgets.Count - 1;
                    }
                }

                if (Widgets[FocusedIndex] != null && Widgets[FocusedIndex].isActiveAndEnabled)
                {
                    foundValidWidget = true;
                }
            }

            // Signals go out only when the focus actually moved.
            if (oldIndex != FocusedIndex)
            {
                if (oldIndex >= 0 && oldIndex < Widgets.Count)
                {
                    if (Widgets[oldIndex] != null)
                    {
                        Select(Widgets[oldIndex], false);
                    }
                }
                // The new widget is selected after the old one is deselected, so no two widgets
                // show as selected at once.
                Select(ActiveWidget, true);

                if(OnFocus != null)
                {
                    OnFocus(ActiveWidget);
                }
            }
        }
    }

    /// <summary>
    /// Mirror of FocusNext going backwards.
    /// </summary>
    public void FocusPrev()
    {
        if (Widgets.Count > 0)
        {
            int oldIndex = FocusedIndex;
            bool didLoop = false;
            bool foundValidWidget = false;
            while (foundValidWidget == false)
            {
                FocusedIndex--;

                // Starting from -1 the first step goes below zero, so an unfocused group starts at
                // the last widget when wrapping, or at the first when not.
                if (FocusedIndex < 0)
                {
                    if (didLoop == true)
                    {
                        FocusedIndex = oldIndex;
                        return;
                    }

                    didLoop = true;

                    if(CanWrap)
                    {
                        FocusedIndex = Widgets.Count - 1;
                    }
                    else
                    {
                        FocusedIndex = 0;
                    }
                }

                if (Widgets[FocusedIndex] != null && Widgets[FocusedIndex].isActiveAndEnabled)
                {
                    foundValidWidget = true;
                }
            }

            if (oldIndex != FocusedIndex)
            {
                if (oldIndex >= 0 && oldIndex < Widgets.Count)
                {
                    if (Widgets[oldIndex] != null)
                    {
                        Select(Widgets[oldIndex], false);
                    }
                }
                Select(ActiveWidget, true);

                if (OnFocus != null)
                {
                    OnFocus(ActiveWidget);
                }
            }
        }
    }

    /// <summary>
    /// True when at least one non-null, active and enabled widget exists; NextGroup uses this to
    /// skip empty groups.
    /// </summary>
    public bool CanFocus()
    {
        for (int i = 0; i < Widgets.Count; ++i)
        {
            if (Widgets[i] != null && Widgets[i].isActiveAndEnabled)
            {
                return true;
            }
        }

        return false;
    }

    public void Refocus()
    {
        // A still-usable focused widget is kept; otherwise the first usable one is chosen, and if
        // none is usable FocusedIndex stays as it was.
        if (FocusedIndex == -1 || ActiveWidget == null || ActiveWidget.isActiveAndEnabled == false)
        {
            if(Widgets.Count > 0)
            {
                for(int i = 0; i < Widgets.Count; ++i)
                {
                    if(Widgets[i] != null && Widgets[i].isActiveAndEnabled)
                    {
                        FocusedIndex = i;
                        break;
                    }
                }
            }
        }

        // Unlike FocusNext, this selects and raises OnFocus even when the index did not change.
        if(ActiveWidget != null && CSteamControllerManager.instance.controllerActive)
        {
            Select(ActiveWidget, true);
            if (OnFocus != null)
            {
                OnFocus(ActiveWidget);
            }
        }
    }

    public void ClearFocus()
    {
        if (FocusedIndex != -1)
        {
            // Unfocus runs before the reset so the deselect message still reaches the previously
            // focused widget.
            Unfocus();
            FocusedIndex = -1;
        }
    }
}
