/*
 * Runs the map screen where the player picks the country their disease starts in, before play
 * begins. Each full activation through SetActive clears old selections, registers input listeners
 * and places a fixed or random start country if the setup asks for one. It then opens one of three
 * intro paths: a two-step popup chain in single player, a tutorial module, or the shared popup
 * overlay in multiplayer. Map clicks are ignored until AllowInteraction runs, which usually
 * happens when the last popup closes or a tutorial module completes. OnCountryClick updates the
 * info panel and places a selection bubble, CountrySelected commits the choice, and the P2 methods
 * show a partner's picks.
 */
using UnityEngine;
using System.Collections.Generic;
using BravoVel;

/// <summary>
/// Also implements ITutorial, so the tutorial system can start or finish modules that change what
/// this screen allows.
/// </summary>
public class CCountrySelect : BaseMapScreen, ITutorial
{
	public UIButton pauseButton;
	public UILabel mpDate;
	/// <summary>
	/// Set only when the setup forces a start country. Update clears it on deselect, but only when
	/// the start country is not fixed.
	/// </summary>
	private CountryView mpSelectedCountry;
	public UILabel mpContextTitleText;
	public UILabel mpHealthyText;
	public TooltipPopulationBarObject mpHealthyTooltip;
	public UIScrollBar mpZoomScroll;
	public GameObject mpInfoPanel;
	/// <summary>
	/// Hidden by SetContextWorld. SetContextCountry activates them and fills them through
	/// CountryIcon.SetIcons.
	/// </summary>
	public List<CountryIcon> mpIcons;
	/// <summary>
	/// SetContextCountry gives each border the chosen country; SetContextWorld hides them all.
	/// </summary>
	public List<CountryBorder> mpBorders;
	public CHUDPopupSubScreen popupSubscreen;
	public CHUDMPPopupSubScreen mpPopupSubscreen;
	public GameObject mpPanels;
	public UILabel mpInstructionLabel;
	/// <summary>
	/// Written by SetMPCountdown; ClearMPCountdown sets it to 1.0.
	/// </summary>
	public UISlider mpCountdown;
	public UILabel mpBonusDNALabel;
	public GameObject mpBonusDNAContainer;
	/// <summary>
	/// Gates OnCountryClick. Every full reset in SetActive sets it false, and it becomes true only
	/// through AllowInteraction or the tutorial-state checks in SetActive.
	/// </summary>
	private bool mbAllowInteraction = false;
	/// <summary>
	/// The popup fields are filled in SetActive and kept on the instance because the second popup
	/// is shown later, from SecondMessage or SecondMPMessage, after the first one closes.
	/// </summary>
	private string popup1Title;
	private string popup1Text;
	private string popup2Title;
	private string popup2Text;
	private string popup1Icon;
	private string popup2Icon;

	[Header("Chat")]
	public Transform chatHolder;
	public CChatOverlay chatOverlayPfb;
	/// <summary>
	/// Created once in Setup from chatOverlayPfb. SetActive and PressContinue dereference it with
	/// no null check, so the prefab must be assigned.
	/// </summary>
	public CChatOverlay chatOverlay { get; private set; }

	/// <summary>
	/// Set in Awake and set again on every activation, so it points at whichever instance was
	/// activated most recently.
	/// </summary>
	public static CCountrySelect instance;
    
    /// <summary>
    /// GoToPause sets this false. The next SetActive(true) then returns early and sets it back to
    /// true, so the pause round trip keeps the current selection. While it is false, deactivation
    /// also leaves selections and bubbles in place.
    /// </summary>
    private bool isResetStuff;
    /// <summary>
    /// Counts multiplayer intro popup steps. It is incremented after the first and second overlay
    /// messages and reset to 0 in Setup and on each full activation.
    /// </summary>
    private int popupIndex;
    /// <summary>
    /// Holds the partner's latest bubble. Each preselect or full select replaces it with a new one.
    /// </summary>
    private BonusObject p2BonusObject;

    private void Awake()
    {
        instance = this;
    }

    private void Update()
    {
		// The right mouse button or the controller back action deselects the country at any time,
		// even before interaction is allowed. With a fixed start country, the bubble and stored
		// selection are kept, so only the highlight and the info panel go back to the world view.
		if (Input.GetMouseButtonDown(1) || CSteamControllerManager.instance.GetActionDown(ESteamControllerDigitalAction.main_back_deselect))
		{
            WorldMapController.instance.SetSelectedCountry(null);
			SetContextWorld();
            if (!CGameManager.game.SetupParameters.fixedStartCountry)
            {
                CInterfaceManager.instance.SetUserBubble(null);
                mpSelectedCountry = null;
            }
        }
    }

    /// <summary>
    /// Restores the reset flag and popup counter. The null check on chatOverlay means repeated
    /// Setup calls reuse one chat instance; it is parented to chatHolder with local position and
    /// scale reset so the holder controls its layout.
    /// </summary>
    public override void Setup()
    {
        base.Setup();
        isResetStuff = true;
        popupIndex = 0;

		if (chatOverlayPfb && chatOverlay == null)
		{
			chatOverlay = Instantiate(chatOverlayPfb);
			chatOverlay.transform.parent = chatHolder;
			chatOverlay.transform.localPosition = Vector3.zero;
			chatOverlay.transform.localScale = Vector3.one;
		}
    }

