/*
 * Lays out a fixed grid of tech hexes and fills it with the current disease's technologies of one
 * grid type. It also handles selecting and deselecting them. Initialise builds the hexes once,
 * keyed by grid positions 1 to 55. Refresh hides every hex, shows the techs that are evolved or
 * evolvable, then marks hidden techs next to a shown hex as almost available. TechSelected moves
 * the selection highlight, previews the tech and switches the disease screen's upgrade sub-screen.
 * LateUpdate clears the selection when a click lands elsewhere; the hasClicked flag stops it
 * clearing a selection made in the same frame.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Collections;

public class CTechTreeSubScreen : IGameSubScreen 
{
	public Technology.ETechType 			techType = Technology.ETechType.ESpread;
	private Technology 						lastTech = null;
	private bool							hasClicked = false;

	public TechHex 							techHexPrefab = null;

	private 	CDiseaseScreen 				diseaseScreen 			= null;
	private 	CDiseaseTechOverviewSubScreen		overviewSubScreen 			= null;
	private 	CUpgradeSubScreen 			upgradeSubScreen 			= null;

	public 		Transform 					techTreeContainer 		= null;
	
	/// <summary>
	/// Keyed by tech grid position, which is the loop index 1 to 55, not the layout slot.
	/// </summary>
	private IDictionary<int, TechHex>  hexes = new Dictionary<int, TechHex>();

	public override void Initialise()
	{
		base.Initialise();

		diseaseScreen = gameScreen as CDiseaseScreen;
		
		
		int iHexWidth = 163;
		int iHexHeight = 94;


		int max = 55;
		
		for (int index = 1; index <= max; index++)
		{
			
			int newIndex = index - 1;
			// Skips one slot after every 11 hexes, so odd columns hold five hexes and even columns
			// six. Index 12 gives slot 12, not 11.
			newIndex += newIndex/11;

			float x = 0.5f * iHexWidth * (newIndex/6);
			// Column is slot/6 and row is slot%6, with odd columns shifted down half a hex. Slot 7
			// is column 1, row 1: x = 81.5 and y = 94 + 47 = 141.
			float y = (newIndex%6) * iHexHeight + ((newIndex/6)%2 * iHexHeight/2);
			
			TechHex hex = Instantiate(techHexPrefab, techTreeContainer.position, techTreeContainer.rotation);
			
			hex.transform.parent = techTreeContainer;
			hex.transform.localPosition = new Vector3(x, -y, 0.0f);
			hex.transform.localScale = techHexPrefab.transform.localScale;
			hex.techScreen = this;
			
			hex.name = "TechHex: " + newIndex;
			
			hex.SetSelected(false);
			hex.SetVisibility(false);
			
			hexes[index] = hex;
		}
	}

	public override void SetActive(bool b)
	{
		Accessibility.AccessibilityMgr.OnScreenSetActive(this, b);
		
		base.SetActive(b);

		//fetch the overview screen if we haven't yet
		if(overviewSubScreen == null)
		{
			// The sibling sub-screens are looked up only while still null, on the first SetActive
			// call.
			overviewSubScreen = diseaseScreen.subScreens.Find(a => a is CDiseaseTechOverviewSubScreen) as CDiseaseTechOverviewSubScreen;
		}

		if(upgradeSubScreen == null)
		{
			upgradeSubScreen = diseaseScreen.subScreens.Find(a => a is CUpgradeSubScreen) as CUpgradeSubScreen;
		}

		// Clears any tech preview on both showing and hiding.
		diseaseScreen.PreviewTech(null);

		if(b)
		{
			overviewSubScreen.SetTechType(techType);

			foreach (var hex in hexes.Values)
			{
				hex.SetSelected(false);
			}

			Refresh();

            if(CGameManager.IsTutorialGame)
            {
                if(BravoVel.TutorialSystem.IsModuleActive("12B"))
                {
                    BravoVel.PIETutorialSystem ps = BravoVel.TutorialSystem.Instance as BravoVel.PIETutorialSystem;
					ps.StartCoroutine(ps.UpdateTutorial());						
                }

                if(BravoVel.TutorialSystem.IsModuleActive("C4") || 
                BravoVel.TutorialSystem.IsModuleActive("C14") || 
                BravoVel.TutorialSystem.IsModuleActive("C22") || 
                BravoVel.TutorialSystem.IsModuleActive("C35") ||
                BravoVel.TutorialSystem.IsModuleActive("C38") ||
                BravoVel.TutorialSystem.IsModuleActive("C52"))
                {
					BravoVel.PIETutorialSystem ps = BravoVel.TutorialSystem.Instance as BravoVel.PIETutorialSystem;
					ps.StartCoroutine(ps.UpdateTutorial());						
				}
            }
		}
	}
	
	public override void Refresh()
	{
		base.Refresh();
		
		// Hexes still in this list after the first pass have no tech shown and may be marked
		// almost available.
		var remainingHexes = new List<TechHex>(hexes.Values);
		
		foreach (var hex in remainingHexes)
		{
			hex.SetVisibility(false);
		}
		
		Disease disease = diseaseScreen.disease;

		Disease otherDisease = null;
		if(CGameManager.gameType == IGame.GameType.CoopMP)
		{
			otherDisease = (CGameManager.game as CooperativeGame).GetTheirDisease();
		}
		
		for (int i = 0; i < disease.technologies.Count; i++)
		{
			Technology technology = disease.technologies[i];
			if (technology.gridType != techType) continue;

			if (!disease.IsTechEvolved(technology) && !disease.CanEvolve(technology)) {
				continue;
			}
			
			if (technology.gridPosition == 99) continue;
			
			if (!hexes.ContainsKey(technology.gridPosition)) {
				Debug.Log("NO HEX FOR: " + technology.gridPosition + " for tech: " + technology.name);
				continue;
			}
			
			
			if(CGameManager.gameType == IGame.GameType.CoopMP)
			{
				// In co-op the partner's disease supplies the second evolved flag. The last
				// argument says whether the cost is affordable now.
				hexes[technology.gridPosition].SetTechCoop(disease, technology, disease.IsTechEvolved(technology), otherDisease.IsTechEvolved(technology), disease.GetEvolveCost(technology) <= disease.evoPoints);
			}
			else
			{
				hexes[technology.gridPosition].SetTech(disease, technology, disease.IsTechEvolved(technology), disease.GetEvolveCost(technology) <= disease.evoPoints);
			}

			remainingHexes.Remove(hexes[technology.gridPosition]);
		}
		
		//highlight hexes that are not event locked and are next to new evolvable ones but not yet evolvable

		for (int i = 0; i < disease.technologies.Count; i++)
		{
			Technology technology = disease.technologies[i];
			
			if (technology.eventLocked) continue;
			
			if (technology.gridType != techType) continue;
			
			if (!hexes.ContainsKey(technology.gridPosition)) continue;
			
			if (hexes[technology.gridPosition].visible) continue;
			
			//for a hex to be near another hex, it has to be +/-1,+/-5,+/-6 (depending on where it lies on the grid)
			
			int[] neighbours = {-1,1,-6,-5,5,6};
			// Converts the grid position to a layout slot the same way Initialise does, to find
			// the column and row.
			int index = technology.gridPosition - 1;

			index = index + (index/11);

			// The first branch is for odd (shifted) columns, with rows 0 to 4; the else branch is
			// for even columns, with rows 0 to 5. A zero offset marks a neighbour to skip.
			if ((index % 12) >= 6)
			{
				//remove first
				if (index % 6 == 0) {
					neighbours[0] = 0;
				}
				//remove last
				else if (index % 6 == 4) {
					neighbours[1] = 0;
				}
			}
			else
			{
				//remove first
				if (index % 6 == 0) {
					neighbours[0] = 0;
					neighbours[2] = 0;
					neighbours[4] = 0;
				}
				//remove last
				else if (index % 6 == 5) {
					neighbours[1] = 0;
					neighbours[3] = 0;
					neighbours[5] = 0;
				}
			}

			
			
			foreach (var neighbour in neighbours)
			{
				if (neighbour == 0) continue;
				
				// Offsets apply to grid positions. For position 7 (slot 6, odd column, top row),
				// -1 is dropped and the search checks 8, 1, 2, 12 and 13.
				int searchIndex = technology.gridPosition + neighbour;
				if (searchIndex >= 0 && hexes.ContainsKey(searchIndex) && hexes[searchIndex].visible)
				{
					// A hex already given a tech in the first pass is left as it is.
					if (!remainingHexes.Contains(hexes[technology.gridPosition]))
					{
						break;
					}
					
					hexes[technology.gridPosition].SetAlmostAvailable();
					remainingHexes.Remove(hexes[technology.gridPosition]);
					
					break;
				}
				
			}
		}
	}






	public void TechSelected(Technology tech, TechHex hex = null)
	{

        // During the tutorial, some active modules block every selection, and 13B and 13C accept
        // only "Livestock 1".
        if(CGameManager.IsTutorialGame && BravoVel.TutorialSystem.Instance != null)
        {
            if(!CUpgradeSubScreen.CanSelectTech(tech))
            {
                return;
            }

            if(BravoVel.TutorialSystem.IsModuleActive("13A") || 
            BravoVel.TutorialSystem.IsModuleActive("14A") || 
            BravoVel.TutorialSystem.IsModuleActive("14B"))
            {
                return;
            }

            if(BravoVel.TutorialSystem.IsModuleActive("13B") && tech != null && tech.name == "Livestock 1")
            {
                BravoVel.PIETutorialSystem ps = BravoVel.TutorialSystem.Instance as BravoVel.PIETutorialSystem;
                ps.StartCoroutine(ps.UpdateTutorial());
            }
            else if(BravoVel.TutorialSystem.IsModuleActive("13B") || BravoVel.TutorialSystem.IsModuleActive("13C"))
            {
                if(tech == null || tech.name != "Livestock 1")
                {
                    return;
                }
            }
        }


		if (lastTech != null && hexes[lastTech.gridPosition] != null)
		{
			hexes[lastTech.gridPosition].SetSelected (false);

		}
		
		if (tech != null && hexes[tech.gridPosition] != null)
		{
			// Tells LateUpdate that this frame's click selected a hex, so it does not clear the
			// selection.
			hasClicked = true;
			hexes[tech.gridPosition].SetSelected(true);
		}

		// The click sound plays only when the selection changes.
		if(lastTech != tech && CSoundManager.instance != null)
		{
			CSoundManager.instance.PlaySFX("buttonclick");
		}
		
		lastTech = tech;
		
		diseaseScreen.PreviewTech(tech);
		
		upgradeSubScreen.SetUpgrade(hex, lastTech, diseaseScreen.disease);

		// A null tech sends the disease screen back to its default upgrade sub-screen.
		diseaseScreen.SetActiveSubScreen(tech == null ? diseaseScreen.diseaseUpgradeDefault : diseaseScreen.diseaseUpgradeScreen);
	}
	
	private void LateUpdate()
	{
		// A left release or controller select that did not select a hex clears the selection,
		// unless the pointer is over UI. Otherwise a right-button press clears it.
		if (!hasClicked && (Input.GetMouseButtonUp(0) || CSteamControllerManager.instance.GetActionUp(ESteamControllerDigitalAction.disease_select)))
		{
			if (!CUIManager.instance.IsHovering())
			{
				TechSelected(null);
			}
		}
		else if (Input.GetMouseButtonDown(1))
		{
			TechSelected(null);
		}
		
		// The flag is reset every frame, so it covers only the frame in which the selection
		// happened.
		hasClicked = false;
	}

}
