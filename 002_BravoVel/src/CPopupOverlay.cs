/*
 * Popup with a title, a description and a sprite icon or custom texture. It is closed by its
 * button, INPUT_GOBACK or INPUT_EXIT. Closing runs at most one of the two callbacks. After
 * SetScreenContext, each screen change shows the popup only while the new screen is in the context
 * list and hides it otherwise. Such hiding leaves isActive true, so the popup comes back on
 * returning to a listed screen. Update swaps the close button for a controller glyph while a Steam
 * controller is active.
 */
using System;
using System.Collections.Generic;
using Accessibility;
using UnityEngine;

public class CPopupOverlay : CGameOverlay
{
    public delegate void OnClose();
    public delegate void OnNext(CPopupOverlay popupOverlay);

    public UILabel title;

    public UILabel description;

    public UISprite image;

    public UITexture customImage;

    public UIImageButton close;
    public GameObject controllerClose;
    public UISprite controllerGlyph;

    public OnClose onClose;
    public OnNext onNext;

    private List<IGameScreen> screenContext;
    private bool isActive;

    public override void Initialise()
    {
        base.Initialise();

        if ((close != null))
        {
            EventDelegate.Set(close.onClick, OnMessageAction);
        }

        // Both input actions lead to the same closing path as the close button.
        CActionManager.instance.AddListener("INPUT_GOBACK", OnMessageAction, gameObject, -1);
        CActionManager.instance.AddListener("INPUT_EXIT", OnMessageAction, gameObject, 10);

        CUIManager.instance.onChangeScreen += OnScreenChange;
    }
    
    public void Update()
    {
        if (controllerClose == null || controllerGlyph == null)
            return;

        var controller = CSteamControllerManager.instance;
        // GetGlyphNames returns how many glyphs it found; the first one is shown.
        if (controller.controllerActive && controller.GetGlyphNames(ESteamControllerDigitalAction.main_back_deselect, out var glyphs) > 0)
        {
            controllerGlyph.spriteName = glyphs[0];
            close.gameObject.SetActive(false);
            controllerClose.SetActive(true);
        }
        else
        {
            controllerClose.SetActive(false);
            close.gameObject.SetActive(true);
        }
    }

    public override void SetActive(bool isActive)
    {
        base.SetActive(isActive);

        // isActive is set to true only here. The closing paths clear it, but a hide from
        // OnScreenChange leaves it true.
        if (isActive)
            this.isActive = true;
    }

    public void SetScreenContext(List<string> screenNames)
    {
        // Names with no registered screen are dropped.
        screenContext = new List<IGameScreen>();

        foreach (string screenName in screenNames)
        {
            IGameScreen screen = CUIManager.instance.GetScreen(screenName);
            if (screen != null)
            {
                screenContext.Add(screen);
            }
        }
    }

    public void SetScreenContext(List<IGameScreen> screenContext)
    {
        // Keeps the caller's list object itself, so later changes to that list change the context.
        this.screenContext = screenContext;
    }

    public void SetMessage(string titleText, string messageText, string iconName, Texture2D customIcon = null)
    {
        AccessibilityMgr.OnPopupMessage(this, titleText, messageText);
        // The custom texture path runs only when both the UITexture and the texture exist;
        // otherwise the sprite path is used, with the texture object hidden.
        if (customImage == null || customIcon == null)
        {
            if (customImage != null)
            {
                customImage.gameObject.SetActive(false);
            }
            SetMessageLegacy(titleText, messageText, iconName);
        }
        else
        {
            // Titles are shown in upper case.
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
                }
                else
                {
                    image.gameObject.SetActive(true);
                    image.spriteName = iconName;
                }
            }
        }
    }

    public void SetMessageLegacy(string titleText, string messageText, string iconName)
    {
        title.text = titleText.ToUpper();
        description.text = messageText;

        if (string.IsNullOrEmpty(iconName))
        {
            image.gameObject.SetActive(false);
        }
        else
        {
            image.gameObject.SetActive(true);
            image.spriteName = iconName;
        }
    }

    public void OnMessageAction(CActionManager.ActionType type)
    {
        if (type == CActionManager.ActionType.ACTION_DOWN)
        {
            OnMessageAction();
        }
    }

    public void OnMessageAction()
    {
        // onNext has priority over onClose, and onClose is not run when onNext exists. Each
        // callback is cleared as it runs, so it fires only once.
        SetActive(false);

        if (onNext != null)
        {
            // Cleared before the callback so screen changes cannot re-show the popup while the
            // next step runs.
            isActive = false;
            // Copied and cleared before invoking, so a callback that assigns a new onNext is not
            // wiped afterwards.
            OnNext next = onNext;
            onNext = null;
            next(this);
        }
        else if (onClose != null)
        {
            // Only the onClose path drops the screen context; after onNext the same context stays
            // in force for the next message.
            screenContext = null;
            isActive = false;
            OnClose close = onClose;
            onClose = null;
            close();
        }
    }

    /// <summary>
    /// Hides the popup and clears all state without running either callback.
    /// </summary>
    public void Close()
    {
        SetActive(false);

        screenContext = null;
        isActive = false;
        onNext = null;
        onClose = null;
    }

    public void OnScreenChange(IGameScreen screen)
    {
        // Ignored until a context exists and the popup is active; a screen outside the context
        // hides it.
        if (screenContext == null || screen == null || !isActive)
            return;

        SetActive(screenContext.Exists(x => x == screen));
    }
}
