using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The in-game HUD over the world map. A click on the map selects a country, or, while an ability
/// is armed (HudInterfaceMode), aims it: single-target abilities fire on the country clicked;
/// Select* modes take the start first and switch to the matching Send* mode for the destination.
/// It also shows the World's popup messages one at a time, and has the speed, disease screen and
/// pause keys.
/// </summary>
public class CHUDScreen : BaseMapScreen
{
	public static CHUDScreen instance;

	[Header("HUD")]
	public CHUDAbilitySubScreen abilitySubscreen;
	public CHUDGemSubScreen gemSubscreen;
	public CHUDContextSubScreen contextSubScreen;
	public CHUDPopupSubScreen popupSubScreen;
	public CChatOverlay chatOverlay;

	/// <summary>The line drawn from an aimed ability's start to the pointer.</summary>
	public SplineLineApproximater targetLine;

	public string diseaseScreenName = "DiseaseScreen";

	/// <summary>The popup message showing, or null.</summary>
	public PopupMessage activePopup;

	private EHudMode mHudMode = EHudMode.Normal;
	private bool mPausedForPopup;

	/// <summary>Armed modes and the ability each one uses.</summary>
	private static readonly Dictionary<EHudMode, EAbilityType> ModeAbilities = new Dictionary<EHudMode, EAbilityType>
	{
		{ EHudMode.Reanimate, EAbilityType.reanimate },
		{ EHudMode.SelectHorde, EAbilityType.zombie_horde },
		{ EHudMode.SendHorde, EAbilityType.zombie_horde },
		{ EHudMode.SelectApeHorde, EAbilityType.move },
		{ EHudMode.SendApeHorde, EAbilityType.move },
		{ EHudMode.SendApeColony, EAbilityType.move },
		{ EHudMode.ApeCreateColony, EAbilityType.create_colony },
		{ EHudMode.ApeRampage, EAbilityType.rampage },
		{ EHudMode.SelectUnscheduledFlight, EAbilityType.unscheduled_flight },
		{ EHudMode.SendUnscheduledFlight, EAbilityType.unscheduled_flight },
		{ EHudMode.ImmuneShock, EAbilityType.immune_shock },
		{ EHudMode.BenignMimic, EAbilityType.benign_mimic },
		{ EHudMode.InfectBoost, EAbilityType.infect_boost },
		{ EHudMode.LethalBoost, EAbilityType.lethal_boost },
		{ EHudMode.NukeStrike, EAbilityType.nuke },
		{ EHudMode.BloodRage, EAbilityType.bloodrage },
		{ EHudMode.SelectVampire, EAbilityType.vampiretravel },
		{ EHudMode.SendVampire, EAbilityType.vampiretravel },
		{ EHudMode.CreateCastle, EAbilityType.castle },
		{ EHudMode.SendInvestigationTeam, EAbilityType.investigation_team },
		{ EHudMode.RaisePriority, EAbilityType.raise_priority },
		{ EHudMode.EconomicSupport, EAbilityType.economic_support },
		{ EHudMode.Alignment, EAbilityType.alignment_aa },
		{ EHudMode.Shatter, EAbilityType.shatter_aa },
		{ EHudMode.Meteor, EAbilityType.meteorite_aa },
		{ EHudMode.AntivaxAgenda, EAbilityType.antivax_agenda_aa },
		{ EHudMode.AntivaxCapital, EAbilityType.antivax_capital_aa },
		{ EHudMode.AntivaxConvention, EAbilityType.antivax_convention_aa },
		{ EHudMode.ZombieSummon, EAbilityType.zombie_summon_aa }
	};

	/// <summary>Start-picking modes and the destination mode each one leads to.</summary>
	private static readonly Dictionary<EHudMode, EHudMode> SendModes = new Dictionary<EHudMode, EHudMode>
	{
		{ EHudMode.SelectHorde, EHudMode.SendHorde },
		{ EHudMode.SelectApeHorde, EHudMode.SendApeHorde },
		{ EHudMode.SelectUnscheduledFlight, EHudMode.SendUnscheduledFlight },
		{ EHudMode.SelectVampire, EHudMode.SendVampire }
	};

