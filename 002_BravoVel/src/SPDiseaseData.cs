// Mirrored field for field, in order, by struct SPDiseaseData in stubs/PlagueNative/records.h.
using System.Runtime.InteropServices;

/// <summary>
/// Whole single-player disease state, read and written by SPDisease through its override
/// properties and handed pinned to the native simulation library by SPDiseaseExternal.
/// The native replacement library (stubs/PlagueNative) mirrors this field order, so fields must
/// not be reordered, added, removed or retyped without changing it. Only blittable value types are
/// stored: flags are int fields holding 1 or 0 behind bool properties, as in MPLocalDiseaseData.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 8)]
public class SPDiseaseData
{
    /// <summary>
    /// Offset 0 of the block the native side reads. Each later field's byte offset is the sum of
    /// the sizes before it plus any alignment padding: four bytes for each int, float and four-byte
    /// enum, eight for each long and double. Inserting even one int here would shift every later
    /// field by four bytes on the managed side only.
    /// </summary>
    public int id;
    public int evoPoints;
    public float closedBordersSpreadEnhance;
    public float nexusBonus;
    public float globalInfectiousness;
    public float globalInfectiousnessMax;
    public float globalSeverity;
    public float globalSeverityMax;
    public float globalLethality;
    public float globalLethalityMax;
    public float cureRequirements;
    public float cureRequirementBase;
    public float cureBaseMultiplier;
    public float researchInefficiencyMultiplier;
    public float researchInefficiency;
    public float globalCureResearch;
    public float globalCureResearchThisTurn;
    public float cureCompletePercent;
    public float globalAirRate;
    public float globalSeaRate;
    public float globalLandRate;
    public float globalInfectedPercent;
    public float globalZombiePercent;
    public float infectedPointsPotAll;
    public float infectedPointsPot;
    /// <summary>
    /// Ints and floats interleave without padding because both are four bytes with four-byte
    /// alignment. Swapping an int for a float keeps every offset but changes how the native side
    /// reads those four bytes.
    /// </summary>
    public int dnaPointsGained;
    public float globalSeverityPlusLethality;
    public int natCatCounter;
    public int turnNumber;
    public float uncontrolledAttackBias;
    public int evoPointsSpent;
    public int evoPointsPrevTurn;
    public int numTurnsWithoutEvoChange;
    public int evoBoost;
    public int symptomExtraCost;
    public int abilityExtraCost;
    public int transmissionExtraCost;
    /// <summary>
    /// These three underscored ints back symptomCostIncrease, abilityCostIncrease and
    /// transmissionCostIncrease below. symptomExtraCost and its neighbours above are plain ints
    /// with no wrapper. Native code sees only the int, so it should write 1 or 0 here.
    /// </summary>
    public int _symptomCostIncrease;
    public int _abilityCostIncrease;
    public int _transmissionCostIncrease;
    public float geneticDrift;
    public float geneticDriftMax;
    public int numDNABubbles;
    public int numDNABubblesWithoutTouch;
    public int numCureBubblesWithoutTouch;
    public int numInfectBubblesWithoutTouch;
    public float orangeBubbleMult;
    public float redBubbleMult;
    /// <summary>
    /// _blueBubbleBonusDNA, _bubbleAutopress and _dnaBubbleShowing are backing ints for the
    /// matching bool properties. The bubble counts and multipliers around them are read directly.
    /// </summary>
    public int _blueBubbleBonusDNA;
    public int _bubbleAutopress;
    public int _dnaBubbleShowing;
    public int symptomDevolveCost;
    public int symptomDevolveCostIncrease;
    public int transmissionDevolveCost;
    public int transmissionDevolveCostIncrease;
    public int abilityDevolveCost;
    public int abilityDevolveCostIncrease;
    /// <summary>
    /// _cureFlag, _cureFlagOverride and _diseaseNoticed also sit behind properties. cureFlag and
    /// cureFlagOverride are two separate ints, and nothing in this class derives one from the
    /// other.
    /// </summary>
    public int _cureFlag;
    public int _cureFlagOverride;
    public int _diseaseNoticed;
    public float wealthy;
    public float poverty;
    public float urban;
    public float rural;
    public float hot;
    public float cold;
    public float humid;
    public float arid;
    public float landTransmission;
    public float seaTransmission;
    public float airTransmission;
    public float corpseTransmission;
    public float mutation;
    public float mutationCounter;
    public float mutationTrigger;
    /// <summary>
    /// Backing ints for transmissionRandomMutations, abilityRandomMutations and mutatedThisTurn.
    /// The mutation floats just above are stored plainly, and nothing in this class resets
    /// mutatedThisTurn between turns.
    /// </summary>
    public int _transmissionRandomMutations;
    public int _abilityRandomMutations;
    public int _mutatedThisTurn;
    public float nexusMinInfect;
    public float nexusBonusGene;
    public float globalInfectiousnessTopMultipler;
    public float globalInfectiousnessBottomValue;
    public float globalSeverityTopMultipler;
    public float globalSeverityBottomValue;
    public float globalLethalityTopMultipler;
    public float globalLethalityBottomValue;
    public float cureRequirementBaseMultipler;
    public float infectedPointsPotChange;
    public int difficulty;
    public float difficultyVariable;
    /// <summary>
    /// _zday, _zdayDone and _firstFortSelected back properties. zdayCounter and the fields after it
    /// are plain ints with no wrapper.
    /// </summary>
    public int _zday;
    public int _zdayDone;
    public int _firstFortSelected;
    public int zdayCounter;
    public int zombieDecreaseTurnCount;
    public int zdayLength;
    public int daysUntilMinifortPlaneSpawn;
    public int fortSelectionDay;
    public int numAliveForts;
    public float zdayDead;
    public float zdayInfected;
    public float zombieConversionMod;
    public float zombieCombatStrength;
    public float humanCombatStrength;
    public float zombieDecay;
    public float zombieInfect;
    public float zombieDecayTechMultiplier;
    public float globalZombieDecayMultiplier;
    public float hiZombifiedPopulation;
    public float fortDifficultyModifier;
    public float globalDecayChance;
    public float globalBattleVictoryCount;
    /// <summary>
    /// hotDecayFlag has no bool wrapper and is read as its int value. The same holds for _ep2 below
    /// and _t2 further on, despite the underscore. Float fields named Flag, such as wimpFlag, keep
    /// their float value too.
    /// </summary>
    public int hotDecayFlag;
    public int _ep2;
    public float hordeSpeed;
    public float hordeSize;
    public float reanimateSize;
    public float hordeWaterSpeed;
    public float reanimateZombieCombatStrengthMod;
    public float wimpFlag;
    public int aaCostModifier;
    public int _zombieWin;
    public int _zombieLoss;
    public int _isSpeedRun;
    public int _showExtraPopups;
    public float wormPlaneChance;
    public int wormBubbleLastDay;
    public int numWormBubblesWithoutTouch;
    public int daysToGameWin;
    public int wormBubbleHiddenStatus;
    /// <summary>
    /// First eight-byte field. The 130 four-byte fields from id to wormBubbleHiddenStatus fill 520
    /// bytes, which is already a multiple of 8. Under Pack = 8, totalInfected therefore starts at
    /// byte 520 with no padding. If the count of four-byte fields above became odd, four padding
    /// bytes would be inserted here, and the C struct would have to match.
    /// </summary>
    public long totalInfected;
    public long totalControlledInfected;
    public long totalDead;
    public long totalKilled;
    public long totalZombie;
    public long totalHealthy;
    public long totalUninfected;
    public long infectedThisTurn;
    public long deadThisTurn;
    public long zombiesThisTurn;
    public long infectedApesThisTurn;
    /// <summary>
    /// The eleven longs from byte 520 end at 608. averageInfected and averageDead therefore sit at
    /// 608 and 616, and globalPriority follows at 624, again with no padding.
    /// </summary>
    public double averageInfected;
    public double averageDead;
    public float globalPriority;
    public float globalAwareness;
    public float cureResearchAllocationAverage;
    public float publicOrderAverage;
    public float bonusPriority;
    public int priorityCounter;
    public int recentEventCounter;
    public float globalDeadPercent;
    public float globalHealthyPercent;
    public float globalUninfectedPercent;
    public float globalKilledPercent;
    public int infectedCountryCount;
    public int uninfectedCountryCount;
    public int lethalityDelayTurns;
    public int turnsUntilGameEnd;
    public int totalFlaskBroken;
    public int totalFlaskResearched;
    public int totalFlaskEmpty;
    /// <summary>
    /// After 18 four-byte fields starting at 624, diseaseType lands at byte 696. Its width is that
    /// of Disease.EDiseaseType's underlying type, and every later offset depends on it, so the
    /// native mirror must declare the same width.
    /// </summary>
    public Disease.EDiseaseType diseaseType;
    public float zombieTechMummy;
    public int _t2;
    public int _isScenario;
    public int numCheats;
    public int cheatFlags;
    public int countryOrigin;
    public float populationImmunity;
    public float apeTotalHealthy;
    public float apeTotalInfected;
    public float apeTotalDead;
    public float apeTotalAliveGlobal;
    public float apeTotalHealthyPercent;
    public float apeTotalInfectedPercent;
    public float apeTotalDeadPercent;
    public float apeXSpeciesInfectiousness;
    public float apeInfectiousness;
    public float apeRescueAbility;
    public float apeStrength;
    public float apeLethality;
    public float apeIntelligence;
    public float apeSurvival;
    public float apeSpeed;
    public float changeToHumanImmunity;
    /// <summary>
    /// A long in the middle of four-byte fields. Under Pack = 8 it is placed at the next multiple
    /// of 8, so if the fields before it end on a four-byte boundary, four padding bytes go in front
    /// of it on both sides.
    /// </summary>
    public long apeHordeStash;
    public float apeHordeSpeed;
    public int daysSinceGlobalDrone;
    public float apePriorityLevelGlobal;
    public float migrationCountryDistanceMax;
    public float migrationDistanceWaterMod;
    public float migrationDistanceLandMod;
    public int apeNoticed;
    public int intelligentApeNoticed;
    public int apeTotalLabs;
    public int apeMaxLabs;
    public int apeTotalColonies;
    public int apeMaxColonies;
    public int apeDaysSinceLastColonyBubble;
    public int apeColonyChance;
    public int apeNumCreateColonyAAUsed;
    public float labBaseResearch;
    public int labCounter;
    public int labSpawnThreshold;
    public float apeBonusPriorityGlobal;
    public int labDayCounter;
    public int apeTotalDestroyedLabs;
    public int apeEscapeFlag;
    public int genSysWorking;
    public int simianNarrativePath;
    public float colonyDNABoost;
    public float colonyInfectionBoost;
    public int droneAttackFlag;
    public int apeHumanResponse;
    public float apeColonyBonusPoints;
    public float apeSlowDeathFlag;
    public float apeInfectiousnessBonusFlag;
    public float labDestroyDnaFlag;
    public float reducedLabResearchFlag;
    public int droneThreshold;
    /// <summary>
    /// Same alignment rule as apeHordeStash: apeTotalPopulation starts on a multiple of 8, with
    /// padding before it when needed.
    /// </summary>
    public long apeTotalPopulation;
    public int noIdeaFlag;
    public float sporeCounter;
    public float decayPercentReduction;
    public float geneCompressionCounter;
    public float nucleicAcidFlag;
    public float replicationOverloadFlag;
    public float interceptorOverloadFlag;
    public float apeIntelligenceFlag;
    public float recomputePathsFlag;
    public int transcendenceFlag;
    public int trojanInfectiousness;
    public int trojanLethality;
    public int trojanPublicOrder;
    public int trojanDna;
    public int trojanInfected;
    public int migrationCounter;
    public int _isVampire;
    public int _vday;
    public int _vdayDone;
    public int _shadowDay;
    public int vampireBonus;
    public int _shadowDayDone;
    public int shadowDayCounter;
    public int vdayCounter;
    public int shadowDayLength;
    public int vdayLength;
    public int vampireInfectionBoost;
    public float castleHealingMod;
    public float castleColdClimateResearchMod;
    public int vampireStealthMod;
    public float vampireConversionMod;
    public int _shadowPlagueActive;
    public float castleWealthyResearchMod;
    public float massHypnosisCost;
    public float vampireHypnosisImpact;
    public int numCastleBubblesWithoutTouch;
    public int castleDnaCounter;
    public float castleReturnSpeed;
    public float castleColdResearch;
    public float castleHotResearch;
    public float castleWealthyResearch;
    public float castleHeatClimateResearchMod;
    public float vcomAlert;
    public int pulseCastles;
    public float vampireActivity;
    public int vampireLabLastspawn;
    /// <summary>
    /// Two longs in a row. Only the first can need padding, since the second starts right after
    /// eight bytes.
    /// </summary>
    public long vampireConversionPot;
    public long vampireConversionPotTrigger;
    public int purityEnabledFlag;
    public int vampLabWorking;
    public int vampLabsDestroyed;
    public int vampLabsCurrent;
    public float globalVampireActivityBonus;
    public int vampireNarrativeStory;
    public float vampHealthIncrease;
    public float vampLabFortDnaBonus;
    public float vampRageCostZero;
    public float vampBloodRageCasulatiesIncreased;
    public float vampBloodRageBonusDna;
    public float vampBatRangeBonus;
    public float vampFlightCostsZero;
    public float vampMoreHealthFasterFlight;
    public float vampFlyFasterLoseHealth;
    public float vampAutomaticBloodRage;
    public float vampHealingBonus;
    public float vampLairDefenseBonus;
    public float vampActivityLairCountryBonus;
    public float vampLairDnaQuicker;
    public int castleNumber;
    public int fortDestroyedNumber;
    public int numberOfFortsCreated;
    public float fortDamageBonus;
    public float fortCureBonus;
    public float numberOfFortsToSpawn;
    public float geneticDriftMulti;
    public float outbreakLocalPriorityMultiplier;
    public float globalResearchAgiMod;
    public float globalPublicOrderShield;
    public float globalResearchAiAssistMod;
    public float minResearchAllocation;
    public float outbreakGlobalPriorityMultiplier;
    public int _isMiniNecroa;
    public int nexusCountryNumber;
    public int superCureCountryNumber;
    public int hqCountryNumber;
    public int teamTravelTargetCountryNumber;
    public int drillZeroCountryNumber;
    public int _isCure;
    /// <summary>
    /// Like diseaseType, vaccineStage takes the width of its enum's underlying type, and the C
    /// struct must repeat that width.
    /// </summary>
    public Disease.EVaccineProgressStage vaccineStage;
    public float vaccineKnowledge;
    public float understandingSpeed;
    public float globalBaseInfluence;
    public int numTotalDeadBubblesDNA;
    public float authority;
    /// <summary>
    /// Another long between four-byte fields, aligned to 8 with padding when needed. The run of
    /// Researched ints after it are plain ints with no bool wrapper.
    /// </summary>
    public long totalPopulation;
    public int vaccineDevResearched;
    public int vaccinePrepManResearched;
    public int declareKnowledgeResearched;
    public int skipDevResearched;
    public int NorthAmericaAlertResearched;
    public int SouthAmericaAlertResearched;
    public int EuropeAlertResearched;
    public int AfricaAlertResearched;
    public int AsiaAlertResearched;
    public int teamCt1Researched;
    public int teamAidResearched;
    public int teamFieldResearchersResearched;
    public int aaLockdownsResearched;
    public int aaMedicalAidResearched;
    public int borderMonitoringResearched;
    public int damageLimitationResearched;
    public int _fakeNewsStarted;
    public float vampHealSacrificeMod;
    public int templarDestroyed;
    public int brexitExecute;
    public float deadBodyTransmission;
    public float fakeNewsInformDropPercent;
    public int preSimulate;
    public float globalInfectModMAX;
    public float startingAuthority;
    public float nationalPopUpper;
    public long totalInfectedIntel;
    /// <summary>
    /// Last field. Because the block contains longs and doubles, Pack = 8 rounds its total size up
    /// to a multiple of 8, and the native struct's size must come out the same for the two layouts
    /// to match.
    /// </summary>
    public Disease.EGenericDiseaseFlag genericFlags;

