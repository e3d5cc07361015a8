/*
 * Help menu sub-screen with two buttons. The tutorial button asks for confirmation through the
 * shared red confirm overlay and, on Yes, switches to the game setup screen. The how-to-play
 * button saves a breadcrumb, hides the Start sub-screen and opens the how-to-play sub-screen.
 */
using UnityEngine;

public class CMainHelpSubScreen : CMainSubScreen 
{
    public UIButton buttonTutorial;
	public UIButton buttonHowToPlay;
    public CConfirmOverlay mpConfirm;

    public override void Initialise ()
    {
        base.Initialise();

        EventDelegate.Set(buttonTutorial.onClick, ConfirmTutorial);
        EventDelegate.Set(buttonHowToPlay.onClick, HowToPlay);
    }

    public override void SetActive(bool active)
    {
        Accessibility.AccessibilityMgr.OnScreenSetActive(this, active);

        base.SetActive(active);

        if (active)
        {
            // The overlay is fetched again on every activation, overwriting whatever the public
            // field held; ConfirmTutorial depends on SetActive(true) having run first.
            mpConfirm = CUIManager.instance.redConfirmOverlay;
        }
    }

    void ConfirmTutorial()
    {
        mpConfirm.ShowLocalised(
            "XML Title",
            "XML Start Tutorial?",
            "No",
            "Yes",
            null,
            new CConfirmOverlay.PressDelegate(StartTutorial),
            null,
            null,
            true);
    }

	void HowToPlay()
	{
		CUIManager.instance.SaveBreadcrumbCurrent ();
		gameScreen.HideSubScreen ("Start");
		CUIManager.instance.SetSubScreen (gameScreen.GetSubScreen ("Main_Sub_HowToPlay"));
	}

    void StartTutorial()
    {
        CGSScreen startScreen = CUIManager.instance.GetScreen("GameSetupScreen") as CGSScreen;
        CUIManager.instance.SetActiveScreen(startScreen, 0, 0, null, false);
    }
}
