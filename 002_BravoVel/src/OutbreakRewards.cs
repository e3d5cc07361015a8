/*
 * Keeps the permanent rewards a player can earn between Outbreak missions and the XP that pays for
 * them. Reward holds one reward row, and its Apply raises the player's loadout and gene level
 * counts in a MetaVariables. RewardController imports every Reward from a text table into a lookup
 * keyed by id. It then restores the chosen ones from a '1'/'0' string in OutbreakSettings and
 * keeps XP per bar, with bars 0 to 2 matching the length of KeyXpEarned. GenerateRewards offers up
 * to three unchosen rewards whose dependencies are met, ChooseReward records and applies one, and
 * the Calculate methods derive levels, progress fractions and available picks from earned XP minus
 * the chosen count.
 */
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;

/// <summary>
/// One reward row. Numeric fields default to zero and strings other than those initialised here
/// default to null. The constructors set only id, and the string constructor uses int.Parse, which
/// throws on text that is not an integer.
/// </summary>
public class Reward
{
    /// <summary>
    /// Passed with the id to the picker in GenerateRewards; it stays 1 unless the table sets
    /// another value.
    /// </summary>
    public float odds = 1f;
    public string dependencies = "";
    /// <summary>
    /// Reward ids that must all be chosen already before GenerateRewards will offer this one; an
    /// empty list means there is no prerequisite.
    /// </summary>
    public List<int> dependenciesVec = new List<int>();
    /// <summary>
    /// Used as keys by Apply; a null or empty value leaves that collection in MetaVariables
    /// unchanged.
    /// </summary>
    public string loadout_ident = "";
    public string gene_ident = "";
    public List<string> techIdentVec = new List<string>();
    
    public int id;
    public string title;
    public string title_suffix;
    public string description;
    public bool disabled;
    /// <summary>
    /// Index of the XP bar this reward belongs to; ChooseReward refuses any value outside 0 to
    /// KeyXpEarned.Length - 1.
    /// </summary>
    public int bar;
    public string base_graphic;
    public string graphic_overlay;
    public string tech_hex_type;
    /// <summary>
    /// Summed over all chosen rewards by CalculatePowerLevel.
    /// </summary>
    public float power_level;
    /// <summary>
    /// Tier used by GenerateRewards, which fills its offer from lower groupings first.
    /// </summary>
    public int display_grouping;
    
    public string tech_ident; // tech
    public float tech_impact_cost; // tech
    public float tech_impact_change_to_infectiousness;
    public float tech_impact_change_to_severity;
    public float tech_impact_change_to_lethality;
    public float tech_impact_change_to_land_transmission; //spread bonus single territory
    public float tech_impact_change_to_sea_transmission; //water
    public float tech_impact_change_to_air_transmission; //air
    public float tech_impact_change_to_wealthy;
    public float tech_impact_change_to_poverty;
    public float tech_impact_change_to_urban;
    public float tech_impact_change_to_rural;
    public float tech_impact_change_to_hot;
    public float tech_impact_change_to_cold;
    public float tech_impact_change_to_humid;
    public float tech_impact_change_to_arid;
    public float tech_impact_change_to_corpse_transmission;
    public float tech_impact_change_to_cure_base_multiplier;
    public float tech_impact_change_to_research_inefficiency_multiplier; // how much your research starts off down/up for affecting enemy researchers efficiency
    
    public float tech_impact_change_to_mutation;
    public float tech_impact_change_to_gene_compression_counter; // adds additional bonus if the primate is already infected
    
    public float tech_impact_change_to_nucleic_acid_flag;
    
    public float tech_impact_change_to_ape_x_species_infectiousness; // primate shorthand for spreading amongst species
    public float tech_impact_change_to_ape_infectiousness;
    public float tech_impact_change_to_ape_lethality;
    public float tech_impact_change_to_ape_rescue_ability;
    public float tech_impact_change_to_ape_strength;
    public float tech_impact_change_to_ape_intelligence;
    public float tech_impact_change_to_ape_speed;//2.0 is double speed
    public float tech_impact_change_to_ape_survival;
    
