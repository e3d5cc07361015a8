/*
 * Backs the in-game pause menu for multiplayer, which offers quit and back buttons with gamepad
 * focus over its button list. Quit only opens a red confirmation overlay, and the real teardown
 * runs in ConfirmQuit when the player confirms. ConfirmQuit ends any network session, clears the
 * game, rebuilds the UI screens and returns to the main menu with a breadcrumb set up in advance.
 */
using System.Collections.Generic;
using UnityEngine;
using Accessibility;
using BravoVel;

public class CPauseMPSubScreen : CMainSubScreen {
    public UIButton buttonQuit = null;

    public IGameSubScreen optionsSubscreen;

    public UIWidgetContainer[] buttons;

    public override void Initialise() {
        base.Initialise();
        EventDelegate.Add(buttonQuit.onClick, Quit);
        EventDelegate.Add(buttonBack.onClick, Back);

        // The buttons share one vertical group, held in a horizontal controller that has only that
        // group.
        var group = new FocusGroup(EFocusGroupAxis.Vertical, buttons);

        FocusGroupController = new FocusGroupController(EFocusGroupAxis.Horizontal,
                                                              new FocusGroup[] { group });
    } // Initialise()

    public override void SetActive(bool active) {
        // Accessibility is told about the change before the base class applies it.
        AccessibilityMgr.OnScreenSetActive(this, active);

        base.SetActive(active);        

    } //SetActive()


    void Quit() {
        // The "No"/"Yes" keys are the button labels, and ConfirmQuit is the callback that runs on
        // confirmation.
        CUIManager.instance.redConfirmOverlay.ShowLocalised("MP_Confirm_Quit_Title",
                                                            "MP_Confirm_Quit_Body",
                                                            "No",
                                                            "Yes",
                                                            null,
                                                            ConfirmQuit);

    }//Quit()

    void ConfirmQuit() {
        CUIManager.instance.popupOverlay.Close();

        // The target sub-screen is chosen before the game state is cleared below.
        string mainScreen = CGameManager.IsMultiplayerGame ? "Main_Sub_Multi" : "Main_Sub_NewGame";

        //End network game #NOTE: This is done the same way as when a client times out
        if (CGameManager.IsMultiplayerGame) {
            CNetworkManager.network.TerminateAndReinitialise();
        }

        CGameManager.ClearGame();

        CUIManager.instance.SetupScreens();

        DynamicMusic.instance.FadeOut();

        IGameScreen mainMenu = CUIManager.instance.GetScreen("MainMenuScreen");
        // History is wiped first so that only the breadcrumb saved next remains, and going back
        // from the target sub-screen lands on Main_Sub_Main.
        CUIManager.instance.ClearHistory();

        var subScreens = new List<IGameSubScreen>();
        subScreens.Add(mainMenu.GetSubScreen("Main_Sub_Main"));
        CUIManager.instance.SaveBreadcrumb(mainMenu, subScreens);
        subScreens.Clear();

        subScreens.Add(mainMenu.GetSubScreen(mainScreen));
        CUIManager.instance.SetActiveScreen(mainMenu, 0.0f, 0.0f, subScreens);

        TutorialSystem.Instance.ResetAndRewind();
    }

}