    /// <summary>
    /// EventDelegate.Add appends ZoomCamera to the scrollbar's handlers, while Set replaces any
    /// existing pause-button handlers with GoToPause. Registering with TutorialSystem is what
    /// routes the OnTutorial* callbacks below to this screen.
    /// </summary>
    public override void Initialise()
    {
        base.Initialise();

        EventDelegate.Add(mpZoomScroll.onChange, ZoomCamera);
		EventDelegate.Set(pauseButton.onClick, GoToPause);
        Camera_Zoom.instance.RegisterScrollBar(mpZoomScroll);
        mpPopupSubscreen.SetActive(false);
        TutorialSystem.RegisterInterface(this);
    }
                
	public override void SetActive(bool b)
	{
        Accessibility.AccessibilityMgr.OnScreenSetActive(this, b);
        // Read before base.SetActive changes state, so the deactivate branch can tell whether the
        // screen was actually showing and only then give back the controller cursor.
        bool wasActive = base.isActiveAndEnabled;
		base.SetActive(b);

		if(b == true)
		{
            CSteamControllerManager.instance.UseControllerCursor = true;
            if (instance != this)
			{
				instance = this;
			}

            if(CHUDScreen.instance != null)
            {
                CHUDScreen.instance.AutoCloseChat();
            }


            // Coming back from pause: skip the whole reset, including listener registration,
            // popups and camera reset, and re-arm the flag so the next activation resets normally.
            if (isResetStuff == false)
            {
                isResetStuff = true;
                return;
            }
			
			ClearCountrySelections();
            	
			CInterfaceManager.instance.SetUserBubble(null);
            CInterfaceManager.instance.SetP2UserBubble(null);

            // INPUT_EXIT opens the pause screen and INPUT_CONTINUE closes the chat.
            // OnTutorialBegin removes the exit listener for modules 1A and C1.
            CActionManager.instance.AddListener("INPUT_EXIT", PressReturn, this.gameObject, 0);
			CActionManager.instance.AddListener("INPUT_CONTINUE", PressContinue, this.gameObject, 1);
			
			CUIManager.instance.ClearHistory();

			CInterfaceManager.instance.SetUserBubble(null);

            // startDate goes to the single-argument DateTime constructor, which treats the value
            // as a tick count.
            mpDate.text = CUtils.FormatDateShort(new System.DateTime(World.instance.startDate));

            mpSelectedCountry = null;

            if (CGameManager.game.SetupParameters.fixedStartCountry)
            {
                CountryView selectedCountry = null;
                if (CGameManager.game.SetupParameters.startCountryID == "random")
                {
                    // Random.Range with int arguments excludes the upper bound. With 195
                    // countries, for example, the index is 0 to 194, so every country can be
                    // picked.
                    selectedCountry = CInterfaceManager.instance.GetCountryView(World.instance.countries[Random.Range(0, World.instance.countries.Count)].id);
                }
                else
                {
                    selectedCountry = CInterfaceManager.instance.GetCountryView(CGameManager.game.SetupParameters.startCountryID);
                }

                if (selectedCountry != null)
                {
                    mpSelectedCountry = selectedCountry;
                    SpawnCountryBubble(mpSelectedCountry, mpSelectedCountry.transform.position);
                    WorldMapController.instance.SetSelectedCountry(mpSelectedCountry);
                    SetContextCountry(mpSelectedCountry.GetCountry());
                }
                else
                {
                    // If the configured ID matches no country view, the fixed-start flag is turned
                    // off. Update, OnCountryClick and the code below then treat the session as a
                    // free choice.
                    CGameManager.game.SetupParameters.fixedStartCountry = false;
                }
            }
            else
            {
                // Free choice clears the local, partner and partner-intent highlights. In
                // multiplayer it also tells the game with the literal "notRandom" that no random
                // pick was made.
                mpSelectedCountry = null;
                WorldMapController.instance.SetSelectedCountry(null);
                WorldMapController.instance.SetSelectedCountry(null, CountryView.EOverlayState.P2);
                WorldMapController.instance.SetSelectedCountry(null, CountryView.EOverlayState.P2_INTENT);
                SetContextWorld();

				if (CGameManager.gameType == IGame.GameType.VersusMP)
				{
					((CGameManager.game) as MultiplayerGame).ChooseCountry("notRandom", false);
				}
				else if (CGameManager.gameType == IGame.GameType.CoopMP)
				{
					((CGameManager.game) as CooperativeGame).ChooseCountry("notRandom", false);
				}
			}
            
            Camera_Zoom.instance.SetCameraToDefault();

			mpInfoPanel.SetActive(false);
            // Clicks stay blocked from here until the intro popups or the tutorial module hand
            // control back through AllowInteraction.
            mbAllowInteraction = false;

            CUIManager.instance.popupOverlay.SetActive(false);
            popupIndex = 0;
            // Single player outside the tutorials builds two intro popups. For each title and
            // text, a valid scenario string wins (with %D replaced by the disease name), then the
            // disease's own string, then a default key. Only the disease texts turn escaped "\n"
            // sequences into newlines.
            if (!CGameManager.IsMultiplayerGame)
            {
                if ((CGameManager.gameType != IGame.GameType.Tutorial) && (CGameManager.gameType != IGame.GameType.CureTutorial))
                {
                    popup1Title = string.Empty;
                    popup1Text = string.Empty;
                    popup2Title = string.Empty;
                    popup2Text = string.Empty;
                    popup1Icon = string.Empty;
                    popup2Icon = string.Empty;

                    Scenario scen = CGameManager.game.CurrentLoadedScenario;
                    if (scen != null && CUtils.IsValidScenarioText(scen.scenarioInformation.scenInitPopup1Title))
                    {
                        popup1Title = CLocalisationManager.GetText(scen.scenarioInformation.scenInitPopup1Title).Replace("%D", CGameManager.localPlayerInfo.disease.name);
                    }
                    else if (CUtils.IsValidScenarioText(CGameManager.localPlayerInfo.disease.scenInitPopup1Title))
                    {
                        popup1Title = CLocalisationManager.GetText(CGameManager.localPlayerInfo.disease.scenInitPopup1Title);
                    }
                    else
                    {
                        popup1Title = CLocalisationManager.GetText("IG_Start_Pop_Up_Text_Title");
                    }

                    if (scen != null && CUtils.IsValidScenarioText(scen.scenarioInformation.scenInitPopup1Text))
                    {
                        popup1Text = CLocalisationManager.GetText(scen.scenarioInformation.scenInitPopup1Text).Replace("%D", CGameManager.localPlayerInfo.disease.name);
                    }
                    else if (CUtils.IsValidScenarioText(CGameManager.localPlayerInfo.disease.scenInitPopup1Text))
                    {
                        popup1Text = CLocalisationManager.GetText(CGameManager.localPlayerInfo.disease.scenInitPopup1Text).Replace("\\n", "\n");
                    }
                    else
                    {
                        popup1Text = CLocalisationManager.GetText("You are a new %s. To win, you must evolve and spread across the world - wiping out all humans in the ultimate Plague!").Replace("%s", CGameManager.GetDiseaseNameLoc(CGameManager.localPlayerInfo.disease));
                    }

                    if (scen != null && CUtils.IsValidScenarioText(scen.scenarioInformation.scenInitPopup2Title))
                    {
                        popup2Title = CLocalisationManager.GetText(scen.scenarioInformation.scenInitPopup2Title).Replace("%D", CGameManager.localPlayerInfo.disease.name);
                    }
                    else if (CUtils.IsValidScenarioText(CGameManager.localPlayerInfo.disease.scenInitPopup2Title))
                    {
                        popup2Title = CLocalisationManager.GetText(CGameManager.localPlayerInfo.disease.scenInitPopup2Title);
                    }
                    else
                    {
                        popup2Title = CLocalisationManager.GetText("IG_Start_Title");
                    }

                    if (scen != null && CUtils.IsValidScenarioText(scen.scenarioInformation.scenInitPopup2Text))
                    {
                        popup2Text = CLocalisationManager.GetText(scen.scenarioInformation.scenInitPopup2Text).Replace("%D", CGameManager.localPlayerInfo.disease.name);
                    }
                    else if (CUtils.IsValidScenarioText(CGameManager.localPlayerInfo.disease.scenInitPopup2Text))
                    {
                        popup2Text = CLocalisationManager.GetText(CGameManager.localPlayerInfo.disease.scenInitPopup2Text).Replace("\\n", "\n");
                    }
                    else
                    {
                        popup2Text = CLocalisationManager.GetText("IG_Start_Message");
                    }

                    // A vampire disease with no scenario overrides all four strings. A selected
                    // mission, applied just below, still replaces them afterwards.
                    if (scen == null && CGameManager.localPlayerInfo.disease.diseaseType == Disease.EDiseaseType.VAMPIRE)
                    {
                        popup1Title = CLocalisationManager.GetText("Something is waking...");
                        popup1Text = CLocalisationManager.GetText("Centuries ago, a human close to death was infected by a sentient pathogen, the Shadow Plague. Buried deep underground, the human was slowly consumed and transformed...");
                        popup2Title = CLocalisationManager.GetText("Choose where your vampire emerges");
                        popup2Text = CLocalisationManager.GetText("The Shadow Plague has fully mutated the DNA of its host into a being of great power. Now, driven by eternal hunger, it is time to re-join the world. This time, humanity will fall!");
                    }

                    // popup2Icon starts from a per-disease-type default, then a valid scenario
                    // image overrides it, and only without one a valid disease image does.
                    popup2Icon = "popup_infected";
                    if (CGameManager.localPlayerInfo.disease.diseaseType == Disease.EDiseaseType.VAMPIRE)
                    {
                        popup2Icon = "popup_hand";
                    }

                    if (scen != null && CUtils.IsValidScenarioText(scen.scenarioInformation.scenInitPopup2Image))
                    {
                        popup2Icon = scen.scenarioInformation.scenInitPopup2Image;
                    }
                    else if (CUtils.IsValidScenarioText(CGameManager.localPlayerInfo.disease.scenInitPopup2Image))
                    {
                        popup2Icon = CGameManager.localPlayerInfo.disease.scenInitPopup2Image;
                    }

                    Texture2D scenImage = null;

                    // A selected mission replaces titles and texts but not icons. Each returned
                    // array is read as [0] title and [1] text.
                    if (MissionController.Instance.HasSelectedMission)
                    {
                        string[] popup1Replacement = MissionController.Instance.SelectedMission.GetFirstInGamePopop(CGameManager.localPlayerInfo.disease);
                        popup1Title = popup1Replacement[0];
                        popup1Text = popup1Replacement[1];
                        string[] popup2Replacement = MissionController.Instance.SelectedMission.GetSecondInGamePopop(CGameManager.localPlayerInfo.disease);
                        popup2Title = popup2Replacement[0];
                        popup2Text = popup2Replacement[1];
                    }

                    // Icon order for a scenario without a custom texture: its second-popup image
                    // if valid, otherwise its scenIcon. Official scenarios in cure games swap that
                    // for the cure icon, and an empty result falls back to the generic disease
                    // icon.
                    if (scen != null)
                    {
                        scenImage = scen.customScenarioIcon;

                        // A custom scenario texture takes the place of popup1Icon, which stays empty in
                        // that case.
                        if (scenImage == null)
                        {
                            if (scen != null && CUtils.IsValidScenarioText(scen.scenarioInformation.scenInitPopup2Image))
                            {
                                popup1Icon = scen.scenarioInformation.scenInitPopup2Image;
                            }
                            else
                            {
                                popup1Icon = scen.scenarioInformation.scenIcon;

                                if (CGameManager.IsCureGame && scen.isOfficial)
                                {
                                    popup1Icon = "event_newgame_cure";
                                }

                                if (string.IsNullOrEmpty(popup1Icon))
                                {
                                    popup1Icon = "popup_disease";
                                }
                            }
                        }
                    }
                    else
                    {
                        // Without a scenario, the generic icon is used, the vampire icon replaces
                        // it, and a valid disease image overrides both.
                        popup1Icon = "popup_disease";

                        // show shadow plague icon on vamp
                        if (CGameManager.localPlayerInfo.disease.diseaseType == Disease.EDiseaseType.VAMPIRE)
                        {
                            popup1Icon = "vamp_shadow_plague";
                        }

                        if (CUtils.IsValidScenarioText(CGameManager.localPlayerInfo.disease.scenInitPopup1Image))
                        {
                            popup1Icon = CGameManager.localPlayerInfo.disease.scenInitPopup1Image;
                        }
                    }

                    // Starts the chain: closing this popup calls SecondMessage, which shows the
                    // stored second popup, and closing that calls AllowInteraction. The zoom bar
                    // stays hidden until then.
                    popupSubscreen.SetMessage(popup1Title, popup1Text, popup1Icon, scenImage);
                    popupSubscreen.SetActive(true);
                    popupSubscreen.onClose = SecondMessage;
                    SetActiveSubScreen(popupSubscreen);

                    mpZoomScroll.gameObject.SetActive(false);
                }
                else if (CGameManager.gameType == IGame.GameType.Tutorial)
                {
                	// Tutorial mode gives the intro to module 1A. Its completion in
                	// OnTutorialComplete unlocks clicks.
                	TutorialSystem.CheckModule(() => true, "1A", true);

                    mpZoomScroll.gameObject.SetActive(true);
                    mpInfoPanel.SetActive(true);
                    Camera_Zoom.instance.enabled = true;

                    // The only tutorial state where clicks open at once: 1A done but neither 1B
                    // nor 2A, as when the screen is re-entered partway through the tutorial.
                    if (TutorialSystem.Instance.TutorialState == 1 && TutorialSystem.IsModuleComplete("1A") && !TutorialSystem.IsModuleComplete("1B") && !TutorialSystem.IsModuleComplete("2A"))
                    {
                        mbAllowInteraction = true;
                    }
                }
                else if (CGameManager.gameType == IGame.GameType.CureTutorial)
                {
                    // The cure tutorial runs module C1 the first time. Once C1 is complete, clicks
                    // are allowed straight away without re-showing the controls here.
                    if (!TutorialSystem.IsModuleComplete("C1"))
                    {
                        TutorialSystem.CheckModule(() => true, "C1", true);

                        mpZoomScroll.gameObject.SetActive(true);
                        mpInfoPanel.SetActive(true);
                        Camera_Zoom.instance.enabled = true;
                    }
                    else
                    {
                        mbAllowInteraction = true;
                    }
                }
            }
            else if (popupIndex == 0)
            {
                if (CGameManager.IsCoopMPGame)
                {
                    popup1Title = CLocalisationManager.GetLocalisedText("MP_Coop_Game_Start_Message1_Title");
                    popup1Text = CLocalisationManager.GetLocalisedText("MP_Coop_Game_Start_Message1_Text");
                    popup2Title = CLocalisationManager.GetLocalisedText("MP_Coop_Game_Start_Message2_Title");
                    popup2Text = CLocalisationManager.GetLocalisedText("MP_Coop_Game_Start_Message2_Text");
                }
                else
                {
                    popup1Title = CLocalisationManager.GetLocalisedText("MP_Start_Game_Popup1_Title");
                    popup1Text = CLocalisationManager.GetLocalisedText("MP_Start_Game_Popup1_Text");
                    popup2Title = CLocalisationManager.GetLocalisedText("MP_Start_Game_Popup2_Title");
                    popup2Text = CLocalisationManager.GetLocalisedText("MP_Start_Game_Popup2_Text");
                }

                popup1Icon = "MP_popup_vs";
                popup2Icon = "MP_popup_nexus";

                CUIManager.instance.popupOverlay.SetMessage(popup1Title, popup1Text, popup1Icon);
                CUIManager.instance.popupOverlay.SetActive(true);
                CUIManager.instance.popupOverlay.SetScreenContext(
                    new List<string>()
                    {
                        this.name,
                        "HUDScreenMP"
                    }
                );

                CUIManager.instance.popupOverlay.onNext = SecondMPMessage;
                popupIndex++;
            }

            // Runs after any fixed-start SetContextCountry above, so the panel opens on world
            // totals while the map highlight and bubble for a fixed country stay in place.
            SetContextWorld();

			// Chat only appears in multiplayer games against humans, and it is cleared on each
			// full activation. The instruction label gets its default prompt, which SetMPMessage
			// can replace later.
			if (CGameManager.IsMultiplayerGame && !CGameManager.IsAIGame)
			{
				chatOverlay.gameObject.SetActive(true);
				chatOverlay.Init(CGameManager.game, false, false, 0);

				chatOverlay.Clear();
				mpInstructionLabel.SetText(CLocalisationManager.GetText("MP_Nexus_PickNexus"));
			}
			else
			{
				chatOverlay.gameObject.SetActive(false);
			}

			mpPanels.SetActive(CGameManager.IsMultiplayerGame == true);
		}
		else
		{
			if (wasActive)
			{
				CSteamControllerManager.instance.UseControllerCursor = false;
			}

            // Skipped when leaving for the pause screen, so a partly placed bubble and highlight
            // survive the trip.
            if (isResetStuff)
            {
                ClearCountrySelections();
                CInterfaceManager.instance.SetUserBubble(null);
                CInterfaceManager.instance.SetP2UserBubble(null);
            }
		}
	}

