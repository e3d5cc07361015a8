/*
 * A two-button message box. Callers set the title, text, button labels and callbacks. Pressing a
 * button runs its callback, if one is set, and then hides the "Message" sub-screen.
 */
using UnityEngine;

public class CMainBoxConfirm : CMainSubScreen 
{
	public UIButton buttonA;
	public UIButton buttonB;
	public UILabel buttonAText;
	public UILabel buttonBText;
	
	public UILabel msgTitle;
	public UILabel msgText;
	
	public delegate void ADelegate();
	public delegate void BDelegate();
	public delegate void TDelegate();
	
	public ADelegate ACallback;
	public BDelegate BCallback;
	public TDelegate TCallback;
	
	public override void Initialise()
	{
		base.Initialise();
	}
	
	void OnEnable()
	{
		// Handlers are bound again on every enable. EventDelegate.Set replaces the existing
		// listeners rather than adding to them.
		EventDelegate.Set(buttonA.onClick, APressed);
		EventDelegate.Set(buttonB.onClick, BPressed);

	}
	
	void APressed()
	{
		if (ACallback != null)
			ACallback();
		gameScreen.HideSubScreen("Message");

		
	}
	
	void BPressed()
	{
		if (BCallback != null)
			BCallback();
		gameScreen.HideSubScreen("Message");

	}
	
	public void SetText(string title, string text)
	{
		msgTitle.text = title;
		msgText.text = text;
	}
	
	public void SetButtonText(string aText, string bText)
	{
		// A null label hides that button, so passing only aText gives a one-button box.
		if (aText == null)
		{
			buttonA.gameObject.SetActive(false);
		}
		else
		{
			buttonAText.text = aText;
			buttonA.gameObject.SetActive(true);
		}

		if (bText == null)
		{
			buttonB.gameObject.SetActive(false);
		}
		else
		{
			buttonBText.text = bText;
			buttonB.gameObject.SetActive(true);
		}
	}
}
