/*
 * Routes the overridable game-state properties of the Disease base class into the diseaseData
 * object held by SPDisease, so any code that works through a Disease reference reads and writes
 * that one object. Apart from five members, each property gets and sets the diseaseData member
 * with the same name and type. These accessors do no checks, clamping or conversion, so a value
 * read back is the value last written. globalDeadPriority, researchFocusPriority and
 * researchFocusMod always read zero and drop writes; turnsUntilGameEnd also copies each write to
 * World.instance when one exists; trojanPublicOrder is stored as a whole number scaled by 10000.
 * Nothing here caches, so diseaseData must be assigned before any delegating property is touched,
 * or the access throws NullReferenceException.
 */
using BravoVel;
using UnityEngine;

public partial class SPDisease : Disease, ITutorial
{
    /// <summary>
    /// Like the other pass-through members, this dereferences diseaseData on every access rather
    /// than keeping a copy, so replacing the diseaseData object changes what every one of these
    /// properties reports at once.
    /// </summary>
    public override float hiZombifiedPopulation { get => diseaseData.hiZombifiedPopulation; set => diseaseData.hiZombifiedPopulation = value; }
    public override float fortDifficultyModifier { get => diseaseData.fortDifficultyModifier; set => diseaseData.fortDifficultyModifier = value; }
    public override float globalDecayChance { get => diseaseData.globalDecayChance; set => diseaseData.globalDecayChance = value; }
    public override float globalBattleVictoryCount { get => diseaseData.globalBattleVictoryCount; set => diseaseData.globalBattleVictoryCount = value; }
    public override int hotDecayFlag { get => diseaseData.hotDecayFlag; set => diseaseData.hotDecayFlag = value; }
    public override int _ep2 { get => diseaseData._ep2; set => diseaseData._ep2 = value; }
    /// <summary>
    /// The horde and reanimate values are floats with no range enforced; a negative or zero speed
    /// or size is stored exactly as given.
    /// </summary>
    public override float hordeSpeed { get => diseaseData.hordeSpeed; set => diseaseData.hordeSpeed = value; }
    public override float hordeSize { get => diseaseData.hordeSize; set => diseaseData.hordeSize = value; }
    public override float reanimateSize { get => diseaseData.reanimateSize; set => diseaseData.reanimateSize = value; }
    public override float hordeWaterSpeed { get => diseaseData.hordeWaterSpeed; set => diseaseData.hordeWaterSpeed = value; }
    public override float reanimateZombieCombatStrengthMod { get => diseaseData.reanimateZombieCombatStrengthMod; set => diseaseData.reanimateZombieCombatStrengthMod = value; }
    public override float wimpFlag { get => diseaseData.wimpFlag; set => diseaseData.wimpFlag = value; }
    /// <summary>
    /// aaCostModifier is an int, so a fractional modifier cannot be kept here and must be rounded
    /// by the caller before assignment.
    /// </summary>
    public override int aaCostModifier { get => diseaseData.aaCostModifier; set => diseaseData.aaCostModifier = value; }
    /// <summary>
    /// zombieWin and zombieLoss are independent stored bools; setting one does not clear the other,
    /// so both can be true at once unless callers keep them apart.
    /// </summary>
    public override bool zombieWin { get => diseaseData.zombieWin; set => diseaseData.zombieWin = value; }
    public override bool zombieLoss { get => diseaseData.zombieLoss; set => diseaseData.zombieLoss = value; }
    public override bool isSpeedRun { get => diseaseData.isSpeedRun; set => diseaseData.isSpeedRun = value; }
    public override bool showExtraPopups { get => diseaseData.showExtraPopups; set => diseaseData.showExtraPopups = value; }
    public override float wormPlaneChance { get => diseaseData.wormPlaneChance; set => diseaseData.wormPlaneChance = value; }
    /// <summary>
    /// These worm counters are ints, and ++ or += on one of these properties runs the getter and
    /// then the setter, so the new value goes straight back into diseaseData.
    /// </summary>
    public override int wormBubbleLastDay { get => diseaseData.wormBubbleLastDay; set => diseaseData.wormBubbleLastDay = value; }
    public override int numWormBubblesWithoutTouch { get => diseaseData.numWormBubblesWithoutTouch; set => diseaseData.numWormBubblesWithoutTouch = value; }
    public override int daysToGameWin { get => diseaseData.daysToGameWin; set => diseaseData.daysToGameWin = value; }
    public override int wormBubbleHiddenStatus { get => diseaseData.wormBubbleHiddenStatus; set => diseaseData.wormBubbleHiddenStatus = value; }
    /// <summary>
    /// The totals from here through infectedApesThisTurn use long, matching diseaseData, so counts
    /// above int.MaxValue (2,147,483,647), such as a population of 7,000,000,000, fit without
    /// wrapping; assigning one to an int needs an explicit cast.
    /// </summary>
    public override long totalInfected { get => diseaseData.totalInfected; set => diseaseData.totalInfected = value; }
    public override long totalControlledInfected { get => diseaseData.totalControlledInfected; set => diseaseData.totalControlledInfected = value; }
    public override long totalDead { get => diseaseData.totalDead; set => diseaseData.totalDead = value; }
    public override long totalKilled { get => diseaseData.totalKilled; set => diseaseData.totalKilled = value; }
    public override long totalZombie { get => diseaseData.totalZombie; set => diseaseData.totalZombie = value; }
    public override long totalHealthy { get => diseaseData.totalHealthy; set => diseaseData.totalHealthy = value; }
    public override long totalUninfected { get => diseaseData.totalUninfected; set => diseaseData.totalUninfected = value; }
    /// <summary>
    /// Nothing in these accessors resets the per-turn values between turns; each keeps its value
    /// until some caller writes a new one.
    /// </summary>
    public override long infectedThisTurn { get => diseaseData.infectedThisTurn; set => diseaseData.infectedThisTurn = value; }
    public override long deadThisTurn { get => diseaseData.deadThisTurn; set => diseaseData.deadThisTurn = value; }
    public override long zombiesThisTurn { get => diseaseData.zombiesThisTurn; set => diseaseData.zombiesThisTurn = value; }
    public override long infectedApesThisTurn { get => diseaseData.infectedApesThisTurn; set => diseaseData.infectedApesThisTurn = value; }
    /// <summary>
    /// averageInfected and averageDead are double while the percent members below are float, so an
    /// expression mixing them is computed in double, and storing the result into a float member
    /// needs an explicit cast.
    /// </summary>
    public override double averageInfected { get => diseaseData.averageInfected; set => diseaseData.averageInfected = value; }
    public override double averageDead { get => diseaseData.averageDead; set => diseaseData.averageDead = value; }
    /// <summary>
    /// No range is enforced on the priority, awareness or average fields; whatever the setter
    /// receives, including negative values or NaN, is stored as is.
    /// </summary>
    public override float globalPriority { get => diseaseData.globalPriority; set => diseaseData.globalPriority = value; }
    public override float globalAwareness { get => diseaseData.globalAwareness; set => diseaseData.globalAwareness = value; }
    public override float cureResearchAllocationAverage { get => diseaseData.cureResearchAllocationAverage; set => diseaseData.cureResearchAllocationAverage = value; }
    public override float publicOrderAverage { get => diseaseData.publicOrderAverage; set => diseaseData.publicOrderAverage = value; }
    public override float bonusPriority { get => diseaseData.bonusPriority; set => diseaseData.bonusPriority = value; }
    public override int priorityCounter { get => diseaseData.priorityCounter; set => diseaseData.priorityCounter = value; }
    public override int recentEventCounter { get => diseaseData.recentEventCounter; set => diseaseData.recentEventCounter = value; }
    /// <summary>
    /// The percent members store whatever scale the caller uses; these accessors do not fix whether
    /// one half is written as 0.5 or 50.
    /// </summary>
    public override float globalDeadPercent { get => diseaseData.globalDeadPercent; set => diseaseData.globalDeadPercent = value; }
    public override float globalHealthyPercent { get => diseaseData.globalHealthyPercent; set => diseaseData.globalHealthyPercent = value; }
    public override float globalUninfectedPercent { get => diseaseData.globalUninfectedPercent; set => diseaseData.globalUninfectedPercent = value; }
    public override float globalKilledPercent { get => diseaseData.globalKilledPercent; set => diseaseData.globalKilledPercent = value; }
    /// <summary>
    /// Always reads 0f and ignores any assignment, so diseaseData is never consulted for it;
    /// setting 3.5f and then reading it yields 0f.
    /// </summary>
    public override float globalDeadPriority { get => 0f; set { } }
    /// <summary>
    /// Same fixed-zero pattern as globalDeadPriority: the setter body is empty, so a write neither
    /// throws nor persists.
    /// </summary>
    public override float researchFocusPriority { get => 0f; set { } }
    /// <summary>
    /// Fixed at 0f as well, so none of these three zero-valued properties is kept in or restored
    /// from diseaseData.
    /// </summary>
    public override float researchFocusMod { get => 0f; set { } }
    /// <summary>
    /// infectedCountryCount and uninfectedCountryCount are stored separately; setting one does not
    /// adjust the other, so a caller that changes one must also set the other if they are to stay
    /// in step.
    /// </summary>
    public override int infectedCountryCount { get => diseaseData.infectedCountryCount; set => diseaseData.infectedCountryCount = value; }
    public override int uninfectedCountryCount { get => diseaseData.uninfectedCountryCount; set => diseaseData.uninfectedCountryCount = value; }
    /// <summary>
    /// lethalityDelayTurns is a plain int; nothing here counts it down, and a negative value is
    /// accepted.
    /// </summary>
    public override int lethalityDelayTurns { get => diseaseData.lethalityDelayTurns; set => diseaseData.lethalityDelayTurns = value; }
    /// <summary>
    /// The one delegating property with a setter side effect: the turn count is kept both in
    /// diseaseData and on World.instance.
    /// </summary>
    public override int turnsUntilGameEnd
    {
        // Reads come from diseaseData alone, so a change made directly to
        // World.instance.turnsUntilGameEnd is not seen by this getter.
        get => diseaseData.turnsUntilGameEnd;
        set
        {
            // diseaseData is written first and without condition, so the value is kept there even
            // when there is no World to copy it to.
            diseaseData.turnsUntilGameEnd = value;
            // The null check lets the setter run when no World is present; the copy is then
            // skipped, and a World that appears later does not receive the value from this setter.
            if (World.instance != null)
            {
                // Keeps the World copy equal to diseaseData after each write through this
                // property; setting 30 leaves both at 30.
                World.instance.turnsUntilGameEnd = value;
            }
        }
    }
    /// <summary>
    /// The three flask totals are separate ints; none is derived from another, so their sum is only
    /// meaningful if callers update them together.
    /// </summary>
    public override int totalFlaskBroken { get => diseaseData.totalFlaskBroken; set => diseaseData.totalFlaskBroken = value; }
    public override int totalFlaskResearched { get => diseaseData.totalFlaskResearched; set => diseaseData.totalFlaskResearched = value; }
    public override int totalFlaskEmpty { get => diseaseData.totalFlaskEmpty; set => diseaseData.totalFlaskEmpty = value; }
    /// <summary>
    /// diseaseType uses the nested Disease.EDiseaseType enum; the setter stores any value of that
    /// type, including a cast number that matches no named member, since C# does not range-check
    /// enum values.
    /// </summary>
    public override Disease.EDiseaseType diseaseType { get => diseaseData.diseaseType; set => diseaseData.diseaseType = value; }
    public override float zombieTechMummy { get => diseaseData.zombieTechMummy; set => diseaseData.zombieTechMummy = value; }
    public override int _t2 { get => diseaseData._t2; set => diseaseData._t2 = value; }
    /// <summary>
    /// isScenario is a plain stored bool; writing it triggers nothing else here.
    /// </summary>
    public override bool isScenario { get => diseaseData.isScenario; set => diseaseData.isScenario = value; }
    /// <summary>
    /// numCheats and cheatFlags are independent ints; setting cheatFlags does not change numCheats,
    /// and the reverse holds as well.
    /// </summary>
    public override int numCheats { get => diseaseData.numCheats; set => diseaseData.numCheats = value; }
    public override int cheatFlags { get => diseaseData.cheatFlags; set => diseaseData.cheatFlags = value; }
    /// <summary>
    /// countryOrigin is kept as a plain int, not as a reference to a country object.
    /// </summary>
    public override int countryOrigin { get => diseaseData.countryOrigin; set => diseaseData.countryOrigin = value; }
    public override float populationImmunity { get => diseaseData.populationImmunity; set => diseaseData.populationImmunity = value; }
    /// <summary>
    /// The ape totals from apeTotalHealthy to apeTotalDeadPercent are float, unlike the long totals
    /// above, so large whole counts lose precision: a float holds every integer exactly only up to
    /// 16,777,216, and 16,777,217 stored here reads back as 16,777,216.
    /// </summary>
    public override float apeTotalHealthy { get => diseaseData.apeTotalHealthy; set => diseaseData.apeTotalHealthy = value; }
    public override float apeTotalInfected { get => diseaseData.apeTotalInfected; set => diseaseData.apeTotalInfected = value; }
    public override float apeTotalDead { get => diseaseData.apeTotalDead; set => diseaseData.apeTotalDead = value; }
    public override float apeTotalAliveGlobal { get => diseaseData.apeTotalAliveGlobal; set => diseaseData.apeTotalAliveGlobal = value; }
    public override float apeTotalHealthyPercent { get => diseaseData.apeTotalHealthyPercent; set => diseaseData.apeTotalHealthyPercent = value; }
    public override float apeTotalInfectedPercent { get => diseaseData.apeTotalInfectedPercent; set => diseaseData.apeTotalInfectedPercent = value; }
    public override float apeTotalDeadPercent { get => diseaseData.apeTotalDeadPercent; set => diseaseData.apeTotalDeadPercent = value; }
    public override float apeXSpeciesInfectiousness { get => diseaseData.apeXSpeciesInfectiousness; set => diseaseData.apeXSpeciesInfectiousness = value; }
    public override float apeInfectiousness { get => diseaseData.apeInfectiousness; set => diseaseData.apeInfectiousness = value; }
    public override float apeRescueAbility { get => diseaseData.apeRescueAbility; set => diseaseData.apeRescueAbility = value; }
    public override float apeStrength { get => diseaseData.apeStrength; set => diseaseData.apeStrength = value; }
    public override float apeLethality { get => diseaseData.apeLethality; set => diseaseData.apeLethality = value; }
    public override float apeIntelligence { get => diseaseData.apeIntelligence; set => diseaseData.apeIntelligence = value; }
    public override float apeSurvival { get => diseaseData.apeSurvival; set => diseaseData.apeSurvival = value; }
    public override float apeSpeed { get => diseaseData.apeSpeed; set => diseaseData.apeSpeed = value; }
    public override float changeToHumanImmunity { get => diseaseData.changeToHumanImmunity; set => diseaseData.changeToHumanImmunity = value; }
    /// <summary>
    /// apeHordeStash is long, so unlike the float ape totals above it keeps whole counts exactly.
    /// </summary>
    public override long apeHordeStash { get => diseaseData.apeHordeStash; set => diseaseData.apeHordeStash = value; }
    public override float apeHordeSpeed { get => diseaseData.apeHordeSpeed; set => diseaseData.apeHordeSpeed = value; }
    /// <summary>
    /// daysSinceGlobalDrone is a stored int; nothing here increments it, so it changes only when a
    /// caller writes it.
    /// </summary>
    public override int daysSinceGlobalDrone { get => diseaseData.daysSinceGlobalDrone; set => diseaseData.daysSinceGlobalDrone = value; }
    public override float apePriorityLevelGlobal { get => diseaseData.apePriorityLevelGlobal; set => diseaseData.apePriorityLevelGlobal = value; }
    public override float migrationCountryDistanceMax { get => diseaseData.migrationCountryDistanceMax; set => diseaseData.migrationCountryDistanceMax = value; }
    public override float migrationDistanceWaterMod { get => diseaseData.migrationDistanceWaterMod; set => diseaseData.migrationDistanceWaterMod = value; }
    public override float migrationDistanceLandMod { get => diseaseData.migrationDistanceLandMod; set => diseaseData.migrationDistanceLandMod = value; }
    /// <summary>
    /// apeNoticed and intelligentApeNoticed are ints, so any int value is accepted, not only 0 or
    /// 1.
    /// </summary>
    public override int apeNoticed { get => diseaseData.apeNoticed; set => diseaseData.apeNoticed = value; }
    public override int intelligentApeNoticed { get => diseaseData.intelligentApeNoticed; set => diseaseData.intelligentApeNoticed = value; }
    /// <summary>
    /// apeTotalLabs and apeMaxLabs, like apeTotalColonies and apeMaxColonies, are separate fields;
    /// the setters do not cap a total at its max, so a total above its max is stored unchanged.
    /// </summary>
    public override int apeTotalLabs { get => diseaseData.apeTotalLabs; set => diseaseData.apeTotalLabs = value; }
    public override int apeMaxLabs { get => diseaseData.apeMaxLabs; set => diseaseData.apeMaxLabs = value; }
    public override int apeTotalColonies { get => diseaseData.apeTotalColonies; set => diseaseData.apeTotalColonies = value; }
    public override int apeMaxColonies { get => diseaseData.apeMaxColonies; set => diseaseData.apeMaxColonies = value; }
    public override int apeDaysSinceLastColonyBubble { get => diseaseData.apeDaysSinceLastColonyBubble; set => diseaseData.apeDaysSinceLastColonyBubble = value; }
    public override int apeColonyChance { get => diseaseData.apeColonyChance; set => diseaseData.apeColonyChance = value; }
    public override int apeNumCreateColonyAAUsed { get => diseaseData.apeNumCreateColonyAAUsed; set => diseaseData.apeNumCreateColonyAAUsed = value; }
    /// <summary>
    /// labCounter, labSpawnThreshold and labDayCounter are separate ints; nothing here compares a
    /// counter with its threshold or resets it.
    /// </summary>
    public override float labBaseResearch { get => diseaseData.labBaseResearch; set => diseaseData.labBaseResearch = value; }
    public override int labCounter { get => diseaseData.labCounter; set => diseaseData.labCounter = value; }
    public override int labSpawnThreshold { get => diseaseData.labSpawnThreshold; set => diseaseData.labSpawnThreshold = value; }
    public override float apeBonusPriorityGlobal { get => diseaseData.apeBonusPriorityGlobal; set => diseaseData.apeBonusPriorityGlobal = value; }
    public override int labDayCounter { get => diseaseData.labDayCounter; set => diseaseData.labDayCounter = value; }
    public override int apeTotalDestroyedLabs { get => diseaseData.apeTotalDestroyedLabs; set => diseaseData.apeTotalDestroyedLabs = value; }
    /// <summary>
    /// These members keep the types diseaseData gives them: int for some and float for others such
    /// as apeSlowDeathFlag; comparing a float one with a literal is a floating-point comparison, so
    /// a stored 1f equals 1 but a sum such as 0.1f + 0.2f need not equal 0.3f.
    /// </summary>
    public override int apeEscapeFlag { get => diseaseData.apeEscapeFlag; set => diseaseData.apeEscapeFlag = value; }
    public override int genSysWorking { get => diseaseData.genSysWorking; set => diseaseData.genSysWorking = value; }
    public override int simianNarrativePath { get => diseaseData.simianNarrativePath; set => diseaseData.simianNarrativePath = value; }
    public override float colonyDNABoost { get => diseaseData.colonyDNABoost; set => diseaseData.colonyDNABoost = value; }
    public override float colonyInfectionBoost { get => diseaseData.colonyInfectionBoost; set => diseaseData.colonyInfectionBoost = value; }
    public override int droneAttackFlag { get => diseaseData.droneAttackFlag; set => diseaseData.droneAttackFlag = value; }
    public override int apeHumanResponse { get => diseaseData.apeHumanResponse; set => diseaseData.apeHumanResponse = value; }
    public override float apeColonyBonusPoints { get => diseaseData.apeColonyBonusPoints; set => diseaseData.apeColonyBonusPoints = value; }
    public override float apeSlowDeathFlag { get => diseaseData.apeSlowDeathFlag; set => diseaseData.apeSlowDeathFlag = value; }
    public override float apeInfectiousnessBonusFlag { get => diseaseData.apeInfectiousnessBonusFlag; set => diseaseData.apeInfectiousnessBonusFlag = value; }
    public override float labDestroyDnaFlag { get => diseaseData.labDestroyDnaFlag; set => diseaseData.labDestroyDnaFlag = value; }
    public override float reducedLabResearchFlag { get => diseaseData.reducedLabResearchFlag; set => diseaseData.reducedLabResearchFlag = value; }
    public override int droneThreshold { get => diseaseData.droneThreshold; set => diseaseData.droneThreshold = value; }
    /// <summary>
    /// apeTotalPopulation is long, while the apeTotal counts above are float, so copying between
    /// them changes type and may round.
    /// </summary>
    public override long apeTotalPopulation { get => diseaseData.apeTotalPopulation; set => diseaseData.apeTotalPopulation = value; }
    public override int noIdeaFlag { get => diseaseData.noIdeaFlag; set => diseaseData.noIdeaFlag = value; }
    /// <summary>
    /// sporeCounter and geneCompressionCounter are float counters, so adding 1f per step stays
    /// exact only while the total is below 16,777,216.
    /// </summary>
    public override float sporeCounter { get => diseaseData.sporeCounter; set => diseaseData.sporeCounter = value; }
    public override float decayPercentReduction { get => diseaseData.decayPercentReduction; set => diseaseData.decayPercentReduction = value; }
    public override float geneCompressionCounter { get => diseaseData.geneCompressionCounter; set => diseaseData.geneCompressionCounter = value; }
    public override float nucleicAcidFlag { get => diseaseData.nucleicAcidFlag; set => diseaseData.nucleicAcidFlag = value; }
    public override float replicationOverloadFlag { get => diseaseData.replicationOverloadFlag; set => diseaseData.replicationOverloadFlag = value; }
    public override float interceptorOverloadFlag { get => diseaseData.interceptorOverloadFlag; set => diseaseData.interceptorOverloadFlag = value; }
    public override float apeIntelligenceFlag { get => diseaseData.apeIntelligenceFlag; set => diseaseData.apeIntelligenceFlag = value; }
    public override float recomputePathsFlag { get => diseaseData.recomputePathsFlag; set => diseaseData.recomputePathsFlag = value; }
    public override int transcendenceFlag { get => diseaseData.transcendenceFlag; set => diseaseData.transcendenceFlag = value; }
    /// <summary>
    /// trojanInfectiousness and trojanLethality are plain ints with no scaling, unlike
    /// trojanPublicOrder below.
    /// </summary>
    public override int trojanInfectiousness { get => diseaseData.trojanInfectiousness; set => diseaseData.trojanInfectiousness = value; }
    public override int trojanLethality { get => diseaseData.trojanLethality; set => diseaseData.trojanLethality = value; }
    /// <summary>
    /// Kept in diseaseData as a whole number of ten-thousandths: the setter multiplies by 10000 and
    /// rounds with Mathf.RoundToInt, and the getter divides by 10000f. Setting 0.123456f stores
    /// 1235 and reads back 0.1235f, so digits past the fourth decimal place are lost and a round
    /// trip need not return the written float. Values above about 214,748 in magnitude give
    /// products beyond the int range.
    /// </summary>
    public override float trojanPublicOrder { get => diseaseData.trojanPublicOrder / 10000f; set => diseaseData.trojanPublicOrder = Mathf.RoundToInt(value * 10000); }
    /// <summary>
    /// trojanDna and trojanInfected are plain ints; only trojanPublicOrder uses the ten-thousandths
    /// encoding.
    /// </summary>
    public override int trojanDna { get => diseaseData.trojanDna; set => diseaseData.trojanDna = value; }
    public override int trojanInfected { get => diseaseData.trojanInfected; set => diseaseData.trojanInfected = value; }
    public override int migrationCounter { get => diseaseData.migrationCounter; set => diseaseData.migrationCounter = value; }
    /// <summary>
    /// isVampire and the vday and shadowDay bools are independent; setting vdayDone does not clear
    /// vday, so each pair holds whatever combination callers last wrote.
    /// </summary>
    public override bool isVampire { get => diseaseData.isVampire; set => diseaseData.isVampire = value; }
    public override bool vday { get => diseaseData.vday; set => diseaseData.vday = value; }
    public override bool vdayDone { get => diseaseData.vdayDone; set => diseaseData.vdayDone = value; }
    public override bool shadowDay { get => diseaseData.shadowDay; set => diseaseData.shadowDay = value; }
    /// <summary>
    /// vampireBonus is a plain int; no range is applied when it is set.
    /// </summary>
    public override int vampireBonus { get => diseaseData.vampireBonus; set => diseaseData.vampireBonus = value; }
    public override bool shadowDayDone { get => diseaseData.shadowDayDone; set => diseaseData.shadowDayDone = value; }
    /// <summary>
    /// shadowDayCounter and vdayCounter are stored apart from shadowDayLength and vdayLength;
    /// nothing here compares a counter with its length or stops it from passing it.
    /// </summary>
    public override int shadowDayCounter { get => diseaseData.shadowDayCounter; set => diseaseData.shadowDayCounter = value; }
    public override int vdayCounter { get => diseaseData.vdayCounter; set => diseaseData.vdayCounter = value; }
    public override int shadowDayLength { get => diseaseData.shadowDayLength; set => diseaseData.shadowDayLength = value; }
    public override int vdayLength { get => diseaseData.vdayLength; set => diseaseData.vdayLength = value; }
    public override int vampireInfectionBoost { get => diseaseData.vampireInfectionBoost; set => diseaseData.vampireInfectionBoost = value; }
    /// <summary>
    /// The castle research and healing modifiers are floats with no bounds applied, so a negative
    /// or zero modifier is kept as written.
    /// </summary>
    public override float castleHealingMod { get => diseaseData.castleHealingMod; set => diseaseData.castleHealingMod = value; }
    public override float castleColdClimateResearchMod { get => diseaseData.castleColdClimateResearchMod; set => diseaseData.castleColdClimateResearchMod = value; }
    public override int vampireStealthMod { get => diseaseData.vampireStealthMod; set => diseaseData.vampireStealthMod = value; }
    public override float vampireConversionMod { get => diseaseData.vampireConversionMod; set => diseaseData.vampireConversionMod = value; }
    public override bool shadowPlagueActive { get => diseaseData.shadowPlagueActive; set => diseaseData.shadowPlagueActive = value; }
    public override float castleWealthyResearchMod { get => diseaseData.castleWealthyResearchMod; set => diseaseData.castleWealthyResearchMod = value; }
    public override float massHypnosisCost { get => diseaseData.massHypnosisCost; set => diseaseData.massHypnosisCost = value; }
    public override float vampireHypnosisImpact { get => diseaseData.vampireHypnosisImpact; set => diseaseData.vampireHypnosisImpact = value; }
    public override int numCastleBubblesWithoutTouch { get => diseaseData.numCastleBubblesWithoutTouch; set => diseaseData.numCastleBubblesWithoutTouch = value; }
    public override int castleDnaCounter { get => diseaseData.castleDnaCounter; set => diseaseData.castleDnaCounter = value; }
    public override float castleReturnSpeed { get => diseaseData.castleReturnSpeed; set => diseaseData.castleReturnSpeed = value; }
    public override float castleColdResearch { get => diseaseData.castleColdResearch; set => diseaseData.castleColdResearch = value; }
    public override float castleHotResearch { get => diseaseData.castleHotResearch; set => diseaseData.castleHotResearch = value; }
    public override float castleWealthyResearch { get => diseaseData.castleWealthyResearch; set => diseaseData.castleWealthyResearch = value; }
    public override float castleHeatClimateResearchMod { get => diseaseData.castleHeatClimateResearchMod; set => diseaseData.castleHeatClimateResearchMod = value; }
    /// <summary>
    /// vcomAlert and vampireActivity are floats stored unchanged; no clamping to a maximum happens
    /// in these accessors.
    /// </summary>
    public override float vcomAlert { get => diseaseData.vcomAlert; set => diseaseData.vcomAlert = value; }
    public override int pulseCastles { get => diseaseData.pulseCastles; set => diseaseData.pulseCastles = value; }
    public override float vampireActivity { get => diseaseData.vampireActivity; set => diseaseData.vampireActivity = value; }
    public override int vampireLabLastspawn { get => diseaseData.vampireLabLastspawn; set => diseaseData.vampireLabLastspawn = value; }
    /// <summary>
    /// vampireConversionPot and vampireConversionPotTrigger are long; nothing here checks the pot
    /// against the trigger, so reaching or passing it has no effect within these accessors.
    /// </summary>
    public override long vampireConversionPot { get => diseaseData.vampireConversionPot; set => diseaseData.vampireConversionPot = value; }
    public override long vampireConversionPotTrigger { get => diseaseData.vampireConversionPotTrigger; set => diseaseData.vampireConversionPotTrigger = value; }
    public override int purityEnabledFlag { get => diseaseData.purityEnabledFlag; set => diseaseData.purityEnabledFlag = value; }
    public override int vampLabWorking { get => diseaseData.vampLabWorking; set => diseaseData.vampLabWorking = value; }
    public override int vampLabsDestroyed { get => diseaseData.vampLabsDestroyed; set => diseaseData.vampLabsDestroyed = value; }
    public override int vampLabsCurrent { get => diseaseData.vampLabsCurrent; set => diseaseData.vampLabsCurrent = value; }
    public override float globalVampireActivityBonus { get => diseaseData.globalVampireActivityBonus; set => diseaseData.globalVampireActivityBonus = value; }
    public override int vampireNarrativeStory { get => diseaseData.vampireNarrativeStory; set => diseaseData.vampireNarrativeStory = value; }
    public override float vampHealthIncrease { get => diseaseData.vampHealthIncrease; set => diseaseData.vampHealthIncrease = value; }
    public override float vampLabFortDnaBonus { get => diseaseData.vampLabFortDnaBonus; set => diseaseData.vampLabFortDnaBonus = value; }
    /// <summary>
    /// vampRageCostZero, vampFlightCostsZero and the other vamp members here are float, so a caller
    /// storing an on or off state writes a number such as 0f or 1f rather than a bool.
    /// </summary>
    public override float vampRageCostZero { get => diseaseData.vampRageCostZero; set => diseaseData.vampRageCostZero = value; }
    public override float vampBloodRageCasulatiesIncreased { get => diseaseData.vampBloodRageCasulatiesIncreased; set => diseaseData.vampBloodRageCasulatiesIncreased = value; }
    public override float vampBloodRageBonusDna { get => diseaseData.vampBloodRageBonusDna; set => diseaseData.vampBloodRageBonusDna = value; }
    public override float vampBatRangeBonus { get => diseaseData.vampBatRangeBonus; set => diseaseData.vampBatRangeBonus = value; }
    public override float vampFlightCostsZero { get => diseaseData.vampFlightCostsZero; set => diseaseData.vampFlightCostsZero = value; }
    public override float vampMoreHealthFasterFlight { get => diseaseData.vampMoreHealthFasterFlight; set => diseaseData.vampMoreHealthFasterFlight = value; }
    public override float vampFlyFasterLoseHealth { get => diseaseData.vampFlyFasterLoseHealth; set => diseaseData.vampFlyFasterLoseHealth = value; }
    public override float vampAutomaticBloodRage { get => diseaseData.vampAutomaticBloodRage; set => diseaseData.vampAutomaticBloodRage = value; }
    public override float vampHealingBonus { get => diseaseData.vampHealingBonus; set => diseaseData.vampHealingBonus = value; }
    public override float vampLairDefenseBonus { get => diseaseData.vampLairDefenseBonus; set => diseaseData.vampLairDefenseBonus = value; }
    public override float vampActivityLairCountryBonus { get => diseaseData.vampActivityLairCountryBonus; set => diseaseData.vampActivityLairCountryBonus = value; }
    public override float vampLairDnaQuicker { get => diseaseData.vampLairDnaQuicker; set => diseaseData.vampLairDnaQuicker = value; }
    /// <summary>
    /// castleNumber, fortDestroyedNumber and numberOfFortsCreated are separate ints; no relation
    /// between forts created and destroyed is enforced.
    /// </summary>
    public override int castleNumber { get => diseaseData.castleNumber; set => diseaseData.castleNumber = value; }
    public override int fortDestroyedNumber { get => diseaseData.fortDestroyedNumber; set => diseaseData.fortDestroyedNumber = value; }
    public override int numberOfFortsCreated { get => diseaseData.numberOfFortsCreated; set => diseaseData.numberOfFortsCreated = value; }
    public override float fortDamageBonus { get => diseaseData.fortDamageBonus; set => diseaseData.fortDamageBonus = value; }
    public override float fortCureBonus { get => diseaseData.fortCureBonus; set => diseaseData.fortCureBonus = value; }
    /// <summary>
    /// numberOfFortsToSpawn is float while the fort counts above are int, so a fractional value
    /// such as 2.5f is kept as is, and turning it into a whole count is left to whatever reads it.
    /// </summary>
    public override float numberOfFortsToSpawn { get => diseaseData.numberOfFortsToSpawn; set => diseaseData.numberOfFortsToSpawn = value; }
}
