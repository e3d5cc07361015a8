/*
 * Runs the options menu, which has five category pages: accessibility, audio, controls, gameplay
 * and video. One page shows at a time, chosen by toggles, tab inputs or gamepad focus groups, and
 * each widget edits a setting held by COptionsManager, CSoundManager, CLocalisationManager or
 * CActionManager. Initialise must run first, because it builds the category list, the key-binding
 * rows, the overlays and the focus groups that later calls rely on. SetActive(true) loads the
 * current values into the widgets and hooks their change handlers one frame later, and
 * SetActive(false) unhooks them. Gameplay and audio changes are written at once, video changes are
 * staged in the me* fields until applied and then confirmed before a countdown ends, and key
 * rebinds are staged in controlsMapped until the player applies or discards them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Accessibility;
using UnityEngine;

public class CMainOptionsSubScreen : CMainSubScreen
{
	/// <summary>
	/// Resolved in Initialise; each of the three overlays comes from the cure-mode set or the
	/// normal set depending on isCureModeUI.
	/// </summary>
	private CSettingsOverlay settingsOverlay;
	private CConfirmOverlay confirmOverlay;
	private CConfirmOverlay controlsConfirmOverlay;
	private COptionsManager optionsManager;
	/// <summary>
	/// Triggered with "Show" whenever a setting is written straight to the options manager, and
	/// when video settings are applied.
	/// </summary>
	public Animator savingAnimator;
	[Header("Category")]
	public UIToggle toggleAccessability;
	public UIToggle toggleAudio;
	public UIToggle toggleControls;
	public UIToggle toggleGameplay;
	public UIToggle toggleVideo;
	public GameObject catagoryAccessability;
	public GameObject catagoryAudio;
	public GameObject catagoryControls;
	public GameObject catagoryGameplay;
	public GameObject catagoryVideo;
	/// <summary>
	/// Category page now shown; SetCatagory compares against it to skip switching to the page
	/// already visible.
	/// </summary>
	private GameObject catagoryActive;
	[Header("Accessability")]
	protected int mnLangCurrent;
	public UIButton accessLangPrev;
	public UIButton accessLangNext;
	public UILabel accessLangName;
	public UIDropdownPopupList accessLanguageDropdown;
	public UIButton accessFontPrev;
	public UIButton accessFontNext;
	public UILabel accessFontName;
	/// <summary>
	/// Labels re-translated by LanguageChange so they show the new language at once.
	/// </summary>
	public UILabelAutotranslate[] translateLabels;
	[Header("Audio")]
	public PercentageSlider audioMasterSlider;
	public PercentageSlider audioMusicSlider;
	public PercentageSlider audioSFXSlider;
	[Header("Controls")]
	public GameObject controlsActionTemplate;
	public UITable controlsActionParent;
	public UIPanel controlActionPanel;
	public UIButton controlsResetButton;
	public UIButton controlsApplyButton;
	[Header("General")]
	public OptionsSelector generalInterface;
	public OptionsSelector generalTooltip;
	public OptionsSelector generalAutopause;
	public OptionsSelector generalPopups;
	public OptionsSelector generalBackpause;
	public OptionsSelector generalPlayVideo;
	public OptionsSelector generalPityMode;
	public UIButton generalReset;
	public PercentageSlider generalMouseSensitivity;
	public PercentageSlider generalKeySensitivity;
	[Header("Video")]
	public UIDropdownPopupList videoResolutionPopup;
	public UIDropdownPopupList videoAAPopup;
	public UIDropdownPopupList videoFPSPopup;
	public OptionsSelector videoWindowed;
	public OptionsSelector videoDynamics;
	public OptionsSelector videoParticles;
	public OptionsSelector videoVSync;
	public OptionsSelector videoAnisotropic;
	public UIButton videoApplySettings;
	[Header("Language")]
	public UIButton helpTranslateButton;
	[Header("Is Cure Mode UI")]
	public bool isCureModeUI;
	[NonSerialized]
	public int mnTargetResWidth;
	[NonSerialized]
	public int mnTargetResHeight;
	/// <summary>
	/// Staged video values edited by the video Change* handlers; DoCancelApply reloads them from
	/// the options manager and ConfirmApply writes them back to it.
	/// </summary>
	protected EState meDynamics;
	protected EState meParticles;
	protected EWindowedType meTargetWindowed;
	protected EAntiAliasing meTargetAA;
	protected ETargetFPS meTargetFPS;
	protected AnisotropicFiltering meAnisotropic;
	protected EVSync meVSync;
	/// <summary>
	/// Running count of created binding rows, used as the numeric prefix of each row's object name.
	/// </summary>
	protected int mnActions;
	/// <summary>
	/// Filled in Initialise; SetCatagory hides every entry other than the page it is asked to show.
	/// </summary>
	protected List<GameObject> categories = new List<GameObject>();
	private bool firstAwakeMaster = true;
	private bool firstAwakeMusic = true;
	private bool firstAwakeSFX = true;
	/// <summary>
	/// Binding rows in creation order; a row's index in this list is used as the action index into
	/// CActionManager's lists.
	/// </summary>
	protected List<ActionLabel> actions = new List<ActionLabel>();
	private FocusGroup generalGroup;
	private FocusGroup audioGroup;
	private FocusGroup videoGroup;
	private FocusGroup accessibilityGroup;
	private UIToggle currentToggle;
	/// <summary>
	/// Smallest size offered in the resolution dropdown, and the floor applied before
	/// Screen.SetResolution.
	/// </summary>
	private const int MIN_HEIGHT = 600;
	private const int MIN_WIDTH = 800;
	/// <summary>
	/// Set once the dropdowns are filled, so reopening the screen skips rebuilding them unless
	/// forced.
	/// </summary>
	private bool resolutionsPopulated;
	/// <summary>
	/// Pending rebinds not yet sent to CActionManager, keyed by action name plus ":True" for the
	/// primary slot or ":False" for the alternate; while it is non-empty, Back and category changes
	/// prompt first.
	/// </summary>
	protected Dictionary<string, ControlMap> controlsMapped = new Dictionary<string, ControlMap>();

	/// <summary>
	/// One staged rebind: the action, the new key, and whether it targets the primary or alternate
	/// slot; KeyCode.None records a cleared slot.
	/// </summary>
	protected struct ControlMap
	{
		public string actionName { get; private set; }

		public KeyCode keyCode { get; private set; }

		public bool isPrimary { get; private set; }

		public ControlMap(string actionName, KeyCode keyCode, bool isPrimary)
		{
			this.actionName = actionName;
			this.keyCode = keyCode;
			this.isPrimary = isPrimary;
		}
	}

	public override void Initialise()
	{
		base.Initialise();
		optionsManager = COptionsManager.instance;
		// This order is used only for hiding; the page to show is picked by toggle name in
		// ChangeCatagory.
		categories.Add(catagoryAccessability);
		categories.Add(catagoryAudio);
		categories.Add(catagoryControls);
		categories.Add(catagoryGameplay);
		categories.Add(catagoryVideo);
		// Every category toggle shares one handler, which tells them apart by the name of
		// UIToggle.current.
		EventDelegate.Set(toggleAccessability.onChange, ChangeCatagory);
		EventDelegate.Set(toggleAudio.onChange, ChangeCatagory);
		EventDelegate.Set(toggleControls.onChange, ChangeCatagory);
		EventDelegate.Set(toggleGameplay.onChange, ChangeCatagory);
		EventDelegate.Set(toggleVideo.onChange, ChangeCatagory);
		// One row per action, skipping actions whose name contains SC_INPUT and actions that are
		// not active.
		int count = CActionManager.instance.mAction.Count;
		for (int i = 0; i < count; i++)
		{
			if (!CActionManager.instance.mAction[i].Contains("SC_INPUT") && CActionManager.instance.IsActionActive(i))
			{
				AddAction(CActionManager.instance.mAction[i], CActionManager.instance.GetLoc(i), CActionManager.instance.ActionMap1KeyCodes()[i], CActionManager.instance.ActionMap2KeyCodes()[i]);
			}
		}
		// Overlays are looked up by name; the as casts give null when the overlay found is not of
		// the expected type.
		settingsOverlay = (isCureModeUI ? (CUIManager.instance.GetOverlay("Red_Settings_Overlay_Cure") as CSettingsOverlay) : (CUIManager.instance.GetOverlay("Red_Settings_Overlay") as CSettingsOverlay));
		confirmOverlay = (isCureModeUI ? (CUIManager.instance.GetOverlay("Red_Confirm_Overlay_Cure") as CConfirmOverlay) : (CUIManager.instance.GetOverlay("Red_Confirm_Overlay") as CConfirmOverlay));
		controlsConfirmOverlay = (isCureModeUI ? (CUIManager.instance.GetOverlay("Red_Confirm_Overlay_Single_Cure") as CConfirmOverlay) : (CUIManager.instance.GetOverlay("Red_Confirm_Overlay_Single") as CConfirmOverlay));
		// Tab inputs cycle the categories; the continue input presses the video Apply button when
		// the video page is open.
		CActionManager.instance.AddListener("SC_INPUT_TAB_LEFT", TabLeft, base.gameObject, -1);
		CActionManager.instance.AddListener("SC_INPUT_TAB_RIGHT", TabRight, base.gameObject, -1);
		CActionManager.instance.AddListener("INPUT_CONTINUE", GamepadApplyChanges, base.gameObject, 1);
		// The translation help button starts hidden, although AddEventListeners still wires its
		// click to TranslatePopup.
		helpTranslateButton.gameObject.SetActive(false);
		// Gamepad focus order within each page follows the argument order here; the controls page
		// has no focus group.
		generalGroup = new FocusGroup(EFocusGroupAxis.Vertical, generalInterface, generalTooltip, generalAutopause, generalPopups, generalBackpause, generalPlayVideo, generalKeySensitivity, generalMouseSensitivity, generalReset, generalPityMode);
		audioGroup = new FocusGroup(EFocusGroupAxis.Vertical, audioMasterSlider, audioMusicSlider, audioSFXSlider);
		videoGroup = new FocusGroup(EFocusGroupAxis.Vertical, videoResolutionPopup, videoAAPopup, videoFPSPopup, videoVSync, videoAnisotropic, videoWindowed, videoDynamics, videoParticles);
		accessibilityGroup = new FocusGroup(EFocusGroupAxis.Vertical, accessLanguageDropdown);
		// Groups sit side by side, but PreventGroupTransition keeps focus inside one group, so
		// pages change only through the tab inputs and ForceFocus.
		FocusGroupController = new FocusGroupController(EFocusGroupAxis.Horizontal, generalGroup, audioGroup, videoGroup, accessibilityGroup);
		FocusGroupController.PreventGroupTransition = true;
		FocusGroupController.OnNavigate += FocusNavigate;
	}

	/// <summary>
	/// Presses Apply only while the video page is shown; SendMessage calls any OnClick method on
	/// the button's object.
	/// </summary>
	private void GamepadApplyChanges(CActionManager.ActionType obj)
	{
		if (catagoryActive == catagoryVideo)
		{
			videoApplySettings.SendMessage("OnClick");
		}
	}

	/// <summary>
	/// Passes left and right presses to the focused widget when it implements IGamepadNavigate, so
	/// that widget can react to them; it always returns false.
	/// </summary>
	private bool FocusNavigate(EFocusGroupDirection dir)
	{
		if (dir == EFocusGroupDirection.Left || dir == EFocusGroupDirection.Right)
		{
			UIWidgetContainer activeWidget = FocusGroupController.ActiveWidget;
			if (activeWidget != null && activeWidget is IGamepadNavigate)
			{
				((IGamepadNavigate)activeWidget).OnGamepadNavigate(dir);
			}
		}
		return false;
	}

	public override void SetActive(bool b)
	{
		AccessibilityMgr.OnScreenSetActive(this, b);
		base.SetActive(b);
		if (b)
		{
			// Opening the screen always starts on the gameplay page.
			SetCatagory(catagoryGameplay);
			toggleGameplay.value = true;
			mnLangCurrent = CLocalisationManager.GetCurrentLanguageID();
			audioMasterSlider.SetValue(CSoundManager.instance.MasterVolume);
			audioMusicSlider.SetValue(CSoundManager.instance.MusicVolumeBase);
			audioSFXSlider.SetValue(CSoundManager.instance.SFXVolumeBase);
			generalMouseSensitivity.SetValue(COptionsManager.instance.mouseSensivity);
			generalKeySensitivity.SetValue(COptionsManager.instance.keySensivity);
			// Selectors are matched by the enum's name, and on/off flags by index, 0 for off and 1
			// for on.
			generalInterface.SetByName(optionsManager.InterfaceType.ToString());
			generalTooltip.SetByName(optionsManager.Tooltips.ToString());
			generalBackpause.Set(optionsManager.mbBackPause ? 1 : 0);
			// Background pause is hidden in multiplayer games.
			generalBackpause.gameObject.SetActive(!CGameManager.IsMultiplayerGame);
			generalAutopause.Set(optionsManager.mbAutoPause ? 1 : 0);
			generalPopups.Set(optionsManager.mbExtraPopups ? 1 : 0);
			generalPlayVideo.SetByName(optionsManager.videoSettings.playVideo.ToString());
			// The pity-mode selector is optional; the bool conversion is Unity's check that the
			// object exists.
			if ((bool)generalPityMode)
			{
				generalPityMode.Set(optionsManager.mbPityMode ? 1 : 0);
			}
			// Tutorials force fixed values and hide these selectors; the closing branch below sets
			// them back from the options manager and shows them again.
			if (CGameManager.IsTutorialGame)
			{
				generalInterface.Set(1);
				generalInterface.gameObject.SetActive(false);
				generalAutopause.Set(0);
				generalAutopause.gameObject.SetActive(false);
				generalPopups.Set(1);
				generalPopups.gameObject.SetActive(false);
				generalBackpause.Set(0);
				generalBackpause.gameObject.SetActive(false);
				generalPlayVideo.gameObject.SetActive(false);
				if ((bool)generalPityMode)
				{
					generalPityMode.Set(0);
					generalPityMode.gameObject.SetActive(false);
				}
			}
			else
			{
				// Clears any pending Show trigger so the save indicator does not play just because
				// the screen opened.
				savingAnimator.ResetTrigger("Show");
			}
			videoDynamics.SetByName(optionsManager.ShowDynamics.ToString());
			videoParticles.SetByName(optionsManager.ShowParticles.ToString());
			videoWindowed.SetByName(optionsManager.videoSettings.windowMode.ToString());
			videoAnisotropic.SetByName(optionsManager.videoSettings.anisotropicFiltering.ToString());
			videoVSync.SetByName(optionsManager.videoSettings.vSync.ToString());
			// Staged video values start equal to the saved ones, so applying with no edits
			// reapplies the current settings.
			mnTargetResWidth = optionsManager.videoSettings.windowWidth;
			mnTargetResHeight = optionsManager.videoSettings.windowHeight;
			meTargetWindowed = optionsManager.videoSettings.windowMode;
			meTargetAA = optionsManager.videoSettings.msaaLevel;
			meDynamics = optionsManager.ShowDynamics;
			meParticles = optionsManager.ShowParticles;
			meTargetFPS = optionsManager.videoSettings.targetFps;
			meAnisotropic = optionsManager.videoSettings.anisotropicFiltering;
			meVSync = optionsManager.videoSettings.vSync;
			Debug.Log("Set Active: local: " + meTargetFPS.ToString() + " options " + optionsManager.videoSettings.targetFps.ToString());
			// Both coroutines wait one frame: the dropdowns fill after activation, and the change
			// handlers are hooked only after the values above are in place.
			StartCoroutine(PopulateResolutionDropdown());
			StartCoroutine(AddEventListeners());
			SetControlsText();
			// Rebinds left pending from an earlier visit are dropped and the Apply button is
			// greyed out.
			ClearLocalControlMaps();
			return;
		}
		// Unhooking stops the widgets from writing settings while the screen is hidden.
		RemoveEventListeners();
		if (CGameManager.IsTutorialGame)
		{
			generalInterface.SetByName(optionsManager.InterfaceType.ToString());
			generalInterface.gameObject.SetActive(true);
			generalAutopause.Set(optionsManager.mbAutoPause ? 1 : 0);
			generalAutopause.gameObject.SetActive(true);
			generalPopups.Set(optionsManager.mbExtraPopups ? 1 : 0);
			generalPopups.gameObject.SetActive(true);
			generalBackpause.Set(optionsManager.mbBackPause ? 1 : 0);
			generalBackpause.gameObject.SetActive(true);
			generalPlayVideo.gameObject.SetActive(true);
			if ((bool)generalPityMode)
			{
				generalPityMode.Set(optionsManager.mbPityMode ? 1 : 0);
				generalPityMode.gameObject.SetActive(true);
			}
		}
	}

	/// <summary>
	/// Hooks each widget to its handler after one frame; NGUI's EventDelegate.Set replaces the
	/// delegates already in the list instead of adding to them.
	/// </summary>
	protected IEnumerator AddEventListeners()
	{
		yield return null;
		EventDelegate.Set(accessLanguageDropdown.onSelect, LanguageChange);
		EventDelegate.Set(audioMasterSlider.slider.onChange, ChangeMasterVolume);
		EventDelegate.Set(audioMusicSlider.slider.onChange, ChangeMusicVolume);
		EventDelegate.Set(audioSFXSlider.slider.onChange, ChangeSFXVolume);
		generalInterface.AddCallbackDelegate(ChangeInterface);
		generalTooltip.AddCallbackDelegate(ChangeTooltip);
		generalAutopause.AddCallbackDelegate(ChangeAutopause);
		generalPopups.AddCallbackDelegate(ChangePopups);
		generalBackpause.AddCallbackDelegate(ChangeBackPause);
		generalPlayVideo.AddCallbackDelegate(ChangeVideoPlayback);
		EventDelegate.Set(generalMouseSensitivity.slider.onChange, ChangeMouseSensitivity);
		EventDelegate.Set(generalKeySensitivity.slider.onChange, ChangeKeySensitivity);
		EventDelegate.Set(generalReset.onClick, ResetGameProgessPopup);
		if ((bool)generalPityMode)
		{
			generalPityMode.AddCallbackDelegate(ChangePityMode);
		}
		videoWindowed.AddCallbackDelegate(ChangeWindowed);
		videoDynamics.AddCallbackDelegate(ChangeDynamics);
		videoParticles.AddCallbackDelegate(ChangeParticles);
		videoAnisotropic.AddCallbackDelegate(ChangeAnisotropic);
		videoVSync.AddCallbackDelegate(ChangeVSync);
		EventDelegate.Set(videoResolutionPopup.onSelect, ChangeResolution);
		EventDelegate.Set(videoAAPopup.onSelect, ChangeAA);
		EventDelegate.Set(videoFPSPopup.onSelect, ChangeTargetFPS);
		EventDelegate.Set(videoApplySettings.onClick, ApplyVideo);
		EventDelegate.Set(helpTranslateButton.onClick, TranslatePopup);
		// The controls Apply and Reset buttons are optional and are wired together, depending only
		// on whether the Reset button exists.
		if ((bool)controlsResetButton)
		{
			EventDelegate.Set(controlsResetButton.onClick, ResetControlsPopup);
			EventDelegate.Set(controlsApplyButton.onClick, ApplyControls);
		}
	}

	/// <summary>
	/// Counterpart of AddEventListeners; each selector drops its callback through
	/// RemoveCallbackDelegate.
	/// </summary>
	protected void RemoveEventListeners()
	{
		EventDelegate.Remove(accessLanguageDropdown.onSelect, LanguageChange);
		EventDelegate.Remove(audioMasterSlider.slider.onChange, ChangeMasterVolume);
		EventDelegate.Remove(audioMusicSlider.slider.onChange, ChangeMusicVolume);
		EventDelegate.Remove(audioSFXSlider.slider.onChange, ChangeSFXVolume);
		generalInterface.RemoveCallbackDelegate();
		generalTooltip.RemoveCallbackDelegate();
		generalAutopause.RemoveCallbackDelegate();
		generalPopups.RemoveCallbackDelegate();
		generalBackpause.RemoveCallbackDelegate();
		generalPlayVideo.RemoveCallbackDelegate();
		EventDelegate.Remove(generalMouseSensitivity.slider.onChange, ChangeMouseSensitivity);
		EventDelegate.Remove(generalKeySensitivity.slider.onChange, ChangeKeySensitivity);
		EventDelegate.Remove(generalReset.onClick, ResetGameProgessPopup);
		videoWindowed.RemoveCallbackDelegate();
		videoDynamics.RemoveCallbackDelegate();
		videoParticles.RemoveCallbackDelegate();
		videoAnisotropic.RemoveCallbackDelegate();
		videoVSync.RemoveCallbackDelegate();
		EventDelegate.Remove(videoResolutionPopup.onSelect, ChangeResolution);
		EventDelegate.Remove(videoAAPopup.onSelect, ChangeAA);
		EventDelegate.Remove(videoFPSPopup.onSelect, ChangeTargetFPS);
		EventDelegate.Remove(videoApplySettings.onClick, ApplyVideo);
		EventDelegate.Remove(helpTranslateButton.onClick, TranslatePopup);
		if ((bool)controlsResetButton)
		{
			EventDelegate.Remove(controlsResetButton.onClick, ResetControlsPopup);
			EventDelegate.Remove(controlsApplyButton.onClick, ApplyControls);
		}
	}

	/// <summary>
	/// Checked in order: an open dropdown under a Steam controller is closed first, then pending
	/// rebinds bring up an Apply or Cancel prompt, and both of those choices call Back again with
	/// the map empty; only then are prefs saved and the screen left.
	/// </summary>
	protected override void Back()
	{
		if (CSteamControllerManager.instance.controllerActive && UIDropdownPopupList.activeList != null)
		{
			UIDropdownPopupList.activeList.SetActive(false);
			return;
		}
		if (controlsMapped.Count > 0)
		{
			ApplyControlsPopup(ApplyControlsBack, CancelControlsBack);
			return;
		}
		optionsManager.SavePrefs();
		((Behaviour)CUIManager.instance.GetScreen("MainMenuScreen")).enabled = false;
		base.Back();
	}

	/// <summary>
	/// Shows one page and hides the others; a null page or the page already shown does nothing.
	/// catagoryActive is set inside the loop, so it changes only when some other category is in the
	/// list.
	/// </summary>
	public void SetCatagory(GameObject catagory)
	{
		if (!(catagory == null) && !(catagoryActive == catagory))
		{
			for (int i = 0; i < categories.Count; i++)
			{
				if (categories[i] != catagory)
				{
					catagoryActive = catagory;
					categories[i].SetActive(false);
				}
			}
			catagory.SetActive(true);
		}
	}

	/// <summary>
	/// Moves one category left around the loop gameplay, accessibility, controls, video, audio and
	/// back to gameplay, handling only action type 0. Setting UIToggle.current lets ChangeCatagory
	/// read the new toggle as though the player had clicked it.
	/// </summary>
	private void TabLeft(CActionManager.ActionType actionType)
	{
		if (actionType != 0)
		{
			return;
		}
		if (toggleGameplay.value)
		{
			toggleGameplay.value = false;
			toggleAccessability.value = true;
			UIToggle.current = toggleAccessability;
		}
		else if (toggleAudio.value)
		{
			toggleAudio.value = false;
			toggleGameplay.value = true;
			UIToggle.current = toggleGameplay;
		}
		else if (toggleVideo.value)
		{
			toggleVideo.value = false;
			toggleAudio.value = true;
			UIToggle.current = toggleAudio;
		}
		else if (toggleControls.value)
		{
			toggleControls.value = false;
			toggleVideo.value = true;
			UIToggle.current = toggleVideo;
		}
		else if (toggleAccessability.value)
		{
			toggleAccessability.value = false;
			toggleControls.value = true;
			UIToggle.current = toggleControls;
		}
		ChangeCatagory();
	}

	/// <summary>
	/// Same as TabLeft in the other direction: gameplay, audio, video, controls, accessibility,
	/// gameplay.
	/// </summary>
	private void TabRight(CActionManager.ActionType actionType)
	{
		if (actionType != 0)
		{
			return;
		}
		if (toggleGameplay.value)
		{
			toggleGameplay.value = false;
			toggleAudio.value = true;
			UIToggle.current = toggleAudio;
		}
		else if (toggleAudio.value)
		{
			toggleAudio.value = false;
			toggleVideo.value = true;
			UIToggle.current = toggleVideo;
		}
		else if (toggleVideo.value)
		{
			toggleVideo.value = false;
			toggleControls.value = true;
			UIToggle.current = toggleControls;
		}
		else if (toggleControls.value)
		{
			toggleControls.value = false;
			toggleAccessability.value = true;
			UIToggle.current = toggleAccessability;
		}
		else if (toggleAccessability.value)
		{
			toggleAccessability.value = false;
			toggleGameplay.value = true;
			UIToggle.current = toggleGameplay;
		}
		ChangeCatagory();
	}

	protected void ChangeCatagory()
	{
		// currentToggle is kept only when a prompt interrupts the switch, so the Apply and Cancel
		// callbacks can restore UIToggle.current and rerun this method once controlsMapped is
		// empty.
		currentToggle = null;
		if (controlsMapped.Count > 0)
		{
			currentToggle = UIToggle.current;
			ApplyControlsPopup(ApplyControlsCategory, CancelControlsCategory);
			return;
		}
		// Removing and then adding keeps exactly one exit listener, whichever page was shown
		// before.
		CActionManager.instance.RemoveListener("INPUT_EXIT", Back, base.gameObject);
		CActionManager.instance.AddListener("INPUT_EXIT", Back, base.gameObject, 1);
		// The toggle being switched off also raises onChange; only the toggle switched on picks a
		// page.
		if (!UIToggle.current.value)
		{
			return;
		}
		// Pages are chosen by the toggle object's name, so these strings must match the scene
		// objects.
		string name = ((UnityEngine.Object)UIToggle.current).name;
		if (!(name == "Toggle_Options_Accessability"))
		{
			if (!(name == "Toggle_Options_Audio"))
			{
				if (name == "Toggle_Options_Controls")
				{
					SetCatagory(catagoryControls);
					controlsActionParent.Reposition();
					SetControlsText();
					// While the controls page is shown, the exit input is not routed to Back.
					CActionManager.instance.RemoveListener("INPUT_EXIT", Back, base.gameObject);
				}
				else if (name == "Toggle_Options_Gameplay")
				{
					SetCatagory(catagoryGameplay);
					if (FocusGroupController != null)
					{
						// Focus jumps to the page's group; the controls page has no group to
						// focus.
						FocusGroupController.ForceFocus(generalGroup, true);
					}
				}
				else if (name == "Toggle_Options_Video")
				{
					SetCatagory(catagoryVideo);
					if (FocusGroupController != null)
					{
						FocusGroupController.ForceFocus(videoGroup, true);
					}
				}
			}
			else
			{
				SetCatagory(catagoryAudio);
				if (FocusGroupController != null)
				{
					FocusGroupController.ForceFocus(audioGroup, true);
				}
			}
		}
		else
		{
			SetCatagory(catagoryAccessability);
			if (FocusGroupController != null)
			{
				FocusGroupController.ForceFocus(accessibilityGroup, true);
			}
		}
	}

	protected void LanguageChange()
	{
		// The dropdown value is the internal language name, not the localised display text (see
		// PopulateResolutionDropdown).
		CLocalisationManager.ActiveLanguage = UIDropdownPopupList.current.value;
		for (int i = 0; i < translateLabels.Length; i++)
		{
			translateLabels[i].AutoTranslate();
		}
	}

	/// <summary>
	/// Each volume handler reads UISlider.current, passes the value to the sound manager, then
	/// echoes it to its percentage slider so the shown value matches.
	/// </summary>
	protected void ChangeMasterVolume()
	{
		float value = UISlider.current.value;
		CSoundManager.instance.SetVolumeMaster(value);
		audioMasterSlider.SetValue(value);
	}

	protected void ChangeMusicVolume()
	{
		float value = UISlider.current.value;
		CSoundManager.instance.SetVolumeMusic(value);
		audioMusicSlider.SetValue(value);
	}

	protected void ChangeSFXVolume()
	{
		float value = UISlider.current.value;
		CSoundManager.instance.SetVolumeSFX(value);
		audioSFXSlider.SetValue(value);
	}

	/// <summary>
	/// Builds one binding row from the template under the table; for example, the third row for an
	/// action named X is named "3_X". Its cursor anchors are tied to the control panels, and key
	/// entries come back through TryChangeControl.
	/// </summary>
	protected void AddAction(string actionName, string actionLoc, KeyCode keyCode1, KeyCode keyCode2)
	{
		mnActions++;
		GameObject obj = NGUITools.AddChild(controlsActionParent.gameObject, controlsActionTemplate);
		ActionLabel component = obj.GetComponent<ActionLabel>();
		((UnityEngine.Object)component).name = mnActions + "_" + actionName;
		component.transform.localScale = Vector3.one;
		component.SetText(actionLoc, CLocalisationManager.GetTextFromKeyCode(keyCode1), CLocalisationManager.GetTextFromKeyCode(keyCode2));
		for (int i = 0; i < component.cursorAnchors.Length; i++)
		{
			component.cursorAnchors[i].panel = controlActionPanel;
		}
		component.onUpdate = new Action<ActionLabel, KeyCode, bool>(TryChangeControl);
		CControllerCursorAnchor[] componentsInChildren = component.GetComponentsInChildren<CControllerCursorAnchor>();
		foreach (CControllerCursorAnchor obj2 in componentsInChildren)
		{
			obj2.panel = controlsActionParent.mPanel;
		}
		actions.Add(component);
	}

	/// <summary>
	/// Refreshes each row from the action manager's current bindings, skipping inactive actions; it
	/// relies on row i matching action i.
	/// </summary>
	protected void SetControlsText()
	{
		for (int i = 0; i < actions.Count; i++)
		{
			if (CActionManager.instance.IsActionActive(i))
			{
				actions[i].SetText(CActionManager.instance.GetLoc(i), CLocalisationManager.GetTextFromKeyCode(CActionManager.instance.ActionMap1KeyCodes()[i]), CLocalisationManager.GetTextFromKeyCode(CActionManager.instance.ActionMap2KeyCodes()[i]));
			}
		}
	}

	/// <summary>
	/// Called when the player enters a key in a row. It searches for another active action already
	/// using that key, counting pending rebinds, whose context is GLOBAL or the same as this row's.
	/// With no clash the key is staged at once; with a clash the player is asked, and confirming
	/// stages KeyCode.None in the clashing slot before staging the new key.
	/// </summary>
	protected void TryChangeControl(ActionLabel actionObject, KeyCode keyCode, bool isPrimary)
	{
		string text = CLocalisationManager.GetTextFromKeyCode(keyCode);
		int index = actions.FindIndex((ActionLabel x) => x == actionObject);
		CActionManager.Context context = CActionManager.instance.mActionContext[index];
		// Primary bindings are searched before alternates, and only the first match in the list
		// that clashes is reported and cleared.
		List<int> action1Indexes = FindMatchingActions(CompareCurrentControls(CActionManager.instance.ActionMap1KeyCodes(), isPrimary: true), keyCode, context);
		List<int> action2Indexes = FindMatchingActions(CompareCurrentControls(CActionManager.instance.ActionMap2KeyCodes(), isPrimary: false), keyCode, context);
		bool flag = false;
		int currentBinding = -1;
		string empty2 = string.Empty;
		if (action1Indexes.Count > 0)
		{
			flag = true;
			currentBinding = 0;
			empty2 = CLocalisationManager.GetText(CActionManager.instance.GetLoc(action1Indexes[0]), CLocalisationManager.ETextType.EAllText) + " " + CLocalisationManager.GetText("FE_Options_Controls_Primary");
		}
		else if (action2Indexes.Count > 0)
		{
			flag = true;
			currentBinding = 1;
			empty2 = CLocalisationManager.GetText(CActionManager.instance.GetLoc(action2Indexes[0]), CLocalisationManager.ETextType.EAllText) + " " + CLocalisationManager.GetText("FE_Options_Controls_Alternate");
		}
		// Values substituted into the confirmation text: the pressed key's name, and the clashing
		// action with its slot.
		Dictionary<string, string> customParams = new Dictionary<string, string>
		{
			{
				"keycode",
				text
			},
			{
				"mapping",
				empty2
			}
		};
		if (flag)
		{
			confirmOverlay.ShowLocalised("FE_Options_Controls_Assist_Title", "FE_Options_Controls_Assist_Body", "OK", "MP_Cancel", delegate
			{
				// currentBinding is 0 for a primary clash and 1 for an alternate clash, which
				// picks the row and slot to clear.
				ActionLabel actionObject2 = null;
				bool isPrimary2 = true;
				if (currentBinding == 0)
				{
					actionObject2 = actions[action1Indexes[0]];
					isPrimary2 = true;
				}
				else if (currentBinding == 1)
				{
					actionObject2 = actions[action2Indexes[0]];
					isPrimary2 = false;
				}
				DoChangeControl(actionObject2, KeyCode.None, isPrimary2);
				DoChangeControl(actionObject, keyCode, isPrimary);
			}, null, null, customParams);
		}
		else
		{
			DoChangeControl(actionObject, keyCode, isPrimary);
		}
	}

	/// <summary>
	/// Stages one binding: it writes the key's text into the row's input and label for that slot,
	/// records the change in controlsMapped and deselects both inputs. A null row does nothing.
	/// </summary>
	private void DoChangeControl(ActionLabel actionObject, KeyCode keyCode, bool isPrimary)
	{
		if (actionObject == null)
		{
			return;
		}
		string textFromKeyCode = CLocalisationManager.GetTextFromKeyCode(keyCode);
		int index = actions.FindIndex((ActionLabel x) => x == actionObject);
		if (isPrimary)
		{
			actionObject.primaryInput.value = textFromKeyCode;
			actionObject.actionPrimary.SetInitialText(textFromKeyCode, setTranslatableText: false);
		}
		else
		{
			actionObject.alternateInput.value = textFromKeyCode;
			actionObject.actionAlternate.SetInitialText(textFromKeyCode, setTranslatableText: false);
		}
		// The action name is looked up by the row's index, the same index rule that
		// SetControlsText uses.
		string text = CActionManager.instance.mAction[index];
		AddLocalControlMap(text, new ControlMap(text, keyCode, isPrimary));
		actionObject.primaryInput.isSelected = false;
		actionObject.alternateInput.isSelected = false;
	}

	/// <summary>
	/// Replaces entries of the given list with pending rebinds for the same slot, so clash checks
	/// see unsaved changes; it changes and returns the list it was given.
	/// </summary>
	private List<KeyCode> CompareCurrentControls(List<KeyCode> actions, bool isPrimary)
	{
		for (int i = 0; i < actions.Count; i++)
		{
			if (controlsMapped.TryGetValue(CActionManager.instance.mAction[i] + ":" + isPrimary, out var value) && value.isPrimary == isPrimary)
			{
				actions[i] = value.keyCode;
			}
		}
		return actions;
	}

	/// <summary>
	/// Returns the indexes of active actions bound to keyCode whose context is GLOBAL or equals the
	/// given one. KeyCode.None returns an empty list, so clearing a slot never causes a clash.
	/// </summary>
	private List<int> FindMatchingActions(List<KeyCode> actions, KeyCode keyCode, CActionManager.Context context)
	{
		List<int> list = new List<int>();
		if (keyCode == KeyCode.None)
		{
			return list;
		}
		for (int i = 0; i < actions.Count; i++)
		{
			if (actions[i] != keyCode)
			{
				continue;
			}
			CActionManager.Context context2 = CActionManager.instance.mActionContext[i];
			if (CActionManager.instance.IsActionActive(i) && (context2 == CActionManager.Context.GLOBAL || context2 == context))
			{
				list.Add(i);
			}
		}
		return list;
	}

	private void AddLocalControlMap(string actionName, ControlMap controlMap)
	{
		// Any staged rebind enables Apply and brings its labels to full opacity;
		// ClearLocalControlMaps reverses this with half opacity.
		if ((bool)controlsApplyButton)
		{
			controlsApplyButton.isEnabled = true;
			UILabel[] componentsInChildren = controlsApplyButton.GetComponentsInChildren<UILabel>(includeInactive: true);
			foreach (UILabel obj in componentsInChildren)
			{
				obj.alpha = 1f;
			}
		}
		// A later remap of the same action slot replaces the earlier one. The dictionary is keyed
		// by action name and by primary or alternate.
		controlsMapped[actionName + ":" + controlMap.isPrimary] = controlMap;
	}

	private void ClearLocalControlMaps()
	{
		if ((bool)controlsApplyButton)
		{
			controlsApplyButton.isEnabled = false;
			UILabel[] componentsInChildren = controlsApplyButton.GetComponentsInChildren<UILabel>(includeInactive: true);
			foreach (UILabel obj in componentsInChildren)
			{
				obj.alpha = 0.5f;
			}
		}
		controlsMapped.Clear();
	}

	/// <summary>
	/// Asks whether to apply pending rebinds; the first delegate runs on OK and the second on
	/// cancel.
	/// </summary>
	private void ApplyControlsPopup(CConfirmOverlay.PressDelegate pressAAction, CConfirmOverlay.PressDelegate pressBAction)
	{
		confirmOverlay.ShowLocalised("FE_Options_Controls_Apply_Title", "FE_Options_Controls_Apply_Text", "OK", "MP_Cancel", pressAAction, pressBAction);
	}

	/// <summary>
	/// Discards pending rebinds, then retries Back, which now goes through because the map is
	/// empty.
	/// </summary>
	private void CancelControlsBack()
	{
		ClearLocalControlMaps();
		Back();
	}

	private void CancelControlsCategory()
	{
		// Restores the toggle that started the switch, then discards the rebinds and runs the
		// switch again.
		UIToggle.current = currentToggle;
		ClearLocalControlMaps();
		ChangeCatagory();
	}

	private void ApplyControlsBack()
	{
		ApplyControls();
		Back();
	}

	private void ApplyControlsCategory()
	{
		UIToggle.current = currentToggle;
		ApplyControls();
		ChangeCatagory();
	}

	/// <summary>
	/// Sends each staged rebind to the action manager in dictionary order, then clears the stage.
	/// </summary>
	private void ApplyControls()
	{
		foreach (KeyValuePair<string, ControlMap> item in controlsMapped)
		{
			ControlMap value = item.Value;
			CActionManager.instance.ActionReplace(value.actionName, value.keyCode, value.isPrimary);
			Debug.Log("Replace: " + value.actionName + " " + CLocalisationManager.GetTextFromKeyCode(value.keyCode) + " " + value.isPrimary);
		}
		ClearLocalControlMaps();
	}

	private void ResetControlsPopup()
	{
		confirmOverlay.ShowLocalised("FE_Options_Controls_Reset_Title", "FE_Options_Controls_Reset_Text", "FE_Reset_Controls_Button_Warning", "MP_Cancel", ResetControls);
	}

	/// <summary>
	/// Restores the default bindings, refreshes every row from mActions1 and mActions2, and drops
	/// staged rebinds since they were based on the old bindings.
	/// </summary>
	private void ResetControls()
	{
		CActionManager.instance.ResetToDefaultActions();
		for (int i = 0; i < actions.Count; i++)
		{
			actions[i].SetText(CActionManager.instance.GetLoc(i), CLocalisationManager.GetTextFromKeyCode(CActionManager.instance.mActions1[i]), CLocalisationManager.GetTextFromKeyCode(CActionManager.instance.mActions2[i]));
		}
		ClearLocalControlMaps();
	}

	/// <summary>
	/// Each gameplay handler moves its selector one step, parses the selector's new name back into
	/// the enum and writes it to the options manager at once, then shows the save indicator;
	/// Enum.Parse throws if a name is not a member of the enum.
	/// </summary>
	protected void ChangeInterface(bool isNext)
	{
		COptionsManager.instance.InterfaceType = (EInterfaceType)Enum.Parse(typeof(EInterfaceType), generalInterface.Move(isNext));
		savingAnimator.SetTrigger("Show");
	}

	protected void ChangeTooltip(bool isNext)
	{
		COptionsManager.instance.Tooltips = (EState)Enum.Parse(typeof(EState), generalTooltip.Move(isNext));
		savingAnimator.SetTrigger("Show");
	}

	protected void ChangeAutopause(bool isNext)
	{
		COptionsManager.instance.AutoPause = (EState)Enum.Parse(typeof(EState), generalAutopause.Move(isNext));
		savingAnimator.SetTrigger("Show");
	}

	protected void ChangeBackPause(bool isNext)
	{
		COptionsManager.instance.BackgroundPause = (EState)Enum.Parse(typeof(EState), generalBackpause.Move(isNext));
		// With back pause off, or in any multiplayer game, the game keeps running in the
		// background; the isRunInBG pref stores 1 when back pause is off. For example, back pause
		// on in single player gives runInBackground false and pref 0.
		Application.runInBackground = !COptionsManager.instance.mbBackPause || CGameManager.IsMultiplayerGame;
		PlayerPrefs.SetInt("isRunInBG", COptionsManager.instance.mbBackPause ? 0 : 1);
		savingAnimator.SetTrigger("Show");
	}

	protected void ChangeVideoPlayback(bool isNext)
	{
		COptionsManager.instance.videoSettings.playVideo = (EState)Enum.Parse(typeof(EState), generalPlayVideo.Move(isNext));
		savingAnimator.SetTrigger("Show");
	}

	protected void ChangePopups(bool isNext)
	{
		COptionsManager.instance.ExtraPopups = (EState)Enum.Parse(typeof(EState), generalPopups.Move(isNext));
		savingAnimator.SetTrigger("Show");
	}

	/// <summary>
	/// Like the volume handlers, these write the slider value through and echo it back to the
	/// slider, then show the save indicator.
	/// </summary>
	protected void ChangeMouseSensitivity()
	{
		float value = UISlider.current.value;
		COptionsManager.instance.mouseSensivity = value;
		generalMouseSensitivity.SetValue(value);
		savingAnimator.SetTrigger("Show");
	}

	protected void ChangeKeySensitivity()
	{
		float value = UISlider.current.value;
		COptionsManager.instance.keySensivity = value;
		generalKeySensitivity.SetValue(value);
		savingAnimator.SetTrigger("Show");
	}

	protected void ChangePityMode(bool isNext)
	{
		COptionsManager.instance.PityMode = (EState)Enum.Parse(typeof(EState), generalPityMode.Move(isNext));
		savingAnimator.SetTrigger("Show");
	}

	/// <summary>
	/// Video handlers only stage a value in the me* fields; nothing reaches the engine until
	/// DoApplyVideo, and nothing is saved until ConfirmApply.
	/// </summary>
	protected void ChangeDynamics(bool isNext)
	{
		meDynamics = (EState)Enum.Parse(typeof(EState), videoDynamics.Move(isNext));
	}

	protected void ChangeParticles(bool isNext)
	{
		meParticles = (EState)Enum.Parse(typeof(EState), videoParticles.Move(isNext));
	}

	protected void ChangeVSync(bool isNext)
	{
		meVSync = (EVSync)Enum.Parse(typeof(EVSync), videoVSync.Move(isNext));
	}

	protected void ChangeAnisotropic(bool isNext)
	{
		meAnisotropic = (AnisotropicFiltering)Enum.Parse(typeof(AnisotropicFiltering), videoAnisotropic.Move(isNext));
	}

	protected void ChangeWindowed(bool isNext)
	{
		meTargetWindowed = (EWindowedType)Enum.Parse(typeof(EWindowedType), videoWindowed.Move(isNext));
	}

	/// <summary>
	/// The dropdown offers "None" for no anti-aliasing, which maps to AA_0; any other value must be
	/// an EAntiAliasing name.
	/// </summary>
	protected void ChangeAA()
	{
		if (UIDropdownPopupList.current.value == "None")
		{
			meTargetAA = (EAntiAliasing)Enum.Parse(typeof(EAntiAliasing), EAntiAliasing.AA_0.ToString());
		}
		else
		{
			meTargetAA = (EAntiAliasing)Enum.Parse(typeof(EAntiAliasing), UIDropdownPopupList.current.value);
		}
	}

	/// <summary>
	/// Trims the chosen "WIDTHxHEIGHT" text and stages it through GetResolution.
	/// </summary>
	protected void ChangeResolution()
	{
		string value = UIDropdownPopupList.current.value;
		value = value.Trim();
		GetResolution(value);
	}

	protected void ChangeTargetFPS()
	{
		string value = UIDropdownPopupList.current.value;
		meTargetFPS = (ETargetFPS)Enum.Parse(typeof(ETargetFPS), value);
	}

	/// <summary>
	/// Parses "WIDTHxHEIGHT" and stages it only if it differs from the saved size. With 1280x720
	/// saved, "1920x1080" sets the targets to 1920 and 1080 and returns true; the saved size
	/// itself, or text such as "1920", resets the targets to the saved size and returns false.
	/// </summary>
	protected bool GetResolution(string resolutionString)
	{
		string[] array = resolutionString.Split('x');
		if (array.Length == 2 && int.TryParse(array[0], out var result) && int.TryParse(array[1], out var result2))
		{
			if (result != optionsManager.videoSettings.windowWidth || result2 != optionsManager.videoSettings.windowHeight)
			{
				mnTargetResWidth = result;
				mnTargetResHeight = result2;
				return true;
			}
		}
		mnTargetResWidth = optionsManager.videoSettings.windowWidth;
		mnTargetResHeight = optionsManager.videoSettings.windowHeight;
		return false;
	}

	private void ApplyVideo()
	{
		StartCoroutine(DoApplyVideo());
	}

	/// <summary>
	/// Applies the staged video values to the screen and quality settings, then opens the settings
	/// overlay with a 10 second countdown. Accepting calls ConfirmApply, while reverting or letting
	/// the countdown run out calls CancelApply. Dynamics and particles are not applied here;
	/// ConfirmApply stores them.
	/// </summary>
	private IEnumerator DoApplyVideo()
	{
		// Render textures are buffered before the change and restored after it, with a frame
		// yielded on each side.
		CInterfaceManager.instance.BufferRenderTextures();
		savingAnimator.SetTrigger("Show");
		yield return null;
		// Applies the same floor the dropdown uses, so a staged 1024x500 is applied as 1024x600.
		mnTargetResWidth = Mathf.Max(mnTargetResWidth, MIN_WIDTH);
		mnTargetResHeight = Mathf.Max(mnTargetResHeight, MIN_HEIGHT);
		Debug.Log("Setting screen resolution for vid: " + mnTargetResWidth + "x" + mnTargetResHeight);
		Screen.SetResolution(mnTargetResWidth, mnTargetResHeight, meTargetWindowed == EWindowedType.Fullscreen);
		// The enums' numeric values are passed unchanged: antiAliasing, targetFrameRate and
		// vSyncCount receive them as integers.
		QualitySettings.antiAliasing = (int)meTargetAA;
		Application.targetFrameRate = (int)meTargetFPS;
		QualitySettings.vSyncCount = (int)meVSync;
		QualitySettings.anisotropicFiltering = meAnisotropic;
		settingsOverlay.SetButtonText(CLocalisationManager.GetText("FE_Options_Screen_Resolution_Accept"), CLocalisationManager.GetText("FE_Options_Screen_Resolution_Revert"));
		settingsOverlay.SetText(CLocalisationManager.GetText("FE_Options_Screen_Resolution_Title"), CLocalisationManager.GetText("FE_Options_Screen_Resolution_Message"));
		settingsOverlay.ACallback = ConfirmApply;
		settingsOverlay.BCallback = CancelApply;
		settingsOverlay.TCallback = CancelApply;
		settingsOverlay.ResetCountdown(10f);
		CUIManager.instance.ShowOverlay(settingsOverlay);
		yield return null;
		CInterfaceManager.instance.RestoreRenderTextures();
	}

	private void CancelApply()
	{
		StartCoroutine(DoCancelApply());
	}

	/// <summary>
	/// Reloads every staged value from the saved options, sets the widgets to show them and
	/// reapplies them to the engine, including dynamics and particles through the options manager.
	/// </summary>
	private IEnumerator DoCancelApply()
	{
		CInterfaceManager.instance.BufferRenderTextures();
		yield return null;
		mnTargetResWidth = optionsManager.videoSettings.windowWidth;
		mnTargetResHeight = optionsManager.videoSettings.windowHeight;
		meTargetWindowed = optionsManager.videoSettings.windowMode;
		meTargetAA = optionsManager.videoSettings.msaaLevel;
		meDynamics = optionsManager.ShowDynamics;
		meParticles = optionsManager.ShowParticles;
		meVSync = optionsManager.videoSettings.vSync;
		meTargetFPS = optionsManager.videoSettings.targetFps;
		meAnisotropic = optionsManager.videoSettings.anisotropicFiltering;
		// Widgets are set by value or by name, so the saved values have to exist in their lists
		// for the selection to show.
		videoResolutionPopup.SetByValue(mnTargetResWidth + "x" + mnTargetResHeight);
		videoAAPopup.SetByValue(meTargetAA.ToString());
		videoFPSPopup.SetByValue(meTargetFPS.ToString());
		videoDynamics.SetByName(meDynamics.ToString());
		videoParticles.SetByName(meParticles.ToString());
		videoWindowed.SetByName(meTargetWindowed.ToString());
		videoAnisotropic.SetByName(meAnisotropic.ToString());
		videoVSync.SetByName(meVSync.ToString());
		mnTargetResWidth = Mathf.Max(mnTargetResWidth, MIN_WIDTH);
		mnTargetResHeight = Mathf.Max(mnTargetResHeight, MIN_HEIGHT);
		Debug.Log("Setting screen resolution: " + mnTargetResWidth + "x" + mnTargetResHeight);
		Screen.SetResolution(mnTargetResWidth, mnTargetResHeight, meTargetWindowed == EWindowedType.Fullscreen);
		QualitySettings.antiAliasing = (int)meTargetAA;
		QualitySettings.vSyncCount = (int)meVSync;
		Application.targetFrameRate = (int)meTargetFPS;
		QualitySettings.anisotropicFiltering = meAnisotropic;
		optionsManager.SetDynamics(meDynamics == EState.On);
		optionsManager.SetParticles(meParticles == EState.On);
		yield return null;
		CInterfaceManager.instance.RestoreRenderTextures();
	}

	/// <summary>
	/// Copies the staged video values into the options manager and saves; on this screen, staged
	/// video values are saved only from here.
	/// </summary>
	private void ConfirmApply()
	{
		optionsManager.videoSettings.windowWidth = mnTargetResWidth;
		optionsManager.videoSettings.windowHeight = mnTargetResHeight;
		optionsManager.videoSettings.windowMode = meTargetWindowed;
		optionsManager.videoSettings.msaaLevel = meTargetAA;
		optionsManager.ShowDynamics = meDynamics;
		optionsManager.ShowParticles = meParticles;
		optionsManager.videoSettings.targetFps = meTargetFPS;
		optionsManager.videoSettings.anisotropicFiltering = meAnisotropic;
		optionsManager.videoSettings.vSync = meVSync;
		optionsManager.videoSettings.targetFps = meTargetFPS;
		optionsManager.SavePrefs();
	}

	/// <summary>
	/// Fills the AA, FPS, language and resolution dropdowns and selects the current values; after
	/// waiting one frame it runs only once, unless force is true.
	/// </summary>
	public IEnumerator PopulateResolutionDropdown(bool force = false)
	{
		yield return null;
		if (resolutionsPopulated && !force)
		{
			yield break;
		}
		videoAAPopup.CreateNameListFromEnum<EAntiAliasing>("FE_Options_");
		videoAAPopup.SetByValue(optionsManager.videoSettings.msaaLevel.ToString());
		videoFPSPopup.CreateValueListFromEnum<ETargetFPS, int>();
		videoFPSPopup.SetByValue(optionsManager.videoSettings.targetFps.ToString());
		List<string> displayItems = new List<string>();
		List<string> list = new List<string>();
		// List values are internal language names and display items are their localised names, so
		// LanguageChange receives the internal name.
		for (int i = 0; i < CLocalisationManager.GetLanguageNum(); i++)
		{
			string languageName = CLocalisationManager.GetLanguageName(i);
			list.Add(languageName);
			displayItems.Add(CLocalisationManager.GetLanguageNameLocalised(languageName));
		}
		accessLanguageDropdown.AddListElements(null, displayItems, list);
		accessLanguageDropdown.SetByValue(CLocalisationManager.ActiveLanguage);
		Dictionary<string, List<string>> dictionary = new Dictionary<string, List<string>>();
		// Sizes below 800x600 are skipped, and the rest are grouped by aspect ratio.
		for (int j = 0; j < Screen.resolutions.Length; j++)
		{
			if (Screen.resolutions[j].height < MIN_HEIGHT || Screen.resolutions[j].width < MIN_WIDTH)
			{
				continue;
			}
			// The ratio is multiplied by 100 and truncated: 1920x1080 gives 177 (16:9), 1680x1050
			// gives 160 (16:10), 1024x768 gives 133 (4:3) and 1280x1024 gives 125 (5:4). Anything
			// outside these bands, such as 2560x1080 at 237, goes to Other.
			int num = (int)(100f * (float)Screen.resolutions[j].width / (float)Screen.resolutions[j].height);
			string listItem = Screen.resolutions[j].width + "x" + Screen.resolutions[j].height;
			string text;
			if (num >= 175 && num < 180)
			{
				text = "16:9";
			}
			else if (num >= 158 && num < 162)
			{
				text = "16:10";
			}
			else if (num >= 131 && num < 135)
			{
				text = "4:3";
			}
			else if (num >= 122 && num < 128)
			{
				text = "5:4";
			}
			else
			{
				text = "Other";
			}
			if (!dictionary.ContainsKey(text))
			{
				dictionary[text] = new List<string>();
			}
			// Unity can list the same size once for each refresh rate, so repeats of the same text
			// are dropped.
			if (!dictionary[text].Contains(listItem))
			{
				dictionary[text].Add(listItem);
			}
		}
		// Groups are added in the dictionary's enumeration order.
		foreach (KeyValuePair<string, List<string>> item in dictionary)
		{
			videoResolutionPopup.AddListElements(item.Key, item.Value);
		}
		// The staged size is written into the title label whether or not the display lists it.
		videoResolutionPopup.SetByValue(mnTargetResWidth + "x" + mnTargetResHeight);
		videoResolutionPopup.titleLabel.text = mnTargetResWidth + "x" + mnTargetResHeight;
		videoResolutionPopup.Reposition();
		resolutionsPopulated = true;
	}

	private void TranslatePopup()
	{
		// The player is asked first; only the confirming button opens the page.
		confirmOverlay.ShowLocalised("FE_Options_Translations_Assist_Title", "FE_Options_Translations_Assist_Text", "FE_Options_Translations_Assist_Translate_Yes_Button", "FE_Options_Translations_Assist_Translate_No_Button", ShowTranslateWebsite);
	}

	private void ShowTranslateWebsite()
	{
		// Opens a fixed external page through Application.OpenURL.
		Application.OpenURL("http://l.gamestudio.example/?http://translation.gamestudio.example/");
	}

	private void ResetGameProgessPopup()
	{
		confirmOverlay.ShowLocalised("FE_Options_Reset_Progress_Title", "FE_Confirm_Progress_Reset", "OK", "MP_Cancel", DoResetGameProgess);
	}

	private void DoResetGameProgess()
	{
		// Runs once the reset-progress prompt is confirmed: it clears the player's Steam stats,
		// resets mission progress through MissionController and resets pity mode.
		CPlayerInfoSteam.ClearAllSteamStats();
		MissionController.Instance.FactoryResetOfSorts();
		COptionsManager.instance.ResetPityMode();
	}
}
