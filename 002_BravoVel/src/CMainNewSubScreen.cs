/*
 * Drives the new-game menu, where the player picks a game mode and starts it. Initialise wires
 * each mode toggle's onChange to OnClickType, and each toggle's image-button click to ToggleClick.
 * Under controller navigation, focus and hover in OnFocusLeftMenu and Update choose the mode
 * instead. Every path ends in SetGameType, which stores the mode in CGameManager.gameType, swaps
 * the standard, cure, outbreak and scenario panels, and fills in their text and artwork. Forward
 * then reads CGameManager.gameType to create a game or open the matching sub-screen. The
 * cureTheWorld flag switches the menu to its cure variant: the default mode, the tutorial button
 * and scenario handling all change with it.
 */
using System.Collections;
using UnityEngine;

public class CMainNewSubScreen : CMainSubScreen, BravoVel.ITutorial
{
	public UIToggle buttonClassic;
	public UIToggle buttonSpeed;
	public UIToggle buttonOfficial;
	public UIToggle buttonCustom;
	public UIToggle buttonTutorial;
	public UIToggle buttonCure;
	public UIToggle buttonSantasLittleHelper;
	public UIToggle buttonUltimateBoardGame;
	public UIToggle buttonOutbreak;
	public UIButton buttonStart;
	public UIButton buttonStartCure;
	public UIButton buttonStartOutbreak;
	public UIButton buttonStartSTWScenario;
	public UIButton buttonStartCureTutorial;
	public UIButton buttonStartTutorial;
	public UIButton moreInformationButtonSTW;
	public UILabel textTypeTitle;
	public UILabel textTypeDescription;
	public UISprite spriteTypeImage;
	public UISprite spriteTypeGlow;
	public CConfirmOverlay mpConfirm;
	public UILabelAutotranslate menuTitleText;
	public GameObject curePanel;
	public GameObject standardPanel;
	public GameObject outbreakPanel;
	public GameObject scenarioPanelSTW;
	public UILabel textTypeTitleCure;
	public UILabel textTypeDescriptionCure;
	public UISprite spriteTypeImageCure;
	public UISprite spriteTypeGlowCure;
	public UILabel textTypeTitleSTWScenario;
	public UILabel textTypeDescriptionSTWScenario;
	public UISprite spriteTypeImageSTWScenario;
	public UIScrollBar STWScenarioDescriptionScrollbar;
	public UILabel cureStartButtonText;

	/// <summary>
	/// Selects the cure variant of the menu: Cure is the default mode, tutorials map to
	/// CureTutorial, and official scenarios run straight from this screen.
	/// </summary>
	private bool cureTheWorld;
	/// <summary>
	/// Copied into COptionsManager.mbExtraPopups when a tutorial starts. The tutorial callbacks at
	/// the end of the class set it when module "1A" begins and when "27B" completes.
	/// </summary>
	private bool tutorialFreePlay;
	/// <summary>
	/// Handle of the SetStartingToggle coroutine. SetActive starts a new one only while this is
	/// null.
	/// </summary>
	private Coroutine startToggleCoroutine;
	/// <summary>
	/// clickTime and lastClicked hold the time and toggle of the last click that did not start a
	/// game. ToggleClick compares against them to detect a double click.
	/// </summary>
	private float clickTime;
	private UIToggle lastClicked;
	/// <summary>
	/// Toggle whose mode was last chosen by a click or by SetActive. ToggleClick needs it to be
	/// non-null before it can forward.
	/// </summary>
	private UIToggle currentToggle;