    /// <summary>
    /// Does nothing when there is no local player or no map controller. Otherwise it clears all
    /// three overlay states: local, partner and partner intent.
    /// </summary>
    public void ClearCountrySelections()
    {
        if (CGameManager.localPlayerInfo != null)
        {
            if (WorldMapController.instance != null)
            {
                WorldMapController.instance.SetSelectedCountry(null);
                WorldMapController.instance.SetSelectedCountry(null, CountryView.EOverlayState.P2);
                WorldMapController.instance.SetSelectedCountry(null, CountryView.EOverlayState.P2_INTENT);
            }
        }
    }

    /// <summary>
    /// Shows an external message as the first popup, with disease and country parameters filled
    /// into title and text. Closing it still leads into the stored second popup and then
    /// AllowInteraction.
    /// </summary>
    public void ShowPopup(PopupMessage message)
    {
        string title = CLocalisationManager.GetParameterisedText(message.title, message.diseases, message.countries);
        string text = CLocalisationManager.GetParameterisedText(message.message, message.diseases, message.countries);
        popupSubscreen.SetMessage(title, text, message.icon);
        popupSubscreen.SetActive(true);
        popupSubscreen.onClose = SecondMessage;
        SetActiveSubScreen(popupSubscreen);
    }

	public void Cancel()
	{
        WorldMapController.instance.SetSelectedCountry(null);
		SetContextWorld();
	}

