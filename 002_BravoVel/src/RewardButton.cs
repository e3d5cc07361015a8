/*
 * Shows one reward and reports clicks on it. Setup must run first: it stores the reward, fills the
 * optional labels and sprites, and binds the button to Click, which passes the stored reward to
 * OnClick.
 */
using System;
using UnityEngine;

/// <summary>
/// A reward on an outbreak reward bar: its picture, title and description. Clicking it reports the
/// reward; chosen rewards are marked.
/// </summary>
public class RewardButton : MonoBehaviour
{
    public UIButton button;
    public UILabel title;
    public UILabel description;
    public UISprite icon;
    public UISprite overlay;
    public GameObject chosenMarker;

    public Action<Reward> OnClick;

    private Reward reward;

    public void Setup(Reward r, bool chosen)
    {
        reward = r;
        title.text = r.GetTitle();
        if (description != null)
        {
            description.text = CLocalisationManager.GetText(r.description);
        }
        if (icon != null)
        {
            icon.spriteName = r.base_graphic;
        }
        if (overlay != null)
        {
            overlay.spriteName = r.graphic_overlay;
            // The overlay is hidden when the reward has no overlay graphic.
            overlay.enabled = !string.IsNullOrEmpty(r.graphic_overlay);
        }
        if (chosenMarker != null)
        {
            chosenMarker.SetActive(chosen);
        }
        // Set replaces earlier handlers, so calling Setup again rebinds instead of adding a second
        // one.
        EventDelegate.Set(button.onClick, Click);
    }

    private void Click()
    {
        // Nothing is reported before Setup or without a listener.
        if (OnClick != null && reward != null)
        {
            OnClick(reward);
        }
    }
}
