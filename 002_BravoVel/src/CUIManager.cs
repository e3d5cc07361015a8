using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Owns the screens and overlays. Both are found among the scene's GameObjects and looked up by
/// GameObject name; each is initialised once, when first registered. One screen is current at a
/// time. The history is a list of breadcrumbs (a screen and the sub-screens it showed) that GoBack
/// returns to, newest first. Focus groups stack: the last pushed one receives gamepad navigation.
/// </summary>
public class CUIManager : MonoBehaviour
{
	/// <summary>What a finished game unlocked, for the unlock popup.</summary>
	public class Unlock
	{
		public Gene gene;
		public Disease.EDiseaseType? disease;
		public IGame.GameType gameType;
	}

	private class Breadcrumb
	{
		public IGameScreen screen;
		public List<IGameSubScreen> subScreens;
	}

	public static CUIManager instance;

	/// <summary>The camera the interface is drawn with; the first camera found when unset.</summary>
	public Camera NGUICamera;

	/// <summary>Screens and overlays registered up front; the scene is searched for the rest.</summary>
	public List<IGameScreen> gameScreens = new List<IGameScreen>();
	public List<CGameOverlay> gameOverlays = new List<CGameOverlay>();

	/// <summary>Shown when the manager starts; nothing is shown when empty.</summary>
	public string startScreenName = "MainMenuScreen";

	[Header("Screen names")]
	public string hudScreenName = "HUDScreen";
	public string worldScreenName = "WorldScreen";
	public string countryScreenName = "CountryScreen";
	public string pauseScreenName = "PauseScreen";
	public string graphScreenName = "GraphScreen";

	[Header("Overlay names")]
	public string redConfirmOverlayName = "Red_Confirm_Overlay";
	public string redSingleButtonConfirmOverlayName = "Red_Confirm_Overlay_Single";
	public string redConfirmImageOverlayName = "Red_Confirm_Image_Overlay";
	public string redConfirmOverlayOutbreakName = "Red_Confirm_Overlay_Outbreak";
	public string standardConfirmOverlayName = "Confirm_Overlay";
	public string cureConfirmOverlayName = "Red_Confirm_Overlay_Cure";
	public string cureDLCOverlayName = "Cure_DLC_Overlay";
	public string outbreakOverlayName = "Outbreak_Overlay";
	public string xenolithOverlayName = "Xenolith_Overlay";
	public string kickstarterConfirmOverlayName = "Kickstarter_Overlay";
	public string mobileConfirmOverlayName = "Mobile_Overlay";
	public string popupOverlayName = "Popup_Overlay";

	/// <summary>Screens by GameObject name.</summary>
	public Dictionary<string, IGameScreen> mGameScreens = new Dictionary<string, IGameScreen>();

	/// <summary>Overlays by GameObject name.</summary>
	public Dictionary<string, CGameOverlay> mGameOverlays = new Dictionary<string, CGameOverlay>();

	/// <summary>Whether the open pause screen lets the game be saved (not before play has begun).</summary>
	public bool pauseCanSave;

	public event Action<IGameScreen> onChangeScreen;

	private readonly HashSet<MonoBehaviour> mInitialised = new HashSet<MonoBehaviour>();
	private readonly List<Breadcrumb> mHistory = new List<Breadcrumb>();
	private readonly List<CGameOverlay> mOpenOverlays = new List<CGameOverlay>();
	private readonly List<FocusGroupController> mFocusStack = new List<FocusGroupController>();
	private IGameScreen mCurrentScreen;
	private bool mStarted;
	private bool mPausedForPauseScreen;

	private void Awake()
	{
		instance = this;
		if (NGUICamera == null)
		{
			NGUICamera = GetComponentInChildren<Camera>(true);
			if (NGUICamera == null)
			{
				NGUICamera = Camera.main;
			}
		}
	}

	private void OnDestroy()
	{
		if (instance == this)
		{
			instance = null;
		}
	}

