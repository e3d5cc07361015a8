/*
 * Limits the inherited stage display to a window of stages. Before the tech with id
 * "cytopathic_reanimation", stages run from 1 to zombieActiveState-1 (1 to 3 by default); that
 * tech jumps to zombieActiveState and opens the window up to costBounds.Length.
 */
using UnityEngine;

public class CDiseaseNecroaSubScreen : CDiseaseNeuraxSubScreen
{
	private int currentMin;

	private int currentMax;

	public override void Setup()
	{
		base.Setup();
		this.currentMin = 1;
		this.currentMax = this.zombieActiveState - 1;
	}

	public override void ForceRefresh()
	{
		// Resets to stage 1 and redraws, without replaying the spent points through EvolveTech.
		this.Setup();
        this.Refresh();
    }

	public override void EvolveTech(Disease d, Technology tech, bool devolve, int cost)
	{
		int num = this.currentStage;
		if (tech.id == "cytopathic_reanimation")
		{
			this.currentMin = this.zombieActiveState;
			this.currentMax = this.costBounds.Length;
			this.currentStage = this.zombieActiveState;
		}
		else if (devolve)
		{
			if (this.currentStage >= this.currentMin + 1 && cost < this.costBounds[this.currentStage - 1])
			{
				this.currentStage--;
			}
		}
		else if (this.currentStage < this.currentMax && (this.currentStage < this.costBounds.Length && cost >= this.costBounds[this.currentStage]))
		{
			this.currentStage++;
		}
		if (num != this.currentStage)
		{
			Debug.Log($"STAGE: {this.currentStage}");
			this.Refresh();
		}
	}

	public int zombieActiveState = 4;
}
