/*
 * Holds the single-player disease's setup: tuning values stored in a diseaseData object, default
 * values for a fresh disease, and the start-of-game adjustments. The overridden properties read
 * and write diseaseData directly, and the Country setters also store each country's number there,
 * or -1 for null. The constructor builds that data object first and then fills in defaults.
 * Initialise then runs in a fixed order: cure scenario and curves, the external initialise call,
 * difficulty and mission ambition changes, scenario overrides, cheats, tutorial registration and
 * the map-mods notification.
 */
using BravoVel;

public partial class SPDisease : Disease, ITutorial
{
    /// <summary>
    /// Getters and setters pass straight through to diseaseData, so the value lives only in the
    /// data object; diseaseData must exist before any of these is used.
    /// </summary>
    public override float geneticDriftMulti { get { return diseaseData.geneticDriftMulti; } set { diseaseData.geneticDriftMulti = value; } }
    public override float outbreakLocalPriorityMultiplier { get { return diseaseData.outbreakLocalPriorityMultiplier; } set { diseaseData.outbreakLocalPriorityMultiplier = value; } }

    public override float globalResearchAgiMod { get { return diseaseData.globalResearchAgiMod; } set { diseaseData.globalResearchAgiMod = value; } }
    public override float globalPublicOrderShield { get { return diseaseData.globalPublicOrderShield; } set { diseaseData.globalPublicOrderShield = value; } }
    public override float globalResearchAiAssistMod { get { return diseaseData.globalResearchAiAssistMod; } set { diseaseData.globalResearchAiAssistMod = value; } }
    public override float minResearchAllocation { get { return diseaseData.minResearchAllocation; } set { diseaseData.minResearchAllocation = value; } }
    public override float outbreakGlobalPriorityMultiplier { get { return diseaseData.outbreakGlobalPriorityMultiplier; } set { diseaseData.outbreakGlobalPriorityMultiplier = value; } }
    public override bool isMiniNecroa { get { return diseaseData.isMiniNecroa; } set { diseaseData.isMiniNecroa = value; } }

    /// <summary>
    /// The setter keeps diseaseData.isScenario in step: a null or empty name gives false, any other
    /// name gives true. Initialise reads this name for the cure scenario lookup and compares it
    /// with fixed scenario names.
    /// </summary>
    public override string scenario { get { return _scenario; } set { _scenario = value; diseaseData.isScenario = !string.IsNullOrEmpty(_scenario); } }

    /// <summary>
    /// Only the setter is overridden, so reads use the base getter. The chosen country is recorded
    /// both in the base and, as a number, in diseaseData; null is stored as -1.
    /// </summary>
    public override Country nexus { set
    {
        // The base property is set first, then the number is mirrored, so both always name the
        // same country after a set.
        base.nexus = value;
            if (value == null)
            {
                diseaseData.nexusCountryNumber = -1;
            }
            else
            {
                diseaseData.nexusCountryNumber = value.countryNumber;
            }
        }
    }

    /// <summary>
    /// Same mirroring as nexus: the base keeps the Country and diseaseData keeps its countryNumber,
    /// or -1 when cleared.
    /// </summary>
    public override Country superCureCountry { set
    {
        base.superCureCountry = value;
            if (value == null)
            {
                diseaseData.superCureCountryNumber = -1;
            }
            else
            {
                diseaseData.superCureCountryNumber = value.countryNumber;
            }
        }
    }

    /// <summary>
    /// Mirrors hqCountry into diseaseData.hqCountryNumber; the constructor assigns null here, so a
    /// new disease starts with -1.
    /// </summary>
    public override Country hqCountry
    { set
        {
            base.hqCountry = value;
            if (value == null)
            {
                diseaseData.hqCountryNumber = -1;
            }
            else
            {
                diseaseData.hqCountryNumber = value.countryNumber;
            }
        }
    }