	/// <summary>What a map click does now. Setting it also points the cursor and the aim line.</summary>
	public EHudMode HudInterfaceMode
	{
		get
		{
			return mHudMode;
		}
		set
		{
			mHudMode = value;
			if ((value == EHudMode.Normal || value == EHudMode.None) && CInterfaceManager.instance != null)
			{
				CInterfaceManager.instance.mpTargetBubbleStart = null;
			}
			if (CInterfaceManager.instance != null)
			{
				CInterfaceManager.instance.cursorState = value;
			}
			if (CSteamControllerManager.instance != null)
			{
				CSteamControllerManager.instance.SetCursorMode(value);
			}
			if (targetLine != null)
			{
				targetLine.SetLineType(value);
			}
		}
	}

	public override void Initialise()
	{
		base.Initialise();
		if (instance == null)
		{
			instance = this;
		}
		abilitySubscreen = abilitySubscreen ?? subScreens.Find((IGameSubScreen s) => s is CHUDAbilitySubScreen) as CHUDAbilitySubScreen;
		gemSubscreen = gemSubscreen ?? subScreens.Find((IGameSubScreen s) => s is CHUDGemSubScreen) as CHUDGemSubScreen;
		contextSubScreen = contextSubScreen ?? subScreens.Find((IGameSubScreen s) => s is CHUDContextSubScreen) as CHUDContextSubScreen;
		popupSubScreen = popupSubScreen ?? subScreens.Find((IGameSubScreen s) => s is CHUDPopupSubScreen) as CHUDPopupSubScreen;
		if (chatOverlay == null)
		{
			chatOverlay = GetComponentInChildren<CChatOverlay>(true);
		}
		CActionManager actions = CActionManager.instance;
		actions.AddListener("INPUT_SPEED1", (CActionManager.ActionType t) => SpeedKey(t, 1), gameObject);
		actions.AddListener("INPUT_SPEED2", (CActionManager.ActionType t) => SpeedKey(t, 2), gameObject);
		actions.AddListener("INPUT_SPEED3", (CActionManager.ActionType t) => SpeedKey(t, 3), gameObject);
		actions.AddListener("INPUT_DISEASE", GoToDisease, gameObject);
		actions.AddListener("INPUT_WORLD", GoToWorld, gameObject);
		actions.AddListener("INPUT_EXIT", GoToPause, gameObject);
	}

	public override void Setup()
	{
		base.Setup();
		activePopup = null;
		mPausedForPopup = false;
		HudInterfaceMode = EHudMode.Normal;
	}

	public override void SetActive(bool b)
	{
		Accessibility.AccessibilityMgr.OnScreenSetActive(this, b);
		if (b)
		{
			instance = this;
		}
		base.SetActive(b);
		if (b)
		{
			HudInterfaceMode = mHudMode;
		}
		else
		{
			AutoCloseChat();
		}
	}

	private void Update()
	{
		if (mHudMode != EHudMode.Normal && mHudMode != EHudMode.None && Input.GetMouseButtonDown(1))
		{
			Default();
		}
		if (activePopup == null)
		{
			ShowNextPopup();
		}
	}

	#region Map and abilities

	/// <summary>Back to plain country selection, with no ability armed.</summary>
	public void Default()
	{
		HudInterfaceMode = EHudMode.Normal;
		if (CInterfaceManager.instance != null)
		{
			CInterfaceManager.instance.mpTargetBubbleStart = null;
		}
		if (abilitySubscreen != null)
		{
			abilitySubscreen.AbilityExit();
		}
		if (gemSubscreen != null)
		{
			gemSubscreen.AbilityExit();
		}
	}

