/*
 * Shows a country for a two-player match. Stats and chart each branch on CanSeeDots: when dots are
 * visible they split infected and killed per player, and otherwise they show one unknown figure
 * that folds the opponent's infected into the healthy count. In testMode, chart factors are
 * replaced by inspector fractions of the original population. A PieChartMP also receives each
 * player's killed count before the factors are set.
 */
using UnityEngine;

public class CCountryScreenMP : CCountryScreen {
	public UILabel		statsInfectedValueP1;
	public UILabel		statsDeadValueP1;		
	public UILabel		statsInfectedValueP2;	
	public UILabel		statsDeadValueP2;	
	public GameObject	statsDefaultObj;	
	public GameObject	statsUnkownObj;
	public UILabel		statsUnknown;
	public UILabel		statsUnknownDead;


	/// <summary>
	/// When testMode is on, testingFactors needs at least six entries, each scaling the original
	/// population.
	/// </summary>
	[Header("Testing")]
	public bool testMode = false;
	public float[] testingFactors;

	public override void Initialise() {
		base.Initialise ();
	}

	public override void Setup() {
		base.Setup();
	}

	public override void SetActive(bool b) {
		Accessibility.AccessibilityMgr.OnScreenSetActive (this, b);
		base.SetActive(b);
	}

	public override void Refresh() {
		base.Refresh();
	}

	public override void SetStats() {
		statsHealthyValue.text = FormatPopulation(mpCountry.totalHealthy);
		statsInfectedValue.text = FormatPopulation(mpCountry.totalInfected);
		statsDeadValue.text = FormatPopulation(mpCountry.deadPopulation);

		// Looked up before branching because both branches read them.
		LocalDisease myLocalDisease = mpCountry.GetLocalDisease(CGameManager.game.GetMyDisease());
		LocalDisease theirLocalDisease = mpCountry.GetLocalDisease(CGameManager.game.GetTheirDisease());

		if (CGameManager.game.CanSeeDots(mpCountry))  {
			statsDefaultObj.SetActive(true);
			statsUnkownObj.SetActive(false);

			statsInfectedValueP1.text = FormatPopulation(myLocalDisease.infectedPopulation);
			statsDeadValueP1.text = FormatPopulation(myLocalDisease.killedPopulation);
			statsInfectedValueP2.text = FormatPopulation(theirLocalDisease.infectedPopulation);
			statsDeadValueP2.text = FormatPopulation(theirLocalDisease.killedPopulation);
		}
		else {
			statsDefaultObj.SetActive(false);
			statsUnkownObj.SetActive(true);

			// Example: 900 healthy plus 50 of the opponent's infected shows 950 as unknown.
			statsUnknown.text = FormatPopulation(mpCountry.totalHealthy + theirLocalDisease.infectedPopulation);
			statsUnknownDead.text = FormatPopulation(myLocalDisease.killedPopulation + theirLocalDisease.killedPopulation);
		}
	}

	public override void SetChart() {
		Disease disease = CGameManager.localPlayerInfo.disease;
		foreach(Disease d in World.instance.diseases) {
			if(disease != d) {
				break;
			}
		}

		LocalDisease myLocalDisease = mpCountry.GetLocalDisease(CGameManager.game.GetMyDisease());
		LocalDisease theirLocalDisease = mpCountry.GetLocalDisease(CGameManager.game.GetTheirDisease());

		// Six slices: healthy, unknown, three infection slices, then combined dead.
		float[] factors = new float[6];

		if (CGameManager.game.CanSeeDots(mpCountry)) {
			factors[0] = mpCountry.totalHealthy;
			factors[1] = 0f;
			// Example: their 40 controlled minus my 10 uncontrolled gives 30.
			factors[2] = theirLocalDisease.controlledInfected - myLocalDisease.uncontrolledInfected;
			// Both players' uncontrolled infected are pooled in the middle slice.
			factors[3] = myLocalDisease.uncontrolledInfected + theirLocalDisease.uncontrolledInfected;
			factors[4] = myLocalDisease.controlledInfected - theirLocalDisease.uncontrolledInfected;
			factors[5] = myLocalDisease.killedPopulation + theirLocalDisease.killedPopulation;
		}
		else {
			factors[0] = 0f;
			// The hidden view puts everything into the unknown slice and zeroes the three
			// infection slices, while still showing combined dead.
			factors[1] = mpCountry.totalHealthy + theirLocalDisease.infectedPopulation;
			factors[2] = 0f;
			factors[3] = 0f;
			factors[4] = 0f;
			factors[5] = myLocalDisease.killedPopulation + theirLocalDisease.killedPopulation;
		}

		if (testMode)
		{
			// proportional pop calc.
			factors[0] = mpCountry.originalPopulation * testingFactors[0];
			// Example: original population 1000 and a factor of 0.5 give 500.
			factors[1] = mpCountry.originalPopulation * testingFactors[1];
			factors[2] = mpCountry.originalPopulation * testingFactors[2];
			factors[3] = mpCountry.originalPopulation * testingFactors[3];
			factors[4] = mpCountry.originalPopulation * testingFactors[4];
			factors[5] = mpCountry.originalPopulation * testingFactors[5];
		}

		// Per-player killed counts are set before SetFactors so the chart has them when the
		// factors arrive.
		if (Chart is PieChartMP) {
			(Chart as PieChartMP).p1Killed = myLocalDisease.killedPopulation;
			(Chart as PieChartMP).p2Killed = theirLocalDisease.killedPopulation;
		}

		Chart.SetFactors(factors);

		// The label shows the original population, not the sum of the factors.
		chartPopulation.text = mpCountry.originalPopulation.ToString();
	}
}
