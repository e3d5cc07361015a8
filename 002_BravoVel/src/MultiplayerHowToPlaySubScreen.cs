/*
 * Scrolls a long help page: list buttons jump to preset vertical positions, up/down buttons step
 * by a tenth, and the scrollbar can be dragged. All of these set mnTarget, and Update eases
 * mnCurrent towards it each frame and pushes it to the drag panel.
 */
using System.Collections.Generic;
using UnityEngine;

public class MultiplayerHowToPlaySubScreen : CMainSubScreen
{
    // ***** Member Variables *****

    public              List<UIButton>  buttons;
    /// <summary>
    /// Vertical drag amounts, matched by index to the entries in buttons.
    /// </summary>
    public              List<float>     locations;

    public              UIDraggablePanel    dragPanel;
    public              UIScrollBar         dragScroll;

    public              UIButton            buttonUp;
    public              UIButton            buttonDown;


    // ***** Other Member Variables *****

    private float               mnCurrent;
    private float               mnTarget;

    /// <summary>
    /// Set by GoTo with instant true; the jump to the target is applied only when the screen is
    /// next activated.
    /// </summary>
    private bool                isInstant;


    // ***** Unity Overrides *****

    public override void Initialise()
    {
        base.Initialise();

        // Add to our button lists
        FocusGroup focusGroup = new FocusGroup(EFocusGroupAxis.Vertical);
        for (int i = 0; i < buttons.Count; i++)
        {
            EventDelegate.Add(buttons[i].onClick, GoTo);

            // Add the buttons to our focus group
            focusGroup.AddWidget(buttons[i]);
        }

        dragScroll.onDragFinished = UpdateTargets;

        EventDelegate.Set(buttonUp.onClick, MoveUp);
        EventDelegate.Set(buttonDown.onClick, MoveDown);

        // Create our FocusGroup Controller
        FocusGroupController = new FocusGroupController(EFocusGroupAxis.Horizontal, new FocusGroup[] { focusGroup } );
    }

    public override void SetActive(bool b)
    {
        base.SetActive(b);

        if (b == true)
        {
            if (isInstant == true)
            {
                mnCurrent = mnTarget;
                dragPanel.SetDragAmount(0, mnCurrent, false);
            }

            isInstant = false;
        }
    }


    // ***** Other Functions *****

    private void GoTo()
    {
        // IndexOf gives -1 for a button not in the list, which GoTo's range check ignores.
        GoTo(buttons.IndexOf(UIButton.current));
    }

    public void GoTo(int index, bool instant = false)
    {
        if (index >= 0 && index < locations.Count)
        {
            mnTarget = locations[index];
            isInstant = instant;

            if (isInstant == false)
            {
                CSoundManager.instance.PlaySFX("helppage_swish");
            }
        }
    }

    void Update()
    {
        if (mnCurrent != mnTarget)
        {
            // Moves a fraction of the remaining distance each frame: at 60 fps the factor is 7/60,
            // so going from 0 to 1 the first frame reaches about 0.117.
            mnCurrent += (mnTarget - mnCurrent) * Time.deltaTime * 7;

            // Snaps once within 0.005 so the easing stops instead of approaching forever.
            if (Mathf.Abs(mnCurrent - mnTarget) < 0.005)
                mnCurrent = mnTarget;

            dragPanel.SetDragAmount(0, mnCurrent, false);
        }
    }

    void UpdateTargets()
    {
        // After a drag both values take the scrollbar position, so Update does not pull the page
        // back.
        mnTarget = mnCurrent = dragScroll.value;
    }

    void MoveUp()
    {
        // Steps from the current position, not the target, and clamps to 0..1; for example 0.05
        // goes to 0.
        mnTarget = Mathf.Clamp(mnCurrent - 0.1f, 0, 1);
    }

    void MoveDown()
    {
        mnTarget = Mathf.Clamp(mnCurrent + 0.1f, 0, 1);
    }
}
