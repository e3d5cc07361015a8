/*
 * A multiplayer HUD popup that switches its panel on or off along with the sub screen's active
 * state.
 */
using UnityEngine;

public class CHUDMPPopupSubScreen : CHUDPopupSubScreen
{
	public float fadeOffDelay = 5f;

	public float fadeOffDuration = 1.5f;

	public override void Initialise()
	{
		base.Initialise();
	}

	private void OnEnable()
	{
	}

	private void OnFadeOff()
	{
	}

	public override void SetActive(bool b)
	{
		((Behaviour)panel).enabled = b;
		base.SetActive(b);
	}
}
