/*
 * Runs the game-setup step where the player picks a difficulty and opens the cheat overlay.
 * Initialise links each DifficultySelectButton back here, builds a vertical focus group from their
 * buttons, and restores the difficulty last saved in PlayerPrefs. ChooseDifficulty is the single
 * path that marks the selection, writes the difficulty to CGSScreen and PlayerPrefs, and fills the
 * cure or standard labels. Cheats go through the overlay named by CheatOverlayName, and back and
 * confirm close or commit that overlay before normal navigation. Tutorial callbacks detach the
 * button handlers during modules 32A/33A and reattach them afterwards.
 */
using UnityEngine;
using BravoVel;
using Accessibility;
using System.Collections.Generic;

public class CGSDifficultySubScreen : IGameSetupSubScreen, ITutorial {

    public UILabel cheatsLabel;
    public UILabel difficultySelectedLabel;
    public UILabel difficultyDescriptionLabel;
    public UILabel[] difficultyBullets;
    public DifficultySelectButton[] buttons;
    public UISprite difficultyIcon;
    public string[] difficultySprites;
    public UIImageButton cheatButton;
    /// <summary>
    /// The parent setup screen, taken from gameScreen. It receives the chosen Difficulty and holds
    /// the cheat list.
    /// </summary>
    CGSScreen cgsScreen;
    /// <summary>
    /// The button currently chosen. It is null until the first ChooseDifficulty call.
    /// </summary>
    DifficultySelectButton selected;
    public bool isCureUI;

    public override void Initialise()
    {
        base.Initialise();
        cgsScreen = gameScreen as CGSScreen;

        difficultyButtons = new List<UIWidgetContainer>();
        for (int i = 0; i < buttons.Length; i++)
        {
            buttons[i].subScreen = this;
            buttons[i].SetSelected(false);
            EventDelegate.Set(buttons[i].button.onClick, buttons[i].OnButtonClick);
            difficultyButtons.Add(buttons[i].button);      
        }

        // Defaults to 1 when nothing is saved. The clamp keeps the index valid, so a saved 5 with
        // four buttons becomes 3.
        int index = PlayerPrefs.GetInt("CGSDifficulty-last", 1);
        index = Mathf.Clamp(index, 0, buttons.Length - 1);
        
        EventDelegate.Set(cheatButton.onClick, ShowCheats);

        TutorialSystem.RegisterInterface(this);

        FocusGroup fg = new FocusGroup(EFocusGroupAxis.Vertical, difficultyButtons.ToArray());
        FocusGroupController = new FocusGroupController(EFocusGroupAxis.Horizontal, fg);

        // Focus is placed before OnFocusDifficulty is subscribed, so this Refocus cannot reach it.
        // The difficulty is chosen explicitly just below.
        fg.FocusedIndex = index;
        fg.Refocus();
        fg.OnFocus += OnFocusDifficulty;

        ChooseDifficulty(buttons[index]);

        // Priority 1 on the cheat button's object. The CONTINUE action type from this input opens
        // the cheat overlay.
        CActionManager.instance.AddListener("INPUT_WORLD", PressCheats, cheatButton.gameObject, priority: 1);
    }

    private List<UIWidgetContainer> difficultyButtons;

    void PressCheats(CActionManager.ActionType actionType)
    {
        if (actionType == CActionManager.ActionType.CONTINUE) {
            ShowCheats();
        }
    }


    /// <summary>
    /// Maps the focused widget back to its DifficultySelectButton by position, since
    /// difficultyButtons was filled in the same order as buttons. A widget not in the list gives -1
    /// and is ignored.
    /// </summary>
    void OnFocusDifficulty(UIWidgetContainer btn)
    {
        AccessibilityMgr.OnFocusGameItem(this, btn);
        var index = difficultyButtons.IndexOf(btn);
        if (index >= 0)
        {
            ChooseDifficulty(buttons[index]);            
        }
        
    }

    /// <summary>
    /// While controller navigation is active, every button's highlight is cleared each frame. A
    /// hovered difficulty button is chosen only if it differs from the current one, and it stays
    /// unhighlighted while hovered. Without a hover, the chosen button's highlight is restored.
    /// </summary>
    void Update()
    {
        bool hovering = false;
        if (CSteamControllerManager.instance.controllerNavActive)
        {
            if (CUIManager.instance.IsHovering())
            {
                DifficultySelectButton button = CUIManager.instance.GetHover().GetComponent<DifficultySelectButton>();
                if (button != null)
                {
                    if(selected == null || selected != button)
                        ChooseDifficulty(button);
                    hovering = true;
                }
            }
            for (int i = 0; i < buttons.Length; i++)
            {
                buttons[i].SetSelected(false);
            }
        }

        if (!hovering && selected != null && !selected.isSelected)
        {
            selected.SetSelected(true);
        }
    }

