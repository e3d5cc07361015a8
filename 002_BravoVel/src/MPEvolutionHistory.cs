/*
 * Fills one evolution history row: the localised technology name, a short date, and the hex drawn
 * by MPTechHex.
 */
using UnityEngine;

public class MPEvolutionHistory : MonoBehaviour
{
	public UIDragPanelContents panel;

	public UILabel techName;

	public UILabel techDate;

	public MPTechHex techHex;

	public void SetTech(Disease d, int playerId, TechHistory techEvent, bool canAfford = false)
	{
		techHex.gameObject.SetActive(true);
		Technology technology = d.GetTechnology(techEvent.id);
		techName.text = CLocalisationManager.GetText(technology.name);
		techDate.text = string.Empty;
		if (!technology.isPreEvolved)
		{
			// The date is the world start date taken as ticks plus the event turn in days;
			// pre-evolved technologies keep an empty date.
			techDate.text = CUtils.FormatDateShort(new System.DateTime(World.instance.startDate).AddDays(techEvent.turn));
		}
		techHex.SetTech(d, playerId, technology, true, canAfford);
	}

	public void SetEmpty(Disease d)
	{
		if (d != null)
		{
			// The labels are always cleared, but the hex is reset only when a disease is given.
			techHex.SetTechEmpty(d);
		}
		techName.text = "";
		techDate.text = "";
	}
}