	public override void Initialise()
	{
		base.Initialise();
		// The tutorial is reached through a start button in the standard menu, but through a mode
		// toggle in the cure menu.
		buttonStartTutorial.gameObject.SetActive(!cureTheWorld);
		buttonTutorial.gameObject.SetActive(cureTheWorld);
		// EventDelegate.Set replaces the delegate list rather than adding to it. Each button ends
		// up with exactly the one handler given here.
		EventDelegate.Set(buttonStart.onClick, Forward);
		EventDelegate.Set(buttonStartCure.onClick, Forward);
		EventDelegate.Set(buttonStartOutbreak.onClick, Forward);
		EventDelegate.Set(buttonClassic.GetComponent<UIImageButton>().onClick, ToggleClick);
		EventDelegate.Set(buttonSpeed.GetComponent<UIImageButton>().onClick, ToggleClick);
		EventDelegate.Set(buttonOfficial.GetComponent<UIImageButton>().onClick, ToggleClick);
		EventDelegate.Set(buttonCustom.GetComponent<UIImageButton>().onClick, ToggleClick);
		EventDelegate.Set(buttonTutorial.GetComponent<UIImageButton>().onClick, ToggleClick);
		EventDelegate.Set(buttonCure.GetComponent<UIImageButton>().onClick, ToggleClick);
		EventDelegate.Set(buttonOutbreak.GetComponent<UIImageButton>().onClick, ToggleClick);
		// onChange fires both when a toggle turns on and when it turns off. OnClickType ignores
		// the turn-off call, so only the newly chosen toggle acts.
		EventDelegate.Set(buttonClassic.onChange, () => OnClickType(IGame.GameType.Classic, null));
		EventDelegate.Set(buttonSpeed.onChange, () => OnClickType(IGame.GameType.SpeedRun, "Click Speed Run"));
		EventDelegate.Set(buttonOfficial.onChange, () => OnClickType(IGame.GameType.Official, "Click Official Scenario"));
		EventDelegate.Set(buttonCustom.onChange, () => OnClickType(IGame.GameType.Custom, "Click Custom Scenario"));
		EventDelegate.Set(buttonTutorial.onChange, () => OnClickType(IGame.GameType.Tutorial, "Click Tutorial"));
		EventDelegate.Set(buttonCure.onChange, () => OnClickType(IGame.GameType.Cure, "Click Cure"));
		EventDelegate.Set(buttonOutbreak.onChange, () => OnClickType(IGame.GameType.Outbreak, "Click Outbreak"));
		EventDelegate.Set(buttonStartCureTutorial.onClick, () => OnClickType(IGame.GameType.CureTutorial, "Click Cure Tutorial"));
		EventDelegate.Set(buttonStartTutorial.onClick, () => OnClickType(IGame.GameType.Tutorial, "Click Tutorial"));
		// The two scenario toggles and their start button are wired only in the cure menu.
		if (cureTheWorld)
		{
			EventDelegate.Set(buttonStartSTWScenario.onClick, Forward);
			EventDelegate.Set(buttonSantasLittleHelper.GetComponent<UIImageButton>().onClick, ToggleClick);
			EventDelegate.Set(buttonUltimateBoardGame.GetComponent<UIImageButton>().onClick, ToggleClick);
			EventDelegate.Set(buttonSantasLittleHelper.onChange, () => OnClickScenarioType(IGame.GameType.Official, "christmas_spirit", "Click Official Scenario"));
			EventDelegate.Set(buttonUltimateBoardGame.onChange, () => OnClickScenarioType(IGame.GameType.Official, "board_game", "Click Official Scenario"));
		}
		BravoVel.TutorialSystem.RegisterInterface(this);
		// Controller focus runs down these six mode toggles in this order. The tutorial and
		// scenario toggles are not part of it.
		FocusGroup focusGroup = new FocusGroup(EFocusGroupAxis.Vertical, new UIWidgetContainer[6]
		{
			buttonClassic.GetComponent<UIImageButton>(),
			buttonOutbreak.GetComponent<UIImageButton>(),
			buttonCure.GetComponent<UIImageButton>(),
			buttonSpeed.GetComponent<UIImageButton>(),
			buttonOfficial.GetComponent<UIImageButton>(),
			buttonCustom.GetComponent<UIImageButton>()
		});
		this.FocusGroupController = new FocusGroupController(EFocusGroupAxis.Horizontal, new FocusGroup[1] { focusGroup });
		focusGroup.OnFocus += OnFocusLeftMenu;
		// Lets an input action open the tutorial for the mode now selected; see PressTutorial.
		CActionManager.instance.AddListener("INPUT_WORLD", PressTutorial, base.gameObject, 1);
	}

