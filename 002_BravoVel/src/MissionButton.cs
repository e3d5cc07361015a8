/*
 * Shows one mission's name, level, icon and status markers and reports a click through OnClick as
 * the mission's seed. Setup fills the button and shows it; Hide only deactivates it.
 */
using System;
using UnityEngine;

/// <summary>
/// A daily outbreak mission on the level-select map. Clicking it reports the mission's seed.
/// </summary>
public class MissionButton : MonoBehaviour
{
    public UIButton button;
    public UILabel title;
    public UILabel missionDifficulty;
    public UISprite icon;
    public GameObject selectedHighlight;
    public GameObject lockedMarker;
    public GameObject playedMarker;
    public GameObject bonusMarker;

    /// <summary>
    /// Assigned by the owner; a click with no handler does nothing.
    /// </summary>
    public Action<int> OnClick;

    [HideInInspector]
    public int seed;

    public void Setup(Mission mission)
    {
        seed = mission.seed;
        if (title != null)
        {
            title.text = mission.name;
        }
        if (missionDifficulty != null)
        {
            // The localised label is followed by the mission's ambition value.
            missionDifficulty.text = CLocalisationManager.GetText("Biosecurity Level:") + " " + mission.ambition;
        }
        if (icon != null)
        {
            icon.spriteName = mission.icon;
        }
        // The locked marker is shown when the mission is not playable, the inverse of the check.
        SetMarker(lockedMarker, !mission.IsPlayable());
        SetMarker(playedMarker, mission.IsPlayed());
        SetMarker(bonusMarker, mission.IsBonus());
        // Each Setup clears selection, so a reused button never keeps an old highlight.
        SetSelected(false);
        if (button != null)
        {
            // EventDelegate.Set replaces the list, so calling Setup again leaves one Click
            // handler.
            EventDelegate.Set(button.onClick, Click);
        }
        gameObject.SetActive(true);
    }

    public void SetSelected(bool selected)
    {
        SetMarker(selectedHighlight, selected);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    private void Click()
    {
        if (OnClick != null)
        {
            OnClick(seed);
        }
    }

    private static void SetMarker(GameObject marker, bool on)
    {
        if (marker != null)
        {
            marker.SetActive(on);
        }
    }
}