	private void Start()
	{
		mStarted = true;
		RegisterAll();
		foreach (IGameScreen screen in new List<IGameScreen>(mGameScreens.Values))
		{
			InitialiseOnce(screen);
		}
		foreach (CGameOverlay overlay in new List<CGameOverlay>(mGameOverlays.Values))
		{
			InitialiseOnce(overlay);
		}
		foreach (IGameScreen screen in new List<IGameScreen>(mGameScreens.Values))
		{
			if (screen != mCurrentScreen)
			{
				screen.SetActive(false);
			}
		}
		foreach (CGameOverlay overlay in mGameOverlays.Values)
		{
			if (!mOpenOverlays.Contains(overlay))
			{
				overlay.gameObject.SetActive(false);
			}
		}
		SetupScreens();
		if (mCurrentScreen == null && !string.IsNullOrEmpty(startScreenName))
		{
			IGameScreen start = GetScreen(startScreenName);
			if (start != null)
			{
				SetActiveScreen(start);
			}
		}
	}

	private void Update()
	{
		FocusGroupController focus = ActiveFocusGroup;
		CSteamControllerManager controller = CSteamControllerManager.instance;
		if (focus == null || controller == null || !controller.controllerActive)
		{
			return;
		}
		Vector2 delta;
		if (controller.GetNavigateAction(out delta))
		{
			EFocusGroupDirection dir;
			if (Mathf.Abs(delta.x) > Mathf.Abs(delta.y))
			{
				dir = delta.x > 0f ? EFocusGroupDirection.Right : EFocusGroupDirection.Left;
			}
			else
			{
				dir = delta.y > 0f ? EFocusGroupDirection.Up : EFocusGroupDirection.Down;
			}
			focus.ProcessNavInput(dir);
		}
		if (controller.GetNavigateSelect())
		{
			focus.ProcessSubmit();
		}
	}

	#region Registration

	/// <summary>Registers the listed objects, then every screen and overlay in the scene, active or not.</summary>
	private void RegisterAll()
	{
		foreach (IGameScreen screen in gameScreens)
		{
			AddScreen(screen);
		}
		foreach (CGameOverlay overlay in gameOverlays)
		{
			AddOverlay(overlay);
		}
		List<GameObject> roots = new List<GameObject>(SceneManager.GetSceneAt(0).GetRootGameObjects());
		roots.Add(transform.root.gameObject);
		foreach (GameObject root in roots)
		{
			foreach (IGameScreen screen in root.GetComponentsInChildren<IGameScreen>(true))
			{
				AddScreen(screen);
			}
			foreach (CGameOverlay overlay in root.GetComponentsInChildren<CGameOverlay>(true))
			{
				AddOverlay(overlay);
			}
		}
	}

	/// <summary>A screen joins under its GameObject name; the first one of a name is kept.</summary>
	private void AddScreen(IGameScreen screen)
	{
		if (screen == null || mGameScreens.ContainsKey(screen.name))
		{
			return;
		}
		mGameScreens[screen.name] = screen;
		if (mStarted)
		{
			InitialiseOnce(screen);
		}
	}

	private void AddOverlay(CGameOverlay overlay)
	{
		if (overlay == null || mGameOverlays.ContainsKey(overlay.name))
		{
			return;
		}
		mGameOverlays[overlay.name] = overlay;
		if (mStarted)
		{
			InitialiseOnce(overlay);
		}
	}

	private void InitialiseOnce(MonoBehaviour behaviour)
	{
		if (!mInitialised.Add(behaviour))
		{
			return;
		}
		IGameScreen screen = behaviour as IGameScreen;
		if (screen != null)
		{
			RunSetup(screen.Initialise, screen);
			return;
		}
		CGameOverlay overlay = behaviour as CGameOverlay;
		if (overlay != null)
		{
			RunSetup(overlay.Initialise, overlay);
		}
	}