	/// <summary>
	/// Acts only when the action type's value is 0. Classic runs the start-tutorial button's click
	/// delegates and Cure runs the cure-tutorial button's, so the same path as clicking them is
	/// taken. Every other mode does nothing.
	/// </summary>
	private void PressTutorial(CActionManager.ActionType actionType)
	{
		if ((int)actionType == 0)
		{
			switch (CGameManager.gameType)
			{
			case IGame.GameType.Classic:
				EventDelegate.Execute(buttonStartTutorial.onClick);
				break;
			case IGame.GameType.Cure:
				EventDelegate.Execute(buttonStartCureTutorial.onClick);
				break;
			case IGame.GameType.Tutorial:
			case IGame.GameType.Custom:
			case IGame.GameType.Official:
			case IGame.GameType.SpeedRun:
			case IGame.GameType.CureTutorial:
			case IGame.GameType.Invalid:
			case IGame.GameType.VersusMP:
			case IGame.GameType.CoopMP:
			case IGame.GameType.Outbreak:
				break;
			}
		}
	}

	/// <summary>
	/// Called when controller focus moves onto a toggle in the left focus group. The mode is taken
	/// from which toggle gained focus. Focus on anything else keeps the current mode, so
	/// SetGameType is skipped.
	/// </summary>
	private void OnFocusLeftMenu(UIWidgetContainer btn)
	{
		// Focus events can arrive while this screen is hidden; they must not change the stored
		// mode then.
		if (!isActiveAndEnabled)
		{
			return;
		}
		UIToggle focusedToggle = btn.GetComponent<UIToggle>();
		IGame.GameType gameType = CGameManager.gameType;
		if (focusedToggle == buttonClassic)
		{
			gameType = IGame.GameType.Classic;
		}
		else if (focusedToggle == buttonSpeed)
		{
			gameType = IGame.GameType.SpeedRun;
		}
		else if (focusedToggle == buttonOfficial)
		{
			gameType = IGame.GameType.Official;
		}
		else if (focusedToggle == buttonCustom)
		{
			gameType = IGame.GameType.Custom;
		}
		else if (focusedToggle == buttonTutorial)
		{
			gameType = IGame.GameType.Tutorial;
		}
		else if (focusedToggle == buttonCure)
		{
			gameType = IGame.GameType.Cure;
		}
		else if (focusedToggle == buttonStartCureTutorial)
		{
			gameType = IGame.GameType.CureTutorial;
		}
		else if (focusedToggle == buttonStartTutorial)
		{
			gameType = IGame.GameType.Tutorial;
		}
		else if (focusedToggle == buttonOutbreak)
		{
			gameType = IGame.GameType.Outbreak;
		}
		if (CGameManager.gameType != gameType)
		{
			SetGameType(gameType);
		}
		// Every toggle is turned off after focus moves. Under controller navigation, focus alone
		// marks the choice, and no toggle stays on.
		buttonClassic.value = false;
		buttonSpeed.value = false;
		buttonOfficial.value = false;
		buttonCustom.value = false;
		buttonTutorial.value = false;
		buttonCure.value = false;
		buttonOutbreak.value = false;
	}

