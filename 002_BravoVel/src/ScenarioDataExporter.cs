/*
 * Flattens line breaks in the scenario's free-text fields into a *ret* marker, then writes a
 * Scenario Information block of one-space key:value lines, with nexus details as two-space
 * sub-keys. The flattened text is assigned back into the passed scenario, so the caller's object
 * keeps the marked text after export.
 */
using System.IO;
using System;

public static class ScenarioDataExporter
{
	/// <summary>
	/// CRLF is replaced first so it becomes one marker rather than two; a lone CR then becomes LF,
	/// and every LF becomes *ret*. Example: a\r\nb\rc turns into a*ret*b*ret*c. Null gives an empty
	/// string.
	/// </summary>
	private static string ReplaceReturnswithLineBreak(string txt)
	{
		if (txt == null) return "";
		txt = txt.Replace("\r\n", "\n");
		txt = txt.Replace("\r", "\n");
		return txt.Replace("\n", "*ret*");
	}
	
	public static string StartExport(Disease plague, Country nexus, ScenarioInformation scenario)
	{
		// A second export of the same object leaves these fields unchanged, since no line breaks
		// remain to replace.
		scenario.scenDescription = ReplaceReturnswithLineBreak(scenario.scenDescription);
		scenario.scenInitPopup1Title = ReplaceReturnswithLineBreak(scenario.scenInitPopup1Title);
		scenario.scenInitPopup2Title = ReplaceReturnswithLineBreak(scenario.scenInitPopup2Title);
		scenario.scenInitPopup1Text = ReplaceReturnswithLineBreak(scenario.scenInitPopup1Text);
		scenario.scenInitPopup2Text = ReplaceReturnswithLineBreak(scenario.scenInitPopup2Text);
		scenario.scenEndMessageTitle = ReplaceReturnswithLineBreak(scenario.scenEndMessageTitle);
		scenario.scenEndMessageText = ReplaceReturnswithLineBreak(scenario.scenEndMessageText);
		scenario.scenEndGameTagline = ReplaceReturnswithLineBreak(scenario.scenEndGameTagline);

		string outString = string.Empty;

		using (StringWriter sw = new StringWriter())
        {    
			sw.WriteLine("Scenario Information:");
			
			sw.WriteLine(" scen_title:{0}", scenario.scenTitle);
			sw.WriteLine(" scen_description:{0}", scenario.scenDescription);
			sw.WriteLine(" scen_icon:{0}", scenario.scenIcon);
			sw.WriteLine(" scen_created_date:{0}", scenario.scenCreatedDate);
			sw.WriteLine(" scen_edited_date:{0}", scenario.scenEditedDate);
			sw.WriteLine(" scen_start_date:{0}", scenario.scenStartDate);
			sw.WriteLine(" scen_name:{0}", scenario.scenName);
			// The scenario's own plague type wins when it is non-empty; otherwise the disease's
			// type is used. With neither, the line is left out.
			if(!String.IsNullOrEmpty(scenario.scenPlagueType))
			{
				sw.WriteLine(" scen_plague_type:{0}", scenario.scenPlagueType);
			}
			else if( plague != null )
			{
				sw.WriteLine(" scen_plague_type:{0}", plague.diseaseType);
			}
			sw.WriteLine(" scen_difficulty:{0}", scenario.scenDifficulty);
			sw.WriteLine(" scen_genes:{0}", scenario.scenGenes);
			
			// Without a nexus country, its id and its infected, dead and zombie counts are all
			// left out.
			if( nexus != null )
			{
					sw.WriteLine(" scen_nexus:{0}", nexus.id);
					sw.WriteLine("  scen_nexus_pop_infected:{0}", nexus.totalInfected);
					sw.WriteLine("  scen_nexus_pop_dead:{0}", nexus.deadPopulation);
					sw.WriteLine("  scen_nexus_pop_zombie:{0}", nexus.totalZombie);
			}
            
            // 0 - no, 1 - yes
            sw.WriteLine(" scen_auto_load:{0}", 0);
            
            sw.WriteLine(" scen_init_popup1_title:{0}", scenario.scenInitPopup1Title);
            sw.WriteLine(" scen_init_popup1_text:{0}", scenario.scenInitPopup1Text);

            sw.WriteLine(" scen_init_popup2_title:{0}", scenario.scenInitPopup2Title);
            sw.WriteLine(" scen_init_popup2_text:{0}", scenario.scenInitPopup2Text);
            
            sw.WriteLine(" scen_end_message_image:{0}", scenario.scenEndMessageImage);
            sw.WriteLine(" scen_end_message_title:{0}", scenario.scenEndMessageTitle);
            sw.WriteLine(" scen_end_message_text:{0}", scenario.scenEndMessageText);
            sw.WriteLine(" scen_end_game_tagline:{0}", scenario.scenEndGameTagline);
            
            // The text is copied out before the writer is disposed.
            outString = sw.ToString();
        }  

        return outString;
	}
}
