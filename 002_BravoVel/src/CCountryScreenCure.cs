/*
 * Shows a country in cure mode, where figures stay hidden until the local player's disease has
 * intel on the country. Refresh marks borders unknown and enables the blocker objects while intel
 * is missing, then runs the base refresh. SetStats writes placeholders in that case. The title
 * adds a localised continent tag for countries that need one, and the chart uses four slices
 * including recovered people.
 */
using System.Collections.Generic;
using UnityEngine;

public class CCountryScreenCure : CCountryScreen {
	public List<GameObject>	intelBlockers;
	public UILabel 			chartBlockerPopulation;
	public UILabel nonCompliance;
	public UILabel fatalityRate;

	public override void Refresh() {

		Disease disease = CNetworkManager.network.LocalPlayerInfo.disease;
		LocalDisease localDisease = Country.GetLocalDisease(disease);

		// borders
		foreach(CountryBorder border in mpBorders) {
			// Borders and blockers both follow hasIntel, so they appear and disappear together.
			border.unknown = !localDisease.hasIntel;
		}
		
		// Block the content.
		for (int i = 0; i < intelBlockers.Count; i++) {
			intelBlockers[i].SetActive (!localDisease.hasIntel);
		}
		
		base.Refresh();
	}

	public override void SetCountryTitle() {

		// Some countries need a continent tag.
		if (Country.CheckUsesContinentTag(mpCountry.id) == false) {
			// ?? "" leaves an empty title when the lookup returns null.
			TitleText.text = CLocalisationManager.GetText(mpCountry.name) ?? "";
		}
		else {
			string continentText = CLocalisationManager.GetText(Country.GetContinentTag(mpCountry.continentType));
			TitleText.text = CLocalisationManager.GetText(mpCountry.name) + " – " + continentText;
		}
	}

	public override void SetChart() {
		float[] factors = new float[4];
		factors[0] = mpCountry.totalHealthy;
		factors[1] = mpLocalDisease.infectedPopulation;
		factors[2] = mpCountry.totalDead;
		// The fourth slice counts healthy recovered people; both population labels show the
		// original population.
		factors[3] = mpCountry.healthyRecoveredPopulation;
		Chart.SetFactors(factors);
		chartPopulation.text = mpCountry.originalPopulation.ToString();
		chartBlockerPopulation.text = mpCountry.originalPopulation.ToString();
	}

	public override void SetStats() {

		// Fix buggy behaviour at the start of cure mode.
		if (statsZombieObject.activeSelf == false) {
			statsZombieObject.SetActive(true);
		}

		if (!mpLocalDisease.hasIntel)
		{
			statsHealthyValue.text = "???";
			statsInfectedValue.text = "???";
			statsDeadValue.text = "???";
			statsZombieValue.text = "???";
			fatalityRate.text = "";
			nonCompliance.text = "";
		}
		else {
			statsHealthyValue.text = mpCountry.totalHealthy.ToString();
			statsInfectedValue.text = mpLocalDisease.infectedPopulation.ToString();
			statsDeadValue.text = mpCountry.deadPopulation.ToString();			
			statsZombieValue.text = mpCountry.healthyRecoveredPopulation.ToString();


			fatalityRate.text = CUtils.FormatPercentSignificantDigits (mpLocalDisease.localEstimatedDeathRate * 100f) + "%";
		
			// Example: compliance 0.75 gives (1 - 0.75) * 100 = 25, shown as "25%"; a compliance
			// above 1 would go negative and is clamped to 0.
			nonCompliance.text = Mathf.Clamp((int)((1f - mpLocalDisease.compliance) * 100f), 0, 100) + "%";
		}
	}
}