	/// <summary>Runs Setup on every screen and overlay, so none keeps state from an earlier game.</summary>
	public void SetupScreens()
	{
		if (!mStarted)
		{
			return;
		}
		foreach (IGameScreen screen in new List<IGameScreen>(mGameScreens.Values))
		{
			if (screen != null)
			{
				InitialiseOnce(screen);
				RunSetup(screen.Setup, screen);
			}
		}
		foreach (CGameOverlay overlay in new List<CGameOverlay>(mGameOverlays.Values))
		{
			if (overlay != null)
			{
				InitialiseOnce(overlay);
				RunSetup(overlay.Setup, overlay);
			}
		}
	}

	/// <summary>A screen that fails to initialise or set up is logged, and the others still are.</summary>
	private static void RunSetup(Action setup, MonoBehaviour owner)
	{
		try
		{
			setup();
		}
		catch (Exception e)
		{
			Debug.LogError("CUIManager: setting up " + owner.name + " failed: " + e);
		}
	}

	/// <summary>The screen of that GameObject name; the scene is searched again for a new name.</summary>
	public IGameScreen GetScreen(string name)
	{
		if (string.IsNullOrEmpty(name))
		{
			return null;
		}
		IGameScreen screen;
		if (mGameScreens.TryGetValue(name, out screen) && screen != null)
		{
			return screen;
		}
		RegisterAll();
		return mGameScreens.TryGetValue(name, out screen) && screen != null ? screen : null;
	}

	public CGameOverlay GetOverlay(string name)
	{
		if (string.IsNullOrEmpty(name))
		{
			return null;
		}
		CGameOverlay overlay;
		if (mGameOverlays.TryGetValue(name, out overlay) && overlay != null)
		{
			return overlay;
		}
		RegisterAll();
		return mGameOverlays.TryGetValue(name, out overlay) && overlay != null ? overlay : null;
	}

	public IGameScreen GetCurrentScreen()
	{
		return mCurrentScreen;
	}

	/// <summary>
	/// The mode's own variant of a screen ("_Cure" in cure games, "MP" in multiplayer), or the
	/// plain one when there is no such variant.
	/// </summary>
	public IGameScreen GetModeScreen(string name)
	{
		string suffix = CGameManager.IsCureGame ? "_Cure" : (CGameManager.IsMultiplayerGame ? "MP" : null);
		if (suffix != null)
		{
			IGameScreen variant = GetScreen(name + suffix);
			if (variant != null)
			{
				return variant;
			}
		}
		return GetScreen(name);
	}

	#endregion

	#region Screens and history

	/// <summary>
	/// Makes the screen current. subScreens, when given, are shown instead of its initial ones.
	/// reloadHistory makes the screen go back in history when it activates instead. The fade
	/// times are accepted for the callers; screens switch at once.
	/// </summary>
	public void SetActiveScreen(IGameScreen screen, float fadeOutTime = -1f, float fadeInTime = -1f, List<IGameSubScreen> subScreens = null, bool reloadHistory = false)
	{
		if (screen == null)
		{
			return;
		}
		AddScreen(screen);
		InitialiseOnce(screen);
		IGameScreen previous = mCurrentScreen;
		if (previous != null && previous != screen)
		{
			previous.SetActive(false);
			// Hiding popped the screen's focus group if it was on top; one further down the
			// stack leaves it here.
			if (previous.FocusGroupController != null)
			{
				mFocusStack.Remove(previous.FocusGroupController);
			}
		}
		if (mPausedForPauseScreen && previous != null && previous.name == pauseScreenName && screen != previous)
		{
			mPausedForPauseScreen = false;
			CGameManager.SetPaused(false);
		}
		mCurrentScreen = screen;
		if (subScreens != null)
		{
			screen.overrideSubScreens = new List<IGameSubScreen>(subScreens);
		}
		screen.reloadHistory = reloadHistory;
		screen.SetActive(true);
		if (mCurrentScreen != screen)
		{
			// Activating it went back in history to another screen, which is current now.
			return;
		}
		if (CSteamControllerManager.instance != null)
		{
			CSteamControllerManager.instance.UpdateActionSet(screen);
		}
		if (onChangeScreen != null)
		{
			onChangeScreen(screen);
		}
	}

