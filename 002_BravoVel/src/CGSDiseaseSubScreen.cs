using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The setup step that picks the disease type: one card per active type, the locked ones marked.
/// A locked type can be looked at but not played. The pick is remembered for the next setup.
/// </summary>
public class CGSDiseaseSubScreen : IGameSetupSubScreen
{
	public CGSDiseaseSelectButton buttonTemplate;
	public UIGrid buttonGrid;

	/// <summary>True on the cure mode's setup, which lists the cure diseases.</summary>
	public bool isCureScreen;

	/// <summary>Seconds the disease model takes to change into another one.</summary>
	public float geometryTransitionTime = 0.5f;

	public List<CGSDiseaseSelectButton> buttons = new List<CGSDiseaseSelectButton>();

	/// <summary>The type picked.</summary>
	public Disease.EDiseaseType selectedType;

	private CGSScreen gameSetupScreen;

	public Disease.EDiseaseType[] allDiseases
	{
		get { return isCureScreen ? CGameManager.ActiveDiseases_Cure : CGameManager.ActiveDiseases; }
	}

	public override void Initialise()
	{
		base.Initialise();
		gameSetupScreen = gameScreen as CGSScreen;
		if (buttonTemplate == null || buttonGrid == null)
		{
			return;
		}
		int count = 0;
		foreach (Disease.EDiseaseType type in allDiseases)
		{
			GameObject card = NGUITools.AddChild(buttonGrid.gameObject, buttonTemplate.gameObject);
			// The padded number keeps the cards in this order when the grid sorts them by name.
			card.name = (count++).ToString("D6") + ".Disease Select button - " + type;
			CGSDiseaseSelectButton button = card.GetComponent<CGSDiseaseSelectButton>();
			button.isCure = isCureScreen;
			button.SetDisease(type);
			EventDelegate.Add(button.uiButton.onClick, ClickDisease);
			buttons.Add(button);
		}
		buttonGrid.Reposition();
	}

	/// <summary>Locked when the game fixes the disease (a scenario, a speed run, or the tutorial's own disease).</summary>
	public override bool CheckScreenLocked()
	{
		StandardGame standardGame = CGameManager.game as StandardGame;
		bool tutorial = standardGame != null && (standardGame.DiseaseType == Disease.EDiseaseType.TUTORIAL || standardGame.DiseaseType == Disease.EDiseaseType.CURETUTORIAL);
		// A speed run plays the disease chosen on its own page.
		if ((CGameManager.game != null && CGameManager.game.SetupParameters.lockDiseaseType) || tutorial || CGameManager.gameType == IGame.GameType.SpeedRun)
		{
			if (gameSetupScreen != null)
			{
				selectedType = gameSetupScreen.DiseaseType;
			}
			return true;
		}
		return false;
	}

	public override void SetActive(bool b)
	{
		Accessibility.AccessibilityMgr.OnScreenSetActive(this, b);
		base.SetActive(b);
		if (!b)
		{
			return;
		}
		List<Disease.EDiseaseType> unlocked = gameSetupScreen != null ? gameSetupScreen.DiseaseTypesUnlocked : new List<Disease.EDiseaseType>();
		foreach (CGSDiseaseSelectButton button in buttons)
		{
			button.SetLocked(!unlocked.Contains(button.diseaseType));
		}
		string last = PlayerPrefs.GetString(isCureScreen ? "CGSDiseaseCure-last" : "CGSDisease-last", "");
		Disease.EDiseaseType type;
		if (!System.Enum.TryParse(last, out type) || GetButton(type) == null)
		{
			type = buttons.Count > 0 ? buttons[0].diseaseType : selectedType;
		}
		SetDiseaseType(type, true);
	}

	public CGSDiseaseSelectButton GetButton(Disease.EDiseaseType type)
	{
		return buttons.Find((CGSDiseaseSelectButton b) => b.diseaseType == type);
	}

	private void ClickDisease()
	{
		CGSDiseaseSelectButton button = UIButton.current != null ? UIButton.current.GetComponent<CGSDiseaseSelectButton>() : null;
		if (button != null)
		{
			SelectDisease(button, false, false);
		}
	}

	/// <summary>
	/// Picks the card's type. silent skips the click sound; instant swaps the disease model
	/// without its transition. A locked type is shown but stops the setup going on.
	/// </summary>
	public void SelectDisease(CGSDiseaseSelectButton button, bool silent, bool instant)
	{
		if (button == null)
		{
			return;
		}
		selectedType = button.diseaseType;
		foreach (CGSDiseaseSelectButton other in buttons)
		{
			other.SetSelected(other == button);
		}
		if (isCureScreen)
		{
			CGameManager.usingDiseaseX = selectedType == Disease.EDiseaseType.DISEASEX;
		}
		if (gameSetupScreen != null)
		{
			gameSetupScreen.DiseaseType = selectedType;
			gameSetupScreen.SetCanContinue(!button.locked);
		}
		if (!button.locked)
		{
			PlayerPrefs.SetString(isCureScreen ? "CGSDiseaseCure-last" : "CGSDisease-last", selectedType.ToString());
		}
		if (!silent && CSoundManager.instance != null)
		{
			CSoundManager.instance.PlaySFX("buttonclick");
		}
		StopAllCoroutines();
		if (instant || !gameObject.activeInHierarchy)
		{
			SetGeometry(selectedType);
		}
		else
		{
			StartCoroutine(TransitionGeometry(selectedType));
		}
		Accessibility.AccessibilityMgr.OnDiseaseSelected(this, button);
	}

	/// <summary>Picks the type by its card, or directly when it has none.</summary>
	public void SetDiseaseType(Disease.EDiseaseType type, bool instant)
	{
		CGSDiseaseSelectButton button = GetButton(type);
		if (button != null)
		{
			SelectDisease(button, true, instant);
			return;
		}
		selectedType = type;
		if (gameSetupScreen != null)
		{
			gameSetupScreen.DiseaseType = type;
		}
		SetGeometry(type);
	}

	/// <summary>A locked type cannot be played.</summary>
	public override bool ChooseOption()
	{
		CGSDiseaseSelectButton button = GetButton(selectedType);
		if (button != null && button.locked)
		{
			return false;
		}
		return base.ChooseOption();
	}

	/// <summary>The disease model changes into the type's after the transition time.</summary>
	public IEnumerator TransitionGeometry(Disease.EDiseaseType type)
	{
		yield return new WaitForSeconds(geometryTransitionTime);
		SetGeometry(type);
	}

	private static void SetGeometry(Disease.EDiseaseType type)
	{
		if (CInterfaceManager.instance != null)
		{
			CInterfaceManager.instance.SetDiseaseGeometry(type);
		}
	}
}
