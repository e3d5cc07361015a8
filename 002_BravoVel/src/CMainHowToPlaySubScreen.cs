/*
 * Scrolls a help page. Each topic button maps, by list index, to a vertical scroll position in
 * locations, so the two lists must line up. Update eases the panel's drag amount toward the target
 * every frame. The up and down buttons move the target 0.1 from the current position. Finishing a
 * scrollbar drag sets both current and target to the bar's value, so the easing does not pull the
 * panel back. A GoTo with instant set jumps straight there the next time the screen is activated.
 */
using UnityEngine;
using System.Collections.Generic;

public class CMainHowToPlaySubScreen : CMainSubScreen 
{
	public List<UIButton> buttons;
	public List<float> locations;
	public UIDraggablePanel dragPanel;
    public UIScrollBar dragScroll;
	public UIButton buttonUp;
	public UIButton buttonDown;

	private float mnCurrent = 0.0f;
	private float mnTarget = 0.0f;
    private bool isInstant = false;

	public override void Initialise ()
	{
		base.Initialise ();

        FocusGroup buttonsgroup = new FocusGroup(EFocusGroupAxis.Vertical);

		for (int i = 0; i < buttons.Count; ++i)
		{
            EventDelegate.Add(buttons[i].onClick, GoTo);
            buttonsgroup.AddWidget(buttons[i]);
		}

        dragScroll.onDragFinished = UpdateTargets;
		EventDelegate.Set(buttonUp.onClick, MoveUp);
		EventDelegate.Set(buttonDown.onClick, MoveDown);

        this.FocusGroupController = new FocusGroupController(EFocusGroupAxis.Horizontal, new[] { buttonsgroup });
    }

	public override void SetActive (bool b)
	{
        Accessibility.AccessibilityMgr.OnScreenSetActive(this, b);

        base.SetActive (b);

        if (b)
        {
            if (isInstant)
            {
                mnCurrent = mnTarget;
                dragPanel.SetDragAmount(0.0f, mnCurrent, false);
            }
            isInstant = false;
        }
	}

    void GoTo()
    {
        // UIButton.current is the button that fired the click; IndexOf gives -1 for any other
        // object, and GoTo ignores that index.
        GoTo(buttons.IndexOf(UIButton.current));
    }

	public void GoTo(int index, bool instant = false)
	{
		if (index >= 0 && index < locations.Count)
        {
            mnTarget = locations[index];
            isInstant = instant;

            if (!isInstant)
            {
                CSoundManager.instance.PlaySFX("helppage_swish", false, 1f);
            }
        }
	}

    void Update()
    {
        if (mnCurrent != mnTarget)
        {
            // Each frame closes deltaTime*7 of the gap, about 11.7% at 60 fps. Within 0.005 of the
            // target it snaps, so the panel stops being updated.
            mnCurrent += (mnTarget - mnCurrent) * Time.deltaTime * 7.0f;
            if (Mathf.Abs(mnCurrent - mnTarget) < 0.005)
            {
                mnCurrent = mnTarget;
            }
            dragPanel.SetDragAmount(0.0f, mnCurrent, false);
        }
    }

    void UpdateTargets()
    {
        mnCurrent = mnTarget = dragScroll.value;
    }

	void MoveUp()
	{
		mnTarget = Mathf.Clamp(mnCurrent - 0.1f, 0.0f, 1.0f);
	}

	void MoveDown()
	{
		mnTarget = Mathf.Clamp(mnCurrent + 0.1f, 0.0f, 1.0f);
	}
}