    public float tech_impact_change_to_migration_country_distance_max;
    public float tech_impact_change_to_migration_distance_land_mod; //0.5 is double speed
    public float tech_impact_change_to_ape_horde_speed;// 0.5 is double speed
    public float tech_impact_change_to_horde_water_speed;//0.2 is 5 times as fast
    
    public float tech_impact_change_to_migration_distance_water_mod; //how easy it is to get across water
    public float tech_impact_change_to_colony_infection_boost;// works more on z than aa now
    public float tech_impact_change_to_ape_colony_bonus_points;//new for apes, affects aa
    public float tech_impact_change_to_human_immunity;// porcine flu
    public float tech_impact_change_to_worm_plane_chance; // can spawn flying bugs in vampire missions
    public float tech_impact_change_to_trojan_infectiousness; // when these techs get to > 0, trojan system gets activated
    public float tech_impact_change_to_trojan_lethality;
    public float tech_impact_change_to_trojan_public_order;
    public float tech_impact_change_to_trojan_dna;
    public float tech_impact_change_to_trojan_infected;
    public float tech_impact_change_to_decay_perc_reduction;
    public float tech_impact_change_to_z_combat_strength;
    public float tech_impact_change_to_zombie_conversion_mod; //prolonged period of being zombie can become a yeti
    public float tech_impact_change_to_horde_size;
    public float tech_impact_horde_speed_multiplier;// easier to see where your horde went as it speeds up a lot just after they attack
    public float tech_impact_reanimate_size_multiplier;//This effects the upgrade to Reanimate mission type
    public float tech_impact_change_to_local_z_combat_strength_mod; // you know how zombies are pathetic at fighting back? This fixes that
    
    public float tech_impact_change_to_vampire_bonus;
    public float tech_impact_change_to_vamp_heal_sacrifice_mod;
    public float tech_impact_change_to_vampire_infection_boost;// works on vampire only - X% of country will be human units getting injected with vampire juice in addition to infection ticks
    public float tech_impact_change_to_castle_healing_mod;
    public float tech_impact_change_to_vampire_stealth_mod;//reduces detection chance in adjacent countries, obviously
    public float tech_impact_change_to_castle_cold_climate_research_mod; //because vampires LOVE THE DARK!
    public float tech_impact_change_to_vampire_conversion_mod; //number of gubins you need to create +1 vampire, so increasing it reduces vampires recruited etc
    public float tech_impact_change_to_castle_wealthy_research_mod; // where's there's money, there's blood!
    
    public float tech_impact_change_to_castle_dna_counter;
    public float tech_impact_change_to_castle_return_speed; // represents how quickly the bats cross the sea mostly. To make vamp faster, modify migration distance water instead
    public float tech_impact_change_to_castle_heat_climate_research_mod; // sun hates vampires
    public float tech_impact_change_to_human_avoidance;
    
    public float gene_impact_bonus_arid;
    public float gene_impact_bonus_humid;
    public float gene_impact_bonus_rural;
    public float gene_impact_bonus_urban;
    public float gene_impact_bonus_land_transfer;
    public float gene_impact_bonus_air_transfer;
    public float gene_impact_bonus_sea_transfer;
    
    public float gene_impact_closed_borders_spread_enhance; // works if border has closed monitoring, rewards gene with extra bonus
    public float gene_impact_bonus_dna;
    public float gene_impact_orange_bubble_mult;
    public float gene_impact_red_bubble_mult;
    
    public string gene_impact_enable_techs; // string representing number of techs to enable for this gene's outbreaks
    
    public float gene_impact_mutation_chance;
    public float gene_impact_devolve_dna_add; // extra DNA added to devolve mutants (like kuru, cryptid etc)
    
    public float gene_impact_nexus_bonus;
    public float gene_impact_change_to_cure_base_multiplier;
    public float gene_impact_zday_dead_modifier; //makes outbreaks with TRO decay quicker
    public float gene_impact_global_decay_chance_modifier;
    public int gene_impact_hot_decay_flag_modifier;//makes outbreaks with TRO decay quicker
    public float gene_impact_zombie_conversion_modifier;
    public float gene_impact_aa_cost_modifier; // how much it costs to mutate pathogens via the AA
    
