using UnityEngine;
using System.Reflection;

public class CDiseaseBodySubScreen : IGameSubScreen
{
	// Function to call at Start
	public override void Initialise()
	{
		base.Initialise();
	}

	// Function to call whenever subscreen is opened
	public override void Setup()
	{
		base.Setup();
		// Clearing hasOpened makes the next Refresh re-apply every evolved technology from zero.
		hasOpened = false;
		
		// Reset tweens
		for (int i = 0; i < bodyData.Count; i++)
		{
			BodyData bd = bodyData[i];
			// Values and tweens are zeroed so that re-applying techs does not add on top of
			// earlier shading.
			bd.value = 0;
			
			for (int d = 0; d < bodyData[i].tweens.Count; d++)
			{
				bd.tweens[d].from = 0;
				bd.tweens[d].to = 0;
				bd.tweens[d].alpha = 0;
			}
		}	
	}
	
	// Function to reset and refresh the display
	public virtual void ForceRefresh()
	{
		Setup();
		Refresh();
	}
	
	// Function to refresh
	public override void Refresh()
	{
		base.Refresh();
		// Evolved techs are applied once per opening. Later refreshes leave the shading as it is.
		if (!hasOpened)
		{
			hasOpened = true;
			
			// Re-apply the evolutions that are already evolved
			Disease d = CGameManager.localPlayerInfo.disease;

			Technology tech;
			foreach (string t in d.techEvolved)
			{
				tech = d.GetTechnology(t);
				EvolveTech(d, tech, false, d.evoPointsSpent);
			}
			
			if (bgPanel != null)
			{
				bgPanel.enabled = !d.isFrozenVirus;
			}	
		}
	}

	// Function to get the evolution amount for a body part
	public virtual float GetEvolutionAmount(EBodyParts p)
	{
		BodyData bd = bodyData.Find( (BodyData a) => a.part == p);
		if (bd != null)
		{
			return bd.value;
		}
		return 0;	
	}
	
	// Function to evolve a technology
	public virtual void EvolveTech(Disease d, Technology tech, bool devolve, int cost)
	{
		BodyData bd;
		EBodyParts[] parts = (EBodyParts[]) System.Enum.GetValues(typeof(EBodyParts));
		System.Type type = tech.GetType();
		
		FieldInfo f;
		float availableEvo;
		
		for (int v = 0; v < parts.Length; v++)
		{
			// Shading is read by reflection from a field named "shading" plus the part name, e.g.
			// shadingLungs. A tech without that field leaves the part alone. The field must be a
			// float, or the unboxing cast throws.
			f = type.GetField ("shading" + parts[v]);
			if (f != null)
			{
				availableEvo = ((float) f.GetValue(tech)) * ((devolve)? -1 : 1);
				
				if (availableEvo != 0)
				{
					// Technologies shade parts of the body by their shading value for that part
					// When they are being devolved, the shading is subtracted again
					for (int d2 = 0; d2 < bodyData.Count; d2++)
					{
						bd = bodyData[d2];
						if (bd.part == parts[v])
						{
							// Shading is in percent: a value of 25 adds 0.25. bd.value itself is
							// not clamped, so devolving subtracts exactly what evolving added.
							// Only the tween targets are clamped to 0..1.
							bd.value += availableEvo * 0.01f;
							
							float value = Mathf.Clamp(bd.value, 0, 1);
							for (int d3 = 0; d3 < bd.tweens.Count; d3++)
							{
								bd.tweens[d3].to = value; 
								// The tweens run from half to the full clamped value, e.g. 0.6
								// gives 0.3 to 0.6.
								bd.tweens[d3].from =  value * 0.5f;
							}
						}
					}
				}
			}
		}
	}
	
	[System.Serializable]
	public class BodyData
	{
		public EBodyParts part;
		public System.Collections.Generic.List<TweenAlpha> tweens; // maps tweens/alpha updating object to a body part
		public float value; // accumulated shading of this body part/system from evolved technologies
	}

	public UISprite bgPanel;	
	public System.Collections.Generic.List<BodyData> bodyData; // stores data on all body parts
	
	private bool hasOpened;

	public enum EBodyParts 
	{
		// Body Parts
		Head,
		Chest,
		Legs,
		Arms,
		Abs,
		Skin,
		// Internal
		Stomach,
		Lungs,
		Heart,
		Kidneys,
		Brains,
		Liver,
		Intestines,
		Tumours,
		Neurax,
		Necroa
	};
	
}