	/// <summary>
	/// Commits the pick. Co-op sends it to the partner first. The bubble is fixed at the clicked
	/// point, and that point is also saved as the country's initial spawn position before the
	/// game's ChooseCountry runs.
	/// </summary>
	public void CountrySelected(CountryView cv, Vector3 bubblePos)
	{
		if (cv != null)
		{
            if (CGameManager.gameType == IGame.GameType.CoopMP)
            {
                ((CGameManager.game) as CooperativeGame).SendSelectedCountry(cv.countryID, bubblePos);
            }

            Country c = cv.GetCountry();
            CInterfaceManager.instance.SelectedCountryView = cv;
            CInterfaceManager.instance.AddForcedPositionBubble(c, bubblePos, BonusIcon.EBonusIconType.INFECT);
            c.initialSpawnPosition = bubblePos;
            CInterfaceManager.instance.ReleaseUserBubbles();
            CGameManager.game.ChooseCountry(cv.name, false);
            // If the double-strain cheat is on and no second start exists after this choice, a
            // prompt is scheduled one second later. Invoke finds it by its method-name string, so
            // renaming that method breaks the call silently.
            if (CGameManager.localPlayerInfo.disease.HasCheat(Disease.ECheatType.DOUBLE_STRAIN) && CGameManager.localPlayerInfo.disease.secondNexus == null)
            {
                Invoke("SecondNexusCheatMessage", 1.0f);
            }
		}
	}


