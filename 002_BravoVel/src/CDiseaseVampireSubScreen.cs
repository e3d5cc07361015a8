/*
 * Tracks researched abilities on the vampire screen to pick a stage, and toggles three images and
 * the glow sprites for specific tech ids.
 */
using UnityEngine;

public class CDiseaseVampireSubScreen : CDiseaseNeuraxSubScreen {
	
	int abilitiesResearched = 0;
	
	public GameObject therianthropyImage;
	public GameObject shadowBlessingImage;
	public GameObject bloodRageImage;
	
	/// <summary>
	/// Setup clears the counter and images before Refresh redraws.
	/// </summary>
	public override void ForceRefresh() {
		Setup();
		Refresh();
	}
	
	public override void Setup() {
		base.Setup();
		
		therianthropyImage.SetActive(false);
		shadowBlessingImage.SetActive(false);
		bloodRageImage.SetActive(false);
		
		currentStage = 0;
		abilitiesResearched = 0;
		glowSprite.enabled = false;
		glowSpriteBack.enabled = false;
	}
	
	public override void EvolveTech( Disease d, Technology tech, bool devolve, int cost ) {
		// Holds the stage from before this call, despite its name.
		int oldAbilities = currentStage;
		
		Debug.Log("EVOLVETECH: " + tech.id + " DEVOLVE: " + devolve + " abilities: " + abilitiesResearched );
		if (tech.gridType == Technology.ETechType.ability) {
			if (devolve) {
				abilitiesResearched--;
			}
			else {
				abilitiesResearched++;
			}
			
			// The stage counts the leading costBounds entries that are not above the count. With
			// bounds {1,3,5} and 3 abilities, the stage is 2.
			for(int i = 0; i < costBounds.Length; i++) {
				if(costBounds[i] > abilitiesResearched) {
					break;
				}
				
				currentStage = i + 1;
			}
		}

		// These toggles run whatever the tech's grid type.
		if(tech.id == "therianthropy") {
			therianthropyImage.SetActive(!devolve);
		}
		else if(tech.id == "shadow_blessing") {
			glowSprite.enabled = !devolve;
			glowSpriteBack.enabled = !devolve;
			shadowBlessingImage.SetActive(!devolve);
		}
		else if(tech.id == "blood_rage") {
			bloodRageImage.SetActive(!devolve);
		}
		
		// Refresh runs only if the stage changed.
		if(oldAbilities != currentStage) {
			Debug.Log("STAGE: " + currentStage);
			Refresh();
		}
	}
}
