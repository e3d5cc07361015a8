using System;
using UnityEngine;

/// <summary>
/// A "&lt; value &gt;" setting that steps through a fixed list of options. Its arrows report the
/// direction to the callback, which calls Move to step and gets the new option's name back.
/// Option names are what the screens parse (enum member names); labels hold their localisation
/// tags, one per option, or the names themselves when none are given.
/// </summary>
public class OptionsSelector : UIWidgetContainer, IGamepadNavigate
{
    public string[] options = new string[0];
    public string[] labels = new string[0];

    public UILabel optionCurrent;
    public UIButton optionNext;
    public UIButton optionPrev;

    /// <summary>False when the ends stop the stepping instead of wrapping round.</summary>
    public bool wrap = true;

    private int current;
    private Action<bool> onChange;

    /// <summary>Name of the option shown.</summary>
    public string CurrentName
    {
        get { return current < options.Length ? options[current] : string.Empty; }
    }

    /// <summary>The arrows call callback with true for next and false for previous.</summary>
    public void AddCallbackDelegate(Action<bool> callback)
    {
        onChange = callback;
        if (optionNext != null)
        {
            EventDelegate.Set(optionNext.onClick, OnClickNext);
        }
        if (optionPrev != null)
        {
            EventDelegate.Set(optionPrev.onClick, OnClickPrev);
        }
    }

    public void RemoveCallbackDelegate()
    {
        onChange = null;
        if (optionNext != null)
        {
            EventDelegate.Remove(optionNext.onClick, OnClickNext);
        }
        if (optionPrev != null)
        {
            EventDelegate.Remove(optionPrev.onClick, OnClickPrev);
        }
    }

    /// <summary>Steps one option forward or back and returns the name now shown.</summary>
    public string Move(bool isNext)
    {
        if (options.Length > 0)
        {
            int next = current + (isNext ? 1 : -1);
            if (wrap)
            {
                next = (next + options.Length) % options.Length;
            }
            Set(Mathf.Clamp(next, 0, options.Length - 1));
        }
        return CurrentName;
    }

    /// <summary>Shows the option at index (clamped to the list).</summary>
    public void Set(int index)
    {
        current = options.Length > 0 ? Mathf.Clamp(index, 0, options.Length - 1) : 0;
        Refresh();
    }

    /// <summary>Shows the option with this name; an unknown name leaves the selector as it is.</summary>
    public void SetByName(string optionName)
    {
        int index = Array.IndexOf(options, optionName);
        if (index >= 0)
        {
            Set(index);
        }
    }

    public void OnGamepadNavigate(EFocusGroupDirection dir)
    {
        if (dir == EFocusGroupDirection.Right)
        {
            OnClickNext();
        }
        else if (dir == EFocusGroupDirection.Left)
        {
            OnClickPrev();
        }
    }

    private void OnClickNext()
    {
        if (onChange != null)
        {
            onChange(true);
        }
    }

    private void OnClickPrev()
    {
        if (onChange != null)
        {
            onChange(false);
        }
    }

    private void Refresh()
    {
        if (optionCurrent == null || options.Length == 0)
        {
            return;
        }
        string tag = (current < labels.Length && !string.IsNullOrEmpty(labels[current])) ? labels[current] : options[current];
        string text = CLocalisationManager.GetText(tag);
        optionCurrent.text = string.IsNullOrEmpty(text) ? tag : text;
    }
}