    void SecondNexusCheatMessage()
    {
        string title = CLocalisationManager.GetText("Double Strain Cheat");
		string text = CLocalisationManager.GetText("There are two Patient Zeroes this time! Select a second country for your disease to start in, then pop the start bubble to confirm.");
        string icon = "biohazard_bonus_icon";

        popupSubscreen.SetMessage(title, text, icon);
        popupSubscreen.SetActive(true);
        // Closing this prompt unlocks clicks so the player can place the second start.
        popupSubscreen.onClose = AllowInteraction;
        SetActiveSubScreen(popupSubscreen);
    }


    void SecondMessage()
    {
        popupSubscreen.SetMessage(popup2Title, popup2Text, popup2Icon);
        popupSubscreen.SetActive(true);
        popupSubscreen.onClose = AllowInteraction;
        SetActiveSubScreen(popupSubscreen);
    }

	/// <summary>
	/// In a random-start game, the second message is skipped: the overlay closes, clicks are
	/// unlocked and the game is asked for a "random" country.
	/// </summary>
	void SecondMPMessage(CPopupOverlay popupOverlay)
	{
		if ((CGameManager.gameType == IGame.GameType.VersusMP && ((MultiplayerGame)CGameManager.game).WantRandomGame)
			|| (CGameManager.gameType == IGame.GameType.CoopMP && ((CooperativeGame)CGameManager.game).WantRandomGame))
		{
			popupOverlay.Close();
			AllowInteraction();
            CGameManager.game.ChooseCountry("random", false);
			return;
		}

		popupOverlay.SetMessage(popup2Title, popup2Text, popup2Icon);
		popupOverlay.SetActive(true);
		// Closing the second message unlocks clicks.
		popupOverlay.onClose = AllowInteraction;
		popupIndex++;
	}

