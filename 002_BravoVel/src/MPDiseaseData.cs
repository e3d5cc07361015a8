// Mirrored field for field, in order, by struct MPDiseaseData in stubs/PlagueNative/records.h.
using System.Runtime.InteropServices;

/// <summary>
/// One multiplayer disease's state as shared with the multiplayer native library: MPDisease
/// forwards its properties here and MPDiseaseExternal pins the object and hands its address over.
/// The native side is written in C and mirrors the fields below in this exact order and with these
/// types, so adding, moving or retyping a field changes the layout both sides must agree on.
/// Value-type fields only; flags are stored as int (1 true, 0 false) so the object stays blittable
/// and can be pinned, and properties take no space in the layout.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 8)]
public class MPDiseaseData
{
    /// <summary>
    /// Each bool wrapper writes 1 for true and 0 for false into its int backing field, and reads
    /// any non-zero value as true. If the native side writes 2, the getter returns true, and
    /// setting it back stores 1.
    /// </summary>
    public bool closedBordersSpreadEnhance
    {
        get { return _closedBordersSpreadEnhance != 0; }
        set { _closedBordersSpreadEnhance = value ? 1 : 0; }
    }

    public bool nexusBonus
    {
        get { return _nexusBonus != 0; }
        set { _nexusBonus = value ? 1 : 0; }
    }

    public bool symptomCostIncrease
    {
        get { return _symptomCostIncrease != 0; }
        set { _symptomCostIncrease = value ? 1 : 0; }
    }

    public bool abilityCostIncrease
    {
        get { return _abilityCostIncrease != 0; }
        set { _abilityCostIncrease = value ? 1 : 0; }
    }

    public bool transmissionCostIncrease
    {
        get { return _transmissionCostIncrease != 0; }
        set { _transmissionCostIncrease = value ? 1 : 0; }
    }

    public bool blueBubbleBonusDNA
    {
        get { return _blueBubbleBonusDNA != 0; }
        set { _blueBubbleBonusDNA = value ? 1 : 0; }
    }

    public bool bubbleAutopress
    {
        get { return _bubbleAutopress != 0; }
        set { _bubbleAutopress = value ? 1 : 0; }
    }

    public bool dnaBubbleShowing
    {
        get { return _dnaBubbleShowing != 0; }
        set { _dnaBubbleShowing = value ? 1 : 0; }
    }

    /// <summary>
    /// cureFlag and cureFlagOverride use two separate ints, and neither property reads or changes
    /// the other.
    /// </summary>
    public bool cureFlag
    {
        get { return _cureFlag != 0; }
        set { _cureFlag = value ? 1 : 0; }
    }

    public bool cureFlagOverride
    {
        get { return _cureFlagOverride != 0; }
        set { _cureFlagOverride = value ? 1 : 0; }
    }

    public bool diseaseNoticed
    {
        get { return _diseaseNoticed != 0; }
        set { _diseaseNoticed = value ? 1 : 0; }
    }

    public bool transmissionRandomMutations
    {
        get { return _transmissionRandomMutations != 0; }
        set { _transmissionRandomMutations = value ? 1 : 0; }
    }

    public bool abilityRandomMutations
    {
        get { return _abilityRandomMutations != 0; }
        set { _abilityRandomMutations = value ? 1 : 0; }
    }

    public bool mutatedThisTurn
    {
        get { return _mutatedThisTurn != 0; }
        set { _mutatedThisTurn = value ? 1 : 0; }
    }

    public bool zday
    {
        get { return _zday != 0; }
        set { _zday = value ? 1 : 0; }
    }

    public bool zdayDone
    {
        get { return _zdayDone != 0; }
        set { _zdayDone = value ? 1 : 0; }
    }

    public bool firstFortSelected
    {
        get { return _firstFortSelected != 0; }
        set { _firstFortSelected = value ? 1 : 0; }
    }

    public bool zombieWin
    {
        get { return _zombieWin != 0; }
        set { _zombieWin = value ? 1 : 0; }
    }

    public bool zombieLoss
    {
        get { return _zombieLoss != 0; }
        set { _zombieLoss = value ? 1 : 0; }
    }

    public bool isSpeedRun
    {
        get { return _isSpeedRun != 0; }
        set { _isSpeedRun = value ? 1 : 0; }
    }