    public float gene_impact_ape_slow_death_flag; // slow death causes infectiousness bonus for primate
    public float gene_impact_ape_infectiousness_bonus_flag; // boosts infectiousness if this gene is used in earlier outbreak
    public float gene_impact_ape_colony_bonus_points;//also used for gaining bonus AA points
    public float gene_impact_ape_survival;
    
    public float gene_impact_lab_destroy_dna_flag; //Debuff which takes place in this gene - spawns lab in a country and destroys DNA*X, as a challenge
    public float gene_impact_reduced_lab_research_flag; //Debuff which takes place in this gene - spawns lab in a country and slows tech progression
    
    public float gene_impact_vamp_health_increase; 
    public float gene_impact_vamp_lab_fort_dna_bonus;
    public float gene_impact_vamp_rage_cost_zero;
    public float gene_impact_vamp_blood_rage_casulaties_increased; 
    public float gene_impact_vamp_blood_rage_bonus_dna; 
    public float gene_impact_vamp_bat_range_bonus; //reduces the migration distance for bats
    public float gene_impact_vamp_flight_costs_zero;
    public float gene_impact_vamp_more_health_faster_flight;
    public float gene_impact_vamp_fly_faster_lose_health;
    public float gene_impact_vamp_automatic_blood_rage;
    public float gene_impact_vamp_healing_bonus;
    public float gene_impact_vamp_lair_defense_bonus;
    public float gene_impact_vamp_activity_lair_country_bonus;
    public float gene_impact_vamp_lair_dna_quicker;

    // If mission has this requirement, reward will not be applied.
    public string apply_requirement_not_mapmod;
    public List<string> applyRequirementNotMapmodVec = new List<string>();

    // If mission doesn't have this requirement, reward will not be applied.
    public string apply_requirement_mapmod;
    public List<string> applyRequirementMapmodVec = new List<string>();

    public Reward()
    {
    }

    public Reward(int id)
    {
        this.id = id;
    }
    
    public Reward(string strIdent)
    {
        id = int.Parse( strIdent );
    }
    
    /// <summary>
    /// Each call adds one to the level count for the loadout key and one for the gene key, so
    /// applying the same reward twice counts it twice.
    /// </summary>
    public void Apply(MetaVariables meta)
    {
        AccumulateReward(meta.loadoutLevels, loadout_ident);
        AccumulateReward(meta.geneLevels, gene_ident);
    }

    /// <summary>
    /// When there is a suffix it is appended after a space without being localised; otherwise only
    /// the localised title is returned.
    /// </summary>
    public string GetTitle()
    {
        return !string.IsNullOrEmpty(title_suffix) ? CLocalisationManager.GetText(title, CLocalisationManager.ETextType.EAllText) + " " + title_suffix : CLocalisationManager.GetText(title, CLocalisationManager.ETextType.EAllText);
    }

    /// <summary>
    /// Returns false if the mission has any map modifier from the exclusion list or lacks any from
    /// the requirement list; with both lists empty it returns true.
    /// </summary>
    public bool IsApplicable(Mission mission, Disease disease)
    {
        foreach (string mapMod in applyRequirementNotMapmodVec)
        {
            if (mission.HasMapModifier(mapMod))
            {
                return false;
            }
        }
        foreach (string mapMod in applyRequirementMapmodVec)
        {
            if (!mission.HasMapModifier(mapMod))
            {
                return false;
            }
        }
        return true;
    }
        
    /// <summary>
    /// A missing key gets a new LevelData with count 1; for a key already present, count is
    /// incremented on the LevelData the lookup returned.
    /// </summary>
    public void AccumulateReward(Dictionary<string, MetaVariables.LevelData> collection, string key)
    {
        if (!string.IsNullOrEmpty(key))
        {
            MetaVariables.LevelData ld;
            if (!collection.TryGetValue(key, out ld))
            {
                ld = new MetaVariables.LevelData();
                ld.count = 1;
                collection[key] = ld;
            }
            else
            {
                ++ld.count;
            }
        }
    }
}