	/// <summary>
	/// Hides the popup subscreen by its category, then turns on the zoom bar, info panel, click
	/// gate and camera zoom together.
	/// </summary>
	public void AllowInteraction()
	{
		HideSubScreen(popupSubscreen.category);

		mpZoomScroll.gameObject.SetActive(true);
		mpInfoPanel.SetActive(true);
		mbAllowInteraction = true;
   		Camera_Zoom.instance.enabled = true;
	}

	/// <summary>
	/// Map click handler. It ignores clicks while the camera is scrolling, so a drag that ends over
	/// a country does not select it, and also before interaction is allowed.
	/// </summary>
	public override void OnCountryClick(CountryView cv, Vector3 hit, bool downCountrySameAsUp)
	{
        if(Camera_Zoom.instance.IsScrolling || mbAllowInteraction == false)
		{
			return;
		}

		WorldMapController.instance.SetSelectedCountry(cv);

        if (!CGameManager.game.SetupParameters.fixedStartCountry)
        {
            // Clears the local bubble on every click unless the start is fixed. Clicking empty map
            // therefore removes the bubble and shows world totals.
            CInterfaceManager.instance.SetUserBubble(null);
        }

        if (cv == null)
		{
			SetContextWorld();
			return;
		}
        
		// A country the partner intends or has picked, or any click in a random-start game, only
		// updates the info panel and never gets a local bubble.
		if (cv == CInterfaceManager.instance.P2IntentSelectedCountryView || cv == CInterfaceManager.instance.P2SelectedCountryView
			|| (CGameManager.gameType == IGame.GameType.VersusMP && ((MultiplayerGame)CGameManager.game).WantRandomGame) 
			|| (CGameManager.gameType == IGame.GameType.CoopMP && ((CooperativeGame)CGameManager.game).WantRandomGame))
		{
			SetContextCountry(cv.GetCountry());
			return;
		}

        SetContextCountry(cv.GetCountry());
        
        IPlayerInfo localPlayer = CGameManager.localPlayerInfo;
        bool fixedCountry = CGameManager.game.SetupParameters.fixedStartCountry;
        bool doubleStrainCheat = localPlayer.disease.HasCheat(Disease.ECheatType.DOUBLE_STRAIN) && localPlayer.disease.secondNexus == null;

        // A bubble may be placed when the start is free, or when the double-strain cheat is on and
        // the first start already exists. In multiplayer, the game must also currently allow
        // picking.
        if (!fixedCountry || (doubleStrainCheat && localPlayer.disease.nexus != null))
        {
            if (localPlayer.disease == null || localPlayer.disease.nexus == null || doubleStrainCheat)
            {
				if (CGameManager.gameType == IGame.GameType.VersusMP && !((MultiplayerGame)CGameManager.game).IsAlowedToPickNexus)
				{
					return;
				}
				else if (CGameManager.gameType == IGame.GameType.CoopMP && !((CooperativeGame)CGameManager.game).IsAlowedToPickNexus)
				{
					return;
				}
				
				// Clicking the country that is already the start shows its info without a new
				// bubble. With the double-strain cheat and France as the first start, clicking
				// France places nothing, while clicking Spain places the second bubble.
				if ((localPlayer.disease.nexus == null) || (localPlayer.disease.nexus.id != cv.countryID))
				{
					SpawnCountryBubble(cv, hit);

					// In the tutorial, the clicked country's localised name fills the "country"
					// placeholder of the next module (2A or C3). During 1B the tutorial coroutine
					// is also restarted to move on.
					if (TutorialSystem.IsModuleActive("1B"))
					{
						TutorialSystem.SetLocalisedDictionary("2A", new Dictionary<string, string>() { { "country", CLocalisationManager.GetText(cv.GetCountry().name) } });
						PIETutorialSystem sys = (PIETutorialSystem)TutorialSystem.Instance;
						sys.StartCoroutine(sys.UpdateTutorial());
					}

					if (TutorialSystem.IsModuleActive("C2"))
					{
						TutorialSystem.SetLocalisedDictionary("C3", new Dictionary<string, string>() { { "country", CLocalisationManager.GetText(cv.GetCountry().name) } });
					}
				}
            }
		}
	}

