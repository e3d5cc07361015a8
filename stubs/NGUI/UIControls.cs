// Stand-in for the NGUI UI toolkit: value controls (UIToggle, UIInput, UIPopupList, UIProgressBar/UISlider/UIScrollBar) and their onChange lists.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A checkbox or, with a non-zero group, a radio button. Changing value runs onChange with
/// UIToggle.current set; switching one toggle of a group on switches the other active ones off.
/// Once started, a grouped toggle without optionCanBeNone refuses to be switched off directly.
/// </summary>
public class UIToggle : UIWidgetContainer
{
    /// <summary>The toggle whose onChange list is running (null otherwise).</summary>
    public static UIToggle current;

    /// <summary>0 = no group.</summary>
    public int group;

    /// <summary>Whether every toggle of the group may be off at once.</summary>
    public bool optionCanBeNone;

    public List<EventDelegate> onChange = new List<EventDelegate>();

    bool mIsActive;
    bool mStarted;

    public bool value
    {
        get => mIsActive;
        set => Set(value);
    }

    public void Set(bool state)
    {
        if (mIsActive == state) return;
        if (!state && group != 0 && !optionCanBeNone && mStarted) return;
        mIsActive = state;
        if (state && group != 0)
        {
            foreach (UIToggle other in FindObjectsOfType<UIToggle>())
            {
                if (other == this || other.group != group || !other.mIsActive) continue;
                other.mIsActive = false;
                other.NotifyChange();
            }
        }
        NotifyChange();
    }

    void NotifyChange()
    {
        UIToggle previous = current;
        current = this;
        try { EventDelegate.Execute(onChange); }
        finally { current = previous; }
    }

    void Start() => mStarted = true;

    /// <summary>A click flips the value (a grouped toggle that is on stays on unless optionCanBeNone).</summary>
    void OnClick()
    {
        if (enabled) value = !value;
    }
}

/// <summary>Components switched with a toggle (held only).</summary>
public class UIToggledComponents : MonoBehaviour
{
}

/// <summary>
/// A text field. value runs onChange when it changes; Submit runs onSubmit. While selected
/// (UIInput.selection, also UICamera.selectedObject) it reads typed keys each frame: printable keys are
/// added (through onValidate), Backspace deletes, Return submits, Escape runs onEscape and deselects.
/// </summary>
public class UIInput : MonoBehaviour
{
    public delegate char OnValidate(string text, int charIndex, char addedChar);

    /// <summary>The input whose lists are running (null otherwise).</summary>
    public static UIInput current;

    /// <summary>The input that has keyboard focus, if any.</summary>
    public static UIInput selection;

    /// <summary>The label that shows the value.</summary>
    public UILabel label;

    /// <summary>0 = no limit.</summary>
    public int characterLimit;

    public List<EventDelegate> onSubmit = new List<EventDelegate>();
    public List<EventDelegate> onChange = new List<EventDelegate>();
    public List<EventDelegate> onEscape = new List<EventDelegate>();

    /// <summary>Filters each typed character; returning '\0' drops it.</summary>
    public OnValidate onValidate;

    string mValue = "";

    public string value
    {
        get => mValue;
        set
        {
            value ??= "";
            if (mValue == value) return;
            mValue = value;
            if (label != null) label.text = value;
            Run(onChange);
        }
    }

    /// <summary>The older name of isSelected.</summary>
    public bool selected { get => isSelected; set => isSelected = value; }

    public bool isSelected
    {
        get => selection == this;
        set
        {
            if (value == isSelected) return;
            if (value)
            {
                selection = this;
                UICamera.selectedObject = gameObject;
            }
            else
            {
                selection = null;
                if (UICamera.selectedObject == gameObject) UICamera.selectedObject = null;
            }
        }
    }

    public void Submit() => Run(onSubmit);

    void Run(List<EventDelegate> list)
    {
        UIInput previous = current;
        current = this;
        try { EventDelegate.Execute(list); }
        finally { current = previous; }
    }

    // Message from UICamera when the selected object changes.
    void OnSelect(bool selected)
    {
        if (selected) selection = this;
        else if (selection == this) selection = null;
    }

    void OnDisable()
    {
        if (selection == this) isSelected = false;
    }

    void Update()
    {
        if (selection != this) return;
        if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter)) { Submit(); return; }
        if (Input.GetKeyDown(KeyCode.Escape)) { Run(onEscape); isSelected = false; return; }
        if (Input.GetKeyDown(KeyCode.Backspace) && mValue.Length > 0) value = mValue.Substring(0, mValue.Length - 1);
        bool shift = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
        for (int k = 32; k < 127; k++)
            if (Input.GetKeyDown((KeyCode)k)) Insert(shift ? char.ToUpperInvariant((char)k) : (char)k);
    }

    void Insert(char c)
    {
        if (onValidate != null) c = onValidate(mValue, mValue.Length, c);
        if (c == '\0' || (characterLimit > 0 && mValue.Length >= characterLimit)) return;
        value = mValue + c;
    }
}

/// <summary>A drop-down list of strings. Setting value runs onChange with UIPopupList.current set.</summary>
public class UIPopupList : UIWidgetContainer
{
    public static UIPopupList current;

    public List<string> items = new List<string>();

    public List<EventDelegate> onChange = new List<EventDelegate>();

    string mSelected;

    public string value
    {
        get => mSelected;
        set
        {
            if (mSelected == value) return;
            mSelected = value;
            UIPopupList previous = current;
            current = this;
            try { EventDelegate.Execute(onChange); }
            finally { current = previous; }
        }
    }
}

/// <summary>A 0..1 value. Changing it runs onChange with UIProgressBar.current (also read as UISlider.current) set.</summary>
public class UIProgressBar : UIWidgetContainer
{
    public delegate void OnDragFinished();

    public static UIProgressBar current;

    public List<EventDelegate> onChange = new List<EventDelegate>();

    /// <summary>Called when the user lets go of the thumb.</summary>
    public OnDragFinished onDragFinished;

    float mValue;

    public float value
    {
        get => mValue;
        set
        {
            float v = Mathf.Clamp01(value);
            if (mValue == v) return;
            mValue = v;
            UIProgressBar previous = current;
            current = this;
            try { EventDelegate.Execute(onChange); }
            finally { current = previous; }
        }
    }

    /// <summary>Nothing is drawn, so there is no thumb or foreground to move.</summary>
    public void ForceUpdate() { }
}

public class UISlider : UIProgressBar
{
}

public class UIScrollBar : UIProgressBar
{
}
