/*
 * A confirm dialog with an optional accept checkbox whose value is stored through COptionsManager.
 * Its button overrides call the callbacks without hiding the overlay and ignore the block flags,
 * so callers must close it themselves.
 */
using UnityEngine;

public class CConfirmLocalisationOverlay : CConfirmOverlay
{
	public override void Initialise()
	{
		base.Initialise();
		// Adds rather than replaces, so each call to Initialise attaches another handler.
		EventDelegate.Add(this.acceptToggle.onChange, new EventDelegate.Callback(this.ToggleAccept));
	}

	private void ToggleAccept()
	{
		COptionsManager.instance.SetLocalisationAccepted(UIToggle.current.value);
	}

	protected override void APressed()
	{
		if (this.ACallback != null)
		{
			this.ACallback();
		}
	}

	protected override void BPressed()
	{
		if (this.BCallback != null)
		{
			this.BCallback();
		}
	}

	/// <summary>
	/// A null or empty toggle text hides both the checkbox and its label. The texts are used
	/// exactly as given, without localisation, and a null button text hides that button.
	/// </summary>
	public void Show(string title, string body, string buttonA = null, string buttonB = null, string toggle = null, CConfirmOverlay.PressDelegate pressA = null, CConfirmOverlay.PressDelegate pressB = null, CConfirmOverlay.PressDelegate update = null)
	{
		if (string.IsNullOrEmpty(toggle))
		{
			this.acceptToggle.gameObject.SetActive(false);
			this.acceptLabel.gameObject.SetActive(false);
		}
		else
		{
			this.acceptToggle.gameObject.SetActive(true);
			this.acceptLabel.gameObject.SetActive(true);
			this.acceptLabel.text = toggle;
		}
		base.Title = title;
		base.Body = body;
		base.ButtonTextA = ((buttonA == null) ? null : buttonA);
		base.ButtonTextB = ((buttonB == null) ? null : buttonB);
		this.UpdateCallback = update;
		this.ACallback = pressA;
		this.BCallback = pressB;
		CUIManager.instance.ShowOverlay(this, -1f);
	}

	public UIToggle acceptToggle;

	public UILabel acceptLabel;
}