	public override void OnCountryClick(CountryView cv, Vector3 hit, bool downCountrySameAsUp)
	{
		Accessibility.AccessibilityMgr.OnCountryClicked(this, cv);
		if (!downCountrySameAsUp || (CGameManager.game != null && CGameManager.game.CurrentGameState == IGame.GameState.EndGame))
		{
			return;
		}
		CInterfaceManager map = CInterfaceManager.instance;
		switch (mHudMode)
		{
		case EHudMode.None:
		case EHudMode.Normal:
		case EHudMode.Dead:
		case EHudMode.UseEvent:
			SelectCountry(cv);
			return;
		case EHudMode.PlaceGem:
		case EHudMode.MoveGem:
			if (cv != null && gemSubscreen != null)
			{
				map.SelectedCountryView = cv;
				gemSubscreen.UseAbility(hit);
			}
			return;
		}
		if (cv == null || map == null)
		{
			return;
		}
		EHudMode sendMode;
		if (SendModes.TryGetValue(mHudMode, out sendMode))
		{
			if (!map.IsValidHoverState(mHudMode, cv, null))
			{
				Fail();
				return;
			}
			map.mpTargetBubbleStart = cv;
			map.splineStartPosition = hit;
			HudInterfaceMode = sendMode;
			return;
		}
		CountryView start = map.mpTargetBubbleStart;
		bool twoPoint = SendModes.ContainsValue(mHudMode) || mHudMode == EHudMode.SendApeColony || (mHudMode == EHudMode.NukeStrike && start != null);
		if (twoPoint)
		{
			if (start == null || !map.IsValidHoverState(mHudMode, start, cv))
			{
				Fail();
				return;
			}
			UseAbility(new Country[] { start.GetCountry(), cv.GetCountry() }, new Vector3[] { map.splineStartPosition, hit });
			return;
		}
		if (!map.IsValidHoverState(mHudMode, cv, null))
		{
			Fail();
			return;
		}
		UseAbility(new Country[] { cv.GetCountry() }, new Vector3[] { hit });
	}

	/// <summary>Selects the country (null: the world) and shows it in the context panel; a country's panel opens.</summary>
	private void SelectCountry(CountryView cv)
	{
		if (WorldMapController.instance != null)
		{
			WorldMapController.instance.SetSelectedCountry(cv);
		}
		if (contextSubScreen == null)
		{
			return;
		}
		Country country = cv != null ? cv.GetCountry() : null;
		if (country != null)
		{
			contextSubScreen.SetContextCountry(country);
			contextSubScreen.OpenContextScreen();
		}
		else
		{
			contextSubScreen.SetContextWorld();
		}
	}

	/// <summary>
	/// Fires the armed ability. The worm's unscheduled flight is the plane the world launches for
	/// neurax; the ability bar still counts it as the unscheduled flight.
	/// </summary>
	private void UseAbility(IList<Country> countries, IList<Vector3> positions)
	{
		EAbilityType type;
		Disease disease = CGameManager.localPlayerInfo != null ? CGameManager.localPlayerInfo.disease : null;
		if (!ModeAbilities.TryGetValue(mHudMode, out type) || disease == null || World.instance == null)
		{
			Default();
			return;
		}
		World.instance.UseActiveAbility(type == EAbilityType.unscheduled_flight ? EAbilityType.neurax : type, disease, positions, countries);
		if (abilitySubscreen != null)
		{
			abilitySubscreen.UseAbility(type);
		}
		else
		{
			Default();
		}
	}

	private static void Fail()
	{
		if (CSoundManager.instance != null)
		{
			CSoundManager.instance.PlaySFX("aafail");
		}
	}

	#endregion

	#region Popups and chat

	/// <summary>Shows the World's next popup message, pausing while it is read if the options say so.</summary>
	private void ShowNextPopup()
	{
		World world = World.instance;
		if (world == null || popupSubScreen == null || world.popupMessages.Count == 0 || !gameObject.activeInHierarchy)
		{
			return;
		}
		PopupMessage message = world.popupMessages[0];
		world.popupMessages.RemoveAt(0);
		activePopup = message;
		string title = CLocalisationManager.GetParameterisedText(message.title, message.diseases, message.countries);
		string text = CLocalisationManager.GetParameterisedText(message.message, message.diseases, message.countries);
		popupSubScreen.SetMessage(title, text, message.icon);
		popupSubScreen.onClose = OnPopupClosed;
		SetActiveSubScreen(popupSubScreen);
		if (COptionsManager.instance != null && COptionsManager.instance.mbAutoPause && CGameManager.game != null && !CGameManager.game.IsPaused)
		{
			mPausedForPopup = true;
			CGameManager.pausePopup = true;
			CGameManager.SetPaused(true);
		}
	}

