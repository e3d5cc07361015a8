/*
 * Drives the multiplayer mode picker, where three toggles select quick match (versus), co-op or a
 * how-to-play page, with the help page represented by IGame.GameType.Invalid. Toggle changes,
 * gamepad focus and gamepad hover all lead into SetInfoPanel, which stores the chosen type in
 * currentGameType and swaps the title, text, icons and the Play/Next buttons. OnPlayClicked and
 * OnNextClicked read that stored type to open either the lobby, primed with the type, or the help
 * sub-screen, saving a breadcrumb first.
 */
using UnityEngine;

public class MultiplayerGameModeScreen : IGameSubScreen
{
    [Header("Toggles")]
    public                  UIToggle        quickMatch;
    public                  UIToggle        coop;
    public                  UIToggle        howToPlay;

    [Header("Icons")]
    public                  UISprite        gameTypeIcon_A;
    public                  UISprite        gameTypeIcon_B;

    [Header("Buttons")]
    public                  UIButton        back;
    public                  UIButton        play;
    public                  UIButton        next;

    [Header("Labels")]
    // Labels
    public                  UILabel         gameModeTitle;
    public                  UILabel         gameModeText;

    /// <summary>
    /// Last type passed to SetInfoPanel; GamepadNext and OnPlayClicked read it to decide where to
    /// go.
    /// </summary>
    private IGame.GameType  currentGameType = IGame.GameType.VersusMP;

    /// <summary>
    /// Type last shown by gamepad hover in Update; null until the first hover, so the first hovered
    /// toggle always refreshes the panel.
    /// </summary>
    private IGame.GameType? currentInfoPanelGameType = null;

    public override void Initialise()
    {
        base.Initialise();

        // onChange fires when a toggle turns on and when it turns off; OnModeChanged drops the off
        // events.
        EventDelegate.Add(quickMatch.onChange,  () => OnModeChanged(IGame.GameType.VersusMP));
        EventDelegate.Add(coop.onChange,        () => OnModeChanged(IGame.GameType.CoopMP));
        EventDelegate.Add(howToPlay.onChange,   () => OnModeChanged(IGame.GameType.Invalid));

        EventDelegate.Add(back.onClick, OnBackClicked);
        EventDelegate.Add(play.onClick, OnPlayClicked);
        EventDelegate.Add(next.onClick, OnNextClicked);

        quickMatch.value = true;
        // force skips the UIToggle.current check, so the versus panel is filled here even though
        // no toggle callback is running.
        OnModeChanged(IGame.GameType.VersusMP, true);

        UIImageButton quickMatchImageBtn    = quickMatch.GetComponent<UIImageButton>();
        UIImageButton coopImageBtn          = coop.GetComponent<UIImageButton>();
        UIImageButton howtoplayImageBtn     = howToPlay.GetComponent<UIImageButton>();

        // Clicking the image buttons only acts through GamepadNext, which ignores the click unless
        // a controller is active.
        EventDelegate.Add(quickMatchImageBtn.onClick, GamepadNext);
        EventDelegate.Add(coopImageBtn.onClick, GamepadNext);
        EventDelegate.Add(howtoplayImageBtn.onClick, GamepadNext);

        var leftMenu = new FocusGroup(EFocusGroupAxis.Vertical, new UIWidgetContainer[] { quickMatchImageBtn, coopImageBtn, howtoplayImageBtn });
        leftMenu.OnFocus += OnFocusLeftMenu;

        // One vertical group of the three mode buttons inside a horizontal controller, so up/down
        // moves between modes.
        FocusGroupController = new FocusGroupController(EFocusGroupAxis.Horizontal, new FocusGroup[] { leftMenu} );
    }

    void GamepadNext()
    {
        Debug.Log("GAMPAD NEXST");
        if (CSteamControllerManager.instance.controllerActive)
        {
            // The help entry leads to the how-to-play screen; either game mode goes straight to
            // the lobby.
            if (currentGameType == IGame.GameType.Invalid)
                OnNextClicked();
            else
                OnPlayClicked();
        }
    }

    void OnFocusLeftMenu(UIWidgetContainer btn)
    {
        // Any widget that is not the quick match or co-op toggle falls through to the help panel.
        UIToggle toggle = btn?.GetComponent<UIToggle>();
        if (toggle == quickMatch)           
            SetInfoPanel(IGame.GameType.VersusMP);    
        else if(toggle == coop)             
            SetInfoPanel(IGame.GameType.CoopMP);        
        else                                
            SetInfoPanel(IGame.GameType.Invalid);     

        toggle.value = true;
    }

