/*
 * Extends the HUD context display with ape infection counts and a switch between human and ape
 * views. Setup starts in the first layout with the ape UI hidden. Update polls the disease's
 * apeEscapeFlag, and on any change Refresh reveals the ape UI: SetApeUIVisible then swaps the
 * human bar and text for the second set and shows the toggles. The two buttons and the
 * INPUT_APE_TOGGLE key set CInterfaceManager's TabMode. UpdateApeState then flashes the matching
 * tween for one second and swaps which toggle button and text are shown. The country and world
 * refreshes fill the ape numbers only in APES mode.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Accessibility;
using UnityEngine;

public class CHUDSimianContextSubScreen : CHUDContextSubScreen
{
    [Header("Percentage Bars")]
    public HudBarObject secondBar;
    public HudBarObject apeBar;
    /// <summary>
    /// Bar that SetBar fills with the simian population; Setup points it at apeBar.
    /// </summary>
    private HudBarObject currentApeBar;

    [Header("Text")]
    public HudTextObject secondText;

    public HudTextObject apeText;

    [Header("Pre/Post Intelligent Apes Anchors")]
    public GameObject firstParent;
    public GameObject secondParent;

    [Header("Toggles")]
    public GameObject togglesParent;

    public GameObject apeToggleParent;
    public GameObject humanToggleParent;

    public UIImageButton apeToggle;
    public UIImageButton humanToggle;
    public UILabel apeToggleKey;

    [Header("Tweens")]
    public TweenAlpha apeFlashTween;

    public TweenAlpha humanFlashTween;

    private HudTextObject currentApeText;
    /// <summary>
    /// Last apeEscapeFlag seen on mpDisease. Update compares against it so Refresh runs once per
    /// change, and the toggle key works only while it equals 1.
    /// </summary>
    private int apeEscapeFlag;

    #region Base

    public override void Initialise()
    {
        base.Initialise();

        EventDelegate.Add(apeToggle.onClick, ApeToggle);
        EventDelegate.Add(humanToggle.onClick, HumanToggle);

        // The key action goes to SetHumanApeToggle, which flips the tab mode the same way the
        // buttons do.
        CActionManager.instance.AddListener("INPUT_APE_TOGGLE", SetHumanApeToggle, gameObject);
    }

    public override void SetActive(bool active)
    {
        AccessibilityMgr.OnScreenSetActive(this, active);
        base.SetActive(active);
        if (active)
        {
            CheckAbilities();
        }
        else
        {
            // Cancels any pending StopFlash and hides and rewinds both tweens, so no flash is left
            // half-played when the screen returns.
            StopAllCoroutines();
            apeFlashTween.gameObject.SetActive(false);
            apeFlashTween.Reset(true);
            humanFlashTween.gameObject.SetActive(false);
            humanFlashTween.Reset(true);
        }
    }

    public override void Setup()
    {
        base.Setup();

        // Both must be set before the two calls below: SetApeUIVisible may call SetBar, which
        // reads currentApeBar, and UpdateApeState reads currentApeText.
        currentApeBar = apeBar;
        currentApeText = apeText;

        apeEscapeFlag = 0;
        // Forced hide: shows the ape toggle button, redraws the bars if a game is in progress and
        // hides the toggles, whatever the disease's state.
        SetApeUIVisible(false, true);

        UpdateApeState();

        // SetApeUIVisible(false, ...) never touches the anchor groups, so Setup restores the first
        // layout here.
        firstParent.SetActive(true);
        secondParent.SetActive(false);
    }

    public override void Refresh()
    {
        if (mpDisease != null)
        {
            // With force false, a zero flag is a no-op, so Refresh can reveal the ape UI but not
            // hide it; hiding needs a forced call such as the one in Setup.
            SetApeUIVisible(mpDisease.apeEscapeFlag > 0);
        }

        // Re-reads the bound key on every refresh, so a rebinding shows in the label.
        apeToggleKey.text = CActionManager.FriendlyName(CActionManager.instance.ActionGetKey("INPUT_APE_TOGGLE"));

        base.Refresh();
    }

    #endregion

    #region Buttons

    private void ApeToggle()
    {
        // The tab mode is stored on CInterfaceManager, and only in Normal HUD mode do the map
        // highlights follow it.
        CInterfaceManager.instance.TabMode = EHudTabMode.APES;
        if (hudScreen.HudInterfaceMode == EHudMode.Normal)
        {
            CInterfaceManager.instance.SetHighlightMode(Disease.EDiseaseType.SIMIAN_FLU);
            CInterfaceManager.instance.SetCountryHighlights();
        }

        UpdateApeState();
        Refresh();
    }

    private void HumanToggle()
    {
        CInterfaceManager.instance.TabMode = EHudTabMode.NORMAL;
        if (hudScreen.HudInterfaceMode == EHudMode.Normal)
        {
            CInterfaceManager.instance.SetHighlightMode(null);
            CInterfaceManager.instance.SetCountryHighlights();
        }

        UpdateApeState();
        Refresh();
    }

    private void SetHumanApeToggle(CActionManager.ActionType type)
    {
        if (type == CActionManager.ActionType.ACTION_DOWN)
        {
            // Tests the cached copy, so the key does nothing until Update has seen a flag of
            // exactly 1.
            if (apeEscapeFlag == 1)
            {
                if (CInterfaceManager.instance.TabMode == EHudTabMode.APES)
                {
                    HumanToggle();
                }
                else
                {
                    ApeToggle();
                }
            }
        }
    }

    #endregion


    private void UpdateApeState()
    {
        bool apeState = CInterfaceManager.instance.TabMode == EHudTabMode.APES;

        if (gameObject.activeSelf)
        {
            // Cancels an earlier StopFlash so it cannot hide the tween started below before that
            // tween has had its full second.
            StopAllCoroutines();

            humanFlashTween.Reset(false);
            apeFlashTween.Reset(false);

            if (apeState)
            {
                humanFlashTween.gameObject.SetActive(false);
                apeFlashTween.gameObject.SetActive(true);
                apeFlashTween.PlayForward();
                // Unity will not start a coroutine on an inactive object. The tween is then left
                // on until SetActive(false) hides it.
                if (gameObject.activeInHierarchy)
                    StartCoroutine(StopFlash(apeFlashTween));
            }
            else
            {
                apeFlashTween.gameObject.SetActive(false);
                humanFlashTween.gameObject.SetActive(true);
                humanFlashTween.PlayForward();
                if (gameObject.activeInHierarchy)
                    StartCoroutine(StopFlash(humanFlashTween));
            }

            Refresh();
        }

        // Runs even while inactive, so the right button and text are showing when the screen next
        // appears. In APES mode the human button is offered, and the ape button otherwise.
        apeToggleParent.SetActive(!apeState);
        humanToggleParent.SetActive(apeState);

        currentApeText.gameObject.SetActive(apeState);
        currentHumanText.gameObject.SetActive(!apeState);
    }

    private IEnumerator StopFlash(TweenAlpha tween)
    {
        yield return new WaitForSeconds(1.0f);

        tween.gameObject.SetActive(false);
    }

    private void Update()
    {
        // Polling each frame catches the disease's flag changing without any event to listen to.
        if (mpDisease != null && mpDisease.apeEscapeFlag != apeEscapeFlag)
        {
            apeEscapeFlag = mpDisease.apeEscapeFlag;
            Refresh();
        }
    }


    public override void CheckAbilities()
    {
        // While apeEscapeFlag is zero the base ability check is skipped entirely.
        if (mpDisease.apeEscapeFlag > 0)
        {
            SetApeUIVisible(true, true);
            base.CheckAbilities();
        }
    }

    protected override void RefreshContextCountry()
    {
        base.RefreshContextCountry();


        // The base call fills the human numbers; in APES mode the ape text then gets the country's
        // ape counts.
        if (CInterfaceManager.instance.TabMode == EHudTabMode.APES)
        {
            long infected = mpLocalDisease.apeInfectedPopulation;
            long dead = mpLocalDisease.apeDeadPopulation;
            currentApeText.SetInfectedNumber(infected.ToString());
            currentApeText.SetDeadNumber(dead.ToString());
        }
    }

    protected override void RefreshContextWorld()
    {
        base.RefreshContextWorld();

        if (CInterfaceManager.instance.TabMode == EHudTabMode.APES)
        {
            long infected = mpDisease.GetCurrentTotalInfectedApes();
            long dead = mpDisease.GetCurrentTotalDeadApes();
            currentApeText.SetInfectedNumber(infected.ToString());
            currentApeText.SetDeadNumber(dead.ToString());
        }
    }


    public void SetApeUIVisible(bool active, bool force = false)
    {
        // Three cases. (true, any) switches to the second layout and shows the toggles. (false,
        // true) resets the toggle buttons, redraws the bars during a running game and hides the
        // toggles. (false, false) does nothing.
        if (active || force)
        {
            if (!active)
            {
                apeToggleParent.SetActive(true);
                humanToggleParent.SetActive(false);
                if (CGameManager.game && CGameManager.game.CurrentGameState == IGame.GameState.InProgress)
                {
                    SetBar();
                }
            }
            else
            {
                currentHumanBar = secondBar;
                currentHumanText = secondText;
                firstParent.SetActive(false);
                secondParent.SetActive(true);
                if (!force)
                {
                    // Calls base.Refresh and not Refresh, because this class's Refresh calls
                    // SetApeUIVisible again and would recurse without end.
                    base.Refresh();
                }
            }

            togglesParent.SetActive(active);
        }
    }

    protected override void SetBar()
    {
        // currentHumanBar is either the first-layout bar or secondBar, depending on whether
        // SetApeUIVisible(true) has run.
        currentHumanBar.Population = CreatePopulation(Population.Type.Standard);
        currentApeBar.Population = CreatePopulation(Population.Type.Simian);
    }
}