	private void OnPopupClosed()
	{
		activePopup = null;
		if (mPausedForPopup)
		{
			mPausedForPopup = false;
			CGameManager.pausePopup = false;
			CGameManager.SetPaused(false);
		}
	}

	/// <summary>Closes the popup message showing, if any.</summary>
	public void ClosePopup()
	{
		if (popupSubScreen != null && popupSubScreen.gameObject.activeSelf)
		{
			popupSubScreen.OnMessageClose();
		}
	}

	/// <summary>Closes the chat when it is open.</summary>
	public void AutoCloseChat()
	{
		if (chatOverlay != null && chatOverlay.isOpen)
		{
			chatOverlay.Hide();
		}
	}

	#endregion

	#region Keys

	private void SpeedKey(CActionManager.ActionType type, int speed)
	{
		if (type == CActionManager.ActionType.START)
		{
			SetSpeed(speed);
		}
	}

	/// <summary>0 pauses; 1 to 3 run the game at that speed (a match with another player agrees its speed, see MultiplayerGame.SetSpeed).</summary>
	public void SetSpeed(int speed)
	{
		if (CGameManager.game == null)
		{
			return;
		}
		// A speed picked while a popup holds the pause is the player's; closing the popup keeps it.
		mPausedForPopup = false;
		CGameManager.game.SetSpeed(Mathf.Clamp(speed, 0, 3));
	}

	/// <summary>Pauses a running game, or lets a paused one run again.</summary>
	private void ToggleSpeed(CActionManager.ActionType type)
	{
		if (type == CActionManager.ActionType.START && CGameManager.game != null)
		{
			CGameManager.SetPaused(!CGameManager.game.IsPaused);
		}
	}

	private void IncreaseSpeed(CActionManager.ActionType type)
	{
		if (type == CActionManager.ActionType.START && CGameManager.game != null)
		{
			SetSpeed(CGameManager.game.WantedSpeed + 1);
		}
	}

	private void DecreaseSpeed(CActionManager.ActionType type)
	{
		if (type == CActionManager.ActionType.START && CGameManager.game != null)
		{
			SetSpeed(CGameManager.game.WantedSpeed - 1);
		}
	}

	/// <summary>Opens the disease screen; coming back returns here.</summary>
	private void GoToDisease(CActionManager.ActionType type)
	{
		if (type != CActionManager.ActionType.START || CUIManager.instance == null)
		{
			return;
		}
		IGameScreen screen = CUIManager.instance.GetModeScreen(diseaseScreenName);
		if (screen != null)
		{
			Default();
			// The HUD's Disease button, where the scene has one, is clicked: the Disease screen steps (6A, 11B) wait for it.
			if (!CUIManager.instance.ClickChooseButton(this, screen))
			{
				CUIManager.instance.SaveBreadcrumbCurrent();
				CUIManager.instance.SetActiveScreen(screen);
			}
		}
	}

	private void GoToWorld(CActionManager.ActionType type)
	{
		if (type == CActionManager.ActionType.START && CUIManager.instance != null)
		{
			Default();
			// The HUD's World button, where the scene has one, is clicked: World screen (19B) waits for it.
			if (!CUIManager.instance.ClickChooseButton(this, CUIManager.instance.GetModeScreen(CUIManager.instance.worldScreenName)))
			{
				CUIManager.instance.OpenWorldScreen();
			}
		}
	}

	/// <summary>Escape first drops an armed ability; otherwise it opens the pause screen.</summary>
	private void GoToPause(CActionManager.ActionType type)
	{
		if (type != CActionManager.ActionType.START || CUIManager.instance == null)
		{
			return;
		}
		if (mHudMode != EHudMode.Normal && mHudMode != EHudMode.None)
		{
			Default();
			return;
		}
		if (CGameManager.IsMultiplayerGame)
		{
			CUIManager.instance.OpenMultiplayerPauseScreen(true);
		}
		else
		{
			CUIManager.instance.OpenPauseScreen(true);
		}
	}

	#endregion
}
