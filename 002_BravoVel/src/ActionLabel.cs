/*
 * Drives one key-binding row made of a primary and an alternate input field. Characters typed into
 * either field are rejected by OverrideInputUpdate, so the fields never take typed text. Instead
 * Update polls for a newly pressed non-mouse key, stores it, and at the end of the frame reports
 * it through onUpdate together with whether the primary field is selected. Submitting a field is
 * intercepted: the key is recorded as Return, the field is reselected a frame later and onUpdate
 * fires. The handlers are attached in OnEnable and detached in OnDisable.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public class ActionLabel : MonoBehaviour
{
    #region members
    public UILabelAutotranslate actionName;
    public UILabelAutotranslate actionPrimary;
    public UILabelAutotranslate actionAlternate;

    public UIInput primaryInput;
    public UIInput alternateInput;

    public CControllerCursorAnchor[] cursorAnchors;
    #endregion

    #region events
    /// <summary>
    /// Arguments are this label, the captured key, and true when the primary field was the selected
    /// one.
    /// </summary>
    public Action<ActionLabel, KeyCode, bool> onUpdate;
    #endregion

    #region fields
    /// <summary>
    /// KeyCode names are cached once so GetKeyCode can scan them on every key press.
    /// </summary>
    private string[] m_keys;

    private KeyCode lastKeyPressed;

    private IEnumerable currentValidation;
    #endregion

    #region public methods
    public void SetText(string name, string key1, string key2)
    {
        actionName.SetInitialText(name, true);
        primaryInput.value = key1;
        alternateInput.value = key2;

        actionPrimary.SetInitialText(key1, false);
        actionAlternate.SetInitialText(key2, false);
    }
    #endregion

    #region unity methods
    private void Awake()
    {
        m_keys = Enum.GetNames(typeof(KeyCode));
    }
    private void OnEnable()
    {
        // EventDelegate.Set replaces the whole onSubmit list with this handler instead of
        // appending to it.
        EventDelegate.Set(primaryInput.onSubmit, OverrideInputSubmit);
        EventDelegate.Set(alternateInput.onSubmit, OverrideInputSubmit);

        // Matched by the removals in OnDisable, so re-enabling the row does not subscribe twice.
        primaryInput.onValidate += OverrideInputUpdate;
        alternateInput.onValidate += OverrideInputUpdate;
    }

    private void OnDisable()
    {
        EventDelegate.Remove(primaryInput.onSubmit, OverrideInputSubmit);
        EventDelegate.Remove(alternateInput.onSubmit, OverrideInputSubmit);

        primaryInput.onValidate -= OverrideInputUpdate;
        alternateInput.onValidate -= OverrideInputUpdate;
    }
    #endregion

    #region private methods
    private char OverrideInputUpdate(string text, int charIndex, char charAdded)
    {
        // Returning character 0 rejects every typed character; the binding is captured in Update
        // instead.
        return (char)0;
    }

    private void OnValidateInput()
    {
        StartCoroutine(ValidateInputCo());
    }
    private IEnumerator ValidateInputCo()
    {
        // Selection is checked at the end of the frame, after this frame's input handling has run.
        yield return new WaitForEndOfFrame();

        // If neither field is selected the key press is ignored.
        if (primaryInput.isSelected || alternateInput.isSelected)
        {
            // The primary field takes precedence if both report being selected.
            UIInput input = (primaryInput.isSelected) ? primaryInput : alternateInput;

            if (onUpdate != null) onUpdate(this, lastKeyPressed, (input == primaryInput));
        }
    }

    private void OverrideInputSubmit()
    {
        // When the primary field is not selected the alternate one is assumed, even if neither is
        // selected.
        UIInput currentInput = (primaryInput.isSelected) ? primaryInput : alternateInput;

        lastKeyPressed = KeyCode.Return;

        StartCoroutine(InputFocus(currentInput));
    }

    private IEnumerator InputFocus(UIInput currentInput)
    {
        yield return new WaitForEndOfFrame(); // waits a frame before reselecting the input and calling onUpdate

        // Reselecting the field keeps it focused for the next key capture after the submit.
        UIInput.current = currentInput;
        UICamera.selectedObject = currentInput.gameObject;

        if (onUpdate != null) onUpdate(this, lastKeyPressed, (currentInput == primaryInput));
    }

    private KeyCode GetKeyCode()
    {
        // Names are checked in enum order and the first key held down is returned.
        foreach (string key in m_keys)
        {
            if (Input.GetKey((KeyCode)Enum.Parse(typeof(KeyCode), key)))
            {
                // A held mouse button ends the scan and yields None, so mouse buttons never bind
                // and keys later in the order are not checked on that frame.
                if (key.Contains("Mouse"))
                {
                    break;
                }
                else
                {
                    return (KeyCode)Enum.Parse(typeof(KeyCode), key);
                }
            }
        }

        return KeyCode.None;
    }
    private void Update()
    {
        // anyKeyDown is true only on the frame a key is first pressed, but GetKeyCode reports any
        // key currently held.
        if (Input.anyKeyDown)
        {
            KeyCode inputKey = GetKeyCode();
            if (inputKey != KeyCode.None)
            {
                // Backspace is reported as KeyCode.None, which clears the binding.
                if (inputKey == KeyCode.Backspace)
                {
                    inputKey = KeyCode.None;
                }

                lastKeyPressed = inputKey;

                OnValidateInput();
            }
        }
    }
    #endregion
}