	/// <summary>
	/// Under controller navigation, the hovered toggle picks the mode each frame, in the same way
	/// as OnFocusLeftMenu. SetGameType runs only when the hovered toggle's mode differs from the
	/// stored one, so it is not called every frame.
	/// </summary>
	private void Update()
	{
		if (CSteamControllerManager.instance.controllerNavActive)
		{
			if (CUIManager.instance.IsHovering())
			{
				UIToggle hoveredToggle = CUIManager.instance.GetHover().GetComponent<UIToggle>();
				IGame.GameType gameType = CGameManager.gameType;
				if (hoveredToggle == buttonClassic)
				{
					gameType = IGame.GameType.Classic;
				}
				else if (hoveredToggle == buttonSpeed)
				{
					gameType = IGame.GameType.SpeedRun;
				}
				else if (hoveredToggle == buttonOfficial)
				{
					gameType = IGame.GameType.Official;
				}
				else if (hoveredToggle == buttonCustom)
				{
					gameType = IGame.GameType.Custom;
				}
				else if (hoveredToggle == buttonTutorial)
				{
					gameType = IGame.GameType.Tutorial;
				}
				else if (hoveredToggle == buttonCure)
				{
					gameType = IGame.GameType.Cure;
				}
				else if (hoveredToggle == buttonStartCureTutorial)
				{
					gameType = IGame.GameType.CureTutorial;
				}
				else if (hoveredToggle == buttonStartTutorial)
				{
					gameType = IGame.GameType.Tutorial;
				}
				else if (hoveredToggle == buttonOutbreak)
				{
					gameType = IGame.GameType.Outbreak;
				}
				if (CGameManager.gameType != gameType)
				{
					SetGameType(gameType);
				}
			}
			// This runs every frame while controller navigation is active, even when nothing is
			// hovered. Toggles therefore never stay on in that mode.
			buttonClassic.value = false;
			buttonSpeed.value = false;
			buttonOfficial.value = false;
			buttonCustom.value = false;
			buttonTutorial.value = false;
			buttonCure.value = false;
			buttonOutbreak.value = false;
		}
	}

	public override void SetActive(bool b)
	{
		// Accessibility is told before the base class changes visibility.
		Accessibility.AccessibilityMgr.OnScreenSetActive(this, b);
		base.SetActive(b);
		if (b)
		{
			// The controller path sets the mode without turning any toggle on. It also returns
			// before SetStartingToggle is scheduled.
			if (CSteamControllerManager.instance.controllerNavActive)
			{
				// With controller navigation, a saved type is kept and Invalid falls back to
				// Classic, or to Cure in cureTheWorld.
				SetGameType((CGameManager.gameType == IGame.GameType.Invalid) ? (cureTheWorld ? IGame.GameType.Cure : IGame.GameType.Classic) : CGameManager.gameType);
				if (cureTheWorld)
				{
					SetGameType((CGameManager.gameType == IGame.GameType.Invalid) ? IGame.GameType.Cure : CGameManager.gameType);
				}
				return;
			}
			// The mouse path turns on the toggle that matches the saved mode and records it as
			// currentToggle. For example, a saved Tutorial with cureTheWorld off reaches
			// SetGameType(Tutorial), which calls Forward and starts the tutorial at once. A saved
			// Outbreak matches no case and leaves everything as it was.
			switch (CGameManager.gameType)
			{
			case IGame.GameType.Classic:
			case IGame.GameType.Invalid:
				if (cureTheWorld)
				{
					currentToggle = buttonCure;
					buttonCure.value = true;
					SetGameType(IGame.GameType.Cure);
				}
				else
				{
					currentToggle = buttonClassic;
					buttonClassic.value = true;
					SetGameType(IGame.GameType.Classic);
				}
				break;
			case IGame.GameType.Custom:
				currentToggle = buttonCustom;
				buttonCustom.value = true;
				SetGameType(IGame.GameType.Custom);
				break;
			case IGame.GameType.Official:
				currentToggle = buttonOfficial;
				buttonOfficial.value = true;
				SetGameType(IGame.GameType.Official);
				break;
			case IGame.GameType.SpeedRun:
				currentToggle = buttonSpeed;
				buttonSpeed.value = true;
				SetGameType(IGame.GameType.SpeedRun);
				break;
			case IGame.GameType.Tutorial:
				currentToggle = buttonTutorial;
				buttonTutorial.value = true;
				if (cureTheWorld)
				{
					SetGameType(IGame.GameType.CureTutorial);
				}
				else
				{
					SetGameType(IGame.GameType.Tutorial);
				}
				break;
			case IGame.GameType.Cure:
				currentToggle = buttonCure;
				buttonCure.value = true;
				SetGameType(IGame.GameType.Cure);
				break;
			case IGame.GameType.CureTutorial:
				currentToggle = buttonCure;
				buttonCure.value = true;
				SetGameType(IGame.GameType.CureTutorial);
				break;
			}
		}
		// Runs whether the screen is being shown or hidden. The coroutine is started on
		// CUIManager.instance rather than on this object.
		if (startToggleCoroutine == null)
		{
			startToggleCoroutine = CUIManager.instance.StartCoroutine(SetStartingToggle());
		}
	}

