/*
 * Fills the cure HUD's labels from strings that are already formatted. The two change-rate labels
 * can also be recoloured, and shown or hidden by switching their GameObject on or off. Every
 * setter does nothing when its label is unassigned, so callers need no checks of their own.
 */
using UnityEngine;

/// <summary>
/// The cure HUD's counters: infected and dead numbers with their change since the last update,
/// mortality rate and non-compliance.
/// </summary>
public class HudTextObjectCure : MonoBehaviour
{
    public UILabel infectedNumber;
    public UILabel infectedChangeRate;
    public UILabel deadNumber;
    public UILabel deadChangeRate;
    public UILabel mortalityRateNumber;
    public UILabel nonComplianceNumber;

    public void SetInfectedNumber(string number)
    {
        SetLabel(infectedNumber, number);
    }

    public void SetDeadNumber(string number)
    {
        SetLabel(deadNumber, number);
    }

    public void SetMortalityRateNumber(string number)
    {
        SetLabel(mortalityRateNumber, number);
    }

    public void SetNonComplianceNumber(string number)
    {
        SetLabel(nonComplianceNumber, number);
    }

    /// <summary>
    /// The rate text is written as given; its sign and format come from the caller.
    /// </summary>
    public void SetInfectedChangeRate(string rate)
    {
        SetLabel(infectedChangeRate, rate);
    }

    public void SetDeadChangeRate(string rate)
    {
        SetLabel(deadChangeRate, rate);
    }

    /// <summary>
    /// Only the tint changes; text set through SetInfectedChangeRate stays as it was.
    /// </summary>
    public void SetInfectedChangeRateColor(Color color)
    {
        if (infectedChangeRate != null)
        {
            infectedChangeRate.color = color;
        }
    }

    public void SetDeadChangeRateColor(Color color)
    {
        if (deadChangeRate != null)
        {
            deadChangeRate.color = color;
        }
    }

    /// <summary>
    /// Deactivates the label's whole GameObject instead of clearing it, so the text and colour set
    /// earlier return unchanged when it is shown again.
    /// </summary>
    public void DisplayChangeOfRate_Infected(bool show)
    {
        if (infectedChangeRate != null)
        {
            infectedChangeRate.gameObject.SetActive(show);
        }
    }

    /// <summary>
    /// Works like DisplayChangeOfRate_Infected, for the dead change-rate label.
    /// </summary>
    public void DisplayChangeOfRate_Dead(bool show)
    {
        if (deadChangeRate != null)
        {
            deadChangeRate.gameObject.SetActive(show);
        }
    }

    /// <summary>
    /// Returns without writing when the label is unassigned, so every public setter tolerates a
    /// missing widget.
    /// </summary>
    private static void SetLabel(UILabel label, string text)
    {
        if (label != null)
        {
            label.text = text;
        }
    }
}
