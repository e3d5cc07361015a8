/*
 * Runs the overlay where the player picks cheats for a new game. Initialise wires each toggle, the
 * accept button and the continue input, and finds the setup screen that stores the cheats: the
 * cure one or the standard one, chosen by isCureScreen. Setup copies that screen's cheats into
 * selectedCheats and the toggles. SetActive then re-locks toggles from the player's unlocks and
 * shows their ratings. Each toggle change updates selectedCheats, the warning and the
 * cheatSelected callback. Only SaveSettings writes the list back to the screen, so Initialise must
 * run before Setup or SaveSettings, which both read cgsScreen.
 */
using UnityEngine;
using BravoVel;
using System.Collections.Generic;
using Accessibility;

public class CGSCheatOverlay : CGameOverlay
{
    /// <summary>
    /// Set in Awake. CGSDifficultySubScreen calls SaveSettings through it when the overlay is
    /// confirmed.
    /// </summary>
    public static CGSCheatOverlay instance;

    public GameObject cheatActiveWarning;

    [System.Serializable]
    public class CheatButtonLink
    {
        public Disease.ECheatType   cheatType;
        public UIToggle             toggle;
        public UISprite             completionSprite;
        public GameObject[]         locked;
        public GameObject[]         unlocked;

        internal bool isLocked;

        /// <summary>
        /// Levels 0 to 3 map to copper, silver, gold and mega. Any other value, such as -1, shows
        /// the empty rating.
        /// </summary>
        public void SetCompletion(int level)
        {
            switch (level)
            {
                case 0:
                    completionSprite.spriteName = "Rating_Copper";
                    break;

                case 1:
                    completionSprite.spriteName = "Rating_Silver";
                    break;

                case 2:
                    completionSprite.spriteName = "Rating_Gold";
                    break;

                case 3:
                    completionSprite.spriteName = "Rating_Mega";
                    break;
                default:
                    completionSprite.spriteName = "Rating_Empty";
                    break;
            }
        }

        /// <summary>
        /// Shows the locked objects and hides the unlocked ones when b is true, and the reverse
        /// when it is false. Locking also unchecks the toggle, so a locked cheat is not left
        /// checked.
        /// </summary>
        public void Lock(bool b)
        {
            isLocked = b;
            for (int i = 0; i < locked.Length; ++i)
            {
                locked[i].SetActive(b);
            }
            for (int i = 0; i < unlocked.Length; ++i)
            {
                unlocked[i].SetActive(!b);
            }
            if (isLocked)
            {
                toggle.value = false;
            }
        }
    }
    public delegate void CheatSelected(Disease.ECheatType[] cheats);


    private List<Disease.ECheatType> selectedCheats = new List<Disease.ECheatType>();

    public CheatSelected cheatSelected;

    public void Awake()
    {
        instance = this;
    }

    public List<CheatButtonLink> toggles;

    public UIImageButton acceptButton;

    CGSScreen cgsScreen;

    public bool isCureScreen = false;

    public override void Initialise()
    {
        base.Initialise();
        for(int i = 0; i < toggles.Count; ++i)
        {
            // Copied into a local so that each lambda captures its own link. Capturing toggles[i]
            // would read the shared loop variable after the loop ends.
            CheatButtonLink link = toggles[i];
            EventDelegate.Add(toggles[i].toggle.onChange,
                () =>
                {
                    OnToggleChange(link);
                });
        }

        EventDelegate.Add(acceptButton.onClick, SaveSettings);

        CActionManager.instance.AddListener("INPUT_CONTINUE", PressContinue, this.gameObject);
        if (isCureScreen)
        {
            cgsScreen = CUIManager.instance.GetScreen("GameSetupScreen_Cure") as CGSScreen;
        }
        else
        {
            cgsScreen = CUIManager.instance.GetScreen("GameSetupScreen") as CGSScreen;
        }

        // Toggles alternate between two vertical columns. Indices 0, 2 and 4 go to fg and 1, 3 go
        // to fg2, and the horizontal controller moves between the columns.
        FocusGroup fg = new FocusGroup(EFocusGroupAxis.Vertical);
        FocusGroup fg2 = new FocusGroup(EFocusGroupAxis.Vertical);
        for (int i = 0; i < toggles.Count; i++)
        {
            if (i % 2 == 0)
            {
                fg.AddWidget(toggles[i].toggle.GetComponent<UIButton>());                
            }
            else
            {
                fg2.AddWidget(toggles[i].toggle.GetComponent<UIButton>());
            }
        }
        FocusGroupController = new FocusGroupController(EFocusGroupAxis.Horizontal, fg, fg2);
    }