    void Update()
    {
        // If we have our gampad connected, go through our toggles to see if anythings being hovered!
        if (CSteamControllerManager.instance.controllerNavActive)
        {
            if (CUIManager.instance.IsHovering())
            {
                // Check to see if its any of our objectss
                UIToggle hover = CUIManager.instance.GetHover().GetComponent<UIToggle>();

                IGame.GameType?  gt = null;
                if      (hover == quickMatch)   gt = IGame.GameType.VersusMP;
                else if (hover == coop)         gt = IGame.GameType.CoopMP;
                else if (hover == howToPlay )   gt = IGame.GameType.Invalid;


                if (gt != null)
                {
                    // Comparing with the last hovered type keeps the panel from being rewritten on
                    // every frame the same toggle stays hovered.
                    if (currentInfoPanelGameType == null || !currentInfoPanelGameType.Equals(gt))
                    {
                        SetInfoPanel(gt.Value);
                        currentInfoPanelGameType = gt;
                    }
                }
            }

            quickMatch.value = false;
            coop.value = false;
            howToPlay.value = false;
        }
    }


    private void OnModeChanged( IGame.GameType gameType, bool force = false)
    {
        // We only process when the toggle is active
        if (!force && !UIToggle.current.value)
            return;

        SetInfoPanel(gameType);
    }

    private void SetInfoPanel( IGame.GameType gameType)
    {
        currentGameType = gameType;
        // Types other than the three handled leave the labels and icons as they were, though the
        // buttons below still update.
        switch (currentGameType)
        {
            case IGame.GameType.VersusMP:
                gameModeTitle.text = CLocalisationManager.GetText("MP_Mode_Screen_Vs_Game_Mode_Title");
                gameModeText.text = CLocalisationManager.GetText("MP_Mode_Screen_Vs_Game_Mode_Text");
                gameTypeIcon_A.spriteName = "Icon_Lobby_Versus_A";
                gameTypeIcon_B.spriteName = "Icon_Lobby_Versus_B";
                break;

            case IGame.GameType.CoopMP:
                gameModeTitle.text = CLocalisationManager.GetText("MP_Mode_Screen_Co_Op_Game_Mode_Title");
                gameModeText.text = CLocalisationManager.GetText("MP_Mode_Screen_Co_Op_Game_Mode_Text");
                gameTypeIcon_A.spriteName = "Icon_Lobby_Coop_A";
                gameTypeIcon_B.spriteName = "Icon_Lobby_Coop_B";
                break;

            case IGame.GameType.Invalid:    // use this for help
                gameModeTitle.text = CLocalisationManager.GetText("FE_Help_Guide_Title_MP");
                gameModeText.text = CLocalisationManager.GetText("MP_Mode_Screen_How_To_Play_Text");

                gameTypeIcon_A.spriteName = "Tutorial_Mode_A";
                gameTypeIcon_B.spriteName = "Tutorial_Mode_B";
                break;
        }

        // Play is shown for both game modes and Next only for the help page, so exactly one of
        // them is visible.
        play.gameObject.SetActive( currentGameType != IGame.GameType.Invalid);
        next.gameObject.SetActive( currentGameType == IGame.GameType.Invalid);

    }

    private void OnBackClicked()
    {
        CUIManager.instance.GoBack();
    }

    private void OnPlayClicked()
    {
        // Every type except co-op, including the help type, is sent to the lobby as versus.
        if (currentGameType != IGame.GameType.CoopMP)
        {
            currentGameType = IGame.GameType.VersusMP;
        }

        CUIManager.instance.SaveBreadcrumbCurrent();
        MultiplayerLobbyScreen lobbyScreen = gameScreen.GetSubScreen("MultiplayerLobby") as MultiplayerLobbyScreen;

        // The lobby receives its game type before it is made the current sub-screen.
        lobbyScreen.SetGameType(currentGameType);
        CUIManager.instance.SetSubScreen(lobbyScreen);

    }

    private void OnNextClicked()
    {
        IGameSubScreen screen = gameScreen.GetSubScreen("Main_Sub_HowToPlay_MP");
        CUIManager.instance.SaveBreadcrumbCurrent();
        CUIManager.instance.SetSubScreen(screen);
    }
}
