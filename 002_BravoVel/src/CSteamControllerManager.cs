/*
 * Connects Steam Input to the game's interface. Initialize caches a Steam handle for each action
 * set and action, looking each one up by its enum name. Digital and analog reads come from the
 * first connected controller and are cached per frame, so repeated queries in one frame make one
 * Steam call each. Every Update compares the latest controller and mouse activity times to pick
 * the active control scheme, then gathers directional navigation. It then moves a virtual cursor
 * that either travels freely, jumps between CControllerCursorAnchor targets, or glides toward
 * bubble anchors in the main game. The smoothed position drives both ProMouse and a fake cursor
 * object, and scroll input is forwarded to registered panels.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Steamworks;
using System;
using System.Globalization;

/// <summary>
/// Scene component reached through the static instance; UpdateActionSet must be called when screens
/// change so the cursor, scroll and navigation actions match the visible screen.
/// </summary>
public class CSteamControllerManager : MonoBehaviour 
{
	/// <summary>
	/// Assigned in Awake; if more than one of these components wakes, the last one replaces the
	/// earlier reference.
	/// </summary>
	public static CSteamControllerManager instance;

	// -- Inspector properties

	public Camera uiCamera;
	/// <summary>
	/// Projects anchors that carry a bonusObject, and non-popup bubble anchors, into screen space;
	/// it also becomes currentCamera in the MainGame set.
	/// </summary>
	public Camera bubbleCamera;
	/// <summary>
	/// Shown only while the controller cursor is in use; its world position is rebuilt each frame
	/// from smoothedRefMousePosition through uiCamera, keeping its own z.
	/// </summary>
	public GameObject fakeCursor;
	public GamepadCursorController gamepadCursorController;

	// Action Sets

	[Header("Action Sets")]
	public ActionSetScreenAssignment[] actionSetScreenAssignments;
	/// <summary>
	/// Used at startup and whenever UpdateActionSet finds no assignment for the given screen's
	/// type.
	/// </summary>
	public ESteamControllerActionSet defaultActionSet;
	/// <summary>
	/// UpdateActionSet compares screens by runtime type and scans assignments in array order, so
	/// the first assignment that lists a matching type decides the action set.
	/// </summary>
	[System.Serializable]
	public struct ActionSetScreenAssignment
	{
		public ESteamControllerActionSet actionSet;
		/// <summary>
		/// Entries are compared only by GetType, so any screen instance of the same class matches.
		/// </summary>
		public IGameScreen[] screens;
	}

	// UI Navigation

	[Header("UI Navigation")]
	[Range(0f, 90)]
	public float navDirScanAngle = 45f;
	/// <summary>
	/// SmoothDamp time used for navigation smoothing; when above zero and the current anchor is
	/// standard, free cursor movement starts from that anchor's exact projected position.
	/// </summary>
	[Range(0f, 0.1f)]
	public float navSmoothing = 0.0f;
	/// <summary>
	/// After a standard anchor becomes invalid, the nearest-anchor search keeps the old anchor
	/// until searchNearestCount reaches this value minus one. With 2, the first failing frame still
	/// falls back to the old anchor and the next one clears it before searching.
	/// </summary>
	public int navNewScreenAutoSnapFrames = 2;
	/// <summary>
	/// Seconds a direction must stay held, with no fresh press that frame, before repeated
	/// navigation steps begin.
	/// </summary>
	public float navHoldDelay= 0.45f;
	/// <summary>
	/// Gap between repeated steps once repeating. With 0.45 and 0.08, holding right moves once on
	/// press, once more just after 0.45 s, then roughly every 0.08 s.
	/// </summary>
	public float navHoldSkipTime = 0.08f;

	// Scrolling

	[Header("Scrolling")]
	[Range(0.4f, 2.5f)]
	public float swipeScrollSensitivity = 1f;
	/// <summary>
	/// Joystick scroll is multiplied by this and divided by 516/8 = 64.5 in GetScrollAction.
	/// </summary>
	[Range(0.4f, 2.5f)]
	public float joystickScrollSensitivity = 1f;
	/// <summary>
	/// When true, GetScrollAction averages recent samples to choose between horizontal and vertical
	/// scrolling; when false only the vertical axis is ever returned.
	/// </summary>
	public bool allowHorizontalScroll = true;

	// Bubble Snapping

	[Header("Bubble Snapping")]
	public float bsMoveThreshold = 23.15f;
	/// <summary>
	/// Length of the sliding windows averaged for the bubble-flick direction and for the scroll
	/// axis choice.
	/// </summary>
	public int bsSamplesForDirAvg = 9;
	/// <summary>
	/// Widest angle, in degrees, between the averaged flick direction and a candidate bubble for it
	/// to be considered.
	/// </summary>
	[Range(0f, 45f)]
	public float bsDirScanAngle = 26.6f;
	/// <summary>
	/// SmoothDamp time used while the cursor glides toward a bubble after a flick.
	/// </summary>
	[Range(0f, 0.1f)]
	public float bsSmoothing = 0.0232f;
	/// <summary>
	/// Breakout radius, scaled by Screen.height / 1080; 22 at a 2160-pixel-high screen becomes 44
	/// pixels.
	/// </summary>
	[Range(0, 150)]
	public int bsBreakoutPixels = 22;
	/// <summary>
	/// While gliding, a frame delta shorter than this releases lockToBubble, letting later input
	/// break away from the target.
	/// </summary>
	[Range(0.01f, 5f)]
	public float bsHoldThreshold = 0.296f;

	// Joystick Cursor
	[Header("Joystick Cursor")]
	public float joystickCursorSensitivity = 18.7f;
	/// <summary>
	/// Maps stick deflection to speed; GetCursorAction divides by the raw magnitude so the stick's
	/// direction is kept and only its length follows the curve.
	/// </summary>
	public AnimationCurve joystickCursorCurve;

	// Debug
	[Header("Debug")]
	[Tooltip("Show currrent action set and state of all inputs being read from the controller.")]
	public bool debugInput = false;
	/// <summary>
	/// Draws text fields in OnGUI whose contents overwrite the bubble-snapping and joystick tuning
	/// fields on every OnGUI pass.
	/// </summary>
	public bool debugTuning = false;
	[Tooltip("Simulate the controller cursor using keys Y G H J.")]
	public bool debugCursorWithKeys = false;
	[Tooltip("Simulate controller Up Down Left Right actions using keys F C V B.")]
	public bool debugUDLRWithKeys = false;
	[Tooltip("Shows a debug overlay in the build containing text input logs.")]
	public bool debugTextInput = false;
	public bool debugFakeCursor = false;

	// -- Local variables

	private InputHandle_t[] controllerHandles = new InputHandle_t[16];
	/// <summary>
	/// Filled in Initialize from the enum names; later lookups index it directly, so every action
	/// set used at runtime must have an entry.
	/// </summary>
	private Dictionary<ESteamControllerActionSet, InputActionSetHandle_t> actionSetHandles = 
		new Dictionary<ESteamControllerActionSet, InputActionSetHandle_t>();
	/// <summary>
	/// Holds every digital action except none; indexing it with none would throw, which is why the
	/// query methods reject none first.
	/// </summary>
	private Dictionary<ESteamControllerDigitalAction, InputDigitalActionHandle_t> digitalActionHandles =
		new Dictionary<ESteamControllerDigitalAction, InputDigitalActionHandle_t>();
	private Dictionary<ESteamControllerAnalogAction, InputAnalogActionHandle_t> analogActionHandles =
		new Dictionary<ESteamControllerAnalogAction, InputAnalogActionHandle_t>();
	/// <summary>
	/// This frame's digital reads, cleared by the first digital query of each new frame.
	/// </summary>
	private Dictionary<ESteamControllerDigitalAction, InputDigitalActionData_t> digitalActionData = 
		new Dictionary<ESteamControllerDigitalAction, InputDigitalActionData_t>();
	/// <summary>
	/// Snapshot of the cache from the last frame that made any digital query; only actions read in
	/// that frame can produce press or release edges.
	/// </summary>
	private Dictionary<ESteamControllerDigitalAction, InputDigitalActionData_t> digitalActionDataPrevious = 
		new Dictionary<ESteamControllerDigitalAction, InputDigitalActionData_t>();
	/// <summary>
	/// Analog counterpart of the per-frame cache; analog reads keep no previous snapshot because no
	/// edges are derived from them.
	/// </summary>
	private Dictionary<ESteamControllerAnalogAction, InputAnalogActionData_t> analogActionData = 
		new Dictionary<ESteamControllerAnalogAction, InputAnalogActionData_t>();
	/// <summary>
	/// Candidate targets scanned by the navigation and bubble searches; this class only reads the
	/// set and never adds to it.
	/// </summary>
	[NonSerialized]
	public HashSet<CControllerCursorAnchor> cursorAnchors = new HashSet<CControllerCursorAnchor>();
	/// <summary>
	/// Set by UpdateCrossSetActions together with the other current* actions below, so they always
	/// belong to currentActionSet.
	/// </summary>
	public ESteamControllerDigitalAction currentSelectAction {get; set;}
	private ESteamControllerAnalogAction currentSwipeCursorAction;
	private ESteamControllerAnalogAction currentJoystickCursorAction;
	private ESteamControllerAnalogAction currentSwipeScrollAction;
	private ESteamControllerAnalogAction currentJoystickScrollAction;
	private ESteamControllerDigitalAction currentUpAction;
	private ESteamControllerDigitalAction currentDownAction;
	private ESteamControllerDigitalAction currentLeftAction;
	private ESteamControllerDigitalAction currentRightAction;
	/// <summary>
	/// Camera used to project anchors for nearest-anchor snapping and for the standard-anchor start
	/// position.
	/// </summary>
	private Camera currentCamera;
	public ESteamControllerActionSet currentActionSet { get; set; }
	/// <summary>
	/// Kept in a field so the Steam callback registration created in Initialize stays referenced
	/// for the component's lifetime.
	/// </summary>
	private Callback<GamepadTextInputDismissed_t> gamepadTextInputDismissedCallback;
	/// <summary>
	/// Set last in Initialize; controller checks and cursor updates do nothing until it is true.
	/// </summary>
	private bool initialized = false;
	/// <summary>
	/// Always the first handle reported by Steam; other connected controllers are ignored.
	/// </summary>
	private InputHandle_t activeControllerHandle;
	/// <summary>
	/// Time of the most recent digital query that returned true; it counts as controller activity
	/// in DetectActiveControlScheme.
	/// </summary>
	private float controllerButtonTimeStamp;
	/// <summary>
	/// Frame numbers of the last cache refresh; -1 guarantees the first query refreshes.
	/// </summary>
	private int lastDigitalActionCall = -1;
	private int lastAnalogActionCall = -1;
	/// <summary>
	/// Recent scroll samples used only to pick the dominant axis.
	/// </summary>
	private Queue<Vector2> scrollBuffer = new Queue<Vector2>();
	/// <summary>
	/// Reused buffer for origin lookups, sized by STEAM_INPUT_MAX_ORIGINS.
	/// </summary>
	private EInputActionOrigin[] actionOrigins = new EInputActionOrigin[STEAM_INPUT_MAX_ORIGINS];
	/// <summary>
	/// Maps Steam action origins to glyph base names. Xbox One and Steam Deck origins reuse the
	/// Steam Controller names, and entries mapped to the empty string produce no glyph because
	/// GetGlyphNames skips them.
	/// </summary>
	public Dictionary<EInputActionOrigin, string> actionOriginGlyphLookup = new Dictionary<EInputActionOrigin, string>()
	{
		{ EInputActionOrigin.k_EInputActionOrigin_None, "" },
			// Steam controller
		{ EInputActionOrigin.k_EInputActionOrigin_SteamController_A, "button_a" },
		{ EInputActionOrigin.k_EInputActionOrigin_SteamController_B, "button_b" },
		{ EInputActionOrigin.k_EInputActionOrigin_SteamController_X, "button_x" },
		{ EInputActionOrigin.k_EInputActionOrigin_SteamController_Y, "button_y" },
		{ EInputActionOrigin.k_EInputActionOrigin_SteamController_LeftBumper, "shoulder_l" },
		{ EInputActionOrigin.k_EInputActionOrigin_SteamController_RightBumper, "shoulder_r" },
		{ EInputActionOrigin.k_EInputActionOrigin_SteamController_LeftGrip, "grip_l" },
		{ EInputActionOrigin.k_EInputActionOrigin_SteamController_RightGrip, "grip_r" },
		{ EInputActionOrigin.k_EInputActionOrigin_SteamController_Start, "button_start" },
		{ EInputActionOrigin.k_EInputActionOrigin_SteamController_Back, "button_select" },
		{ EInputActionOrigin.k_EInputActionOrigin_SteamController_LeftPad_Touch, "pad_l_touch" },
		{ EInputActionOrigin.k_EInputActionOrigin_SteamController_LeftPad_Swipe, "pad_l_swipe" },
		{ EInputActionOrigin.k_EInputActionOrigin_SteamController_LeftPad_Click, "pad_l_click" },
		{ EInputActionOrigin.k_EInputActionOrigin_SteamController_LeftPad_DPadNorth, "pad_l_dpad_n" },
		{ EInputActionOrigin.k_EInputActionOrigin_SteamController_LeftPad_DPadSouth, "pad_l_dpad_s" },
		{ EInputActionOrigin.k_EInputActionOrigin_SteamController_LeftPad_DPadWest, "pad_l_dpad_w" },
		{ EInputActionOrigin.k_EInputActionOrigin_SteamController_LeftPad_DPadEast, "pad_l_dpad_e" },
		{ EInputActionOrigin.k_EInputActionOrigin_SteamController_RightPad_Touch, "pad_r_touch" },
		{ EInputActionOrigin.k_EInputActionOrigin_SteamController_RightPad_Swipe, "pad_r_swipe" },
		{ EInputActionOrigin.k_EInputActionOrigin_SteamController_RightPad_Click, "pad_r_click" },
		{ EInputActionOrigin.k_EInputActionOrigin_SteamController_RightPad_DPadNorth, "pad_r_dpad_n" },
		{ EInputActionOrigin.k_EInputActionOrigin_SteamController_RightPad_DPadSouth, "pad_r_dpad_s" },
		{ EInputActionOrigin.k_EInputActionOrigin_SteamController_RightPad_DPadWest, "pad_r_dpad_w" },
		{ EInputActionOrigin.k_EInputActionOrigin_SteamController_RightPad_DPadEast, "pad_r_dpad_e" },
		{ EInputActionOrigin.k_EInputActionOrigin_SteamController_LeftTrigger_Pull, "trigger_l_click" },
		{ EInputActionOrigin.k_EInputActionOrigin_SteamController_LeftTrigger_Click, "trigger_l_click" },
		{ EInputActionOrigin.k_EInputActionOrigin_SteamController_RightTrigger_Pull, "trigger_r_click" },
		{ EInputActionOrigin.k_EInputActionOrigin_SteamController_RightTrigger_Click, "trigger_r_click" },
		{ EInputActionOrigin.k_EInputActionOrigin_SteamController_LeftStick_Move, "stick_move" },
		{ EInputActionOrigin.k_EInputActionOrigin_SteamController_LeftStick_Click, "stick_click" },
		{ EInputActionOrigin.k_EInputActionOrigin_SteamController_LeftStick_DPadNorth, "stick_dpad_n" },
		{ EInputActionOrigin.k_EInputActionOrigin_SteamController_LeftStick_DPadSouth, "stick_dpad_s" },
		{ EInputActionOrigin.k_EInputActionOrigin_SteamController_LeftStick_DPadWest, "stick_dpad_w" },
		{ EInputActionOrigin.k_EInputActionOrigin_SteamController_LeftStick_DPadEast, "stick_dpad_e" },
		{ EInputActionOrigin.k_EInputActionOrigin_SteamController_Gyro_Move, "gyro" },
		{ EInputActionOrigin.k_EInputActionOrigin_SteamController_Gyro_Pitch, "" },
		{ EInputActionOrigin.k_EInputActionOrigin_SteamController_Gyro_Yaw, "" },
		{ EInputActionOrigin.k_EInputActionOrigin_SteamController_Gyro_Roll, "" },
		{ EInputActionOrigin.k_EInputActionOrigin_Count, "" },
			// Xbox One controllers
		{ EInputActionOrigin.k_EInputActionOrigin_XBoxOne_A, "button_a" },
		{ EInputActionOrigin.k_EInputActionOrigin_XBoxOne_B, "button_b" },
		{ EInputActionOrigin.k_EInputActionOrigin_XBoxOne_X, "button_x" },
		{ EInputActionOrigin.k_EInputActionOrigin_XBoxOne_Y, "button_y" },
		{ EInputActionOrigin.k_EInputActionOrigin_XBoxOne_LeftBumper, "shoulder_l" },
		{ EInputActionOrigin.k_EInputActionOrigin_XBoxOne_RightBumper, "shoulder_r" },
		{ EInputActionOrigin.k_EInputActionOrigin_XBoxOne_LeftTrigger_Click, "grip_l" },
		{ EInputActionOrigin.k_EInputActionOrigin_XBoxOne_RightTrigger_Click, "grip_r" },
		{ EInputActionOrigin.k_EInputActionOrigin_XBoxOne_Menu, "button_start" },
		{ EInputActionOrigin.k_EInputActionOrigin_XBoxOne_View, "button_select" },
		{ EInputActionOrigin.k_EInputActionOrigin_XBoxOne_DPad_East, "pad_l_dpad_e" },
		{ EInputActionOrigin.k_EInputActionOrigin_XBoxOne_DPad_West, "pad_l_dpad_w" },
		{ EInputActionOrigin.k_EInputActionOrigin_XBoxOne_DPad_North, "pad_l_dpad_n" },
		{ EInputActionOrigin.k_EInputActionOrigin_XBoxOne_DPad_South, "pad_l_dpad_s" },
		{ EInputActionOrigin.k_EInputActionOrigin_XBoxOne_RightStick_Click, "pad_r_click" },
			// Steam Deck
		{ EInputActionOrigin.k_EInputActionOrigin_SteamDeck_A, "button_a" },
		{ EInputActionOrigin.k_EInputActionOrigin_SteamDeck_B, "button_b" },
		{ EInputActionOrigin.k_EInputActionOrigin_SteamDeck_X, "button_x" },
		{ EInputActionOrigin.k_EInputActionOrigin_SteamDeck_Y, "button_y" },
		{ EInputActionOrigin.k_EInputActionOrigin_SteamDeck_L1, "shoulder_l" },
		{ EInputActionOrigin.k_EInputActionOrigin_SteamDeck_R1, "shoulder_r" },
		{ EInputActionOrigin.k_EInputActionOrigin_SteamDeck_DPad_East, "pad_l_dpad_e" },
		{ EInputActionOrigin.k_EInputActionOrigin_SteamDeck_DPad_West, "pad_l_dpad_w" },
		{ EInputActionOrigin.k_EInputActionOrigin_SteamDeck_DPad_North, "pad_l_dpad_n" },
		{ EInputActionOrigin.k_EInputActionOrigin_SteamDeck_DPad_South, "pad_l_dpad_s" },
		{ EInputActionOrigin.k_EInputActionOrigin_SteamDeck_RightPad_Click, "pad_r_click" },
	};
	/// <summary>
	/// Frame of the last connection check, so Steam is asked at most once per frame.
	/// </summary>
	private int lastControllerCheck = -1;
	private bool controllerDetected;
	/// <summary>
	/// Ensures the maximum-resolution switch runs only the first time a controller appears.
	/// </summary>
	private bool firstControllerDetected;
	/// <summary>
	/// Compared with currentActionSet on each connection check to raise OnGamepadChanged once per
	/// action-set change.
	/// </summary>
	private ESteamControllerActionSet? lastActiveSet; // null when not in any action set
	private string textInputDebugString = "-- Text Input Debug --\n\n";
	/// <summary>
	/// Only one pending text-input callback exists; opening another input before dismissal replaces
	/// it.
	/// </summary>
	private Action<string> textInputCallback;
	private uint textInputCharacterLimit;
	/// <summary>
	/// Sum of direction presses this frame, so up and right together give (1,1) and opposite
	/// presses cancel to zero.
	/// </summary>
	private Vector2 combinedNavDirection = Vector2.zero;
	/// <summary>
	/// Same sum built from held directions, used for auto-repeat.
	/// </summary>
	private Vector2 combinedNavHoldDirection = Vector2.zero;
	/// <summary>
	/// While true, Update stops after scheme detection, so navigation, cursor and scrolling all
	/// pause.
	/// </summary>
	private bool hideCursor;
	/// <summary>
	/// Cursor delta gathered this frame by DetectActiveControlScheme and consumed by
	/// UpdateControllerCursor.
	/// </summary>
	private Vector2 controllerCursorDelta;
	/// <summary>
	/// Panels that receive scroll deltas; a set, so registering the same panel twice has no extra
	/// effect.
	/// </summary>
	private HashSet<UIDragPanelScrollContents> scrollPanels = new HashSet<UIDragPanelScrollContents>();

	//For controller cursor
	#region Controller Cursor
	private Vector3 refMousePosition = ScreenCenter;
	/// <summary>
	/// Follows refMousePosition, the target point, either directly or through SmoothDamp; this
	/// smoothed value is what reaches ProMouse and the fake cursor.
	/// </summary>
	private Vector3 smoothedRefMousePosition = ScreenCenter;
	/// <summary>
	/// Stored by ClearControllerCursor and restored by EnableControllerCursor, so the cursor
	/// reappears where it was left.
	/// </summary>
	private Vector3 lastControllerMousePos = ScreenCenter;
	/// <summary>
	/// Real mouse position captured when the controller takes over; restored when the mouse takes
	/// over again outside cursor mode.
	/// </summary>
	private Vector3 cachedMousePos = ScreenCenter;
	/// <summary>
	/// SmoothDamp velocity; seeded from the flick delta when a bubble is chosen so the glide
	/// carries on the flick's motion.
	/// </summary>
	private Vector3 smoothingVelocity = Vector3.zero;
	/// <summary>
	/// These timestamps drive the scheme decision: whichever source acted last wins.
	/// </summary>
	private float controllerCursorTimeStamp;
	private float controllerNavTimeStamp;
	private Vector3 previousRealMousePosition = Vector3.zero;
	private float mouseTimeStamp;

	/// <summary>
	/// Anchor the cursor is held on; null means free movement. Exposed publicly so other components
	/// can read or clear it.
	/// </summary>
	[NonSerialized]
	public CControllerCursorAnchor currentCursorAnchor;
	/// <summary>
	/// With lastAnchorPosition, lets UpdateRefMousePosition tell when the same anchor moved on
	/// screen since the previous frame.
	/// </summary>
	private CControllerCursorAnchor lastCursorAnchor;
	private Vector3 lastAnchorPosition = ScreenCenter;
	/// <summary>
	/// Recent cursor deltas averaged into a flick direction, capped at bsSamplesForDirAvg entries.
	/// </summary>
	private Queue<Vector2> controllerCursorDeltas = new Queue<Vector2>();
	/// <summary>
	/// True while gliding toward a bubble anchor after a flick; it is set only together with an
	/// anchor.
	/// </summary>
	private bool cursorSwipePanning;
	/// <summary>
	/// Holds the glide on its target until input drops below bsHoldThreshold.
	/// </summary>
	private bool lockToBubble;
	[NonSerialized]
	public CGameOverlay openOverlay;
	[NonSerialized]
	public UIDropdownPopupList openDropdown;
	/// <summary>
	/// Seconds a direction has been held without a new press.
	/// </summary>
	private float navHoldTimer;
	/// <summary>
	/// Starts at infinity so the first repeat step after the hold delay fires at once.
	/// </summary>
	private float navSkipTimer = Mathf.Infinity;
	/// <summary>
	/// Refreshed from ProMouse before cursor moves; while set, the controller never repositions the
	/// system cursor.
	/// </summary>
	private bool mouseBusy;
	private bool wasActive;
	public bool controllerNavActive;
	private bool applyNavSmoothing;
	/// <summary>
	/// Starts true so the first update that wants it off actually deactivates the fake cursor
	/// object.
	/// </summary>
	private bool fakeCursorActive = true;
	private string fakeCursorDebugString = "-- Fake Cursor Debug --\n\n";
	/// <summary>
	/// Counts nearest-anchor searches; reset whenever the cursor sits on a valid anchor.
	/// </summary>
	private int searchNearestCount;
	/// <summary>
	/// Per-frame cache of anchor validity, cleared when the frame number changes.
	/// </summary>
	private Dictionary<CControllerCursorAnchor, bool> cursorAnchorValidity = new Dictionary<CControllerCursorAnchor, bool>();
	private int lastValidityCheck = -1;
	#endregion
	#region Tuning Inputs
	/// <summary>
	/// Initial contents of the tuning fields; once debugTuning is on they overwrite the inspector
	/// values, including joystickCursorSensitivity with the sixth field.
	/// </summary>
	private string input1 = "2.3", input2 = "9", input3 = "26.7";
	private string input4 = "0.0232", input5 = "0.295", input6 = "60";
	#endregion

	// Called when the gamepad current state updates.
	public delegate void OnGamepadChangedEvent();
	/// <summary>
	/// Raised when the controller becomes or stops being the active scheme, and when a different
	/// action set is activated on a connected controller.
	/// </summary>
	public static event OnGamepadChangedEvent OnGamepadChanged;

	// -- Public access Properties

	public Vector3 ControllerPosition => refMousePosition;

	// -- Unity events

	void Awake()
	{
		// Runs before any Start, so other components can reach the manager during their own Start.
		instance = this;
	}

	// Steam Input is started once every scene object is awake (Initialize listens on the action map).
	void Start()
	{
		Initialize();
	}

	void OnApplicationQuit()
	{
		// Steam Input is shut down once, on application quit.
		Terminate();
	}

	/// <summary>
	/// Debug overlays only; each panel appears only when its inspector flag is set.
	/// </summary>
	void OnGUI()
	{
		int leftOffset;

		if (debugFakeCursor)
		{
			GUI.TextArea(new Rect(50f, 25f, 400f, Screen.height - 50), fakeCursorDebugString);
		}

		if (debugTextInput)
		{
			GUI.TextArea(new Rect(50, 50, 250, Screen.height - 100), textInputDebugString);
		}

		if (debugTuning)
		{
			// Moves the tuning column right of the text-input log when both are shown.
			leftOffset = debugTextInput ? 310 : 50;

			// Centres the tuning column vertically: its rows span 265 pixels (last field at 245
			// plus 20 high), half of which is 132.5.
			int topOffset = Mathf.RoundToInt(Screen.height / 2f - 132.5f);
			GUI.TextArea(new Rect(leftOffset, topOffset, 200, 20), "Move Threshold");
			input1 = GUI.TextField(new Rect(leftOffset, topOffset + 20, 200, 20), input1, 25);
			GUI.TextArea(new Rect(leftOffset, topOffset + 45, 200, 20), "Samples For Dir Avg");
			input2 = GUI.TextField(new Rect(leftOffset, topOffset + 65, 200, 20), input2, 25);
			GUI.TextArea(new Rect(leftOffset, topOffset + 90, 200, 20), "Dir Scan Angle");
			input3 = GUI.TextField(new Rect(leftOffset, topOffset + 110, 200, 20), input3, 25);
			GUI.TextArea(new Rect(leftOffset, topOffset + 135, 200, 20), "Smoothing");
			input4 = GUI.TextField(new Rect(leftOffset, topOffset + 155, 200, 20), input4, 25);
			GUI.TextArea(new Rect(leftOffset, topOffset + 180, 200, 20), "Hold Threshold");
			input5 = GUI.TextField(new Rect(leftOffset, topOffset + 200, 200, 20), input5, 25);
			GUI.TextArea(new Rect(leftOffset, topOffset + 225, 200, 20), "Joystick Cursor Sensitivity");
			input6 = GUI.TextField(new Rect(leftOffset, topOffset + 245, 200, 20), input6, 25);

			// Parsing uses the invariant culture, so a decimal point is expected on every locale;
			// text that is not a number makes Parse throw.
			if (!String.IsNullOrEmpty(input1)) bsMoveThreshold = float.Parse(input1, NumberFormatInfo.InvariantInfo);
			if (!String.IsNullOrEmpty(input2)) bsSamplesForDirAvg = int.Parse(input2, NumberFormatInfo.InvariantInfo);
			if (!String.IsNullOrEmpty(input3)) bsDirScanAngle = float.Parse(input3, NumberFormatInfo.InvariantInfo);
			if (!String.IsNullOrEmpty(input4)) bsSmoothing = float.Parse(input4, NumberFormatInfo.InvariantInfo);
			if (!String.IsNullOrEmpty(input5)) bsHoldThreshold = float.Parse(input5, NumberFormatInfo.InvariantInfo);
			if (!String.IsNullOrEmpty(input6)) joystickCursorSensitivity = float.Parse(input6, NumberFormatInfo.InvariantInfo);
		}

		if (debugInput && initialized)
		{
			// The select queries here also fill the per-frame cache, which is why menu_select
			// appears in the list printed below.
			var envelope = $"Controller Detected: {(CheckConnectedControllers() ? "Yes" : "No")} (test menu 'select' button: up[{Convert.ToInt32(GetActionUp(ESteamControllerDigitalAction.menu_select))}] down[{Convert.ToInt32(GetActionDown(ESteamControllerDigitalAction.menu_select))}] continuous[{Convert.ToInt32(GetAction(ESteamControllerDigitalAction.menu_select))}])";

			envelope += $"\nCurrent Action Set: {currentActionSet.ToString()}";
			envelope += $"\nActions Being Retrieved: ";

			foreach (var kvp in digitalActionData)
			{
				envelope = $"{envelope}{kvp.Key.ToString()}[{(kvp.Value.bActive != 0 ? Convert.ToInt32(kvp.Value.bState).ToString() : "-")}] ";
			}

			foreach (var kvp in analogActionData)
			{
				envelope = $"{envelope}{kvp.Key.ToString()}[{(kvp.Value.bActive != 0 ? $"{kvp.Value.x},{kvp.Value.y}" : "-")}] ";
			}

			float height = 128, margin = 51;
			GUI.TextArea(new Rect(margin, Screen.height - margin - height, Screen.width - margin * 2f, height), envelope);
		}
	}

	/// <summary>
	/// Must run before any query: the handle dictionaries are indexed directly afterward. Enum
	/// value names are passed to Steam as action names, so they have to match the action names
	/// Steam knows.
	/// </summary>
	public void Initialize()
	{
		// Passing false lets Steam update input state itself instead of requiring explicit
		// RunFrame calls.
		SteamInput.Init(false);

		// Cache the action set handles.
		foreach (var val in Enum.GetValues(typeof(ESteamControllerActionSet)))
		{
			// Each action set enum value is looked up by its name string.
			actionSetHandles[(ESteamControllerActionSet)val] = SteamInput.GetActionSetHandle(val.ToString());
		}

		// Cache the digital action handles.
		foreach (var val in Enum.GetValues(typeof(ESteamControllerDigitalAction)))
		{
			var action = (ESteamControllerDigitalAction)val;

			// The none value is a sentinel with no Steam action, so it gets no handle.
			if (action != ESteamControllerDigitalAction.none)
			{
				digitalActionHandles[action] = SteamInput.GetDigitalActionHandle(val.ToString());
			}
		}

		// Cache the analog action handles.
		foreach (var val in Enum.GetValues(typeof(ESteamControllerAnalogAction)))
		{
			var action = (ESteamControllerAnalogAction)val;

			if (action != ESteamControllerAnalogAction.none)
			{
				analogActionHandles[action] = SteamInput.GetAnalogActionHandle(val.ToString());
			}
		}

		// Set the initial action set state.
		currentActionSet = defaultActionSet;
		// Must follow the action-set assignment so the cross-set actions and camera match the
		// starting set.
		UpdateCrossSetActions();

		// Steam reports the on-screen keyboard closing through this callback, which hands the text
		// to the stored caller.
		gamepadTextInputDismissedCallback = Callback<GamepadTextInputDismissed_t>.Create(TextInputDismissed);

		// Depends on CActionManager.instance already existing, hence the call from Start rather
		// than Awake.
		CActionManager.instance.AddListener("SC_INPUT_CHAT_MESSAGE", StartChatMessageAction, gameObject); 

		// Set only after every handle is cached, so the connection check never activates a set
		// without a handle.
		initialized = true;
	}

	/// <summary>
	/// Queried on every access; DetectActiveControlScheme reads it each frame.
	/// </summary>
	public bool IsSteamDeck => SteamUtils.IsSteamRunningOnSteamDeck();

	/// <summary>
	/// Switches to directional navigation mode. When the controller cursor was live, its position
	/// is saved for EnableControllerCursor and the smoothed position is parked at zero before
	/// ResetMousePosition.
	/// </summary>
	public void ClearControllerCursor()
	{
		if (UseControllerCursor && controllerActive)
		{
			lastControllerMousePos = smoothedRefMousePosition;
			smoothedRefMousePosition = Vector3.zero;
			ResetMousePosition();
		}
		// Cleared unconditionally, so calling this when already in navigation mode is harmless.
		UseControllerCursor = false;
	}

	/// <summary>
	/// No effect when already in cursor mode; otherwise resumes at the remembered position with no
	/// anchor.
	/// </summary>
	public void EnableControllerCursor()
	{
		if (!UseControllerCursor)
		{
			UseControllerCursor = true;
			smoothedRefMousePosition = refMousePosition = lastControllerMousePos;
			currentCursorAnchor = null;
			// The system cursor is only moved when the controller is the active scheme, so mouse
			// users are not disturbed.
			if (controllerActive)
			{
				ResetMousePosition();
			}
		}
	}

	// -- Public utility methods

	// Returns true only while the action is being pressed.
	public bool GetAction(ESteamControllerDigitalAction action)
	{
		return GetAction(action, 0);
	}

	// Returns true only when the action is being released.
	public bool GetActionUp(ESteamControllerDigitalAction action)
	{
		return GetAction(action, 1);
	}

	// Returns true only when the action is being pressed.
	public bool GetActionDown(ESteamControllerDigitalAction action)
	{
		return GetAction(action, -1);
	}

	// Called by the above "GetAction____" methods only.
	private bool GetAction(ESteamControllerDigitalAction action, int upDown)
	{
		// upDown selects the query: 0 held, -1 pressed this frame, 1 released this frame. A none
		// action or no connected controller returns false.
		if (action != ESteamControllerDigitalAction.none && CheckConnectedControllers())
		{
			// The first digital query of a new frame turns the current cache into the
			// previous-frame snapshot, so each action costs one Steam call per frame.
			if (lastDigitalActionCall != Time.frameCount)
			{
				digitalActionDataPrevious = new Dictionary<ESteamControllerDigitalAction, InputDigitalActionData_t>(digitalActionData);
				digitalActionData.Clear();
				lastDigitalActionCall = Time.frameCount;
			}

			if (!digitalActionData.TryGetValue(action, out InputDigitalActionData_t data))
			{
				// The action must have a handle from Initialize; none is already excluded above.
				data = SteamInput.GetDigitalActionData(activeControllerHandle, digitalActionHandles[action]);
				digitalActionData[action] = data;
			}

			InputDigitalActionData_t previousData;
			bool wasActiveLastFrame = false;
			bool previousDataState = false;

			// Edges need last frame's data. For example, menu_up read as 0 on frame 10 and 1 on
			// frame 11 gives a press on 11; still 1 on frame 12 gives nothing.
			if (upDown != 0 && digitalActionDataPrevious.TryGetValue(action, out previousData))
			{
				wasActiveLastFrame = previousData.bActive != 0;
				previousDataState = previousData.bState != 0;
			}

			// An action inactive in the current set never reports anything.
			if (data.bActive != 0)
			{
				if ((upDown == 0 && data.bState != 0) ||
					(upDown < 0 && data.bState != 0 && wasActiveLastFrame && !previousDataState) ||
					(upDown > 0 && data.bState == 0 && wasActiveLastFrame && previousDataState))
				{
					// Only a true result counts as controller activity for scheme detection.
					controllerButtonTimeStamp = Time.time;
					return true;
				}
			}
		}

		return false;
	}

	/// <summary>
	/// Returns whether the analog action is active; state is zero whenever it is not, or when there
	/// is no controller.
	/// </summary>
	public bool GetAction(ESteamControllerAnalogAction action, out Vector2 state)
	{
		if (action != ESteamControllerAnalogAction.none && CheckConnectedControllers())
		{
			// Same once-per-frame cache reset as the digital path.
			if (lastAnalogActionCall != Time.frameCount)
			{
				analogActionData.Clear();
				lastAnalogActionCall = Time.frameCount;
			}

			if (!analogActionData.TryGetValue(action, out InputAnalogActionData_t data))
			{
				data = SteamInput.GetAnalogActionData(activeControllerHandle, analogActionHandles[action]);
				analogActionData[action] = data;
			}

			if (data.bActive != 0)
			{
				state.x = data.x;
				state.y = data.y;

				return true;
			}
		}

		state = Vector2.zero;
		return false;
	}

	/// <summary>
	/// Combines every cursor source into one pixel delta per frame, and only in cursor mode. Swipe
	/// is used directly with y flipped; the cursor stick is curve-scaled, the scroll stick gets a
	/// fifth of that, and digital directions add a fixed sensitivity/5 step.
	/// </summary>
	public bool GetCursorAction(out Vector2 cursorDelta)
	{
		if (UseControllerCursor)
		{
			// Swipe y is flipped so it moves the screen-space cursor the same way as the stick.
			GetAction(currentSwipeCursorAction, out Vector2 deltaFromSwipe);
			deltaFromSwipe.y = deltaFromSwipe.y * -1;
			cursorDelta = deltaFromSwipe;

			GetAction(currentJoystickCursorAction, out Vector2 deltaFromStickState);

			if (deltaFromStickState != Vector2.zero)
			{
				var inputMagnitude = deltaFromStickState.magnitude;
				// With magnitude 0.5, a curve value of 0.25 and sensitivity 18.7 the factor is
				// 0.25 / 0.5 × 18.7 = 9.35, giving a 4.675-pixel step that keeps the stick's
				// direction.
				cursorDelta += deltaFromStickState * (joystickCursorCurve.Evaluate(inputMagnitude) / inputMagnitude * joystickCursorSensitivity);
			}

			GetAction(currentJoystickScrollAction, out Vector2 deltaFromJoystickStickState);

			if (deltaFromJoystickStickState != Vector2.zero)
			{
				var inputMagnitude = deltaFromJoystickStickState.magnitude;
				cursorDelta += deltaFromJoystickStickState * (joystickCursorCurve.Evaluate(inputMagnitude) / inputMagnitude * joystickCursorSensitivity / 5);
			}

			// Up wins over down and left over right when both are held; with sensitivity 18.7 each
			// step is 3.74 pixels.
			if (GetAction(currentUpAction))
			{
				cursorDelta += new Vector2(0, joystickCursorSensitivity / 5f);
			}
			else if (GetAction(currentDownAction))
			{
				cursorDelta += new Vector2(0, -1 * joystickCursorSensitivity / 5f);
			}

			if (GetAction(currentLeftAction))
			{
				cursorDelta += new Vector2(-1 * joystickCursorSensitivity / 5f, 0);
			}
			else if (GetAction(currentRightAction))
			{
				cursorDelta += new Vector2(joystickCursorSensitivity / 5f, 0);
			}

			cursorDelta += deltaFromJoystickStickState;
		}
		else
		{
			cursorDelta = Vector2.zero;
		}

		return cursorDelta != Vector2.zero;
	}

	/// <summary>
	/// Navigation select fires on release, and only outside cursor mode.
	/// </summary>
	public bool GetNavigateSelect()
	{
		return !UseControllerCursor && GetActionUp(currentSelectAction);
	}

	/// <summary>
	/// Gives a navigation direction outside cursor mode, using release edges of the direction
	/// actions plus the raw cursor-stick value; in cursor mode it always reports no movement.
	/// </summary>
	public bool GetNavigateAction(out Vector2 cursorDelta)
	{
		if (UseControllerCursor)
		{
			cursorDelta = Vector2.zero;
		}
		else
		{
			GetAction(currentJoystickCursorAction, out cursorDelta);

			if (GetActionUp(currentUpAction))
			{
				cursorDelta += new Vector2(0, 1);
			}
			else if (GetActionUp(currentDownAction))
			{
				cursorDelta += new Vector2(0, -1);
			}

			if (GetActionUp(currentLeftAction))
			{
				cursorDelta += new Vector2(-1, 0);
			}
			else if (GetActionUp(currentRightAction))
			{
				cursorDelta += new Vector2(1, 0);
			}
		}

		return cursorDelta != Vector2.zero;
	}

	/// <summary>
	/// Returns one signed scroll amount per frame. Zero without a controller or in cursor mode,
	/// where the stick feeds the cursor instead.
	/// </summary>
	public float GetScrollAction()
	{
		if (!CheckConnectedControllers())
			return 0f;
		if (UseControllerCursor)
			return 0f; // cursor and scroll share the same set

		GetAction(currentSwipeScrollAction, out Vector2 swipeDelta);
		swipeDelta.y = swipeDelta.y * -1;

		GetAction(currentJoystickScrollAction, out Vector2 joystickStates);

		Vector2 lerpedSwipeDelta = Vector2.zero;

		if (allowHorizontalScroll)
		{
			// Axis choice uses the average of the last bsSamplesForDirAvg combined samples, which
			// keeps a slightly diagonal swipe from flipping between axes.
			scrollBuffer.Enqueue(swipeDelta + joystickStates);

			while (scrollBuffer.Count > bsSamplesForDirAvg)
			{
				scrollBuffer.Dequeue();
			}

			int averageIndices = scrollBuffer.Count;

			foreach (Vector2 s in scrollBuffer)
			{
				lerpedSwipeDelta += s;
			}

			lerpedSwipeDelta /= averageIndices;
		}

		// Only the axis choice uses the average; the returned amount is this frame's raw input on
		// that axis.
		if (allowHorizontalScroll && (Mathf.Abs(lerpedSwipeDelta.x) > Mathf.Abs(lerpedSwipeDelta.y)))
		{
			// Swipe pixels are divided by 1080 and stick values by 64.5. A swipe of -54 on y
			// becomes 54 after the flip and returns 54 × 1 / 1080 = 0.05 at sensitivity 1.
			return (swipeDelta.x * swipeScrollSensitivity / BASE_SCROLL_DIVISOR) + (joystickStates.x * joystickScrollSensitivity / (516f / 8f));
		}
		else
		{
			return (swipeDelta.y * swipeScrollSensitivity / BASE_SCROLL_DIVISOR) + (joystickStates.y * joystickScrollSensitivity / (516f / 8f));
		}
	}

	/// <summary>
	/// Get the full resource names of the controller glyphs representing the action. 
	/// The full resource name should be passed into the sprite retrieval method. 
	/// In most cases this will be a platform-specific glyph supplied by Steam. 
	/// Do not save off these values as they can change between dongle connection states.
	/// </summary>
	/// <returns>The number of glyphs returned</returns>
	public int GetGlyphNames(ESteamControllerDigitalAction action, out List<string> names, bool smallerVersion = false)
	{
		smallerVersion = false;

		names = new List<string>();
		// Steam fills actionOrigins for the current action set and returns how many entries are
		// valid, up to the buffer size.
		var numFound = SteamInput.GetDigitalActionOrigins(activeControllerHandle, actionSetHandles[currentActionSet], digitalActionHandles[action], actionOrigins);

		for (var i = 0; i < numFound; i += 1)
		{
			string glyphName;

			// An origin missing from the table is translated to its Steam Controller equivalent
			// and looked up again; if both fail an error is logged and no name is added.
			if (!actionOriginGlyphLookup.TryGetValue(actionOrigins[i], out glyphName))
			{
				var translatedOrigin = SteamInput.TranslateActionOrigin(ESteamInputType.k_ESteamInputType_SteamController, actionOrigins[i]);

				if (!actionOriginGlyphLookup.TryGetValue(translatedOrigin, out glyphName))
				{
					Debug.LogError($"No glyph for {actionOrigins[i]} or {translatedOrigin}");
				}
			}

			// Empty names are dropped, so the returned count can be lower than the number of
			// origins Steam reported.
			if (!string.IsNullOrEmpty(glyphName))
			{
				names.Add(glyphName + (smallerVersion ? "_small" : ""));
			}
		}

		return names.Count;
	}

	/// <summary>
	/// Get the full resource names of the controller glyphs representing the action. 
	/// The full resource name should be passed into the sprite retrieval method. 
	/// In most cases this will be a platform-specific glyph supplied by Steam. 
	/// Do not save off these values as they can change between dongle connection states.
	/// </summary>
	/// <returns>The number of glyphs returned</returns>
	public int GetGlyphNames(ESteamControllerAnalogAction action, out List<string> names, bool smallerVersion = false)
	{
		// Unlike the digital variant, analog origins get no translation fallback; unknown origins
		// are only logged.
		names = new List<string>();
		var numFound = SteamInput.GetAnalogActionOrigins(activeControllerHandle, actionSetHandles[currentActionSet], analogActionHandles[action], actionOrigins);

		for (var i = 0; i < numFound; i += 1)
		{
			string glyphName;

			if (!actionOriginGlyphLookup.TryGetValue(actionOrigins[i], out glyphName))
			{
				Debug.LogError($"No glyph for {actionOrigins[i]}");
			}
			else if (!string.IsNullOrEmpty(glyphName))
			{
				names.Add(glyphName + (smallerVersion ? "_small" : ""));
			}
		}

		return names.Count;
	}

	// -- Utility methods

	private bool CheckConnectedControllers()
	{
		// Runs at most once per frame and not before Initialize; later calls in the same frame
		// return the cached result.
		if (lastControllerCheck != Time.frameCount && initialized)
		{
			bool previouslyDetected = controllerDetected;

			// Steam fills controllerHandles with the connected controllers and returns how many
			// there are.
			int numFound = SteamInput.GetConnectedControllers(controllerHandles);

			if (numFound > 0)
			{
				if (!firstControllerDetected)
				{
					// The maximum-resolution switch happens only on the first detection in a
					// session.
					SetScreenMaxResolution();

					firstControllerDetected = true;
				}

				controllerDetected = true;

				activeControllerHandle = controllerHandles[0];

				// The current set is reactivated on every check, so a change from UpdateActionSet
				// reaches the controller at the next check.
				SteamInput.ActivateActionSet(activeControllerHandle, actionSetHandles[currentActionSet]);

				// The event fires once per set change, not on every reactivation.
				if (lastActiveSet != currentActionSet)
				{
					lastActiveSet = currentActionSet;
					OnGamepadChanged?.Invoke();
				}
			}
			else
			{
				controllerDetected = false;
			}

			lastControllerCheck = Time.frameCount;

			// In the main game, a controller connecting or disconnecting refreshes the ability
			// subscreen if it is shown, since its contents depend on the input device.
			if (isMainGameActionSet && controllerDetected != previouslyDetected)
			{
				var abilitySubscreen = CHUDScreen.instance.abilitySubscreen;
				if (abilitySubscreen.gameObject.activeInHierarchy)
				{
					abilitySubscreen.Refresh();
				}
			}
		}

		return controllerDetected;
	}

	/// <summary>
	/// Picks the listed resolution with the largest pixel area, keeping the earlier entry on ties,
	/// applies it full screen and mirrors it into the stored video settings and the options
	/// screen's dropdown.
	/// </summary>
	private void SetScreenMaxResolution()
	{
		var resolutions = Screen.resolutions;

		Resolution maxResolution = new Resolution();

		for (var i = 0; i < resolutions.Length; i++)
		{
			// Compares width × height, so 2560x1080 (2,764,800) beats 1920x1440 (2,764,800 is not
			// exceeded by later equal areas).
			if (resolutions[i].width * resolutions[i].height > maxResolution.width * maxResolution.height)
			{
				maxResolution = resolutions[i];
			}
		}

		Debug.Log($"Setting screen resolution: {maxResolution.width}x{maxResolution.height} resolutions: {resolutions.Length}");
		Screen.SetResolution(maxResolution.width, maxResolution.height, true);

		COptionsManager.instance.videoSettings.windowWidth = maxResolution.width;
		COptionsManager.instance.videoSettings.windowHeight = maxResolution.height;

		var optionsScreen = CUIManager.instance.GetScreen("MainMenuScreen").GetSubScreen("Main_Sub_Options") as CMainOptionsSubScreen;
		optionsScreen.mnTargetResWidth = maxResolution.width;
		optionsScreen.mnTargetResHeight = maxResolution.height;
		StartCoroutine(optionsScreen.PopulateResolutionDropdown(true));
	}

	/// <summary>
	/// Chooses the action set for a newly shown screen; the set takes effect on the controller at
	/// the next connection check.
	/// </summary>
	public void UpdateActionSet(IGameScreen screen)
	{
		foreach (var assignment in actionSetScreenAssignments)
		{
			foreach (var canvasScreen in assignment.screens)
			{
				// Type equality, not instance equality, so any screen of an assigned class selects
				// that set.
				if (canvasScreen.GetType() == screen.GetType())
				{
					currentActionSet = assignment.actionSet;
					UpdateCrossSetActions();
					return;
				}
			}
		}

		// Screens without an assignment fall back to the default set.
		currentActionSet = defaultActionSet;
		UpdateCrossSetActions();
	}

	public void StartChatMessageAction(CActionManager.ActionType actionType)
	{
		// Chat input opens only in multiplayer games that are not AI games.
		if (actionType == CActionManager.ActionType.SC_INPUT_CHAT_MESSAGE && CGameManager.IsMultiplayerGame && !CGameManager.IsAIGame)
		{
			// Single-line keyboard with a 230-character limit; the submitted text goes to
			// TrySubmitChatMessage.
			OpenTextInput(230, TrySubmitChatMessage, CLocalisationManager.GetText("MP_Chat_Message"), "", EGamepadTextInputLineMode.k_EGamepadTextInputLineModeSingleLine);
		}
	}

	/// <summary>
	/// Opens Steam's gamepad keyboard and stores the callback that receives the result when it
	/// closes.
	/// </summary>
	public void OpenTextInput(int characterLimit, Action<string> onDismissed, string textDescription, string existingText = "", EGamepadTextInputLineMode lineMode = EGamepadTextInputLineMode.k_EGamepadTextInputLineModeMultipleLines)
	{
		textInputCallback = onDismissed;
		textInputCharacterLimit = (uint)characterLimit;
		// The existing text pre-fills the keyboard; the stored limit is the same one passed to
		// Steam.
		SteamUtils.ShowGamepadTextInput(EGamepadTextInputMode.k_EGamepadTextInputModeNormal, lineMode, textDescription, textInputCharacterLimit, existingText);
		if (debugTextInput)
		{
			textInputDebugString += "Text input opened, char limit: " + textInputCharacterLimit + "\n\n";
		}
	}

	/// <summary>
	/// Always calls the pending callback, passing the trimmed text when submitted and an empty
	/// string when cancelled or when retrieval fails.
	/// </summary>
	private void TextInputDismissed(GamepadTextInputDismissed_t info)
	{
		if (debugTextInput) textInputDebugString += "TextInputDismissed() called\n";
		string input = "";

		if (info.m_bSubmitted)
		{
			if (debugTextInput) textInputDebugString += "...text submitted, retrieving...\n";
			// The buffer is sized from the entered text's length, with room for the terminator.
			if (!SteamUtils.GetEnteredGamepadTextInput(out input, SteamUtils.GetEnteredGamepadTextLength() + 1))
			{
				input = "";
			}
			if (debugTextInput) textInputDebugString += "...text: '" + input + "'\n";
		}

		// Dismissal without a pending callback, for example a keyboard opened elsewhere, only
		// logs.
		if (textInputCallback != null)
		{
			if (debugTextInput) textInputDebugString += "...callback exists, sending '" + input + "'\n\n";
			textInputCallback(input.Trim());
			// Cleared after use so a callback fires at most once per opened keyboard.
			textInputCallback = null;
		}
	}

	/// <summary>
	/// Quietly drops the message when the HUD has no chat overlay; empty messages are passed on
	/// unchanged.
	/// </summary>
	private void TrySubmitChatMessage(string message)
	{
		var chatOverlay = CHUDScreen.instance.chatOverlay;

		if (chatOverlay != null)
		{
			chatOverlay.SubmitChat(message);
		}
	}

	/// <summary>
	/// Panels registered here receive every nonzero scroll delta until removed.
	/// </summary>
	public void AddScrollBar(UIDragPanelScrollContents panel)
	{
		scrollPanels.Add(panel);
	}

	public void RemoveScrollBar(UIDragPanelScrollContents panel)
	{
		scrollPanels.Remove(panel);
	}

	// -- Update and internal logic

	private void DetectActiveControlScheme()
	{
		// Cursor input is sampled before any scheme decision so it can count as controller
		// activity.
		GetCursorAction(out controllerCursorDelta);

		if (debugCursorWithKeys)
		{
			// Each debug key adds bsMoveThreshold + 1, just above the flick threshold, so a key
			// press always triggers a bubble search.
			var sensitivity = bsMoveThreshold + 1f;

			if (Input.GetKey(KeyCode.Y))
			{
				controllerCursorDelta.y += sensitivity;
			}

			if (Input.GetKey(KeyCode.H))
			{
				controllerCursorDelta.y -= sensitivity;
			}

			if (Input.GetKey(KeyCode.G))
			{
				controllerCursorDelta.x -= sensitivity;
			}

			if (Input.GetKey(KeyCode.J))
			{
				controllerCursorDelta.x += sensitivity;
			}
		}

		if (controllerCursorDelta.x != 0 || controllerCursorDelta.y != 0)
		{
			controllerCursorTimeStamp = Time.time;
		}

		// combinedNavDirection still holds last frame's presses here, because Update rebuilds it
		// after this method returns.
		if (combinedNavDirection != Vector2.zero)
		{
			controllerNavTimeStamp = Time.time;
		}

		// Mouse movement and clicks count as mouse activity; on Steam Deck left clicks are
		// ignored, while right clicks count everywhere.
		if (Input.GetAxis("Mouse X") != 0 || Input.GetAxis("Mouse Y") != 0 || !IsSteamDeck && Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1))
		{ 
			mouseTimeStamp = Time.time;
		}

		bool wasControllerActive = controllerActive;

		// Cursor movement must be strictly newer than mouse activity, navigation and buttons only
		// as new. At startup every stamp is 0, so a controller connected at launch is active
		// because 0 >= 0.
		controllerActive = CheckConnectedControllers() && 
			(controllerCursorTimeStamp > mouseTimeStamp || 
			controllerNavTimeStamp >= mouseTimeStamp ||
			controllerButtonTimeStamp >= mouseTimeStamp);

		if (controllerActive != wasControllerActive)
		{
			OnGamepadChanged?.Invoke();

			// On switching to the controller, the real mouse position is saved and the cursor
			// starts at screen centre in cursor mode, or at zero otherwise.
			if (controllerActive)
			{
				cachedMousePos = Input.mousePosition;
				smoothedRefMousePosition = refMousePosition = UseControllerCursor ? ScreenCenter : Vector3.zero;
				ResetMousePosition();
			}
			else
			{
				// In cursor mode the mouse is left wherever the controller put it; otherwise it
				// returns to where the user left it.
				if (!UseControllerCursor)
				{
					smoothedRefMousePosition = refMousePosition = cachedMousePos;
					ResetMousePosition();
				}
			}
		}

		if (controllerActive)
		{
			// The system cursor stays hidden while the controller drives things, since the fake
			// cursor stands in for it.
			Cursor.visible = false;
		}
		else
		{
			Cursor.visible = !hideCursor;
		}
	}

	private void Update()
	{
		DetectActiveControlScheme();

		if (hideCursor)
		{
			return;
		}

		combinedNavDirection = Vector2.zero;
		combinedNavHoldDirection = Vector2.zero;

		// Directional navigation runs only in navigation mode; in cursor mode the same actions
		// move the cursor through GetCursorAction.
		if (!UseControllerCursor)
		{
			if (GetActionDown(currentUpAction) || (debugUDLRWithKeys && Input.GetKeyDown(KeyCode.F)))
			{
				combinedNavDirection += new Vector2(0, 1);
			}

			if (GetActionDown(currentDownAction) || (debugUDLRWithKeys && Input.GetKeyDown(KeyCode.V)))
			{
				combinedNavDirection += new Vector2(0, -1);
			}

			if (GetActionDown(currentLeftAction) || (debugUDLRWithKeys && Input.GetKeyDown(KeyCode.C)))
			{
				combinedNavDirection += new Vector2(-1, 0);
			}

			if (GetActionDown(currentRightAction) || (debugUDLRWithKeys && Input.GetKeyDown(KeyCode.B)))
			{
				combinedNavDirection += new Vector2(1, 0);
			}

			if (GetAction(currentUpAction) || (debugUDLRWithKeys && Input.GetKey(KeyCode.F)))
			{
				combinedNavHoldDirection += new Vector2(0, 1);
			}

			if (GetAction(currentDownAction) || (debugUDLRWithKeys && Input.GetKey(KeyCode.V)))
			{
				combinedNavHoldDirection += new Vector2(0, -1);
			}

			if (GetAction(currentLeftAction) || (debugUDLRWithKeys && Input.GetKey(KeyCode.C)))
			{
				combinedNavHoldDirection += new Vector2(-1, 0);
			}

			if (GetAction(currentRightAction) || (debugUDLRWithKeys && Input.GetKey(KeyCode.B)))
			{
				combinedNavHoldDirection += new Vector2(1, 0);
			}
		}

		// The cursor update runs before the fake cursor update so the fake cursor draws this
		// frame's smoothed position.
		UpdateControllerCursor();
		// The fake cursor stays shown during smoothing or a bubble glide even if the controller
		// just stopped being active.
		UpdateFakeCursor(UseControllerCursor && (controllerActive || applyNavSmoothing || cursorSwipePanning));
		UpdateScroll();
	}

	private void UpdateScroll()
	{
		// Scaled by 30 × unscaled frame time, so at 30 fps the factor is 1 and at 60 fps 0.5,
		// giving the same speed per second; unscaled time keeps scrolling alive while the game is
		// paused.
		var scrollDelta = GetScrollAction() * DELTA_FRAMERATE_SCALE * Time.unscaledDeltaTime;

		if (scrollDelta != 0f)
		{
			foreach (var panel in scrollPanels)
			{
				panel.OnScroll(scrollDelta);
			}
		}
	}

	//For controller cursor
	//Contants

	private static Vector3 ScreenCenter => new Vector3(Screen.width / 2f, Screen.height / 2f, 0);

	/// <summary>
	/// True whenever any anchor is current, whether a standard anchor or a bubble.
	/// </summary>
	public bool IsLockedToBubble => currentCursorAnchor != null;

	/// <summary>
	/// Hands the smoothed position, rounded to whole pixels, to ProMouse unless it reports busy;
	/// mouseBusy is refreshed either way.
	/// </summary>
	private void ResetMousePosition()
	{
		var proMouse = ProMouse.Instance;
		mouseBusy = proMouse.MouseBusy;

		if (!mouseBusy)
		{
			proMouse.SetCursorPosition(Mathf.RoundToInt(smoothedRefMousePosition.x), Mathf.RoundToInt(smoothedRefMousePosition.y));
		}
	}

	/// <summary>
	/// Per-frame cursor logic. With the controller active it applies free movement, bubble flicks
	/// and directional navigation, keeps the target on its anchor, smooths it and pushes the result
	/// out. With the mouse active it follows the real mouse and resets glide state.
	/// </summary>
	private void UpdateControllerCursor()
	{
		if (!initialized)
			return;

		// The fake cursor is shown only while the controller is active and cursor mode is on.
		var useFakeCursor = controllerActive && UseControllerCursor;

		if (fakeCursorActive != useFakeCursor)
		{
			fakeCursor.SetActive(useFakeCursor);
			fakeCursorActive = useFakeCursor;
		}

		mouseBusy = ProMouse.Instance.MouseBusy;

		if (controllerActive)
		{
			// The open overlay and dropdown are refreshed into public fields each frame for other
			// code to read.
			CUIManager.instance.GetOpenOverlay(out openOverlay);
			UIDropdownPopupList.GetOpenDropdownList(out openDropdown);

			// Free movement applies only when cursor input is at least as recent as navigation
			// input and no glide is running.
			if (controllerCursorTimeStamp >= controllerNavTimeStamp && !cursorSwipePanning)
			{
				if (currentCursorAnchor != null)
				{
					// With navigation smoothing, movement starts from the anchor's exact projected
					// point instead of the lagging smoothed position.
					if (navSmoothing > 0 && currentCursorAnchor.isStandard)
					{
						refMousePosition = currentCamera.WorldToScreenPoint(currentCursorAnchor.transform.position);
					}

					// A standard anchor is left on any frame that reaches here; a bubble anchor is
					// left only when the cursor actually moves.
					if (currentCursorAnchor.isStandard || controllerCursorDelta != Vector2.zero)
					{
						currentCursorAnchor = null;
					}
				}

				refMousePosition.x += controllerCursorDelta.x;
				refMousePosition.y += controllerCursorDelta.y;

				// Bubble flicks exist only in the main game set.
				if (isMainGameActionSet)
				{
					UpdateControllerCursorBubbleNavigation(controllerCursorDelta);
				}
			}

			// The hold timer grows only while a direction is held without a new press this frame;
			// any fresh press or release resets it.
			if (combinedNavDirection == Vector2.zero && combinedNavHoldDirection != Vector2.zero)
			{
				navHoldTimer += Time.deltaTime;
			}
			else
			{
				navHoldTimer = 0;
			}

			// Past the hold delay, a held-direction step fires whenever the skip timer passes
			// navHoldSkipTime; on other frames only this frame's presses apply.
			if (navHoldTimer > navHoldDelay)
			{
				if (navSkipTimer > navHoldSkipTime)
				{
					UpdateControllerCursorUINavigation(combinedNavHoldDirection);
					navSkipTimer = 0;
				}
				else
				{
					UpdateControllerCursorUINavigation(combinedNavDirection);
				}

				navSkipTimer += Time.deltaTime;
			}
			else
			{
				UpdateControllerCursorUINavigation(combinedNavDirection);
				navSkipTimer = Mathf.Infinity;
			}

			// Slow input during a glide releases the lock, so the breakout test can start
			// applying.
			if (cursorSwipePanning && controllerCursorDelta.sqrMagnitude < bsHoldThreshold * bsHoldThreshold)
			{
				lockToBubble = false;
			}

			// Keeps the target glued to its anchor, drops an anchor that no longer holds and
			// clamps the target to the screen.
			UpdateRefMousePosition(controllerCursorDelta);

			var prevSmoothedRefMousePosition = smoothedRefMousePosition;

			if (applyNavSmoothing || cursorSwipePanning)
			{
				// Glides use bsSmoothing and navigation uses navSmoothing; otherwise the smoothed
				// position jumps straight to the target.
				smoothedRefMousePosition = Vector3.SmoothDamp(smoothedRefMousePosition, refMousePosition, ref smoothingVelocity, (cursorSwipePanning ? bsSmoothing : navSmoothing));
				if (cursorSwipePanning && !lockToBubble)
				{
					// Expects currentCursorAnchor to be set whenever cursorSwipePanning is true.
					// Popup messages end the glide within 3 pixels scaled by height: 9 squared
					// pixels at 1080 high, 36 at 2160.
					var targetRange = currentCursorAnchor.isPopupMessage ? Mathf.Pow(3 * Screen.height / 1080f, 2) : 0f;
					var moveToTarget = (refMousePosition - smoothedRefMousePosition).sqrMagnitude;

					// Other anchors end the glide only when the smoothed and target positions are
					// approximately equal on every axis.
					if ((targetRange == 0 && ApproximatelyEqual(smoothedRefMousePosition, refMousePosition)) || (targetRange > 0 && moveToTarget < targetRange))
					{
						cursorSwipePanning = false;
					}
				}
			}
			else
			{
				smoothedRefMousePosition = refMousePosition;
			}

			// The system cursor is repositioned only when the smoothed position changed, and never
			// while ProMouse reports busy.
			if (fakeCursorActive && !mouseBusy && smoothedRefMousePosition != prevSmoothedRefMousePosition)
			{
				ProMouse.Instance.SetCursorPosition(Mathf.RoundToInt(smoothedRefMousePosition.x), Mathf.RoundToInt(smoothedRefMousePosition.y));
			}
		}
		else
		{
			// On handing control back to the mouse, an anchored cursor is first placed on the
			// anchor's point once and the anchor is released.
			if (currentCursorAnchor != null && !mouseBusy)
			{
				ProMouse.Instance.SetCursorPosition(Mathf.RoundToInt(refMousePosition.x), Mathf.RoundToInt(refMousePosition.y));
				currentCursorAnchor = null;
			}

			// While not busy the target follows the real mouse, so a later switch to the
			// controller continues from there.
			if (!mouseBusy)
			{
				refMousePosition = Input.mousePosition;
			}
			smoothedRefMousePosition = refMousePosition;
			controllerCursorDeltas.Clear();

			cursorSwipePanning = false;
			smoothingVelocity = Vector3.zero;
		}
	}

	public bool controllerActive { get; private set; }

	/// <summary>
	/// True for free cursor mode, false for directional navigation between anchors;
	/// ClearControllerCursor and EnableControllerCursor switch it with the needed position
	/// bookkeeping.
	/// </summary>
	public bool UseControllerCursor { get; set; }

	private bool isMainGameActionSet => currentActionSet == ESteamControllerActionSet.MainGame;

	/// <summary>
	/// Keeps refMousePosition on the current anchor's projected point when the anchor still holds,
	/// drops the anchor when it fails, and always clamps the result to the screen.
	/// </summary>
	private void UpdateRefMousePosition(Vector2 controllerCursorDelta)
	{
		if (currentCursorAnchor != null)
		{
			// Anchors with a bonusObject are projected with the bubble camera, all others with the
			// UI camera.
			var camera = currentCursorAnchor.bonusObject == null ? uiCamera : bubbleCamera;
			var controllerPositionInRange = camera.WorldToScreenPoint(currentCursorAnchor.transform.position);
			var validAnchor = CursorAnchorValid(currentCursorAnchor, false, true);
			var outScreen = !IsPositionOnScreen(controllerPositionInRange);
			var ignoreMaxBreak = cursorSwipePanning && controllerCursorDelta != Vector2.zero && !lockToBubble;
			var anchorWasValid = lastCursorAnchor != null && lastCursorAnchor == currentCursorAnchor;
			var anchorChanged = controllerPositionInRange != lastAnchorPosition;
			// Breakout radius scaled by height: 22 pixels at 1080 high is 484 squared pixels, so
			// the target must sit within 22 pixels of the smoothed point.
			var inStickRange = (refMousePosition - smoothedRefMousePosition).sqrMagnitude < Mathf.Pow((float)bsBreakoutPixels * Screen.height / 1080, 2);

			// The anchor is dropped when invalid or off screen, or when, during an unlocked glide
			// with input, the same anchor moved on screen while the target is near the smoothed
			// cursor; movement then continues from the smoothed point.
			if (!validAnchor || outScreen || (ignoreMaxBreak && anchorWasValid && anchorChanged && inStickRange))
			{
				currentCursorAnchor = null;
				refMousePosition = smoothedRefMousePosition;
				refMousePosition.x += controllerCursorDelta.x;
				refMousePosition.y += controllerCursorDelta.y;
				cursorSwipePanning = false;
			}
			else
			{
				// A valid anchor pins the target and resets the nearest-search count.
				refMousePosition = controllerPositionInRange;
				searchNearestCount = 0;
			}

			// Recorded every frame an anchor was checked, so the next frame can detect anchor
			// motion.
			lastCursorAnchor = currentCursorAnchor;
			lastAnchorPosition = controllerPositionInRange;
		}

		// Clamping to width - 1 and height - 1 keeps the rounded pixel inside the screen.
		refMousePosition.x = Mathf.Clamp(refMousePosition.x, 0, Screen.width - 1);
		refMousePosition.y = Mathf.Clamp(refMousePosition.y, 0, Screen.height - 1);
	}

	private void UpdateControllerCursorBubbleNavigation(Vector2 cursorDelta)
	{
		// Every frame's delta enters the window, even small ones, so the averaged direction
		// reflects the motion leading into a flick.
		controllerCursorDeltas.Enqueue(cursorDelta);

		while (controllerCursorDeltas.Count > bsSamplesForDirAvg)
		{
			controllerCursorDeltas.Dequeue();
		}

		// A flick is one frame's delta at or above bsMoveThreshold; a (20, 15) delta has length
		// 25, above the 23.15 default, and triggers a search.
		if (cursorDelta.sqrMagnitude >= bsMoveThreshold * bsMoveThreshold)
		{
			Vector2 dirAverage = Vector2.zero;
			int averageIndices = controllerCursorDeltas.Count;

			// Draining the window means the next flick averages only samples gathered after this
			// one.
			while (controllerCursorDeltas.Count > 0)
			{
				dirAverage += controllerCursorDeltas.Dequeue();
			}

			dirAverage /= averageIndices;

			//Determine next anchor
			if (GetNearestBubbleAnchor(refMousePosition, dirAverage, out CControllerCursorAnchor nextAnchor))
			{
				// A found bubble starts a locked glide; failing to find one leaves the cursor
				// moving freely.
				currentCursorAnchor = nextAnchor;
				cursorSwipePanning = true;
				lockToBubble = true;
				// Seeding velocity from the flick's per-second speed makes the glide continue the
				// flick's motion instead of starting from rest.
				smoothingVelocity = cursorDelta / Time.deltaTime;
			}
		}
	}

	private bool GetNearestBubbleAnchor(Vector3 currentPosition, Vector2 direction, out CControllerCursorAnchor anchor)
	{
		anchor = null;

		// No bubble search happens while the interface manager lists no bonuses.
		if (CInterfaceManager.instance.mpBonuses.Count <= 0)
		{
			return false;
		}

		var bestSqDist = Mathf.Infinity;

		foreach (var anchorCurrent in cursorAnchors)
		{
			if (!CursorAnchorValid(anchorCurrent, true, false))
			{
				continue;
			}

			if (currentCursorAnchor != null && anchorCurrent == currentCursorAnchor)
			{
				continue;
			}

			// Popup-message anchors live on the UI camera, other bubbles on the bubble camera.
			var screenPosition = (anchorCurrent.isPopupMessage ? uiCamera : bubbleCamera).WorldToScreenPoint(anchorCurrent.transform.position);

			if (!IsPositionOnScreen(screenPosition))
			{
				continue;
			}

			var sweepVector = new Vector2(screenPosition.x - currentPosition.x, screenPosition.y - currentPosition.y);

			// Candidates outside the bsDirScanAngle cone around the averaged direction are
			// skipped; the nearest remaining one by screen distance wins.
			if (Vector2.Angle(direction, sweepVector) > bsDirScanAngle)
			{
				continue;
			}

			var sqDist = sweepVector.sqrMagnitude;

			if (sqDist < bestSqDist)
			{
				anchor = anchorCurrent;
				bestSqDist = sqDist;
			}
		}

		return anchor != null;
	}

	/// <summary>
	/// Bounds are inclusive, so points exactly on the screen edge count as visible.
	/// </summary>
	private bool IsPositionOnScreen(Vector3 position)
	{
		return position.x >= 0 && position.x <= Screen.width && position.y >= 0 && position.y <= Screen.height;
	}

	/// <summary>
	/// Shows or hides the fake cursor and, while shown, places it at the smoothed position; it
	/// shares fakeCursorActive with UpdateControllerCursor, so whichever runs first in a frame
	/// toggles the object.
	/// </summary>
	private void UpdateFakeCursor(bool active)
	{
		if (fakeCursorActive != active)
		{
			if (debugFakeCursor)
			{
				fakeCursorDebugString += "UpdateFakeCursor(UseControllerCursor[" + UseControllerCursor + "] || applyNavSmoothing[" + applyNavSmoothing + "] || cursorSwipePanning[" + cursorSwipePanning + "]) = " + active + " (fake cursor" + (active ? " " : " not ") + "active)\n\n";
			}

			fakeCursor.SetActive(active);
			fakeCursorActive = active;
		}

		if (fakeCursorActive)
		{
			var pos = uiCamera.ScreenToWorldPoint(smoothedRefMousePosition);
			fakeCursor.transform.position = new Vector3(pos.x, pos.y, fakeCursor.transform.position.z);
		}
	}

	/// <summary>
	/// Forwards the HUD mode to the gamepad cursor controller; this class keeps no state for it.
	/// </summary>
	public void SetCursorMode(EHudMode cursorState)
	{
		gamepadCursorController.SetCursorMode(cursorState);
	}

	/// <summary>
	/// Hiding takes effect immediately and pauses Update's navigation and cursor work; unhiding
	/// only clears the flag, and DetectActiveControlScheme restores visibility on its next pass.
	/// </summary>
	public void LockAndHideCursor(bool lockedHidden)
	{
		if (lockedHidden)
		{
			Cursor.visible = false;
		}

		hideCursor = lockedHidden;
	}

	/// <summary>
	/// Moves the current anchor one step in navDirection, then, if no anchor resulted or a standard
	/// anchor became invalid, snaps to the nearest valid anchor with the highest priority. A zero
	/// direction skips the step but still runs the validity snap.
	/// </summary>
	private void UpdateControllerCursorUINavigation(Vector2 navDirection)
	{
		var searchNoAnchor = false;

		if (navDirection != Vector2.zero)
		{
			CControllerCursorAnchor bestFilteredAnchor = null;

			// Explicit neighbour links apply only to standard anchors and pure axis directions;
			// the second link is tried when the first is missing or invalid, and diagonals go
			// straight to the cone search.
			if (currentCursorAnchor != null && currentCursorAnchor.isStandard)
			{
				if (navDirection.y > 0 && navDirection.x == 0)
				{
					if (currentCursorAnchor.up != null && CursorAnchorValid(currentCursorAnchor.up))
					{
						bestFilteredAnchor = currentCursorAnchor.up;
					}
					else if (currentCursorAnchor.up2 != null && CursorAnchorValid(currentCursorAnchor.up2))
					{
						bestFilteredAnchor = currentCursorAnchor.up2;
					}
				}
				else if (navDirection.y < 0 && navDirection.x == 0)
				{
					if (currentCursorAnchor.down != null && CursorAnchorValid(currentCursorAnchor.down))
					{
						bestFilteredAnchor = currentCursorAnchor.down;
					}
					else if (currentCursorAnchor.down2 != null && CursorAnchorValid(currentCursorAnchor.down2))
					{
						bestFilteredAnchor = currentCursorAnchor.down2;
					}
				}
				else if (navDirection.x < 0 && navDirection.y == 0)
				{
					if (currentCursorAnchor.left != null && CursorAnchorValid(currentCursorAnchor.left))
					{
						bestFilteredAnchor = currentCursorAnchor.left;
					}
					else if (currentCursorAnchor.left2 != null && CursorAnchorValid(currentCursorAnchor.left2))
					{
						bestFilteredAnchor = currentCursorAnchor.left2;
					}
				}
				else if (navDirection.x > 0 && navDirection.y == 0)
				{
					if (currentCursorAnchor.right != null && CursorAnchorValid(currentCursorAnchor.right))
					{
						bestFilteredAnchor = currentCursorAnchor.right;
					}
					else if (currentCursorAnchor.right2 != null && CursorAnchorValid(currentCursorAnchor.right2))
					{
						bestFilteredAnchor = currentCursorAnchor.right2;
					}
				}
			}

			// Without a usable link, the nearest valid anchor within navDirScanAngle of the
			// direction, measured from refMousePosition on the UI camera, is chosen.
			if (bestFilteredAnchor == null)
			{
				var bestSqDist = Mathf.Infinity;

				foreach (var anchorCurrent in cursorAnchors)
				{
					if (!CursorAnchorValid(anchorCurrent))
					{
						continue;
					}

					if (currentCursorAnchor != null && anchorCurrent == currentCursorAnchor)
					{
						continue;
					}

					var screenPosition = uiCamera.WorldToScreenPoint(anchorCurrent.transform.position);
					var sweepVector = new Vector2(screenPosition.x - refMousePosition.x, screenPosition.y - refMousePosition.y);

					if (Vector2.Angle(navDirection, sweepVector) > navDirScanAngle)
					{
						continue;
					}

					var sqDist = sweepVector.sqrMagnitude;

					if (sqDist < bestSqDist)
					{
						bestFilteredAnchor = anchorCurrent;
						bestSqDist = sqDist;
					}
				}
			}

			// When nothing qualifies the cursor stays on its current anchor; only having no anchor
			// at all triggers the nearest-anchor snap.
			currentCursorAnchor = bestFilteredAnchor ?? currentCursorAnchor;
			searchNoAnchor = currentCursorAnchor == null;
		}

		// A standard anchor that turned invalid, for example because its screen closed, forces a
		// new anchor.
		bool needsNewAnchor = currentCursorAnchor != null && currentCursorAnchor.isStandard && !CursorAnchorValid(currentCursorAnchor);
		bool snapToNearest = needsNewAnchor || searchNoAnchor;

		if (snapToNearest)
		{
			// The invalid anchor is released only once the search has already run
			// navNewScreenAutoSnapFrames - 1 times; until then it remains the fallback when
			// nothing valid is found.
			if (needsNewAnchor && searchNearestCount >= navNewScreenAutoSnapFrames - 1)
			{
				currentCursorAnchor = null;
			}

			var bestSqDist = Mathf.Infinity;
			// Starting at 0 means anchors with negative priority are never chosen by this search.
			var bestPriority = 0;

			foreach (var anchorCurrent in cursorAnchors)
			{
				if (anchorCurrent.priority < bestPriority)
				{
					// ignore non-priority
					continue;
				}

				if (!CursorAnchorValid(anchorCurrent))
				{
					continue;
				}

				var screenPosition = currentCamera.WorldToScreenPoint(anchorCurrent.transform.position);
				var sqDist = (screenPosition - refMousePosition).sqrMagnitude;

				// A higher priority resets the best distance, so priority beats distance: an
				// anchor of priority 1 at 300 pixels wins over one of priority 0 at 10 pixels.
				if (anchorCurrent.priority > bestPriority)
				{
					bestSqDist = Mathf.Infinity;
					bestPriority = anchorCurrent.priority;
				}

				if (anchorCurrent.priority >= bestPriority && sqDist < bestSqDist)
				{
					currentCursorAnchor = anchorCurrent;
					bestSqDist = sqDist;
				}
			}

			searchNearestCount++;
		}
	}

	private bool CursorAnchorValid(CControllerCursorAnchor anchor, bool bubble = false, bool anyType = false)
	{
		if (lastValidityCheck != Time.frameCount)
		{
			cursorAnchorValidity.Clear();
			lastValidityCheck = Time.frameCount;
		}

		if (!cursorAnchorValidity.TryGetValue(anchor, out bool valid))
		{
			// Valid means active in the hierarchy, flagged valid, and of the requested kind: a
			// bubble if bonusObject is set, otherwise standard, unless anyType accepts both.
			valid = anchor.gameObject.activeInHierarchy && (anyType || (bubble == (anchor.bonusObject != null))) && anchor.isValid;
			cursorAnchorValidity[anchor] = valid;
		}

		return valid;
	}

	/// <summary>
	/// Size of the actionOrigins buffer; Steam reports at most this many origins per glyph query.
	/// </summary>
	const int STEAM_INPUT_MAX_ORIGINS = 8;
	/// <summary>
	/// Swipe scroll divisor; a swipe the height of a 1080-pixel screen yields 1.0 at sensitivity 1.
	/// </summary>
	const float BASE_SCROLL_DIVISOR = 1080f;
	/// <summary>
	/// UpdateScroll multiplies by this and by frame time, so 30 fps matches raw per-frame values.
	/// </summary>
	const float DELTA_FRAMERATE_SCALE = 30;

	/// <summary>
	/// Per-component Mathf.Approximately, used to decide that a glide has reached its target.
	/// </summary>
	private bool ApproximatelyEqual(Vector3 a, Vector3 b)
	{
		for (var i = 0; i < 3; i++)
		{
			if (!Mathf.Approximately(a[i], b[i]))
			{
				return false;
			}
		}

		return true;
	}

	/// <summary>
	/// Points the shared cursor, scroll and direction fields at the current set's actions and picks
	/// the projection camera. MainGame has no scroll actions, so its scroll reads are always zero;
	/// a set not listed here keeps the previous mapping.
	/// </summary>
	private void UpdateCrossSetActions()
	{
		// Every case assigns all nine actions plus the camera, so switching sets leaves no stale
		// mapping.
		switch (currentActionSet)
		{
		case ESteamControllerActionSet.MainGame:
			currentSwipeCursorAction = ESteamControllerAnalogAction.main_cursor_swipe;
			currentJoystickCursorAction = ESteamControllerAnalogAction.main_cursor_joystick;
			currentSwipeScrollAction = ESteamControllerAnalogAction.none;
			currentJoystickScrollAction = ESteamControllerAnalogAction.none;
			currentUpAction = ESteamControllerDigitalAction.main_pan_up;
			currentDownAction = ESteamControllerDigitalAction.main_pan_down;
			currentLeftAction = ESteamControllerDigitalAction.main_pan_left;
			currentRightAction = ESteamControllerDigitalAction.main_pan_right;
			currentSelectAction = ESteamControllerDigitalAction.main_select;
			currentCamera = bubbleCamera;
			break;
		case ESteamControllerActionSet.DiseaseScreen:
			currentSwipeCursorAction = ESteamControllerAnalogAction.disease_cursor_swipe;
			currentJoystickCursorAction = ESteamControllerAnalogAction.disease_cursor_joystick;
			currentSwipeScrollAction = ESteamControllerAnalogAction.disease_scroll_swipe;
			currentJoystickScrollAction = ESteamControllerAnalogAction.disease_scroll_joystick;
			currentUpAction = ESteamControllerDigitalAction.disease_up;
			currentDownAction = ESteamControllerDigitalAction.disease_down;
			currentLeftAction = ESteamControllerDigitalAction.disease_left;
			currentRightAction = ESteamControllerDigitalAction.disease_right;
			currentSelectAction = ESteamControllerDigitalAction.disease_select;
			currentCamera = uiCamera;
			break;
		case ESteamControllerActionSet.WorldScreen:
			currentSwipeCursorAction = ESteamControllerAnalogAction.world_cursor_swipe;
			currentJoystickCursorAction = ESteamControllerAnalogAction.world_cursor_joystick;
			currentSwipeScrollAction = ESteamControllerAnalogAction.world_scroll_swipe;
			currentJoystickScrollAction = ESteamControllerAnalogAction.world_scroll_joystick;
			currentUpAction = ESteamControllerDigitalAction.world_up;
			currentDownAction = ESteamControllerDigitalAction.world_down;
			currentLeftAction = ESteamControllerDigitalAction.world_left;
			currentRightAction = ESteamControllerDigitalAction.world_right;
			currentSelectAction = ESteamControllerDigitalAction.world_select;
			currentCamera = uiCamera;
			break;
		case ESteamControllerActionSet.Menu:
			currentSwipeCursorAction = ESteamControllerAnalogAction.menu_cursor_swipe;
			currentJoystickCursorAction = ESteamControllerAnalogAction.menu_cursor_joystick;
			currentSwipeScrollAction = ESteamControllerAnalogAction.menu_scroll_swipe;
			currentJoystickScrollAction = ESteamControllerAnalogAction.menu_scroll_joystick;
			currentUpAction = ESteamControllerDigitalAction.menu_up;
			currentDownAction = ESteamControllerDigitalAction.menu_down;
			currentLeftAction = ESteamControllerDigitalAction.menu_left;
			currentRightAction = ESteamControllerDigitalAction.menu_right;
			currentSelectAction = ESteamControllerDigitalAction.menu_select;
			currentCamera = uiCamera;
			break;
		}
	}

	/// <summary>
	/// Shuts down Steam Input; called from OnApplicationQuit.
	/// </summary>
	public void Terminate()
	{
		// clean up at app end
		SteamInput.Shutdown();
	}
}
