/*
 * Reuses the human text's dead slot for crystal terrain figures and adds a crystal population bar.
 * The world view shows total infected and a weighted average string. The country view shows
 * infected and either a localised disrupted message with the inert object shown, or the country's
 * percentage string. Neither refresh override calls its base version.
 */
using UnityEngine;

public class CHUDXenolithContextSubScreen : CHUDContextSubScreen
{
    public GameObject inert;

    public HudBarObject crystalBar;

    protected override void RefreshContextWorld()
    {
        inert.SetActive(false);

        long infected = mpDisease.GetCurrentTotalInfected();

        currentHumanText.SetInfectedSprite("Infected");
        currentHumanText.SetInfectedText("Infected");
        currentHumanText.SetInfectedNumber(infected.ToString());
        currentHumanText.SetDeadNumber(mpDisease.GetCrystalTerrainWeightedAvgString());
    }

    protected override void RefreshContextCountry()
    {
        currentHumanText.SetInfectedNumber(mpLocalDisease.infectedPopulation.ToString());

        if (mpLocalDisease.country.inertState == global::Country.EInertState.IS_INERT)
        {
            currentHumanText.SetDeadNumber(CLocalisationManager.GetText("Xenolith: Disrupted"));
            inert.SetActive(true);
        }
        else
        {
            currentHumanText.SetDeadNumber(mpLocalDisease.GetCrystalTerrainPercentString());
            inert.SetActive(false);
        }

        // Border icons are refreshed on every country refresh.
        foreach (CountryBorder border in borderIcons)
        {
            border.Refresh();
        }
    }

    protected override void SetBar()
    {
        base.SetBar();
        crystalBar.Population = CreatePopulation(Population.Type.Crystal);
    }
}
