/*
 * Keeps the whole per-country disease model in one SPLocalDiseaseData object and exposes it
 * through LocalDisease's overridable properties, each a plain forward with no caching, checks or
 * side effects. SPDisease gives that same object to the native country update, so a value the
 * native pass writes is what the next getter returns, and a value managed code sets is what the
 * next native pass reads. Each turn the native update runs first. GameUpdate then does the work
 * that needs the object graph and finally copies the country's population and this record's
 * uninfected count back into the record. GetPublicOrderEffect is a pure calculation over the
 * stored infected, dead and severity values.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Single-player local disease. Its model lives in mData, which SPDisease hands to the native
/// country update together with the disease and country records; every model property below
/// reads and writes straight through to it, so the native pass and the managed code see the same
/// values.
/// </summary>
public class SPLocalDisease : LocalDisease
{
    /// <summary>
    /// Created once with the object, and every property reads this reference on each call.
    /// Assigning a new SPLocalDiseaseData here would switch all properties at once, while anything
    /// holding the old object, such as a native pass given it earlier, would keep stale values.
    /// </summary>
    public SPLocalDiseaseData mData = new SPLocalDiseaseData();

    /// <summary>
    /// countryNumber and diseaseID are plain stored ints. Setting them does not change the country
    /// or disease objects that GameUpdate uses.
    /// </summary>
    public override int countryNumber { get => mData.countryNumber; set => mData.countryNumber = value; }
    public override int diseaseID { get => mData.diseaseID; set => mData.diseaseID = value; }
    /// <summary>
    /// No setter here clamps or validates: a negative population or a percentage above 1 is stored
    /// and returned as given, so ranges are kept only by whatever computes the values.
    /// </summary>
    public override long killedPopulation { get => mData.killedPopulation; set => mData.killedPopulation = value; }
    /// <summary>
    /// _controlledInfected keeps its underscore in the override name and forwards to the member of
    /// the same name, like the rest.
    /// </summary>
    public override long _controlledInfected { get => mData._controlledInfected; set => mData._controlledInfected = value; }
    public override long zombie { get => mData.zombie; set => mData.zombie = value; }
    public override long uncontrolledInfected { get => mData.uncontrolledInfected; set => mData.uncontrolledInfected = value; }
    /// <summary>
    /// The prev values are separate stored members. Nothing in this class copies the current counts
    /// into them, so they change only when some caller assigns them.
    /// </summary>
    public override long prevKilled { get => mData.prevKilled; set => mData.prevKilled = value; }
    public override long prevInfected { get => mData.prevInfected; set => mData.prevInfected = value; }
    public override long prevZombie { get => mData.prevZombie; set => mData.prevZombie = value; }
    public override long prevInfectedApes { get => mData.prevInfectedApes; set => mData.prevInfectedApes = value; }
    public override float localPriority { get => mData.localPriority; set => mData.localPriority = value; }
    public override float localBonusPriority { get => mData.localBonusPriority; set => mData.localBonusPriority = value; }
    public override float localCureResearch { get => mData.localCureResearch; set => mData.localCureResearch = value; }
    public override float cureResearchAllocation { get => mData.cureResearchAllocation; set => mData.cureResearchAllocation = value; }
    public override float localPriorityCounter { get => mData.localPriorityCounter; set => mData.localPriorityCounter = value; }
    public override float localInfectiousness { get => mData.localInfectiousness; set => mData.localInfectiousness = value; }
    public override float localSeverity { get => mData.localSeverity; set => mData.localSeverity = value; }
    public override float localLethality { get => mData.localLethality; set => mData.localLethality = value; }
    public override float localCorpseTransmission { get => mData.localCorpseTransmission; set => mData.localCorpseTransmission = value; }
    /// <summary>
    /// localInfectedPercent and infectedPercent are two separate stored values. GameUpdate and
    /// GetPublicOrderEffect read only infectedPercent.
    /// </summary>
    public override float localInfectedPercent { get => mData.localInfectedPercent; set => mData.localInfectedPercent = value; }
    public override float deadPercent { get => mData.deadPercent; set => mData.deadPercent = value; }
    public override float infectedPercent { get => mData.infectedPercent; set => mData.infectedPercent = value; }
    public override float zombiePercent { get => mData.zombiePercent; set => mData.zombiePercent = value; }
    /// <summary>
    /// infectedPopulationOverride and deadPopulationOverride are floats stored beside long counts.
    /// They are kept as given, and no accessor applies them to those counts.
    /// </summary>
    public override float infectedPopulationOverride { get => mData.infectedPopulationOverride; set => mData.infectedPopulationOverride = value; }
    public override float deadPopulationOverride { get => mData.deadPopulationOverride; set => mData.deadPopulationOverride = value; }
    public override float maxDeadChangePerTurn { get => mData.maxDeadChangePerTurn; set => mData.maxDeadChangePerTurn = value; }
    /// <summary>
    /// The rates from H2I to Z2D and the Override rates after them are each stored independently;
    /// no accessor here combines a rate with its Override.
    /// </summary>
    public override float H2I { get => mData.H2I; set => mData.H2I = value; }
    public override float I2D { get => mData.I2D; set => mData.I2D = value; }
    public override float D2Z { get => mData.D2Z; set => mData.D2Z = value; }
    public override float I2Z { get => mData.I2Z; set => mData.I2Z = value; }
    public override float H2Z { get => mData.H2Z; set => mData.H2Z = value; }
    public override float H2D { get => mData.H2D; set => mData.H2D = value; }
    public override float Z2D { get => mData.Z2D; set => mData.Z2D = value; }
    public override float D2ZOverride { get => mData.D2ZOverride; set => mData.D2ZOverride = value; }
    public override float I2ZOverride { get => mData.I2ZOverride; set => mData.I2ZOverride = value; }
    public override float H2ZOverride { get => mData.H2ZOverride; set => mData.H2ZOverride = value; }
    public override float H2DOverride { get => mData.H2DOverride; set => mData.H2DOverride = value; }
    public override float Z2DOverride { get => mData.Z2DOverride; set => mData.Z2DOverride = value; }
    public override float cureRollout { get => mData.cureRollout; set => mData.cureRollout = value; }
    public override float borderStatusValue { get => mData.borderStatusValue; set => mData.borderStatusValue = value; }
    public override int turnsSinceBluePlane { get => mData.turnsSinceBluePlane; set => mData.turnsSinceBluePlane = value; }
    /// <summary>
    /// isSuperCureCountry and isNexus are stored per record. They are not derived from the
    /// disease-wide nexusCountryNumber or superCureCountryNumber of SPDiseaseData.
    /// </summary>
    public override bool isSuperCureCountry { get => mData.isSuperCureCountry; set => mData.isSuperCureCountry = value; }
    public override bool isNexus { get => mData.isNexus; set => mData.isNexus = value; }
    public override int zombieInactivityCounter { get => mData.zombieInactivityCounter; set => mData.zombieInactivityCounter = value; }
    public override float localZombieCombatStrength { get => mData.localZombieCombatStrength; set => mData.localZombieCombatStrength = value; }
    public override float localZombieCombatStrengthMax { get => mData.localZombieCombatStrengthMax; set => mData.localZombieCombatStrengthMax = value; }
    public override float localZombieDecayMultiplier { get => mData.localZombieDecayMultiplier; set => mData.localZombieDecayMultiplier = value; }
    public override float localZombieDecayOverride { get => mData.localZombieDecayOverride; set => mData.localZombieDecayOverride = value; }
    public override float maxDecayChangePerTurn { get => mData.maxDecayChangePerTurn; set => mData.maxDecayChangePerTurn = value; }
    /// <summary>
    /// originalPopulation and uninfectedPopulation are overwritten at the end of every non-Xenolith
    /// GameUpdate, so a value set here between turns lasts only until then.
    /// </summary>
    public override long originalPopulation { get => mData.originalPopulation; set => mData.originalPopulation = value; }
    public override long uninfectedPopulation { get => mData.uninfectedPopulation; set => mData.uninfectedPopulation = value; }
    /// <summary>
    /// flaskBroken, flaskResearched and flaskEmpty are per-record ints, kept apart from the
    /// disease-wide totalFlask fields of SPDiseaseData; nothing in this class sums them into those
    /// totals.
    /// </summary>
    public override int flaskBroken { get => mData.flaskBroken; set => mData.flaskBroken = value; }
    public override int flaskResearched { get => mData.flaskResearched; set => mData.flaskResearched = value; }
    public override int flaskEmpty { get => mData.flaskEmpty; set => mData.flaskEmpty = value; }
    public override float I2DAdditional { get => mData.I2DAdditional; set => mData.I2DAdditional = value; }
    public override long apeHealthyPopulation { get => mData.apeHealthyPopulation; set => mData.apeHealthyPopulation = value; }
    public override long apeDeadPopulation { get => mData.apeDeadPopulation; set => mData.apeDeadPopulation = value; }
    public override long apeInfectedPopulation { get => mData.apeInfectedPopulation; set => mData.apeInfectedPopulation = value; }
    public override float healthyImmunePercent { get => mData.healthyImmunePercent; set => mData.healthyImmunePercent = value; }
    public override float healthySusceptiblePercent { get => mData.healthySusceptiblePercent; set => mData.healthySusceptiblePercent = value; }
    public override float apeTotalAlivePopulation { get => mData.apeTotalAlivePopulation; set => mData.apeTotalAlivePopulation = value; }
    public override float apeH2I { get => mData.apeH2I; set => mData.apeH2I = value; }
    public override float apeI2D { get => mData.apeI2D; set => mData.apeI2D = value; }
    public override float apeH2D { get => mData.apeH2D; set => mData.apeH2D = value; }
    public override float apePercCaptivity { get => mData.apePercCaptivity; set => mData.apePercCaptivity = value; }
    public override float apeHealthyPercent { get => mData.apeHealthyPercent; set => mData.apeHealthyPercent = value; }
    public override float apeInfectedPercent { get => mData.apeInfectedPercent; set => mData.apeInfectedPercent = value; }
    public override float apeDeadPercent { get => mData.apeDeadPercent; set => mData.apeDeadPercent = value; }
    public override float immuneH2D { get => mData.immuneH2D; set => mData.immuneH2D = value; }
    public override float susceptibleH2D { get => mData.susceptibleH2D; set => mData.susceptibleH2D = value; }
    public override float apePriorityLevelLocal { get => mData.apePriorityLevelLocal; set => mData.apePriorityLevelLocal = value; }
    public override float apePriorityLevelLocalRaw { get => mData.apePriorityLevelLocalRaw; set => mData.apePriorityLevelLocalRaw = value; }
    public override float apeActivityLevel { get => mData.apeActivityLevel; set => mData.apeActivityLevel = value; }
    public override int apeStatusRampage { get => mData.apeStatusRampage; set => mData.apeStatusRampage = value; }
    public override int daysSinceLocalDrone { get => mData.daysSinceLocalDrone; set => mData.daysSinceLocalDrone = value; }
    public override int apeHiddenCounter { get => mData.apeHiddenCounter; set => mData.apeHiddenCounter = value; }
    public override int apeRampageCounter { get => mData.apeRampageCounter; set => mData.apeRampageCounter = value; }
    /// <summary>
    /// apeFirstInfectionEffectDone and masterLabFlag are ints, not bools, so any integer value
    /// passes through unchanged.
    /// </summary>
    public override int apeFirstInfectionEffectDone { get => mData.apeFirstInfectionEffectDone; set => mData.apeFirstInfectionEffectDone = value; }
    public override float apeSuitability { get => mData.apeSuitability; set => mData.apeSuitability = value; }
    public override int masterLabFlag { get => mData.masterLabFlag; set => mData.masterLabFlag = value; }
    public override int apeRampageMission { get => mData.apeRampageMission; set => mData.apeRampageMission = value; }
    public override float localApeInfectiousness { get => mData.localApeInfectiousness; set => mData.localApeInfectiousness = value; }
    public override float localApeLethality { get => mData.localApeLethality; set => mData.localApeLethality = value; }
    public override float apePopMod { get => mData.apePopMod; set => mData.apePopMod = value; }
    public override float apeInfectionRate { get => mData.apeInfectionRate; set => mData.apeInfectionRate = value; }
    public override float humanStrength { get => mData.humanStrength; set => mData.humanStrength = value; }
    public override float localApeStrength { get => mData.localApeStrength; set => mData.localApeStrength = value; }
    public override float apeActivityImpact { get => mData.apeActivityImpact; set => mData.apeActivityImpact = value; }
    public override int apeColonyBubbleCounter { get => mData.apeColonyBubbleCounter; set => mData.apeColonyBubbleCounter = value; }
    public override int droneAttackSuccessFlag { get => mData.droneAttackSuccessFlag; set => mData.droneAttackSuccessFlag = value; }
    /// <summary>
    /// GameUpdate compares this float with disease.droneThreshold, an int converted to float for
    /// the test. With a threshold of 10, a counter of 9.5 sends no drone and 10.0 does, provided
    /// droneAttackFlag is above 0.
    /// </summary>
    public override float localDroneCounter { get => mData.localDroneCounter; set => mData.localDroneCounter = value; }
    /// <summary>
    /// LocalDisease's virtual model: forwarded too, so the cure, vampire and misinformation country
    /// updates of the native library read and write the same values as the managed code.
    /// </summary>
    public override float vampireUnderAttackFlag { get => mData.vampireUnderAttackFlag; set => mData.vampireUnderAttackFlag = value; }
    public override float vampirePresenceCounter { get => mData.vampirePresenceCounter; set => mData.vampirePresenceCounter = value; }
    /// <summary>
    /// castleState is an ECastleState held in mData, and assignment is not range checked.
    /// </summary>
    public override ECastleState castleState { get => mData.castleState; set => mData.castleState = value; }
    public override float fortDestroyedCounter { get => mData.fortDestroyedCounter; set => mData.fortDestroyedCounter = value; }
    public override float fortResearchDays { get => mData.fortResearchDays; set => mData.fortResearchDays = value; }
    public override float fortRebuildDelay { get => mData.fortRebuildDelay; set => mData.fortRebuildDelay = value; }
    public override bool vampireSpawn { get => mData.vampireSpawn; set => mData.vampireSpawn = value; }
    /// <summary>
    /// These accessors do not hold fortHealth at or below fortHealthMax; the two are independent
    /// stored floats.
    /// </summary>
    public override float fortHealth { get => mData.fortHealth; set => mData.fortHealth = value; }
    public override float fortHealthMax { get => mData.fortHealthMax; set => mData.fortHealthMax = value; }
    public override int consumeFlag { get => mData.consumeFlag; set => mData.consumeFlag = value; }
    public override int lastConsumeTurn { get => mData.lastConsumeTurn; set => mData.lastConsumeTurn = value; }
    public override int castleBubbleCounter { get => mData.castleBubbleCounter; set => mData.castleBubbleCounter = value; }
    /// <summary>
    /// localVampireActivity is per record. The disease-wide vampireActivity and
    /// globalVampireActivityBonus live in SPDiseaseData and are not updated from it here.
    /// </summary>
    public override float localVampireActivity { get => mData.localVampireActivity; set => mData.localVampireActivity = value; }
    public override int vampireObituaryCount { get => mData.vampireObituaryCount; set => mData.vampireObituaryCount = value; }
    public override int numberDeadVampires { get => mData.numberDeadVampires; set => mData.numberDeadVampires = value; }
    public override int castleObituaryCount { get => mData.castleObituaryCount; set => mData.castleObituaryCount = value; }
    public override int vampireBirthCount { get => mData.vampireBirthCount; set => mData.vampireBirthCount = value; }
    public override int fortAttackFailedFlag { get => mData.fortAttackFailedFlag; set => mData.fortAttackFailedFlag = value; }
    public override int droneTargetFlag { get => mData.droneTargetFlag; set => mData.droneTargetFlag = value; }
    public override int daysTillActive { get => mData.daysTillActive; set => mData.daysTillActive = value; }
    public override float vampireHealthDamage { get => mData.vampireHealthDamage; set => mData.vampireHealthDamage = value; }
    public override float H2DAdditional { get => mData.H2DAdditional; set => mData.H2DAdditional = value; }
    public override bool peopleAttackVampire { get => mData.peopleAttackVampire; set => mData.peopleAttackVampire = value; }
    public override bool castleBubbleShowing { get => mData.castleBubbleShowing; set => mData.castleBubbleShowing = value; }
    public override float localDeadBodyTransmission { get => mData.localDeadBodyTransmission; set => mData.localDeadBodyTransmission = value; }
    public override float fakeNewsWinRollout { get => mData.fakeNewsWinRollout; set => mData.fakeNewsWinRollout = value; }
    public override int framesWithoutHistory { get => mData.framesWithoutHistory; set => mData.framesWithoutHistory = value; }
    public override bool firstHistoryFrame { get => mData.firstHistoryFrame; set => mData.firstHistoryFrame = value; }
    public override long lastKnownInfectedCount { get => mData.lastKnownInfectedCount; set => mData.lastKnownInfectedCount = value; }
    public override int diseaseLength { get => mData.diseaseLength; set => mData.diseaseLength = value; }
    public override int temporalCounter { get => mData.temporalCounter; set => mData.temporalCounter = value; }
    /// <summary>
    /// GameUpdate only raises this value: with readings of 0.3 and then 0.2 it stays at 0.3. A
    /// lower value set by hand holds until the next GameUpdate compares again.
    /// </summary>
    public override float highestInfectedPercent { get => mData.highestInfectedPercent; set => mData.highestInfectedPercent = value; }
    public override bool hasIntel { get => mData.hasIntel; set => mData.hasIntel = value; }
    /// <summary>
    /// A per-record value, stored separately from the disease-wide authority and startingAuthority
    /// fields of SPDiseaseData.
    /// </summary>
    public override float authority { get => mData.authority; set => mData.authority = value; }
    public override float vehicleInfectionBoostChance { get => mData.vehicleInfectionBoostChance; set => mData.vehicleInfectionBoostChance = value; }
    public override float overflowLocalLethality { get => mData.overflowLocalLethality; set => mData.overflowLocalLethality = value; }
    public override float capacityOverflowTime { get => mData.capacityOverflowTime; set => mData.capacityOverflowTime = value; }
    public override float localCureProgress { get => mData.localCureProgress; set => mData.localCureProgress = value; }
    public override float standardLocalPriority { get => mData.standardLocalPriority; set => mData.standardLocalPriority = value; }
    public override float connectedLocalPriority { get => mData.connectedLocalPriority; set => mData.connectedLocalPriority = value; }
    public override float paranoia { get => mData.paranoia; set => mData.paranoia = value; }
    public override float capacityOverload { get => mData.capacityOverload; set => mData.capacityOverload = value; }
    public override float teamMedicalCapacityMod { get => mData.teamMedicalCapacityMod; set => mData.teamMedicalCapacityMod = value; }
    public override float actualBaseInfluence { get => mData.actualBaseInfluence; set => mData.actualBaseInfluence = value; }
    public override float actualMedicalCapacity { get => mData.actualMedicalCapacity; set => mData.actualMedicalCapacity = value; }
    public override float buriedDeadPercent { get => mData.buriedDeadPercent; set => mData.buriedDeadPercent = value; }
    public override float societyUnrest { get => mData.societyUnrest; set => mData.societyUnrest = value; }
    public override float economy { get => mData.economy; set => mData.economy = value; }
    /// <summary>
    /// economy and economyMAX are independent. Nothing here stops economy from exceeding economyMAX
    /// or falling below lowestEconomy.
    /// </summary>
    public override float economyMAX { get => mData.economyMAX; set => mData.economyMAX = value; }
    public override float lowestEconomy { get => mData.lowestEconomy; set => mData.lowestEconomy = value; }
    public override float economyDamage { get => mData.economyDamage; set => mData.economyDamage = value; }
    public override float economyDefense { get => mData.economyDefense; set => mData.economyDefense = value; }
    public override float diseaseUnrest { get => mData.diseaseUnrest; set => mData.diseaseUnrest = value; }
    public override bool dark { get => mData.dark; set => mData.dark = value; }
    public override int tempLockdownTimer { get => mData.tempLockdownTimer; set => mData.tempLockdownTimer = value; }
    public override bool forceCloseLandBorders { get => mData.forceCloseLandBorders; set => mData.forceCloseLandBorders = value; }
    public override bool forceCloseAirBorders { get => mData.forceCloseAirBorders; set => mData.forceCloseAirBorders = value; }
    public override bool forceClosePortBorders { get => mData.forceClosePortBorders; set => mData.forceClosePortBorders = value; }
    public override int turnVehicleArrived { get => mData.turnVehicleArrived; set => mData.turnVehicleArrived = value; }
    public override float localMedicalAidCapacityMod { get => mData.localMedicalAidCapacityMod; set => mData.localMedicalAidCapacityMod = value; }
    public override float localTempLockdownPriorityMulti { get => mData.localTempLockdownPriorityMulti; set => mData.localTempLockdownPriorityMulti = value; }
    public override float lockdownDamagePublicOrder { get => mData.lockdownDamagePublicOrder; set => mData.lockdownDamagePublicOrder = value; }
    public override float localInfectivityReductionMod { get => mData.localInfectivityReductionMod; set => mData.localInfectivityReductionMod = value; }
    public override float localInfectivityReductionPerc { get => mData.localInfectivityReductionPerc; set => mData.localInfectivityReductionPerc = value; }
    public override float localContactTracingPop { get => mData.localContactTracingPop; set => mData.localContactTracingPop = value; }
    public override float contactTracingRampUp { get => mData.contactTracingRampUp; set => mData.contactTracingRampUp = value; }
    public override float ctFailureChance { get => mData.ctFailureChance; set => mData.ctFailureChance = value; }
    public override bool selfDiscovered { get => mData.selfDiscovered; set => mData.selfDiscovered = value; }
    /// <summary>
    /// The temporary priority multipliers are stored as set; no accessor here decays or resets them
    /// between turns.
    /// </summary>
    public override float tempLocalPriorityMultiplier { get => mData.tempLocalPriorityMultiplier; set => mData.tempLocalPriorityMultiplier = value; }
    public override float tempConnectedLocalPriorityMultiplier { get => mData.tempConnectedLocalPriorityMultiplier; set => mData.tempConnectedLocalPriorityMultiplier = value; }
    public override float localNewInfectedGUI { get => mData.localNewInfectedGUI; set => mData.localNewInfectedGUI = value; }
    public override float govActionOddsMulti { get => mData.govActionOddsMulti; set => mData.govActionOddsMulti = value; }
    public override float lockdownAACount { get => mData.lockdownAACount; set => mData.lockdownAACount = value; }
    public override bool lockdownAAActive { get => mData.lockdownAAActive; set => mData.lockdownAAActive = value; }
    public override bool lockdownAAUpgraded { get => mData.lockdownAAUpgraded; set => mData.lockdownAAUpgraded = value; }
    public override int lockdownAACashback { get => mData.lockdownAACashback; set => mData.lockdownAACashback = value; }
    public override bool supportActive { get => mData.supportActive; set => mData.supportActive = value; }
    public override int supportTimer { get => mData.supportTimer; set => mData.supportTimer = value; }
    public override int supportAACashback { get => mData.supportAACashback; set => mData.supportAACashback = value; }
    public override bool hasTeam { get => mData.hasTeam; set => mData.hasTeam = value; }
    public override int teamTurnsSinceArrived { get => mData.teamTurnsSinceArrived; set => mData.teamTurnsSinceArrived = value; }
    public override float localInfectionRate { get => mData.localInfectionRate; set => mData.localInfectionRate = value; }
    /// <summary>
    /// infectionRateToday and infectionRateYesterday are separate members. Nothing in this class
    /// shifts today's value into yesterday's.
    /// </summary>
    public override float infectionRateToday { get => mData.infectionRateToday; set => mData.infectionRateToday = value; }
    public override float infectionRateYesterday { get => mData.infectionRateYesterday; set => mData.infectionRateYesterday = value; }
    public override float localEstimatedDeathRate { get => mData.localEstimatedDeathRate; set => mData.localEstimatedDeathRate = value; }
    public override int numDeadBubbles { get => mData.numDeadBubbles; set => mData.numDeadBubbles = value; }
    public override bool isRussia { get => mData.isRussia; set => mData.isRussia = value; }
    public override bool hasInfectedConnection { get => mData.hasInfectedConnection; set => mData.hasInfectedConnection = value; }
    public override int authLossStatusCounter { get => mData.authLossStatusCounter; set => mData.authLossStatusCounter = value; }
    public override float localAuthLossInfected { get => mData.localAuthLossInfected; set => mData.localAuthLossInfected = value; }
    public override float localAuthLossDead { get => mData.localAuthLossDead; set => mData.localAuthLossDead = value; }
    public override float totalLocalAuthLoss { get => mData.totalLocalAuthLoss; set => mData.totalLocalAuthLoss = value; }
    public override int controlLossPulse { get => mData.controlLossPulse; set => mData.controlLossPulse = value; }
    public override bool contactTracingOverride { get => mData.contactTracingOverride; set => mData.contactTracingOverride = value; }
    public override bool landBorderOverride { get => mData.landBorderOverride; set => mData.landBorderOverride = value; }
    public override bool airportOverride { get => mData.airportOverride; set => mData.airportOverride = value; }
    public override bool portOverride { get => mData.portOverride; set => mData.portOverride = value; }
    public override bool lockdownOverride { get => mData.lockdownOverride; set => mData.lockdownOverride = value; }
    public override bool borderOrLockdownOverride { get => mData.borderOrLockdownOverride; set => mData.borderOrLockdownOverride = value; }
    /// <summary>
    /// compliance and its MAX, time and random companions are stored separately. Any clamp of
    /// compliance to complianceMAX happens outside these accessors.
    /// </summary>
    public override float compliance { get => mData.compliance; set => mData.compliance = value; }
    public override float complianceMAX { get => mData.complianceMAX; set => mData.complianceMAX = value; }
    public override float complianceMAXTime { get => mData.complianceMAXTime; set => mData.complianceMAXTime = value; }
    public override float complianceMAXRand { get => mData.complianceMAXRand; set => mData.complianceMAXRand = value; }
    public override float compliancePercMod { get => mData.compliancePercMod; set => mData.compliancePercMod = value; }
    public override float unrestCooldown { get => mData.unrestCooldown; set => mData.unrestCooldown = value; }
    public override float unrestCooldownMod { get => mData.unrestCooldownMod; set => mData.unrestCooldownMod = value; }
    public override bool unrestActive { get => mData.unrestActive; set => mData.unrestActive = value; }
    public override int unrestDays { get => mData.unrestDays; set => mData.unrestDays = value; }
    public override float complianceDropLand { get => mData.complianceDropLand; set => mData.complianceDropLand = value; }
    public override float complianceDropAir { get => mData.complianceDropAir; set => mData.complianceDropAir = value; }
    public override float complianceDropSea { get => mData.complianceDropSea; set => mData.complianceDropSea = value; }
    public override float complianceDropLockdown { get => mData.complianceDropLockdown; set => mData.complianceDropLockdown = value; }
    public override float complianceMulti { get => mData.complianceMulti; set => mData.complianceMulti = value; }
    public override float complianceBefore { get => mData.complianceBefore; set => mData.complianceBefore = value; }
    public override float complianceRestingPoint { get => mData.complianceRestingPoint; set => mData.complianceRestingPoint = value; }
    public override bool complianceFalling { get => mData.complianceFalling; set => mData.complianceFalling = value; }
    public override float complianceIconScale { get => mData.complianceIconScale; set => mData.complianceIconScale = value; }
    public override float complianceBin { get => mData.complianceBin; set => mData.complianceBin = value; }
    /// <summary>
    /// Country-scope flags of type Country.EGenericCountryFlag, stored per record. This is a
    /// different type from the disease-wide Disease.EGenericDiseaseFlag genericFlags of
    /// SPDiseaseData.
    /// </summary>
    public override Country.EGenericCountryFlag genericFlags { get => mData.genericFlags; set => mData.genericFlags = value; }
    public override float localPriorityTimeDelayed { get => mData.localPriorityTimeDelayed; set => mData.localPriorityTimeDelayed = value; }
    public override float complianceIconFiredAt { get => mData.complianceIconFiredAt; set => mData.complianceIconFiredAt = value; }
    public override bool fireComplianceIcon { get => mData.fireComplianceIcon; set => mData.fireComplianceIcon = value; }
    public override int infectedFromCountryNumber { get => mData.infectedFromCountryNumber; set => mData.infectedFromCountryNumber = value; }
    /// <summary>
    /// infectionMethod and infectedFromCountryNumber are stored as given, and this class never
    /// writes them.
    /// </summary>
    public override Country.EInfectionMethod infectionMethod { get => mData.infectionMethod; set => mData.infectionMethod = value; }
    /// <summary>
    /// Last forwarded property. A value forwarded here is shared with the native pass; a model
    /// property left out of this list is not read from mData.
    /// </summary>
    public override bool hasTeamExpansion { get => mData.hasTeamExpansion; set => mData.hasTeamExpansion = value; }

    /// <summary>
    /// Managed half of this country's turn, run after the native country update has moved people
    /// between the population groups of the records. What needs the object graph is done here:
    /// spread along air, sea and land routes, the cure plane, the first-infection bubble, ape and
    /// zombie migration, drones and the weekly trends. Xenolith has no native pass and runs its own
    /// complete update instead.
    /// </summary>
    public override void GameUpdate()
    {
        // Checked before anything else, so for Xenolith none of the steps below run: no trend
        // samples, no spread, no infect bubble and no population copy-back.
        if (disease.diseaseType == Disease.EDiseaseType.XENOLITH_TYPE)
        {
            GameUpdate_Xenolith();
            return;
        }

        // Running maximum of infectedPercent, updated before spread so it reflects what the native
        // pass left. If infectedPercent is 0.4 and the stored maximum is 0.25, the maximum becomes
        // 0.4.
        highestInfectedPercent = Mathf.Max(infectedPercent, highestInfectedPercent);
        // One sample each per GameUpdate call, pushed together every turn so the infected and dead
        // series stay aligned turn for turn.
        infectedPercWeeklyChange.Push(infectedPercent);
        deadPercWeeklyChange.Push(deadPercent);

        // Called every turn for every non-Xenolith disease, even when this country has no
        // infected. Passing this record means the spread code reads the same mData values.
        LocalDiseaseSpread.FromCountry(this);

        // The first infection (zombies count too, except for vampires) shows an infect bubble once.
        long showInfection = allInfected + (disease.isVampire ? 0 : zombie);
        // infectBonusShown is set before the icon is added and is never cleared in this class, so
        // the bubble comes at most once per record. A vampire disease with 0 infected and 500
        // zombies gives showInfection 0 and no bubble; any other type counts the 500.
        if (showInfection > 0 && !infectBonusShown)
        {
            infectBonusShown = true;
            // Counted on the disease, not on this country, so every country's first bubble adds to
            // one shared total.
            disease.numInfectBubblesWithoutTouch += 1;
            // The icon is built from this record's disease and country with type INFECT, the only
            // bonus icon GameUpdate creates directly.
            World.instance.AddBonusIcon(new BonusIcon(disease, country, BonusIcon.EBonusIconType.INFECT));
        }

        // Simian Flu work: ape migration and colony bubbles run only for countries with an ape
        // colony, then the drone check runs for every country with this disease type.
        if (disease.diseaseType == Disease.EDiseaseType.SIMIAN_FLU)
        {
            // Only countries that already have an ape colony draw apes and roll for a bubble; the
            // rest go straight to the drone check.
            if (country.hasApeColony)
            {
                // Draws apes in before the colony bubble roll. The roll itself reads only
                // apeColonyChance, not ape counts.
                DrawApesFromNeighbours();
                // apeColonyChance is a percentage per turn; the bubble stays until clicked.
                if (ModelUtils.IntRand(0, 100) < disease.apeColonyChance)
                {
                    SpawnApeColonyBubble();
                    // Reset only when a bubble spawns; a turn with no spawn leaves the counter as
                    // it was in this method.
                    disease.apeDaysSinceLastColonyBubble = 0;
                }
            }
            // The native pass raises localDroneCounter; past the disease's threshold a drone is
            // sent, which halves every country's counter.
            if (disease.droneAttackFlag > 0 && localDroneCounter >= disease.droneThreshold)
                CreateDrone();
        }

        // Runs for every non-Xenolith disease type, outside the Simian block. HasZombieSummon
        // decides whether neighbours' zombies are drawn in this turn.
        if (HasZombieSummon())
            DrawZombiesFromNeighbours();

        // Copied last, after spread and migration, so mData holds the country's current
        // originalPopulation for the next native pass.
        originalPopulation = country.originalPopulation;
        // uninfected is read once here. The stored uninfectedPopulation is a snapshot and does not
        // follow later changes until the next GameUpdate.
        uninfectedPopulation = uninfected;
    }

    /// <summary>
    /// Public order damage this disease does here: the infected share weighted by the square of
    /// severity, plus the dead share. 10% infected at severity 135 and 5% dead give about 0.38.
    /// </summary>
    public override float GetPublicOrderEffect()
    {
        // Severity is scaled so that 135 gives 1, then squared, with no clamp: 67.5 gives 0.25 and
        // 270 gives 4.
        float severityTerm = localSeverity / 135f;
        // infectedPercent * 2 / (0.5 + infectedPercent) rises with diminishing returns, before the
        // severity factor multiplies it. 0 gives 0, 0.5 gives 1, and 1 gives about 1.33.
        float infectedTerm = infectedPercent * 2f / (0.5f + infectedPercent) * severityTerm * severityTerm;
        // deadPercent is added without any severity weighting, so a country with no infected and
        // 20% dead returns 0.2 at any severity.
        return infectedTerm + deadPercent;
    }
}
