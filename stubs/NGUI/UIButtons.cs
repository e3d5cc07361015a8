// Stand-in for the NGUI UI toolkit: buttons (UIButton, the older UIImageButton, UIButtonColor, UIButtonMessage) and their click delegates.
using System.Collections.Generic;
using UnityEngine;

/// <summary>Base of the interactive controls (buttons, toggles, sliders, popup lists).</summary>
public class UIWidgetContainer : MonoBehaviour
{
}

/// <summary>
/// The visual state of a button: hovered, pressed, selected, disabled. Nothing is drawn; subclasses
/// react in UpdateVisual (UIImageButton swaps its sprite name).
/// </summary>
public class UIButtonColor : UIWidgetContainer
{
    /// <summary>The object whose widget shows the state (this object when unset).</summary>
    public GameObject tweenTarget;

    Color? mDefaultColor;
    protected bool mHovered, mPressed, mSelected;

    /// <summary>The target widget's colour unless set explicitly.</summary>
    public Color defaultColor
    {
        get
        {
            if (mDefaultColor.HasValue) return mDefaultColor.Value;
            GameObject go = tweenTarget != null ? tweenTarget : gameObject;
            UIWidget w = go != null ? go.GetComponent<UIWidget>() : null;
            return w != null ? w.color : Color.white;
        }
        set => mDefaultColor = value;
    }

    public static void SetSelected(UIButtonColor button, bool selected)
    {
        if (button != null) button.OnSelected(selected);
    }

    /// <summary>Message sent by the game's focus groups when the control gains or loses focus.</summary>
    public virtual void OnSelected(bool selected) { mSelected = selected; UpdateVisual(); }

    protected virtual void OnHover(bool isOver) { mHovered = isOver; UpdateVisual(); }

    protected virtual void OnPress(bool isPressed) { mPressed = isPressed; UpdateVisual(); }

    protected virtual void OnEnable() => UpdateVisual();

    protected virtual void UpdateVisual() { }
}

/// <summary>
/// A clickable button. The OnClick message (sent by UICamera.Notify or GameObject.SendMessage) runs
/// EventDelegate.Execute(onClick) with UIButton.current set to this button, when isEnabled.
/// </summary>
public class UIButton : UIButtonColor
{
    /// <summary>The button being clicked while its onClick list runs (null otherwise).</summary>
    public static UIButton current;

    public List<EventDelegate> onClick = new List<EventDelegate>();

    bool mIsEnabled = true;

    /// <summary>False when switched off or when the component itself is disabled.</summary>
    public virtual bool isEnabled
    {
        get => mIsEnabled && enabled;
        set
        {
            if (mIsEnabled == value) return;
            mIsEnabled = value;
            UpdateVisual();
        }
    }

    protected virtual void OnClick()
    {
        if (!isEnabled) return;
        UIButton previous = current;
        current = this;
        try { EventDelegate.Execute(onClick); }
        finally { current = previous; }
    }
}

/// <summary>The older button that swaps its target sprite's name by state (disabled, pressed, hovered/selected, normal).</summary>
public class UIImageButton : UIButton
{
    /// <summary>The sprite to swap (the first UISprite on or under this object when unset).</summary>
    public UISprite target;

    string sNormal, sHover, sPressed, sDisabled;

    public string normalSprite { get => sNormal; set { sNormal = value; UpdateVisual(); } }
    public string hoverSprite { get => sHover; set { sHover = value; UpdateVisual(); } }
    public string pressedSprite { get => sPressed; set { sPressed = value; UpdateVisual(); } }
    public string disabledSprite { get => sDisabled; set { sDisabled = value; UpdateVisual(); } }

    protected override void UpdateVisual()
    {
        if (target == null && gameObject != null) target = GetComponentInChildren<UISprite>(true);
        if (target == null) return;
        string name = !isEnabled ? sDisabled : mPressed ? sPressed : (mHovered || mSelected) ? sHover : sNormal;
        if (string.IsNullOrEmpty(name)) name = sNormal;
        if (!string.IsNullOrEmpty(name)) target.spriteName = name;
    }
}

/// <summary>The older way to wire a click: on OnClick, sends functionName to target (this object when unset).</summary>
public class UIButtonMessage : MonoBehaviour
{
    public GameObject target;
    public string functionName;

    void OnClick()
    {
        if (string.IsNullOrEmpty(functionName) || !enabled) return;
        GameObject go = target != null ? target : gameObject;
        go.SendMessage(functionName, gameObject, SendMessageOptions.DontRequireReceiver);
    }
}

/// <summary>Plays a click sound (no audio here: only the volume is held).</summary>
public class UIPlaySound : MonoBehaviour
{
    public float volume = 1f;
}
