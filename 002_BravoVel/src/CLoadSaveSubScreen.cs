/*
 * Shows the saved games as buttons sorted by save date and tracks one selected save. A second
 * click on the selected save, or any confirm button, leads to ConfirmSelection, which subclasses
 * fill in. Activating the screen rebuilds the list and points the shared
 * CMainLoadGameButton.subScreen at this screen, so button clicks reach OnSelectGameButtonClicked.
 * Delete asks through a confirm overlay that matches the save's game type, then deletes the slot
 * and reactivates the screen to rebuild the list.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A list of saved games, newest last, with one selected. Clicking a selected save again counts
/// as a double click. Subclasses decide what confirming a save does.
/// </summary>
public class CLoadSaveSubScreen : IGameSubScreen
{
	[Header("Save buttons")]
	public CMainLoadGameButton buttonTemplate;
	public CMainLoadGameButton buttonTemplateCure;
	public CMainLoadGameButton buttonTemplateOutbreak;
	public UIGrid buttonGrid;

	[Header("Actions")]
	public UIButton loadGameButton;
	public UIButton loadGameButtonCure;
	public UIButton loadGameButtonOutbreak;
	public UIButton deleteGameButton;

	/// <summary>One button per save, in the order shown.</summary>
	protected List<CMainLoadGameButton> buttons = new List<CMainLoadGameButton>();

	/// <summary>
	/// Save of the last clicked button. It is null after each rebuild, so the first click on any
	/// button only selects it.
	/// </summary>
	protected ISaves.SaveMetaData selectedSave;

	public override void Initialise()
	{
		base.Initialise();
		// The static subScreen is shared by all buttons, so whichever screen set it last receives
		// their clicks; SetActive sets it again for that reason.
		CMainLoadGameButton.subScreen = this;
		foreach (UIButton button in new UIButton[] { loadGameButton, loadGameButtonCure, loadGameButtonOutbreak })
		{
			if (button != null)
			{
				// All three confirm buttons lead to the same OnClickConfirm, so a subclass that
				// overrides it handles each of them.
				EventDelegate.Add(button.onClick, OnClickConfirm);
			}
		}
	}

	public override void SetActive(bool b)
	{
		if (b)
		{
			CMainLoadGameButton.subScreen = this;
			// The rebuild comes before base.SetActive, so the list is already filled when the base
			// class activates the screen.
			RebuildList();
		}
		base.SetActive(b);
	}

	/// <summary>Makes one button per saved game, oldest first.</summary>
	protected virtual void RebuildList()
	{
		foreach (CMainLoadGameButton button in buttons)
		{
			CMainLoadGameButton.Recycle(button);
		}
		buttons.Clear();
		selectedSave = null;
		if (CGameManager.saves == null)
		{
			return;
		}
		List<ISaves.SaveMetaData> saves = CGameManager.saves.GetSavedGames();
		// Ascending by date, so the newest save gets the last button.
		saves.Sort((ISaves.SaveMetaData a, ISaves.SaveMetaData b) => a.date.CompareTo(b.date));
		foreach (ISaves.SaveMetaData save in saves)
		{
			// A Cure or Outbreak save uses its own template when one is assigned and falls back to
			// the general template otherwise; every other game type uses the general one.
			CMainLoadGameButton template = save.gameType == IGame.GameType.Cure ? (buttonTemplateCure ?? buttonTemplate)
				: (save.gameType == IGame.GameType.Outbreak ? (buttonTemplateOutbreak ?? buttonTemplate) : buttonTemplate);
			CMainLoadGameButton button = CMainLoadGameButton.Create(template);
			if (button == null)
			{
				// A failed Create skips that save, so the list can hold fewer buttons than there
				// are saves.
				continue;
			}
			if (buttonGrid != null)
			{
				button.transform.parent = buttonGrid.transform;
			}
			button.transform.localScale = Vector3.one;
			button.gameObject.SetActive(true);
			button.SetSave(save);
			buttons.Add(button);
		}
		if (buttonGrid != null)
		{
			buttonGrid.Reposition();
		}
	}

	/// <summary>The confirm overlay that fits the save's game type and the running game.</summary>
	protected CConfirmOverlay GetConfirmOverlay(IGame.GameType gameType)
	{
		CUIManager ui = CUIManager.instance;
		if (gameType == IGame.GameType.Cure || gameType == IGame.GameType.CureTutorial)
		{
			return ui.cureConfirmOverlay;
		}
		if (gameType == IGame.GameType.Outbreak)
		{
			return ui.redConfirmOverlayOutbreak;
		}
		// For other game types the overlay depends on whether a game is running: the standard
		// overlay while one exists, the red one otherwise.
		return CGameManager.game != null ? ui.standardConfirmOverlay : ui.redConfirmOverlay;
	}

	public void OnSelectGameButtonClicked(CMainLoadGameButton button)
	{
		if (button == null)
		{
			return;
		}
		// Compared by reference: a second click on the button of the selected save counts as a
		// double click and confirms.
		if (selectedSave != null && button.save == selectedSave)
		{
			OnDoubleClick();
			return;
		}
		SelectSave(button);
	}

	protected void SelectSave(CMainLoadGameButton button)
	{
		selectedSave = button.save;
		if (button.toggle != null)
		{
			button.toggle.value = true;
		}
	}

	/// <summary>Asks whether to delete the selected save, then deletes it.</summary>
	protected void OnClickDelete()
	{
		if (selectedSave == null)
		{
			return;
		}
		// The slot is copied now because the selection may change before the player answers.
		int slot = selectedSave.saveSlot;
		GetConfirmOverlay(selectedSave.gameType).ShowLocalised("FE_Delete_Save_Title", "FE_Delete_Save_Text", "No", "Yes", null, delegate
		{
			CGameManager.saves.DeleteGame(slot);
			// Reactivating rebuilds the list from the remaining saves, which also clears the
			// selection.
			SetActive(true);
		});
	}

	public virtual void OnClickConfirm()
	{
		ConfirmSelection();
	}

	/// <summary>
	/// Empty here; subclasses define what confirming the selection does.
	/// </summary>
	public virtual void ConfirmSelection()
	{
	}

	public virtual void OnDoubleClick()
	{
		OnClickConfirm();
	}
}