/// <summary>
/// Owns one MetaVariables and one chosen list. Every read and write of progress goes through
/// MissionController.Instance.OutbreakSettings, so that instance must exist before the constructor
/// runs.
/// </summary>
public class RewardController
{
    /// <summary>
    /// Indexed by bar number; a new array is built on every access, as it is for descriptions.
    /// </summary>
    public static string[] names
    {
        get
        {
            return new string[]
            {
                "Emergence",
                "Genotype",
                "Pathogenesis"
            };
        }
    }
    
    public static string[] descriptions
    {
        get
        {
            return new string[]
            {
                "Win Outbreaks to gain permanent rewards\nStrengthen your Origin stats at the start of Outbreaks",
                "Win Outbreaks to gain permanent rewards\nLevel up the Genes you can choose for Outbreaks",
                "Win Outbreaks to gain permanent rewards\nLevel up the Traits you can evolve during Outbreaks"
            };
        }
    }
    
    public readonly static string[] icons = new string[]
    {
        "experiment_x_progressbar_world",
        "experiment_x_progressbar_dna",
        "experiment_x_progressbar_hexes"
    };
    
    /// <summary>
    /// One save key per bar. Its length of 3 is the bound that every bar check in this class uses.
    /// </summary>
    public readonly static string[] KeyXpEarned = new string[] { "reward_xp_1", "reward_xp_2", "reward_xp_3" };
    /// <summary>
    /// Save key for the chosen rewards, stored as one '1' or '0' character per reward id.
    /// </summary>
    private const string KeyRewardsChosen = "rewards_chosen";
    public const string KeyLastMissionXpBar = "nc_last_mission_xp_bar";

    /// <summary>
    /// The %s placeholder is left for the caller to fill, and unlike the other popup texts this one
    /// is returned without localisation.
    /// </summary>
    public static string notEnoughXpPopupDescription
    {
        get
        {
            return "You need more %s points to get this.\n\nWin Outbreaks to gain points.";
        }
    }

    public static string rewardUnlockedPopupDescription
    {
        get
        {
            return CLocalisationManager.GetText("New Outbreak reward unlocked.", CLocalisationManager.ETextType.EAllText);
        }
    }

    public static string trialRewardSelectPopupTitle
    {
        get
        {
            return CLocalisationManager.GetText("Outbreak Rewards", CLocalisationManager.ETextType.EAllText);
        }
    }

    public static string trialRewardSelectPopupDescription
    {
        get
        {
            return CLocalisationManager.GetText("These rewards are not available in the free trial.\n(When you buy the full Outbreak mode, all your progress will be carried over!)", CLocalisationManager.ETextType.EAllText);
        }
    }

    public static string trialRewardSelectPopupButton1
    {
        get
        {
            return CLocalisationManager.GetText("Unlock", CLocalisationManager.ETextType.EAllText);
        }
    }

    public static string noMoreRewardsPopupDescription
    {
        get
        {
            return CLocalisationManager.GetText("Wow - you got all the Outbreak rewards!\nWe are working hard on more updates to add new content to the game!", CLocalisationManager.ETextType.EAllText);
        }
    }

    public static string noMoreRewardsPopupButton1
    {
        get
        {
            return CLocalisationManager.GetText("Browse", CLocalisationManager.ETextType.EAllText);
        }
    }

    /// <summary>
    /// Every imported reward keyed by id; a later row with the same id replaces an earlier one.
    /// </summary>
    private readonly Dictionary<int, Reward> lookup = new Dictionary<int, Reward>();
    /// <summary>
    /// Rewards chosen so far, in the order they were chosen; HasReward and CalculateChosen scan it
    /// linearly.
    /// </summary>
    private readonly List<Reward> chosen = new List<Reward>();
    /// <summary>
    /// Largest display_grouping seen at import. It starts from 0, so GenerateRewards never visits
    /// negative groupings.
    /// </summary>
    private int highest_display_grouping;
    public MetaVariables meta = new MetaVariables();
    