    /// <summary>
    /// Shows the partner's tentative pick with the intent highlight and a bubble the local player
    /// cannot click. It replaces any earlier partner bubble.
    /// </summary>
    public void OnP2PreselectCountry(Country country, Vector3 position)
    {
        CountryView cv = CInterfaceManager.instance.GetCountryView(country.id);
        WorldMapController.instance.SetSelectedCountry(cv, CountryView.EOverlayState.P2_INTENT);

        BonusIcon bonusIcon = new BonusIcon();
        bonusIcon.disableAutoHide = true;
        bonusIcon.type = BonusIcon.EBonusIconType.COUNTRY_SELECT_P2_INTENTION;
        p2BonusObject = BonusObject.CreateBonus(bonusIcon.type, bonusIcon.disease);
        p2BonusObject.Initialise(bonusIcon, cv, position);
        p2BonusObject.SetUnclickable(true);
        CInterfaceManager.instance.SetP2UserBubble(p2BonusObject);
    }

    /// <summary>
    /// Same as the preselect, but with the final-selection highlight and bubble type for the
    /// partner's committed pick.
    /// </summary>
    public void OnP2FullySelectCountry(Country country, Vector3 position)
    {
        CountryView cv = CInterfaceManager.instance.GetCountryView(country.id);
        WorldMapController.instance.SetSelectedCountry(cv, CountryView.EOverlayState.P2);

        BonusIcon bonusIcon = new BonusIcon();
        bonusIcon.disableAutoHide = true;
        bonusIcon.type = BonusIcon.EBonusIconType.COUNTRY_SELECT_P2_SELECTED;
        p2BonusObject = BonusObject.CreateBonus(bonusIcon.type, bonusIcon.disease);
        p2BonusObject.Initialise(bonusIcon, cv, position);
        p2BonusObject.SetUnclickable(true);
        CInterfaceManager.instance.SetP2UserBubble(p2BonusObject);
    }

    /// <summary>
    /// Places the local player's selection bubble. Co-op also sends it to the partner as an intent,
    /// and the partner shows it through OnP2PreselectCountry.
    /// </summary>
    private void SpawnCountryBubble(CountryView countryView, Vector3 position)
    {
        BonusIcon bonusIcon = new BonusIcon();
		bonusIcon.disableAutoHide = true;
        bonusIcon.type = BonusIcon.EBonusIconType.COUNTRY_SELECT;
        BonusObject bonusObject = BonusObject.CreateBonus(bonusIcon.type, bonusIcon.disease);
        bonusObject.Initialise(bonusIcon, countryView, position);
        CInterfaceManager.instance.SetUserBubble(bonusObject);

        if (CGameManager.gameType == IGame.GameType.CoopMP)
        {
            ((CGameManager.game) as CooperativeGame).SendIntentCountry(countryView.countryID, position);
        }
    }