	public void SetActiveScreen(string screenName, float fadeOutTime = -1f, float fadeInTime = -1f, List<IGameSubScreen> subScreens = null, bool reloadHistory = false)
	{
		IGameScreen screen = GetScreen(screenName);
		if (screen == null)
		{
			Debug.LogError("CUIManager: no screen named " + screenName);
			return;
		}
		SetActiveScreen(screen, fadeOutTime, fadeInTime, subScreens, reloadHistory);
	}

	/// <summary>Shows the sub-screen on its screen, making that screen current first if needed.</summary>
	public void SetSubScreen(IGameSubScreen subScreen)
	{
		if (subScreen == null)
		{
			return;
		}
		IGameScreen owner = subScreen.gameScreen;
		if (owner == null)
		{
			foreach (IGameScreen screen in mGameScreens.Values)
			{
				if (screen != null && screen.subScreens.Contains(subScreen))
				{
					owner = screen;
					break;
				}
			}
		}
		if (owner == null)
		{
			return;
		}
		if (owner != mCurrentScreen)
		{
			SetActiveScreen(owner, -1f, -1f, new List<IGameSubScreen> { subScreen });
		}
		else
		{
			owner.SetActiveSubScreen(subScreen);
		}
	}

	/// <summary>The sub-screen showing in each category of the screen, in the screen's order.</summary>
	private static List<IGameSubScreen> GetShownSubScreens(IGameScreen screen)
	{
		List<IGameSubScreen> shown = new List<IGameSubScreen>();
		HashSet<string> categories = new HashSet<string>();
		foreach (IGameSubScreen subScreen in screen.subScreens)
		{
			if (subScreen == null)
			{
				continue;
			}
			string category = string.IsNullOrEmpty(subScreen.category) ? "main" : subScreen.category;
			if (!categories.Add(category))
			{
				continue;
			}
			IGameSubScreen active = screen.GetActiveSubScreen(category);
			if (active != null)
			{
				shown.Add(active);
			}
		}
		return shown;
	}

	/// <summary>Remembers the current screen with the sub-screens it shows.</summary>
	public void SaveBreadcrumbCurrent()
	{
		if (mCurrentScreen != null)
		{
			SaveBreadcrumb(mCurrentScreen, GetShownSubScreens(mCurrentScreen));
		}
	}

	/// <summary>Remembers a copy of the list, so the caller may reuse it.</summary>
	public void SaveBreadcrumb(IGameScreen screen, List<IGameSubScreen> subScreens)
	{
		if (screen == null)
		{
			return;
		}
		List<IGameSubScreen> copy = new List<IGameSubScreen>();
		if (subScreens != null)
		{
			foreach (IGameSubScreen subScreen in subScreens)
			{
				if (subScreen != null)
				{
					copy.Add(subScreen);
				}
			}
		}
		mHistory.Add(new Breadcrumb { screen = screen, subScreens = copy });
	}

	public void ClearHistory()
	{
		mHistory.Clear();
	}

	/// <summary>Returns to the newest breadcrumb and forgets it; nothing happens with no history.</summary>
	public void GoBack()
	{
		while (mHistory.Count > 0)
		{
			Breadcrumb crumb = mHistory[mHistory.Count - 1];
			mHistory.RemoveAt(mHistory.Count - 1);
			if (crumb.screen == null)
			{
				continue;
			}
			if (crumb.screen == mCurrentScreen)
			{
				crumb.screen.SetActiveSubScreen(null);
				foreach (IGameSubScreen subScreen in crumb.subScreens)
				{
					crumb.screen.SetActiveSubScreen(subScreen);
				}
			}
			else
			{
				SetActiveScreen(crumb.screen, -1f, -1f, crumb.subScreens);
			}
			return;
		}
	}

	/// <summary>
	/// The HUD over the world map, where a game's days are played, from the next frame, once the
	/// screen that started the game is done with it. Nothing goes back from it.
	/// </summary>
	public void OpenHUDScreen()
	{
		StartCoroutine(OpenHUDScreenNextFrame());
	}

