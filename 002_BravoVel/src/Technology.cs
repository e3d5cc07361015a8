/*
 * Holds the data for one evolvable tech as Unity-serializable public fields: its place in the
 * tree, its graphics and localisation keys, its requirement lists, and a large set of additive
 * modifier values grouped by game mode. LocalisedDescription, GetNumber and GetOverlay derive
 * display values from those fields. GetNumber takes overlays that contain "tech_", and GetOverlay
 * takes the ones that do not. Clone copies every public field by reflection into a new instance.
 * Apply then adds a Reward's impact values onto a subset of the modifiers, so a reward can change
 * a copy's numbers without changing the original's. Nothing in this class reads the modifiers
 * back.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Marks the class for serialization so Unity can store its public fields; rewardLevel further down
/// opts out with NonSerialized.
/// </summary>
[System.Serializable]
public class Technology
{
    /// <summary>
    /// Each entry has an explicit value because Unity saves enum fields as their integer, so
    /// renumbering an entry would change which hex type stored data resolves to.
    /// </summary>
    public enum EHexType
    {
        GENERAL = 0,
        NEURAX = 1,
        NECROA = 2,
        YELLOW = 3,
        GREEN = 4,
        VAMP_WHITE = 5,
        VAMP = 6,
        TILE_LIGHT_BLUE = 7,
        TILE_BLUE = 8,
        CUDDLE_BUG = 9,
        TILE_XENOLITH = 10,
	    TILE_XENOLITH_RED = 11,
        ROUND_BLUE = 12,
        ROUND_LIGHT_BLUE = 13
    }

    public string id;
    public int level;   // level of the tech (from the tree layout)
    public string name;
    public ETechType gridType;
    public int gridPosition;
    public string baseGraphic;
    public string graphicOverlay;
    /// <summary>
    /// Starts null; GetNumber checks it before graphicOverlay, while GetOverlay checks it only
    /// after graphicOverlay is ruled out.
    /// </summary>
    public string techOverlay = null;
    public string description;
    public string descriptionAppended;
    public string diseaseType;
    public string category;
    public Texture2D customGraphic;
    public Texture2D customOverlay;
    public string techRequirementOr;
    /// <summary>
    /// The requirement and exclusion lists are reference fields, so after Clone the copy and the
    /// original hold the same List objects, and editing one list changes both.
    /// </summary>
    public List<string> baseRequiredTechOR;
    public List<string> requiredTechOR;
    public string techRequirementAnd;
    public List<string> requiredTechAND;
    public string notRequirementOr;
    public List<string> notTechOR;
    public string notRequirementAnd;
    public List<string> notTechAND;
    public int startPoint;
    /// <summary>
    /// Apply adds each reward's cost impact here; original_cost is kept apart, and nothing in this
    /// class writes to it after its initial 0.
    /// </summary>
    public int cost;
    public int original_cost = 0;
    public float changeToInfectiousness = 0f;
    public float changeToSeverity = 0f;
    public float changeToLethality = 0f;
    // transmission
    public float changeToLandTransmission = 0f;
    public float changeToSeaTransmission = 0f;
    public float changeToAirTransmission = 0f;
    // Country Modifiers
    public float changeToWealthy = 0f;
    public float changeToPoverty = 0f;
    public float changeToUrban = 0f;
    public float changeToRural = 0f;
    public float changeToHot = 0f;
    public float changeToCold = 0f;
    public float changeToHumid = 0f;
    public float changeToArid = 0f;
    // Corpse transmission.

    public float changeToCorpseTransmission = 0f;
    // Cure Influences.
    public float changeToCureBaseMultiplier = 0f;
    public float changeToResearchInefficiencyMultiplier = 0f;
    public float changeToMutation = 0f;
    public float changeToNonControlInfectAttack = 0f;
    public float changeToNonControlLethalAttack = 0f;
    public float changeToControlInfectDefence = 0f;
    public float changeToControlLethalDefence = 0f;

	// For disease based income - corpse spending
	public float changeToCorpseIncomeMultiplier = 0f;
	/// <summary>
	/// Fields with no initializer still start at 0 by C# default, exactly like the ones written
	/// with = 0f, so both styles mean no change until data sets them.
	/// </summary>
	public float changeToOtherInfectiousness;
	public float changeToOtherSeverity;
	public float changeToOtherLethality;
	public float changeToOtherCureBaseMultiplier;
	public float changeToOtherResearchInefficiencyMultiplier;

	// Flags

	public float changeToDominationFlag;
	public float changeToAllowSpontaneousInfectionFlag;

	// Domination Tech
	public float changeToGeneticMimic;

	public float changeToNexusSmashedFlag;

	public string unlockGem;
	public bool cantDevolve;
	
    /// <summary>
    /// Stored as an int for serialization; isPreEvolved reads only 1 as true and writes back only 0
    /// or 1.
    /// </summary>
    public int preload;

	// multiplier on the requirement cost to devolve
	public float devolveCostMultipler;

	// shading overrides
	public float shadingHead;
	public float shadingChest;
	public float shadingLegs;
	public float shadingArms;
    public float shadingAbs;
    public float shadingSkin;
    public float shadingStomach;
    public float shadingLungs;
    public float shadingHeart;
    public float shadingKidneys;
    public float shadingBrains;
    public float shadingLiver;
    public float shadingIntestines;
    public float shadingTumours;

    /// <summary>
    /// Defaults to GENERAL when the tech's data sets no other hex type.
    /// </summary>
    public EHexType techHexType = EHexType.GENERAL;
    
    #region ape
    /// <summary>
    /// Apply adds to every field of this region, and also to changeToHumanImmunity below.
    /// </summary>
    public float changeToApeXSpeciesInfectiousness = 0;
    public float changeToApeInfectiousness = 0;

    // ape lethality
    public float changeToApeLethality = 0;

    // rescue
    public float changeToApeRescueAbility = 0;

    // stats
    public float changeToApeStrength = 0;
    public float changeToApeIntelligence = 0;
    public float changeToApeSpeed = 0;
    public float changeToApeSurvival = 0;

    // human immunity
    public float changeToHumanImmunity = 0;
    #endregion  

    #region DnaManufacturer
    /// <summary>
    /// Of this region, Apply adds only to the nucleic acid flag, the gene compression counter and
    /// the worm plane chance; the spore counter and the other flags keep their data values.
    /// </summary>
    public float changeToSporeCounter = 0;
    
    public float changeToNucleicAcidFlag = 0;
    public float changeToReplicationOverloadFlag = 0f;
    public float changeToInterceptorOverloadFlag = 0f;
    public float changeToGeneCompressionCounter = 0f;
    public float changeToWormPlaneChance = 0f;
    public float changeToTranscendenceFlag = 0f;
    #endregion

    #region zombies
    /// <summary>
    /// Apply adds to all four values of this region.
    /// </summary>
    public float changeToZCombatStrength = 0;
    public float changeToZombieConversionMod = 0;
    public float changeToLocalZCombatStrengthMod = 0f;
    public float reanimateSizeMultiplier = 0;   // increases the size of horde reanimation

    #endregion

    #region zDay
    public float changeToZday = 0;
    #endregion

	#region hordes
	public float changeToHordeSize = 0;
	public float changeToDecayPercReduction = 0;
	/// <summary>
	/// Apply does not touch changeToTechMummy, unlike the other values of this region.
	/// </summary>
	public float changeToTechMummy = 0f;
    public float hordeSpeedMultiplier = 0f;

	#endregion
	#region Chimera
    public float changeToMigrationCountryDistanceMax = 0f;
    public float changeToMigrationDistanceLandMod = 0f;
    public float changeToApeHordeSpeed = 0f;
    public float changeToMigrationDistanceWaterMod = 0f;
    public float changeToColonyInfectionBoost = 0f;
    public float changeToApeColonyBonusPoints = 0f;
    /// <summary>
    /// Apply does not touch the intelligence flag, the recompute-paths flag or unlockAa; it does
    /// add to the other values of this region.
    /// </summary>
    public float changeToApeIntelligenceFlag = 0f;
    public float changeToRecomputePathsFlag = 0f;
    public string unlockAa;
    public float changeToHordeWaterSpeed = 0;
    #endregion

    #region Trojan Mutation

    public float changeToTrojanInfectiousness = 0f;
    public float changeToTrojanLethality = 0f;
    public float changeToTrojanPublicOrder = 0;
    public float changeToTrojanDna = 0f;
    public float changeToTrojanInfected;

    #endregion

    #region V Day

    /// <summary>
    /// Apply never changes changeToVday, so only data can set it.
    /// </summary>
    public float changeToVday = 0f;

    #endregion

    #region Shadow Day

    /// <summary>
    /// Apply adds to every value of this region except changeToShadowDay and
    /// changeToShadowPlagueActive.
    /// </summary>
    public float changeToShadowDay = 0f;
    public float changeToVampireBonus = 0f;
    public float changeToVampHealSacrificeMod;
    public float changeToVampireInfectionBoost;

    public float changeToCastleHealingMod;
    public float changeToCastleColdClimateResearchMod;
    public float changeToVampireStealthMod;
    public float changeToVampireConversionMod;
    public float changeToShadowPlagueActive;
    public float changeToCastleWealthyResearchMod;
    public float changeToCastleDnaCounter;
    public float changeToCastleReturnSpeed;
    public float changeToCastleHeatClimateResearchMod;

    #endregion

    public float changeToDeadBodyTransmission;

    public bool eventLocked;            // True for any events models that unlock available techs, so they can't be rolled and acquired otherwise.
    
    #region CommandCentre
    /// <summary>
    /// Used to adjust the quantity of each type of Card (Themes, Mechanics, Components, Player) this tech gives a bonus to on unlock
    /// </summary>
    public int themeQtyChange = 0;
    public int mechanicsQtyChange = 0;
    public int componentQtyChange = 0;
    public int playerQtyChange = 0;
    #endregion

    public string techRequirementNotAnd;
    public string techRequirementNotOr;

    public string eventRequirementAnd;

    /// <summary>
    /// Adjusts the multiplier on the Global Medical Capacity
    /// </summary>
	public float changeToGlobalMedicalCapacityMultiplier;

    /// <summary>
    /// A modifier to the three alert levels within the CDC
    /// </summary>
	public float changeToGlobalInfectMod = 0f;
	public float changeToGlobalLethalityMod = 0f;
    /// <summary>
    /// A modifier to the CDC's contact tracing
    /// </summary>
	public float changeToContactTracingEffectivenessMulti;

    /// <summary>
    /// A modifier to the CDC's medical capacity
    /// </summary>
    public float changeToMedicalCapacityEffectivenessMulti;

    /// <summary>
    /// A modifier to the CDC's lockdown strength
    /// </summary>
    public float changeToLockdownEffectivenessMulti;
	public float changeToEconomyDefenseEffectivenessMulti;
   
    public float changeToLocalPriorityMultiplier;
	public float changeToGlobalPriorityAlertModifier;

    public bool padlocked = false;
	public string padlockId;
	public string applyPadlockId;

    public string devolveId;

    public string applyDevolveIds;

	public string diseaseTraitId;

	public string applyDiseaseTraitId;

    public string applyDiseaseTraitIdPosition;

	public bool skipIncreaseTypeCost;

    /// <summary>
    /// A modifier for the default local priority bonus implemented by connected countries.
    /// </summary>
	public float changeToConnectedLocalPriorityMultiplier;

	public int changeToAlertLevel;

	public float changeToReproductionVisual;
	public float changeToMortalityVisual;
	public float changeToUnrestVisual;

	public float changeToLandTravelRestriction;
	public float changeToAirTravelRestriction;
	public float changeToOceanTravelRestriction;

	public float refundPerc;

	public float changeToDevelopmentSpeed;
	public float changeToUnderstandingSpeed;
	public float changeToManufactureSpeed;

	public float changeToVaccineInstabilityMod;
	public float changeToDnaComplexity;

	public float changeToAuthorityMod;
	public float changeToAuthorityInfMulti;
	public float changeToAuthorityDeadMulti;

	public float setAuthCensorshipTimer;

	public int techLevel;
	/// <summary>
	/// Apply adds the reward's human avoidance impact to this field.
	/// </summary>
	public float changeToGroundInfection;

	// runtime only
	[System.NonSerialized]
	public int rewardLevel;


	/// <summary>
	/// With description "a" and descriptionAppended "b", the result is GetText("a") + "\n" +
	/// GetText("b"); with descriptionAppended null or empty, it is just GetText("a").
	/// </summary>
	public string LocalisedDescription
	{
		get
		{
			if (string.IsNullOrEmpty(descriptionAppended))
			{
				return CLocalisationManager.GetText(description, CLocalisationManager.ETextType.EAllText);
			}

			return CLocalisationManager.GetText(description, CLocalisationManager.ETextType.EAllText) + "\n" + CLocalisationManager.GetText(descriptionAppended, CLocalisationManager.ETextType.EAllText);
		}
	}

	/// <summary>
	/// Mirrors preload: a preload of 1 reads true and any other value, such as 2, reads false;
	/// setting true writes 1 and setting false writes 0.
	/// </summary>
	public bool isPreEvolved
    {
		get { return preload == 1; }
        set { preload = value ? 1 : 0; }
    }

	/// <summary>
	/// Returns the overlay name that marks the tech's number: techOverlay if it contains "tech_",
	/// else graphicOverlay if that does, else a name built from an id ending in _1 to _5, else
	/// null.
	/// </summary>
	public string GetNumber()
	{
		if (!string.IsNullOrEmpty(techOverlay) && techOverlay.Contains("tech_"))
		{
			return techOverlay;
		}
		if (!string.IsNullOrEmpty(graphicOverlay) && graphicOverlay.Contains("tech_"))
		{
			return graphicOverlay;
		}
		
		// Only the single digits 1 to 5 are tried, so id "cough_3" gives "tech_3", while
		// "cough_15" matches none of "_1" to "_5" and falls through to null.
		for (int i = 1;i <= 5;i++)
		{
			string str = i.ToString();
			if (id.EndsWith("_" + str))
			{
				return "tech_" + str;
			}
		}
		
		return null;
	}

	/// <summary>
	/// Returns the first overlay that is not a number marker: graphicOverlay unless it is empty or
	/// contains "tech_", then techOverlay under the same test, else null. GetNumber and GetOverlay
	/// therefore split the same two fields between them.
	/// </summary>
	public string GetOverlay()
	{
		if (string.IsNullOrEmpty(graphicOverlay) || graphicOverlay.Contains("tech_"))
        {
            if (string.IsNullOrEmpty(techOverlay) || techOverlay.Contains("tech_"))
            {
                return null;
            }
            else
            {
                return techOverlay;
            }
		}
		return graphicOverlay;
	}

	/// <summary>
	/// Entries after transmission take implicit values, so ability is 1, symptom 2, all 3 and
	/// ESpread 4; inserting a new entry earlier would shift the later ones.
	/// </summary>
	public enum ETechType
	{
		transmission = 0,
		ability,
		symptom,
		all
		, ESpread
	};

    /// <summary>
    /// Shallow clones all variables, used for applying rewards to a disease.
    /// </summary>
    public Technology Clone()
    {
        // Type.GetFields with no arguments returns only public fields, so every field of this
        // class is copied, including rewardLevel despite NonSerialized, while a private field
        // would not be.
        Technology t = new Technology();
        var fieldList = typeof(Technology).GetFields();
        for (int i = 0; i < fieldList.Length; i++)
        {
            // SetValue copies references for class types, so the List and Texture2D fields are
            // shared with the clone, while ints, floats, bools and enums become independent
            // copies.
            fieldList[i].SetValue(t, fieldList[i].GetValue(this));
        }

        return t;
    }


	/// <summary>
	/// Adds each reward impact listed below to its matching modifier, so applying the same reward
	/// twice doubles its effect, and rewardLevel counts how many times this instance has received
	/// one.
	/// </summary>
	public void Apply(Reward reward)
    {
        rewardLevel++;
        // The cast truncates toward zero before adding, so a cost impact of 2.7 adds 2 and one of
        // -1.5 subtracts 1.
        cost += (int)reward.tech_impact_cost;
        changeToInfectiousness += reward.tech_impact_change_to_infectiousness;
        changeToSeverity += reward.tech_impact_change_to_severity;
        changeToLethality += reward.tech_impact_change_to_lethality;

        changeToLandTransmission += reward.tech_impact_change_to_land_transmission;
        changeToSeaTransmission += reward.tech_impact_change_to_sea_transmission;
        changeToAirTransmission += reward.tech_impact_change_to_air_transmission;

        // Country Modifiers
        changeToWealthy += reward.tech_impact_change_to_wealthy;
        changeToPoverty += reward.tech_impact_change_to_poverty;
        changeToUrban += reward.tech_impact_change_to_urban;
        changeToRural += reward.tech_impact_change_to_rural;
        changeToHot += reward.tech_impact_change_to_hot;
        changeToCold += reward.tech_impact_change_to_cold;
        changeToHumid += reward.tech_impact_change_to_humid;
        changeToArid += reward.tech_impact_change_to_arid;

        //Corpse transmission
        changeToCorpseTransmission += reward.tech_impact_change_to_corpse_transmission;
        changeToCureBaseMultiplier += reward.tech_impact_change_to_cure_base_multiplier;
        changeToResearchInefficiencyMultiplier += reward.tech_impact_change_to_research_inefficiency_multiplier;

        changeToMutation += reward.tech_impact_change_to_mutation;
        changeToGeneCompressionCounter += reward.tech_impact_change_to_gene_compression_counter;

        changeToNucleicAcidFlag += reward.tech_impact_change_to_nucleic_acid_flag;
        #region ape
        changeToApeXSpeciesInfectiousness += reward.tech_impact_change_to_ape_x_species_infectiousness;
        changeToApeInfectiousness += reward.tech_impact_change_to_ape_infectiousness;
        changeToApeLethality += reward.tech_impact_change_to_ape_lethality;
        changeToApeRescueAbility += reward.tech_impact_change_to_ape_rescue_ability;
        changeToApeStrength += reward.tech_impact_change_to_ape_strength;
        changeToApeIntelligence += reward.tech_impact_change_to_ape_intelligence;
        changeToApeSpeed += reward.tech_impact_change_to_ape_speed;
        changeToApeSurvival += reward.tech_impact_change_to_ape_survival;
        
        changeToMigrationCountryDistanceMax += reward.tech_impact_change_to_migration_country_distance_max;
        changeToMigrationDistanceLandMod += reward.tech_impact_change_to_migration_distance_land_mod;
        changeToApeHordeSpeed += reward.tech_impact_change_to_ape_horde_speed;
        changeToHordeWaterSpeed += reward.tech_impact_change_to_horde_water_speed;
        changeToMigrationDistanceWaterMod += reward.tech_impact_change_to_migration_distance_water_mod;
        changeToColonyInfectionBoost += reward.tech_impact_change_to_colony_infection_boost;
        changeToApeColonyBonusPoints += reward.tech_impact_change_to_ape_colony_bonus_points;

        #endregion

        changeToHumanImmunity += reward.tech_impact_change_to_human_immunity;
        changeToWormPlaneChance += reward.tech_impact_change_to_worm_plane_chance;

        changeToTrojanInfectiousness += reward.tech_impact_change_to_trojan_infectiousness;
        changeToTrojanLethality += reward.tech_impact_change_to_trojan_lethality;
        changeToTrojanPublicOrder += reward.tech_impact_change_to_trojan_public_order;
        changeToTrojanDna += reward.tech_impact_change_to_trojan_dna;
        changeToTrojanInfected += reward.tech_impact_change_to_trojan_infected;

        changeToDecayPercReduction += reward.tech_impact_change_to_decay_perc_reduction;

        changeToZCombatStrength += reward.tech_impact_change_to_z_combat_strength;
        changeToZombieConversionMod += reward.tech_impact_change_to_zombie_conversion_mod;
        changeToHordeSize += reward.tech_impact_change_to_horde_size;
        hordeSpeedMultiplier += reward.tech_impact_horde_speed_multiplier;

        reanimateSizeMultiplier += reward.tech_impact_reanimate_size_multiplier;
        changeToLocalZCombatStrengthMod += reward.tech_impact_change_to_local_z_combat_strength_mod;

        changeToVampireBonus += reward.tech_impact_change_to_vampire_bonus;
        changeToVampHealSacrificeMod += reward.tech_impact_change_to_vamp_heal_sacrifice_mod;
        changeToVampireInfectionBoost += reward.tech_impact_change_to_vampire_infection_boost;

        changeToCastleHealingMod += reward.tech_impact_change_to_castle_healing_mod;
        changeToVampireStealthMod += reward.tech_impact_change_to_vampire_stealth_mod;
        changeToCastleColdClimateResearchMod += reward.tech_impact_change_to_castle_cold_climate_research_mod;
        changeToVampireConversionMod += reward.tech_impact_change_to_vampire_conversion_mod;

        changeToCastleWealthyResearchMod += reward.tech_impact_change_to_castle_wealthy_research_mod;
        changeToCastleDnaCounter += reward.tech_impact_change_to_castle_dna_counter;
        changeToCastleReturnSpeed += reward.tech_impact_change_to_castle_return_speed;
        changeToCastleHeatClimateResearchMod += reward.tech_impact_change_to_castle_heat_climate_research_mod;


        changeToGroundInfection += reward.tech_impact_change_to_human_avoidance;
    }
}
