using UnityEngine;
using Accessibility;

/// <summary>
/// The pause menu's save page: the saved games as slots, oldest first, then a new save slot, which
/// is selected at first. Confirming, or clicking the selected slot again, saves the running game
/// into the selected slot (over the save there, if any) and goes back to the pause menu.
/// </summary>
public class CPauseSaveSubScreen : CLoadSaveSubScreen
{
	public UIButton buttonBack;

	public override void Initialise()
	{
		base.Initialise();
		if (buttonBack != null)
		{
			EventDelegate.Add(buttonBack.onClick, OnClickBack);
		}
	}

	public override void SetActive(bool b)
	{
		base.SetActive(b);
		// Told once the slots are shown, since accessibility reads them from the page.
		AccessibilityMgr.OnScreenSetActive(this, b);
	}

	protected override void RebuildList()
	{
		base.RebuildList();
		CMainLoadGameButton slot = CMainLoadGameButton.Create(buttonTemplate);
		if (slot == null || CGameManager.saves == null)
		{
			return;
		}
		if (buttonGrid != null)
		{
			slot.transform.parent = buttonGrid.transform;
			buttonGrid.Reposition();
		}
		slot.transform.localScale = Vector3.one;
		slot.gameObject.SetActive(true);
		slot.SetSave(null);
		slot.save = new ISaves.SaveMetaData { saveSlot = CGameManager.saves.GetFreeSlot() };
		buttons.Add(slot);
		SelectSave(slot);
	}

	public override void OnClickConfirm()
	{
		// Only while shown: a click may arrive twice, and the first one leaves the page.
		if (!isActive || selectedSave == null || !CUIManager.instance.pauseCanSave)
		{
			return;
		}
		if (CGameManager.saves.SaveGame(selectedSave.saveSlot))
		{
			OnClickBack();
		}
		else
		{
			Debug.LogError("The game could not be saved in slot " + selectedSave.saveSlot);
		}
	}

	public void OnClickBack()
	{
		if (isActive)
		{
			Back();
		}
	}
}