	private IEnumerator OpenHUDScreenNextFrame()
	{
		yield return null;
		IGameScreen screen = GetModeScreen(hudScreenName);
		if (screen != null)
		{
			ClearHistory();
			SetActiveScreen(screen);
		}
	}

	public void OpenWorldScreen()
	{
		IGameScreen screen = GetModeScreen(worldScreenName);
		if (screen != null)
		{
			SaveBreadcrumbCurrent();
			SetActiveScreen(screen);
		}
	}

	/// <summary>
	/// Clicks owner's button (ButtonChooseScreen) to the screen, so the tutorial steps that wait for
	/// that click go on; false where owner has no such button.
	/// </summary>
	public bool ClickChooseButton(Component owner, IGameScreen screen)
	{
		ButtonChooseScreen button = screen == null ? null : System.Array.Find(owner.GetComponentsInChildren<ButtonChooseScreen>(), b => b.screenName == screen.name);
		if (button != null)
		{
			button.OnClick();
		}
		return button != null;
	}

	/// <summary>Goes back through owner's button to the newest breadcrumb's screen where owner has one, else as GoBack does.</summary>
	public void GoBack(Component owner)
	{
		if (mHistory.Count == 0 || !ClickChooseButton(owner, mHistory[mHistory.Count - 1].screen))
		{
			GoBack();
		}
	}

	/// <summary>
	/// Shows the country's figures for the disease. A null country means the selected one; a null
	/// disease means the local player's.
	/// </summary>
	public void OpenCountryScreen(Country country, Disease disease)
	{
		if (country == null && CInterfaceManager.instance != null && CInterfaceManager.instance.SelectedCountryView != null)
		{
			country = CInterfaceManager.instance.SelectedCountryView.GetCountry();
		}
		if (disease == null && CGameManager.localPlayerInfo != null)
		{
			disease = CGameManager.localPlayerInfo.disease;
		}
		CCountryScreen screen = GetModeScreen(countryScreenName) as CCountryScreen;
		if (screen == null || country == null || disease == null)
		{
			return;
		}
		screen.SetCountry(country, disease);
		SaveBreadcrumbCurrent();
		SetActiveScreen(screen);
	}

	/// <summary>Opens the graph screen showing only the named graph ("Population", "Disease").</summary>
	public void OpenGraphScreen(string graph)
	{
		IGameScreen screen = GetModeScreen(graphScreenName);
		if (screen == null)
		{
			return;
		}
		SaveBreadcrumbCurrent();
		SetActiveScreen(screen);
		if (screen is SinglePlayerGraphScreen)
		{
			((SinglePlayerGraphScreen)screen).SetGraphExclusive(graph);
		}
		else if (screen is MultiPlayerGraphScreen)
		{
			((MultiPlayerGraphScreen)screen).SetGraphExclusive(graph);
		}
	}

	/// <summary>Pauses a local game and opens the pause screen; Back returns to where it was.</summary>
	public void OpenPauseScreen(bool canSave)
	{
		IGameScreen screen = GetScreen(pauseScreenName);
		if (screen == null)
		{
			return;
		}
		pauseCanSave = canSave;
		SaveBreadcrumbCurrent();
		if (CGameManager.game != null && !CGameManager.game.IsPaused)
		{
			CGameManager.SetPaused(true);
			mPausedForPauseScreen = true;
		}
		SetActiveScreen(screen);
	}

	/// <summary>Opens the pause screen on its multiplayer page; the networked game keeps running.</summary>
	public void OpenMultiplayerPauseScreen(bool saveBreadcrumb)
	{
		IGameScreen screen = GetScreen(pauseScreenName);
		if (screen == null)
		{
			return;
		}
		IGameSubScreen page = screen.subScreens.Find((IGameSubScreen s) => s is CPauseMPSubScreen);
		if (saveBreadcrumb)
		{
			SaveBreadcrumbCurrent();
		}
		pauseCanSave = false;
		SetActiveScreen(screen, -1f, -1f, page != null ? new List<IGameSubScreen> { page } : null);
	}

	#endregion

	#region Overlays