    public RewardController()
    {
        Stopwatch sw = new Stopwatch();
        sw.Start();
        // Rewards are parsed from Outbreak/rewards.txt through DataImporter, and the time the
        // import took is logged.
        List< Reward > rewards = DataImporter.ImportRewards(CGameManager.LoadGameText("Outbreak/rewards.txt"));
        UnityEngine.Debug.Log(string.Format("Took {0}ms to import rewards", sw.ElapsedMilliseconds));

        foreach (Reward reward in rewards)
        {
            highest_display_grouping = Mathf.Max(highest_display_grouping, reward.display_grouping);
            lookup[reward.id] = reward;
        }

        // Index i of the saved flags is a reward id. Autosave is off so that restoring the chosen
        // rewards does not write the save back.
        bool[] chosenArray = GetBoolArraySetting(KeyRewardsChosen);
        for (int i = 0; i < chosenArray.Length; ++i)
        {
            if (chosenArray[i])
            {
                ChooseReward(i, false);
            }
        }

        // reset last mission shown
        MissionController.Instance.OutbreakSettings.SetInt(KeyLastMissionXpBar, -1);
    }

    /// <summary>
    /// Chooses all available rewards.
    /// </summary>
    public void DebugChooseAllRewards()
    {
        // Starts from a fresh MetaVariables and an empty list, then chooses every id without
        // saving; rewards with an out-of-range bar are logged and skipped.
        meta = new MetaVariables();
        chosen.Clear();
        foreach (KeyValuePair<int, Reward> kv in lookup)
        {
            ChooseReward(kv.Key, false);
        }
    }

    /// <summary>
    /// Returns the earned value cached in save data.
    /// </summary>
    public int GetCachedEarned(int bar)
    {
        // Any bar outside 0 to 2 reads as 0 XP, and a missing key also defaults to 0.
        return bar >= 0 && bar < KeyXpEarned.Length ? MissionController.Instance.OutbreakSettings.GetInt(KeyXpEarned[bar], 0) : 0;
    }

    public List<Reward> GetRewardsWithGrouping(int displayGrouping)
    {
        List<Reward> regions = new List<Reward>();
        foreach (var kv in lookup)
        {
            if (kv.Value.display_grouping == displayGrouping)
            {
                regions.Add(kv.Value);
            }
        }
        return regions;
    }

    /// <summary>
    /// Returns the rewards themselves, where GetRewardBarRewardCount only counts them; the order
    /// follows the enumeration of lookup.
    /// </summary>
    public List<Reward> GetRewardsWithBar(int bar)
    {
        List<Reward> regions = new List<Reward>();
        foreach (var kv in lookup)
        {
            if (kv.Value.bar == bar)
            {
                regions.Add(kv.Value);
            }
        }
        return regions;
    }

    /// <summary>
    /// Returns up to three rewards for the bar, and fewer when not enough are eligible.
    /// </summary>
    public List<Reward> GenerateRewards(int bar)
    {
        int earned = GetCachedEarned(bar);
        // The seed depends only on XP earned and rewards already chosen on this bar, so the same
        // offer repeats until either changes. For 5 XP and 2 chosen it is 5 * 5 + 2 * 100 = 225.
        RandomPicker picker = new RandomPicker(new FixedSeedRand(earned * earned + CalculateChosen(bar) * 100));
        List<Reward> results = new List<Reward>(3);
        // Groupings are walked from 0 upward, and a grouping is reached only if the ones below it
        // gave fewer than three eligible rewards.
        for (int displayGrouping = 0; results.Count < 3 && displayGrouping <= highest_display_grouping; ++displayGrouping)
        {
            List<Reward> rewardsWithGrouping = GetRewardsWithGrouping(displayGrouping);
            for (int i = 0; i < rewardsWithGrouping.Count; ++i)
            {
                // Eligible means on this bar, not already chosen, and with every dependency
                // chosen.
                if (rewardsWithGrouping[i].bar == bar &&
                    !HasReward(rewardsWithGrouping[i].id) &&
                    HasDependencies(rewardsWithGrouping[i].dependenciesVec))
                {
                    picker.AddPossibility(rewardsWithGrouping[i].id, rewardsWithGrouping[i].odds);
                }
            }
            // Pops until this grouping's candidates run out or three results are held. The picker
            // is then empty unless the offer is full, so no candidate carries into the next
            // grouping.
            while (picker.Count() > 0 && results.Count < 3)
            {
                int picked = picker.Pop();
                Reward r;
                // Every id added came from lookup, so this check only guards against a missing
                // entry.
                if (lookup.TryGetValue(picked, out r))
                {
                    results.Add(r);
                }
            }
        }

        return results;
    }