    public override void SetActive(bool isActive)
    {
        AccessibilityMgr.OnScreenSetActive(this, isActive);
        base.SetActive(isActive);

        if(isActive)
        {
            // On the first activation after the tutorial, module 32A plays after a win and 33A
            // after a loss. The two flags make this happen once.
            PIETutorialSystem tutSys = TutorialSystem.Instance as PIETutorialSystem;
            if (tutSys != null && tutSys.JustPlayedTutorial && !tutSys.CompletedDifficultyTutorial)
            {
                if(tutSys.DidWinTutorial)
                {
                    TutorialSystem.CheckModule(() => { return true; }, "32A");
                }
                else
                {
                    TutorialSystem.CheckModule(() => { return true; }, "33A");
                }
                
                tutSys.CompletedDifficultyTutorial = true;
                tutSys.JustPlayedTutorial = false;
            }

            // Each activation reselects the saved difficulty, defaulting to 0 here rather than
            // Initialise's 1. It also refreshes the cheat warning from the screen's stored cheats.
            int index = Mathf.Clamp(PlayerPrefs.GetInt("CGSDifficulty-last", 0), 0, buttons.Length - 1);
            ChooseDifficulty(buttons[index]);
            CheatSelected(cgsScreen.GetCheats());
            cheatButton.isEnabled = !CGameManager.game.SetupParameters.lockAllCheats;
            
        }

        // Leaving the screen also closes the cheat overlay.
        if(!isActive)
        {
            CUIManager.instance.HideOverlay(CheatOverlayName);
        }
    }

    /// <summary>
    /// While the overlay is open, back closes only the overlay and returns false so the screen
    /// stays.
    /// </summary>
    public override bool CheckClickPrevious()
    {
        if(CUIManager.instance.IsActiveOverlay(CheatOverlayName))
        {
            CUIManager.instance.HideOverlay(CheatOverlayName, -1f);
            return false;
        }
        return true;
    }

    /// <summary>
    /// Confirm while the overlay is open commits the cheats through CGSCheatOverlay.instance and
    /// returns false instead of advancing.
    /// </summary>
    public override bool ChooseOption()
    {
        if(CUIManager.instance.IsActiveOverlay(CheatOverlayName))
        {
            CGSCheatOverlay.instance.SaveSettings();
            CUIManager.instance.HideOverlay(CheatOverlayName, -1f);
            return false;
        }
        return base.ChooseOption();
    }

    /// <summary>
    /// When difficulty is locked, the parameter is a comma list with spaces removed, so "A, B"
    /// becomes ["A","B"]. A single entry is applied directly and returns true. An unknown name
    /// gives IndexOf -1, which Max raises to 0. Several entries enable only the buttons whose
    /// same-index name in CGameManager.Difficulties is allowed.
    /// </summary>
    public override bool CheckScreenLocked()
    {
        if(CGameManager.game.SetupParameters.lockDifficulty)
        {
            string[] allowedDifficulties = CGameManager.game.SetupParameters.difficulty.Replace(" ", "").Split(',');
            if(allowedDifficulties.Length == 1)
            {
                uint index = (uint)Mathf.Max(CGameManager.Difficulties.IndexOf(allowedDifficulties[0]), 0);                
                cgsScreen.Difficulty = index;
                difficultySelectedLabel.text = CLocalisationManager.GetText(CGameManager.DifficultyNames[index]);
                difficultyIcon.spriteName = difficultySprites[index];
                difficultyIcon.MakePixelPerfect();
                return true;
            }
            else
            {
                HashSet<string> allowed = new HashSet<string>();
                for (int i = 0; i < allowedDifficulties.Length; ++i)
                {
                    allowed.Add(allowedDifficulties[i]);
                }
                for (int i = 0; i < buttons.Length; ++i)
                {
                    buttons[i].SetEnabled(allowed.Contains(CGameManager.Difficulties[i]));
                }
            }
        }
        else
        {
            for(int i = 0; i < buttons.Length; ++i)
            {
                buttons[i].SetEnabled(true);
            }
        }
        return false;
    }

