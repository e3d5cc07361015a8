using System;
using UnityEngine;

/// <summary>
/// One modifier of the selected outbreak mission. Toggling it reports the modifier's index in the
/// mission's list and whether it is now on.
/// </summary>
public class MissionModButton : MonoBehaviour
{
    public UIToggle toggle;
    public UISprite icon;
    public UISprite overlay;
    public UILabel title;

    public event Action<int, bool> OnToggle;

    private int modIndex;

    private void Awake()
    {
        if (toggle != null)
        {
            EventDelegate.Add(toggle.onChange, Toggled);
        }
    }

    public void Setup(MapMod mod, int index)
    {
        modIndex = index;
        if (icon != null)
        {
            icon.spriteName = mod.GetSpriteName();
        }
        if (overlay != null)
        {
            overlay.spriteName = mod.GetOverlayName();
            overlay.enabled = !string.IsNullOrEmpty(overlay.spriteName);
        }
        if (title != null)
        {
            title.text = mod.GetTitle();
        }
        gameObject.SetActive(true);
        if (toggle != null)
        {
            toggle.Set(false);
        }
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    private void Toggled()
    {
        if (OnToggle != null && gameObject.activeInHierarchy)
        {
            OnToggle(modIndex, toggle.value);
        }
    }
}