    public bool HasReward(int ident)
    {
        return chosen.Exists(x => x.id == ident);
    }

    /// <summary>
    /// An empty list returns true.
    /// </summary>
    public bool HasDependencies(List<int> ident)
    {
        for (int i = 0; i < ident.Count; ++i)
        {
            if (!HasReward(ident[i]))
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Clears XP and chosen rewards in memory and deletes their save keys. The deletions only mark
    /// the settings dirty, so nothing reaches storage until OutbreakSettings.Save runs.
    /// </summary>
    public void FactoryResetOfSorts()
    {
        for (int i = 0; i < KeyXpEarned.Length; ++i)
        {
            MissionController.Instance.OutbreakSettings.DeleteKey(KeyXpEarned[i]);
        }
        meta = new MetaVariables();
        chosen.Clear();
        MissionController.Instance.OutbreakSettings.DeleteKey(KeyRewardsChosen);
    }

    public string GetRewardBarName(int index)
    {
        return CLocalisationManager.GetText(names[index], CLocalisationManager.ETextType.EAllText);
    }

    /// <summary>
    /// CalculateEndOfRewardReached is true while the bar still has unchosen rewards, so 'Max' is
    /// shown only once every reward on the bar has been chosen.
    /// </summary>
    public string CalculateRewardBarLevelText(int index)
    {
        return !CalculateEndOfRewardReached(index) ? CLocalisationManager.GetText("Max", CLocalisationManager.ETextType.EAllText) : CalculateRewardBarLevel(index).ToString();
    }

    /// <summary>
    /// The level starts at 1 and rises every GetRewardsPerLevel picks; 23 chosen gives 23 / 10 + 1
    /// = 3.
    /// </summary>
    public int CalculateRewardBarLevel(int index)
    {
        return (CalculateChosen(index) / GetRewardsPerLevel(index)) + 1;
    }

    /// <summary>
    /// Ten for every bar.
    /// </summary>
    public int GetRewardsPerLevel(int index)
    {
        return 10;
    }

    /// <summary>
    /// Returns step (0.1), the filled part of the current level, xp * step as a fraction, and the
    /// available pick count as a float.
    /// </summary>
    public float[] CalculateRewardBarParams(int bar, int seedOfSelectedMission)
    {
        float step = 1f / GetRewardsPerLevel(bar);
        int lvl = CalculateRewardBarLevel(bar);
        // Counts the picks made since the current level began and multiplies by step. For example,
        // 23 chosen gives level 3 and (23 - 20) * 0.1 = 0.3, while a completed bar shows as 1.
        float enabled = (CalculateChosen(bar) - ((lvl - 1) * GetRewardsPerLevel(bar))) * step;
        if (!CalculateEndOfRewardReached(bar))
        {
            enabled = 1f;
        }

        MissionController ctrl = MissionController.Instance;
        int xp = 0;
        // A seed of 0 or less means no mission is selected. A selected mission adds its XP for
        // this bar only while it has no cached wins.
        if (seedOfSelectedMission > 0)
        {
            Mission m = ctrl.GetMission(seedOfSelectedMission);
            if (m.GetCachedWins() == 0)
            {
                xp += m.GetXpForBar(bar);
            }
        }

        var available = CalculateAvailable(bar);
        // When IsBought is false, the available pick count is also added to xp.
        if (!ctrl.IsBought())
        {
            xp += available;
        }
        return new float[]
        {
            step,
            enabled,
            xp * step,
            available
        };
    }

    /// <summary>
    /// Empty when nothing is available, and also when the count is negative.
    /// </summary>
    public string CalculateRewardBarReminder(int bar)
    {
        var avail = CalculateAvailable(bar);
        if (avail == 1)
        {
            return CLocalisationManager.GetText("Reward Available", CLocalisationManager.ETextType.EAllText);
        }
        else if (avail > 1)
        {
            return avail + " " + CLocalisationManager.GetText("Rewards Available!", CLocalisationManager.ETextType.EAllText);
        }

        return string.Empty;
    }

    public string GetRewardBarMenuIcon(int index)
    {
        return icons[index];
    }

    public string GetRewardBarMenuTitle(int index)
    {
        return CLocalisationManager.GetText(names[index], CLocalisationManager.ETextType.EAllText) + " " + CLocalisationManager.GetText("Rewards", CLocalisationManager.ETextType.EAllText);
    }

    public string GetRewardBarMenuDescription(int index)
    {
        return CLocalisationManager.GetText(descriptions[index], CLocalisationManager.ETextType.EAllText);
    }

    /// <summary>
    /// An unknown id, or a bar outside 0 to 2, is logged and not recorded, but Save still runs when
    /// autosave is true. Choosing an id already in chosen adds a second entry and applies the
    /// reward again.
    /// </summary>
    public void ChooseReward(int ident, bool autosave = true)
    {
        Reward reward;
        if (lookup.TryGetValue(ident, out reward))
        {
            if (reward.bar >= 0 && reward.bar < KeyXpEarned.Length)
            {
                reward.Apply(meta);
                chosen.Add(reward);
            }
            else
            {
                UnityEngine.Debug.LogError(string.Format("reward '{0}' bar is out-of-bounds", ident));
            }
        }
        else
        {
            UnityEngine.Debug.LogError(string.Format("non-existing reward '{0}' was chosen", ident));
        }
        
        if (autosave)
        {
            Save();
        }
    }

    public int GetRewardBarRewardCount(int bar)
    {
        int count = 0;
        foreach (var kv in lookup)
        {
            if (bar == kv.Value.bar)
            {
                ++count;
            }
        }
        return count;
    }

    /// <summary>
    /// The check is per bar: any unspent XP on the reward's bar allows it, whichever reward it is.
    /// </summary>
    public bool CanAffordReward(int ident)
    {
        Reward reward;
        return lookup.TryGetValue(ident, out reward) && CalculateAvailable(reward.bar) > 0;
    }

    /// <summary>
    /// True while the bar has more rewards than have been chosen on it, that is, before the end of
    /// the bar is reached.
    /// </summary>
    public bool CalculateEndOfRewardReached(int bar)
    {
        return GetRewardBarRewardCount(bar) > CalculateChosen(bar);
    }
    
    /// <summary>
    /// Unspent XP capped by the bar's total reward count; with 15 rewards, 8 XP and 3 chosen it is
    /// Min(15, 5) = 5. It goes negative when more rewards are chosen than XP earned, which
    /// DebugChooseAllRewards can cause.
    /// </summary>
    public int CalculateAvailable(int bar)
    {
        return Mathf.Min(GetRewardBarRewardCount(bar), GetCachedEarned(bar) - CalculateChosen(bar));
    }

    public int CalculateChosen(int bar)
    {
        int count = 0;
        foreach (Reward reward in chosen)
        {
            if (bar == reward.bar)
            {
                ++count;
            }
        }
        return count;
    }

    /// <summary>
    /// mission.xp needs at least one entry per bar. Positive amounts are added to the stored
    /// totals, which reach storage only on a later OutbreakSettings.Save.
    /// </summary>
    public void TransactXP(Mission mission)
    {
        for (int i = 0; i < KeyXpEarned.Length; ++i)
        {
            if (mission.xp[i] > 0)
            {
                int earned = GetCachedEarned(i) + mission.xp[i];
                UnityEngine.Debug.Log(string.Format("Gained {0} {1} XP to a new total of {2}", mission.xp[i], names[i], earned));
                MissionController.Instance.OutbreakSettings.SetInt(KeyXpEarned[i], earned);
            }
        }
    }

    public float CalculatePowerLevel()
    {
        float total = 0;
        foreach (var reward in chosen)
        {
            total += reward.power_level;
        }
        return total;
    }

    public int CalculateEarnedXP()
    {
        int total = 0;
        for (int i = 0; i < KeyXpEarned.Length; ++i)
        {
            total += GetCachedEarned(i);
        }
        return total;
    }
    
    public int CalculateEarnedXP(int bar)
    {
        return bar >= 0 && bar < KeyXpEarned.Length ? GetCachedEarned(bar) : 0;
    }

    /// <summary>
    /// Writes one flag per reward id, indexed by that id, then writes the settings to storage.
    /// </summary>
    private void Save()
    {
        int length = 0;
        for (int i = 0; i < chosen.Count; ++i)
        {
            // Length grows by at least one per chosen reward. Ids 5 then 2 give 6, then Max(6, 2)
            // + 1 = 7, so the saved string is '0010010'. Its trailing flag is unused, and the
            // loader ignores it because it only acts on '1'.
            length = Mathf.Max(length, chosen[i].id) + 1;
        }
        bool[] isChosen = new bool[length];
        for (int i = 0; i < chosen.Count; ++i)
        {
            isChosen[chosen[i].id] = true;
        }
        SetBoolArraySetting(KeyRewardsChosen, isChosen);

        MissionController.Instance.OutbreakSettings.Save();
    }

    /// <summary>
    /// A missing or empty setting gives an empty array, and any character other than '1' reads as
    /// false.
    /// </summary>
    public bool[] GetBoolArraySetting(string key)
    {
        string str = MissionController.Instance.OutbreakSettings.GetString(key, "");
        if (string.IsNullOrEmpty(str))
        {
            return new bool[0];
        }
        
        bool[] result = new bool[str.Length];
        for (int i = 0; i < str.Length; ++i)
        {
            result[i] = str[i] == '1';
        }
        return result;
    }

    public void SetBoolArraySetting(string key, bool[] values)
    {
        char[] chars = new char[values.Length];
        for (int i = 0; i < values.Length; ++i)
        {
            chars[i] = values[i] ? '1' : '0';
        }
        MissionController.Instance.OutbreakSettings.SetString(key, new string(chars));
    }

    /// <summary>
    /// Returns an icon key, a title and a body. The level shown is the gene's count in meta, and
    /// every '!' in the localised text gets a line break after it.
    /// </summary>
    public string[] GetGeneLevelPopup(string ident)
    {
        int count = meta.GetGeneData(ident).count;
        return new string[]
        {
            "experiment_x_game_block",
            CLocalisationManager.GetText("Improved Gene", CLocalisationManager.ETextType.EAllText),
            CLocalisationManager.GetText("Outbreak rewards have made this more powerful! It is now level %d", CLocalisationManager.ETextType.EAllText).Replace("%d", count.ToString()).Replace("!", "!\n") 
        };
    }
    /// <summary>
    /// Same layout as GetGeneLevelPopup, except that the caller supplies the level.
    /// </summary>
    public string[] GetTechLevelPopup(string ident, int level)
    {
        return new string[]
        {
            "experiment_x_game_block",
            CLocalisationManager.GetText("Improved Trait!", CLocalisationManager.ETextType.EAllText),
            CLocalisationManager.GetText("Outbreak rewards have made this more powerful! It is now level %d", CLocalisationManager.ETextType.EAllText).Replace("%d", level.ToString()).Replace("!", "!\n")
        };
    }

    /// <summary>
    /// Returns the live list, so any change to it alters what this controller counts and saves.
    /// </summary>
    public List<Reward> GetChosen()
    {
        return chosen;
    }
}
