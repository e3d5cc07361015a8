using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// A player as the game knows them: name and id, the disease they play in the current game, and
/// their progress. Progress is a set of named stats (the backend's store); unlocks, completions,
/// ratings and the PlayerStats figures are all read from and written to stats under the names
/// below, e.g. "UNLOCK_VIRUS" = 1 once Virus is unlocked, "COMPLETE_VIRUS" = best difficulty won + 1.
/// </summary>
public abstract class IPlayerInfo
{
    /// <summary>Stat name prefixes; the rest of the name is the disease, gene, cheat or scenario id.</summary>
    public const string UNLOCK_PREFIX = "UNLOCK_";
    public const string UNLOCK_MP_PREFIX = "UNLOCK_MP_";
    public const string UNLOCK_MP_COOP_PREFIX = "UNLOCK_MP_Coop_";
    public const string GENE_PREFIX = "GENE_";
    public const string GENE_COOP_PREFIX = "GENE_Coop_";
    public const string COMPLETE_PREFIX = "COMPLETE_";
    public const string CURE_COMPLETE_PREFIX = "CURE_COMPLETE_";
    public const string CHEAT_UNLOCK_PREFIX = "CHEAT_UNLOCK_";
    public const string CHEAT_COMPLETE_PREFIX = "CHEAT_COMPLETE_";
    public const string SCENARIO_UNLOCK_PREFIX = "SCENARIO_UNLOCKED_";
    public const string SCENARIO_COMPLETE_PREFIX = "SCENARIO_COMPLETE_";
    public const string SCENARIO_STARS_PREFIX = "SCENARIO_STARS_";

    /// <summary>Number of difficulties a scenario keeps stars for.</summary>
    public const int SCENARIO_DIFFICULTIES = 4;

    /// <summary>Unlocked from the start in each mode.</summary>
    public static readonly Disease.EDiseaseType[] DefaultDiseases = { Disease.EDiseaseType.BACTERIA, Disease.EDiseaseType.SIMIAN_FLU };
    public static readonly Disease.EDiseaseType[] DefaultMPDiseases = { Disease.EDiseaseType.BACTERIA };

    /// <summary>The disease this player plays in the current game; null outside a game.</summary>
    public Disease disease { get; set; }

    /// <summary>This player's figures, filled from the stats by RefreshPlayerStats.</summary>
    public PlayerStats playerStats = new PlayerStats();

    /// <summary>True once the backend has delivered this player's stats.</summary>
    public bool statsLoaded;

    /// <summary>The game speed this player asks for in a networked game (0 paused to 3).</summary>
    public int gameSpeed = 1;

    /// <summary>The player's name, as their backend gives it when they are met (a field the lobby's reader reads).</summary>
    public string name;
    public abstract string PlayerID { get; }
    public abstract Texture2D avatar { get; }
    public abstract Texture2D largeAvatar { get; }

    #region Stat store
    public abstract int GetIntStat(string statName);
    public abstract float GetFloatStat(string statName);
    public abstract void SetIntStat(string statName, int value);
    public abstract void SetFloatStat(string statName, float value);
    public abstract bool GetAchievement(EAchievement achievement);
    public abstract void SetAchievement(EAchievement achievement);

    /// <summary>Totals over every player; valid once RequestGlobalStats has been answered.</summary>
    public abstract int GetGlobalIntStat(string statName);
    public abstract float GetGlobalFloatStat(string statName);
    public abstract void RequestGlobalStats();

    /// <summary>Makes the stats written so far permanent.</summary>
    public abstract void Save();
    #endregion

    #region PlayerStats
    /// <summary>Reloads playerStats from the store; a player whose stats cannot be read keeps defaults.</summary>
    public virtual void RefreshPlayerStats()
    {
        playerStats = new PlayerStats();
    }

    /// <summary>Writes playerStats back to the store and saves: change playerStats, then call this.</summary>
    public virtual void StorePlayerStats()
    {
        Save();
    }