    /// <summary>
    /// button.difficulty is used directly as the index into the name, description, bullet and
    /// sprite tables.
    /// </summary>
    public void ChooseDifficulty(DifficultySelectButton button, bool nextScreen = false)
    {
        AccessibilityMgr.OnDifficultySelected(this, button);
        if (selected != null)
        {
            selected.SetSelected(false);
        }
        button.SetSelected(true);
        selected = button;
        cgsScreen.Difficulty = (uint)button.difficulty;
        PlayerPrefs.SetInt("CGSDifficulty-last", button.difficulty);
        difficultySelectedLabel.text = CLocalisationManager.GetText(CGameManager.DifficultyNames[(uint)button.difficulty]);

        if (isCureUI)
        {
            difficultyDescriptionLabel.text = CLocalisationManager.GetText(CGameManager.CureDifficultyLabel[button.difficulty]);

            // Cure bullets come from a table. A null or empty entry leaves its label unchanged
            // rather than clearing it, and labels beyond the table's length are cleared.
            string[] text = CGameManager.CureDifficultyBullets[button.difficulty];
            int i = 0;
            for (; i < text.Length; i++)
            {
                if (!string.IsNullOrEmpty(text[i]))
                {
                    difficultyBullets[i].text = CLocalisationManager.GetText(text[i]);
                }
            }
            for (; i < difficultyBullets.Length; i++)
            {
                difficultyBullets[i].text = "";
            }         
            
            // The authority icon display is told about the new difficulty too.
            CInterfaceManager.instance.authorityIconControllerRef.UpdateSelectedDifficulty(button.difficulty);
        }
        else
        {
            string filtered = CLocalisationManager.GetText(CGameManager.DifficultyDescriptions[(uint)button.difficulty]);
            string[] text = filtered.Split(new string[] { "\n" }, System.StringSplitOptions.None);
            difficultyDescriptionLabel.text = text[0];

            int i = 1;
            for (; i < text.Length && i <= difficultyBullets.Length; i++)
            {
                difficultyBullets[i - 1].text = text[i];
            }
            for (; i <= difficultyBullets.Length; i++)
            {
                difficultyBullets[i - 1].text = "";
            }

            difficultyIcon.spriteName = difficultySprites[button.difficulty];
            difficultyIcon.MakePixelPerfect();
        }

        // Lets a button choose and advance to the next setup step in one call.
        if (nextScreen)
        {
            cgsScreen.OnClickNext();
        }
    }

    /// <summary>
    /// Outbreak games always use the outbreak overlay, whatever isCureUI says.
    /// </summary>
    public string CheatOverlayName
    {
        get
        {
            if(CGameManager.IsOutbreakGame)
            {
                return "Cheat_Overlay_Outbreak";
            }
            return isCureUI ? "Cheat_Overlay_Cure" : "Cheat_Overlay";
        }
    }

    /// <summary>
    /// The callback is registered before the overlay is shown, so its toggle changes update this
    /// screen's cheat label.
    /// </summary>
    public void ShowCheats()
    {
        CUIManager.instance.GetOverlay(CheatOverlayName).GetComponent<CGSCheatOverlay>().cheatSelected = CheatSelected;
        CUIManager.instance.ShowOverlay(CheatOverlayName);
    }

    /// <summary>
    /// The label is shown only when at least one cheat is selected. Outbreak games use a literal
    /// English key.
    /// </summary>
    public void CheatSelected(Disease.ECheatType[] cheats)
    {
        cheatsLabel.gameObject.SetActive(cheats.Length != 0);
        if(CGameManager.IsOutbreakGame)
        {
            cheatsLabel.text = CLocalisationManager.GetText("CHEATS ACTIVE - You won't get a score or earn xp.");
        }
        else
        {
            cheatsLabel.text = CLocalisationManager.GetText("IG_Cheats_Warning_Text");
        }
    }

    /// <summary>
    /// During modules 32A and 33A the difficulty and cheat buttons lose their click handlers, so
    /// clicks do nothing until the handlers are restored.
    /// </summary>
    public void OnTutorialBegin(BravoVel.Tutorial.Module withModule)
    {
        var id = withModule.Name;

        switch (id)
        {

            case "32A":
            case "33A":
                 
                    for (int i = 0; i < buttons.Length; i++)
                    {
                        EventDelegate.Remove(buttons[i].button.onClick, buttons[i].OnButtonClick);                                          
                    }
                    EventDelegate.Remove(cheatButton.onClick, ShowCheats);
                
                break;
        }
    }

    /// <summary>
    /// Modules 32B and 33B restore the handlers. Set replaces the list rather than appending, so
    /// repeated restores add no duplicates.
    /// </summary>
    public void OnTutorialComplete(BravoVel.Tutorial.Module completedModule)
    {
        var id = completedModule.Name;

        switch (id)
        {
            case "32B":
            case "33B":
                for (int i = 0; i < buttons.Length; i++)
                {
                    EventDelegate.Set(buttons[i].button.onClick, buttons[i].OnButtonClick);
                }
                EventDelegate.Set(cheatButton.onClick, ShowCheats);
                break;
        }
    }

    public void OnTutorialSkip(BravoVel.Tutorial.Module skippedModule)
    {
        
    }

    /// <summary>
    /// Exiting tutorial mode restores the handlers whatever module was running.
    /// </summary>
    public void OnTutorialModeExit(BravoVel.Tutorial.Module currentModule)
    {
        for (int i = 0; i < buttons.Length; i++)
        {
            EventDelegate.Set(buttons[i].button.onClick, buttons[i].OnButtonClick);
        }
        EventDelegate.Set(cheatButton.onClick, ShowCheats);
    }


    public void OnTutorialSuspend(BravoVel.Tutorial.Module currentModule)
    {
        
    }

    public void OnTutorialResume(BravoVel.Tutorial.Module currentModule)
    {
        
    }
}
