/*
 * Arranges several FocusGroups along one axis and turns directional input into either switching
 * groups or moving within the active group. Directions along the container axis change groups;
 * directions across it call the active group's FocusNext or FocusPrev. An optional OnNavigate
 * handler sees each direction first and can consume it. FocusedIndex selects the active group,
 * with -1 meaning none. Changing groups unfocuses the old group and refocuses the new one, whose
 * own widget index is kept, so returning to a group restores its last widget.
 */
using System.Collections.Generic;
using UnityEngine;

public enum EFocusGroupAxis
{
    Vertical,
    Horizontal,
}

public enum EFocusGroupDirection
{
    Up,
    Right,
    Down,
    Left
}

public class FocusGroupController
{
    /// <summary>
    /// Returning true marks the direction as handled and skips the default handling.
    /// </summary>
    public delegate bool OverrideNavigation(EFocusGroupDirection dir);
    public event OverrideNavigation OnNavigate;

    public int FocusedIndex = -1;
    public List<FocusGroup> FocusGroups = new List<FocusGroup>();

    public EFocusGroupAxis ContainerAxis;
    /// <summary>
    /// When true, directions along the container axis do nothing instead of changing groups.
    /// </summary>
    public bool PreventGroupTransition;

    public FocusGroupController(EFocusGroupAxis axis, params FocusGroup[] focusGroups)
    {
        ContainerAxis = axis;
        FocusGroups.AddRange(focusGroups);
    }

    public UIWidgetContainer ActiveWidget
    {
        get
        {
            return ActiveGroup?.ActiveWidget;
        }
    }

    public FocusGroup ActiveGroup
    {
        get
        {
            if (FocusedIndex >= 0 && FocusedIndex < FocusGroups.Count)
            {
                return FocusGroups[FocusedIndex];
            }
            return null;
        }
    }

    public  void ProcessNavInput(EFocusGroupDirection dir)
    {
        // Give our statemachine custom navigation before delegating to our groups
        if(OnNavigate != null)
        {
            // With several subscribers, only the last handler's return value decides, as with any
            // multicast delegate.
            if(OnNavigate(dir))
            {
                return;
            }
        }

        if(FocusGroups.Count > 0)
        {
            // Vertical container: Up and Down change group, Left and Right move inside the group.
            // Horizontal container: Left and Right change group, Up and Down move inside it.
            switch(dir)
            {
                case EFocusGroupDirection.Up:
                    {
                        if (ContainerAxis == EFocusGroupAxis.Horizontal)
                        {
                            ActiveGroup?.FocusPrev();
                        }
                        else if(ContainerAxis == EFocusGroupAxis.Vertical)
                        {
                            if (!PreventGroupTransition)
                                PrevGroup();
                        }
                    }
                    break;
                case EFocusGroupDirection.Right:
                    {
                        if (ContainerAxis == EFocusGroupAxis.Horizontal)
                        {
                            if (!PreventGroupTransition)
                                NextGroup();
                        }
                        else if (ContainerAxis == EFocusGroupAxis.Vertical)
                        {
                            ActiveGroup?.FocusNext();
                        }
                    }
                    break;
                case EFocusGroupDirection.Down:
                    {
                        if (ContainerAxis == EFocusGroupAxis.Horizontal)
                        {
                            ActiveGroup?.FocusNext();
                        }
                        else if (ContainerAxis == EFocusGroupAxis.Vertical)
                        {
                            if (!PreventGroupTransition)
                                NextGroup();
                        }
                    }
                    break;
                case EFocusGroupDirection.Left:
                    {
                        if (ContainerAxis == EFocusGroupAxis.Horizontal)
                        {
                            if (!PreventGroupTransition)
                                PrevGroup();
                        }
                        else if (ContainerAxis == EFocusGroupAxis.Vertical)
                        {
                            ActiveGroup?.FocusPrev();
                        }
                    }
                    break;
            }
        }
    }

