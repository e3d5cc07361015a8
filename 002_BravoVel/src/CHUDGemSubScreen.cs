/*
 * Runs the multiplayer gem ability bar: one GemButton per gem ability, a current selection, and
 * placement of the chosen gem. AddGem clones the template and registers the button in gemButtons,
 * gemMap and the help sub screen. A click passes through ClickAbility to StartAbility, which puts
 * the HUD into PlaceGem mode; UseAbility then creates the gem at a position and returns the HUD to
 * default. ShowHelp pauses the game and opens the help screen, and CloseHelp, set as its onClose,
 * unpauses. Setup calls Cleanup, which destroys every button.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CHUDGemSubScreen : IGameSubScreen
{
	public UILabel title;

	public GemButton abilityTemplate;

	public UITable gemParent;

	public UIButton gemHelp;

	public Animator gemAnimator;

	public CHUDGemsHelpSubScreen gemHelpSubScreen;

	private List<GemButton> gemButtons = new List<GemButton>();

	/// <summary>
	/// Keyed by gem type so each type gets one button; gemButtons keeps the order in which buttons
	/// were added, for naming and cleanup.
	/// </summary>
	private Dictionary<string, GemButton> gemMap = new Dictionary<string, GemButton>();

	/// <summary>
	/// The first reveal after a cleanup plays "Show"; later reveals play "ForceShow".
	/// </summary>
	private bool mbHasAnimated;

	private GemButton currentGem;

	public override void Initialise()
	{
		base.Initialise();
		EventDelegate.Set(gemHelp.onClick, ShowHelp);
	}

	public override void Setup()
	{
		base.Setup();
		Cleanup();
	}

	public override void SetActive(bool b)
	{
		Accessibility.AccessibilityMgr.OnScreenSetActive(this, b);
		_ = CGameManager.IsMultiplayerGame;
		base.SetActive(false);
	}

	private IEnumerator CheckAbilities()
	{
		// Waits one frame before laying out the table and triggering the animation.
		yield return null;
		if (gemButtons.Count > 0)
		{
			gemParent.Reposition();
			if (!mbHasAnimated)
			{
				mbHasAnimated = true;
				gemAnimator.SetTrigger("Show");
			}
			else
			{
				gemAnimator.SetTrigger("ForceShow");
			}
		}
	}

	private void PopulateGemList()
	{
		// The game must be a MultiplayerGame; otherwise the as-cast yields null and the loop
		// throws a NullReferenceException.
		foreach (KeyValuePair<string, GemAbility> gemAbility in (CGameManager.game as MultiplayerGame).gemAbilities)
		{
			AddGem(gemAbility.Key, gemAbility.Value);
		}
	}

	public void AddGem(string type, GemAbility ability)
	{
		// A type already in gemMap is ignored, so repeated calls add no second button.
		if (!gemMap.ContainsKey(type))
		{
			GemButton gemButton = NGUITools.AddChild(gemParent.gameObject, abilityTemplate.gameObject).GetComponent<GemButton>();
			gemButtons.Add(gemButton);
			gemMap.Add(type, gemButton);
			gemHelpSubScreen.AddGem(ability);
			// Buttons are named from the count after adding: the first is "1.Gem", the second
			// "2.Gem".
			string buttonNumber = gemButtons.Count.ToString();
			gemButton.name = buttonNumber + ".Gem";
			gemButton.SetAbility(type, ability, 0f, "");
			EventDelegate.Set(gemButton.button.onClick, ClickAbility);
			// StartCoroutine needs an active GameObject, so layout and animation run only while
			// the bar is shown.
			if (gameObject.activeSelf)
			{
				StartCoroutine(CheckAbilities());
			}
		}
	}

	private void ClickAbility()
	{
		if (UIButton.current != null)
		{
			GemButton gemButton = UIButton.current.GetComponent<GemButton>();
			StartAbility(gemButton);
		}
	}

	public void StartAbility(GemButton button)
	{
		Accessibility.AccessibilityMgr.OnAbilityStarted(this, button);
		CHUDScreen hudScreen = (CHUDScreen)gameScreen;
		// Clicking the gem that is already selected cancels placement by returning the HUD to
		// default.
		if (currentGem != null && currentGem.gemType == button.gemType)
		{
			hudScreen.Default();
			return;
		}
		hudScreen.HudInterfaceMode = EHudMode.PlaceGem;
		currentGem = button;
		button.highlight.SetActive(true);
	}

	public void UseAbility(Vector3 position)
	{
		Accessibility.AccessibilityMgr.OnGemUsed(this);
		// Needs a gem selected through StartAbility; the target country comes from the selected
		// country view.
		string gemType = currentGem.gemType;
		Disease localPlayerDisease = CInterfaceManager.instance.localPlayerDisease;
		Country country = CInterfaceManager.instance.SelectedCountryView.GetCountry();
		MultiplayerGame multiplayerGame = (MultiplayerGame)CGameManager.game;
		multiplayerGame.CreateGem(multiplayerGame.gemAbilities[gemType], localPlayerDisease, country, position);
		((CHUDScreen)gameScreen).Default();
	}

	public void AbilityExit()
	{
		for (int i = 0; i < gemButtons.Count; i++)
		{
			gemButtons[i].highlight.SetActive(false);
		}
		// Clears every highlight and the selection; UseAbility and GetGemCost need a selection
		// again after this.
		currentGem = null;
	}

	public void ShowHelp()
	{
		((CHUDScreen)gameScreen).ClosePopup();
		// The pause set here is undone by CloseHelp, which the help screen calls when it closes.
		CGameManager.pausePopup = true;
		CGameManager.SetPaused(true, false);
		gemHelpSubScreen.onClose = CloseHelp;
		gameScreen.SetActiveSubScreen(gemHelpSubScreen);
	}

	public void CloseHelp()
	{
		CGameManager.pausePopup = false;
		CGameManager.SetPaused(false, false);
	}

	public void Cleanup()
	{
		// Destroys from the front until the list is empty, then clears the map so AddGem can
		// recreate any type.
		while (gemButtons.Count > 0)
		{
			Object.Destroy(gemButtons[0].gameObject);
			gemButtons.RemoveAt(0);
		}
		gemMap.Clear();
		mbHasAnimated = false;
	}

	public int GetGemCost()
	{
		return currentGem.Cost;
	}
}
