using UnityEngine;

/// <summary>
/// A row of the custom scenarios browser's table: one scenario, read as its title, author and
/// votes. A click goes to the browser (select, or play the selected row).
/// </summary>
public class UICustomScenarioTableElement : MonoBehaviour
{
	public CustomScenarioMetadata metadata;

	internal CMainCustomSubScreen browser;

	public void SetScenario(CustomScenarioMetadata scenario, CMainCustomSubScreen owner)
	{
		metadata = scenario;
		browser = owner;
		GetComponent<UILabel>().text = string.IsNullOrEmpty(scenario.Author) ? scenario.Title : string.Format(CLocalisationManager.GetText("FE_Custom_Row"), scenario.Title, scenario.Author, scenario.VoteUps, scenario.VoteDowns);
	}

	public void OnClick()
	{
		if (browser != null)
		{
			browser.OnRowClick(this);
		}
	}
}