    public void PrevGroup()
    {
        if (FocusGroups.Count > 0)
        {
            int oldIndex = FocusedIndex;
            bool didLoop = false;

            bool foundValidWidget = false;
            while (foundValidWidget == false)
            {
                FocusedIndex--;

                if (FocusedIndex < 0)
                {
                    // Clamps at the first group rather than wrapping; reaching the start a second
                    // time restores the old index and gives up.
                    FocusedIndex = 0;

                    if (didLoop == true)
                    {
                        FocusedIndex = oldIndex;
                        return;
                    }

                    didLoop = true;
                }

                // Only IsActive is checked here, whereas NextGroup also needs the group to have a
                // usable widget.
                if (FocusGroups[FocusedIndex].IsActive)
                {
                    foundValidWidget = true;
                }
            }

            if (oldIndex != FocusedIndex)
            {
                // -1 means no group was focused, so there is nothing to unfocus.
                if (oldIndex != -1)
                {
                    FocusGroups[oldIndex].Unfocus();
                }

                // The loop leaves FocusedIndex in range, so ActiveGroup is not null here.
                ActiveGroup.Refocus();
            }
        }
    }

    public void NextGroup()
    {
        if (FocusGroups.Count > 0)
        {
            int oldIndex = FocusedIndex;
            bool didLoop = false;

            bool foundValidWidget = false;
            while (foundValidWidget == false)
            {
                FocusedIndex++;

                if (FocusedIndex >= FocusGroups.Count)
                {
                    if (didLoop == true)
                    {
                        FocusedIndex = oldIndex;
                        return;
                    }

                    didLoop = true;

                    // Clamps at the last group; example with 3 groups at index 2: the index goes
                    // to 3, returns to 2, and if group 2 qualifies nothing changes.
                    FocusedIndex = FocusGroups.Count - 1;
                }

                // A group counts only if it is active and has at least one usable widget.
                if (FocusGroups[FocusedIndex].IsActive && FocusGroups[FocusedIndex].CanFocus())
                {
                    foundValidWidget = true;
                }
            }

            if (oldIndex != FocusedIndex)
            {
                if (oldIndex != -1)
                {
                    FocusGroups[oldIndex].Unfocus();
                }

                ActiveGroup.Refocus();
            }
        }
    }

    public void ProcessSubmit()
    {
        if (ActiveWidget != null)
        {
            // Sends OnClick to the widget's GameObject; widgets without a handler are ignored.
            ActiveWidget.SendMessage("OnClick",SendMessageOptions.DontRequireReceiver);
        }
    }

    public void Refocus()
    {
        if (FocusedIndex == -1 && FocusGroups.Count > 0)
        {
            // The first call picks group 0 even if that group is inactive.
            FocusedIndex = 0;
        }

        if (ActiveGroup != null)
        {
            ActiveGroup.Refocus();
        }
    }

    public void Unfocus()
    {
        ActiveGroup?.Unfocus();
    }

    public void ClearFocus()
    {
        if (FocusedIndex != -1)
        {
            // The group's own widget index is cleared too, so a later Refocus starts from its
            // first usable widget.
            ActiveGroup?.ClearFocus();

            FocusedIndex = -1;
        }
    }

    public void ForceFocus(FocusGroup group, bool reset = false)
    {
        // Does nothing if the group is already active, even when reset is true.
        if (ActiveGroup != group)
        {
            // The old group is unfocused before the index changes, so it still gets its deselect
            // message.
            Unfocus();

            var index = FocusGroups.IndexOf(group);

            // A group not in the list is logged and FocusedIndex is left unchanged.
            if(index < 0)
            {
                Debug.LogError("Tried to focus a group that isn't in this controller!");
                return;
            }

            FocusedIndex = index; 
            if(reset)
            {
                // Clearing first makes Refocus pick the group's first usable widget instead of the
                // remembered one.
                ActiveGroup.ClearFocus();
            }

            ActiveGroup.Refocus();
        }
    }
}
