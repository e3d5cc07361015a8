/*
 * Lets the player pick one of the loadouts generated for the outbreak mission whose seed the setup
 * screen holds. Each time the screen is shown, SetActive regenerates that mission's loadouts and
 * fills a pool of loadout buttons, reusing earlier instances and hiding spare ones. Clicking a
 * button records its index and calls the setup screen's OnClickNext. ChooseOption copies the
 * recorded index to the screen's outbreakLoadout and returns false while no index has been picked.
 */
using System.Collections.Generic;
using UnityEngine;

public class CGSOutbreakLoadoutSubScreen : IGameSetupSubScreen
{
    /// <summary>
    /// -1 means no loadout picked yet; ChooseOption only accepts values of 0 or more.
    /// </summary>
    [SerializeField]
    private int selectedLoadout = -1;

    public LoadoutButton loadoutButtonPrefab;
    public UITable loadoutButtonContainer;

    private CGSScreen gameSetupScreen;
    private FocusGroup buttonFocusGroup;

    private List<LoadoutButton> buttons = new List<LoadoutButton>();


    public override void Initialise()
	{
		base.Initialise();

        gameSetupScreen = gameScreen as CGSScreen;

        buttonFocusGroup = new FocusGroup(EFocusGroupAxis.Horizontal);

        // All buttons share one horizontal group, and it is the only group in this vertical
        // controller.
        this.FocusGroupController = new FocusGroupController(EFocusGroupAxis.Vertical, new FocusGroup[] { buttonFocusGroup });
    }

    public override void SetActive(bool b)
    {
        Accessibility.AccessibilityMgr.OnScreenSetActive(this, b);

        if (isActiveAndEnabled)
        {
            // Only when an active screen is being turned off is the continue button un-hidden (b
            // is false here).
            if (!b)
            {
                gameSetupScreen.SetHideContinueButton(b);
            }
        }

        base.SetActive(b);

        if (b)
        {
            // While this screen is shown the continue button stays hidden, because clicking a
            // loadout is what advances.
            gameSetupScreen.SetHideContinueButton(b);

            Mission m = MissionController.Instance.GetMission(gameSetupScreen.outbreakMissionSeed);
            m.GenerateLoadouts();

            int i = 0;

            // Focus and widgets are cleared so the group holds only this pass's buttons; the loop
            // adds back each one in use.
            buttonFocusGroup.ClearFocus();
            buttonFocusGroup.Widgets.Clear();

            for (i = 0; i < m.loadoutOptions.Length; i++)
            {
                LoadoutButton b1 = null;

                // Pooled buttons are reused by index: with 2 pooled buttons and 3 options, indices
                // 0 and 1 reuse and index 2 instantiates a new one.
                if (buttons.Count > i)
                {
                    b1 = buttons[i];
                }
                else
                {
                    b1 = Instantiate(loadoutButtonPrefab, loadoutButtonContainer.transform);
					buttons.Add(b1);

                    // The click handler is set only at creation, so reused buttons keep it.
                    b1.OnClick = OnClickLoadout;
                }

                b1.Setup(m.loadoutOptions[i], i);
                buttonFocusGroup.AddWidget(b1.button);
            }

            // i carries on from the option count, so only surplus buttons are hidden: 3 pooled
            // buttons and 2 options hides button 2.
            for (; i < buttons.Count; i++)
            {
                buttons[i].Hide();
            }

            loadoutButtonContainer.ForceReposition();

            FocusGroupController.Refocus();
        }
    }

    public override bool CheckScreenLocked()
    {
        return false;
    }

    private void OnClickLoadout(int loadout)
    {
        selectedLoadout = loadout;
        gameSetupScreen.OnClickNext();
    }

    public override void Setup()
    {
        base.Setup();
    }

    public override bool ChooseOption()
    {
        if (selectedLoadout >= 0)
        {
            (gameScreen as CGSScreen).outbreakLoadout = selectedLoadout;
            return base.ChooseOption();
        }

        return false;
    }

    private void Update()
    {
	}
}
