using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The government actions of a game. Each day every country checks the actions it has not taken
/// yet against each disease (World.CheckGovernmentActions); an action whose conditions hold is
/// taken once, changes the country and may make the news.
/// </summary>
public class GovernmentActionManager
{
	public List<GovernmentAction> actions = new List<GovernmentAction>();
	public GameEvent.EEventDiseaseType actionType;

	public void LoadActions(string actionData, GameEvent.EEventDiseaseType actionType)
	{
		this.actionType = actionType;
		actions = DataImporter.ImportGovernmentActions(actionData);
	}

	/// <summary>Adds the actions of another file; one with an id already loaded replaces it.</summary>
	public void LoadAdditionalActions(string actionData)
	{
		foreach (GovernmentAction action in DataImporter.ImportGovernmentActions(actionData))
		{
			int index = actions.FindIndex(a => a.id == action.id);
			if (index >= 0)
			{
				actions[index] = action;
			}
			else
			{
				actions.Add(action);
			}
		}
	}

	/// <summary>
	/// Changes loaded actions: each entry, headed by the id of an action, sets only the values it
	/// lists.
	/// </summary>
	public void AmendActions(string amendments)
	{
		List<DataImporter.Node> roots = DataImporter.Parse(amendments);
		DataImporter.Node section = roots.Find(n => n.key == "government_actions");
		foreach (DataImporter.Node entry in section != null ? section.children : roots)
		{
			GovernmentAction action = actions.Find(a => a.id == entry.key);
			if (action == null)
			{
				Debug.LogWarning("Amendment for unknown government action: " + entry.key);
				continue;
			}
			foreach (DataImporter.Node value in entry.children)
			{
				if (value.value != null && !DataImporter.SetMember(action, value.key, value.value))
				{
					Debug.LogWarning("Bad government action amendment: " + entry.key + " " + value.key + ":" + value.value);
				}
			}
		}
	}

	public void CheckGovernmentActions(Country forCountry)
	{
		World world = World.instance;
		if (forCountry == null || world == null || !forCountry.govActionsAllowed)
		{
			return;
		}
		for (int i = 0; i < actions.Count; i++)
		{
			GovernmentAction action = actions[i];
			if (forCountry.actionsTaken.Contains(action.id))
			{
				continue;
			}
			for (int d = 0; d < world.diseases.Count; d++)
			{
				Disease disease = world.diseases[d];
				LocalDisease localDisease = forCountry.GetLocalDisease(disease);
				if (localDisease == null || localDisease.IsActionTaken(action) || !action.ConditionsMet(forCountry, disease, localDisease))
				{
					continue;
				}
				TakeAction(action, forCountry, disease, localDisease);
				break;
			}
			if (!forCountry.govActionsAllowed)
			{
				return;
			}
		}
	}

	private void TakeAction(GovernmentAction action, Country country, Disease disease, LocalDisease localDisease)
	{
		country.actionsTaken.Add(action.id);
		foreach (LocalDisease other in country.localDiseases)
		{
			other.SetActionTaken(action);
		}
		action.Apply(country, localDisease);
		if (action.newsFlag)
		{
			World.instance.AddNewsItem(new IGame.NewsItem(action.GetNewsMessage(), disease, country, action.newsPriority));
		}
	}
}