	/// <summary>
	/// A click starts the game straight away when a controller is active. Otherwise two clicks on
	/// the same toggle count as a double click if they come less than 0.3 s apart and the toggle is
	/// still on. Example: a click at 10.0 s records the time, and a second click at 10.2 s on the
	/// same toggle calls Forward. A second click at 10.4 s only records a new time. Nothing happens
	/// until some mode has set currentToggle.
	/// </summary>
	private void ToggleClick()
	{
		if (currentToggle != null)
		{
			if (CSteamControllerManager.instance.controllerActive || (lastClicked == currentToggle && lastClicked.value && Time.realtimeSinceStartup - clickTime < 0.3f))
			{
				Forward();
				return;
			}
			clickTime = Time.realtimeSinceStartup;
			lastClicked = currentToggle;
		}
	}

	private void OnClickType(IGame.GameType gameMode, string analytics = null)
	{
		// Tutorial and CureTutorial come from plain start buttons, so they skip the check that the
		// sending toggle is on. Every other mode acts only on its toggle turning on.
		if (gameMode != IGame.GameType.CureTutorial && gameMode != IGame.GameType.Tutorial && (UIToggle.current == null || !UIToggle.current.value))
		{
			return;
		}
		// Classic passes null, so choosing it sends no analytics event.
		if (!string.IsNullOrEmpty(analytics))
		{
			Analytics.Event(analytics, true);
		}
		// For the two start-button paths, currentToggle takes whatever UIToggle.current holds at
		// that moment.
		currentToggle = UIToggle.current;
		SetGameType(gameMode);
	}

	/// <summary>
	/// Handles a scenario toggle turning on: it looks up the official scenario by id and shows it
	/// in the scenario panel.
	/// </summary>
	private void OnClickScenarioType(IGame.GameType gameMode, string scenarioID, string analytics)
	{
		if (UIToggle.current != null && UIToggle.current.value)
		{
			if (!string.IsNullOrEmpty(analytics))
			{
				Analytics.Event(analytics, true);
			}
			SetGameTypeSTWScenario(gameMode, CGameManager.GetOfficialScenario(scenarioID));
		}
	}

	private void SetGameTypeSTWScenario(IGame.GameType gameMode, ScenarioInformation scenInfo)
	{
		string imageSprite;
		// The "more information" button is pointed at the official sub-screen's MoreInfo, so that
		// sub-screen serves the scenario being shown here.
		EventDelegate.Set(moreInformationButtonSTW.onClick, ((CMainOfficialSubScreen)gameScreen.GetSubScreen("Menu_Sub_Official")).MoreInfo);
		// Unlike SetGameType, the outbreak panel is left as it is, and the scenario panel is shown
		// only for Official.
		CGameManager.gameType = gameMode;
		scenarioPanelSTW.SetActive(gameMode == IGame.GameType.Official);
		curePanel.SetActive(false);
		standardPanel.SetActive(false);
		imageSprite = null;
		// Only the two scenario ids wired in Initialise are handled. Any other id leaves the
		// titles untouched and clears the artwork sprite name, because imageSprite stays null.
		switch (scenInfo.id)
		{
		case "christmas_spirit":
			moreInformationButtonSTW.gameObject.SetActive(false);
			textTypeTitleSTWScenario.text = CLocalisationManager.GetText("Santa's Little Helper");
			textTypeDescriptionSTWScenario.text = CLocalisationManager.GetText("The world is dark and gloomy. Boring governments worldwide have banned holidays, laughter and celebrations. Humanity has forgotten how to have fun - people dress in grey and spend all their time working. Luckily, the Neurax Worm has teamed up with Santa and is determined to infect the whole world with joy and happiness.\nCan Santa's little helper make a miracle happen?");
			imageSprite = "event_christmas";
			((CMainOfficialSubScreen)gameScreen.GetSubScreen("Menu_Sub_Official")).SetCurrentSTWScenario(scenInfo);
			STWScenarioDescriptionScrollbar.value = 0f;
			break;
		case "board_game":
			moreInformationButtonSTW.gameObject.SetActive(true);
			textTypeTitleSTWScenario.text = CLocalisationManager.GetText("Ultimate Board Games");
			textTypeDescriptionSTWScenario.text = CLocalisationManager.GetText("Investors have given you TWO YEARS to design, produce and distribute a new board game. Can you top the sales charts in that time?");
			imageSprite = "event_boardgame";
			((CMainOfficialSubScreen)gameScreen.GetSubScreen("Menu_Sub_Official")).SetCurrentSTWScenario(scenInfo);
			STWScenarioDescriptionScrollbar.value = 0f;
			break;
		}
		spriteTypeImageSTWScenario.spriteName = imageSprite;
		spriteTypeImageSTWScenario.MarkAsChanged();
	}

