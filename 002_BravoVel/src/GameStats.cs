using System.Collections.Generic;

/// <summary>
/// One day's figures for a disease, kept in the game's history for the graphs. other is the
/// second disease in a two-player game.
/// </summary>
public class GameStats
{
    public int turn;
    public float infectiousness;
    public float severity;
    public float lethality;
    public float cureProgress;
    public float cureRequirements;
    /// <summary>How far the disease leads its rival; set by multiplayer games.</summary>
    public float geneticDomination;
    public float crystalTerrainWeightedAvg;

    // Cure games, all fractions of 1.
    public float authority;
    public float vaccineResearch;
    public float vaccineProduction;

    public long totalHealthy;
    public long totalInfected;
    public long totalControlledInfected;
    public long totalZombie;
    public long totalDead;
    public long totalKilled;
    /// <summary>Cure games: what the player's intelligence shows, and people in lockdown.</summary>
    public long totalInfectedIntel;
    public long totalDeadIntel;
    public long totalHealthyRecoveredIntel;
    public long lockdownPopulation;
    public long totalPopulation;

    public float apeTotalHealthy;
    public float apeTotalInfected;
    public float apeTotalDead;

    protected GameStats()
    {
    }

    public GameStats(Disease disease, Disease other = null)
    {
        turn = disease.turnNumber;
        infectiousness = disease.globalInfectiousness;
        severity = disease.globalSeverity;
        lethality = disease.globalLethality;
        cureProgress = disease.globalCureResearch;
        cureRequirements = disease.cureRequirements;
        crystalTerrainWeightedAvg = disease.crystalTerrainWeightedAvg;

        totalHealthy = disease.totalHealthy;
        totalInfected = disease.totalInfected;
        totalControlledInfected = disease.totalControlledInfected;
        totalZombie = disease.totalZombie;
        totalDead = disease.totalDead;
        totalKilled = disease.totalKilled;
        apeTotalHealthy = disease.apeTotalHealthy;
        apeTotalInfected = disease.apeTotalInfected;
        apeTotalDead = disease.apeTotalDead;
        totalPopulation = World.instance != null ? World.instance.totalPopulation : 0;

        if (disease.isCure)
        {
            authority = disease.authority;
            vaccineResearch = disease.vaccineKnowledge;
            vaccineProduction = disease.cureCompletePerc;
            totalInfectedIntel = disease.totalInfectedIntelGUI;
            totalDeadIntel = disease.totalDeadIntelGUI;
            totalHealthyRecoveredIntel = disease.totalHealthyRecoveredIntelGUI;
            lockdownPopulation = CountLockdown(disease);
        }
    }

    /// <summary>People living in countries the disease has locked down today.</summary>
    static long CountLockdown(Disease disease)
    {
        long total = 0;
        if (World.instance == null)
        {
            return total;
        }
        foreach (Country country in World.instance.countries)
        {
            LocalDisease localDisease = disease.GetLocalDisease(country);
            if (localDisease != null && (localDisease.lockdownAAActive || localDisease.tempLockdownTimer > 0))
            {
                total += (long)country.totalHealthy + country.totalInfected + country.totalZombie;
            }
        }
        return total;
    }
}