    /// <summary>
    /// Flags over the int fields above: any non-zero value reads as true, and writing stores 1 or 0.
    /// </summary>
    public bool symptomCostIncrease { get { return _symptomCostIncrease != 0; } set { _symptomCostIncrease = value ? 1 : 0; } }
    /// <summary>
    /// Properties take no bytes in the layout. Wrappers like these can be added or removed without
    /// touching the native mirror; only the fields above count.
    /// </summary>
    public bool abilityCostIncrease { get { return _abilityCostIncrease != 0; } set { _abilityCostIncrease = value ? 1 : 0; } }
    public bool transmissionCostIncrease { get { return _transmissionCostIncrease != 0; } set { _transmissionCostIncrease = value ? 1 : 0; } }
    public bool blueBubbleBonusDNA { get { return _blueBubbleBonusDNA != 0; } set { _blueBubbleBonusDNA = value ? 1 : 0; } }
    public bool bubbleAutopress { get { return _bubbleAutopress != 0; } set { _bubbleAutopress = value ? 1 : 0; } }
    public bool dnaBubbleShowing { get { return _dnaBubbleShowing != 0; } set { _dnaBubbleShowing = value ? 1 : 0; } }
    public bool cureFlag { get { return _cureFlag != 0; } set { _cureFlag = value ? 1 : 0; } }
    public bool cureFlagOverride { get { return _cureFlagOverride != 0; } set { _cureFlagOverride = value ? 1 : 0; } }
    public bool diseaseNoticed { get { return _diseaseNoticed != 0; } set { _diseaseNoticed = value ? 1 : 0; } }
    public bool transmissionRandomMutations { get { return _transmissionRandomMutations != 0; } set { _transmissionRandomMutations = value ? 1 : 0; } }
    public bool abilityRandomMutations { get { return _abilityRandomMutations != 0; } set { _abilityRandomMutations = value ? 1 : 0; } }
    public bool mutatedThisTurn { get { return _mutatedThisTurn != 0; } set { _mutatedThisTurn = value ? 1 : 0; } }
    /// <summary>
    /// A round trip through a wrapper normalises the value: if native code leaves 2 in _zday, zday
    /// reads true, and assigning that back through the setter stores 1.
    /// </summary>
    public bool zday { get { return _zday != 0; } set { _zday = value ? 1 : 0; } }
    public bool zdayDone { get { return _zdayDone != 0; } set { _zdayDone = value ? 1 : 0; } }
    public bool firstFortSelected { get { return _firstFortSelected != 0; } set { _firstFortSelected = value ? 1 : 0; } }
    public bool zombieWin { get { return _zombieWin != 0; } set { _zombieWin = value ? 1 : 0; } }
    public bool zombieLoss { get { return _zombieLoss != 0; } set { _zombieLoss = value ? 1 : 0; } }
    public bool isSpeedRun { get { return _isSpeedRun != 0; } set { _isSpeedRun = value ? 1 : 0; } }
    public bool showExtraPopups { get { return _showExtraPopups != 0; } set { _showExtraPopups = value ? 1 : 0; } }
    public bool isScenario { get { return _isScenario != 0; } set { _isScenario = value ? 1 : 0; } }
    /// <summary>
    /// isVampire reads _isVampire, which sits among the vampire fields rather than with the other
    /// flags. The native mirror relies on its position, not its name.
    /// </summary>
    public bool isVampire { get { return _isVampire != 0; } set { _isVampire = value ? 1 : 0; } }
    public bool vday { get { return _vday != 0; } set { _vday = value ? 1 : 0; } }
    public bool vdayDone { get { return _vdayDone != 0; } set { _vdayDone = value ? 1 : 0; } }
    public bool shadowDay { get { return _shadowDay != 0; } set { _shadowDay = value ? 1 : 0; } }
    public bool shadowDayDone { get { return _shadowDayDone != 0; } set { _shadowDayDone = value ? 1 : 0; } }
    public bool shadowPlagueActive { get { return _shadowPlagueActive != 0; } set { _shadowPlagueActive = value ? 1 : 0; } }
    public bool isMiniNecroa { get { return _isMiniNecroa != 0; } set { _isMiniNecroa = value ? 1 : 0; } }
    public bool isCure { get { return _isCure != 0; } set { _isCure = value ? 1 : 0; } }
    /// <summary>
    /// Last wrapper. Each property pairs with exactly one underscored field of the same name minus
    /// the underscore. A default-constructed instance reads false for all of them, because every
    /// int starts at 0.
    /// </summary>
    public bool fakeNewsStarted { get { return _fakeNewsStarted != 0; } set { _fakeNewsStarted = value ? 1 : 0; } }
}