	/// <summary>
	/// Stores the mode and rebuilds the description panel for it. Some modes act right away:
	/// Tutorial without cureTheWorld, and CureTutorial, both call Forward. The stored mode can
	/// differ from eType, but the switch below still works from eType.
	/// </summary>
	private void SetGameType(IGame.GameType eType)
	{
		string spritePrefix;
		CGameManager.gameType = eType;
		// In the cure menu, Tutorial is stored as CureTutorial, so Forward creates the cure
		// tutorial. The switch still takes the Tutorial case and gives it cure artwork without
		// forwarding.
		if (cureTheWorld && eType == IGame.GameType.Tutorial)
		{
			CGameManager.gameType = IGame.GameType.CureTutorial;
		}
		// Exactly one of the outbreak, cure and standard panels is shown; each mode not named here
		// uses the standard one.
		outbreakPanel.SetActive(eType == IGame.GameType.Outbreak);
		curePanel.SetActive(eType == IGame.GameType.Cure);
		standardPanel.SetActive(eType != IGame.GameType.Cure && eType != IGame.GameType.Outbreak);
		scenarioPanelSTW.SetActive(false);
		spritePrefix = null;
		switch (eType)
		{
		// Invalid and the multiplayer modes stop here, after the mode and panels are set but
		// before any text or artwork changes.
		default:
			return;
		case IGame.GameType.Classic:
			textTypeTitle.text = CLocalisationManager.GetText("FE_Game_Mode_Classic");
			textTypeDescription.text = CLocalisationManager.GetText("FE_Game_Mode_Classic_Text");
			spritePrefix = "Classic_Mode_";
			if (!cureTheWorld)
			{
				buttonStartTutorial.gameObject.SetActive(true);
			}
			break;
		case IGame.GameType.SpeedRun:
			textTypeTitle.text = CLocalisationManager.GetText("Speed Run");
			textTypeDescription.text = CLocalisationManager.GetText("FE_Game_Mode_Speed_Run_Text");
			spritePrefix = "Speedrun_Mode_";
			buttonStartTutorial.gameObject.SetActive(false);
			break;
		case IGame.GameType.Official:
			textTypeTitle.text = CLocalisationManager.GetText("FE_Game_Mode_Official_Scenarios");
			textTypeDescription.text = CLocalisationManager.GetText("FE_Game_Mode_Official_Scenarios_Text");
			if (cureTheWorld)
			{
				spritePrefix = "Scenario_Mode_Cure_";
			}
			else
			{
				spritePrefix = "Scenario_Mode_";
			}
			buttonStartTutorial.gameObject.SetActive(false);
			break;
		case IGame.GameType.Custom:
			textTypeTitle.text = CLocalisationManager.GetText("FE_Game_Mode_Custom_Scenarios");
			textTypeDescription.text = CLocalisationManager.GetText("FE_Game_Mode_Custom_Scenarios_Text");
			spritePrefix = "Custom_Scenario_Mode_";
			buttonStartTutorial.gameObject.SetActive(false);
			break;
		case IGame.GameType.Tutorial:
			textTypeTitle.text = CLocalisationManager.GetText("FE_Help_Tutorial");
			textTypeDescription.text = CLocalisationManager.GetText("FE_Game_Mode_Tutorial_Text");
			spritePrefix = "Tutorial_Mode_";
			// Only the standard menu starts the tutorial on selection; the cure menu waits for a
			// start click.
			if (cureTheWorld)
			{
				spritePrefix = "Tutorial_Mode_Cure_";
			}
			else
			{
				buttonStartTutorial.gameObject.SetActive(false);
				Forward();
			}
			break;
		case IGame.GameType.Cure:
			textTypeTitleCure.text = CLocalisationManager.GetText("FE_Game_Mode_Cure");
			textTypeDescriptionCure.text = CLocalisationManager.GetText("Can you save the world?");
			break;
		// Outbreak writes its text into the cure labels.
		case IGame.GameType.Outbreak:
			textTypeTitleCure.text = CLocalisationManager.GetText("Outbreak");
			textTypeDescriptionCure.text = CLocalisationManager.GetText("Can you save the world?");
			break;
		case IGame.GameType.CureTutorial:
			textTypeTitleCure.text = CLocalisationManager.GetText("FE_Help_Tutorial");
			textTypeDescriptionCure.text = CLocalisationManager.GetText("FE_Game_Mode_Tutorial_Text");
			Forward();
			break;
		}
		// The cure start button shows "Play" only when the cure DLC is owned, matching Forward's
		// Cure branch, which opens the DLC page otherwise.
		if (eType == IGame.GameType.Cure)
		{
			cureStartButtonText.text = (Main.HasCureDLC() ? CLocalisationManager.GetText("Play") : CLocalisationManager.GetText("FE_Get_DLC"));
		}
		// Each prefix names a pair of sprites: "A" for the image and "B" for its glow. For
		// example, Classic gives "Classic_Mode_A" and "Classic_Mode_B". Cure and Outbreak set no
		// prefix, so their artwork is left unchanged.
		if (spritePrefix != null && eType != IGame.GameType.Cure && eType != IGame.GameType.Outbreak)
		{
			spriteTypeImage.spriteName = spritePrefix + "A";
			spriteTypeGlow.spriteName = spritePrefix + "B";
			spriteTypeImage.MarkAsChanged();
			spriteTypeImage.MakePixelPerfect();
			spriteTypeGlow.MarkAsChanged();
			spriteTypeGlow.MakePixelPerfect();
		}
	}

