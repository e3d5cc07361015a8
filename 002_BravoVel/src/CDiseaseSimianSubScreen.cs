/*
 * Drives two stage displays on the simian body screen from disease values rather than from the
 * evolved tech itself. Setup resets both displays, and activating the screen calls Set on each.
 * EvolveTech reads the disease and moves each display to a stage from 1 to 7.
 */
using UnityEngine;

public class CDiseaseSimianSubScreen : CDiseaseBodySubScreen {

	public CDiseaseStage human;
	public CDiseaseStage monkey;
	
	public override void SetActive( bool b ) {
		Accessibility.AccessibilityMgr.OnScreenSetActive(this, b);
		base.SetActive(b);
		if(b) {
			// Runs only when the screen is shown, after the base class has handled activation.
			human.Set();
			monkey.Set();
		}
	}
	
	public override void Setup() {
		base.Setup();	
		
		human.Reset();
		monkey.Reset();
	}
	
	
	public override void EvolveTech( Disease d, Technology tech, bool devolve, int cost ) {
		int stage = 1;
		// The human stage comes from the sum of max severity and max lethality. For example, 12 +
		// 28 = 40 is above 30 but not above 50, so the stage is 5. A sum of 5 or less leaves it at
		// 1.
		if ((d.globalSeverityMax + d.globalLethalityMax) > 75)
		{
			stage = 7;
		}
		else if ((d.globalSeverityMax + d.globalLethalityMax) > 50)
		{
			stage = 6;
		}
		else if ((d.globalSeverityMax + d.globalLethalityMax) > 30)
		{
			stage = 5;
		}
		else if ((d.globalSeverityMax + d.globalLethalityMax) > 18)
		{
			stage = 4;
		}
		else if ((d.globalSeverityMax + d.globalLethalityMax) > 10)
		{
			stage = 3;
		}
		else if ((d.globalSeverityMax + d.globalLethalityMax) > 5)
		{
			stage = 2;
		}
		
		
		// SetCurrentStage is called only when the stage differs from the current one.
		if (stage != human.currentStage ) {
			human.SetCurrentStage(stage);
		}


		int stage2 = 1;
		// Intelligence uses its own thresholds. A value of 4 is above 3 but not above 5, giving
		// stage 4. A value of 0 or less gives stage 1.
		if (d.apeIntelligence > 7)
		{
			stage2 = 7;
		}
		else if (d.apeIntelligence > 6)
		{
			stage2 = 6;
		}
		else if (d.apeIntelligence > 5)
		{
			stage2 = 5;
		}
		else if (d.apeIntelligence > 3)
		{
			stage2 = 4;
		}
		else if (d.apeIntelligence > 1)
		{
			stage2 = 3;
		}
		else if (d.apeIntelligence > 0)
		{
			stage2 = 2;
		}
		
		if (stage2 != monkey.currentStage) {
			monkey.SetCurrentStage(stage2);
		}

	}
}
