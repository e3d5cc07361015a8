using UnityEngine;

/// <summary>
/// One line of the single player evolution history: the trait's hex, its name and the day it was
/// evolved.
/// </summary>
public class EvolutionHistory : MonoBehaviour
{
    public UILabel techName;
    public UILabel techDate;
    public TechHex techHex;

    public void SetTech(Disease d, TechHistory techEvent, bool canAfford = false)
    {
        techHex.gameObject.SetActive(true);
        Technology technology = d.GetTechnology(techEvent.id);
        techName.text = CLocalisationManager.GetText(technology.name);
        techDate.text = string.Empty;
        // Traits the disease started with have no date; others show the start date plus the turn in days.
        if (!technology.isPreEvolved)
        {
            techDate.text = CUtils.FormatDateShort(new System.DateTime(World.instance.startDate).AddDays(techEvent.turn));
        }
        techHex.SetTech(d, technology, true, canAfford);
    }

    public void SetEmpty(Disease d)
    {
        if (d != null)
        {
            techHex.SetTechEmpty(d);
        }
        techName.text = string.Empty;
        techDate.text = string.Empty;
    }
}
