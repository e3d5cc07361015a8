/*
 * Turns a Disease into indented key:value text: a global section of fixed fields, a blank line,
 * then a disease_tech section with one block per technology. The technology blocks are built by
 * reflection over the public fields of Technology. A field added to Technology therefore appears
 * in the output under its snake_case name without changes here, unless it is a string list, a
 * texture or id.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using System.Reflection;

public static class DiseaseExporter
{
    /// <summary>
    /// Globals are written before technologies, and the text is copied out before the writer is
    /// disposed.
    /// </summary>
    public static string StartExport(Disease currentDisease)
    {
        string outString = string.Empty;
        using (StringWriter sw = new StringWriter())
        {
            WriteDiseaseGlobals(sw, currentDisease);
            WriteDiseaseTechStats(sw, currentDisease);
            outString = sw.ToString();
        }
        
        return outString;
    }

 
    private static void WriteDiseaseGlobals(StringWriter sw, Disease currentDisease)
    {
        // Values pass through the writer's composite formatting, so numbers use the current
        // culture's format.
        sw.WriteLine("global:");
        sw.WriteLine(" global_air_rate:{0}", currentDisease.globalAirRate);
        sw.WriteLine(" global_sea_rate:{0}", currentDisease.globalSeaRate);
        sw.WriteLine(" global_land_rate:{0}", currentDisease.globalLandRate);
        sw.WriteLine(" global_infectiousness:{0}", currentDisease.globalInfectiousness);
        sw.WriteLine(" global_infectiousness_max:{0}", currentDisease.globalInfectiousnessMax);
        sw.WriteLine(" global_severity:{0}", currentDisease.globalSeverity);
        sw.WriteLine(" global_severity_max:{0}", currentDisease.globalSeverityMax);
        sw.WriteLine(" global_lethality:{0}", currentDisease.globalLethality);
        sw.WriteLine(" global_lethality_max:{0}", currentDisease.globalLethalityMax);
        sw.WriteLine(" wealthy:{0}", currentDisease.wealthy);
        sw.WriteLine(" poverty:{0}", currentDisease.poverty);
        sw.WriteLine(" urban:{0}", currentDisease.urban);
        sw.WriteLine(" rural:{0}", currentDisease.rural);
        sw.WriteLine(" hot:{0}", currentDisease.hot);
        sw.WriteLine(" cold:{0}", currentDisease.cold);
        sw.WriteLine(" humid:{0}", currentDisease.humid);
        sw.WriteLine(" arid:{0}", currentDisease.arid);
        sw.WriteLine(" mutation:{0}", currentDisease.mutation);
        sw.WriteLine(" land_transmission:{0}", currentDisease.landTransmission);
        sw.WriteLine(" sea_transmission:{0}", currentDisease.seaTransmission);
        sw.WriteLine(" air_transmission:{0}", currentDisease.airTransmission);
        sw.WriteLine(" corpse_transmission:{0}", currentDisease.corpseTransmission);
        sw.WriteLine(" nexus_min_infect:{0}", currentDisease.nexusMinInfect);
        sw.WriteLine(" nexus_bonus_gene:{0}", currentDisease.nexusBonusGene);
        sw.WriteLine(" global_infectiousness_top_multipler:{0}", currentDisease.globalInfectiousnessTopMultipler);
        sw.WriteLine(" global_infectiousness_bottom_value:{0}", currentDisease.globalInfectiousnessBottomValue);
        sw.WriteLine(" global_severity_top_multipler:{0}", currentDisease.globalSeverityTopMultipler);
        sw.WriteLine(" global_severity_bottom_value:{0}", currentDisease.globalSeverityBottomValue);
        sw.WriteLine(" global_lethality_top_multipler:{0}", currentDisease.globalLethalityTopMultipler);
        sw.WriteLine(" global_lethality_bottom_value:{0}", currentDisease.globalLethalityBottomValue);
        sw.WriteLine(" cure_requirement_base_multipler:{0}", currentDisease.cureRequirementBaseMultipler);
        sw.WriteLine(" infected_points_pot_change:{0}", currentDisease.infectedPointsPotChange);
        // The blank line separates the global section from disease_tech.
        sw.WriteLine();
    }


    /// <summary>
    /// Holds the tech key templates in the same two-space key:{0} layout that the reflection loop
    /// writes.
    /// </summary>
    private static List<string> CreateDiseaseTechStats()
    {
	    //disease_tech_stats
	    List<string> strs = new List<string> {
		    "  name:{0}",
		    "  grid_type:{0}",
		    "  grid_position:{0}",
		    "  base_graphic:{0}",
            "  graphic_overlay:{0}",
            "  tech_overlay:{0}",
		    "  description:{0}",
		    "  tech_requirement_or:{0}",
		    "  tech_requirement_and:{0}",
		    "  start_point:{0}",
		    "  cost:{0}",
		    "  change_to_infectiousness:{0}",
		    "  change_to_severity:{0}",
		    "  change_to_lethality:{0}",
		    "  change_to_land_transmission:{0}",
		    "  change_to_sea_transmission:{0}",
		    "  change_to_air_transmission:{0}",
		    "  change_to_wealthy:{0}",
		    "  change_to_poverty:{0}",
		    "  change_to_urban:{0}",
		    "  change_to_rural:{0}",
		    "  change_to_hot:{0}",
		    "  change_to_cold:{0}",
		    "  change_to_humid:{0}",
		    "  change_to_arid:{0}",
		    "  change_to_corpse_transmission:{0}",
		    "  change_to_cure_base_multiplier:{0}",
		    "  change_to_research_inefficiency_multiplier:{0}",
		    "  preload:{0}",
		    "  devolve_cost_multipler:{0}",
		    "  change_to_mutation:{0}",
		    "  tech_hex_type:{0}"
	    };
	    return strs;
    }
    private static void WriteDiseaseTechStats(StringWriter sw, Disease currentDisease)
    {
        sw.WriteLine("disease_tech:");
        // With no technologies, only the disease_tech header is written.
        foreach (Technology tech in currentDisease.technologies)
        {
            // GetFields without flags returns public fields in no guaranteed order, so the key
            // order follows whatever reflection returns.
            System.Reflection.FieldInfo[] infos = typeof(Technology).GetFields();
            sw.WriteLine(" " + tech.id +":");

            for (int i = 0; i < infos.Length; i++)
            {
                // Lists and textures are left out entirely, because a List<string> would print
                // only its type name through ToString. id is skipped because it already heads the
                // block.
                if(infos[i].FieldType == typeof(List<string> ))
                {
                    continue;
                }
                if (infos[i].FieldType == typeof(Texture2D) )
                {
                    continue;
                }
                if (infos[i].Name == "id")
                {
                    continue;
                }                


                string fieldName = infos[i].Name;

                // Change camel case to underscore
                for (int j = 0; j < fieldName.Length; j++)
                {
                    char c = fieldName.Substring(j, 1)[0];
                    if (char.IsUpper(c))
                    {
                        fieldName = fieldName.Remove(j, 1).Insert(j, "_" + char.ToLower(c));
                    }
                }

                // A null field still writes its key with nothing after the colon, so every block
                // carries the same set of keys.
                if (infos[i].GetValue(tech) != null)
                {
                    // Non-null values are written with their own ToString, so a boolean field
                    // prints True or False.
                    string tmpString = infos[i].GetValue(tech).ToString();
                    sw.WriteLine("  " + fieldName + ":{0}", tmpString);
                }
                else
                {
                    sw.WriteLine("  " + fieldName + ":{0}", "");
                }
            }
            sw.WriteLine();
        }
    }
}