	/// <summary>
	/// Acts on the stored CGameManager.gameType, not on any toggle. Some modes create a game
	/// directly, others open a sub-screen, after saving a breadcrumb to this screen. Invalid and
	/// multiplayer modes do nothing.
	/// </summary>
	protected override void Forward()
	{
		switch (CGameManager.gameType)
		{
		case IGame.GameType.Classic:
			CUIManager.instance.SaveBreadcrumbCurrent();
			CGameManager.CreateGame(null, Disease.EDiseaseType.BACTERIA);
			break;
		case IGame.GameType.Outbreak:
			CUIManager.instance.SaveBreadcrumbCurrent();
			CGameManager.CreateGame(null, Disease.EDiseaseType.BACTERIA);
			break;
		case IGame.GameType.Cure:
			// Without the cure DLC, the start button records an analytics event and opens the DLC
			// website instead of starting a game.
			if (Main.HasCureDLC())
			{
				((CUIManager)CUIManager.instance).SaveBreadcrumbCurrent();
				CGameManager.CreateGame(null, Disease.EDiseaseType.BACTERIA);
			}
			else
			{
				Analytics.Event("Click CureDLC NewGame", true);
				((CMainMenuScreen)gameScreen).OpenCureDLCWebsite();
			}
			break;
		case IGame.GameType.SpeedRun:
			CUIManager.instance.SaveBreadcrumbCurrent();
			CUIManager.instance.SetSubScreen(gameScreen.GetSubScreen("Menu_Sub_Speedrun"));
			break;
		case IGame.GameType.Official:
			// The cure menu starts the scenario chosen by SetGameTypeSTWScenario through the
			// official sub-screen. It saves no breadcrumb and never opens that sub-screen.
			if (cureTheWorld)
			{
				((CMainOfficialSubScreen)gameScreen.GetSubScreen("Menu_Sub_Official")).RunScenarioFromSTWMenu();
				break;
			}
			CUIManager.instance.SaveBreadcrumbCurrent();
			CUIManager.instance.SetSubScreen(gameScreen.GetSubScreen("Menu_Sub_Official"));
			break;
		case IGame.GameType.Custom:
			CUIManager.instance.SaveBreadcrumbCurrent();
			CUIManager.instance.SetSubScreen(gameScreen.GetSubScreen("Menu_Sub_Custom"));
			break;
		case IGame.GameType.Tutorial:
		{
			// The options are set, and the tutorial system rewound, before CreateGame. The new
			// tutorial game then starts from the beginning with these settings.
			COptionsManager.instance.mbAutoPause = true;
			COptionsManager.instance.mbExtraPopups = tutorialFreePlay;
			COptionsManager.instance.mbBackPause = false;
			((BravoVel.PIETutorialSystem)BravoVel.TutorialSystem.Instance).ResetAndRewind();
			CGameManager.CreateGame(null, Disease.EDiseaseType.TUTORIAL);
			CGSScreen screen = CUIManager.instance.GetScreen("GameSetupScreen") as CGSScreen;
			CUIManager.instance.SetActiveScreen(screen, 0f, 0f, null, false);
			break;
		}
		case IGame.GameType.CureTutorial:
		{
			COptionsManager.instance.mbAutoPause = true;
			COptionsManager.instance.mbExtraPopups = tutorialFreePlay;
			COptionsManager.instance.mbBackPause = false;
			((BravoVel.PIETutorialSystem)BravoVel.TutorialSystem.Instance).ResetAndRewind();
			CGameManager.CreateGame(null, Disease.EDiseaseType.CURETUTORIAL);
			CGSScreen screen = CUIManager.instance.GetScreen("GameSetupScreen_Cure") as CGSScreen;
			CUIManager.instance.SetActiveScreen(screen, 0f, 0f, null, false);
			break;
		}
		case IGame.GameType.Invalid:
		case IGame.GameType.VersusMP:
		case IGame.GameType.CoopMP:
			break;
		}
	}

