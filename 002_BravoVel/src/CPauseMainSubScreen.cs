/// <summary>
/// The single player pause menu: save (where the pause screen allows it), load, restart the same
/// setup, or quit to the main menu; Back returns to the game. Restart and quit leave the game, so
/// they are confirmed first.
/// </summary>
public class CPauseMainSubScreen : CMainSubScreen
{
	public UIButton buttonSave;
	public UIButton buttonLoad;
	public UIButton buttonRestart;
	public UIButton buttonQuit;

	public string saveSubScreenName = "Pause_Sub_Save";
	public string loadSubScreenName = "Pause_Sub_Load";

	public override void Initialise()
	{
		base.Initialise();
		EventDelegate.Add(buttonSave.onClick, Save);
		EventDelegate.Add(buttonLoad.onClick, Load);
		EventDelegate.Add(buttonRestart.onClick, Restart);
		EventDelegate.Add(buttonQuit.onClick, Quit);

		FocusGroup group = new FocusGroup(EFocusGroupAxis.Vertical, new UIWidgetContainer[] { buttonSave, buttonLoad, buttonRestart, buttonQuit, buttonBack });
		FocusGroupController = new FocusGroupController(EFocusGroupAxis.Horizontal, new FocusGroup[] { group });
	}

	public override void SetActive(bool b)
	{
		// Set before the base tells accessibility, which reads the buttons' state.
		if (b)
		{
			buttonSave.isEnabled = CUIManager.instance.pauseCanSave;
			buttonLoad.isEnabled = CGameManager.saves != null && CGameManager.saves.GetSavedGames().Count > 0;
		}
		base.SetActive(b);
	}

	private void Save()
	{
		if (!CUIManager.instance.pauseCanSave)
		{
			return;
		}
		OpenPage(saveSubScreenName);
	}

	private void Load()
	{
		OpenPage(loadSubScreenName);
	}

	private void OpenPage(string name)
	{
		// A page already shown is not opened again (and remembered twice) by a repeated click.
		IGameSubScreen page = gameScreen.GetSubScreen(name);
		if (page != null && !page.isActive)
		{
			CUIManager.instance.SaveBreadcrumbCurrent();
			CUIManager.instance.SetSubScreen(page);
		}
	}

	private void Restart()
	{
		Confirm(CGameManager.RestartGame);
	}

	private void Quit()
	{
		Confirm(CGameManager.QuitToMainMenu);
	}

	private void Confirm(CConfirmOverlay.PressDelegate onYes)
	{
		CUIManager.instance.standardConfirmOverlay.ShowLocalised("IG_Confirm_Exit_Title", "IG_Confirm_Exit_Text", "No", "Yes", null, delegate
		{
			// A repeated Yes finds the game already left, and this page with it.
			if (isActive)
			{
				onYes();
			}
		});
	}
}
