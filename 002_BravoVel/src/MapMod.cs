using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using System.Text;

public class MapMod
{
	public string ident;
	public string title;
	public bool disabled;
	public bool display_hide;
	public string description;
	public string ingame_description;
	[NonSerialized()]
	public int ambition; // use to denote actual stage of ambition from very easy to very hard
	[NonSerialized()]
	public bool isAmbitionMapmod; // used to flag the mapmod as ambition or "other"
	public string base_graphic;
	public string graphic_overlay;
	public bool auto_selectable = true;
	public string tech_hex_type;
	[NonSerialized()]
	string generatedLanguage = "";

	// weighting of this mapmod (probability of being chosen)
	public float odds = 1.0f;
	// these settings will control when mapmods are able to be available
	public float ambition_min = -1;
	public float ambition_max = float.MaxValue;
	public string required_modifiers_and_not;
	public string required_modifiers_and;
	public string odds_category_increase;
	
	public MapMod() 
	{}

	public MapMod(string id)
	{
	    ident = id;
	}

	public string GetTitle()
	{   
	    if (isAmbitionMapmod) {
	        GenerateAmbitionDescription();
	        return title;
	    } else {
	        return CLocalisationManager.GetText(title);   
	    }
	}
	
	public string GetDescription()
	{
   	    if (isAmbitionMapmod) {
	        GenerateAmbitionDescription();
	        return description;
	    } else {
	    	return CLocalisationManager.GetText(description);
    	}
	}
	
	void GenerateAmbitionDescription()
	{
	    // Rebuilt only when the active language differs from the one last used, so the localized
	    // title and challenge lists follow a language switch without regenerating on every call.
	    if (generatedLanguage != CLocalisationManager.ActiveLanguage) {
	        generatedLanguage = CLocalisationManager.ActiveLanguage;
	        // For ambition 3 this yields the localized "Biosecurity Level:" text, a space and then
	        // 3.
	        title = CLocalisationManager.GetText("Biosecurity Level:") + " " + ambition; 
            if (ambition == 1) {
                description = CLocalisationManager.GetText("Business as usual...");
                ingame_description = CLocalisationManager.GetText("\nBusiness as usual...");
                return;
            } else {                                                
                StringBuilder display_text = new StringBuilder();
                StringBuilder ingame_text = new StringBuilder();
                List<string> lines_to_gen = new List<string>();
                
    		    // Entries come in pairs of a localized name and its marker, so index 1 is the
    		    // first marker, 3 the second and 5 the third.
    		    if (ambition >= 2) {
    		        lines_to_gen.Add(CLocalisationManager.GetText("Preparedness"));   
    		        lines_to_gen.Add("▲\n");
    		    }
    		    if (ambition >= 3) {
    		        lines_to_gen.Add(CLocalisationManager.GetText("Public Compliance"));   
    		        lines_to_gen.Add("▲\n");
    		    }
    		    if (ambition >= 4) {
    		        lines_to_gen.Add(CLocalisationManager.GetText("Research Capability"));   
    		        lines_to_gen.Add("▲\n");
    		    }
    		    if (ambition >= 5) {
    		        // Upgrades the Preparedness marker to a double arrow; it relies on ambition 2
    		        // having added that entry before it.
    		        lines_to_gen[1] = "▲ ▲\n";   
    		    }
    		    if (ambition >= 6) {
    		        lines_to_gen.Add(CLocalisationManager.GetText("Random Testing"));   
    		        lines_to_gen.Add("☑\n");
    		    }
    		    if (ambition >= 7) {
    		        // Upgrades the Public Compliance marker added at ambition 3.
    		        lines_to_gen[3] = "▲ ▲\n";   
    		    }
    		    if (ambition >= 8) {
    		        lines_to_gen.Add(CLocalisationManager.GetText("Contact Tracing"));   
    		        lines_to_gen.Add("☑\n");
    		    }
    		    if (ambition >= 9) {
    		        // Upgrades the Research Capability marker added at ambition 4.
    		        lines_to_gen[5] = "▲ ▲\n";   
    		    }
    		    if (ambition >= 10) {
    		        lines_to_gen.Add(CLocalisationManager.GetText("Healthcare Investment"));   
    		        lines_to_gen.Add("☑\n");
    		    }
    		    // Steps by two because each challenge takes a name entry and a marker entry.
    		    for (int i = 0; i < lines_to_gen.Count; i+=2) {
    		        display_text.Append(" ").Append(lines_to_gen[i]).Append(" ").Append(lines_to_gen[i+1]);
	                ingame_text.Append(lines_to_gen[i]).Append(" ").Append(lines_to_gen[i+1]);
	                // Puts a line break between in-game entries but not after the last one, so a
	                // single challenge has no trailing break.
	                if (i != (lines_to_gen.Count - 2) && lines_to_gen.Count > 2) {
    	                ingame_text.AppendLine();
	                }
    		    }
    		    description = display_text.ToString();
    		    ingame_description = ingame_text.ToString();
            }
        }
	}

	public string GetSpriteName()
	{
		// Strips every "_0" and appends one, so "virus_0" and "virus" both give "virus_0";
		// base_graphic must not be null.
		return base_graphic.Trim().Replace("_0","")+"_0";
	
	}
	
	public string GetOverlayName()
	{
		if (string.IsNullOrEmpty(graphic_overlay)) {
			return "";
		}
		return graphic_overlay.Trim();
	
	}
	
	public string[] requiredModifiersAndNotVec {
	    get {
	        // A null or empty value gives one empty string, not an empty array, so callers see a
	        // single blank entry.
	        return (required_modifiers_and_not ?? "").Split(',');
	    }
	}
	
	public string[] requiredModifiersAndVec {
	    get {
	        return (required_modifiers_and ?? "").Split(',');
	    }
	}

	// This is a description of the change in the game this mod will create.
	// It needs to be human readable and may be referencing modifiers on the main menu
	// For example: Climate seasonality will drop to 0
	// If the mod is too complex a description is to be provided as that would go into 'description'
	// and 'ingame_description' can be left blank to make things simpler from a modder point of view.
	public string GetInGameDescription()
	{
		// Falls back to GetDescription when ingame_description is empty, so an ambition mapmod
		// with no in-game text yet calls that path, which generates both texts.
		if (!string.IsNullOrEmpty(ingame_description)) {
	        if (isAmbitionMapmod) {
	            GenerateAmbitionDescription();
	            return ingame_description;
	        } else
    		    return CLocalisationManager.GetText(ingame_description);
    	}
    	else return GetDescription();
	}

	public void Apply(Disease d)
	{
		Debug.Log("Applying map mod with ident "+ident);
	}
	
}
