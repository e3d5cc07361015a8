/*
 * Drives the HUD context panel, which shows population figures for either the whole world or one
 * selected country, and finds newly active abilities for the local disease. SetContextWorld and
 * SetContextCountry set Country and the local disease, update the title, icons and borders, set
 * State (which raises StateChanged) and then call Refresh. Refresh hands off to the world or
 * country refresher, gives the human bar a fresh Population and, while the game is in progress,
 * runs CheckAbilities, which passes each newly active ability to both the ability bar and the help
 * list. Setup must run first, because it fills allAbilities and clears activeAbilities. The class
 * is also a tutorial listener.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using BravoVel;
using BravoVel.Tutorial;

public class CHUDContextSubScreen : IGameSubScreen, ITutorial
{
    public delegate void StateChange(ContextState state);
    public enum ContextState
    {
        World,
        Country
    }

    //UI Elements
    [Header("UI Elements")]
    public HudBarObject humanBar;
    /// <summary>
    /// The bar and text that are actually updated; Setup points them at the serialized humanBar and
    /// humanText.
    /// </summary>
    protected HudBarObject currentHumanBar;
    public HudTextObject humanText;
    protected HudTextObject currentHumanText;
    public UILabel contextTitleText;
    public UIButton buttonContext;
    public UIButton buttonContextBox;
    public GameObject countryContextControllerButton;
    public UISprite countryContextControllerButtonGlyph;
    public DefconObject defconObject;

    [Header("Trait / Border Icons")]
    public List<CountryIcon> mpIcons;
    public List<CountryBorder> borderIcons;

    private ContextState _state;
    /// <summary>
    /// The setter raises StateChanged on every assignment, even when the value does not change.
    /// </summary>
    public ContextState State {
        get { return _state; }
        set {
            _state = value;
            if (StateChanged != null)
                StateChanged(value);
        }
    }
    protected Population.Type PopType { get; set; }
    public Country Country { get; private set; }

    [Header("Ability Screens")]
    public CHUDAbilitySubScreen abilitySubScreen;
    public CHUDAbilitiesHelpSubScreen abilityHelpSubScreen;
    public event StateChange StateChanged;
    protected CHUDScreen hudScreen;
    protected Disease mpDisease;
    protected LocalDisease mpLocalDisease;
    /// <summary>
    /// Only the presence of a key is checked, so each type reaches the sub screens at most once
    /// between Setup calls.
    /// </summary>
    protected IDictionary<EAbilityType, bool> activeAbilities = new Dictionary<EAbilityType, bool>();
    /// <summary>
    /// Every EAbilityType value, filled by Setup. CheckAbilities walks it, so it needs Setup to
    /// have run first.
    /// </summary>
    protected EAbilityType[] allAbilities;

    public override void Initialise()
    {
        base.Initialise();

        hudScreen = (CHUDScreen)gameScreen;

        EventDelegate.Set(buttonContext.onClick, OpenContextScreen);
        EventDelegate.Set(buttonContextBox.onClick, OpenContextScreen);
        // Only an object whose runtime type is exactly this class registers with the tutorial
        // system; derived screens are not registered here.
        if (!(GetType().IsSubclassOf(typeof(CHUDContextSubScreen))))
        {
            TutorialSystem.RegisterInterface(this);
        }
    }
    /// <summary>
    /// Records which sprite set and bar order are applied, so SetActive rewrites them only when the
    /// disease type switches to or from fake news. It starts false, so the normal set is assumed at
    /// first.
    /// </summary>
    private bool UsingFakeNews;
    public override void Setup()
    {
        mpDisease = null;
        if (CGameManager.localPlayerInfo != null)
        {
            mpDisease = CGameManager.localPlayerInfo.disease;
        }

        currentHumanBar = humanBar;
        currentHumanText = humanText;
        allAbilities = (EAbilityType[])Enum.GetValues(typeof(EAbilityType));
        activeAbilities.Clear();
    }

    protected void AddAbility(EAbilityType type)
    {
        // The ability is looked up before the sub screens are checked. The type is marked active
        // even when a sub screen is missing, so the error is logged once and the ability is not
        // retried.
        ActiveAbility aa = CGameManager.game.Abilities[type];
        if (!abilitySubScreen)
        {
            Debug.LogError("Tried to add ability of type '" + type + "' but no subscreen");
        }
        else if (!abilityHelpSubScreen)
        {
            Debug.LogError("Tried to add ability of type '" + type + "' but no help subscreen");
        }
        else
        {
            abilitySubScreen.AddAbility(type, aa);
            abilityHelpSubScreen.AddAbility(type, aa);
        }
        activeAbilities[type] = true;
    }

    public override void SetActive(Boolean active)
    {
        Accessibility.AccessibilityMgr.OnScreenSetActive(this, active);
        //intentionally ignoring texts
        base.SetActive(active);
        if (active)
        {
            // The disease is read again on every activation, and Refresh runs before the fake news
            // check.
            mpDisease = CGameManager.localPlayerInfo.disease;
            Refresh();
            if (mpDisease.diseaseType == Disease.EDiseaseType.FAKE_NEWS)
            { 
                if (!UsingFakeNews)
                {
                    UsingFakeNews = true;
                    currentHumanText.SetInfectedSprite("Deceived");
                    currentHumanText.SetDeadSprite("Informed");
                    // For fake news the bar order is infected, healthy, dead, and the three
                    // sprites are set to match that order.
                    currentHumanBar.SetOrder(new[] { Population.Demographic.Infected, Population.Demographic.Healthy, Population.Demographic.Dead });
                    currentHumanBar.SetSprites("Bar_Infected", "Bar_Default", "Bar_Healthy");
                }
            }
            else
            { 
                if (UsingFakeNews)
                {
                    UsingFakeNews = false; 
                    currentHumanText.SetInfectedSprite("Infected");
                    currentHumanText.SetDeadSprite("Dead");
                    // Restores the normal order (dead, infected, healthy) and its sprites.
                    currentHumanBar.SetOrder(new[] { Population.Demographic.Dead, Population.Demographic.Infected, Population.Demographic.Healthy });
                    currentHumanBar.SetSprites("Bar_Dead", "Bar_Infected", "Bar_Healthy");
                }
            }
        }
    }
    public virtual void CheckAbilities()
    {
        // In the cure tutorial, no abilities are offered until module C10 is complete.
        if (CGameManager.gameType == IGame.GameType.CureTutorial && !TutorialSystem.IsModuleComplete("C10"))
        {
            return;
        }

        for (int i = 0; i < allAbilities.Length; ++i)
        {
            if (!activeAbilities.ContainsKey(allAbilities[i]))
            {
                // The disease is asked about each ability by its enum name.
                if (mpDisease.IsAbilityActive(allAbilities[i].ToString()))
                {
                    AddAbility(allAbilities[i]);
                }
            }
        }
    }

    public override void Refresh()
    {
        // Nothing can be shown until Setup or SetActive has provided a disease and a game exists.
        if (mpDisease == null || CGameManager.game == null)
        {
            return;
        }

        if (State == ContextState.Country)
        {
            RefreshContextCountry();
        }
        else if (State == ContextState.World)
        {
            RefreshContextWorld();
        }

        SetBar();

        // Abilities are checked only while the game is in progress.
        if (CGameManager.game.CurrentGameState == IGame.GameState.InProgress)
            CheckAbilities();
    }

    public void RefreshBorders()
    {
    }

    public void OpenContextScreen()
    {
        // In the cure tutorial, clicking the context area does nothing.
        if (CGameManager.gameType == IGame.GameType.CureTutorial)
        {
            return;
        }

        if (State == ContextState.World)
        {
            CUIManager.instance.OpenWorldScreen();
        }
        else if (State == ContextState.Country)
        {
            // During tutorial module 17A the click advances the tutorial instead;
            // OnTutorialComplete opens the country screen once 17A is done.
            if (CGameManager.IsTutorialGame && TutorialSystem.IsModuleActive("17A")) {
                TutorialSystem.Instance.StartCoroutine((TutorialSystem.Instance as PIETutorialSystem).UpdateTutorial());
                return;
            }
            CUIManager.instance.OpenCountryScreen(Country, mpLocalDisease.disease);
        }
    }

    public virtual void SetContextWorld()
    {
        // The country and local disease are cleared before State changes, so StateChanged handlers
        // and Refresh see the world context.
        Country = null;
        mpLocalDisease = null;
        contextTitleText.text = CLocalisationManager.GetText("World");
        CountryIcon.HideIcons(mpIcons);
        foreach (CountryBorder b in borderIcons)
        {
            b.Country = null;
        }
        State = ContextState.World;
        Refresh();
    }

    protected virtual void RefreshContextWorld()
    {
        // World totals: infections come from the local disease, and deaths come from the whole
        // world.
        long infected = mpDisease.GetCurrentTotalInfected();
        long dead = World.instance.GetTotalDead();

        if(mpDisease.diseaseType == Disease.EDiseaseType.FAKE_NEWS)
        {
            // Under fake news, the dead slot shows the "Healthy" sprite in the world view.
            currentHumanText?.SetDeadSprite("Healthy");
        }
        else
        {
            currentHumanText?.SetDeadSprite("Dead");
        }

        currentHumanText.SetInfectedSprite("Infected");
        currentHumanText.SetInfectedText("Infected");
        currentHumanText.SetInfectedNumber("" + infected);
        currentHumanText.SetDeadNumber("" + dead);
    }

    public virtual void SetContextCountry(Country country)
    {
        Accessibility.AccessibilityMgr.OnCountryContext(this, country);
        Country = country;
        // The local disease is taken for this country before Refresh, which reads it in single
        // player.
        mpLocalDisease = mpDisease.GetLocalDisease(country);
        if(humanBar != null)
        {
            // The bar is hidden for countries whose original population is zero.
            humanBar.gameObject.SetActive(country.originalPopulation > 0);
        }
        SetCountryTitleText(country);

        CountryIcon.SetIcons(mpIcons, Country);

        foreach (CountryBorder b in borderIcons)
        {
            b.Country = Country;
        }
        State = ContextState.Country;
        Refresh();
    }

    public virtual void SetCountryTitleText(Country country)
    {
            string countryName = country.name;
            contextTitleText.text = CLocalisationManager.GetText(countryName);
    }

    protected virtual void RefreshContextCountry()
    {
        // In multiplayer the infected figure is the player's own disease, and the dead figure is
        // the sum of both diseases' kills in this country.
        if (CGameManager.IsMultiplayerGame)
        {
            LocalDisease myLocalDisease = null;
            LocalDisease theirLocalDisease = null;
            if (CGameManager.gameType == IGame.GameType.VersusMP)
            {
                MultiplayerGame versusGame = (MultiplayerGame)CGameManager.game;
                myLocalDisease = Country.GetLocalDisease(versusGame.GetMyDisease());
                theirLocalDisease = Country.GetLocalDisease(versusGame.GetTheirDisease());
            }
            else if (CGameManager.gameType == IGame.GameType.CoopMP)
            {
                CooperativeGame coopGame = (CooperativeGame)CGameManager.game;
                myLocalDisease = Country.GetLocalDisease(coopGame.GetMyDisease());
                theirLocalDisease = Country.GetLocalDisease(coopGame.GetTheirDisease());
            }

            // When dots cannot be seen, the infected slot shows the "Unknown" sprite and text with
            // the country's original population, and the dead total is still shown.
            if (CGameManager.game.CanSeeDots(Country))
            {
                currentHumanText.SetInfectedSprite("Infected");
                currentHumanText.SetInfectedText("IG_Infected");
                currentHumanText.SetInfectedNumber(myLocalDisease.infectedPopulation.ToString());
                currentHumanText.SetDeadNumber((myLocalDisease.killedPopulation + theirLocalDisease.killedPopulation).ToString());
            }
            else
            {
                currentHumanText.SetInfectedSprite("Unknown");
                currentHumanText.SetInfectedText("Stats_Unknown");
                currentHumanText.SetInfectedNumber(Country.originalPopulation.ToString());
                currentHumanText.SetDeadNumber((myLocalDisease.killedPopulation + theirLocalDisease.killedPopulation).ToString());
            }
        }
        else
        {
            // Single player sets only the numbers; the sprites stay as SetActive or
            // RefreshContextWorld left them.
            currentHumanText.SetInfectedNumber("" + mpLocalDisease.infectedPopulation);
            currentHumanText.SetDeadNumber("" + mpLocalDisease.killedPopulation);
        }

        foreach (CountryBorder border in borderIcons)
        {
            border.Refresh();
        }
        
    }

    /// <summary>
    /// Builds the Population from the selected country in the Country state, and from the whole
    /// world otherwise.
    /// </summary>
    protected Population CreatePopulation(Population.Type type)
    {
        if (State == ContextState.Country)
        {
            return new Population(Country, type);
        }
        return new Population(World.instance, type);
    }

    protected virtual void SetBar()
    {
        // A new Population is made on every Refresh, so the bar tracks the current context.
        currentHumanBar.Population = CreatePopulation(Population.Type.Standard);
    }

    public void OnTutorialBegin(Module withModule) { }

    public void OnTutorialComplete(Module completedModule)
    {
        string name = completedModule.Name;
        // Completing tutorial module 17A opens the country screen that the earlier click did not
        // open, but only if a country context is still set.
        if (name == "17A" && Country != null && mpLocalDisease != null)
            CUIManager.instance.OpenCountryScreen(Country, mpLocalDisease.disease);
    }


    public void OnTutorialSkip(Module skippedModule) { }

    public void OnTutorialModeExit(Module currentModule) { }

    public void OnTutorialSuspend(Module currentModule) { }

    public void OnTutorialResume(Module currentModule) { }
}
