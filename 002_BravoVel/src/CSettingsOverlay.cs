/*
 * Shows a message overlay with up to two buttons and a countdown label. Each button can fire from
 * a UI click or from a key-down action event; either way the overlay is hidden and then that
 * button's callback runs. Update lowers the remaining time every frame and rewrites the countdown
 * text. When the time reaches zero, it hides the overlay and runs TCallback. Callers set the
 * texts, the buttons and the wait time through the public setters.
 */
using UnityEngine;

public class CSettingsOverlay : CGameOverlay
{


	public delegate 	void 							ADelegate				();
	public delegate 	void 							BDelegate				();
	public delegate 	void 							TDelegate				();

	public UIButton 		buttonA						= null;
	public UIButton 		buttonB						= null;

	public UILabel 			buttonAText					= null;
	public UILabel 			buttonBText					= null;

	public UILabel 			msgTitle					= null;
	public UILabel 			msgText						= null;
	public UILabel 			msgCountdown				= null;

	public ADelegate 		ACallback					= null;
	public BDelegate 		BCallback					= null;
	public TDelegate 		TCallback					= null;


	/// <summary>
	/// Seconds left before the timeout path runs. It starts at 5 unless ResetCountdown sets another
	/// value.
	/// </summary>
	float 		mfCurrent				= 5.0f;
	
	public override void Initialise()
	{
		base.Initialise();
		
		// Buttons left unassigned get neither a click handler nor an action listener. Both
		// listeners are registered with the same value 10.
		if(buttonA != null)
		{
			EventDelegate.Set(buttonA.onClick, APressed_Unity);		
			CActionManager.instance.AddListener("INPUT_CONTINUE", APressed_Actions, gameObject, 10);
		}

		if(buttonB != null)
		{
			EventDelegate.Set(buttonB.onClick, BPressed_Unity);	
			CActionManager.instance.AddListener("INPUT_EXIT", BPressed_Actions, gameObject, 10);
		}
	}

	void APressed_Actions(CActionManager.ActionType type)
	{
		// Only the key-down action triggers the button, so one press does not fire it more than
		// once.
		if(type == CActionManager.ActionType.EDown)
		{
			APressed();
		}
	}
	
	void APressed_Unity()
	{
		APressed();
	}

	void APressed()
	{
		// The overlay is hidden before the callback runs, so a callback that opens another overlay
		// does so after this one is gone.
		CUIManager.instance.HideOverlay(this);

		if(ACallback != null)
		{
			ACallback();
		}
	}

	void BPressed_Actions(CActionManager.ActionType type)
	{
		if(type == CActionManager.ActionType.EDown)
		{
			BPressed();
		}
	}
	
	void BPressed_Unity()
	{
		BPressed();
	}

	void BPressed()
	{
		CUIManager.instance.HideOverlay(this);

		if(BCallback != null)
		{
			BCallback();
		}
	}

	public void SetText(string title, string text)
	{
		msgTitle.text = title;
		msgText.text = text;
	}

	public void SetButtonText(string aText, string bText)
	{
		// A null label hides that button's object, so SetButtonText("OK", null) leaves only button
		// A visible.
		if(aText != null)
		{
			buttonAText.text = aText;
			buttonA.gameObject.SetActive(true);
		}
		else
		{
			buttonA.gameObject.SetActive(false);
		}

		if(bText != null)
		{
			buttonBText.text = bText;
			buttonB.gameObject.SetActive(true);
		}
		else
		{
			buttonB.gameObject.SetActive(false);
		}
	}

	public void ResetCountdown(float waitTime)
	{
		mfCurrent = waitTime;
	}

	private void Update()
	{

		mfCurrent -= Time.deltaTime;

		string sMsg =  CLocalisationManager.GetText("FE_Options_Screen_Resolution_Timer", CLocalisationManager.ETextType.EAllText, null);	
		// The remaining time is rounded for display, so 2.6 seconds left shows as "3" in place of
		// "%s".
		msgCountdown.text = sMsg.Replace("%s", Mathf.RoundToInt(mfCurrent).ToString());

		// The timeout hides the overlay just as a button press does, then runs TCallback, not A or
		// B.
		if(mfCurrent <= 0.0f)
		{
			CUIManager.instance.HideOverlay(this);

			if(TCallback != null)
			{
				TCallback();
			}
		}
	}
}
