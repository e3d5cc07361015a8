/*
 * Runs the in-game active ability bar. AddAbility clones one AbilityButton per ability into a grid
 * and records it in an ordered list, which gives the numeric key slots and controller up/down
 * stepping, and in a map by type, which UseAbility and SetAbilityState use. Keyboard shortcuts and
 * controller up/down actions go through ActionAbility, which checks the cost against the disease's
 * evolution points; mouse clicks go straight to StartAbility. StartAbility puts the HUD into the
 * targeting mode for that ability and highlights its button. Choosing the same ability again, or
 * UseAbility, returns the HUD to Default. Cleanup, run by Setup, destroys every button.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public class CHUDAbilitySubScreen : IGameSubScreen
{
    //UI Elements
    public UILabel title;
    public AbilityButton abilityTemplate;
    public UIGrid abilityParent;
    public UIButton abilityHelp;
    public Animator abilityAnimator;
    public CHUDNecroaSubScreen necroaSubscreen;

    /// <summary>
    /// Kept in the order abilities were added: index i is the slot bound to action
    /// INPUT_ABILITY(i+1) and is the order used for controller up/down stepping.
    /// </summary>
    private List<AbilityButton> abilityButtons = new List<AbilityButton>();
    /// <summary>
    /// Dictionary.Add throws on a duplicate key, so AddAbility must not be called twice for the
    /// same type unless Cleanup runs in between.
    /// </summary>
    private Dictionary<EAbilityType, AbilityButton> abilitiesButtonMap = new Dictionary<EAbilityType, AbilityButton>();
    /// <summary>
    /// Set once the "Show" trigger has played; after that, CheckAbilities uses "ForceShow". Cleanup
    /// resets it, so the first ability after a new setup animates in again.
    /// </summary>
    private Boolean mbHasAnimated;
    /// <summary>
    /// Button whose targeting mode is in progress, or null. AbilityExit clears it, and so does an
    /// ability type that has no HUD mode.
    /// </summary>
    private AbilityButton currentAbility;

    //Ability screens
    public CHUDAbilitiesHelpSubScreen abilityHelpScreen;

    public override void Initialise()
    {
        base.Initialise();
        EventDelegate.Set(abilityHelp.onClick, ShowHelp);
        // Only three shortcut actions are registered; they map to list indices 0, 1 and 2.
        CActionManager.instance.AddListener("INPUT_ABILITY1", (CActionManager.ActionType type) =>
        {
            ActionAbility(type, 0);
        }, gameObject, 0);
        CActionManager.instance.AddListener("INPUT_ABILITY2", (CActionManager.ActionType type) =>
        {
            ActionAbility(type, 1);
        }, gameObject, 0);
        CActionManager.instance.AddListener("INPUT_ABILITY3", (CActionManager.ActionType type) =>
        {
            ActionAbility(type, 2);
        }, gameObject, 0);
        CActionManager.instance.AddListener("SC_INPUT_AA_UP", ActionAbilityUp, gameObject, 0);
        CActionManager.instance.AddListener("SC_INPUT_AA_DOWN", ActionAbilityDown, gameObject, 0);
    }

    public override void Setup()
    {
        base.Setup();
        Cleanup();
    }

    public override void SetActive(Boolean b)
    {
        Accessibility.AccessibilityMgr.OnScreenSetActive(this, b);
        base.SetActive(b);
        if (b)
        {
            // The coroutine is started only when the screen becomes active, because Unity cannot
            // start a coroutine on an inactive object.
            StartCoroutine(CheckAbilities());
        }
    }

    public override void Refresh()
    {
        base.Refresh();
        StartCoroutine(CheckAbilities());
    }

    private IEnumerator CheckAbilities()
    {
        // Waits one frame before laying out the grid, so buttons added or destroyed this frame
        // (Destroy is deferred to the end of the frame) have settled.
        yield return null;
        if (abilityButtons.Count > 0)
        {
            abilityParent.Reposition();
            if (!mbHasAnimated)
            {
                mbHasAnimated = true;
                abilityAnimator.SetTrigger("Show");
            }
            else
            {
                abilityAnimator.SetTrigger("ForceShow");
            }
            // Key labels and their backgrounds are hidden while a controller is active, since they
            // show keyboard key names.
            var steamControllerConnected = CSteamControllerManager.instance.controllerActive;
            for (int i = 0; i < abilityButtons.Count; i++)
            {
                abilityButtons[i].shortcutKey.gameObject.SetActive(!steamControllerConnected);
                abilityButtons[i].keyBackground.gameObject.SetActive(!steamControllerConnected);
                abilityButtons[i].Refresh();
            }
        }
    }

    /// <summary>
    /// The accessibility layer is told first; the button is then cloned, registered in both
    /// collections, announced with the highlight animation and sound, and bound to its key slot.
    /// </summary>
    public void AddAbility(EAbilityType type, ActiveAbility aa)
    {
        Accessibility.AccessibilityMgr.OnAbilityAvailable(this, (int)type, aa);
        GameObject go = NGUITools.AddChild(abilityParent.gameObject, abilityTemplate.gameObject);
        AbilityButton aButton = go.GetComponent<AbilityButton>();
        abilityButtons.Add(aButton);
        abilitiesButtonMap.Add(type, aButton);
        abilityAnimator.SetTrigger("PlayHighlight");
        CSoundManager.instance.PlaySFX("aa_flourish", false);
        // The count after adding gives the 1-based slot. For the third ability this is "3": the
        // button is named "3.Action" and its label comes from the key bound to INPUT_ABILITY3.
        string sKeyName = abilityButtons.Count.ToString();
        aButton.name = sKeyName + ".Action";
        aButton.SetAbility(type, aa, 0.0f, CActionManager.FriendlyName(CActionManager.instance.ActionGetKey("INPUT_ABILITY" + sKeyName, false)));
        EventDelegate.Set(aButton.button.onClick, ClickAbility);
        // Same rule as in SetActive: no coroutine while the object is inactive. Activating the
        // screen runs the layout later.
        if (gameObject.activeInHierarchy)
            StartCoroutine(CheckAbilities());
        // In the cure tutorial, gaining the investigation team after module C10 is complete starts
        // module C11, unless C11 is already active.
        if (CGameManager.gameType == IGame.GameType.CureTutorial && type == EAbilityType.investigation_team && BravoVel.TutorialSystem.IsModuleComplete("C10") && !BravoVel.TutorialSystem.IsModuleActive("C11"))
        {
            BravoVel.TutorialSystem.CheckModule(
                () => true,
                "C11"
            );
        }
    }

    private void ClickAbility()
    {
        // UIButton.current is the button whose click is being handled; its AbilityButton is
        // started. The cost check in ActionAbility is not applied here.
        if (UIButton.current != null)
            StartAbility(UIButton.current.GetComponent<AbilityButton>());
    }


    /// <summary>
    /// Moves the selection one slot up on the START phase. With nothing selected it picks the last
    /// slot; Mathf.Max keeps an empty list at index 0, which ActionAbility then ignores. Example:
    /// with three buttons and slot 2 selected it moves to slot 1; from slot 0 the HUD returns to
    /// Default.
    /// </summary>
    private void ActionAbilityUp(CActionManager.ActionType type)
    {
        if (type != CActionManager.ActionType.START)
            return;
        if(currentAbility == null)
        {
            ActionAbility(type, Mathf.Max(abilityButtons.Count - 1, 0));
            return;
        }
        for(int i = 0; i < abilityButtons.Count; ++i)
        {
            if(abilityButtons[i] == currentAbility)
            {
                int iNext = i - 1;
                if (iNext >= 0)
                {
                    ActionAbility(type, iNext);
                }
                else
                {
                    ((CHUDScreen)gameScreen).Default();
                }
                
                break;
            }
        }
    }

    /// <summary>
    /// Mirror of ActionAbilityUp: with nothing selected it picks slot 0. Example: with three
    /// buttons it steps 0 to 1 to 2, and moving down from slot 2 returns the HUD to Default.
    /// </summary>
    private void ActionAbilityDown(CActionManager.ActionType type)
    {
        if (type != CActionManager.ActionType.START)
            return;
        if (currentAbility == null)
        {
            ActionAbility(type, 0);
            return;
        }
        for (int i = 0; i < abilityButtons.Count; ++i)
        {
            if (abilityButtons[i] == currentAbility)
            {
                int iNext = i + 1;
                if (iNext < abilityButtons.Count)
                {
                    ActionAbility(type, iNext);
                }
                else
                {
                    ((CHUDScreen)gameScreen).Default();
                }
                break;
            }
        }
    }


    /// <summary>
    /// Shared path for the shortcut and controller actions. Indices past the end of the list are
    /// ignored, only the START phase acts, and buttons that are not active in the hierarchy do
    /// nothing.
    /// </summary>
    private void ActionAbility(CActionManager.ActionType type, int id)
    {
        if (id >= abilityButtons.Count)
            return;
        
        if(type == CActionManager.ActionType.START)
        {
            Disease d = CGameManager.localPlayerInfo.disease;
            AbilityButton button = abilityButtons[id];
            if (button.gameObject.activeInHierarchy)
            {
                int abilityCost = CGameManager.GetActiveAbilityCost(button.abilityType, CGameManager.localPlayerInfo.disease);
                if(button.abilityType == EAbilityType.zombie_summon_aa)
                {
                    // Zombie summon costs nothing while any country already has a summon.
                    if (World.instance.countries.Exists(a => a.hasZombieSummon))
                    {
                        abilityCost = 0;
                    }
                }

                // Too few evolution points: a failure sound plays and the HUD mode is not changed.
                if (d.evoPoints < abilityCost)
                {
                    CSoundManager.instance.PlaySFX("aafail");
                    return;
                }

                // Pressing the slot of the ability already in progress cancels it by returning the
                // HUD to Default.
                if (currentAbility != null && currentAbility.abilityType == button.abilityType)
                {
                    ((CHUDScreen)gameScreen).Default();
                }
                else
                {
                    StartAbility(abilityButtons[id]);
                }
            }
        }
    }

    /// <summary>
    /// Also checks for the ability already in progress and returns to Default, because mouse clicks
    /// reach this method without going through ActionAbility. Once the game has ended, no targeting
    /// mode starts.
    /// </summary>
    public void StartAbility(AbilityButton button)
    {
        Accessibility.AccessibilityMgr.OnAbilityStarted(this, button);

        CHUDScreen screen = (CHUDScreen)gameScreen;

        if (currentAbility != null && currentAbility.abilityType == button.abilityType)
        {
            screen.Default();
            return;
        }

        if (World.instance.gameEnded)
        {
            screen.Default();
            return;
        }

        // Maps each ability type to its HUD targeting mode. Setting HudInterfaceMode is what
        // starts the targeting.
        switch (button.abilityType)
        {
            
            case EAbilityType.reanimate:
                screen.HudInterfaceMode = EHudMode.Reanimate;
                break;

            case EAbilityType.zombie_horde:
                screen.HudInterfaceMode = EHudMode.SelectHorde;
                break;

            case EAbilityType.move:
                screen.HudInterfaceMode = EHudMode.SelectApeHorde;
                break;

            case EAbilityType.create_colony:
                screen.HudInterfaceMode = EHudMode.ApeCreateColony;
                break;

            case EAbilityType.rampage:
                screen.HudInterfaceMode = EHudMode.ApeRampage;
                break;

            case EAbilityType.unscheduled_flight:
                screen.HudInterfaceMode = EHudMode.SelectUnscheduledFlight;
                break;

            case EAbilityType.immune_shock:
                screen.HudInterfaceMode = EHudMode.ImmuneShock;
                break;

            case EAbilityType.benign_mimic:
                screen.HudInterfaceMode = EHudMode.BenignMimic;
                break;

            case EAbilityType.infect_boost:
                screen.HudInterfaceMode = EHudMode.InfectBoost;
                break;

            case EAbilityType.lethal_boost:
                screen.HudInterfaceMode = EHudMode.LethalBoost;
                break;

            case EAbilityType.nuke:
                screen.HudInterfaceMode = EHudMode.NukeStrike;
                break;

            case EAbilityType.bloodrage:
                screen.HudInterfaceMode = EHudMode.BloodRage;
                break;

            case EAbilityType.vampiretravel:
                screen.HudInterfaceMode = EHudMode.SelectVampire;
                break;

            case EAbilityType.castle:
                screen.HudInterfaceMode = EHudMode.CreateCastle;
                break;

            case EAbilityType.investigation_team:
                screen.HudInterfaceMode = EHudMode.SendInvestigationTeam;
                break;

            case EAbilityType.raise_priority:
                screen.HudInterfaceMode = EHudMode.RaisePriority;
                break;

            case EAbilityType.economic_support:
                screen.HudInterfaceMode = EHudMode.EconomicSupport;
                break;

            case EAbilityType.alignment_aa:
                screen.HudInterfaceMode = EHudMode.Alignment;
                break;

            case EAbilityType.shatter_aa:
                screen.HudInterfaceMode = EHudMode.Shatter;
                break;

            case EAbilityType.meteorite_aa:
                screen.HudInterfaceMode = EHudMode.Meteor;
                break;

            case EAbilityType.antivax_agenda_aa:
                screen.HudInterfaceMode = EHudMode.AntivaxAgenda;
                break;

            case EAbilityType.antivax_capital_aa:
                screen.HudInterfaceMode = EHudMode.AntivaxCapital;
                break;

            case EAbilityType.antivax_convention_aa:
                screen.HudInterfaceMode = EHudMode.AntivaxConvention;
                break;


            case EAbilityType.zombie_summon_aa:
                screen.HudInterfaceMode = EHudMode.ZombieSummon;
                break;

            default:
                // A type without a mode clears currentAbility and returns, leaving the HUD mode
                // and the highlights unchanged.
                currentAbility = null;
                return;
        }

        // The previous highlight is turned off first, so only the chosen button stays lit.
        if(currentAbility != null)
        {
            currentAbility.highlight.SetActive(false);
        }
        currentAbility = button;
        button.highlight.SetActive(true);
    }

    /// <summary>
    /// Called once an ability has been carried out. The matching button runs DoAbility if one is
    /// registered, and the HUD returns to Default either way.
    /// </summary>
    public void UseAbility(EAbilityType type)
    {
        Accessibility.AccessibilityMgr.OnAbilityUsed(this, (int)type);
        if (abilitiesButtonMap.ContainsKey(type))
        {
            abilitiesButtonMap[type].DoAbility();
        }
        ((CHUDScreen)gameScreen).Default();
    }

    public void SetAbilityState(EAbilityType type, bool state)
    {
        if(abilitiesButtonMap.ContainsKey(type))
        {
            // Types that have no button are ignored.
            abilitiesButtonMap[type].IsActive(state);
        }
    }

    /// <summary>
    /// Turns off every highlight, not only the current one, and clears the selection.
    /// </summary>
    public void AbilityExit()
    {
        for (int i = 0; i < abilityButtons.Count; i++)
        {
            abilityButtons[i].highlight.SetActive(false);
        }
        currentAbility = null;
    }

    /// <summary>
    /// Closes any open popup and marks a pause popup. The game is paused only outside multiplayer.
    /// CloseHelp is handed over as onClose, so closing the help screen undoes both.
    /// </summary>
    public void ShowHelp()
    {
        ((CHUDScreen)gameScreen).ClosePopup();
        CGameManager.pausePopup = true;
        if (!CGameManager.IsMultiplayerGame)
            CGameManager.SetPaused(true);
        abilityHelpScreen.onClose = CloseHelp;
        gameScreen.SetActiveSubScreen(abilityHelpScreen);
    }

    public void CloseHelp()
    {
        CGameManager.pausePopup = false;
        // Unpauses even in multiplayer, where ShowHelp did not pause.
        CGameManager.SetPaused(false);
    }

    public void Cleanup()
    {
        while (abilityButtons.Count > 0)
        {
            // The click handler is removed before each button is destroyed, and entries are taken
            // from the front until the list is empty.
            EventDelegate.Remove(abilityButtons[0].button.onClick, ClickAbility);
            GameObject.Destroy(abilityButtons[0].gameObject);
            abilityButtons.RemoveAt(0);
        }
        // The map is cleared so the same types can be added again, and the animation flag is reset
        // so the next layout plays "Show".
        abilitiesButtonMap.Clear();
        mbHasAnimated = false;
    }

    void Update()
    {
        
    }
}
