/*
 * Front-end sub-screen for choosing between leaderboards and stats, with an achievements option
 * that Initialise hides. Picking a tab through a toggle, gamepad focus or gamepad hover fills the
 * title, text and icon for that choice and records it in currentSelection. The show button, or
 * clicking a tab image while a controller is active, opens the matching sub-screen and deactivates
 * this object. SetActive turns the object back on before the base call. While controller
 * navigation is active, Update keeps both toggles false, and OnModeChanged skips toggle callbacks
 * caused by a toggle turning off unless the change is forced.
 */
using UnityEngine;

public class StatsLeaderboardsSelectScreen : IGameSubScreen {

    enum EStatsLeaderboardsSelection { Stats, Leaderboards, Achievements };

    [Header("Toggles")]
    public UIToggle leaderboards;
    public UIToggle stats;
    public UIToggle achievements;

    [Header("Buttons")]
    public UIButton back = null;
    public UIButton show = null; //The ball button to change submenu

    [Header("Labels")]
    public UILabel gameModeTitle = null;
    public UILabel gameModeText = null;

    [Header("Icon")]
    public UISprite icon = null;
    public UISprite iconGlow = null;

    /// <summary>
    /// This is read by OnShowClicked to pick the destination and by Update to detect hover changes,
    /// and it is only written in SetInfoPanel.
    /// </summary>
    EStatsLeaderboardsSelection currentSelection = EStatsLeaderboardsSelection.Leaderboards;

    public override void Initialise() {
        base.Initialise();

        //Events
        EventDelegate.Add(leaderboards.onChange, () => OnModeChanged(EStatsLeaderboardsSelection.Leaderboards));
        EventDelegate.Add(stats.onChange, () => OnModeChanged(EStatsLeaderboardsSelection.Stats));
        EventDelegate.Add(achievements.onChange, () => OnModeChanged(EStatsLeaderboardsSelection.Achievements));
        EventDelegate.Add(back.onClick, OnBackClicked);
        EventDelegate.Add(show.onClick, OnShowClicked);

        UIImageButton leaderboardsImageButton = leaderboards.GetComponent<UIImageButton>();
        UIImageButton statsImageButton = stats.GetComponent<UIImageButton>();

        EventDelegate.Add(leaderboardsImageButton.onClick, () => GamepadContinue());
        EventDelegate.Add(statsImageButton.onClick, () => GamepadContinue());

        // Only leaderboards and stats are in the gamepad group, because achievements is
        // deactivated just after.
        var innerNavGroup = new FocusGroup(EFocusGroupAxis.Vertical, new UIWidgetContainer[] { leaderboards, stats });
        achievements.gameObject.SetActive(false);

        // Setup gamepad navigation
        leaderboards.value = true;
        // The change is forced so that the panel fills even if the toggle callback was ignored.
        OnModeChanged(EStatsLeaderboardsSelection.Leaderboards, true);
        FocusGroupController = new FocusGroupController(EFocusGroupAxis.Horizontal,
                                                        new FocusGroup[] { innerNavGroup });

        // Focus is hooked after the initial selection, so moving focus between tabs drives the
        // info panel.
        innerNavGroup.OnFocus += OnTabFocused;

        CActionManager.instance.AddListener("INPUT_EXIT", GamepadBack, gameObject);
    }

    void GamepadContinue() {
        // Mouse clicks on the tab images only change the tab; the page opens only when a
        // controller is active.
        if (CSteamControllerManager.instance.controllerActive) {
            OnShowClicked();
        }
    }
    void OnTabFocused(UIWidgetContainer button) {
        if (button == leaderboards) {
            leaderboards.value = true;
            OnModeChanged(EStatsLeaderboardsSelection.Leaderboards, true);
        } else if (button == stats) {
            stats.value = true;
            OnModeChanged(EStatsLeaderboardsSelection.Stats, true);
        } else if (button == achievements) {
            achievements.value = true;
            OnModeChanged(EStatsLeaderboardsSelection.Achievements, true);
        }
    }

    void GamepadBack(CActionManager.ActionType actionType) {
        if (actionType == CActionManager.ActionType.PRESSED) {
            // On press only, the back button's click is sent through SendMessage, so back goes
            // through the same handler as a mouse click.
            back.SendMessage("OnClick");
        }
    }