	/// <summary>
	/// Waits until the end of the frame, then turns on the default toggle and mode: Cure in the
	/// cure menu, otherwise Classic. This replaces any mode that SetActive chose earlier in the
	/// same frame.
	/// </summary>
	private IEnumerator SetStartingToggle()
	{
		yield return new WaitForEndOfFrame();
		if (cureTheWorld)
		{
			currentToggle = buttonCure;
			buttonCure.value = true;
			SetGameType(IGame.GameType.Cure);
		}
		else
		{
			currentToggle = buttonClassic;
			buttonClassic.value = true;
			SetGameType(IGame.GameType.Classic);
		}
	}

	/// <summary>
	/// Leaving free play when module "1A" begins turns off the extra popups immediately, as well as
	/// for later tutorial starts.
	/// </summary>
	public void OnTutorialBegin(BravoVel.Tutorial.Module withModule)
	{
		string name = withModule.Name;
		if (name == "1A")
		{
			tutorialFreePlay = false;
			COptionsManager.instance.mbExtraPopups = tutorialFreePlay;
		}
	}

	/// <summary>
	/// Completing module "27B" turns the extra popups on. Later tutorial starts from Forward copy
	/// this value again.
	/// </summary>
	public void OnTutorialComplete(BravoVel.Tutorial.Module completedModule)
	{
		string name = completedModule.Name;
		if (name == "27B")
		{
			tutorialFreePlay = true;
			COptionsManager.instance.mbExtraPopups = tutorialFreePlay;
		}
	}

	/// <summary>
	/// The remaining tutorial callbacks have no work to do here; they are empty so the class meets
	/// the tutorial interface.
	/// </summary>
	public void OnTutorialSkip(BravoVel.Tutorial.Module skippedModule)
	{
	}

	public void OnTutorialModeExit(BravoVel.Tutorial.Module currentModule)
	{
	}

	public void OnTutorialSuspend(BravoVel.Tutorial.Module currentModule)
	{
	}

	public void OnTutorialResume(BravoVel.Tutorial.Module currentModule)
	{
	}
}
