/*
 * Runs the main menu start screen. Each menu button is wired to a handler, and most handlers save
 * the current breadcrumb, hide "Start" and open a named sub-screen through CUIManager. SetActive
 * resets the game type to Classic, enables Load only when saved games exist, applies a stored
 * run-in-background setting, and shows or hides extra objects along with the screen. Quitting and
 * launching the scenario creator go through the shared red confirm overlay first. Multiplayer
 * checks connectivity and a network version before it navigates.
 */
using System.Diagnostics;
using UnityEngine;
using Accessibility;
using System;
using System.IO;
using BravoVel;
using Debug = UnityEngine.Debug;

public class CMainStartSubScreen : CMainSubScreen
{
    public UIButton buttonSinglePlayer;
    public UIButton buttonMultiPlayer;
    public UIButton buttonScenarioCreator;
    public UIButton buttonLeaderboard; 
    public UIButton buttonOptions;
    public UIButton buttonQuit;    
    public UIButton buttonLoad;
    public UIButton buttonHelpAndInfo;

    /// <summary>
    /// Shown and hidden together with this screen on every SetActive call, both on and off.
    /// </summary>
    public GameObject[] otherObjects;

    /// <summary>
    /// Reassigned from CUIManager's shared red overlay before each use.
    /// </summary>
    public CConfirmOverlay mpConfirm;

    public Transform upperTable;
    public Transform header;

    public UISprite background;

    public CMainMenuScreen MainMenuScreen;

    public override void Initialise()
    {
        base.Initialise();

        // Load's click handler is not set here; SetActive assigns it, depending on whether saves
        // exist.
        EventDelegate.Set(buttonSinglePlayer.onClick, SinglePlayer);
        EventDelegate.Set(buttonMultiPlayer.onClick, MultiPlayer);
        EventDelegate.Set(buttonScenarioCreator.onClick, ScenarioCreator);
        EventDelegate.Set(buttonLeaderboard.onClick, Leaderboard);
        EventDelegate.Set(buttonOptions.onClick, Options);
        EventDelegate.Set(buttonQuit.onClick, Quit);

        // The array order is the vertical gamepad navigation order, so Load sits second.
        FocusGroup menuButtons = new FocusGroup(EFocusGroupAxis.Vertical, new UIWidgetContainer[]
        {
            buttonSinglePlayer,
            buttonLoad,
            buttonMultiPlayer,
            buttonScenarioCreator,
            buttonLeaderboard,
            buttonOptions,
            buttonHelpAndInfo,
            buttonQuit
        });

        FocusGroupController = new FocusGroupController(EFocusGroupAxis.Horizontal, new FocusGroup[] { menuButtons });
    }

    // Overrides
    public override void SetActive(bool b)
    {
        AccessibilityMgr.OnScreenSetActive(this, b);
        base.SetActive(b);

        if (b)
        {
            // Returning to the start screen resets the mode, so a mode chosen elsewhere, such as
            // SpeedRun, does not carry into the next game.
            CGameManager.gameType = IGame.GameType.Classic;
            bool hasSaveData = CGameManager.saves.GetSavedGames().Count > 0;

            buttonLoad.isEnabled = hasSaveData;

            // With no saves the handler is cleared as well as the button being disabled.
            if (hasSaveData)
            {
                EventDelegate.Set(buttonLoad.onClick, Load);
            }
            else
            {
                EventDelegate.Set(buttonLoad.onClick, null);
            }

            // The default of -1 tells an absent key apart from a stored value; a stored 1 means
            // true and anything else false.
            if(PlayerPrefs.GetInt("isRunINBG", -1) > -1)
            {
                Application.runInBackground = PlayerPrefs.GetInt("isRunINBG") == 1 ? true : false;
            }
            PlayerPrefs.SetInt("isRunInBG", Application.runInBackground ? 1 : 0);
        }

        // Runs on activation and on deactivation alike.
        for(int i = 0; i < otherObjects.Length; i++)
        {
            otherObjects[i].SetActive(b);
        }
    }
    void SinglePlayer()
    {
        CUIManager.instance.SaveBreadcrumbCurrent();
            
        gameScreen.HideSubScreen("Start");
        CUIManager.instance.SetSubScreen(gameScreen.GetSubScreen("Main_Sub_NewGame"));
    }

