/*
 * Fills the HUD's infected and dead counters. Numbers arrive as ready-made strings, and captions
 * arrive as localisation tags that are looked up before display. Any label or sprite left
 * unassigned in the prefab is skipped without error.
 */
using UnityEngine;

/// <summary>
/// The HUD's infected and dead counters: a number, a caption (a localisation tag) and an icon for
/// each.
/// </summary>
public class HudTextObject : MonoBehaviour
{
    public UILabel infectedNumber;
    public UILabel infectedText;
    public UISprite infectedSprite;

    public UILabel deadNumber;
    public UILabel deadText;
    public UISprite deadSprite;

    /// <summary>
    /// Shows the string exactly as passed; formatting the count is up to the caller.
    /// </summary>
    public void SetInfectedNumber(string number)
    {
        SetLabel(infectedNumber, number);
    }

    public void SetDeadNumber(string number)
    {
        SetLabel(deadNumber, number);
    }

    /// <summary>
    /// The caller passes the localisation key, not display text; the key is resolved on every call.
    /// </summary>
    public void SetInfectedText(string tag)
    {
        SetLabel(infectedText, CLocalisationManager.GetText(tag));
    }

    public void SetDeadText(string tag)
    {
        SetLabel(deadText, CLocalisationManager.GetText(tag));
    }

    public void SetInfectedSprite(string spriteName)
    {
        if (infectedSprite != null)
        {
            infectedSprite.spriteName = spriteName;
        }
    }

    public void SetDeadSprite(string spriteName)
    {
        if (deadSprite != null)
        {
            deadSprite.spriteName = spriteName;
        }
    }

    /// <summary>
    /// This shared null guard lets a prefab that lacks some widgets still accept every setter call.
    /// </summary>
    private static void SetLabel(UILabel label, string text)
    {
        if (label != null)
        {
            label.text = text;
        }
    }
}
