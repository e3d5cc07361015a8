/*
 * Runs the game-setup step for building a custom disease: the player picks a base disease type
 * from a grid of buttons, then tunes its stats with sliders spread over tabs. SetupDiseaseXScreen
 * builds one button per active disease other than DISEASEX, and it relies on the focus groups that
 * Initialise creates, so Initialise must run first. Activating the screen calls ResetTypeAndStats,
 * which reloads the simulator, selects the first tab and the first disease, and shows the type
 * grid. The first toggle shows the type grid under diseaseFocus; each later toggle rebuilds the
 * sliders for a slice of the simulator's stats under sliderFocus.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CGSDiseaseXSubScreen : IGameSetupSubScreen
{
	public UIImageButton previousButton;

	public UIImageButton nextButton;

	public UIImageButton resetButton;

	public CGSDiseaseSelectButton diseaseSelectButtonPrefab;

	public DiseaseXSlider statSlider;

	public UITable diseaseTable;

	public UITable statsTable;

	public GameObject diseaseSpacer;

	public UILabel diseaseTypeText;

	public UILabel diseaseDescriptionText;

	public GameObject diseaseXTypeSelection;

	public GameObject diseaseXStatSelection;

	public GameObject detailDecoration;

	public UIToggle[] diseaseXToggles;

	private UIToggle currentDiseaseXToggle;

	private List<CGSDiseaseSelectButton> buttons = new List<CGSDiseaseSelectButton>();

	private List<DiseaseXSlider> sliders = new List<DiseaseXSlider>();

	private CGSScreen gameSetupScreen;

	private FocusGroup diseaseFocus;

	private FocusGroup sliderFocus;

	/// <summary>
	/// Read from CGameManager on every access, so the button list reflects whatever set is active
	/// when SetupDiseaseXScreen runs.
	/// </summary>
	public Disease.EDiseaseType[] allDiseases => CGameManager.ActiveDiseases_Cure;

	public override bool CheckScreenLocked()
	{
		// When the disease type is locked the flag is left untouched; otherwise usingDiseaseX is
		// cleared, which makes SetActive and ClickDisease do nothing until the flag is true again.
		if (CGameManager.game.SetupParameters.lockDiseaseType)
		{
			return true;
		}
		CGameManager.usingDiseaseX = false;
		return false;
	}

	public override void Initialise()
	{
		base.Initialise();
		diseaseFocus = new FocusGroup(EFocusGroupAxis.Vertical);
		sliderFocus = new FocusGroup(EFocusGroupAxis.Vertical);
		diseaseFocus.OnFocus += OnFocusDisease;
		// PreventGroupTransition keeps gamepad movement inside one group; switching between the
		// grid and the sliders happens only through the tabs, via ForceFocus.
		FocusGroupController = new FocusGroupController(EFocusGroupAxis.Horizontal, diseaseFocus, sliderFocus);
		FocusGroupController.PreventGroupTransition = true;
		FocusGroupController.OnNavigate += FocusNavigate;
		CActionManager.instance.AddListener("INPUT_WORLD", PressReset, resetButton.gameObject, 1);
		CActionManager.instance.AddListener("SC_INPUT_TAB_LEFT", TabLeft, base.gameObject, -1);
		CActionManager.instance.AddListener("SC_INPUT_TAB_RIGHT", TabRight, base.gameObject, -1);
		CActionManager.instance.AddListener("INPUT_CONTINUE", PressContinue, nextButton.gameObject, 11);
	}

	/// <summary>
	/// Left and Right are first forwarded to the focused widget if it handles gamepad input. In the
	/// disease group the buttons are then walked as a grid four wide, and true is returned to mark
	/// the move as handled.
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
		if (FocusGroupController.ActiveGroup == diseaseFocus)
		{
			int step = 0;
			if (dir == EFocusGroupDirection.Down)
			{
				// With 10 buttons and focus on 2, Down moves to 6; from 7 the check 7 < 6 fails,
				// so the step stays 0 and focus does not move.
				if (diseaseFocus.FocusedIndex < diseaseFocus.Widgets.Count - 4)
				{
					step = 4;
				}
			}
			else if (dir == EFocusGroupDirection.Up)
			{
				if (diseaseFocus.FocusedIndex >= 4)
				{
					step = -4;
				}
			}
			else if (dir == EFocusGroupDirection.Right)
			{
				step = 1;
			}
			else
			{
				// Any direction not matched above, in practice Left, steps back one.
				step = -1;
			}
			// C# % keeps the sign, so Left from 0 with 10 buttons gives -1 here, which the next
			// check turns into 9; Right from 9 wraps to 0.
			int newIndex = (diseaseFocus.FocusedIndex + step) % diseaseFocus.Widgets.Count;
			if (newIndex < 0)
			{
				newIndex += diseaseFocus.Widgets.Count;
			}
			diseaseFocus.FocusedIndex = newIndex;
			diseaseFocus.Refocus();
			return true;
		}
		return false;
	}

	private void PressContinue(CActionManager.ActionType actionType)
	{
		if (actionType == CActionManager.ActionType.Button_Press)
		{
			// RequireReceiver makes Unity log an error if nothing on the next button handles
			// OnClick.
			nextButton.SendMessage("OnClick", SendMessageOptions.RequireReceiver);
		}
	}

	private void TabRight(CActionManager.ActionType actionType)
	{
		if (actionType == CActionManager.ActionType.Button_Press)
		{
			ChangeTab(1);
		}
	}

	private void TabLeft(CActionManager.ActionType actionType)
	{
		if (actionType == CActionManager.ActionType.Button_Press)
		{
			ChangeTab(-1);
		}
	}

	/// <summary>
	/// An unmatched or null current toggle counts as index 0. With 4 toggles, moving right from 3
	/// wraps to 0. Clicking the toggle fires its onChange, which leads to SetActiveToggleSection.
	/// </summary>
	private void ChangeTab(int dir)
	{
		int newIndex = 0;
		int currentIndex = 0;
		for (int i = 0; i < diseaseXToggles.Length; i++)
		{
			if (currentDiseaseXToggle == diseaseXToggles[i])
			{
				currentIndex = i;
				break;
			}
		}
		newIndex = currentIndex + dir;
		if (newIndex >= diseaseXToggles.Length)
		{
			newIndex = 0;
		}
		if (newIndex < 0)
		{
			newIndex = diseaseXToggles.Length - 1;
		}
		diseaseXToggles[newIndex].SendMessage("OnClick", SendMessageOptions.RequireReceiver);
	}

	private void PressReset(CActionManager.ActionType actionType)
	{
		if (actionType == CActionManager.ActionType.Button_Press)
		{
			ResetOverlay();
		}
	}

	private void OnFocusDisease(UIWidgetContainer button)
	{
		// Moving gamepad focus onto a button selects that disease at once, with no separate
		// confirm press.
		OnClickDisease(button.GetComponent<CGSDiseaseSelectButton>());
	}

	public void SetupDiseaseXScreen(CGSScreen gameSetup)
	{
		gameSetupScreen = gameSetup;
		// EventDelegate.Set replaces the existing handlers, so calling this setup again does not
		// stack duplicate callbacks.
		EventDelegate.Set(previousButton.onClick, gameSetupScreen.OnClickPrevious);
		EventDelegate.Set(nextButton.onClick, gameSetupScreen.OnClickNext);
		EventDelegate.Set(resetButton.onClick, ResetOverlay);
		for (int i = 0; i < diseaseXToggles.Length; i++)
		{
			EventDelegate.Set(diseaseXToggles[i].onChange, SetActiveToggleSection);
		}
		for (int j = 0; j < buttons.Count; j++)
		{
			// Buttons from an earlier call are destroyed and the focus list is cleared, so the
			// grid is rebuilt from scratch each time.
			NGUITools.Destroy(buttons[j].gameObject);
		}
		buttons = new List<CGSDiseaseSelectButton>();
		diseaseFocus.Widgets.Clear();
		int buttonIndex = 0;
		for (int k = 0; k < allDiseases.Length; k++)
		{
			if (allDiseases[k] != Disease.EDiseaseType.DISEASEX)
			{
				GameObject buttonObject = NGUITools.AddChild(diseaseTable.gameObject, diseaseSelectButtonPrefab.gameObject);
				// A zero-padded prefix such as 000003 keeps the object names in creation order
				// when they are compared as strings.
				buttonObject.name = buttonIndex++.ToString("D6") + ".Disease Select button - " + allDiseases[k];
				CGSDiseaseSelectButton button = buttonObject.GetComponent<CGSDiseaseSelectButton>();
				button.SetDisease(allDiseases[k]);
				button.SetLocked(false);
				if (allDiseases[k] == Disease.EDiseaseType.EBOLA)
				{
					button.cursorAnchor.priority = 2;
				}
				buttons.Add(button);
				EventDelegate.Add(button.uiButton.onClick, ClickDisease);
				diseaseFocus.AddWidget(button.uiButton);
			}
		}
		diseaseTable.GetComponent<UITable>().Reposition();
	}

	public override void SetActive(bool b)
	{
		Accessibility.AccessibilityMgr.OnScreenSetActive(this, b);
		base.SetActive(b);
		// The reset runs only on activation and only while usingDiseaseX is set.
		if (b)
		{
			if (!CGameManager.usingDiseaseX)
			{
				Debug.Log("DiseaseX is disabled");
				return;
			}
			ResetTypeAndStats();
		}
	}

	private void ClickDisease()
	{
		if (!CGameManager.usingDiseaseX)
		{
			return;
		}
		CGSDiseaseSelectButton currentButton = null;
		// With no current UIButton, as when ResetTypeAndStats calls this directly, the first
		// button is used. This requires buttons to be non-empty.
		if (UIButton.current == null || !UIButton.current.GetComponent<CGSDiseaseSelectButton>())
		{
			currentButton = buttons[0].GetComponent<CGSDiseaseSelectButton>();
		}
		else
		{
			currentButton = UIButton.current.GetComponent<CGSDiseaseSelectButton>();
		}
		OnClickDisease(currentButton);
	}

	private void OnClickDisease(CGSDiseaseSelectButton currentButton)
	{
		if (CGameManager.game == null || CGameManager.game.diseaseSimulator == null)
		{
			return;
		}
		Disease.EDiseaseType diseaseType = currentButton.diseaseType;
		SetDiseaseXTypeGeometry(diseaseType);
		// Selection is exclusive: every button is cleared before the chosen one is marked.
		for (int i = 0; i < buttons.Count; i++)
		{
			buttons[i].SetSelected(false);
		}
		currentButton.SetSelected(true);
		string diseaseName = CGameManager.GetDiseaseName(currentButton.diseaseType);
		string descriptionKey = CGameManager.CureDiseaseDescriptions[diseaseType];
		diseaseDescriptionText.text = CLocalisationManager.GetText(diseaseName) + " : " + CLocalisationManager.GetText(descriptionKey);
		diseaseTypeText.text = CLocalisationManager.GetText(diseaseName);
		// The type is set before values are loaded from it, so sliders built afterwards start from
		// the chosen disease's stats.
		CGameManager.game.diseaseSimulator.SetSimulatorDiseaseType(diseaseType);
		CGameManager.game.diseaseSimulator.SetSimulatorValuesFromDisease();
	}

	public void SetDiseaseXTypeGeometry(Disease.EDiseaseType modeltype)
	{
		// Stopping earlier coroutines keeps two geometry transitions from running at once when the
		// player switches quickly. The transition is defined on the DiseaseSelection sub-screen
		// but runs on this component.
		StopAllCoroutines();
		CGSDiseaseSubScreen diseaseSubScreen = (CGSDiseaseSubScreen)gameSetupScreen.GetSubScreen("DiseaseSelection");
		StartCoroutine(diseaseSubScreen.TransitionGeometry(modeltype));
	}

	public void SetActiveToggleSection()
	{
		// A missing current toggle, or an event from a toggle turning off, falls back to the first
		// tab.
		if (UIToggle.current == null || !UIToggle.current.value)
		{
			currentDiseaseXToggle = diseaseXToggles[0];
		}
		else
		{
			currentDiseaseXToggle = UIToggle.current;
		}
		if (currentDiseaseXToggle == diseaseXToggles[0])
		{
			SwitchElementsActive(true);
			FocusGroupController.ForceFocus(diseaseFocus, reset: false);
			return;
		}
		SwitchElementsActive(false);
		// Toggle i, from 1 upward, maps straight to LoadDiseaseXTabStats(i).
		for (int i = 1; i < diseaseXToggles.Length; i++)
		{
			if (currentDiseaseXToggle == diseaseXToggles[i])
			{
				LoadDiseaseXTabStats(i);
				break;
			}
		}
		FocusGroupController.ForceFocus(sliderFocus, reset: false);
	}

	private void SwitchElementsActive(bool b)
	{
		diseaseXTypeSelection.SetActive(b);
		diseaseXStatSelection.SetActive(!b);
	}

	private void LoadDiseaseXTabStats(int index)
	{
		sliderFocus.Widgets.Clear();
		ClearDiseaseXTabStats();
		DiseaseSimulator diseaseSimulator = CGameManager.game.diseaseSimulator;
		int sliderIndex = 0;
		int firstStat = -1;
		int endStat = -1;
		// Tab 1 shows stats 0 to 2 and tab 2 shows 3 to 5; tab 3 shows 6 through the last stat, so
		// with 9 stats it shows 6, 7 and 8. Any other index logs an error and leaves the table
		// empty.
		switch (index)
		{
		case 1:
			firstStat = 0;
			endStat = 3;
			break;
		case 2:
			firstStat = 3;
			endStat = 6;
			break;
		case 3:
			firstStat = 6;
			endStat = diseaseSimulator.StatValues.Length;
			break;
		}
		if (firstStat == -1 || endStat == -1)
		{
			Debug.LogError("Stat Indexes didn't get set, tabs will not update.");
			return;
		}
		for (int i = firstStat; i < endStat; i++)
		{
			GameObject sliderObject = NGUITools.AddChild(statsTable.gameObject, statSlider.gameObject);
			string statName = diseaseSimulator.statStrings[i];
			string toolTipText = diseaseSimulator.statToolTips[i];
			sliderObject.name = sliderIndex++.ToString("D6") + ".Stats - " + statName;
			DiseaseXSlider slider = sliderObject.GetComponent<DiseaseXSlider>();
			// The absolute stat index i is passed, not the slider's position within the tab.
			slider.SetupSlider(statName, toolTipText, diseaseSimulator.StatValues[i], i);
			sliders.Add(slider);
			sliderFocus.AddWidget(slider);
		}
		statsTable.Reposition();
	}

	private void ClearDiseaseXTabStats()
	{
		// Only the slider objects are destroyed here; LoadDiseaseXTabStats clears sliderFocus
		// separately before calling this.
		for (int i = 0; i < sliders.Count; i++)
		{
			NGUITools.Destroy(sliders[i].gameObject);
		}
		sliders = new List<DiseaseXSlider>();
	}

	public void ResetTypeAndStats()
	{
		// Order matters: old sliders go first, the simulator is reloaded, tab 0 is forced on,
		// ClickDisease falls back to the first disease, and the type section is then shown.
		ClearDiseaseXTabStats();
		CGameManager.game.LoadDiseaseSimulator(loadConditionBasedVariables: true, setupStartingCountries: false);
		(currentDiseaseXToggle = diseaseXToggles[0]).value = true;
		ClickDisease();
		SetActiveToggleSection();
	}

	public void ResetOverlay()
	{
		CConfirmOverlay cureConfirmOverlay = CUIManager.instance.cureConfirmOverlay;
		// ResetTypeAndStats is passed as the overlay callback, so the reset waits for the player's
		// answer instead of running immediately.
		CUIManager.instance.LocalisedConfirmOverlay(cureConfirmOverlay, "Reset", "Do you want to reset Disease X?", "No", "Yes", null, ResetTypeAndStats);
	}
}