    public override void Setup()
    {
        base.Setup();
        selectedCheats.Clear();
        // Rebuilds the selection from the screen's stored cheats. Toggles with no matching cheat
        // are cleared, and stored cheats that have no toggle are not kept.
        Disease.ECheatType[] cheatSelection = cgsScreen.GetCheats();
        for (int i = 0; i < toggles.Count; ++i)
        {
            bool c = false;
            for (int j = 0; j < cheatSelection.Length; ++j)
            {
                if (toggles[i].cheatType == cheatSelection[j])
                {
                    c = true;
                    break;
                }
            }
            toggles[i].toggle.value = c;
            if (c)
            {
                selectedCheats.Add(toggles[i].cheatType);
            }
        }
        // Hidden here. SetActive shows it again when the rebuilt selection is not empty.
        cheatActiveWarning.SetActive(false);
    }

    /// <summary>
    /// UIToggle.current is the toggle raising the event. Checking NONE or a locked cheat unchecks
    /// it at once, so neither enters the list, and the Contains test keeps duplicates out. The
    /// callback receives a copy of the list, not the list itself.
    /// </summary>
    void OnToggleChange(CheatButtonLink link)
    {
        if (UIToggle.current.value)
        {
            if(link.cheatType == Disease.ECheatType.NONE)
            {
                UIToggle.current.value = false;
            }
            else
            {
                if(!link.isLocked)
                {
                    if (!selectedCheats.Contains(link.cheatType))
                    {
                        selectedCheats.Add(link.cheatType);
                    }
                }
                else
                {
                    UIToggle.current.value = false;
                }
            }
        }
        else
        {
            selectedCheats.Remove(link.cheatType);
        }

        cheatActiveWarning.SetActive(selectedCheats != null && selectedCheats.Count > 0);

        if(cheatSelected != null)
        {
            cheatSelected(selectedCheats.ToArray());
        }
    }

    /// <summary>
    /// Lock states are recomputed from the local player's unlocks on every activation. The NONE
    /// entry is always locked.
    /// </summary>
    public override void SetActive(bool b)
    {
        base.SetActive(b);
        if(b)
        {
            cheatActiveWarning.SetActive(selectedCheats != null && selectedCheats.Count > 0);
            for(int i = 0; i < toggles.Count; ++i)
            {
                if(toggles[i].cheatType == Disease.ECheatType.NONE)
                {
                    toggles[i].Lock(true);
                }
                else
                {
                    toggles[i].Lock(!CGameManager.localPlayerInfo.GetCheatUnlocked(toggles[i].cheatType));
                }

                toggles[i].SetCompletion(CGameManager.localPlayerInfo.GetCheatCompletion(toggles[i].cheatType));
            }
        }
    }
    /// <summary>
    /// Only the CONTINUE action saves. Any other action type is just logged.
    /// </summary>
    void PressContinue(CActionManager.ActionType type)
    {
        Debug.Log("CONTINUE: " + type);
        if (type == CActionManager.ActionType.CONTINUE)
        {
            SaveSettings();
        }
    }

    /// <summary>
    /// This is the only place the selection reaches the setup screen. Toggle changes alone only
    /// notify cheatSelected, so closing the overlay another way leaves the screen's cheats
    /// unchanged.
    /// </summary>
    public void SaveSettings()
    {
        cgsScreen.SetCheats(selectedCheats.ToArray());
        CUIManager.instance.HideOverlay(this, -1f);
    }
}