    /// <summary>
    /// Mirrors teamTravelTarget into diseaseData.teamTravelTargetCountryNumber; also cleared to -1
    /// by the constructor's null assignment.
    /// </summary>
    public override Country teamTravelTarget
    { set
        {
            base.teamTravelTarget = value;
            if (value == null)
            {
                diseaseData.teamTravelTargetCountryNumber = -1;
            }
            else
            {
                diseaseData.teamTravelTargetCountryNumber = value.countryNumber;
            }
        }
    }

    /// <summary>
    /// Mirrors drillZeroCountry into diseaseData.drillZeroCountryNumber, using -1 for null.
    /// </summary>
    public override Country drillZeroCountry { set
    {
        base.drillZeroCountry = value;
            if (value == null)
            {
                diseaseData.drillZeroCountryNumber = -1;
            }
            else
            {
                diseaseData.drillZeroCountryNumber = value.countryNumber;
            }
        }
    }

    /// <summary>
    /// Sets the starting state of a new disease; Initialise later changes several of these values,
    /// so they are starting points rather than final values.
    /// </summary>
    public SPDisease()
        : base()
    {
        // Created before any other assignment because the overridden properties further down, such
        // as geneticDriftMulti, outbreakLocalPriorityMultiplier and the hqCountry and
        // teamTravelTarget setters, write into this object.
        diseaseData = new SPDiseaseData();

        // A cureRequirementBase of 25,000,000 with a base multiplier of 1.0; Initialise can reduce
        // a cure requirement base for Xenolith games on higher difficulty or high ambition.
        diseaseData.cureRequirementBase = 25000000.0f;
        diseaseData.cureBaseMultiplier = 1.0f;
        diseaseData.geneticDriftMax = 1.0f;
        diseaseData.nexusMinInfect = 8.0f;
        diseaseData.nexusBonusGene = 5.0f;
        diseaseData.globalInfectiousnessTopMultipler = 0.1f;
        diseaseData.globalInfectiousnessBottomValue = 1.0f;
        diseaseData.globalSeverityTopMultipler = 0.1f;
        diseaseData.globalSeverityBottomValue = 1.0f;
        diseaseData.globalLethalityTopMultipler = 0.05f;
        diseaseData.globalLethalityBottomValue = 0.4f;
        diseaseData.cureRequirementBaseMultipler = 1.45f;
        diseaseData.infectedPointsPotChange = 5.0f;
        // All three cost-increase switches start on.
        diseaseData.symptomCostIncrease = true;
        diseaseData.abilityCostIncrease = true;
        diseaseData.transmissionCostIncrease = true;
        diseaseData.zdayDead = 0.0000001f;
        diseaseData.zombieConversionMod = 0.69f;
        diseaseData.zombieDecay = 0.003f;
        diseaseData.zombieInfect = 0.001f;
        diseaseData.zombieDecayTechMultiplier = 1.0f;
        diseaseData.globalZombieDecayMultiplier = 1.0f;
        diseaseData.hordeSpeed = 3.5f;
        diseaseData.hordeSize = 7.0f;
        diseaseData.reanimateSize = 0.035f;
        diseaseData.hordeWaterSpeed = 0.25f;
        diseaseData.turnsUntilGameEnd = 100;
        diseaseData.lethalityDelayTurns = -1;
        diseaseData.mutationTrigger = 60.0f;
        diseaseData.daysUntilMinifortPlaneSpawn = int.MaxValue;
        diseaseData.daysToGameWin = int.MaxValue;
        diseaseData.showExtraPopups = true;
        // Cheat count and cheat flags start at zero; HasCheat in Initialise checks for cheats on
        // this disease.
        diseaseData.numCheats = 0;
        diseaseData.cheatFlags = 0;
        diseaseData.countryOrigin = 0;
        // APE STAGE
        diseaseData.apeXSpeciesInfectiousness = 0.0f;
        diseaseData.apeInfectiousness = 0.0f;
        diseaseData.apeRescueAbility = 1.0f;
        diseaseData.apeMaxLabs = 3;
        diseaseData.apeMaxColonies = 2;
        diseaseData.apeDaysSinceLastColonyBubble = 0;
        diseaseData.apeColonyChance = 0;
        diseaseData.labBaseResearch = 25000;
        diseaseData.migrationDistanceLandMod = 1.0f;
        diseaseData.migrationDistanceWaterMod = 1.0f;
        diseaseData.migrationCountryDistanceMax = 0;
        diseaseData.apeHordeSpeed = 2.0f;
        diseaseData.apeStrength = 1.0f;
        diseaseData.droneThreshold = 350;

        // Flag and counter values stored in diseaseData all start at zero.
        diseaseData.noIdeaFlag = 0;
        diseaseData.sporeCounter = 0.0f;
        diseaseData.decayPercentReduction = 0.0f;
        diseaseData.geneCompressionCounter = 0.0f;
        diseaseData.nucleicAcidFlag = 0.0f;
        diseaseData.replicationOverloadFlag = 0.0f;
        diseaseData.interceptorOverloadFlag = 0.0f;
        diseaseData.apeIntelligenceFlag = 0.0f;
        diseaseData.recomputePathsFlag = 0.0f;
        diseaseData.transcendenceFlag = 0;

        // From here on, values are assigned by member name rather than through diseaseData
        // directly; members overridden above still end up in diseaseData.
        accumulatedInfections = 0.0f;
        accumulatedCures = 0.0f;
        accumulatedZombies = 0.0f;
        accumulatedIntelligentApes = 0.0f;
        bubblesPopped = 0.0f;
        nukeRussia = false;
        nukeChina = false;
        vday = false;
        vdayDone = false;
        shadowDay = false;
        vampireBonus = 0;
        shadowDayDone = false;
        shadowDayCounter = 0;
        vdayCounter = 0;
        shadowDayLength = 0;
        vdayLength = 0;
        vampLabWorking = 0;
        vampireInfectionBoost = 0;
        castleHealingMod = 0.0f;
        vampireConversionPot = 0;
        vampireConversionPotTrigger = 500000000;
        castleColdClimateResearchMod = 0.0f;
        vampireStealthMod = 0;
        vampireConversionMod = 1.0f;
        shadowPlagueActive = false;
        castleWealthyResearchMod = 0.0f;
        massHypnosisCost = 500;
        vampireHypnosisImpact = 50;
        numCastleBubblesWithoutTouch = 0;
        castleDnaCounter = 0;
        castleReturnSpeed = 0.0f;
        castleColdResearch = 0.0f;
        castleHotResearch = 0.0f;
        castleWealthyResearch = 0.0f;
        castleHeatClimateResearchMod = 0.0f;
        vcomAlert = 0.0f;
        vampireActivity = 0.0f;
        castleNumber = 0;
        fortDamageBonus = 0.0f;
        fortCureBonus = 0.0f;
        fortDestroyedNumber = 0;
        vampireLabLastspawn = 34;
        purityEnabledFlag = 0;
        vampLabsDestroyed = 0;
        vampLabsCurrent = 0;
        maxVampLabs = 0;
        numberOfFortsToSpawn = 0.0f;
        vampHealSacrificeMod = 0.0f;
        globalVampireActivityBonus = 0.0f;
        lairDroneAttackTimer = 0;
        lairDroneAttackDuration = 8.0f;
        templarDestroyed = 0;
        numberOfFortsCreated = 0;
        vampireNarrativeStory = 0;
        vampHealthIncrease = 0.0f;
        vampLabFortDnaBonus = 0.0f;
        vampRageCostZero = 0.0f;
        vampBloodRageCasulatiesIncreased = 0.0f;
        vampBloodRageBonusDna = 0.0f;
        vampBatRangeBonus = 0.0f;
        vampFlightCostsZero = 0.0f;
        vampMoreHealthFasterFlight = 0.0f;
        vampFlyFasterLoseHealth = 0.0f;
        vampAutomaticBloodRage = 0.0f;
        vampHealingBonus = 0.0f;
        vampLairDefenseBonus = 0.0f;
        vampActivityLairCountryBonus = 0.0f;
        vampLairDnaQuicker = 0.0f;
        deadBodyTransmission = 0.0f;
        componentQty = 0;
        themeQty = 0;
        mechanicsQty = 0;
        playerQty = 0;
        isFakeNews = false;
        fakeNewsStarted = false;
        fakeNewsInformDropPercent = 0.0f;
        isCure = false;
        intelInfectedFound = false;
        vaccineKnowledge = 0.0f;
        vaccineKnowledgeMonths = 0.0f;
        vaccineKnowledgeMonthsStart = 0.0f;
        scoreDeadImpactMulti = 10.0f;
        vaccineDevMonths = 0.0f;
        vaccineManMonths = 0.0f;
        vaccineReleaseMonths = 0.0f;
        vaccineStage = EVaccineProgressStage.VACCINE_NONE;
        developmentSpeed = 1.0f;
        understandingSpeed = 1.0f;
        manufactureSpeed = 1.0f;
        manufactureProgress = 0.0f;
        manufactureSet = false;
        totalVaccineDuration = 0;
        vaccineFailCount = 0;
        skipDevSuccess = false;
        skipDevFired = false;
        // barPulseCounter starts at 6; the other vaccine progress values start at zero with the
        // stage at VACCINE_NONE.
        barPulseCounter = 6;
        globalMedicalCapacityMultiplier = 0.0f;
        globalInfectMod = 1.0f;
        globalInfectModMAX = 1.0f;
        globalLethalityMod = 1.0f;
        medicalCapacityEffectivenessMulti = 0.0f;
        economyDefenseEffectivenessMulti = 0.0f;
        contactTracingEffectiveness = 1.0f;
        contactTracingEffectivenessMod = 1.0f;
        contactTracingEffectivenessMult = 1.0f;
        lockdownEffectiveness = 1.0f;
        lockdownEffectivenessMod = 1.0f;
        lockdownEffectivenessMult = 1.0f;
        globalLocalPriorityMultiplier = 0.0f;
        globalPriorityAlertModifier = 1.0f;
        highestLocalPriority = 0.0f;
        estimatedDeathRate = 0.0f;
        connectedLocalPriorityMultiplier = 0.0f;
        influencePoints = 0.0f;
        globalBaseInfluence = 0.0f;
        quarantineInfluence = 0.0f;
        alertLevel = 0;
        teamHighestInfectedPerc = 0.0f;
        // Goes through the overridden hqCountry setter, so diseaseData.hqCountryNumber becomes -1
        // here.
        hqCountry = null;
        globalUnrestMod = 1.0f;
        reproductionVisual = 1.0f;
        mortalityVisual = 1.0f;
        unrestVisual = 0.0f;
        medicalAidDuration = 60.0f;
        investigatorsDuration = 60.0f;
        tempLockdownDuration = 30.0f;
        easyIntel = false;
        landTravelRestriction = 0.0f;
        airTravelRestriction = 0.0f;
        oceanTravelRestriction = 0.0f;
        globalInfectedPercMAX = 0.0f;
        infectedCountriesMAX = 0;
        // Goes through the overridden setter, writing -1 into
        // diseaseData.teamTravelTargetCountryNumber.
        teamTravelTarget = null;
        turnsSinceKnowledge = 0;
        turnsSinceDeadBubble = 0;
        numTotalDeadBubbles = 0;
        deadBubbleChance = 0.0f;
        numTotalDeadBubblesDNA = 0;
        quarantinesActiveCount = 0;
        supportsActiveCount = 0;
        globalAvgCompliance = 1.0f;
        globalUnrestCount = 0.0f;
        lockdownTimerMAX = 0;
        supportTimerMAX = 0;
        spreadCountries = 0;
        isNexusContinentBorder = false;
        economyTimeMulti = 1.0f;
        startingAuthority = 0.0f;
        baseLethality = 0.0f;
        baseInfectivity = 0.0f;
        authority = 0.0f;
        authorityDeduction = 0.0f;
        authorityMod = 0.0f;
        authorityModHighest = 0.0f;
        authLossInfected = 0.0f;
        authLossInfectedDelay = 0.0f;
        authLossInfectedActual = 0.0f;
        authLossInfectedPermanencePerc = 0.0f;
        authLossInfectedYesterday = 0.0f;
        authLossInfectedHighest = 0.0f;
        authLossInfMulti = 1.0f;
        authLossDead = 0.0f;
        authLossDeadDelay = 0.0f;
        authLossDeadHighest = 0.0f;
        authLossDeadActual = 0.0f;
        authLossDeadPermanencePerc = 0.0f;
        authLossDeadYesterday = 0.0f;
        authLossDeadMulti = 1.0f;
        authLossSpread = 0.0f;
        authLossSpreadYesterday = 0.0f;
        authLossComplianceMulti = 1.0f;
        authLossCompliance = 0.0f;
        authCensorship = 0.0f;
        // authCensorshipTimer starts negative, unlike most other timers here, which start at 0.
        authCensorshipTimer = -10;
        authSpreadMod = 0.0f;
        authFreezeCount = 0;
        authWinMin = 0.01f;
        authLossDaysToTrack = 0;
        complianceReturnPerc = 0.2f;
        globalBorderClosedNum = 0;
        globalAirportClosedNum = 0;
        globalPortClosedNum = 0;
        globalBorderClosedPerc = 0.0f;
        globalAirportClosedPerc = 0.0f;
        globalPortClosedPerc = 0.0f;
        diseaseDNAComplexity = 1.0f;
        globalVaccineSpeed = 1.0f;
        bonusLethality = 0.0f;
        manufactureSpeedAuthBonus = 0;
        narrativeEventCounter = 0.0f;
        narrativeEventGap = 0.0f;
        prionIncubationMonths = 0;
        prionVaccineSpeedMulti = 1.0f;
        prionInfectedThresholdMulti = 1.0f;
        preSimMAX = 0;
        nanovirusPauseTimer = 0;
        nanovirusEndTimer = 0;
        nanovirusHeatWeak = false;
        nanovirusColdWeak = false;
        isNanovirus = false;
        fungusBloom = 0.0f;
        fungusSporeMulti = 1.0f;
        fungusSporesReleased = 0;
        localPopUpper = 0.000005f;
        localPopLower = 0.000003f;
        localPopThreshold = 0.0f;
        nationalPopUpper = 0.000110f;
        nationalPopLower = 0.000080f;
        nationalPopThreshold = 0.0f;
        reproductionBarScale = 0.8f;
        mortalityBarScale = 15.0f;
        diseaseLengthMulti = 1;
        cureRequirementReductionMulti = 0.0f;
        cureRequirementReduction = 0.0f;
        // These four go through the overrides at the top, so they start at 0 in diseaseData; the
        // ambition bonuses in Initialise add to the two that Initialise changes.
        globalPublicOrderShield = 0.0f;
        globalResearchAgiMod = 0.0f;
        globalResearchAiAssistMod = 0.0f;
        minResearchAllocation = 0.0f;
        bubbleShowTimeMulti = 1.0f;
        geneticDriftMulti = 0.0f;
        winInfectWorld = false;
        // Both outbreak priority multipliers start at 1.0, so an ambition bonus of 0.06 turns each
        // into 1.06.
        outbreakLocalPriorityMultiplier = 1.0f;
        outbreakGlobalPriorityMultiplier = 1.0f;
        bonusIconDnaMulti = 1.0f;
        bonusIconDnaGain = 0;
        cureCompletePercOn10 = false;
        cureCompletePercOn40 = false;
        cureCompletePercOn70 = false;
        // With ambition 0, the mission block in Initialise adds no bonuses and infectedIncrease is
        // 0, so every scaled multiplier keeps its value.
        ambition = 0;
    }

