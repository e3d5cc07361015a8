using System.Collections.Generic;

/// <summary>
/// Something a country's government does once its conditions hold, read from a government
/// actions file (GovActionsExporter's format; the entry header is the id). Numeric conditions of
/// 0 and flags left false are not checked; population conditions are fractions of the country's
/// people. Border changes are -1 to close, 1 to open and 0 to leave as they are.
/// </summary>
public class GovernmentAction
{
	public string id;
	public string actionName;

	public float triggerLocalPriority;
	public float triggerGlobalPriority;
	public float conditionPopulationDead;
	public float conditionPopulationZombie;
	public float conditionPopulationDeadOrZombie;
	public float conditionDiseaseSeverity;
	public bool conditionIsFort;
	public bool conditionZdayDone;
	public bool conditionZday;
	/// <summary>Action ids, comma separated, none of which may have been taken here.</summary>
	public string conditionActionNotTaken;
	/// <summary>Action ids, comma separated, all of which must have been taken here.</summary>
	public string conditionActionTaken;
	/// <summary>Tech ids, comma separated, all of which the disease must have evolved.</summary>
	public string conditionTechResearched;
	public bool conditionHasAirport;
	public bool conditionHasPort;
	/// <summary>Percent chance per day that the action is taken once the rest holds; 0 is certain.</summary>
	public float conditionRandom;
	/// <summary>The chance grows with the country's odds multiplier for the disease.</summary>
	public bool randomIncreaseFlag;

	public float changeLocalInfectiousness;
	public float changeLocalSeverity;
	public float changeLocalLethality;
	public int changeAirBorders;
	public int changeSeaBorders;
	public int changeLandBorders;
	public float changeCombatStrength;
	public float changeMaxCombatStrength;
	public float changeCorpseTransmission;
	public float changePublicOrder;
	public float changeResearchAllocation;
	/// <summary>-1 stops further government actions in the country, 1 allows them again.</summary>
	public int changeAllowGovAction;

	public bool newsFlag;
	public int newsPriority;
	public string newsContent;
	public string newsCategory;

	/// <summary>True when every condition holds for the disease in the country.</summary>
	public bool ConditionsMet(Country country, Disease disease, LocalDisease localDisease)
	{
		if (triggerLocalPriority > 0f && (localDisease == null || localDisease.localPriority < triggerLocalPriority))
		{
			return false;
		}
		if (triggerGlobalPriority > 0f && disease.globalPriority < triggerGlobalPriority)
		{
			return false;
		}
		if (conditionPopulationDead > 0f && country.deadPercent < conditionPopulationDead)
		{
			return false;
		}
		if (conditionPopulationZombie > 0f && country.zombiePercent < conditionPopulationZombie)
		{
			return false;
		}
		if (conditionPopulationDeadOrZombie > 0f && country.deadPercent + country.zombiePercent < conditionPopulationDeadOrZombie)
		{
			return false;
		}
		if (conditionDiseaseSeverity > 0f && disease.globalSeverity < conditionDiseaseSeverity)
		{
			return false;
		}
		if ((conditionIsFort && !country.HasFort()) || (conditionZday && !disease.zday) || (conditionZdayDone && !disease.zdayDone))
		{
			return false;
		}
		if ((conditionHasAirport && !country.hasAirports) || (conditionHasPort && !country.hasPorts))
		{
			return false;
		}
		foreach (string taken in DataImporter.SplitList(conditionActionTaken))
		{
			if (!country.actionsTaken.Contains(taken))
			{
				return false;
			}
		}
		foreach (string notTaken in DataImporter.SplitList(conditionActionNotTaken))
		{
			if (country.actionsTaken.Contains(notTaken))
			{
				return false;
			}
		}
		foreach (string tech in DataImporter.SplitList(conditionTechResearched))
		{
			if (!disease.IsTechEvolved(tech))
			{
				return false;
			}
		}
		if (conditionRandom > 0f)
		{
			float chance = conditionRandom;
			if (randomIncreaseFlag && localDisease != null && localDisease.govActionOddsMulti > 0f)
			{
				chance *= localDisease.govActionOddsMulti;
			}
			if (ModelUtils.FloatRand(0f, 100f) >= chance)
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>Applies the changes to the country and the disease's figures there.</summary>
	public void Apply(Country country, LocalDisease localDisease)
	{
		country.govLocalInfectiousness += changeLocalInfectiousness;
		country.govLocalSeverity += changeLocalSeverity;
		country.govLocalLethality += changeLocalLethality;
		country.govLocalCorpseTransmission += changeCorpseTransmission;
		country.govPublicOrder += changePublicOrder;

		if (changeAirBorders != 0)
		{
			country.airportStatus = changeAirBorders > 0 && country.hasAirports;
		}
		if (changeSeaBorders != 0)
		{
			country.portStatus = changeSeaBorders > 0 && country.hasPorts;
		}
		if (changeLandBorders != 0)
		{
			country.borderStatus = changeLandBorders > 0;
		}

		country.localHumanCombatStrengthMax += changeMaxCombatStrength;
		country.localHumanCombatStrength += changeCombatStrength;
		if (country.localHumanCombatStrengthMax > 0f && country.localHumanCombatStrength > country.localHumanCombatStrengthMax)
		{
			country.localHumanCombatStrength = country.localHumanCombatStrengthMax;
		}
		if (country.localHumanCombatStrength < 0f)
		{
			country.localHumanCombatStrength = 0f;
		}

		if (localDisease != null && changeResearchAllocation != 0f)
		{
			localDisease.cureResearchAllocation = UnityEngine.Mathf.Max(0f, localDisease.cureResearchAllocation + changeResearchAllocation);
		}
		if (changeAllowGovAction != 0)
		{
			country.govActionsAllowed = changeAllowGovAction > 0;
		}
	}

	/// <summary>The news headline, with every %s standing for the country's name.</summary>
	public ParameterisedString GetNewsMessage()
	{
		List<string> parameters = new List<string>();
		string text = newsContent ?? actionName ?? id;
		for (int at = text.IndexOf("%s"); at >= 0; at = text.IndexOf("%s", at + 2))
		{
			parameters.Add("country.name");
		}
		return new ParameterisedString(text, parameters.ToArray());
	}
}