	public CConfirmOverlay redConfirmOverlay => GetOverlay(redConfirmOverlayName) as CConfirmOverlay;
	public CConfirmOverlay redSingleButtonConfirmOverlay => (GetOverlay(redSingleButtonConfirmOverlayName) as CConfirmOverlay) ?? redConfirmOverlay;
	public CConfirmImageOverlay redConfirmImageOverlay => GetOverlay(redConfirmImageOverlayName) as CConfirmImageOverlay;
	public CConfirmOverlay redConfirmOverlayOutbreak => (GetOverlay(redConfirmOverlayOutbreakName) as CConfirmOverlay) ?? redConfirmOverlay;
	public CConfirmOverlay standardConfirmOverlay => (GetOverlay(standardConfirmOverlayName) as CConfirmOverlay) ?? redConfirmOverlay;
	public CConfirmOverlay cureConfirmOverlay => (GetOverlay(cureConfirmOverlayName) as CConfirmOverlay) ?? redConfirmOverlay;
	public CConfirmOverlay cureDLCOverlay => (GetOverlay(cureDLCOverlayName) as CConfirmOverlay) ?? redConfirmOverlay;
	public CConfirmOverlay outbreakOverlay => (GetOverlay(outbreakOverlayName) as CConfirmOverlay) ?? redConfirmOverlay;
	public CConfirmOverlay xenolithOverlay => (GetOverlay(xenolithOverlayName) as CConfirmOverlay) ?? redConfirmOverlay;
	public CConfirmOverlay kickstarterConfirmOverlay => (GetOverlay(kickstarterConfirmOverlayName) as CConfirmOverlay) ?? redConfirmOverlay;
	public CConfirmOverlay mobileConfirmOverlay => (GetOverlay(mobileConfirmOverlayName) as CConfirmOverlay) ?? redConfirmOverlay;
	public CPopupOverlay popupOverlay => GetOverlay(popupOverlayName) as CPopupOverlay;

	public void ShowOverlay(CGameOverlay overlay, float fadeInTime = -1f)
	{
		if (overlay == null)
		{
			return;
		}
		AddOverlay(overlay);
		InitialiseOnce(overlay);
		mOpenOverlays.Remove(overlay);
		mOpenOverlays.Add(overlay);
		overlay.SetActive(true);
	}

	public void ShowOverlay(string name, float fadeInTime = -1f)
	{
		ShowOverlay(GetOverlay(name), fadeInTime);
	}

	public void HideOverlay(CGameOverlay overlay, float fadeOutTime = -1f)
	{
		if (overlay == null)
		{
			return;
		}
		mOpenOverlays.Remove(overlay);
		if (overlay.gameObject.activeSelf)
		{
			overlay.SetActive(false);
		}
	}

	public void HideOverlay(string name, float fadeOutTime = -1f)
	{
		HideOverlay(GetOverlay(name), fadeOutTime);
	}

	public void HideAllOverlays()
	{
		foreach (CGameOverlay overlay in new List<CGameOverlay>(mGameOverlays.Values))
		{
			if (overlay != null)
			{
				HideOverlay(overlay);
			}
		}
		mOpenOverlays.Clear();
	}

	public bool IsActiveOverlay(string name)
	{
		CGameOverlay overlay;
		return mGameOverlays.TryGetValue(name, out overlay) && overlay != null && overlay.gameObject.activeSelf;
	}

	/// <summary>The most recently shown overlay that is still open, or null.</summary>
	public void GetOpenOverlay(out CGameOverlay overlay)
	{
		mOpenOverlays.RemoveAll((CGameOverlay o) => o == null || !o.gameObject.activeSelf);
		overlay = mOpenOverlays.Count > 0 ? mOpenOverlays[mOpenOverlays.Count - 1] : null;
	}

	/// <summary>Shows a confirm overlay with localisation keys (the red one when none is given).</summary>
	public void LocalisedConfirmOverlay(CConfirmOverlay overlay, string title, string body, string buttonA, string buttonB, CConfirmOverlay.PressDelegate pressA = null, CConfirmOverlay.PressDelegate pressB = null)
	{
		overlay = overlay ?? redConfirmOverlay;
		if (overlay != null)
		{
			overlay.ShowLocalised(title, body, buttonA, buttonB, pressA, pressB);
		}
	}

