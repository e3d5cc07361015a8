/*
 * A two-button message box with a countdown. Update lowers the remaining time every frame and
 * shows it, rounded, in the localised timer text. Once the time reaches zero and a timeout
 * callback exists, that callback runs and the "Message" sub-screen is hidden.
 */
using UnityEngine;

public class CMainBoxSettings : CMainSubScreen 
{
	public UIButton buttonA;
	public UIButton buttonB;
	public UILabel buttonAText;
	public UILabel buttonBText;
	
	public UILabel msgTitle;
	public UILabel msgText;

	public UILabel msgCountdown;
	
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
		buttonAText.text = aText;
		buttonBText.text = bText;
	}

	/// <summary>
	/// Call this before showing the box. Otherwise the countdown starts from whatever time is left
	/// over, or from the initial 5 seconds.
	/// </summary>
	public void ResetCountdown(float waitTime)
	{
		mfCurrent = waitTime;
	}

	void Update()
	{
		mfCurrent -= Time.deltaTime;
		string str = CLocalisationManager.GetText("FE_Options_Screen_Resolution_Timer");
		// Rounds the remaining time for display, for example 2.6 seconds left shows as 3.
		msgCountdown.text = str.Replace("%s", Mathf.RoundToInt(mfCurrent).ToString());
		if (mfCurrent <= 0 && TCallback != null)
		{
			TCallback();
			gameScreen.HideSubScreen("Message");
		}
	}

	private float mfCurrent = 5;
}