    /// <summary>Adds to a stat: count a game, a country picked, a gene used and so on.</summary>
    public void IncrementStat(string statName, int amount = 1)
    {
        SetIntStat(statName, GetIntStat(statName) + amount);
    }
    #endregion

    #region Diseases
    public bool GetDiseaseUnlocked(Disease.EDiseaseType type)
    {
        return Array.IndexOf(DefaultDiseases, type) >= 0 || GetIntStat(UNLOCK_PREFIX + type) == 1;
    }

    public bool HasUnlockedDisease(Disease.EDiseaseType type)
    {
        return GetDiseaseUnlocked(type);
    }

    public bool GetMP_VS_DiseaseUnlocked(Disease.EDiseaseType type)
    {
        return Array.IndexOf(DefaultMPDiseases, type) >= 0 || GetIntStat(UNLOCK_MP_PREFIX + type) == 1;
    }

    public bool GetMP_Coop_DiseaseUnlocked(Disease.EDiseaseType type)
    {
        return Array.IndexOf(DefaultMPDiseases, type) >= 0 || GetIntStat(UNLOCK_MP_COOP_PREFIX + type) == 1;
    }

    /// <summary>Single player diseases unlocked, among the active ones.</summary>
    public List<Disease.EDiseaseType> GetUnlockedDiseases()
    {
        List<Disease.EDiseaseType> unlocked = new List<Disease.EDiseaseType>();
        foreach (Disease.EDiseaseType type in CGameManager.ActiveDiseases)
        {
            if (GetDiseaseUnlocked(type))
            {
                unlocked.Add(type);
            }
        }
        return unlocked;
    }

    /// <summary>gameType picks the record: versus, co-op, or single player for any other type.</summary>
    public void UnlockDisease(Disease.EDiseaseType type, IGame.GameType gameType = IGame.GameType.Classic)
    {
        string prefix = gameType == IGame.GameType.VersusMP ? UNLOCK_MP_PREFIX : gameType == IGame.GameType.CoopMP ? UNLOCK_MP_COOP_PREFIX : UNLOCK_PREFIX;
        SetIntStat(prefix + type, 1);
    }

    /// <summary>Highest difficulty this disease has been beaten on, or -1 when never.</summary>
    public int GetDiseaseCompletion(Disease.EDiseaseType type)
    {
        return GetIntStat(COMPLETE_PREFIX + type) - 1;
    }

    /// <summary>Records a win; only a higher difficulty than the best so far changes it.</summary>
    public void SetDiseaseCompletion(Disease.EDiseaseType type, int difficulty)
    {
        if (difficulty > GetDiseaseCompletion(type))
        {
            SetIntStat(COMPLETE_PREFIX + type, difficulty + 1);
        }
    }

    public int GetCureCompletion(Disease.ECureScenario scenario)
    {
        return GetIntStat(CURE_COMPLETE_PREFIX + scenario) - 1;
    }

    public void SetCureCompletion(Disease.ECureScenario scenario, int difficulty)
    {
        if (difficulty > GetCureCompletion(scenario))
        {
            SetIntStat(CURE_COMPLETE_PREFIX + scenario, difficulty + 1);
        }
    }
    #endregion

    #region Genes and cheats
    public bool GetGeneUnlocked(Gene gene)
    {
        return gene != null && GetIntStat(GENE_PREFIX + gene.id) == 1;
    }

    public bool GetMP_Coop_GeneUnlocked(Gene gene)
    {
        return gene != null && GetIntStat(GENE_COOP_PREFIX + gene.id) == 1;
    }

    public void UnlockGene(Gene gene, bool coop = false)
    {
        SetIntStat((coop ? GENE_COOP_PREFIX : GENE_PREFIX) + gene.id, 1);
    }

    public bool GetCheatUnlocked(Disease.ECheatType cheat)
    {
        return GetIntStat(CHEAT_UNLOCK_PREFIX + cheat) == 1;
    }

    public void UnlockCheat(Disease.ECheatType cheat)
    {
        SetIntStat(CHEAT_UNLOCK_PREFIX + cheat, 1);
    }