	/// <summary>Shows a confirm overlay with texts used as they are (they come already translated).</summary>
	public void RawConfirmOverlay(CConfirmOverlay overlay, string title, string body, string buttonA, string buttonB, CConfirmOverlay.PressDelegate pressA = null, CConfirmOverlay.PressDelegate pressB = null)
	{
		overlay = overlay ?? redConfirmOverlay;
		if (overlay == null)
		{
			return;
		}
		Accessibility.AccessibilityMgr.OnConfirmDialog(overlay, title, body, buttonA, buttonB);
		overlay.Title = title ?? "";
		overlay.Body = body ?? "";
		overlay.ButtonTextA = string.IsNullOrEmpty(buttonA) ? null : buttonA;
		overlay.ButtonTextB = string.IsNullOrEmpty(buttonB) ? null : buttonB;
		overlay.ACallback = pressA;
		overlay.BCallback = pressB;
		overlay.UpdateCallback = null;
		overlay.IsEscapeable = true;
		overlay.blockButtonA = false;
		overlay.blockButtonB = false;
		ShowOverlay(overlay);
	}

	/// <summary>Tells the player about a newly unlocked gene or disease.</summary>
	public void ShowUnlockPopup(Unlock unlock)
	{
		if (unlock == null || (unlock.gene == null && !unlock.disease.HasValue))
		{
			return;
		}
		CConfirmOverlay overlay = CGameManager.game == null ? redSingleButtonConfirmOverlay : standardConfirmOverlay;
		if (overlay == null)
		{
			return;
		}
		string title;
		string body;
		if (unlock.gene != null)
		{
			title = "New Gene Unlocked";
			body = CLocalisationManager.GetText(unlock.gene.geneName);
			if (!string.IsNullOrEmpty(unlock.gene.geneDescription))
			{
				body += "\n" + CLocalisationManager.GetText(unlock.gene.geneDescription);
			}
		}
		else
		{
			title = "New Disease Unlocked";
			body = CGameManager.GetDiseaseNameLoc(unlock.disease.Value);
		}
		overlay.ShowLocalised(title, body, "OK", null, null, null, null, null, true, false, false, false, true);
	}

	#endregion

	#region Hover and focus

	/// <summary>The interface object under the pointer, or null.</summary>
	public GameObject GetHover()
	{
		GameObject hover = UICamera.hoveredObject;
		return hover != null && hover.activeInHierarchy ? hover : null;
	}

	public bool IsHovering()
	{
		return GetHover() != null;
	}

	public FocusGroupController ActiveFocusGroup
	{
		get
		{
			return mFocusStack.Count > 0 ? mFocusStack[mFocusStack.Count - 1] : null;
		}
	}

	/// <summary>Puts the group on top (moving it there if it was already stacked).</summary>
	public void PushFocusGroup(FocusGroupController focusGroup)
	{
		if (focusGroup == null)
		{
			return;
		}
		FocusGroupController previous = ActiveFocusGroup;
		if (previous != null && previous != focusGroup)
		{
			previous.Unfocus();
		}
		mFocusStack.Remove(focusGroup);
		mFocusStack.Add(focusGroup);
		if (CSteamControllerManager.instance != null && CSteamControllerManager.instance.controllerActive)
		{
			focusGroup.Refocus();
		}
	}

	public void PopFocusGroup()
	{
		if (mFocusStack.Count == 0)
		{
			return;
		}
		FocusGroupController top = mFocusStack[mFocusStack.Count - 1];
		mFocusStack.RemoveAt(mFocusStack.Count - 1);
		top.Unfocus();
		FocusGroupController next = ActiveFocusGroup;
		if (next != null && CSteamControllerManager.instance != null && CSteamControllerManager.instance.controllerActive)
		{
			next.Refocus();
		}
	}

	#endregion
}
