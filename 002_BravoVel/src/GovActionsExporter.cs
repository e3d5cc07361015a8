/*
 * Writes every GovernmentAction in list order under a government_actions header. Each action is a
 * one-space line holding its name, followed by two-space key:value lines and a closing blank line.
 * Keys are snake_case forms of the fields, grouped as trigger priorities, conditions, the random
 * flag, local disease changes, country changes and news settings. An empty list yields only the
 * header, and a null list throws at the foreach.
 */
using System.Collections.Generic;
using System.IO;

public static class GovActionsExporter
{
    private static StreamWriter sr;

    public static string StartExport(List<GovernmentAction> govActions)
    {
        string outString = string.Empty;
        using (StringWriter sw = new StringWriter())
        {
	        sw.WriteLine("government_actions:");
	        foreach( GovernmentAction action in govActions )
	        {
		        // The name is written twice: once bare as the block's key, and again as the
		        // action_name field.
		        sw.WriteLine(" {0}", action.actionName);
	            sw.WriteLine("  action_name:{0}", action.actionName);
	            // Each value passes through the writer's composite formatting, so numbers follow
	            // the current culture and a null value leaves the text after the colon empty.
	            sw.WriteLine("  trigger_local_priority:{0}", action.triggerLocalPriority);
	            sw.WriteLine("  trigger_global_priority:{0}", action.triggerGlobalPriority);
	            sw.WriteLine("  condition_population_dead:{0}", action.conditionPopulationDead);
	            sw.WriteLine("  condition_population_zombie:{0}", action.conditionPopulationZombie);
	            sw.WriteLine("  condition_population_dead_or_zombie:{0}", action.conditionPopulationDeadOrZombie);
	            sw.WriteLine("  condition_disease_severity:{0}", action.conditionDiseaseSeverity);
	            sw.WriteLine("  condition_is_fort:{0}", action.conditionIsFort);
	            sw.WriteLine("  condition_zday_done:{0}", action.conditionZdayDone);
	            sw.WriteLine("  condition_zday:{0}", action.conditionZday);
	            sw.WriteLine("  condition_action_not_taken:{0}", action.conditionActionNotTaken);
	            sw.WriteLine("  condition_action_taken:{0}", action.conditionActionTaken);
	            sw.WriteLine("  condition_tech_researched:{0}", action.conditionTechResearched);
	            sw.WriteLine("  condition_has_airport:{0}", action.conditionHasAirport);
	            sw.WriteLine("  condition_has_port:{0}", action.conditionHasPort);
	            sw.WriteLine("  condition_random:{0}", action.conditionRandom);

	            sw.WriteLine("  random_increase_flag:{0}", action.randomIncreaseFlag);

	            sw.WriteLine("  change_local_infectiousness:{0}", action.changeLocalInfectiousness);
	            sw.WriteLine("  change_local_severity:{0}", action.changeLocalSeverity);
	            sw.WriteLine("  change_local_lethality:{0}", action.changeLocalLethality);

	            sw.WriteLine("  change_air_borders:{0}", action.changeAirBorders);
	            sw.WriteLine("  change_sea_borders:{0}", action.changeSeaBorders);
	            sw.WriteLine("  change_land_borders:{0}", action.changeLandBorders);
	            sw.WriteLine("  change_combat_strength:{0}", action.changeCombatStrength);
	            sw.WriteLine("  change_max_combat_strength:{0}", action.changeMaxCombatStrength);
	            sw.WriteLine("  change_corpse_transmission:{0}", action.changeCorpseTransmission);
	            sw.WriteLine("  change_public_order:{0}", action.changePublicOrder);
	            sw.WriteLine("  change_research_allocation:{0}", action.changeResearchAllocation);
	            sw.WriteLine("  change_allow_gov_action:{0}", action.changeAllowGovAction);

	            sw.WriteLine("  news_flag:{0}", action.newsFlag);
	            sw.WriteLine("  news_priority:{0}", action.newsPriority);
	            sw.WriteLine("  news_content:{0}", action.newsContent);

	            sw.WriteLine("  news_category:{0}", action.newsCategory);
	            // The blank line closes one action's block, so the next name line starts a new
	            // block.
	            sw.WriteLine();
	        }
	        // The text is copied out before the using block disposes the writer.
	        outString = sw.ToString();
		}
		return outString;
    }
}