    /// <summary>Highest difficulty won with this cheat on, or -1 when never.</summary>
    public int GetCheatCompletion(Disease.ECheatType cheat)
    {
        return GetIntStat(CHEAT_COMPLETE_PREFIX + cheat) - 1;
    }

    public void SetCheatCompletion(Disease.ECheatType cheat, int difficulty)
    {
        if (difficulty > GetCheatCompletion(cheat))
        {
            SetIntStat(CHEAT_COMPLETE_PREFIX + cheat, difficulty + 1);
        }
    }
    #endregion

    #region Scenarios
    /// <summary>The default scenarios are always open; the others once unlocked.</summary>
    public bool HasUnlockedScenario(string scenarioID)
    {
        return CGameManager.DefaultScenarios.Contains(scenarioID) || GetIntStat(SCENARIO_UNLOCK_PREFIX + scenarioID) == 1;
    }

    public void UnlockScenario(string scenarioID)
    {
        SetIntStat(SCENARIO_UNLOCK_PREFIX + scenarioID, 1);
    }

    /// <summary>Whether the scenario has been won; accepts its id or its title.</summary>
    public bool GetScenarioComplete(string scenario)
    {
        ScenarioInformation info = FindScenario(scenario);
        return GetIntStat(SCENARIO_COMPLETE_PREFIX + (info != null ? info.id : scenario)) == 1;
    }

    /// <summary>Stars (0 to 3) earned on each difficulty, index = difficulty.</summary>
    public int[] GetScenarioStars(ScenarioInformation scenario)
    {
        int[] stars = new int[SCENARIO_DIFFICULTIES];
        for (int i = 0; i < stars.Length; i++)
        {
            stars[i] = GetIntStat(SCENARIO_STARS_PREFIX + scenario.id + "_" + i);
        }
        return stars;
    }

    /// <summary>Records a scenario win; keeps the best stars per difficulty.</summary>
    public void SetScenarioComplete(ScenarioInformation scenario, int difficulty, int stars)
    {
        SetIntStat(SCENARIO_COMPLETE_PREFIX + scenario.id, 1);
        string starStat = SCENARIO_STARS_PREFIX + scenario.id + "_" + Mathf.Clamp(difficulty, 0, SCENARIO_DIFFICULTIES - 1);
        if (stars > GetIntStat(starStat))
        {
            SetIntStat(starStat, stars);
        }
    }

    static ScenarioInformation FindScenario(string scenario)
    {
        foreach (ScenarioInformation info in CGameManager.OfficialScenarios)
        {
            if (info.id == scenario || info.scenTitle == scenario)
            {
                return info;
            }
        }
        return null;
    }
    #endregion

    #region Multiplayer
    /// <summary>
    /// Sprite of the best rank reached, "MP_Badge_0" (none yet) to "MP_Badge_5": versus ranks by
    /// the highest rating, a step per 200 points above the starting rating; co-op by the best
    /// score on that difficulty, a step per 2500 points.
    /// </summary>
    public string GetHighestMultiplayerBadge(IGame.GameType gameType, int difficulty)
    {
        int tier;
        if (gameType == IGame.GameType.CoopMP)
        {
            int best = difficulty == 0 ? playerStats.MP_Coop_BestScore_v4_0 : difficulty == 1 ? playerStats.MP_Coop_BestScore_v4_1 : difficulty == 2 ? playerStats.MP_Coop_BestScore_v4_2 : 0;
            tier = best <= 0 ? 0 : Mathf.Clamp(1 + best / 2500, 1, 5);
        }
        else if (GetIntStat("MP_GamesPlayed") == 0)
        {
            tier = 0;
        }
        else
        {
            tier = Mathf.Clamp(1 + (playerStats.MP_HighestRating - PlayerStatsDefault.DEFAULT_MP_RATING) / 200, 1, 5);
        }
        return "MP_Badge_" + tier;
    }
    #endregion
}