    public bool showExtraPopups
    {
        get { return _showExtraPopups != 0; }
        set { _showExtraPopups = value ? 1 : 0; }
    }

    /// <summary>
    /// This is the last wrapper, yet its field _isScenario lies far down the layout next to _t2.
    /// Properties and their declaration order have no effect on field offsets.
    /// </summary>
    public bool isScenario
    {
        get { return _isScenario != 0; }
        set { _isScenario = value ? 1 : 0; }
    }

    /// <summary>
    /// Under Pack = 8 the offsets run id 0, evoPoints 4, _closedBordersSpreadEnhance 8, _nexusBonus
    /// 12 and globalInfectiousness 16. These four ints exactly fill the space before the first
    /// 8-byte-aligned double.
    /// </summary>
    public int id;
    public int evoPoints;
    /// <summary>
    /// The int backing fields are public, so code that assigns them directly can store values other
    /// than 0 or 1. The bool getters still map any such value to true or false.
    /// </summary>
    public int _closedBordersSpreadEnhance;
    public int _nexusBonus;
    public double globalInfectiousness;
    public double globalInfectiousnessMax;
    public double globalSeverity;
    public double globalSeverityMax;
    public double globalLethality;
    public double globalLethalityMax;
    public double cureRequirements;
    public double cureRequirementBase;
    public double cureBaseMultiplier;
    public double researchInefficiencyMultiplier;
    public double researchInefficiency;
    public double globalCureResearch;
    public double globalCureResearchThisTurn;
    public double cureCompletePercent;
    public double globalAirRate;
    public double globalSeaRate;
    public double globalLandRate;
    public double globalInfectedPercent;
    public double globalZombiePercent;
    public double infectedPointsPotAll;
    public double infectedPointsPot;
    /// <summary>
    /// This int sits alone between doubles. The 21 doubles starting at offset 16 end at 184, so
    /// dnaPointsGained sits at 184 and 4 bytes of padding follow before globalSeverityPlusLethality
    /// at 192. The C struct has to pad the same way.
    /// </summary>
    public int dnaPointsGained;
    public double globalSeverityPlusLethality;
    /// <summary>
    /// natCatCounter at 200 and turnNumber at 204 pair up, so uncontrolledAttackBias lands on 208
    /// with no padding.
    /// </summary>
    public int natCatCounter;
    public int turnNumber;
    public double uncontrolledAttackBias;
    public int evoPointsSpent;
    public int evoPointsPrevTurn;
    public int numTurnsWithoutEvoChange;
    public int evoBoost;
    public int symptomExtraCost;
    public int abilityExtraCost;
    public int transmissionExtraCost;
    public int _symptomCostIncrease;
    public int _abilityCostIncrease;
    public int _transmissionCostIncrease;
    /// <summary>
    /// The ten ints from offset 216 end at 256, so geneticDrift needs no padding. Adding, removing
    /// or retyping any field above shifts this offset and every offset after it.
    /// </summary>
    public double geneticDrift;
    public double geneticDriftMax;
    public int numDNABubbles;
    public int numDNABubblesWithoutTouch;
    public int numCureBubblesWithoutTouch;
    public int numInfectBubblesWithoutTouch;
    /// <summary>Whole values only: MPDisease floors what it stores.</summary>
    public int orangeBubbleMult;
    /// <summary>Whole values only: MPDisease floors what it stores.</summary>
    public int redBubbleMult;
    public int _blueBubbleBonusDNA;
    public int _bubbleAutopress;
    public int _dnaBubbleShowing;
    public int symptomDevolveCost;
    public int symptomDevolveCostIncrease;
    public int transmissionDevolveCost;
    public int transmissionDevolveCostIncrease;
    public int abilityDevolveCost;
    public int abilityDevolveCostIncrease;
    public int _cureFlag;
    public int _cureFlagOverride;
    public int _diseaseNoticed;
    /// <summary>
    /// Unlike the bool wealthy through arid properties on MPCountry, these are 8-byte doubles.
    /// </summary>
    public double wealthy;
    public double poverty;
    public double urban;
    public double rural;
    public double hot;
    public double cold;
    public double humid;
    public double arid;
    public double landTransmission;
    public double seaTransmission;
    public double airTransmission;
    public double corpseTransmission;
    public double mutation;
    public double mutationCounter;
    public double mutationTrigger;
    /// <summary>
    /// These three ints take 12 bytes after an aligned double, leaving 4 bytes of padding before
    /// nexusMinInfect.
    /// </summary>
    public int _transmissionRandomMutations;
    public int _abilityRandomMutations;
    public int _mutatedThisTurn;
    public double nexusMinInfect;
    public double nexusBonusGene;
    public double globalInfectiousnessTopMultipler;
    public double globalInfectiousnessBottomValue;
    public double globalSeverityTopMultipler;
    public double globalSeverityBottomValue;
    public double globalLethalityTopMultipler;
    public double globalLethalityBottomValue;
    public double cureRequirementBaseMultipler;
    public double infectedPointsPotChange;
    /// <summary>
    /// difficulty is a single int after a double, so 4 bytes of padding come before
    /// difficultyVariable.
    /// </summary>
    public int difficulty;
    public double difficultyVariable;
    /// <summary>
    /// The three wrapper-backed ints and the six counters after them make nine ints, 36 bytes, so 4
    /// bytes of padding precede zdayDead.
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
    public double zdayDead;
    public double zdayInfected;
    public double zombieConversionMod;
    public double zombieCombatStrength;
    public double humanCombatStrength;
    public double zombieDecay;
    public double zombieInfect;
    public double zombieDecayTechMultiplier;
    public double globalZombieDecayMultiplier;
    public double hiZombifiedPopulation;
    public double fortDifficultyModifier;
    public double globalDecayChance;
    public double globalBattleVictoryCount;
    /// <summary>
    /// hotDecayFlag has no bool wrapper, unlike the underscored flag fields. _ep2 is underscored,
    /// but no property here wraps it, so both are read and written as plain ints. Together they
    /// fill 8 bytes without padding.
    /// </summary>
    public int hotDecayFlag;
    public int _ep2;
    public double hordeSpeed;
    public double hordeSize;
    public double reanimateSize;
    public double hordeWaterSpeed;
    public double reanimateZombieCombatStrengthMod;
    /// <summary>
    /// wimpFlag, like several flag-named fields further down such as apeSlowDeathFlag and
    /// recomputePathsFlag, is a double with no bool wrapper and takes 8 bytes in the layout.
    /// </summary>
    public double wimpFlag;
    /// <summary>
    /// aaCostModifier and the four wrapper-backed ints after it make five ints, 20 bytes, so 4
    /// bytes of padding come before wormPlaneChance.
    /// </summary>
    public int aaCostModifier;
    public int _zombieWin;
    public int _zombieLoss;
    public int _isSpeedRun;
    public int _showExtraPopups;
    public double wormPlaneChance;
    public int wormBubbleLastDay;
    public int numWormBubblesWithoutTouch;
    public int daysToGameWin;
    public int wormBubbleHiddenStatus;
    /// <summary>
    /// The four ints above fill 16 bytes, so the first long lands 8-byte aligned. Each long total
    /// needs a 64-bit integer at the same position in the C struct.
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
    public double averageInfected;
    public double averageDead;
    public double globalPriority;
    public double globalAwareness;
    public double cureResearchAllocationAverage;
    public double publicOrderAverage;
    public double bonusPriority;
    public int priorityCounter;
    public int recentEventCounter;
    public double globalDeadPercent;
    public double globalHealthyPercent;
    public double globalUninfectedPercent;
    public double globalKilledPercent;
    public double globalDeadPriority;
    public double researchFocusPriority;
    public double researchFocusMod;
    public int infectedCountryCount;
    public int uninfectedCountryCount;
    public int lethalityDelayTurns;
    public int turnsUntilGameEnd;
    public int totalFlaskBroken;
    public int totalFlaskResearched;
    public int totalFlaskEmpty;
    /// <summary>Held as its int value on the native side.</summary>
    public Disease.EDiseaseType diseaseType;
    public double zombieTechMummy;
    /// <summary>
    /// _t2 has no wrapper here. It, _isScenario, numCheats, cheatFlags and countryOrigin make five
    /// ints, 20 bytes after the zombieTechMummy double, so 4 bytes of padding precede
    /// populationImmunity.
    /// </summary>
    public int _t2;
    public int _isScenario;
    public int numCheats;
    public int cheatFlags;
    public int countryOrigin;
    public double populationImmunity;
    public double apeTotalHealthy;
    public double apeTotalInfected;
    public double apeTotalDead;
    public double apeTotalAliveGlobal;
    public double apeTotalHealthyPercent;
    public double apeTotalInfectedPercent;
    public double apeTotalDeadPercent;
    public double apeXSpeciesInfectiousness;
    public double apeInfectiousness;
    public double apeRescueAbility;
    public double apeStrength;
    public double apeLethality;
    public double apeIntelligence;
    public double apeSurvival;
    public double apeSpeed;
    public double changeToHumanImmunity;
    /// <summary>
    /// apeHordeStash is a long among the ape doubles. Its size matches a double, but the C side
    /// must read it as an integer.
    /// </summary>
    public long apeHordeStash;
    public double apeHordeSpeed;
    public int daysSinceGlobalDrone;
    public double apePriorityLevelGlobal;
    public double migrationCountryDistanceMax;
    public double migrationDistanceWaterMod;
    public double migrationDistanceLandMod;
    /// <summary>
    /// apeNoticed and intelligentApeNoticed are plain ints with no bool wrapper. These nine ints
    /// take 36 bytes, leaving 4 bytes of padding before labBaseResearch.
    /// </summary>
    public int apeNoticed;
    public int intelligentApeNoticed;
    public int apeTotalLabs;
    public int apeMaxLabs;
    public int apeTotalColonies;
    public int apeMaxColonies;
    public int apeDaysSinceLastColonyBubble;
    public int apeColonyChance;
    public int apeNumCreateColonyAAUsed;
    public double labBaseResearch;
    public int labCounter;
    public int labSpawnThreshold;
    public double apeBonusPriorityGlobal;
    /// <summary>
    /// labDayCounter through simianNarrativePath are five ints, 20 bytes, so 4 bytes of padding
    /// precede colonyDNABoost.
    /// </summary>
    public int labDayCounter;
    public int apeTotalDestroyedLabs;
    public int apeEscapeFlag;
    public int genSysWorking;
    public int simianNarrativePath;
    public double colonyDNABoost;
    public double colonyInfectionBoost;
    public int droneAttackFlag;
    public int apeHumanResponse;
    public double apeColonyBonusPoints;
    public double apeSlowDeathFlag;
    public double apeInfectiousnessBonusFlag;
    public double labDestroyDnaFlag;
    public double reducedLabResearchFlag;
    /// <summary>
    /// droneThreshold is one int before the long apeTotalPopulation, so 4 bytes of padding sit
    /// between them. apeTotalPopulation is a long, while the apeTotal counts further up are
    /// doubles.
    /// </summary>
    public int droneThreshold;
    public long apeTotalPopulation;
    /// <summary>
    /// noIdeaFlag is another single int followed by a double, with 4 bytes of padding before
    /// sporeCounter.
    /// </summary>
    public int noIdeaFlag;
    public double sporeCounter;
    public double decayPercentReduction;
    public double geneCompressionCounter;
    public double nucleicAcidFlag;
    public double replicationOverloadFlag;
    public double interceptorOverloadFlag;
    public double apeIntelligenceFlag;
    public double recomputePathsFlag;
    /// <summary>
    /// transcendenceFlag through migrationCounter are seven ints, 28 bytes, so 4 bytes of padding
    /// precede incomeRemainder.
    /// </summary>
    public int transcendenceFlag;
    public int trojanInfectiousness;
    public int trojanLethality;
    /// <summary>Fixed point at 1/10000: MPDisease stores 0.25 as 2500.</summary>
    public int trojanPublicOrder;
    public int trojanDna;
    public int trojanInfected;
    public int migrationCounter;
    public double incomeRemainder;
    public double infectedIncome;
    public double infectedIncomeTurnDNA;
    public double corpseIncome;
    public double corpseIncomeTurnDNA;
    /// <summary>
    /// The two trailing int country numbers after this double fill exactly 8 bytes. The struct
    /// therefore ends on an 8-byte boundary with no tail padding.
    /// </summary>
    public double corpseIncomeMultiplier;
    /// <summary>Country number, or -1 for none.</summary>
    public int nexusCountryNumber;
    /// <summary>Country number, or -1 for none.</summary>
    public int superCureCountryNumber;
}