	/// <summary>
	/// World view of the info panel. The tooltip is hidden in multiplayer; in single player it
	/// formats with group separators, so 7800000000 becomes "7,800,000,000" (the separator depends
	/// on culture). The label itself uses plain ToString with no grouping.
	/// </summary>
	public void SetContextWorld()
	{
		mpContextTitleText.text = CLocalisationManager.GetText("World");
        mpHealthyText.text = World.instance.totalPopulation.ToString();

		if (CGameManager.IsMultiplayerGame)
		{
			mpHealthyTooltip.gameObject.SetActive(false);
        }
		else
		{
			mpHealthyTooltip.gameObject.SetActive(true);
			mpHealthyTooltip.Variables = new Dictionary<string, string>()
			{
				{ "population", string.Format("{0:#,##0}", World.instance.totalPopulation) },
			};
        }

        SetBonusDNA(null);

		//icons
		foreach(CountryIcon icon in mpIcons)
		{
			icon.gameObject.SetActive(false);
		}

		//borders
		foreach(CountryBorder border in mpBorders)
		{
			border.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Accessibility is told about every country, but countries with zero original population
	/// return early, leaving the panel showing its previous content.
	/// </summary>
	public void SetContextCountry(Country country)
	{
        Accessibility.AccessibilityMgr.OnCountryContext(this, country);

        if (country.originalPopulation == 0)
        {
            return;
        }

		SetCountryTitle(country);
		
        mpHealthyText.text = country.totalHealthy.ToString();

		if (CGameManager.IsMultiplayerGame)
		{
			mpHealthyTooltip.gameObject.SetActive(false);
        }
		else
		{
			mpHealthyTooltip.gameObject.SetActive(true);
			mpHealthyTooltip.Variables = new Dictionary<string, string>()
			{
				{ "population", string.Format("{0:#,##0}", country.totalHealthy) },
			};
        }

		//borders
		foreach(CountryBorder border in mpBorders)
		{
			border.Country = country;
		}

		//icons

		for (int i = 0; i < mpIcons.Count; i++)
		{
			mpIcons[i].gameObject.SetActive(true);
		}

		CountryIcon.SetIcons(mpIcons, country);

		CountryStateCamera.instance.UpdateCountryState(country);
	}

	/// <summary>
	/// Virtual so a subclass can change how the panel title is built.
	/// </summary>
	public virtual void SetCountryTitle(Country country)
	{
		mpContextTitleText.text = CLocalisationManager.GetText(country.name);
	}

    /// <summary>
    /// A null view shows "-"; otherwise the label shows the country's start evolution bonus.
    /// </summary>
    public void SetBonusDNA(CountryView countryView)
    {
        if(countryView == null)
        {
            mpBonusDNALabel.text = "-";
        }
        else
        {
            mpBonusDNALabel.text = countryView.GetCountry().startCountryEvoBonus.ToString();
        }
    }
    
	/// <summary>
	/// Passes the scrollbar position straight to the camera as its zoom factor.
	/// </summary>
	private void ZoomCamera()
	{
		Camera_Zoom.instance.SetZoomFactor(mpZoomScroll.value);
	}

    /// <summary>
    /// Reacts only to a press: it closes the popup subscreen if it is showing, through the
    /// subscreen's own close path, so its onClose chain still runs.
    /// </summary>
    private void ClickReturn(CActionManager.ActionType type)
    {
        if (type != CActionManager.ActionType.PRESSED)
        {
            return;
        }

        if (popupSubscreen.gameObject.activeSelf)
        {
            popupSubscreen.OnMessageClose();
        }
    }

    /// <summary>
    /// Only a press opens the pause screen; INVALID and other action types do nothing.
    /// </summary>
    private void PressReturn(CActionManager.ActionType type)
    {
        if (type == CActionManager.ActionType.INVALID)
        {
            return;
        }
        else if (type == CActionManager.ActionType.PRESSED)
        {
            GoToPause();
        }
    }

    /// <summary>
    /// Only a press closes the chat overlay.
    /// </summary>
    private void PressContinue(CActionManager.ActionType type)
    {
        if (type == CActionManager.ActionType.INVALID)
        {
            return;
        }
        else if (type == CActionManager.ActionType.PRESSED)
        {
            chatOverlay.Toggle(false);
        }
    }

	private void GoToPause()
	{
		// Cleared before the pause screen opens, so this screen's deactivation and later
		// reactivation keep the current selection instead of resetting it.
		isResetStuff = false;

		if (CGameManager.IsMultiplayerGame)
		{
			CUIManager.instance.OpenMultiplayerPauseScreen(true);
		}
		else
		{
			CUIManager.instance.OpenPauseScreen(false);
		}
	}

	public void SetMPMessage(string text)
	{
		mpInstructionLabel.text = text;
	}

	/// <summary>
	/// Sets the slider directly; ClearMPCountdown resets it to 1.0.
	/// </summary>
	public void SetMPCountdown(float timer)
	{
		mpCountdown.value = timer;
	}

	public void ClearMPCountdown()
	{
		mpCountdown.value = 1.0f;
	}

	/// <summary>
	/// While intro modules 1A or C1 run, the exit input is removed so it cannot open the pause
	/// screen. Only the next full activation in SetActive registers it again.
	/// </summary>
	public void OnTutorialBegin(BravoVel.Tutorial.Module withModule)
	{
		switch (withModule.Name)
		{
			case "1A":
			case "C1":
				CActionManager.instance.RemoveListener("INPUT_EXIT", PressReturn, this.gameObject);
				break;
		}
	}

	/// <summary>
	/// Completing 1A or C1 unlocks clicks. Completing 1B or C2 starts the next module (2A or C3),
	/// whose country placeholder OnCountryClick has already filled.
	/// </summary>
	public void OnTutorialComplete(BravoVel.Tutorial.Module completedModule)
	{
		switch (completedModule.Name)
		{
			case "1A":
			case "C1":
				AllowInteraction();
				break;

			case "1B":
				TutorialSystem.CheckModule(() => true, "2A", false);
				break;

			case "C2":
				TutorialSystem.CheckModule(() => true, "C3", false);
				break;

			case "2A":
			case "4A":
				break;
		}
	}

	/// <summary>
	/// The remaining tutorial callbacks are empty, so exit, skip, suspend and resume leave this
	/// screen unchanged.
	/// </summary>
	public void OnTutorialModeExit(BravoVel.Tutorial.Module currentModule) { }
	public void OnTutorialSkip(BravoVel.Tutorial.Module skippedModule) { }
	public void OnTutorialSuspend(BravoVel.Tutorial.Module currentModule) { }
	public void OnTutorialResume(BravoVel.Tutorial.Module currentModule) { }
}
