// Stand-in for the NGUI UI toolkit: UICamera (event delivery, hovered and selected objects), UIEventListener and UITooltip.
using UnityEngine;

/// <summary>
/// Delivers NGUI events (OnClick, OnPress, OnHover, OnSelect...) as messages. There is no pointer here:
/// callers send events with Notify; selectedObject sends OnSelect(false) to the old object and
/// OnSelect(true) to the new one.
/// </summary>
public class UICamera : MonoBehaviour
{
    /// <summary>The object under the pointer (set by whoever moves the pointer).</summary>
    public static GameObject hoveredObject;

    static GameObject mSel;

    /// <summary>The object with keyboard focus.</summary>
    public static GameObject selectedObject
    {
        get => mSel;
        set
        {
            if (mSel == value) return;
            GameObject old = mSel;
            mSel = value;
            if (old != null) Notify(old, "OnSelect", false);
            if (value != null && mSel == value) Notify(value, "OnSelect", true);
        }
    }

    /// <summary>Sends the event to the object's components (nothing happens when it is null or inactive).</summary>
    public static void Notify(GameObject go, string funcName, object obj)
    {
        if (go != null && go.activeInHierarchy) go.SendMessage(funcName, obj, SendMessageOptions.DontRequireReceiver);
    }
}

/// <summary>Per-object event callbacks: UIEventListener.Get(go).onClick = ...</summary>
public class UIEventListener : MonoBehaviour
{
    public delegate void VoidDelegate(GameObject go);
    public delegate void BoolDelegate(GameObject go, bool state);

    /// <summary>Free data for the code that wires the listener.</summary>
    public object parameter;

    public VoidDelegate onClick;
    public VoidDelegate onSubmit;
    public BoolDelegate onHover;
    public BoolDelegate onPress;
    public BoolDelegate onSelect;

    /// <summary>The object's listener (added when missing).</summary>
    public static UIEventListener Get(GameObject go)
    {
        UIEventListener listener = go.GetComponent<UIEventListener>();
        return listener != null ? listener : go.AddComponent<UIEventListener>();
    }

    void OnClick() => onClick?.Invoke(gameObject);
    void OnSubmit() => onSubmit?.Invoke(gameObject);
    void OnHover(bool isOver) => onHover?.Invoke(gameObject, isOver);
    void OnPress(bool isPressed) => onPress?.Invoke(gameObject, isPressed);
    void OnSelect(bool selected) => onSelect?.Invoke(gameObject, selected);
}

/// <summary>The tooltip window (nothing is shown: the text is held). While Suppressed, new texts are ignored.</summary>
public class UITooltip : MonoBehaviour
{
    /// <summary>How fast a tooltip appears (held by the code that sets it; nothing is shown).</summary>
    public enum DisplaySpeed { Normal, Fast, Instant }

    public static bool Suppressed;

    /// <summary>The tooltip text showing, or null.</summary>
    public static string text { get; private set; }

    /// <summary>Shows the text; null or empty hides the tooltip.</summary>
    public static void ShowText(string tooltipText)
    {
        if (Suppressed && !string.IsNullOrEmpty(tooltipText)) return;
        text = string.IsNullOrEmpty(tooltipText) ? null : tooltipText;
    }
}