    /// <summary>
    /// Initialise method callled on Start of Game
    /// </summary>
    public override void Initialise()
    {
        // Cure status comes only from diseaseType; everything in the next block depends on it.
        isCure = diseaseType == EDiseaseType.CURE;

        // Do Cures first
        cureScenario = ECureScenario.None;
        // A cure scenario is worked out only for cure games; otherwise cureScenario stays None and
        // no curves are replaced.
        if (isCure)
        {
            // The cure tutorial always uses the standard cure scenario, whatever the scenario name
            // holds.
            if (CGameManager.gameType == IGame.GameType.CureTutorial)
            {
                cureScenario = ECureScenario.Cure_Standard;
            }
            else
            {
                // All other cure games look up the scenario type from the scenario name set
                // earlier.
                cureScenario = CGameManager.GetCureScenarioType(scenario);
            }
            // The prion scenario replaces the death, heal and infection curves with 21-entry
            // arrays; its infection curve is non-zero only in the first five entries, and its
            // death and heal curves are zero up to the eighteenth entry.
            if (cureScenario == ECureScenario.Cure_Prion)
            {
                isPrion = true;
                curveDie = new float[] { 0.000f, 0.000f, 0.000f, 0.000f, 0.000f, 0.000f, 0.000f, 0.000f, 0.000f, 0.000f, 0.000f, 0.000f, 0.000f, 0.000f, 0.000f, 0.000f, 0.000f, 0.001f, 0.010f, 0.900f, 0.010f };
                curveHeal = new float[] { 0.000f, 0.000f, 0.000f, 0.000f, 0.000f, 0.000f, 0.000f, 0.000f, 0.000f, 0.000f, 0.000f, 0.000f, 0.000f, 0.000f, 0.000f, 0.000f, 0.000f, 0.0001f, 0.001f, 0.005f, 0.050f };
                curveInfect = new float[] { 0.40f, 0.50f, 0.65f, 0.81f, 1.00f, 0.000f, 0.000f, 0.000f, 0.000f, 0.000f, 0.000f, 0.000f, 0.000f, 0.000f, 0.000f, 0.000f, 0.000f, 0.000f, 0.000f, 0.000f, 0.000f };
            }
            // These are separate ifs, but each compares the same enum value, so at most one branch
            // runs. The fungus curves have 21 entries; the infection curve is zero for the first
            // two entries and holds at 1 from the ninth entry on.
            if (cureScenario == ECureScenario.Cure_Fungus)
            {
                isFungus = true;
                
                curveDie = new float[] { 0.000f, 0.000f, 0.000f, 0.000f, 0.000f, 0.000f, 0.000f, 0.000f, 0.000f, 0.000f, 0.000f, 0.010f, 0.010f, 0.010f, 0.010f, 0.010f, 0.020f, 0.020f, 0.050f, 0.850f, 0.010f };
                curveHeal = new float[] { 0.000f, 0.000f, 0.000f, 0.000f, 0.000f, 0.000f, 0.000f, 0.000f, 0.000f, 0.000f, 0.000f, 0.000f, 0.010f, 0.010f, 0.010f, 0.010f, 0.010f, 0.020f, 0.020f, 0.050f, 0.850f };
                curveInfect = new float[] { 0.000f, 0.000f, 0.26705f, 0.38856f, 0.5311f, 0.68194f, 0.82258f, 0.9321f, 1f, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1 };
            }
            // Nanovirus and frozen virus set only a flag here; their curves stay as they were.
            if (cureScenario == ECureScenario.Cure_Nanovirus)
            {
                isNanovirus = true;
            }
            if (cureScenario == ECureScenario.Cure_Frozen_Virus)
            {
                isFrozenVirus = true;
            }
            // Logs the chosen cure scenario together with the raw scenario name.
            UnityEngine.Debug.Log("CURE SCENARIO: "+cureScenario+" scenario: "+scenario);
        }
        
        // Runs after the cure flags and curves are set and before the difficulty, ambition and
        // cheat changes below.
        SPDiseaseExternal.DiseaseInitialise(diseaseData);

        // Alter for lower diffiulty levels
        if (diseaseType == EDiseaseType.NEURAX && difficulty == 0 &&
            scenario != "christmas_spirit" && scenario != "cuddlebug" && scenario != "board_game")
        {
            // Only NEURAX on difficulty 0 gets the extra 1.0 worm plane chance; the three
            // scenarios excluded here are also set to 0 further down for every disease type.
            wormPlaneChance += 1.0f;
        }

        // Xenolith difficulty 2 adds 0.5 mutation, takes 2 from infectedPointsPot and cuts
        // cureRequirementBase by 5%, so 25,000,000 becomes 23,750,000. Difficulty 3 adds 1.0,
        // takes 3, cuts 10% (22,500,000) and lowers aaCostModifier by 1. Other difficulties skip
        // these changes.
        if (diseaseType == EDiseaseType.XENOLITH_TYPE)
        {
            // Modify challenge level
            if (difficulty == 2)
            {
                mutation += 0.5f;
                infectedPointsPot -= 2.0f;
                cureRequirementBase -= cureRequirementBase * 0.05f;
            }
            else if (difficulty == 3)
            {
                mutation += 1.0f;
                infectedPointsPot -= 3.0f;
                cureRequirementBase -= cureRequirementBase * 0.1f;
                aaCostModifier -= 1;
            }

            // Every Xenolith game gets these two changes whatever its difficulty, and the 10
            // points are added before any cheat that replaces evoPoints outright.
            globalInfectiousnessMax = 0.0f;
            evoPoints += 10;
        }

        // The ambition checks are separate ifs, so each level also gets every lower level's bonus.
        // At ambition 10 a non-Xenolith disease gets +0.06 on both outbreak multipliers, +0.13
        // public order shield and researchMulti 0.07. A Xenolith disease also gets +0.25 mutation,
        // researchMulti 0.12 and a 5% lower cureRequirementBase.
        if (Mission != null)
        {
            float researchMulti = 0.0f;
            if (ambition >= 2)
            {
                outbreakLocalPriorityMultiplier += 0.06f;
                if (isXenolithType) { mutation += 0.05f; }
            }
            if (ambition >= 3)
            {
                globalPublicOrderShield += 0.06f;
            }
            if (ambition >= 4)
            {
                researchMulti += 0.03f;
            }
            if (ambition >= 5)
            {
                outbreakGlobalPriorityMultiplier += 0.06f;
                if (isXenolithType) { mutation += 0.1f; }
            }
            if (ambition >= 6)
            {
                if (isXenolithType) { researchMulti += 0.05f; }
            }
            if (ambition >= 7)
            {
                globalPublicOrderShield += 0.07f;
            }
            if (ambition >= 8)
            {
                if (isXenolithType) { mutation += 0.1f; }
            }
            if (ambition >= 9)
            {
                researchMulti += 0.04f;
            }
            if (ambition >= 10)
            {
                if (isXenolithType) { cureRequirementBase *= 0.95f; }
            }

            // Each ambition level is worth 0.02. At ambition 5 the value is 0.1, so infectiousness
            // and lethality top and bottom values are multiplied by 0.9 and severity values by
            // 1.1.
            float infectedIncrease = (float)ambition * 0.02f;
            global_infectiousness_top_multipler *= (1.0f - infectedIncrease);
            global_infectiousness_bottom_value *= (1.0f - infectedIncrease);
            global_severity_top_multipler *= (1.0f + infectedIncrease);
            global_severity_bottom_value *= (1.0f + infectedIncrease);
            global_lethality_top_multipler *= (1.0f - infectedIncrease);
            global_lethality_bottom_value *= (1.0f - infectedIncrease);

            // Every country's medicalBudget grows by researchMulti, so 0.07 multiplies it by 1.07.
            // Because this multiplies the current budget, running Initialise again on the same
            // world would apply the increase a second time.
            foreach (Country c in World.instance.countries)
            {
                c.medicalBudget *= (1.0f + researchMulti);
            }
        }

        // Runs after the difficulty bonus, so these three scenarios end with a zero worm plane
        // chance for every disease type and difficulty.
        if (scenario == "christmas_spirit" || scenario == "board_game" || scenario == "cuddlebug")
        {
            wormPlaneChance = 0.0f;
        }
        
        // Apply AAS cheats
        if (HasCheat(Disease.ECheatType.UNLIMITED))
            evoPoints = 9999;
        // IMMUNE adds 2.0 to diseaseData.researchInefficiencyMultiplier instead of replacing it.
        if (HasCheat(Disease.ECheatType.IMMUNE))
            diseaseData.researchInefficiencyMultiplier += 2.0f;
        // SHUFFLE and CURE_SHUFFLE both call ShuffleTech, so a disease with both cheats has its
        // tech shuffled twice; the two lucky dip cheats repeat ApplyLuckyDip in the same way.
        if (HasCheat(Disease.ECheatType.SHUFFLE))
        {
            DataImporter.ShuffleTech(this);
            AddFlag(EGenericDiseaseFlag.CheatShuffle);
        }
        if (HasCheat(Disease.ECheatType.LUCKY_DIP))
        {
            DataImporter.ApplyLuckyDip(this);
            AddFlag(EGenericDiseaseFlag.CheatLuckyDip);
        }
        // GOLDEN_HANDSHAKE is checked after UNLIMITED, so with both cheats evoPoints ends at
        // 9,000,000. Either cheat replaces the Xenolith +10 rather than adding to it.
        if (HasCheat(Disease.ECheatType.GOLDEN_HANDSHAKE))
            evoPoints = 9000000;
        // These four cheats only set a flag here; the flag is all this method records for them.
        if (HasCheat(Disease.ECheatType.ADVANCE_PLANNING))
            AddFlag(EGenericDiseaseFlag.CheatAdvancePlanning);
        if (HasCheat(Disease.ECheatType.FULL_SUPPORT))
            AddFlag(EGenericDiseaseFlag.CheatFullSupport);
        if (HasCheat(Disease.ECheatType.MAXIMUM_POWER))
            AddFlag(EGenericDiseaseFlag.CheatMaximumPower);
        if (HasCheat(Disease.ECheatType.THE_AVENGERS))
            AddFlag(EGenericDiseaseFlag.CheatTheAvengers);
        if (HasCheat(Disease.ECheatType.CURE_LUCKY_DIP))
        {
            DataImporter.ApplyLuckyDip(this);
            AddFlag(EGenericDiseaseFlag.CheatCureLuckyDip);
        }
        if (HasCheat(Disease.ECheatType.CURE_SHUFFLE))
        {
            DataImporter.ShuffleTech(this);
            AddFlag(EGenericDiseaseFlag.CheatCureShuffle);
        }

        // Registers this disease with the tutorial system through its ITutorial interface.
        TutorialSystem.RegisterInterface(this);

        if (CGameManager.IsTutorialGame)
        {
            // The tutorial bonus is added after the cheats, so it stacks on any evoPoints value a
            // cheat has set.
            evoPoints += 15;
        }

        // Called last, so map mods see the disease after every scenario, difficulty, ambition and
        // cheat change above.
        MapModsCommon.OnDiseaseLoaded(this);
    }
}
