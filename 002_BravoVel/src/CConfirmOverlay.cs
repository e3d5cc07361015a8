/*
 * A modal dialog with up to two buttons. Initialise connects clicks and CActionManager input
 * actions to the press handlers. Show or Setup calls then fill in the texts, callbacks and flags
 * before the overlay is shown. A press normally hides the overlay first and then runs the matching
 * callback. Subclasses can override the parameterless press methods to change that behaviour.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CConfirmOverlay : CGameOverlay
{
	/// <summary>
	/// Without a title label, reads return "N/A" and writes are dropped.
	/// </summary>
	public string Title
	{
		get
		{
			if (this.msgTitle != null)
			{
				return this.msgTitle.text;
			}
			return "N/A";
		}
		set
		{
			if (this.msgTitle != null)
			{
				this.msgTitle.text = value;
			}
		}
	}

	public string Body
	{
		get
		{
			return this.msgText.text;
		}
		set
		{
			this.msgText.text = value;
		}
	}

	public string ButtonTextA
	{
		get
		{
			if (this.buttonA != null)
			{
				return this.buttonAText.text;
			}
			return "";
		}
		// A null text hides the button and sets its label to "unset". Nothing happens if there is
		// no button A.
		set
		{
			if (this.buttonA != null)
			{
				if (value == null)
				{
					this.buttonAText.text = "unset";
					this.buttonA.gameObject.SetActive(false);
					return;
				}
				this.buttonAText.text = value;
				this.buttonA.gameObject.SetActive(true);
			}
		}
	}

	public string ButtonTextB
	{
		get
		{
			if (this.buttonB != null)
			{
				return this.buttonBText.text;
			}
			return "";
		}
		set
		{
			if (this.buttonB != null)
			{
				if (value == null)
				{
					this.buttonBText.text = "unset";
					this.buttonB.gameObject.SetActive(false);
					return;
				}
				this.buttonBText.text = value;
				this.buttonB.gameObject.SetActive(true);
			}
		}
	}

	/// <summary>
	/// Must run before the dialog is used. Escape input is registered only when button A exists. It
	/// closes the dialog without running any callback, and only if IsEscapeable is set or a
	/// controller is active. Both the continue and evolve actions lead to button B.
	/// </summary>
	public override void Initialise()
	{
		base.Initialise();
		if (this.buttonA != null)
		{
			EventDelegate.Set(this.buttonA.onClick, new EventDelegate.Callback(this.APressed));
			CActionManager.instance.AddListener("INPUT_EXIT", delegate(CActionManager.ActionType a)
			{
				if (this.IsEscapeable || CSteamControllerManager.instance.controllerActive)
				{
					CUIManager.instance.HideOverlay(this, -1f);
				}
			}, base.gameObject, 20);
		}
		if (this.buttonB != null)
		{
			EventDelegate.Set(this.buttonB.onClick, new EventDelegate.Callback(this.BPressed));
			CActionManager.instance.AddListener("INPUT_CONTINUE", new Action<CActionManager.ActionType>(this.BPressed), base.gameObject, 20);
			CActionManager.instance.AddListener("SC_INPUT_EVOLVE", new Action<CActionManager.ActionType>(this.BPressed), base.gameObject, 20);
		}
		this.FocusGroupController = new FocusGroupController(EFocusGroupAxis.Horizontal, Array.Empty<FocusGroup>());
	}

	/// <summary>
	/// Reacts only to START. If button A is hidden, the press goes to B instead, and BPressed(type)
	/// does the reverse. Either way, a keyboard or controller press always reaches a visible
	/// button.
	/// </summary>
	protected void APressed(CActionManager.ActionType type)
	{
		if (type == CActionManager.ActionType.START)
		{
			if (this.buttonA.gameObject.activeSelf)
			{
				this.APressed();
				return;
			}
			this.BPressed();
		}
	}

	/// <summary>
	/// When blockButtonA is set, the press is ignored completely and the dialog stays open.
	/// Otherwise the callback runs after the hide is requested.
	/// </summary>
	protected virtual void APressed()
	{
		if (!this.blockButtonA)
		{
			CUIManager.instance.HideOverlay(this, -1f);
			if (this.ACallback != null)
			{
				this.ACallback();
			}
		}
	}

	protected void BPressed(CActionManager.ActionType type)
	{
		if (type == CActionManager.ActionType.START)
		{
			if (this.buttonB.gameObject.activeSelf)
			{
				this.BPressed();
				return;
			}
			this.APressed();
		}
	}

	protected virtual void BPressed()
	{
		if (!this.blockButtonB)
		{
			CUIManager.instance.HideOverlay(this, -1f);
			if (this.BCallback != null)
			{
				this.BCallback();
			}
		}
	}

	/// <summary>
	/// Calls UpdateCallback once per frame while the component is enabled.
	/// </summary>
	public void Update()
	{
		if (this.UpdateCallback != null)
		{
			this.UpdateCallback();
		}
	}

	/// <summary>
	/// Button texts are passed to accessibility only for buttons whose keys were given, so hidden
	/// buttons are reported as null.
	/// </summary>
	public void ShowLocalised(string title, string body, string buttonA = null, string buttonB = null, CConfirmOverlay.PressDelegate pressA = null, CConfirmOverlay.PressDelegate pressB = null, CConfirmOverlay.PressDelegate update = null, Dictionary<string, string> variables = null, bool isEscapeable = true, bool blockButtonA = false, bool blockButtonB = false, bool alreadyLocalisedTitle = false, bool alreadyLocalisedBody = false)
	{
		this.SetupLocalised(title, body, buttonA, buttonB, pressA, pressB, update, variables, isEscapeable, blockButtonA, blockButtonB, alreadyLocalisedTitle, alreadyLocalisedBody);
		Accessibility.AccessibilityMgr.OnConfirmDialog(this, this.Title, this.Body, (buttonA == null) ? null : this.ButtonTextA, (buttonB == null) ? null : this.ButtonTextB);
		CUIManager.instance.ShowOverlay(this, -1f);
	}

	public void SetupLocalised(string title, string body, string buttonA = null, string buttonB = null, CConfirmOverlay.PressDelegate pressA = null, CConfirmOverlay.PressDelegate pressB = null, CConfirmOverlay.PressDelegate update = null, Dictionary<string, string> variables = null, bool isEscapeable = true, bool blockButtonA = false, bool blockButtonB = false, bool alreadyLocalisedTitle = false, bool alreadyLocalisedBody = false)
	{
		// The title and body go through variable substitution unless they are already localised.
		// Button labels are looked up without variables.
		this.Title = (alreadyLocalisedTitle ? title : CLocalisationManager.GetLocalisedText(title, variables));
		this.Body = (alreadyLocalisedBody ? body : CLocalisationManager.GetLocalisedText(body, variables));
		this.ButtonTextA = ((buttonA == null) ? null : CLocalisationManager.GetText(buttonA, CLocalisationManager.ETextType.EAllText, null));
		this.ButtonTextB = ((buttonB == null) ? null : CLocalisationManager.GetText(buttonB, CLocalisationManager.ETextType.EAllText, null));
		this.UpdateCallback = update;
		this.ACallback = pressA;
		this.BCallback = pressB;
		this.IsEscapeable = isEscapeable;
		this.blockButtonA = blockButtonA;
		this.blockButtonB = blockButtonB;
	}

	public void Hide()
	{
		CUIManager.instance.HideOverlay(this, -1f);
	}

	public UIButton buttonA;

	public delegate void PressDelegate();

	public UIButton buttonB;

	public UILabel buttonAText;

	public UILabel buttonBText;

	public UILabel msgTitle;

	public UILabel msgText;

	public PressDelegate ACallback;

	public PressDelegate BCallback;

	public PressDelegate BufferCallback;

	public PressDelegate UpdateCallback;

	public UISlider progressBar;

	public bool IsEscapeable;

	public bool blockButtonA;

	public bool blockButtonB;
}
