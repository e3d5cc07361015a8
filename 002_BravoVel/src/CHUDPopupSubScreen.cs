/*
 * Shows a titled message popup with an optional sprite or custom texture icon. It closes through
 * its close button, the INPUT_EXIT action or Back, and each path runs OnMessageClose, which
 * deactivates the popup and then calls onClose. Update swaps the mouse close button for a
 * controller glyph while a Steam controller is active.
 */
using System.Collections.Generic;
using UnityEngine;

public class CHUDPopupSubScreen : IGameSubScreen
{
	public delegate void OnClose();

	public UILabel title;

	public UILabel description;

	public UISprite image;

	public UITexture customImage;

	public UIImageButton close;

	public GameObject controllerClose;

	public UISprite controllerGlyph;

	public OnClose onClose;

	public override void Initialise()
	{
		base.Initialise();
		if (close != null)
		{
			EventDelegate.Set(close.onClick, OnMessageClose);
		}
		// The INPUT_EXIT listener is tied to this popup's GameObject and routes to the overload
		// that acts only on Pressed.
		CActionManager.instance.AddListener("INPUT_EXIT", new System.Action<CActionManager.ActionType>(OnMessageClose), base.gameObject, 10);
	}

	public void Update()
	{
		// Without both controller parts, the close button is left as it is.
		if (controllerClose == null || controllerGlyph == null)
		{
			return;
		}
		CSteamControllerManager instance = CSteamControllerManager.instance;
		if (instance.controllerActive)
		{
			// The main_back_deselect glyph is preferred, with menu_back as fallback; the first
			// glyph is used, and if neither has one the mouse close button is shown.
			if (instance.GetGlyphNames(ESteamControllerDigitalAction.main_back_deselect, out List<string> actionGlyphs, true) > 0)
			{
				controllerGlyph.spriteName = actionGlyphs[0];
				close.gameObject.SetActive(false);
				controllerClose.SetActive(true);
			}
			else if (instance.GetGlyphNames(ESteamControllerDigitalAction.menu_back, out actionGlyphs, true) > 0)
			{
				controllerGlyph.spriteName = actionGlyphs[0];
				close.gameObject.SetActive(false);
				controllerClose.SetActive(true);
			}
			else
			{
				controllerClose.SetActive(false);
				close.gameObject.SetActive(true);
			}
		}
		else
		{
			controllerClose.SetActive(false);
			close.gameObject.SetActive(true);
		}
	}

	public void SetMessage(string titleText, string messageText, string iconName, Texture2D customIcon = null)
	{
		Accessibility.AccessibilityMgr.OnPopupMessage(this, titleText, messageText);
		// Without both a custom image slot and a custom icon, the sprite-only path is used, and
		// any custom image is hidden first.
		if (customImage == null || customIcon == null)
		{
			if (customImage != null)
			{
				customImage.gameObject.SetActive(false);
			}
			SetMessageLegacy(titleText, messageText, iconName);
			return;
		}
		// Titles are always shown in upper case.
		title.text = titleText.ToUpper();
		description.text = messageText;
		if (customIcon != null)
		{
			image.gameObject.SetActive(false);
			customImage.gameObject.SetActive(true);
			customImage.mainTexture = customIcon;
		}
		else
		{
			customImage.gameObject.SetActive(false);
			if (string.IsNullOrEmpty(iconName))
			{
				image.gameObject.SetActive(false);
				return;
			}
			image.gameObject.SetActive(true);
			image.spriteName = iconName;
		}
	}

	public void SetMessageLegacy(string titleText, string messageText, string iconName)
	{
		title.text = titleText.ToUpper();
		description.text = messageText;
		if (string.IsNullOrEmpty(iconName))
		{
			image.gameObject.SetActive(false);
			return;
		}
		image.gameObject.SetActive(true);
		image.spriteName = iconName;
	}

	protected override void Back()
	{
		OnMessageClose();
	}

	public void OnMessageClose(CActionManager.ActionType type)
	{
		// Only a press closes the popup; other action types are ignored.
		switch (type)
		{
		case CActionManager.ActionType.Pressed:
			OnMessageClose();
			break;
		}
	}

	public void OnMessageClose()
	{
		// The popup is deactivated before onClose runs, so the callback sees it closed.
		SetActive(false);
		if (onClose != null)
		{
			onClose();
		}
	}
}
