/*
 * Builds and drives the official scenario list screen. Each time the screen is activated,
 * SetActive may unlock scenarios, splits the official scenarios into unlocked and locked lists,
 * sorts them and creates one pooled button per scenario. It also fills the progress bar. Clicks,
 * focus changes and up/down input all end in SetCurrentScenario, which updates the shared
 * mpCurrentScenario detail panel. RunScenarioStartup or RunScenarioFromSTWMenu then loads the
 * chosen scenario through the ScenarioStart coroutine. Keyboard navigation treats the child tables
 * of scenarioParent as one flat list, counting rows in table order.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public class CMainOfficialSubScreen : CMainSubScreen
{
	public UIPanel listPanel;

	public UILabel textTypeTitle;
	public UILabel textTypeDescription;

	public UISprite spriteTypeImage;

	public UIButton scenarioContinue;
	public UIButton moreInfoButton;
	public UILabel moreInfoButtonText; // More info

	public UISlider progressBar;
	public UILabel progressLabel;

	public GameObject dividerObject;

	public UIScrollBar scenarioScroll;
	public ScenarioButton scenarioTemplate;
	public UITable scenarioParent;
	public UITable scenarioUnlockedTable;
	public UITable scenarioLockedTable;
	public UIDraggablePanel dragPanel;

	List<ScenarioInformation> mpScenariosLocked = new List<ScenarioInformation>();
	List<ScenarioInformation> mpScenariosUnlocked = new List<ScenarioInformation>();

	/// <summary>
	/// Buttons in creation order, unlocked first and then locked; filled by CreateButtons and
	/// emptied whenever the screen is shown or hidden.
	/// </summary>
	List<ScenarioButton> mpScenarios = new List<ScenarioButton>();
	ScenarioButton mpCurrentScenario;

	ScenarioInformation STWScenario;

	private UIScrollBar m_scrollBarForScenarioList;

	private static string SCENARIO_DIRECTORY = null;

    public CConfirmOverlay mpConfirm;

	private FocusGroup focusGroup;

	public override void Initialise()
	{
		base.Initialise();

		focusGroup = new FocusGroup(EFocusGroupAxis.Vertical);

		InitialiseScrollBarForScenarioList();

		EventDelegate.Set(scenarioContinue.onClick, RunScenarioStartup);
		EventDelegate.Set(moreInfoButton.onClick, MoreInfo);

		FocusGroupController = new FocusGroupController(EFocusGroupAxis.Horizontal, focusGroup);
		focusGroup.OnFocus += OnFocusLeftMenu;

        // Lets the world input action press the more-info button from anywhere on this screen.
        CActionManager.instance.AddListener("INPUT_WORLD", PressMoreInfo, gameObject, 1);
    }
    void PressMoreInfo(CActionManager.ActionType actionType)
    {
        // Only the DOWN phase acts, and only while the button is shown, so a hidden more-info
        // button ignores the input.
        if (actionType == CActionManager.ActionType.DOWN)
        {
            if (moreInfoButton.isActiveAndEnabled == true)
            {
                moreInfoButton.SendMessage("OnClick");
            }
        }
    }
    /// <summary>
    /// Called by the focus group when a button gains focus: it ticks that button's toggle, makes it
    /// the current scenario and scrolls the drag panel so it is visible.
    /// </summary>
    void OnFocusLeftMenu(UIWidgetContainer btn)
    {
		ScenarioButton scenarioButton = btn.GetComponent<ScenarioButton>();
		btn.GetComponent<UIToggle>().value = true;
		mpCurrentScenario = scenarioButton;
		SetCurrentScenario(scenarioButton.scenario);
		dragPanel.ScrollToShowElement(btn.transform);
	}

	public override void SetActive(bool b)
	{
        Accessibility.AccessibilityMgr.OnScreenSetActive(this, b);
		base.SetActive(b);

		if (b == true)
		{
			IPlayerInfo info = CNetworkManager.network.LocalPlayerInfo;

			int numberOfProgressSteps = 1;

			// progress bar tracks difficulty 0 stars, 1 stars, 2 stars 3 stars for all regular scenarios
			int currentProgress = 0;

			bool foundProgress = false; // if player has progress

			// Check if player is in the middle of the campaign and should unlock all scenarios
			foreach (string levelId in CGameManager.DefaultScenarios)
			{
				ScenarioInformation level6Information = CGameManager.GetOfficialScenario(levelId);

				if (level6Information != null)
				{
					if(info.GetScenarioStars(level6Information)[0] > 0)
					{
						foundProgress = true;

						CGameManager.UnlockAllScenariosForPlayer();
					}
				}
			}

			if(!foundProgress)
			{
				// Otherwise, if any non-default official scenario is already unlocked, everything
				// is unlocked and the search stops at that first match.
				foreach (ScenarioInformation info2 in CGameManager.OfficialScenarios) // if we have one unlocked.. Unlock our progress
				{
					if (!CGameManager.DefaultScenarios.Contains(info2.id) && info.HasUnlockedScenario(info2.id))
					{
						if (!CGameManager.DefaultScenarios.Contains(info2.id)) // default scenario list
						{
							CGameManager.UnlockAllScenariosForPlayer();

							break;
						}
					}
				}
			}

			// Clears the focus group and the button list before rebuilding, so buttons are not
			// duplicated on repeated activation.
			if (mpScenarios.Count > 0)
			{
				this.focusGroup.Widgets.Clear();
				foreach (ScenarioButton welderButton in mpScenarios)
				{
					UnityEngine.Object.Destroy(welderButton);
				}
				mpScenarios.Clear();
			}

			// calculate number of progress bar steps first
			int numberOfStepsCounter = 0;
			// Counts only scenarios whose id is non-null and is neither "cure" nor starts with
			// "cure_".
			foreach (ScenarioInformation scen in CGameManager.OfficialScenarios)
			{
				string cureId = scen.id;

				// skip cure bonus scenarios for progress bar calcuation
				if (cureId != null && !cureId.StartsWith("cure_") && (cureId != "cure"))
					++numberOfStepsCounter;
			}
			// Each counted scenario contributes 12 steps; for example 10 scenarios give 120 steps.
			numberOfProgressSteps = numberOfStepsCounter * 3 * 4; // 3 stars * 4 for a difficutly include 0 stars

			// prepare unlocked/locked lists
			mpScenariosUnlocked.Clear();
			mpScenariosLocked.Clear();

			foreach (ScenarioInformation scen in CGameManager.OfficialScenarios)
			{
				string idSubString = scen.id;

				// Ids of five or more characters are cut to their first five so they can be
				// compared with "cure_"; shorter ids are compared whole.
				if (idSubString.Length > 4)
				{
					idSubString = idSubString.Substring(0, 5);
				}

				// dont add cure bonus scenarios to the list
				if (idSubString != "cure_" && scen.id != "cure")
				{
					if (info.HasUnlockedScenario(scen.id) == true)
					{
						mpScenariosUnlocked.Add(scen);
					}
					else
					{
						mpScenariosLocked.Add(scen);
					}
				}
			}
			mpScenariosUnlocked.Sort(ScenarioSort);
			mpScenariosLocked.Sort(ScenarioSort);

			// get new button list index
			int lIndex = 0;

			// create newly
			currentProgress += CreateButtons(lIndex, mpScenariosUnlocked, null, false);
			// Only the unlocked buttons add to currentProgress; the return value for locked
			// buttons is discarded.
			CreateButtons(mpScenariosUnlocked.Count + 1, mpScenariosLocked, dividerObject, true);

			// The first button, which is the first unlocked one if any exist, becomes the initial
			// selection.
			if (mpScenarios.Count > 0)
			{
				mpScenarios[0].GetComponent<UIToggle>().value = true;
				mpCurrentScenario = mpScenarios[0];
				SetCurrentScenario(mpCurrentScenario.scenario);
			}

			// progress bar calculation
			// included 0 stars
			float progress = (float)currentProgress / (float)numberOfProgressSteps;

			progressBar.value = progress;
			progressLabel.text = ((int)(100.0f * progress)).ToString() + "%";

			StartCoroutine(SortTable());

			scenarioScroll.value = 0;
		}
		else
		{
			focusGroup.Widgets.Clear();
			// On hide, buttons go back to the ScenarioButton pool instead of being destroyed.
			foreach (ScenarioButton welderButton in mpScenarios)
			{
				ScenarioButton.Recycle(welderButton, false);
			}
			mpScenarios.Clear();
		}
	}

	/// <summary>
	/// Moves the selection one row up; at the top of the list nothing is clicked.
	/// </summary>
	void OnUpInput(CActionManager.ActionType type)
	{
		if (type != CActionManager.ActionType.DOWN)
		{
			return;
		}

		UIButton toSelectNext;
		UIToggle fakeToggleClick;
		// A false result means the index was clamped at the start of the list, so the selection
		// stays where it is.
		bool selectedUIWillChange = GetButtonAndToggleForSibling(-1, out toSelectNext, out fakeToggleClick);
		if (selectedUIWillChange)
		{
			// Simulate the click on the button and the onclick for main logic
			FakeClickOn(toSelectNext);
			// The button click runs OnScenarioClick and the toggle is set separately, so the
			// visual state matches the new selection.
			FakeClickOn(fakeToggleClick);

			FocusScrollbarOnSelected();
		}
	}

	void OnDownInput(CActionManager.ActionType type)
	{
		if (type != CActionManager.ActionType.DOWN)
		{
			return;
		}

		UIButton toSelectNext;
		UIToggle fakeToggleClick;
		bool selectedUIWillChange = GetButtonAndToggleForSibling( 1, out toSelectNext, out fakeToggleClick );
		if (selectedUIWillChange)
		{
			// Simulate the click on the button and the onclick for main logic
			FakeClickOn( toSelectNext );
			FakeClickOn( fakeToggleClick );

			FocusScrollbarOnSelected();
		}
	}

	/// <summary>
	/// Looks up the list scrollbar by GameObject name, including inactive children; the first match
	/// wins and the field stays null when none matches.
	/// </summary>
	private void InitialiseScrollBarForScenarioList()
	{
		bool includeInactiveChildren = true;
		UIScrollBar[] scrollBars = GetComponentsInChildren<UIScrollBar>(includeInactiveChildren);

		foreach (UIScrollBar scrollBar in scrollBars)
		{
			string scrollBarName = scrollBar.gameObject.name;
			if (scrollBarName == "ScrollBar_ScenarioList")
			{
				m_scrollBarForScenarioList = scrollBar;
				return;
			}
		}
	}

	/// <summary>
	/// Creates one button per scenario and returns the sum of the values returned by SetScenario,
	/// which SetActive uses as progress.
	/// </summary>
	int CreateButtons(int listPosition, List<ScenarioInformation> info, GameObject divider, bool isLocked)
	{
		int tempProgress = 0;

		// create buttons
		for (int i = 0; i < info.Count; i++)
		{
			int buttonIndex = listPosition + i;

			ScenarioInformation thisScenario = info[i];

			ScenarioButton btn = ScenarioButton.Create(this.scenarioTemplate, false);
			// Names start with a 1-based index, for example listPosition 0 and i 2 give
			// "3.Scenario ...".
			btn.name = (buttonIndex + 1) + ".Scenario " + thisScenario.scenName;

			IPlayerInfo info2 = CNetworkManager.network.LocalPlayerInfo;

			// set parent to later sort the tables
			if (info2.HasUnlockedScenario(info[i].id))
			{
				btn.transform.parent = this.scenarioUnlockedTable.transform;
			}
			else
			{
				btn.transform.parent = this.scenarioLockedTable.transform;
			}

			btn.transform.localScale = Vector3.one;
			btn.transform.localPosition = Vector3.zero;

			btn.gameObject.SetActive(true);

			EventDelegate.Set(btn.GetComponent<UIButton>().onClick, OnScenarioClick);

			// add progress for progress bar
			tempProgress += btn.SetScenario(thisScenario, thisScenario.scenName, isLocked);
			
			// Back
			CControllerCursorAnchor anchor = buttonBack.gameObject.GetComponentInChildren<CControllerCursorAnchor>();
			// Moving left from a list button lands on the back button's cursor anchor.
			if (btn.cursorAnchor != null)
			{
				btn.cursorAnchor.panel = listPanel;
				btn.cursorAnchor.left = anchor;
			}

			focusGroup.AddWidget(btn.GetComponent<UIButton>());
			mpScenarios.Add(btn);
		}

		return tempProgress;
	}

	/// <summary>
	/// Repositions the two child tables first; the parent table is flagged only after the end of
	/// the frame, once the child tables have had that frame to reposition.
	/// </summary>
	IEnumerator SortTable()
	{
		scenarioUnlockedTable.repositionNow = true;
		scenarioLockedTable.repositionNow = true;

		yield return new WaitForEndOfFrame();

		scenarioParent.repositionNow = true;
	}

	/// <summary>
	/// Sorts by created-date in descending order when both values parse as integers and differ. For
	/// example, 20 against 10 returns -10, so the larger value comes first. Otherwise the order
	/// falls back to comparing localised titles.
	/// </summary>
	int ScenarioSort(ScenarioInformation a, ScenarioInformation b)
	{
		int scenarioIDA, scenarioIDB;

		if( Int32.TryParse(a.scenCreatedDate, out scenarioIDA) && Int32.TryParse( b.scenCreatedDate, out scenarioIDB ) )
		{
			if( scenarioIDA != scenarioIDB )
			{
				return scenarioIDB - scenarioIDA;
			}
		}
		string scenAText = CLocalisationManager.GetText(a.scenTitle, CLocalisationManager.ETextType.EAllText);
		string scenBText = CLocalisationManager.GetText(b.scenTitle, CLocalisationManager.ETextType.EAllText);

		return scenAText.CompareTo(scenBText);
	}

	void OnScenarioClick()
	{
		IPlayerInfo info = CNetworkManager.network.LocalPlayerInfo;
		ScenarioButton sender = UIButton.current.GetComponent<ScenarioButton>();
		
		// Consoles do not get double click as a replacement style, and just need the launch
		bool consoleActiveControls = CSteamControllerManager.instance.controllerActive;

		// With a controller active, a single click launches the scenario. With a mouse, a second
		// click on the same button within 0.3 seconds launches it, and any other click only
		// selects.
		if (consoleActiveControls || (mpCurrentScenario == sender && Time.realtimeSinceStartup - clickTime < 0.3f))
		{
			SetCurrentScenario(mpCurrentScenario.scenario);
			RunScenarioStartup();
		}
		else
		{
			clickTime = Time.realtimeSinceStartup;
			mpCurrentScenario = sender;
			SetCurrentScenario(mpCurrentScenario.scenario);
		}

		// The continue button is shown only for unlocked scenarios.
		if(!info.HasUnlockedScenario(mpCurrentScenario.scenario.id) )
		{
			scenarioContinue.gameObject.SetActive( false );
		}
		else
		{
			scenarioContinue.gameObject.SetActive( true );
		}
	}

	/// <summary>
	/// Real time of the last selecting click, used for the double-click test.
	/// </summary>
	private float clickTime = 0;

	void SetCurrentScenario(ScenarioInformation scenario)
	{
		textTypeTitle.text = CLocalisationManager.GetText(scenario.scenTitle, CLocalisationManager.ETextType.EAllText);
		textTypeDescription.text = CLocalisationManager.GetText(scenario.scenDescription, CLocalisationManager.ETextType.EAllText);

		spriteTypeImage.spriteName = scenario.scenIcon;

		scenarioScroll.value = 0;

		// There is a new requirement to hide the "More information" button for some scenarios that have no additional information available
		moreInfoButton.gameObject.SetActive(!String.IsNullOrEmpty(scenario.scenLink) && (scenario.scenLink != "0"));

		// "More Information" is the default button text if the string not available
		string fallbackText = null;
		// Uses the scenario's own link title when it has a localised text, else the generic
		// more-information text.
		if (!CLocalisationManager.TryGetText(scenario.scenLinkTitle, out fallbackText)) {
			fallbackText = CLocalisationManager.GetText("FE_More_Information", CLocalisationManager.ETextType.EAllText);
		}
		moreInfoButtonText.text = fallbackText;
	}

	public void SetCurrentSTWScenario(ScenarioInformation scenario)
	{
		STWScenario = scenario;
	}

	/// <summary>
	/// Opens the current scenario's link through the analytics helper's OpenURL; it assumes a
	/// current scenario exists.
	/// </summary>
	public void MoreInfo()
	{
		string link = mpCurrentScenario.scenario.scenLink;

		if(!String.IsNullOrEmpty(link) && link != "0")
		{
			ElvotixAnalytics.OpenURL(link);
		}
	}

	void RunScenarioStartup()
	{
		// Does nothing when nothing is selected or the selection is locked; otherwise it saves the
		// UI breadcrumb before starting the load.
		if(mpCurrentScenario == null || mpCurrentScenario.IsLocked == true)
		{
			return;
		}
		CUIManager.instance.SaveBreadcrumbCurrent();
		StartCoroutine(ScenarioStart(mpCurrentScenario.scenario));
	}

	public void RunScenarioFromSTWMenu()
	{
		CUIManager.instance.SaveBreadcrumbCurrent();
		// The coroutine is hosted by the UI manager, so it does not depend on this screen's
		// GameObject being active.
		CUIManager.instance.StartCoroutine(ScenarioStart(STWScenario));
	}

	/// <summary>
	/// Waits one frame, then loads the scenario file, marks it official and creates a game with the
	/// bacteria disease type.
	/// </summary>
	IEnumerator ScenarioStart(ScenarioInformation si)
	{
		yield return null;
		CGameManager.gameType = IGame.GameType.Official;

		Scenario thisScenario = Scenario.LoadScenario(si.filePath, true, false, "");
		thisScenario.scenarioInformation = si;
		thisScenario.isOfficial = true;

		CGameManager.CreateGame(thisScenario, Disease.EDiseaseType.BACTERIA);
	}

	/// <summary>
	/// Finds the row `position` steps away from the current selection, falling back to the first
	/// button when none is selected. The index is clamped to the list, and the result is false
	/// whenever clamping was needed.
	/// </summary>
	private bool GetButtonAndToggleForSibling(int position, out UIButton button, out UIToggle toggle)
	{
		ScenarioButton selectedScenario = mpCurrentScenario;
		if (selectedScenario == null)
		{
			selectedScenario = mpScenarios[0];
		}

		string selectsName = selectedScenario.scenario.id;

		UIButton currentButton = TryGetComponentForScenarioNamed<UIButton>(selectsName);

		bool selectedRequestedUIWillChange = true;

		int currentIndex = TryGetIndexForScenario(currentButton.transform);
		int maxIndex = GetTotalScenarioCount() - 1;
		int requestedIndex = currentIndex + position;

		if (requestedIndex < 0)
		{
			requestedIndex = 0;
			selectedRequestedUIWillChange = false;
		}
		else if (requestedIndex > maxIndex)
		{
			requestedIndex = maxIndex;
			selectedRequestedUIWillChange = false;
		}

		Transform next = TryGetScenarioForIndex(requestedIndex);
		button = next.GetComponent<UIButton>();
		toggle = next.GetComponent<UIToggle>();
		return selectedRequestedUIWillChange;
	}

	/// <summary>
	/// Maps a flat index onto the child tables in order. For example, with 3 unlocked and 2 locked
	/// rows, index 4 gives children[1] of the second table. It returns null when the index is out
	/// of range.
	/// </summary>
	private Transform TryGetScenarioForIndex(int seekIndex)
	{
		Transform result = null;
		int totalChildCount = 0;

		foreach (Transform parentTable in scenarioParent.children)
		{
			List<Transform> children = parentTable.GetComponent<UITable>().children;
			if (seekIndex >= totalChildCount &&
				seekIndex < totalChildCount + children.Count)
			{
				result = children[seekIndex - totalChildCount];
				break;
			}
			totalChildCount += children.Count;
		}
		return result;
	}

	/// <summary>
	/// The inverse of TryGetScenarioForIndex, returning -1 when the transform is in no child table.
	/// </summary>
	private int TryGetIndexForScenario(Transform seekTransform)
	{
		int result = -1;
		int totalChildCount = 0;

		foreach (Transform parentTable in scenarioParent.children)
		{
			List<Transform> children = parentTable.GetComponent<UITable>().children;

			if (children.Contains(seekTransform))
			{
				result = children.IndexOf(seekTransform) + totalChildCount;
				break;
			}
			totalChildCount += children.Count;
		}
		return result;
	}

	private int GetTotalScenarioCount()
	{
		int retVal = 0;
		foreach (Transform parentTable in scenarioParent.children)
		{
			List<Transform> children = parentTable.GetComponent<UITable>().children;
			retVal += children.Count;
		}
		return retVal;
	}

	/// <summary>
	/// Sets UIButton.current while running the handlers, because OnScenarioClick reads the sender
	/// from it, and then clears it.
	/// </summary>
	void FakeClickOn(UIButton toSelectNext)
	{
		// Simulate the click on the button and the onclick for main logic
		UIButton.current = toSelectNext;
		EventDelegate.Execute(toSelectNext.onClick);
		UIButton.current = null;
	}

	void FakeClickOn(UIToggle toSelectNext)
	{
		toSelectNext.Set(true);
	}

	private void FocusScrollbarOnSelected()
	{
		bool includeChildren = true;
		// The template's height stands for one row, and the scrollable range is the whole table
		// height minus one row.
		float buttonHeight = NGUIMath.CalculateRelativeWidgetBounds(scenarioTemplate.transform, includeChildren).size.y;
		float parentHeight = NGUIMath.CalculateRelativeWidgetBounds(scenarioParent.transform, includeChildren).size.y - buttonHeight;
		string selectsName = mpCurrentScenario.scenario.id;
		UIButton currentButton = TryGetComponentForScenarioNamed<UIButton>(selectsName);
		float localTargetPosition = scenarioParent.transform.InverseTransformPoint(currentButton.transform.position).y;
		float smallHeightAdjustmentMagicConstant = 0.5F;
		// Takes the row centre's distance below the table origin as a share of that range. For
		// example, rows 40 high in a 440 table give a range of 400, and a row at -180 gives
		// -(-180+20)/400 = 0.4.
		float scrollPercentage = (1 * 1 / parentHeight) * -(localTargetPosition + buttonHeight * smallHeightAdjustmentMagicConstant);
		m_scrollBarForScenarioList.value = scrollPercentage;
	}

	private T TryGetComponentForScenarioNamed<T>(string name)
		where T : UnityEngine.Component
	{
		T result = null;
		// Scans every button without stopping, so the last match wins; the result is null if there
		// is no match.
		foreach (ScenarioButton button in mpScenarios)
		{
			if (button.scenario.id == name)
			{
				result = button.gameObject.GetComponent<T>();
			}
		}
		return result;
	}
}
