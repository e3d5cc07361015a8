/// <summary>
/// A page of the main menu (and of the pause menu). Its back button goes back in history.
/// </summary>
public class CMainSubScreen : IGameSubScreen
{
	public UIButton buttonBack;

	public override void Initialise()
	{
		base.Initialise();
		if (buttonBack != null)
		{
			EventDelegate.Add(buttonBack.onClick, Back);
		}
	}

	public override void SetActive(bool b)
	{
		Accessibility.AccessibilityMgr.OnScreenSetActive(this, b);
		base.SetActive(b);
	}
}