    // Hover checking while using gamepad
    void Update() {
        if (CSteamControllerManager.instance.controllerNavActive) {
            if (CUIManager.instance.IsHovering()) {
                // If the hovered object is neither toggle, newSelection keeps its current value
                // and nothing is redrawn.
                UIToggle button = CUIManager.instance.GetHover().GetComponent<UIToggle>();

                var newSelection = currentSelection;
                if (button == leaderboards) {
                    newSelection = EStatsLeaderboardsSelection.Leaderboards;
                } else if (button == stats) {
                    newSelection = EStatsLeaderboardsSelection.Stats;
                }

                if (currentSelection != newSelection) {
                    SetInfoPanel(newSelection);
                }
            }

            //These always need to stay false
            leaderboards.value = false;
            stats.value = false;
        }
    } // Update()



    //When the mode changes, update all the info about that mode
    void OnModeChanged(EStatsLeaderboardsSelection selection, bool force = false) {
        // NOTE: Since we're manually changing the index when using gamepad we want to ignore callback calls triggered
        // by UIToggle.value being set to false
        if (!force && UIToggle.current != null && !UIToggle.current.value) {
            return;
        }

        SetInfoPanel(selection);
    } //OnModeChanged()

    void SetInfoPanel(EStatsLeaderboardsSelection selection) {
        // The selection is stored before the switch, so OnShowClicked uses the panel shown last.
        currentSelection = selection;

        switch (currentSelection) {
            case EStatsLeaderboardsSelection.Leaderboards:
                gameModeTitle.text = CLocalisationManager.GetText("FE_Leaderboards");
                gameModeText.text = CLocalisationManager.GetText("FE_Leaderboards_Text");

                //Update icon
                icon.spriteName = "Icon_Game_Leaderboards_A";
                iconGlow.spriteName = "Icon_Game_Leaderboards_B";
                break;
            case EStatsLeaderboardsSelection.Stats:
                gameModeTitle.text = CLocalisationManager.GetText("FE_Stats");
                gameModeText.text = CLocalisationManager.GetText("FE_Stats_Text");

                //Update icon
                icon.spriteName = "Icon_Game_Stats_A";
                iconGlow.spriteName = "Icon_Game_Stats_B";
                break;
            case EStatsLeaderboardsSelection.Achievements:
                gameModeTitle.text = CLocalisationManager.GetText("Achievements");
                gameModeText.text = CLocalisationManager.GetText("FE_Achievements_Text"); 

                //Update icon
                icon.spriteName = "Icon_Game_Stats_A";
                iconGlow.spriteName = "Icon_Game_Stats_B";
                break;
        } //switch mode

        //Make sure the icon is sharp
        icon.MakePixelPerfect();
        iconGlow.MakePixelPerfect();
    } //SetInfoPanel()

    //Callbacks
    void OnBackClicked() {
        CUIManager.instance.GoBack();
    }
    void OnShowClicked() {
        //Go to the selected info page
        switch (currentSelection) {
            case EStatsLeaderboardsSelection.Leaderboards:
                // The breadcrumb is saved before switching so that GoBack can return here.
                CUIManager.instance.SaveBreadcrumbCurrent(); 
                CUIManager.instance.SetSubScreen(gameScreen.GetSubScreen("Main_Sub_Highscore"));
                break;
            case EStatsLeaderboardsSelection.Stats:
                CUIManager.instance.SaveBreadcrumbCurrent(); 
                CUIManager.instance.SetSubScreen(gameScreen.GetSubScreen("Main_Sub_Statistics"));
                break;
            case EStatsLeaderboardsSelection.Achievements:
                CUIManager.instance.SaveBreadcrumbCurrent(); 
                CUIManager.instance.SetSubScreen(gameScreen.GetSubScreen("Main_Sub_Achievements"));
                break;
        } //switch selection

         // This screen hides itself after switching, and SetActive switches it back on when it
         // returns.
         gameObject.SetActive(false);
       
    }



    public override void SetActive(bool b) {
        // The object is activated first because OnShowClicked may have left it off.
        if(!gameObject.activeSelf) {
            gameObject.SetActive(true);
        }
        base.SetActive(b);
    }


} //class StatsLeaderboardsSelectScreen