    public void ScenarioCreator()
    {
        mpConfirm = CUIManager.instance.redConfirmOverlay;

        CConfirmOverlay.PressDelegate onPressNo = () => 
        {
            Analytics.Event("Scenario Creator Launch Cancel", true);
        };
                
        CConfirmOverlay.PressDelegate onPressYes = () => 
        {
            try
            {
                Analytics.Event("Scenario Creator Main Game Launch", true);
                string appPath = string.Empty;
                appPath = "PlagueIncSC.exe";

                // The first eleven characters of the executable name go to the running-process
                // check; the folder is prepended only after that check.
                Proc p = ProcessChecker.CheckIfProcessIsRunning(appPath.Substring(0, 11));

                appPath = Path.Combine("ScenarioCreator", appPath);

                // If nothing matches, a new process starts from the relative path. Otherwise the
                // code asks the found process's main window to close and then calls Start.
                if (p == null)
                {
                    Process proc = new Process();
                    proc.StartInfo.FileName = appPath;
                    proc.StartInfo.ErrorDialog = false;
                    proc.StartInfo.Arguments = string.Empty;

                    proc.Start();
                }
                else
                {
                    Process proc = Process.GetProcessById(p.pid);
                    proc.StartInfo.FileName = appPath;
                    proc.StartInfo.ErrorDialog = false;
                    proc.StartInfo.Arguments = string.Empty;

                    proc.CloseMainWindow();
                    proc.Start();
                }
            }
            catch (Exception e)
            {
                // Any failure, such as a missing executable, is only logged by message and the
                // menu stays open.
                Debug.Log(e.Message);
            }
        };

        string infoText = string.Empty;
        
            infoText = "UI_Scenario_Creator_Info_Text_Windows";
        
            // Cancel runs onPressNo, which records the cancel event, and Launch runs onPressYes.
            mpConfirm.ShowLocalised(
            "UI_Scenario_Creator_Info_Title",
            infoText,
            "MP_Cancel",
            "UI_Launch",
            onPressNo,
            onPressYes,
            null,
            null,
            true, false, false, false, false);
    }

    void MultiPlayer()
    {
        // Requires a live network object and reported internet access; otherwise the connection
        // error is shown.
        if (CNetworkManager.network && CNetworkManager.network.IsInternetAvailable)
        {
            Debug.Log("---(CNetworkManager.network as CNetworkSteam).GameNetworkVersion:" + (CNetworkManager.network as CNetworkSteam).GameNetworkVersion + ", CGameManager.multiplayerVersionRequired:" + CGameManager.multiplayerVersionRequired + ", CGameManager.betaMultiplayerVersionRequired:" + CGameManager.betaMultiplayerVersionRequired);
            // A network version below the required one shows the version error and returns before
            // any navigation.
            if ((CNetworkManager.network as CNetworkSteam).GameNetworkVersion < CGameManager.multiplayerVersionRequired)
            {
                Debug.Log("NOPE");
                ((CMainMenuScreen)gameScreen).OnMultiplayerVersionError();
                return;
            }

            Analytics.Event("Start Multiplayer", true);

            // Multiplayer always starts in Classic mode.
            CGameManager.gameType = IGame.GameType.Classic;
            CUIManager.instance.SaveBreadcrumbCurrent();

            gameScreen.HideSubScreen("Start");
            CUIManager.instance.SetSubScreen(gameScreen.GetSubScreen("Main_Sub_Multi"));
        }
        else
        {
            ((CMainMenuScreen)gameScreen).OnNetworkConnectionError();
        }
    }

    void Load()
    {
        CUIManager.instance.SaveBreadcrumbCurrent();

        gameScreen.HideSubScreen("Start");
        CUIManager.instance.SetSubScreen(gameScreen.GetSubScreen("Menu_Sub_Load"));
    }

    void Leaderboard()
    {
        CUIManager.instance.SaveBreadcrumbCurrent();

        gameScreen.HideSubScreen("Start");
        CUIManager.instance.SetSubScreen(gameScreen.GetSubScreen("Main_Sub_Stats_Select"));
    }

    void Options()
    {
        CUIManager.instance.SaveBreadcrumbCurrent();

        gameScreen.HideSubScreen("Start");
        CUIManager.instance.SetSubScreen(gameScreen.GetSubScreen("Main_Sub_Options"));
    }

    void Quit()
    {
        mpConfirm = CUIManager.instance.redConfirmOverlay;

        // "Yes" runs QuitGame; "No" has no callback and just closes the overlay.
        mpConfirm.ShowLocalised(
            "IG_Confirm_Exit_Title",
            "FE_Are_You_Sure",
            "No", "Yes",
            null,
            QuitGame,
            null,
            null,
            true, false, false, false, false);
    }

    private void QuitGame()
    {
        Analytics.Event("Game Closed", true);
        // Records the analytics event before quitting.
        Application.Quit();
    }

    /// <summary>
    /// The empty override makes a back action do nothing on this top-level screen.
    /// </summary>
    protected override void Back()
    {
    }
}
