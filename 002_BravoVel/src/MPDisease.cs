/*
 * MPDisease is a multiplayer disease that keeps almost all of its numeric state in an
 * MPDiseaseData record, mData, reached through property overrides, and hands that record to
 * MPDiseaseExternal for setup, per-turn updates, evo and turn checks and genetic-drift costs. The
 * constructor fills in defaults, Initialise passes the record to the external code, and GameUpdate
 * runs each turn. GameUpdate does local bookkeeping, calls the external update, updates every
 * country's local disease, then runs the external post-local update. It also works out
 * head-to-head modifiers against the opponent, which is whichever of world diseases 0 and 1 is not
 * this one. Bonus-icon clicks, tech evolve and de-evolve, and gene application change both this
 * disease and that opponent, and each tech change and ability use is appended to the MPWorld
 * history.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Code here assumes the world holds two diseases and that the one which is not this is also an
/// MPDisease, since the `as` casts to the opponent are used without a null check.
/// </summary>
public class MPDisease : Disease {
  /// <summary>
  /// Backing field for the scenario property; its setter also keeps mData.isScenario in step with
  /// it.
  /// </summary>
  private string _scenario;
  /// <summary>
  /// Record behind nearly every override below, and the object passed to each MPDiseaseExternal
  /// call. It is created in the constructor, so it exists before Initialise runs.
  /// </summary>
  public MPDiseaseData mData;

  /// <summary>
  /// Added to the base 15 DNA when this disease smashes a nexus (NEXUS_FOUND); ApplyGene sums it
  /// from genes.
  /// </summary>
  public int nexusYouSmashDnaModifier;
  /// <summary>
  /// Read from the opponent when the opponent smashes a nexus, so a gene here changes what the
  /// other player earns.
  /// </summary>
  public int nexusOpponentSmashDnaModifier;

  /// <summary>
  /// Added to the base 2 DNA of a NEXUS_DNA bubble.
  /// </summary>
  public int nexusBubbleDnaModifier;

  /// <summary>
  /// Multiplied by the current DiseaseTurn and truncated to an int in the NEXUS_FOUND reward, so
  /// the payout grows with game length; for example 0.05 at turn 100 adds 5.
  /// </summary>
  public float nexusBonusTimeModifier;

  public int currentScore;
  public int spentPoints;
  public double totalAccumilatedPoints;
  /// <summary>
  /// Set to 1 or 0 by ApplyEvolveTech and ApplyDeEvolveTech, depending on the sign of a tech's
  /// changeToAllowSpontaneousInfectionFlag.
  /// </summary>
  public int spontaneousInfectionFlag;
  /// <summary>
  /// Changed only by the opponent's tech evolve and de-evolve, which add or subtract
  /// changeToDominationFlag here.
  /// </summary>
  public float DominationFlag;
  /// <summary>
  /// Set to 1 when another disease smashes this disease's nexus, and increased by the opponent's
  /// techs through changeToNexusSmashedFlag.
  /// </summary>
  public float NexusSmashedFlag;
  public bool timeoutRandomPick;
  public bool randomStartLocation;
  public string diseaseTypeGui;
  /// <summary>
  /// DiseaseTurn at which the next free evo point is due. It starts at 0 and moves forward 7 to 14
  /// turns each time it is reached in GameUpdate.
  /// </summary>
  private int regularIncomeTarget;
  /// <summary>
  /// Fraction of a DNA point carried between turns for a PARASITE disease; only whole points are
  /// paid into evoPoints.
  /// </summary>
  private float parasiteCorpseIncomeTurnDNAAcc;


  /// <summary>
  /// The id is stored in mData. CreateLocalDisease copies it into each local disease, and the
  /// fungus spore wave passes it to the country view.
  /// </summary>
  public override int id {
    get {
      return mData.id;
    }
    set {
      mData.id = value;
    }
  }

  /// <summary>
  /// Evo points live in mData, so the external update code sees every change made through this
  /// property.
  /// </summary>
  public override int evoPoints {
    get {
      return mData.evoPoints;
    }
    set {
      // Every assignment through this setter, including each += elsewhere, writes a log event into
      // the replay with the current disease and event turns; code that writes mData.evoPoints
      // directly skips this log.
      CGameManager.game.ReplayData.AddEvent (ReplayData.ReplayEventType.LOG_MESSAGE, World.instance.DiseaseTurn, World.instance.eventTurn, this, "MPDisease[" + this.name + "].data - SET EVO:" + value);
      mData.evoPoints = value;
    }
  }

  /// <summary>
  /// The record holds a bool, so the float interface is folded to a flag: any value above 0.01
  /// becomes true and reads back as 1, while 0.005 reads back as 0.
  /// </summary>
  public override float closedBordersSpreadEnhance {
    get {
      return mData.closedBordersSpreadEnhance ? 1 : 0;
    }
    set {
      mData.closedBordersSpreadEnhance = value > 0.01f;
    }
  }

  /// <summary>
  /// Same bool folding as closedBordersSpreadEnhance: a value of 0.5 is stored as true and reads
  /// back as 1.
  /// </summary>
  public override float nexusBonus {
    get {
      return mData.nexusBonus ? 1 : 0;
    }
    set {
      mData.nexusBonus = value > 0.01f;
    }
  }

  public override float globalInfectiousness {
    get {
      return (float)mData.globalInfectiousness;
    }
    set {
      mData.globalInfectiousness = value;
    }
  }

  public override float globalInfectiousnessMax {
    get {
      return (float)mData.globalInfectiousnessMax;
    }
    set {
      mData.globalInfectiousnessMax = value;
    }
  }

  public override float globalSeverity {
    get {
      return (float)mData.globalSeverity;
    }
    set {
      mData.globalSeverity = value;
    }
  }

  public override float globalSeverityMax {
    get {
      return (float)mData.globalSeverityMax;
    }
    set {
      mData.globalSeverityMax = value;
    }
  }

  public override float globalLethality {
    get {
      return (float)mData.globalLethality;
    }
    set {
      mData.globalLethality = value;
    }
  }

  public override float globalLethalityMax {
    get {
      return (float)mData.globalLethalityMax;
    }
    set {
      mData.globalLethalityMax = value;
    }
  }

  public override float cureRequirements {
    get {
      return (float)mData.cureRequirements;
    }
    set {
      mData.cureRequirements = value;
    }
  }

  public override float cureRequirementBase {
    get {
      return (float)mData.cureRequirementBase;
    }
    set {
      mData.cureRequirementBase = value;
    }
  }

  public override float cureBaseMultiplier {
    get {
      return (float)mData.cureBaseMultiplier;
    }
    set {
      mData.cureBaseMultiplier = value;
    }
  }

  public override float researchInefficiencyMultiplier {
    get {
      return (float)mData.researchInefficiencyMultiplier;
    }
    set {
      mData.researchInefficiencyMultiplier = value;
    }
  }

  public override float researchInefficiency {
    get {
      return (float)mData.researchInefficiency;
    }
    set {
      mData.researchInefficiency = value;
    }
  }

  public override float globalCureResearch {
    get {
      return (float)mData.globalCureResearch;
    }
    set {
      mData.globalCureResearch = value;
    }
  }

  public override float globalCureResearchThisTurn {
    get {
      return (float)mData.globalCureResearchThisTurn;
    }
    set {
      mData.globalCureResearchThisTurn = value;
    }
  }

  public override float cureCompletePercent {
    get {
      return (float)mData.cureCompletePercent;
    }
    set {
      mData.cureCompletePercent = value;
    }
  }

  public override float globalAirRate {
    get {
      return (float)mData.globalAirRate;
    }
    set {
      mData.globalAirRate = value;
    }
  }

  public override float globalSeaRate {
    get {
      return (float)mData.globalSeaRate;
    }
    set {
      mData.globalSeaRate = value;
    }
  }

  public override float globalLandRate {
    get {
      return (float)mData.globalLandRate;
    }
    set {
      mData.globalLandRate = value;
    }
  }

  public override float globalInfectedPercent {
    get {
      return (float)mData.globalInfectedPercent;
    }
    set {
      mData.globalInfectedPercent = value;
    }
  }

  public override float globalZombiePercent {
    get {
      return (float)mData.globalZombiePercent;
    }
    set {
      mData.globalZombiePercent = value;
    }
  }

  public override float infectedPointsPotAll {
    get {
      return (float)mData.infectedPointsPotAll;
    }
    set {
      mData.infectedPointsPotAll = value;
    }
  }

  public override float infectedPointsPot {
    get {
      return (float)mData.infectedPointsPot;
    }
    set {
      mData.infectedPointsPot = value;
    }
  }

  public override int dnaPointsGained {
    get {
      return mData.dnaPointsGained;
    }
    set {
      mData.dnaPointsGained = value;
    }
  }

  public override float globalSeverityPlusLethality {
    get {
      return (float)mData.globalSeverityPlusLethality;
    }
    set {
      mData.globalSeverityPlusLethality = value;
    }
  }

  public override int natCatCounter {
    get {
      return mData.natCatCounter;
    }
    set {
      mData.natCatCounter = value;
    }
  }

  public override int turnNumber {
    get {
      return mData.turnNumber;
    }
    set {
      mData.turnNumber = value;
    }
  }

  public override float uncontrolledAttackBias {
    get {
      return (float)mData.uncontrolledAttackBias;
    }
    set {
      mData.uncontrolledAttackBias = value;
    }
  }

  public override int evoPointsSpent {
    get {
      return mData.evoPointsSpent;
    }
    set {
      mData.evoPointsSpent = value;
    }
  }

  public override int evoPointsPrevTurn {
    get {
      return mData.evoPointsPrevTurn;
    }
    set {
      mData.evoPointsPrevTurn = value;
    }
  }

  public override int numTurnsWithoutEvoChange {
    get {
      return mData.numTurnsWithoutEvoChange;
    }
    set {
      mData.numTurnsWithoutEvoChange = value;
    }
  }

  public override int evoBoost {
    get {
      return mData.evoBoost;
    }
    set {
      mData.evoBoost = value;
    }
  }

  public override int symptomExtraCost {
    get {
      return mData.symptomExtraCost;
    }
    set {
      mData.symptomExtraCost = value;
    }
  }

  public override int abilityExtraCost {
    get {
      return mData.abilityExtraCost;
    }
    set {
      mData.abilityExtraCost = value;
    }
  }

  public override int transmissionExtraCost {
    get {
      return mData.transmissionExtraCost;
    }
    set {
      mData.transmissionExtraCost = value;
    }
  }

  public override bool symptomCostIncrease {
    get {
      return mData.symptomCostIncrease;
    }
    set {
      mData.symptomCostIncrease = value;
    }
  }

  public override bool abilityCostIncrease {
    get {
      return mData.abilityCostIncrease;
    }
    set {
      mData.abilityCostIncrease = value;
    }
  }

  public override bool transmissionCostIncrease {
    get {
      return mData.transmissionCostIncrease;
    }
    set {
      mData.transmissionCostIncrease = value;
    }
  }

  public override float geneticDrift {
    get {
      return (float)mData.geneticDrift;
    }
    set {
      mData.geneticDrift = value;
    }
  }

  public override float geneticDriftMax {
    get {
      return (float)mData.geneticDriftMax;
    }
    set {
      mData.geneticDriftMax = value;
    }
  }

  public override int numDNABubbles {
    get {
      return mData.numDNABubbles;
    }
    set {
      mData.numDNABubbles = value;
    }
  }

  public override int numDNABubblesWithoutTouch {
    get {
      return mData.numDNABubblesWithoutTouch;
    }
    set {
      mData.numDNABubblesWithoutTouch = value;
    }
  }

  public override int numCureBubblesWithoutTouch {
    get {
      return mData.numCureBubblesWithoutTouch;
    }
    set {
      mData.numCureBubblesWithoutTouch = value;
    }
  }

  public override int numInfectBubblesWithoutTouch {
    get {
      return mData.numInfectBubblesWithoutTouch;
    }
    set {
      mData.numInfectBubblesWithoutTouch = value;
    }
  }

  /// <summary>
  /// The record stores an integer, so the setter floors its input: 1.7 is kept as 1 and -0.5
  /// becomes -1. A fractional bonus is therefore lost.
  /// </summary>
  public override float orangeBubbleMult {
    get {
      return mData.orangeBubbleMult;
    }
    set {
      mData.orangeBubbleMult = Mathf.FloorToInt(value);
    }
  }

  /// <summary>
  /// Floored like orangeBubbleMult. The INFECT bubble reward floors it again when it reads the
  /// value.
  /// </summary>
  public override float redBubbleMult {
    get {
      return mData.redBubbleMult;
    }
    set {
      mData.redBubbleMult = Mathf.FloorToInt(value);
    }
  }

  public override bool blueBubbleBonusDNA {
    get {
      return mData.blueBubbleBonusDNA;
    }
    set {
      mData.blueBubbleBonusDNA = value;
    }
  }

  public override bool bubbleAutopress {
    get {
      return mData.bubbleAutopress;
    }
    set {
      mData.bubbleAutopress = value;
    }
  }

  public override bool dnaBubbleShowing {
    get {
      return mData.dnaBubbleShowing;
    }
    set {
      mData.dnaBubbleShowing = value;
    }
  }

  public override int symptomDevolveCost {
    get {
      return mData.symptomDevolveCost;
    }
    set {
      mData.symptomDevolveCost = value;
    }
  }

  public override int symptomDevolveCostIncrease {
    get {
      return mData.symptomDevolveCostIncrease;
    }
    set {
      mData.symptomDevolveCostIncrease = value;
    }
  }

  public override int transmissionDevolveCost {
    get {
      return mData.transmissionDevolveCost;
    }
    set {
      mData.transmissionDevolveCost = value;
    }
  }

  public override int transmissionDevolveCostIncrease {
    get {
      return mData.transmissionDevolveCostIncrease;
    }
    set {
      mData.transmissionDevolveCostIncrease = value;
    }
  }

  public override int abilityDevolveCost {
    get {
      return mData.abilityDevolveCost;
    }
    set {
      mData.abilityDevolveCost = value;
    }
  }

  public override int abilityDevolveCostIncrease {
    get {
      return mData.abilityDevolveCostIncrease;
    }
    set {
      mData.abilityDevolveCostIncrease = value;
    }
  }

  public override bool cureFlag {
    get {
      return mData.cureFlag;
    }
    set {
      mData.cureFlag = value;
    }
  }

  public override bool cureFlagOverride {
    get {
      return mData.cureFlagOverride;
    }
    set {
      mData.cureFlagOverride = value;
    }
  }

  public override bool diseaseNoticed {
    get {
      return mData.diseaseNoticed;
    }
    set {
      mData.diseaseNoticed = value;
    }
  }

  public override float wealthy {
    get {
      return (float)mData.wealthy;
    }
    set {
      mData.wealthy = value;
    }
  }

  public override float poverty {
    get {
      return (float)mData.poverty;
    }
    set {
      mData.poverty = value;
    }
  }

  public override float urban {
    get {
      return (float)mData.urban;
    }
    set {
      mData.urban = value;
    }
  }

  public override float rural {
    get {
      return (float)mData.rural;
    }
    set {
      mData.rural = value;
    }
  }

  public override float hot {
    get {
      return (float)mData.hot;
    }
    set {
      mData.hot = value;
    }
  }

  public override float cold {
    get {
      return (float)mData.cold;
    }
    set {
      mData.cold = value;
    }
  }

  public override float humid {
    get {
      return (float)mData.humid;
    }
    set {
      mData.humid = value;
    }
  }

  public override float arid {
    get {
      return (float)mData.arid;
    }
    set {
      mData.arid = value;
    }
  }

  public override float landTransmission {
    get {
      return (float)mData.landTransmission;
    }
    set {
      mData.landTransmission = value;
    }
  }

  public override float seaTransmission {
    get {
      return (float)mData.seaTransmission;
    }
    set {
      mData.seaTransmission = value;
    }
  }

  public override float airTransmission {
    get {
      return (float)mData.airTransmission;
    }
    set {
      mData.airTransmission = value;
    }
  }

  public override float corpseTransmission {
    get {
      return (float)mData.corpseTransmission;
    }
    set {
      mData.corpseTransmission = value;
    }
  }

  public override float mutation {
    get {
      return (float)mData.mutation;
    }
    set {
      mData.mutation = value;
    }
  }

  public override float mutationCounter {
    get {
      return (float)mData.mutationCounter;
    }
    set {
      mData.mutationCounter = value;
    }
  }

  public override float mutationTrigger {
    get {
      return (float)mData.mutationTrigger;
    }
    set {
      mData.mutationTrigger = value;
    }
  }

  public override bool transmissionRandomMutations {
    get {
      return mData.transmissionRandomMutations;
    }
    set {
      mData.transmissionRandomMutations = value;
    }
  }

  public override bool abilityRandomMutations {
    get {
      return mData.abilityRandomMutations;
    }
    set {
      mData.abilityRandomMutations = value;
    }
  }

  public override bool mutatedThisTurn {
    get {
      return mData.mutatedThisTurn;
    }
    set {
      mData.mutatedThisTurn = value;
    }
  }

  public override float nexusMinInfect {
    get {
      return (float)mData.nexusMinInfect;
    }
    set {
      mData.nexusMinInfect = value;
    }
  }

  public override float nexusBonusGene {
    get {
      return (float)mData.nexusBonusGene;
    }
    set {
      mData.nexusBonusGene = value;
    }
  }

  public override float globalInfectiousnessTopMultipler {
    get {
      return (float)mData.globalInfectiousnessTopMultipler;
    }
    set {
      mData.globalInfectiousnessTopMultipler = value;
    }
  }

  public override float globalInfectiousnessBottomValue {
    get {
      return (float)mData.globalInfectiousnessBottomValue;
    }
    set {
      mData.globalInfectiousnessBottomValue = value;
    }
  }

  public override float globalSeverityTopMultipler {
    get {
      return (float)mData.globalSeverityTopMultipler;
    }
    set {
      mData.globalSeverityTopMultipler = value;
    }
  }

  public override float globalSeverityBottomValue {
    get {
      return (float)mData.globalSeverityBottomValue;
    }
    set {
      mData.globalSeverityBottomValue = value;
    }
  }

  public override float globalLethalityTopMultipler {
    get {
      return (float)mData.globalLethalityTopMultipler;
    }
    set {
      mData.globalLethalityTopMultipler = value;
    }
  }

  public override float globalLethalityBottomValue {
    get {
      return (float)mData.globalLethalityBottomValue;
    }
    set {
      mData.globalLethalityBottomValue = value;
    }
  }

  public override float cureRequirementBaseMultipler {
    get {
      return (float)mData.cureRequirementBaseMultipler;
    }
    set {
      mData.cureRequirementBaseMultipler = value;
    }
  }

  public override float infectedPointsPotChange {
    get {
      return (float)mData.infectedPointsPotChange;
    }
    set {
      mData.infectedPointsPotChange = value;
    }
  }

  public override int difficulty {
    get {
      return mData.difficulty;
    }
    set {
      mData.difficulty = value;
    }
  }

  public override float difficultyVariable {
    get {
      return (float)mData.difficultyVariable;
    }
    set {
      mData.difficultyVariable = value;
    }
  }

  public override bool zday {
    get {
      return mData.zday;
    }
    set {
      mData.zday = value;
    }
  }

  public override bool zdayDone {
    get {
      return mData.zdayDone;
    }
    set {
      mData.zdayDone = value;
    }
  }

  public override bool firstFortSelected {
    get {
      return mData.firstFortSelected;
    }
    set {
      mData.firstFortSelected = value;
    }
  }

  public override int zdayCounter {
    get {
      return mData.zdayCounter;
    }
    set {
      mData.zdayCounter = value;
    }
  }

  public override int zombieDecreaseTurnCount {
    get {
      return mData.zombieDecreaseTurnCount;
    }
    set {
      mData.zombieDecreaseTurnCount = value;
    }
  }

  public override int zdayLength {
    get {
      return mData.zdayLength;
    }
    set {
      mData.zdayLength = value;
    }
  }

  public override int daysUntilMinifortPlaneSpawn {
    get {
      return mData.daysUntilMinifortPlaneSpawn;
    }
    set {
      mData.daysUntilMinifortPlaneSpawn = value;
    }
  }

  public override int fortSelectionDay {
    get {
      return mData.fortSelectionDay;
    }
    set {
      mData.fortSelectionDay = value;
    }
  }

  public override int numAliveForts {
    get {
      return mData.numAliveForts;
    }
    set {
      mData.numAliveForts = value;
    }
  }

  public override float zdayDead {
    get {
      return (float)mData.zdayDead;
    }
    set {
      mData.zdayDead = value;
    }
  }

  public override float zdayInfected {
    get {
      return (float)mData.zdayInfected;
    }
    set {
      mData.zdayInfected = value;
    }
  }

  public override float zombieConversionMod {
    get {
      return (float)mData.zombieConversionMod;
    }
    set {
      mData.zombieConversionMod = value;
    }
  }

  public override float zombieCombatStrength {
    get {
      return (float)mData.zombieCombatStrength;
    }
    set {
      mData.zombieCombatStrength = value;
    }
  }

  public override float humanCombatStrength {
    get {
      return (float)mData.humanCombatStrength;
    }
    set {
      mData.humanCombatStrength = value;
    }
  }

  public override float zombieDecay {
    get {
      return (float)mData.zombieDecay;
    }
    set {
      mData.zombieDecay = value;
    }
  }

  public override float zombieInfect {
    get {
      return (float)mData.zombieInfect;
    }
    set {
      mData.zombieInfect = value;
    }
  }

  public override float zombieDecayTechMultiplier {
    get {
      return (float)mData.zombieDecayTechMultiplier;
    }
    set {
      mData.zombieDecayTechMultiplier = value;
    }
  }

  public override float globalZombieDecayMultiplier {
    get {
      return (float)mData.globalZombieDecayMultiplier;
    }
    set {
      mData.globalZombieDecayMultiplier = value;
    }
  }

  public override float hiZombifiedPopulation {
    get {
      return (float)mData.hiZombifiedPopulation;
    }
    set {
      mData.hiZombifiedPopulation = value;
    }
  }

  public override float fortDifficultyModifier {
    get {
      return (float)mData.fortDifficultyModifier;
    }
    set {
      mData.fortDifficultyModifier = value;
    }
  }

  public override float globalDecayChance {
    get {
      return (float)mData.globalDecayChance;
    }
    set {
      mData.globalDecayChance = value;
    }
  }

  public override float globalBattleVictoryCount {
    get {
      return (float)mData.globalBattleVictoryCount;
    }
    set {
      mData.globalBattleVictoryCount = value;
    }
  }

  public override int hotDecayFlag {
    get {
      return mData.hotDecayFlag;
    }
    set {
      mData.hotDecayFlag = value;
    }
  }

  public override int _ep2 {
    get {
      return mData._ep2;
    }
    set {
      mData._ep2 = value;
    }
  }

  public override float hordeSpeed {
    get {
      return (float)mData.hordeSpeed;
    }
    set {
      mData.hordeSpeed = value;
    }
  }

  public override float hordeSize {
    get {
      return (float)mData.hordeSize;
    }
    set {
      mData.hordeSize = value;
    }
  }

  public override float reanimateSize {
    get {
      return (float)mData.reanimateSize;
    }
    set {
      mData.reanimateSize = value;
    }
  }

  public override float hordeWaterSpeed {
    get {
      return (float)mData.hordeWaterSpeed;
    }
    set {
      mData.hordeWaterSpeed = value;
    }
  }

  public override float reanimateZombieCombatStrengthMod {
    get {
      return (float)mData.reanimateZombieCombatStrengthMod;
    }
    set {
      mData.reanimateZombieCombatStrengthMod = value;
    }
  }

  public override float wimpFlag {
    get {
      return (float)mData.wimpFlag;
    }
    set {
      mData.wimpFlag = value;
    }
  }

  public override int aaCostModifier {
    get {
      return mData.aaCostModifier;
    }
    set {
      mData.aaCostModifier = value;
    }
  }

  public override bool zombieWin {
    get {
      return mData.zombieWin;
    }
    set {
      mData.zombieWin = value;
    }
  }

  public override bool zombieLoss {
    get {
      return mData.zombieLoss;
    }
    set {
      mData.zombieLoss = value;
    }
  }

  public override bool isSpeedRun {
    get {
      return mData.isSpeedRun;
    }
    set {
      mData.isSpeedRun = value;
    }
  }

  public override bool showExtraPopups {
    get {
      return mData.showExtraPopups;
    }
    set {
      mData.showExtraPopups = value;
    }
  }

  public override float wormPlaneChance {
    get {
      return (float)mData.wormPlaneChance;
    }
    set {
      mData.wormPlaneChance = value;
    }
  }

  public override int wormBubbleLastDay {
    get {
      return mData.wormBubbleLastDay;
    }
    set {
      mData.wormBubbleLastDay = value;
    }
  }

  public override int numWormBubblesWithoutTouch {
    get {
      return mData.numWormBubblesWithoutTouch;
    }
    set {
      mData.numWormBubblesWithoutTouch = value;
    }
  }

  public override int daysToGameWin {
    get {
      return mData.daysToGameWin;
    }
    set {
      mData.daysToGameWin = value;
    }
  }

  public override int wormBubbleHiddenStatus {
    get {
      return mData.wormBubbleHiddenStatus;
    }
    set {
      mData.wormBubbleHiddenStatus = value;
    }
  }

  public override long totalInfected {
    get {
      return mData.totalInfected;
    }
    set {
      mData.totalInfected = value;
    }
  }

  public override long totalControlledInfected {
    get {
      return mData.totalControlledInfected;
    }
    set {
      mData.totalControlledInfected = value;
    }
  }

  public override long totalDead {
    get {
      return mData.totalDead;
    }
    set {
      mData.totalDead = value;
    }
  }

  public override long totalKilled {
    get {
      return mData.totalKilled;
    }
    set {
      mData.totalKilled = value;
    }
  }

  public override long totalZombie {
    get {
      return mData.totalZombie;
    }
    set {
      mData.totalZombie = value;
    }
  }

  public override long totalHealthy {
    get {
      return mData.totalHealthy;
    }
    set {
      mData.totalHealthy = value;
    }
  }

  public override long totalUninfected {
    get {
      return mData.totalUninfected;
    }
    set {
      mData.totalUninfected = value;
    }
  }

  public override long infectedThisTurn {
    get {
      return mData.infectedThisTurn;
    }
    set {
      mData.infectedThisTurn = value;
    }
  }

  public override long deadThisTurn {
    get {
      return mData.deadThisTurn;
    }
    set {
      mData.deadThisTurn = value;
    }
  }

  public override long zombiesThisTurn {
    get {
      return mData.zombiesThisTurn;
    }
    set {
      mData.zombiesThisTurn = value;
    }
  }

  public override long infectedApesThisTurn {
    get {
      return mData.infectedApesThisTurn;
    }
    set {
      mData.infectedApesThisTurn = value;
    }
  }

  public override double averageInfected {
    get {
      return mData.averageInfected;
    }
    set {
      mData.averageInfected = value;
    }
  }

  public override double averageDead {
    get {
      return mData.averageDead;
    }
    set {
      mData.averageDead = value;
    }
  }

  public override float globalPriority {
    get {
      return (float)mData.globalPriority;
    }
    set {
      mData.globalPriority = value;
    }
  }

  public override float globalAwareness {
    get {
      return (float)mData.globalAwareness;
    }
    set {
      mData.globalAwareness = value;
    }
  }

  public override float cureResearchAllocationAverage {
    get {
      return (float)mData.cureResearchAllocationAverage;
    }
    set {
      mData.cureResearchAllocationAverage = value;
    }
  }

  public override float publicOrderAverage {
    get {
      return (float)mData.publicOrderAverage;
    }
    set {
      mData.publicOrderAverage = value;
    }
  }

  public override float bonusPriority {
    get {
      return (float)mData.bonusPriority;
    }
    set {
      mData.bonusPriority = value;
    }
  }

  public override int priorityCounter {
    get {
      return mData.priorityCounter;
    }
    set {
      mData.priorityCounter = value;
    }
  }

  public override int recentEventCounter {
    get {
      return mData.recentEventCounter;
    }
    set {
      mData.recentEventCounter = value;
    }
  }

  public override float globalDeadPercent {
    get {
      return (float)mData.globalDeadPercent;
    }
    set {
      mData.globalDeadPercent = value;
    }
  }

  public override float globalHealthyPercent {
    get {
      return (float)mData.globalHealthyPercent;
    }
    set {
      mData.globalHealthyPercent = value;
    }
  }

  public override float globalUninfectedPercent {
    get {
      return (float)mData.globalUninfectedPercent;
    }
    set {
      mData.globalUninfectedPercent = value;
    }
  }

  public override float globalKilledPercent {
    get {
      return (float)mData.globalKilledPercent;
    }
    set {
      mData.globalKilledPercent = value;
    }
  }

  public override float globalDeadPriority {
    get {
      return (float)mData.globalDeadPriority;
    }
    set {
      mData.globalDeadPriority = value;
    }
  }

  public override float researchFocusPriority {
    get {
      return (float)mData.researchFocusPriority;
    }
    set {
      mData.researchFocusPriority = value;
    }
  }

  public override float researchFocusMod {
    get {
      return (float)mData.researchFocusMod;
    }
    set {
      mData.researchFocusMod = value;
    }
  }

  public override int infectedCountryCount {
    get {
      return mData.infectedCountryCount;
    }
    set {
      mData.infectedCountryCount = value;
    }
  }

  public override int uninfectedCountryCount {
    get {
      return mData.uninfectedCountryCount;
    }
    set {
      mData.uninfectedCountryCount = value;
    }
  }

  public override int lethalityDelayTurns {
    get {
      return mData.lethalityDelayTurns;
    }
    set {
      mData.lethalityDelayTurns = value;
    }
  }

  /// <summary>
  /// Besides updating the record, the setter mirrors the value into World when a world instance
  /// exists; the constructor writes mData directly, so that default is not mirrored.
  /// </summary>
  public override int turnsUntilGameEnd {
    get {
      return mData.turnsUntilGameEnd;
    }
    set {
      mData.turnsUntilGameEnd = value;
      if (World.instance != null) {
        World.instance.turnsUntilGameEnd = value;
      }
    }
  }

  public override int totalFlaskBroken {
    get {
      return mData.totalFlaskBroken;
    }
    set {
      mData.totalFlaskBroken = value;
    }
  }

  public override int totalFlaskResearched {
    get {
      return mData.totalFlaskResearched;
    }
    set {
      mData.totalFlaskResearched = value;
    }
  }

  public override int totalFlaskEmpty {
    get {
      return mData.totalFlaskEmpty;
    }
    set {
      mData.totalFlaskEmpty = value;
    }
  }

  public override Disease.EDiseaseType diseaseType {
    get {
      return mData.diseaseType;
    }
    set {
      mData.diseaseType = value;
    }
  }

  public override float zombieTechMummy {
    get {
      return (float)mData.zombieTechMummy;
    }
    set {
      mData.zombieTechMummy = value;
    }
  }

  public override int _t2 {
    get {
      return mData._t2;
    }
    set {
      mData._t2 = value;
    }
  }

  public override bool isScenario {
    get {
      return mData.isScenario;
    }
    set {
      mData.isScenario = value;
    }
  }

  public override int numCheats {
    get {
      return mData.numCheats;
    }
    set {
      mData.numCheats = value;
    }
  }

  public override int cheatFlags {
    get {
      return mData.cheatFlags;
    }
    set {
      mData.cheatFlags = value;
    }
  }

  public override int countryOrigin {
    get {
      return mData.countryOrigin;
    }
    set {
      mData.countryOrigin = value;
    }
  }

  public override float populationImmunity {
    get {
      return (float)mData.populationImmunity;
    }
    set {
      mData.populationImmunity = value;
    }
  }

  public override float apeTotalHealthy {
    get {
      return (float)mData.apeTotalHealthy;
    }
    set {
      mData.apeTotalHealthy = value;
    }
  }

  public override float apeTotalInfected {
    get {
      return (float)mData.apeTotalInfected;
    }
    set {
      mData.apeTotalInfected = value;
    }
  }

  public override float apeTotalDead {
    get {
      return (float)mData.apeTotalDead;
    }
    set {
      mData.apeTotalDead = value;
    }
  }

  public override float apeTotalAliveGlobal {
    get {
      return (float)mData.apeTotalAliveGlobal;
    }
    set {
      mData.apeTotalAliveGlobal = value;
    }
  }

  public override float apeTotalHealthyPercent {
    get {
      return (float)mData.apeTotalHealthyPercent;
    }
    set {
      mData.apeTotalHealthyPercent = value;
    }
  }

  public override float apeTotalInfectedPercent {
    get {
      return (float)mData.apeTotalInfectedPercent;
    }
    set {
      mData.apeTotalInfectedPercent = value;
    }
  }

  public override float apeTotalDeadPercent {
    get {
      return (float)mData.apeTotalDeadPercent;
    }
    set {
      mData.apeTotalDeadPercent = value;
    }
  }

  public override float apeXSpeciesInfectiousness {
    get {
      return (float)mData.apeXSpeciesInfectiousness;
    }
    set {
      mData.apeXSpeciesInfectiousness = value;
    }
  }

  public override float apeInfectiousness {
    get {
      return (float)mData.apeInfectiousness;
    }
    set {
      mData.apeInfectiousness = value;
    }
  }

  public override float apeRescueAbility {
    get {
      return (float)mData.apeRescueAbility;
    }
    set {
      mData.apeRescueAbility = value;
    }
  }

  public override float apeStrength {
    get {
      return (float)mData.apeStrength;
    }
    set {
      mData.apeStrength = value;
    }
  }

  public override float apeLethality {
    get {
      return (float)mData.apeLethality;
    }
    set {
      mData.apeLethality = value;
    }
  }

  public override float apeIntelligence {
    get {
      return (float)mData.apeIntelligence;
    }
    set {
      mData.apeIntelligence = value;
    }
  }

  public override float apeSurvival {
    get {
      return (float)mData.apeSurvival;
    }
    set {
      mData.apeSurvival = value;
    }
  }

  public override float apeSpeed {
    get {
      return (float)mData.apeSpeed;
    }
    set {
      mData.apeSpeed = value;
    }
  }

  public override float changeToHumanImmunity {
    get {
      return (float)mData.changeToHumanImmunity;
    }
    set {
      mData.changeToHumanImmunity = value;
    }
  }

  public override long apeHordeStash {
    get {
      return mData.apeHordeStash;
    }
    set {
      mData.apeHordeStash = value;
    }
  }

  public override float apeHordeSpeed {
    get {
      return (float)mData.apeHordeSpeed;
    }
    set {
      mData.apeHordeSpeed = value;
    }
  }

  public override int daysSinceGlobalDrone {
    get {
      return mData.daysSinceGlobalDrone;
    }
    set {
      mData.daysSinceGlobalDrone = value;
    }
  }

  public override float apePriorityLevelGlobal {
    get {
      return (float)mData.apePriorityLevelGlobal;
    }
    set {
      mData.apePriorityLevelGlobal = value;
    }
  }

  public override float migrationCountryDistanceMax {
    get {
      return (float)mData.migrationCountryDistanceMax;
    }
    set {
      mData.migrationCountryDistanceMax = value;
    }
  }

  public override float migrationDistanceWaterMod {
    get {
      return (float)mData.migrationDistanceWaterMod;
    }
    set {
      mData.migrationDistanceWaterMod = value;
    }
  }

  public override float migrationDistanceLandMod {
    get {
      return (float)mData.migrationDistanceLandMod;
    }
    set {
      mData.migrationDistanceLandMod = value;
    }
  }

  public override int apeNoticed {
    get {
      return mData.apeNoticed;
    }
    set {
      mData.apeNoticed = value;
    }
  }

  public override int intelligentApeNoticed {
    get {
      return mData.intelligentApeNoticed;
    }
    set {
      mData.intelligentApeNoticed = value;
    }
  }

  public override int apeTotalLabs {
    get {
      return mData.apeTotalLabs;
    }
    set {
      mData.apeTotalLabs = value;
    }
  }

  public override int apeMaxLabs {
    get {
      return mData.apeMaxLabs;
    }
    set {
      mData.apeMaxLabs = value;
    }
  }

  public override int apeTotalColonies {
    get {
      return mData.apeTotalColonies;
    }
    set {
      mData.apeTotalColonies = value;
    }
  }

  public override int apeMaxColonies {
    get {
      return mData.apeMaxColonies;
    }
    set {
      mData.apeMaxColonies = value;
    }
  }

  public override int apeDaysSinceLastColonyBubble {
    get {
      return mData.apeDaysSinceLastColonyBubble;
    }
    set {
      mData.apeDaysSinceLastColonyBubble = value;
    }
  }

  public override int apeColonyChance {
    get {
      return mData.apeColonyChance;
    }
    set {
      mData.apeColonyChance = value;
    }
  }

  public override int apeNumCreateColonyAAUsed {
    get {
      return mData.apeNumCreateColonyAAUsed;
    }
    set {
      mData.apeNumCreateColonyAAUsed = value;
    }
  }

  public override float labBaseResearch {
    get {
      return (float)mData.labBaseResearch;
    }
    set {
      mData.labBaseResearch = value;
    }
  }

  public override int labCounter {
    get {
      return mData.labCounter;
    }
    set {
      mData.labCounter = value;
    }
  }

  public override int labSpawnThreshold {
    get {
      return mData.labSpawnThreshold;
    }
    set {
      mData.labSpawnThreshold = value;
    }
  }

  public override float apeBonusPriorityGlobal {
    get {
      return (float)mData.apeBonusPriorityGlobal;
    }
    set {
      mData.apeBonusPriorityGlobal = value;
    }
  }

  public override int labDayCounter {
    get {
      return mData.labDayCounter;
    }
    set {
      mData.labDayCounter = value;
    }
  }

  public override int apeTotalDestroyedLabs {
    get {
      return mData.apeTotalDestroyedLabs;
    }
    set {
      mData.apeTotalDestroyedLabs = value;
    }
  }

  public override int apeEscapeFlag {
    get {
      return mData.apeEscapeFlag;
    }
    set {
      mData.apeEscapeFlag = value;
    }
  }

  public override int genSysWorking {
    get {
      return mData.genSysWorking;
    }
    set {
      mData.genSysWorking = value;
    }
  }

  public override int simianNarrativePath {
    get {
      return mData.simianNarrativePath;
    }
    set {
      mData.simianNarrativePath = value;
    }
  }

  public override float colonyDNABoost {
    get {
      return (float)mData.colonyDNABoost;
    }
    set {
      mData.colonyDNABoost = value;
    }
  }

  public override float colonyInfectionBoost {
    get {
      return (float)mData.colonyInfectionBoost;
    }
    set {
      mData.colonyInfectionBoost = value;
    }
  }

  public override int droneAttackFlag {
    get {
      return mData.droneAttackFlag;
    }
    set {
      mData.droneAttackFlag = value;
    }
  }

  public override int apeHumanResponse {
    get {
      return mData.apeHumanResponse;
    }
    set {
      mData.apeHumanResponse = value;
    }
  }

  /// <summary>
  /// The record stores an int, so the setter truncates toward zero (2.9 becomes 2, -2.9 becomes -2)
  /// and the getter returns that whole number as a float.
  /// </summary>
  public override float apeColonyBonusPoints {
    get {
      return (int)mData.apeColonyBonusPoints;
    }
    set {
      mData.apeColonyBonusPoints = (int)value;
    }
  }

  public override float apeSlowDeathFlag {
    get {
      return (int)mData.apeSlowDeathFlag;
    }
    set {
      mData.apeSlowDeathFlag = (int)value;
    }
  }

  /// <summary>
  /// The getter returns the stored int as a float, and the setter truncates to an int, so
  /// fractional values do not survive a round trip.
  /// </summary>
  public override float apeInfectiousnessBonusFlag {
    get {
      return (float)mData.apeInfectiousnessBonusFlag;
    }
    set {
      mData.apeInfectiousnessBonusFlag = (int)value;
    }
  }

  public override float labDestroyDnaFlag {
    get {
      return (float)mData.labDestroyDnaFlag;
    }
    set {
      mData.labDestroyDnaFlag = (int)value;
    }
  }

  public override float reducedLabResearchFlag {
    get {
      return (int)mData.reducedLabResearchFlag;
    }
    set {
      mData.reducedLabResearchFlag = (int)value;
    }
  }

  public override int droneThreshold {
    get {
      return mData.droneThreshold;
    }
    set {
      mData.droneThreshold = value;
    }
  }

  public override long apeTotalPopulation {
    get {
      return mData.apeTotalPopulation;
    }
    set {
      mData.apeTotalPopulation = value;
    }
  }

  public override int noIdeaFlag {
    get {
      return mData.noIdeaFlag;
    }
    set {
      mData.noIdeaFlag = value;
    }
  }

  public override float sporeCounter {
    get {
      return (float)mData.sporeCounter;
    }
    set {
      mData.sporeCounter = value;
    }
  }

  public override float decayPercentReduction {
    get {
      return (float)mData.decayPercentReduction;
    }
    set {
      mData.decayPercentReduction = value;
    }
  }

  public override float geneCompressionCounter {
    get {
      return (float)mData.geneCompressionCounter;
    }
    set {
      mData.geneCompressionCounter = value;
    }
  }

  public override float nucleicAcidFlag {
    get {
      return (float)mData.nucleicAcidFlag;
    }
    set {
      mData.nucleicAcidFlag = value;
    }
  }

  public override float replicationOverloadFlag {
    get {
      return (float)mData.replicationOverloadFlag;
    }
    set {
      mData.replicationOverloadFlag = value;
    }
  }

  public override float interceptorOverloadFlag {
    get {
      return (float)mData.interceptorOverloadFlag;
    }
    set {
      mData.interceptorOverloadFlag = value;
    }
  }

  public override float apeIntelligenceFlag {
    get {
      return (float)mData.apeIntelligenceFlag;
    }
    set {
      mData.apeIntelligenceFlag = value;
    }
  }

  public override float recomputePathsFlag {
    get {
      return (float)mData.recomputePathsFlag;
    }
    set {
      mData.recomputePathsFlag = value;
    }
  }

  public override int transcendenceFlag {
    get {
      return mData.transcendenceFlag;
    }
    set {
      mData.transcendenceFlag = value;
    }
  }

  public override int trojanInfectiousness {
    get {
      return mData.trojanInfectiousness;
    }
    set {
      mData.trojanInfectiousness = value;
    }
  }

  public override int trojanLethality {
    get {
      return mData.trojanLethality;
    }
    set {
      mData.trojanLethality = value;
    }
  }

  /// <summary>
  /// Stored as a fixed-point int in units of 1/10000: setting 0.25 stores 2500 and reads back 0.25,
  /// while 0.12346 is rounded to 1235 and reads back as 0.1235.
  /// </summary>
  public override float trojanPublicOrder {
    get {
      return mData.trojanPublicOrder / 10000f;
    }
    set {
      mData.trojanPublicOrder = Mathf.RoundToInt(value * 10000f);
    }
  }

  public override int trojanDna {
    get {
      return mData.trojanDna;
    }
    set {
      mData.trojanDna = value;
    }
  }

  public override int trojanInfected {
    get {
      return mData.trojanInfected;
    }
    set {
      mData.trojanInfected = value;
    }
  }

  public override int migrationCounter {
    get {
      return mData.migrationCounter;
    }
    set {
      mData.migrationCounter = value;
    }
  }

  /// <summary>
  /// These income values are not overrides and are used only by multiplayer code;
  /// corpseIncomeTurnDNA is read by a PARASITE opponent in GameUpdate.
  /// </summary>
  public float incomeRemainder {
    get {
      return (float)mData.incomeRemainder;
    }
    set {
      mData.incomeRemainder = value;
    }
  }

  public float infectedIncome {
    get {
      return (float)mData.infectedIncome;
    }
    set {
      mData.infectedIncome = value;
    }
  }

  public float infectedIncomeTurnDNA {
    get {
      return (float)mData.infectedIncomeTurnDNA;
    }
    set {
      mData.infectedIncomeTurnDNA = value;
    }
  }

  public float corpseIncome {
    get {
      return (float)mData.corpseIncome;
    }
    set {
      mData.corpseIncome = value;
    }
  }

  public float corpseIncomeTurnDNA {
    get {
      return (float)mData.corpseIncomeTurnDNA;
    }
    set {
      mData.corpseIncomeTurnDNA = value;
    }
  }

  public float corpseIncomeMultiplier {
    get {
      return (float)mData.corpseIncomeMultiplier;
    }
    set {
      mData.corpseIncomeMultiplier = value;
    }
  }

  /// <summary>
  /// Empty and null both count as no scenario: the setter sets mData.isScenario to true only for a
  /// non-empty name.
  /// </summary>
  public override string scenario {
    get {
      return _scenario;
    }
    set {
      _scenario = value;
      mData.isScenario = !string.IsNullOrEmpty(_scenario);
    }
  }

  /// <summary>
  /// Besides the base assignment, it records the nexus as a country number in the record, with -1
  /// meaning no nexus, so the data record can carry it without a Country reference.
  /// </summary>
  public override Country nexus {
    set {
      base.nexus = value;
      if (value == null) {
        mData.nexusCountryNumber = -1;
      } else {
        mData.nexusCountryNumber = value.countryNumber;
      }
    }
  }

  /// <summary>
  /// Uses the same country-number encoding as nexus, with -1 when the value is null.
  /// </summary>
  public override Country superCureCountry {
    set {
      base.superCureCountry = value;
      if (value == null) {
        mData.superCureCountryNumber = -1;
      } else {
        mData.superCureCountryNumber = value.countryNumber;
      }
    }
  }

  /// <summary>
  /// Self-test of the external library. It registers four data records, sets up two identical
  /// records, applies the expected changes to the second by hand, runs
  /// MPDiseaseExternal.DiseaseTest on the first, and logs a pass or fail for each of 16 compared
  /// fields.
  /// </summary>
  public static void TestLibrary() {
    MPDiseaseData MPDisease = new MPDiseaseData();
    MPDiseaseData MPDisease2 = new MPDiseaseData();
    // Each of the four records gets a distinct globalInfectedPercent (0.5, 1.5, 2.5, 3.5), so the
    // BEFORE and AFTER logs show whether SetDiseases or DiseaseTest touched them.
    MPDiseaseData[] dataList = new MPDiseaseData[4];

    for (int index = 0; index < dataList.Length; index++) {
      dataList[index] = new MPDiseaseData();
      dataList[index].globalInfectedPercent = 0.5f + index;
      Debug.Log ("BEFORE " + index + ": " + dataList[index].globalInfectedPercent);
    }

    // These four records are registered before the test runs; the loop at the end prints their
    // values again afterwards.
    MPDiseaseExternal.SetDiseases(dataList);

    // Chained assignments give both records the same starting values, so any difference found
    // later can only come from the increments below and from DiseaseTest.
    MPDisease2.globalInfectedPercent = MPDisease.globalInfectedPercent = 4;
    MPDisease2.totalInfected = MPDisease.totalInfected = 10;
    MPDisease2.totalFlaskEmpty = MPDisease.totalFlaskEmpty = 3;
    MPDisease2.infectedCountryCount = MPDisease.infectedCountryCount = 2;
    MPDisease2.zombiesThisTurn = MPDisease.zombiesThisTurn = 17;
    MPDisease2.hordeWaterSpeed = MPDisease.hordeWaterSpeed = 5.5f;
    MPDisease2.nexusMinInfect = MPDisease.nexusMinInfect = 7.3f;
    MPDisease2.nexusBonus = MPDisease.nexusBonus = false;
    MPDisease2.totalControlledInfected = MPDisease.totalControlledInfected = 18;
    MPDisease2.diseaseType = MPDisease.diseaseType = EDiseaseType.NEURAX;
    MPDisease2.numCheats = MPDisease.numCheats = 3;
    MPDisease2.cheatFlags = MPDisease.cheatFlags = Disease.GetCheatFlag (ECheatType.IMMUNE) | Disease.GetCheatFlag (ECheatType.LUCKY_DIP) | Disease.GetCheatFlag (ECheatType.SHUFFLE);
    MPDisease2.apeBonusPriorityGlobal = MPDisease.apeBonusPriorityGlobal = 14;
    MPDisease2.populationImmunity = MPDisease.populationImmunity = 0.1f;
    MPDisease2.simianNarrativePath = MPDisease.simianNarrativePath = 3;
    MPDisease2.recomputePathsFlag = MPDisease.recomputePathsFlag = 0;
    MPDisease2.superCureCountryNumber = MPDisease.superCureCountryNumber = 23;

    // Only MPDisease2 is changed from here on: it holds the values that MPDisease must have after
    // DiseaseTest for the checks to pass.
    MPDisease2.totalInfected += 57000;
    MPDisease2.totalFlaskEmpty += 666;
    MPDisease2.infectedCountryCount += 777;
    MPDisease2.zombiesThisTurn += 93;
    MPDisease2.hordeWaterSpeed += 0.34f;
    MPDisease2.nexusMinInfect += 0.123f;
    MPDisease2.nexusBonus = true;
    MPDisease2.totalControlledInfected += 67;
    MPDisease2.diseaseType = EDiseaseType.NECROA;

    // odd ones
    MPDisease2.fortDifficultyModifier = 0.5f;
    MPDisease2.isScenario = true;
    MPDisease2.cheatFlags |= Disease.GetCheatFlag (ECheatType.TURBO);
    MPDisease2.apeBonusPriorityGlobal += 50;
    MPDisease2.populationImmunity += 19f;
    MPDisease2.simianNarrativePath += 2;
    MPDisease2.recomputePathsFlag += 1;
    MPDisease2.superCureCountryNumber += 1;

    // Only the first record is passed; each comparison below succeeds only if this call turned its
    // fields into MPDisease2's values.
    MPDiseaseExternal.DiseaseTest(MPDisease);

    // A mismatch is logged as a warning and testing continues, so a single run reports every
    // failing field.
    if (MPDisease.totalInfected != MPDisease2.totalInfected) {
      Debug.LogWarning("DISEASE TEST 0 FAIL: " + MPDisease.totalInfected + " != " + MPDisease2.totalInfected);
    } else {
      Debug.Log("DISEASE TEST " + 0 + " SUCCEED");
    }
    if (MPDisease.totalFlaskEmpty != MPDisease2.totalFlaskEmpty) {
      Debug.LogWarning("DISEASE TEST 1 FAIL: " + MPDisease.totalFlaskEmpty + " != " + MPDisease2.totalFlaskEmpty);
    } else {
      Debug.Log("DISEASE TEST " + 1 + " SUCCEED");
    }
    if (MPDisease.infectedCountryCount != MPDisease2.infectedCountryCount) {
      Debug.LogWarning("DISEASE TEST 2 FAIL");
    } else {
      Debug.Log("DISEASE TEST " + 2 + " SUCCEED");
    }
    if (MPDisease.zombiesThisTurn != MPDisease2.zombiesThisTurn) {
      Debug.LogWarning("DISEASE TEST 3 FAIL: " + MPDisease.zombiesThisTurn + " != " + MPDisease2.zombiesThisTurn);
    } else {
      Debug.Log("DISEASE TEST " + 3 + " SUCCEED");
    }
    if (MPDisease.hordeWaterSpeed != MPDisease2.hordeWaterSpeed) {
      Debug.LogWarning("DISEASE TEST 4 FAIL");
    } else {
      Debug.Log("DISEASE TEST " + 4 + " SUCCEED");
    }
    if (MPDisease.nexusMinInfect != MPDisease2.nexusMinInfect) {
      Debug.LogWarning("DISEASE TEST 5 FAIL");
    } else {
      Debug.Log("DISEASE TEST " + 5 + " SUCCEED");
    }
    if (MPDisease.nexusBonus != MPDisease2.nexusBonus) {
      Debug.LogWarning("DISEASE TEST 6 FAIL");
    } else {
      Debug.Log("DISEASE TEST " + 6 + " SUCCEED");
    }
    if (MPDisease.totalControlledInfected != MPDisease2.totalControlledInfected) {
      Debug.LogWarning("DISEASE TEST 7 FAIL");
    } else {
      Debug.Log("DISEASE TEST " + 7 + " SUCCEED");
    }
    if (MPDisease.diseaseType != MPDisease2.diseaseType) {
      Debug.LogWarning("DISEASE TEST 8 FAIL");
    } else {
      Debug.Log("DISEASE TEST " + 8 + " SUCCEED");
    }

    if (MPDisease.fortDifficultyModifier != MPDisease2.fortDifficultyModifier) {
      Debug.LogWarning("DISEASE TEST 9 FAIL");
    } else {
      Debug.Log("DISEASE TEST " + 9 + " SUCCEED");
    }
    if (MPDisease.isScenario != MPDisease2.isScenario) {
      Debug.LogWarning("DISEASE TEST 10 FAIL");
    } else {
      Debug.Log("DISEASE TEST " + 10 + " SUCCEED");
    }
    if (MPDisease.cheatFlags != MPDisease2.cheatFlags) {
      Debug.LogWarning("DISEASE TEST 11 FAIL");
    } else {
      Debug.Log("DISEASE TEST " + 11 + " SUCCEED");
    }
    if (MPDisease.populationImmunity != MPDisease2.populationImmunity) {
      Debug.LogWarning("DISEASE TEST 12 FAIL");
    } else {
      Debug.Log("DISEASE TEST " + 12 + " SUCCEED");
    }
    if (MPDisease.apeBonusPriorityGlobal != MPDisease2.apeBonusPriorityGlobal) {
      Debug.LogWarning("DISEASE TEST 13 FAIL");
    } else {
      Debug.Log("DISEASE TEST " + 13 + " SUCCEED");
    }
    if (MPDisease.simianNarrativePath != MPDisease2.simianNarrativePath) {
      Debug.LogWarning("DISEASE TEST 14 FAIL");
    } else {
      Debug.Log("DISEASE TEST " + 14 + " SUCCEED");
    }
    if (MPDisease.superCureCountryNumber != MPDisease2.superCureCountryNumber) {
      Debug.LogWarning("DISEASE TEST 15 FAIL");
    } else {
      Debug.Log("DISEASE TEST " + 15 + " SUCCEED");
    }

    // Prints the registered records again for comparison with the BEFORE lines.
    for (int index = 0; index < dataList.Length; index++) {
      Debug.Log ("AFTER " + index + ": " + dataList[index].globalInfectedPercent);
    }
  }

  /// <summary>
  /// The relative and control values are recomputed at the end of GameUpdate from this disease's
  /// attack values and the opponent's defence values.
  /// </summary>
  public float relativeInfection {
    get;
    set;
  }

  public float controlInfection {
    get;
    set;
  }

  public float relativeLethality {
    get;
    set;
  }

  public float controlLethality {
    get;
    set;
  }

  /// <summary>
  /// The NonControl attack values are raised by genes and techs. The mod values start at 1 and the
  /// attack values at 0, so with no upgrades the control values come out at 1.
  /// </summary>
  public float NonControlInfectMod {
    get;
    set;
  }

  public float NonControlInfectAttack {
    get;
    set;
  }

  /// <summary>
  /// The Control defence values are read from the opponent's side when that opponent works out its
  /// own controlInfection and controlLethality.
  /// </summary>
  public float ControlInfectDefence {
    get;
    set;
  }

  public float NonControlLethalMod {
    get;
    set;
  }

  public float NonControlLethalAttack {
    get;
    set;
  }

  public float ControlLethalDefence {
    get;
    set;
  }

  /// <summary>
  /// immuneShockCounterMax is the base delay used when the nuke timer is armed in GameUpdate.
  /// </summary>
  public int unscheduledCounterMax = 14;

  public int immuneShockCounterMax = 14;

  public int benignCounterMax = 35;

  /// <summary>
  /// The record is created first, because every property assignment below writes into it.
  /// </summary>
  public MPDisease() : base () {
    mData = new MPDiseaseData();

    // Defaults set directly on the record, without the property setters, so none of them reach the
    // replay log or World.
    mData.cureRequirementBase = 25000000;
    mData.cureBaseMultiplier = 1;
    mData.geneticDriftMax = 1;
    mData.nexusMinInfect = 8;
    mData.nexusBonusGene = 5;
    mData.globalInfectiousnessTopMultipler = 0.1f;
    mData.globalInfectiousnessBottomValue = 1f;
    mData.globalSeverityTopMultipler = 0.1f;
    mData.globalSeverityBottomValue = 1f;
    mData.globalLethalityTopMultipler = 0.05f;
    mData.globalLethalityBottomValue = 0.4f;
    mData.cureRequirementBaseMultipler = 1.45f;
    mData.infectedPointsPotChange = 5;
    mData.symptomCostIncrease = true;
    mData.abilityCostIncrease = true;
    mData.transmissionCostIncrease = true;
    mData.zdayDead = 0.0000001f;
    mData.zombieConversionMod = 0.69f;
    mData.zombieDecay = 0.003f;
    mData.zombieInfect = 0.001f;
    mData.zombieDecayTechMultiplier = 1;
    mData.globalZombieDecayMultiplier = 1;
    mData.hordeSpeed = 3.5f;
    mData.hordeSize = 7;
    mData.reanimateSize = 0.035f;
    mData.hordeWaterSpeed = 0.25f;
    mData.turnsUntilGameEnd = 100;
    mData.lethalityDelayTurns = -1;
    mData.mutationTrigger = 60;
    // int.MaxValue keeps these day counters effectively unreached until other code lowers them.
    mData.daysUntilMinifortPlaneSpawn = int.MaxValue;
    mData.daysToGameWin = int.MaxValue;
    mData.showExtraPopups = true;
    mData.numCheats = 0;
    mData.cheatFlags = 0;
    mData.countryOrigin = 0;
    mData.apeXSpeciesInfectiousness = 0;
    mData.apeInfectiousness = 0;
    mData.apeRescueAbility = 1;
    mData.apeMaxLabs = 3;
    mData.apeMaxColonies = 2;
    mData.apeDaysSinceLastColonyBubble = 0;
    mData.apeColonyChance = 0;
    mData.labBaseResearch = 25000;
    mData.migrationDistanceLandMod = 1;
    mData.migrationDistanceWaterMod = 1;
    mData.migrationCountryDistanceMax = 0;
    mData.apeHordeSpeed = 2;
    mData.apeStrength = 1;
    mData.droneThreshold = 350;
    mData.noIdeaFlag = 0;
    mData.sporeCounter = 0;
    mData.decayPercentReduction = 0;
    mData.geneCompressionCounter = 0;
    mData.nucleicAcidFlag = 0;
    mData.replicationOverloadFlag = 0;
    mData.interceptorOverloadFlag = 0;
    mData.apeIntelligenceFlag = 0;
    mData.recomputePathsFlag = 0;
    mData.transcendenceFlag = 0;
    NonControlInfectMod = 1;
    NonControlInfectAttack = 0;
    ControlInfectDefence = 0;
    NonControlLethalMod = 1;
    NonControlLethalAttack = 0;
    ControlLethalDefence = 0;

    nexusBubbleDnaModifier = 0;
    nexusYouSmashDnaModifier = 0;
    nexusOpponentSmashDnaModifier = 0;

    // Gene-driven values start neutral here: the multiplier is 1 and the flags are off, because
    // ApplyGene only multiplies the multiplier and only switches the flags on.
    tARandomMutations = false;
    evolveCostMultiplier = 1;
    nexusVisibility = false;

    corpseIncomeMultiplier = 0;
    NexusSmashedFlag = 0;

    accumulatedInfections = 0;

    accumulatedCures = 0;

    accumulatedZombies = 0;

    accumulatedIntelligentApes = 0;

    bubblesPopped = 0;

    nuclearCountryChosen = false;
    nukeArmed = false;
    nukeTimer = 0;
    // -1 makes the first FUNGUS update pick a random spore delay, and 999 matches the cap
    // GameUpdate applies to the turns-since-spore counter.
    fungusSporeTick = -1;
    turnsSinceFungusSporeReleased = 999;

    parasiteCorpseIncomeTurnDNA = 0;
    parasiteSeverityIncBuffer = 0;
    parasiteTotalSeverityFromOther = 0;

    // preload collects techs evolved before the external library holds a pointer for this record
    // (see EvolveTech).
    preload = new List<Technology>();

    cureRequirementReductionMulti = 0;
    cureRequirementReduction = 0;
    globalPublicOrderShield = 0;
    globalResearchAgiMod = 0;
    globalResearchAiAssistMod = 0;
    minResearchAllocation = 0;
    bubbleShowTimeMulti = 1;
    geneticDriftMulti = 0;
    winInfectWorld = false;
    outbreakLocalPriorityMultiplier = 1;
    outbreakGlobalPriorityMultiplier = 1;
    bonusIconDnaMulti = 1;
    bonusIconDnaGain = 0;
    cureCompletePercOn10 = false;
    cureCompletePercOn40 = false;
    cureCompletePercOn70 = false;
    ambition = 0;
  }

  /// <summary>
  /// The record is handed to the external library before anything else is changed on it.
  /// </summary>
  public override void Initialise () {
    MPDiseaseExternal.DiseaseInitialise(mData);
    // Set after DiseaseInitialise, so the record holds 2 for each devolve cost increase once
    // Initialise returns.
    transmissionDevolveCostIncrease = 2;
    symptomDevolveCostIncrease = 2;
    abilityDevolveCostIncrease = 2;

    // Cheat flags only produce an error log here; initialisation carries on.
    if (cheatFlags != 0) {
      Debug.LogError("Attempted to create MP disease with cheat flags: " + cheatFlags + " - not supported");
    }
  }

  /// <summary>
  /// Per-turn order matters. Local bookkeeping comes first, then the external DiseaseUpdate, then
  /// each country's local update, then DiseasePostLocalUpdate, and last the derived values that
  /// depend on the opponent.
  /// </summary>
  public override void GameUpdate () {
    int index;

    // Cleared at the start of every turn so that only mutations made during this update are
    // flagged.
    mData.mutatedThisTurn = false;

    World world = World.instance;
    // The world's ape population is copied into the record before the external update, which only
    // sees mData.
    mData.apeTotalPopulation = world.apeTotalPopulation;

    // Evo auto increment
    if (mData.evoPointsPrevTurn == evoPoints) {
      // Counts consecutive turns in which evoPoints did not change. The DNA bubble check below
      // needs this count to be above zero.
      mData.numTurnsWithoutEvoChange++;
    }
    mData.evoPointsPrevTurn = evoPoints;
    // evoBoost grows by one every third DiseaseTurn, including turn 0, and is reset to 0 when a
    // DNA or nexus bubble is clicked. Each point raises the DNA bubble chance.
    if (world.DiseaseTurn % 3 == 0) {
      mData.evoBoost++;
    }

    // Evo FREE gather - GAIN EVO FROM NOTHING!!
    if (world.DiseaseTurn >= regularIncomeTarget) {
      regularIncomeTarget += ModelUtils.IntRand (7, 14);
      if (world.DiseaseTurn > 0) {
        mData.evoPoints += 1;
      }
    }

    // Empties the buffer that the opponent's tech evolves fill. Each buffered step adds 0 to 2 to
    // globalSeverityMax, and the running total is kept in parasiteTotalSeverityFromOther.
    while (parasiteSeverityIncBuffer > 0)
    {
      int severityInc = ModelUtils.IntRand (0, 2);
      globalSeverityMax += severityInc;
      parasiteTotalSeverityFromOther += severityInc;
      parasiteSeverityIncBuffer--;
    }

    // infectedCountries is still last turn's list at this point, because it is rebuilt after the
    // local updates further down.
    bool cureFlagPrev;

    // show new DNA bubble
    if (infectedCountries.Count > 0 && world.DiseaseTurn > 10 
                                    && mData.numTurnsWithoutEvoChange > 0 
                                    && mData.dnaBubbleShowing == false
                                    ) {
      // Chance check. With 3 bubbles so far, evoBoost 4 and cureCompletePercent 0.5, the limit is
      // 10 - 3 + 4 + 5 = 16, so a roll from IntRand(1, 100) must come in under 16. More bubbles
      // lower the chance; idle turns and cure progress raise it.
      bool show = false;
      if (diseaseType == EDiseaseType.NEURAX) {
        // A NEURAX disease can get a DNA bubble only after more than 25 turns have passed since
        // wormBubbleLastDay.
        if(world.DiseaseTurn - mData.wormBubbleLastDay > 25) {
          show = ModelUtils.IntRand(1, 100) < 10 - mData.numDNABubbles + mData.evoBoost + mData.cureCompletePercent * 10;
        }
      } else {
        show = ModelUtils.IntRand(1, 100) < 10 - mData.numDNABubbles + mData.evoBoost + mData.cureCompletePercent * 10;
      }
      if (show)
      {
        mData.numDNABubbles++;
        mData.numDNABubblesWithoutTouch++;
        mData.dnaBubbleShowing = true;
        // dnaBubbleShowing stays true until the DNA bubble is clicked, so only one DNA bubble
        // shows at a time. It is placed on a random country from the infected list.
        world.AddBonusIcon(new BonusIcon(this, infectedCountries[Random.Range(0, infectedCountries.Count)], BonusIcon.EBonusIconType.DNA));
      }
    }

    //RANDOM MUTATION
    if (diseaseType == EDiseaseType.BIO_WEAPON) {
      // A BIO_WEAPON disease passes a check worth about one in twelve each turn, going by the
      // range. Each pass permanently raises lethality max and both non-control attack values.
      if (ModelUtils.IntRand (0, 11) < 1) {
        globalLethalityMax += 0.7f;
        NonControlInfectAttack += 0.11f;
        NonControlLethalAttack += 0.065f;
      }
    }

    // cureFlag is sampled before the external and local updates so that a false-to-true change
    // during this turn can be detected below.
    cureFlagPrev = cureFlag;
    MPDiseaseExternal.DiseaseUpdate(mData, World.instance.totalPopulation);


    // The opponent is whichever of world diseases 0 and 1 is not this one. It must be an
    // MPDisease, because its fields are read without a null check.
    MPDisease otherMPDisease = (World.instance.GetDisease(0) == this ? World.instance.GetDisease(1) : World.instance.GetDisease(0)) as MPDisease;

    // Compares this disease's priorities with the opponent's. For example 40 + 5 for this disease
    // and 10 + 0 for the opponent gives 35. That falls in the band above 20, so researchFocusMod
    // is 0.45. A value of exactly 50 also gives 0.45, because each band needs a strict "greater
    // than".
    researchFocusPriority = globalPriority + globalDeadPriority - (otherMPDisease.globalPriority + otherMPDisease.globalDeadPriority);
    if (researchFocusPriority > 50)
      researchFocusMod = 0.99f;
    else if (researchFocusPriority > 20)
      researchFocusMod = 0.45f;
    else if (researchFocusPriority > 10)
      researchFocusMod = 0.20f;
    else if (researchFocusPriority > -10)
      researchFocusMod = 0.00f;
    else if (researchFocusPriority > -20)
      researchFocusMod = -0.20f;
    else if (researchFocusPriority > -50)
      researchFocusMod = -0.45f;
    else
      researchFocusMod = -0.99f;

    // A new list is built each turn, containing only countries whose local disease still has
    // infected after its own GameUpdate. The bubble and nuke code rely on it.
    infectedCountries = new List<Country> ();
    Country country;
    for (index = 0; index < world.countries.Count; index++) {
      country = world.countries[index];
      LocalDisease ld = GetLocalDisease(country);
      ld.GameUpdate();
      if (ld.allInfected > 0) {
        infectedCountries.Add(country);
      }
    }

    // Country counts are written to the record before the post-local external update reads it.
    mData.infectedCountryCount = infectedCountries.Count;
    mData.uninfectedCountryCount = World.instance.countries.Count - mData.infectedCountryCount;

    // Sums controlledInfected over every local disease in every country, the opponent's included,
    // and passes the total to DiseasePostLocalUpdate.
    long infectedControlledCount = 0;
    for (index = 0; index < World.instance.countries.Count; index++) {
      country = World.instance.countries[index];
      for (int i = 0; i < country.localDiseases.Count; i++) {
        infectedControlledCount += country.localDiseases[i].controlledInfected;
      }
    }

    // Fungus spores. A countdown of 15 to 35 turns ends in a jump of 50 to 2000 infected into a
    // random country that this disease has not reached.
    if (diseaseType == EDiseaseType.FUNGUS) {
      // Counts turns since the last spore and is capped at 999, the value the constructor starts
      // it at.
      turnsSinceFungusSporeReleased = Mathf.Min(turnsSinceFungusSporeReleased + 1, 999);

      // A negative tick means no countdown is running. A new one is picked and, in the same
      // update, decremented by the else branch below if the disease is widespread enough.
      if (fungusSporeTick < 0) {
        fungusSporeTick = ModelUtils.IntRand(15, 35);
      }

      // Zero is checked before decrementing, so the release happens on the update after the tick
      // reaches 0.
      if (fungusSporeTick == 0) {
        List<Country> countriesWithNoInfection = new List<Country>();
        for (var i = 0; i < world.countries.Count; i++) {
          if (world.countries[i].GetLocalDisease(this).allInfected <= 0) {
            countriesWithNoInfection.Add(world.countries[i]);
          }
        }

        if (countriesWithNoInfection.Count > 0) {
          // Both the country and the number of infected come from ModelUtils.IntRand, which keeps
          // them on the game's random stream. The country is cast to MPCountry for
          // TransferInfected.
          MPCountry country2 = countriesWithNoInfection[ModelUtils.IntRand(0, countriesWithNoInfection.Count - 1)] as MPCountry;

          // The spread wave is only visual. It is drawn at a random point inside the target
          // country, tagged with this disease's id.
          country2.TransferInfected(ModelUtils.IntRand(50, 2000), this);
          var countryView = CInterfaceManager.instance.GetCountryView(country2.id);
          countryView.AddSpreadWave(countryView.GetRandomPositionInsideCountry(), id);

          fungusSporeTick = ModelUtils.IntRand(15, 35);
          turnsSinceFungusSporeReleased = 0;
        }
        else
        {
          // With every country already infected, 9999 effectively stops further releases.
          fungusSporeTick = 9999;
        }
      }
      else {
        // The countdown only runs while more than 0.00005 of the world is infected, so a nearly
        // dead fungus does not drop spores.
        if (globalInfectedPercent > 0.00005f) {
          fungusSporeTick--;
        }
      }
    }

    // Runs after every local disease has updated, so the external code sees this turn's country
    // results and the controlled total.
    MPDiseaseExternal.DiseasePostLocalUpdate(mData, World.instance.totalPopulation, infectedControlledCount);

    // When this disease's cure completes during the turn, the opponent gets 10 evo points through
    // its evoPoints setter.
    if (cureFlagPrev == false && cureFlag) {
      if (this == World.instance.GetDisease(0)) {
        World.instance.diseases[1].evoPoints += 10;
      } else {
        World.instance.diseases[0].evoPoints += 10;
      }
    }

    // A negative per-turn change counts as 0 in the running mean. For example, a mean of 100 over
    // 3 turns plus 200 with turnNumber 4 gives (300 + 200) / 4 = 125. turnNumber is taken as the
    // count of turns including this one.
    long tempInfectedThisTurn = mData.infectedThisTurn;
    if (tempInfectedThisTurn < 0) {
      tempInfectedThisTurn = 0;
    }
    mData.averageInfected = ((mData.averageInfected * (mData.turnNumber - 1)) + tempInfectedThisTurn) / mData.turnNumber;

    long tempDeadThisTurn = mData.deadThisTurn;
    if (tempDeadThisTurn < 0) {
      tempDeadThisTurn = 0;
    }
    mData.averageDead = ((mData.averageDead * (mData.turnNumber - 1)) + tempDeadThisTurn) / mData.turnNumber;

    // Attack counts double only when it beats the opponent's defence. With mod 1, attack 0.3 and
    // defence 0.1 the result is 1 + 2 * 0.3 - 0.1 = 1.5. With attack 0.1 and defence 0.3 it is 1 +
    // 0.1 - 0.3 = 0.8. Results are clamped to between 0.01 and 10.
    relativeInfection = NonControlInfectAttack - otherMPDisease.ControlInfectDefence;
    controlInfection =  Mathf.Clamp(NonControlInfectMod
    														+ ((relativeInfection > 0 ? 2 : 1) 
    																* NonControlInfectAttack
    																- otherMPDisease.ControlInfectDefence),
    																0.01f,10);
    // Same formula as controlInfection, using the lethality attack and defence pair.
    relativeLethality = NonControlLethalAttack - otherMPDisease.ControlLethalDefence;
    controlLethality = Mathf.Clamp(NonControlLethalMod
    														+ ((relativeLethality > 0 ? 2 : 1)
    																* NonControlLethalAttack
    																- otherMPDisease.ControlLethalDefence),
  																 0.01f,10);

    // collect stats for score

    if(this == CNetworkManager.network.LocalPlayerInfo.disease) {
      // Score statistics are only kept for the local player's disease. A negative infectedThisTurn
      // counts as cures only once cureFlag is set.
      if (infectedThisTurn >= 0) {
        accumulatedInfections += (float)infectedThisTurn;
      }
      else if (cureFlag) {
        accumulatedCures += (float)-infectedThisTurn;
      }

      if (zombiesThisTurn > 0 && diseaseType == EDiseaseType.NECROA) {
        accumulatedZombies += (float)zombiesThisTurn;
      }

      if (infectedApesThisTurn > 0 && diseaseType == EDiseaseType.SIMIAN_FLU) {
        accumulatedIntelligentApes += (float)infectedApesThisTurn;
      }
    }

    // handle nuke result
    if (nukeTimer < 0)
      nukeTimer = immuneShockCounterMax + CUtils.IntRand(5, 10);
    else if (nukeTimer > 0) {
      // A negative nukeTimer arms a countdown of immuneShockCounterMax plus 5 to 10 turns. Once it
      // reaches 0 neither branch runs, so the nuke check below happens at most once per arming.
      nukeTimer--;

      if (nukeTimer == 0 && nukeArmed) {
        nuclearCountry = null;
        // Takes the first nuclear country in the current infected list. If none qualifies,
        // nuclearCountry stays null and no icon is added.
        for (int i = 0; i < infectedCountries.Count; i++) {
          if (infectedCountries[i].isNuclear) {
            nuclearCountry = infectedCountries[i];
            break;
          }
        }
        if (nuclearCountry != null) {
          var icon = new BonusIcon(this, nuclearCountry, BonusIcon.EBonusIconType.NUKE);
          // The nuke icon does not hide itself, so it waits for a click. The NUKE click handler
          // later reads nuclearCountry.
          icon.disableAutoHide = true;
          World.instance.AddBonusIcon(icon);
        }
      }
    }

    if (diseaseType == EDiseaseType.PARASITE) {
      // A parasite earns 45% of the opponent's corpse DNA for this turn. For example 0.9 carried
      // over plus 0.45 makes 1.35, which pays 1 evo point and keeps 0.35. A total of exactly 1.0
      // waits until it goes past 1.
      parasiteCorpseIncomeTurnDNA = otherMPDisease.corpseIncomeTurnDNA * 0.45f;
      parasiteCorpseIncomeTurnDNAAcc += parasiteCorpseIncomeTurnDNA;

      if (parasiteCorpseIncomeTurnDNAAcc > 1) {
        evoPoints = evoPoints + (int)parasiteCorpseIncomeTurnDNAAcc;
        parasiteCorpseIncomeTurnDNAAcc = parasiteCorpseIncomeTurnDNAAcc - (int)parasiteCorpseIncomeTurnDNAAcc;
      }
    }
  }

  /// <summary>
  /// Each reward is worked out only when no replay is active and this machine is either in an AI
  /// game or the server. SendEvoPoints is called with the pre-award evoPoints before the local add.
  /// Counter resets such as evoBoost run on every machine, replays included.
  /// </summary>
  public override void OnBonusIconClicked (BonusIcon b) {
    UnityEngine.Debug.Log("[" + World.instance.DiseaseTurn + "][" + World.instance.eventTurn + "] - [seed:" + UnityEngine.Random.seed + "], b.d:" + b.disease.name + ", b.t:" + b.type);
    // The current game is assumed to be a MultiplayerGame; mpGame is used without a null check.
    var mpGame = CGameManager.game as MultiplayerGame;
    if (!mpGame.IsReplayActive) {
      mpGame.ReplayData.AddEvent (ReplayData.ReplayEventType.LOG_MESSAGE, World.instance.DiseaseTurn, World.instance.eventTurn, null, World.instance.DiseaseTurn + "/" + World.instance.eventTurn + ": MpDisease[" + this.name + "].OnBonusIconClicked[" + b.type + ", id:" + b.id + "] - pre evo:" + evoPoints);
    }

    switch (b.type) {
      case BonusIcon.EBonusIconType.CURE:
        // Cure bubble: with blueBubbleBonusDNA, clicking it gives 2 to 5 evo points, and the
        // BottleSmasher achievement is added either way.
        numCureBubblesWithoutTouch = 0;
        if (!mpGame.IsReplayActive) {
          if (mpGame.IsAIGame || CNetworkManager.network.IsServer) {
            if (blueBubbleBonusDNA) {
              int bonusEvos = ModelUtils.IntRand (2, 5);
              UnityEngine.Debug.Log (World.instance.DiseaseTurn + "/" + World.instance.eventTurn + ": MpDisease[" + this.name + "].OnBonusIconClicked[" + b.type + ", id:" + b.id + "] - bonus evo: " + bonusEvos);
              mpGame.SendEvoPoints (this, evoPoints, bonusEvos, true);
              evoPoints += bonusEvos;
            }

            World.instance.AddAchievement (EAchievement.A_BottleSmasher);
          }
        }
        break;
      case BonusIcon.EBonusIconType.INFECT:
        if (!mpGame.IsReplayActive) {
          if (mpGame.IsAIGame || CNetworkManager.network.IsServer) {
            // Infect bubble. The reward is Round(r * ln(globalSeverity) + 1) with r from 0.4 to 1.
            // With severity 20 and r = 0.6 that is Round(1.80 + 1) = 3. Severity of 0 or less
            // drops the log term, and the Max with 1 keeps the result at 1 or more.
            float countryInfection = 1;

            float evoPointsToAdd = Mathf.Round(ModelUtils.FloatRand(0.4f, 1) * ((globalSeverity > 0 ? Mathf.Log(globalSeverity) : 0) * countryInfection) + countryInfection);
            float durationMultiplier = Mathf.Max(countryInfection, evoPointsToAdd);

            // redBubbleMult, floored, is the chance out of the IntRand range of adding a point
            // when positive or taking one away when negative. For example 2 passes when IntRand(0,
            // 12) returns less than 2.
            if (redBubbleMult > 0 && ModelUtils.IntRand(0, 12) < Mathf.Floor(redBubbleMult)) {
              durationMultiplier += 1;
            } else if (redBubbleMult < 0 && ModelUtils.IntRand(0, 11) < -Mathf.Floor(redBubbleMult)) {
              durationMultiplier -= 1;
            }
            UnityEngine.Debug.Log("---evoPointsToAdd:" + durationMultiplier);


            // The final amount is at least 1 point even after a red-bubble penalty.
            int openPointsToAdd = (int)Mathf.Max(durationMultiplier, 1);
            mpGame.SendEvoPoints(this, evoPoints, openPointsToAdd, false);
            evoPoints += openPointsToAdd;
          }
        }
        numInfectBubblesWithoutTouch = 0;
        break;
      case BonusIcon.EBonusIconType.DNA:
        // Clearing dnaBubbleShowing lets GameUpdate spawn the next DNA bubble.
        dnaBubbleShowing = false;
        if (!mpGame.IsReplayActive) {
          if (mpGame.IsAIGame || CNetworkManager.network.IsServer) {
            // A DNA bubble gives 1 to 3 points, moved up or down by one according to
            // orangeBubbleMult, but never below 1. The amount is also added to dnaPointsGained.
            int openEvoPoints = ModelUtils.IntRand(1, 3);
            if (orangeBubbleMult > 0 && ModelUtils.IntRand(0, 7) < orangeBubbleMult) {
              openEvoPoints += 1;
            } else if (orangeBubbleMult < 0 && ModelUtils.IntRand(0, 7) < orangeBubbleMult * -1) {
              openEvoPoints -= 1;
            }
            openEvoPoints = Mathf.Max(openEvoPoints, 1);
            mpGame.SendEvoPoints(this, evoPoints, openEvoPoints, true);
            CGameManager.game.ReplayData.AddEvent(ReplayData.ReplayEventType.LOG_MESSAGE, World.instance.DiseaseTurn, World.instance.eventTurn, null, "----evoPoints:" + evoPoints + ", points:" + openEvoPoints);
            evoPoints += openEvoPoints;
            dnaPointsGained += openEvoPoints;
          }
        }
        // Resets the bubble-chance boost and the count of untouched DNA bubbles, so the chance
        // starts building again from the base.
        evoBoost = 0;
        numDNABubblesWithoutTouch = 0;
        break;
      case BonusIcon.EBonusIconType.NEXUS_FOUND:
        if (!mpGame.IsReplayActive) {
          if (mpGame.IsAIGame || CNetworkManager.network.IsServer) {
            MPDisease otherDisease = (World.instance.GetDisease(0) == this ? World.instance.GetDisease(1) : World.instance.GetDisease(0)) as MPDisease;
            // Nexus smash: 15 plus this disease's modifier, the opponent's modifier and the time
            // bonus. For example 15 + 2 - 5 + (int)(0.05 * 100) = 17. A negative total is raised
            // to 0.
            int dnaDistance = 15 + nexusYouSmashDnaModifier + otherDisease.nexusOpponentSmashDnaModifier + (int)((nexusBonusTimeModifier) * World.instance.DiseaseTurn);
            if (dnaDistance < 0) {
              dnaDistance = 0;
            }
            CGameManager.game.ReplayData.AddEvent(ReplayData.ReplayEventType.LOG_MESSAGE, World.instance.DiseaseTurn, World.instance.eventTurn, null, "----evoPoints:" + evoPoints + ", points:" + dnaDistance);
            mpGame.SendEvoPoints(this, evoPoints, dnaDistance, false);
            evoPoints += dnaDistance;
          }
        }
        evoBoost = 0;
        numDNABubblesWithoutTouch = 0;
        // Smashing another disease's nexus marks that owner's NexusSmashedFlag and tells the
        // interface which country it was. This runs on every machine, not only the one that gives
        // the reward.
        if (b.country.diseaseNexus != null && b.country.diseaseNexus != this) {
          ((MPDisease)b.country.diseaseNexus).NexusSmashedFlag = 1f;
          CInterfaceManager.instance.SetNexusFound(b.country as MPCountry);
        }
        break;
      case BonusIcon.EBonusIconType.NEXUS_DNA:
        if (!mpGame.IsReplayActive) {
          if (mpGame.IsAIGame || CNetworkManager.network.IsServer) {
            // A nexus DNA bubble gives 2 points plus nexusBubbleDnaModifier.
            int dna = 2;
            dna += nexusBubbleDnaModifier;
            CGameManager.game.ReplayData.AddEvent(ReplayData.ReplayEventType.LOG_MESSAGE, World.instance.DiseaseTurn, World.instance.eventTurn, null, "----evoPoints:" + evoPoints + ", points:" + dna);
            mpGame.SendEvoPoints(this, evoPoints, dna, false);
            evoPoints += dna;
          }
        }
        evoBoost = 0;
        numDNABubblesWithoutTouch = 0;
        break;
      case BonusIcon.EBonusIconType.NUKE:
        // Only the player who owns the nuke icon gets the strike interface. It uses nuclearCountry
        // as chosen in GameUpdate.
        if (!mpGame.IsReplayActive && b.disease == CNetworkManager.network.LocalPlayerInfo.disease) {
          CountryView target = null;

          // target is always null at this point, so the country view of nuclearCountry is the one
          // used.
          target = target ?? CInterfaceManager.instance.GetCountryView(nuclearCountry.id);

          // The strike line starts where the bubble appeared, and the HUD switches into
          // nuke-strike mode for the player to finish.
          CInterfaceManager.instance.splineStartPosition = b.spawnPosition;
          CInterfaceManager.instance.mpTargetBubbleStart = target;
          CHUDScreen.instance.HudInterfaceMode = EHudMode.NukeStrike;
        }
        break;
      default:
        UnityEngine.Debug.Log("MpDisease[" + this.name + "] - BONUS ICON CLICKED BUT NO IDEA WHAT TO DO: " + b.type);
        break;
    }
  }

  /// <summary>
  /// Links the new local disease to this disease and its country. It is registered in three places:
  /// the country's list, this disease's list, and the countryData map keyed by country.
  /// </summary>
  public override LocalDisease CreateLocalDisease(Country c) {
    // Uses the NewLocalDisease hook so subclasses supply their own local-disease type.
    LocalDisease ld = NewLocalDisease();
    ld.disease = this;
    ld.country = c;
    ld.countryNumber = c.countryNumber;
    ld.diseaseID = this.id;
    c.AddLocalDisease(ld);
    localDiseases.Add(ld);
    countryData[c] = ld;

    return ld;
  }

  /// <summary>The local disease of this kind of game (a co-op disease makes a CoopLocalDisease).</summary>
  protected virtual MPLocalDisease NewLocalDisease() {
    return new MPLocalDisease();
  }

  /// <summary>
  /// The base score is severity times (twice the unspent plus the spent evo points). For example 10
  /// * (20 * 2 + 30) = 700.
  /// </summary>
  public override long GetScore (bool won, bool scenario) {
    double s = mData.globalSeverity * (evoPoints * 2 + mData.evoPointsSpent);

    // Difficulty weight: 1 maps to 4, 2 to 8 and 3 to 12. Any other value, 0 included, uses 1.
    double difficultyScore = 1;
    if (mData.difficulty == 2) {
      difficultyScore = 8;
    } else if (mData.difficulty == 1) {
      difficultyScore = 4;
    } else if (mData.difficulty == 3) {
      difficultyScore = 12;
    }

    // Cure progress as a percentage from 0 to 100; it stays 0 when cureRequirements is 0 or less,
    // which avoids a division.
    double xx = 0;
    if (mData.cureRequirements > 0) {
      xx = mData.globalCureResearch / mData.cureRequirements;
    }
    double cureResearch = ModelUtils.Clamp (xx * 100, 0, 100);

    // Turn factor: the floor of ModelUtils.Log(turnNumber). If it comes out as 4, with 50% cure
    // and difficulty 2, the score is 700 * 8 / (50 / 2 * 4) = 56, plus globalDeadPercent * 100.
    int xx2 = ModelUtils.FloorToInt (ModelUtils.Log ((double)mData.turnNumber));
    long score = (long)(ModelUtils.Max(0, s * difficultyScore/ (ModelUtils.Max(cureResearch, 1) / 2 * xx2)) + mData.globalDeadPercent * 100);

    // A loss compresses the score to ten times its log; a win multiplies it by 10.
    if (!won) {
      score = (long)ModelUtils.Max(0, ModelUtils.Log((double)score) * 10);
    } else {
      score *= 10;
    }

    // Scenario scores replace the value worked out above. For example, a win at turn 200 with 40%
    // cure and multiplier 1 gives 10000000 / 100 * ((1 - 0.4) / 3 + 1) = 120000. A lost scenario
    // scores 0.
    if (scenario) {
      if (won) {
        score = (long)ModelUtils.Max (0, (10000000 / (mData.turnNumber / 2.0f) * ((1 - xx) / 3.0f + 1) * World.instance.scenarioScoreMultiplier));
      } else {
        score = 0;
      }
    }

    return score;
  }

  /// <summary>
  /// Picks the extra cost for the tech's grid; other grid types add nothing.
  /// </summary>
  public override int GetEvolveCost (Technology tech) {
    int cost = 0;
    if (tech.gridType == Technology.ETechType.transmission) {
      cost = transmissionExtraCost;
    } else if (tech.gridType == Technology.ETechType.symptom) {
      cost = symptomExtraCost;
    } else if (tech.gridType == Technology.ETechType.ability) {
      cost = abilityExtraCost;
    }

    // The base cost is negated before the extra is added: cost 10 with extra 2 gives -8. That
    // value goes through the external genetic-drift cost.
    int tempCost = -tech.cost + cost;

    // With no data record the cost is 0, and the external call is skipped.
    if (mData == null)
      return 0;

    return MPDiseaseExternal.GetGeneticDriftCost (mData, tempCost);
  }

  /// <summary>
  /// Starts from the per-grid devolve cost. When the tech has a positive multiplier, the cost is
  /// made non-negative and then scaled and floored, so -4 with a multiplier of 1.5 becomes 6.
  /// </summary>
  public override int GetDeEvolveCost (Technology tech) {
    int cost = 0;
    if (tech.gridType == Technology.ETechType.transmission) {
      cost = transmissionDevolveCost;
    } else if (tech.gridType == Technology.ETechType.symptom) {
      cost = symptomDevolveCost;
    } else if (tech.gridType == Technology.ETechType.ability) {
      cost = abilityDevolveCost;
    }

    if (tech.devolveCostMultipler > 0) {
      if (cost < 0) {
        cost = -cost;
      }

      cost = (int) (Mathf.FloorToInt (cost * tech.devolveCostMultipler));
    }

    // Lower bound against the evolve cost: if GetEvolveCost returns -8, the result is at least 8,
    // so 6 is raised to 8.
    int evolveCost = GetEvolveCost (tech);
    if (cost < -evolveCost) {
      cost = -evolveCost;
    }

    return cost;
  }

  /// <summary>
  /// Both checks just forward to the external library and log the answer.
  /// </summary>
  public override bool CheckEvo () {
    bool checkEvo = MPDiseaseExternal.CheckEvo (mData);
    Debug.Log("INFO: Check Evo: " + checkEvo);
    return checkEvo;
  }

  public override bool CheckTurn () {
    bool checkTurn = MPDiseaseExternal.CheckTurn(mData);
    Debug.Log("INFO: Check Turn: " + checkTurn);
    return checkTurn;
  }

  /// <summary>
  /// The nexus property records the country number in the record. The country is also given this
  /// disease as its nexus owner, which the NEXUS_FOUND click handler reads.
  /// </summary>
  public override void SetNexus (Country c) {
    nexus = c;
    c.diseaseNexus = this;

    // Climate is either-or: hot, else cold, else a flat +2 to infectiousness max. The urban,
    // rural, wealth and humidity checks below are separate, so a country flagged both ways gets
    // both changes.
    if (c.hot) {
      hot += 0.5f;
      cold -= 0.5f;
    } else if (c.cold) {
      hot -= 0.3f;
      cold += 0.5f;
    } else {
      globalInfectiousnessMax +=  2.0f;
    }
    
    if (c.urban) {
      urban += 0.8f;
      rural -= 0.5f;
    }   
    if (c.rural) {
      urban -= 0.8f;
      rural += 0.8f;
    }

    if (c.wealthy) {
      wealthy += 0.2f;
      poverty -= 0.1f;
    }
    if (c.poverty) {
      poverty += 0.25f;
      wealthy -= 0.08f;
    }

    if (c.humid) {
      humid += 0.1f;
      arid -= 0.1f;
    }
    if (c.arid) {
      arid += 0.1f;
      humid -= 0.08f;
    }

    // The starting country's evo bonus goes through the evoPoints setter, so it is logged to the
    // replay.
    evoPoints += c.startCountryEvoBonus;
  }

  /// <summary>
  /// Additive gene values are summed. Flags can only be switched on here. evolveCostMultiplier is
  /// multiplied, so two genes of 0.9 give 0.81. The base class then applies the rest.
  /// </summary>
  public override void ApplyGene (Gene gene) {
    nexusYouSmashDnaModifier += gene.nexusYouSmashDnaModifier;
    nexusOpponentSmashDnaModifier += gene.nexusOpponentSmashDnaModifier;
    nexusBubbleDnaModifier += gene.nexusBubbleDnaModifier;

    nexusBonusTimeModifier += gene.nexusBonusTimeModifier;

    if (gene.tARandomMutations) {
      tARandomMutations = true;
    }

    evolveCostMultiplier *= gene.evolveCostMultiplier;

    if (gene.nexusVisibility) {
      nexusVisibility = true;
    }

    NonControlLethalAttack += gene.bonusNonControlLethalAttack;
    NonControlInfectAttack += gene.bonusNonControlInfectAttack;

    base.ApplyGene (gene);
  }

  /// <summary>
  /// If the external library has no pointer for this record yet, the tech is queued in preload
  /// rather than applied.
  /// </summary>
  public override void EvolveTech (Technology tech, bool free) {
    if (MPDiseaseExternal.GetPointer(mData, false) == System.IntPtr.Zero) {
      preload.Add(tech);
      return;
    }

    ApplyEvolveTech (tech, free);
  }

  /// <summary>
  /// The base evolve runs first, then this disease's combat modifiers and the opponent's maximums,
  /// multipliers and flags are changed, and the history entry is written last.
  /// </summary>
  public override void ApplyEvolveTech (Technology tech, bool free, bool skipDevolveIDs = false) {
    // FIRST: actually evolve it
    base.ApplyEvolveTech (tech, free, skipDevolveIDs);

    // The opponent is found through the diseases list here, and is again assumed to be an
    // MPDisease.
    MPDisease otherDisease = (World.instance.diseases[0] == this ? World.instance.diseases[1] : World.instance.diseases[0]) as MPDisease;

    NonControlInfectAttack += tech.changeToNonControlInfectAttack;
    NonControlLethalAttack += tech.changeToNonControlLethalAttack;
    ControlInfectDefence += tech.changeToControlInfectDefence;
    ControlLethalDefence += tech.changeToControlLethalDefence;
    corpseIncomeMultiplier += tech.changeToCorpseIncomeMultiplier;
    // These tech values act on the opponent's record: its infectiousness, severity and lethality
    // maximums, cure base multiplier and research inefficiency.
    otherDisease.globalInfectiousnessMax += tech.changeToOtherInfectiousness;
    otherDisease.globalSeverityMax += tech.changeToOtherSeverity;
    otherDisease.globalLethalityMax += tech.changeToOtherLethality;
    otherDisease.cureBaseMultiplier += tech.changeToOtherCureBaseMultiplier;
    otherDisease.researchInefficiencyMultiplier += tech.changeToOtherResearchInefficiencyMultiplier;
    // Every tech this disease evolves adds one pending severity step to a PARASITE opponent. The
    // parasite's next GameUpdate resolves the step.
    if (otherDisease.diseaseType == EDiseaseType.PARASITE) {
      otherDisease.parasiteSeverityIncBuffer++;
    }
    // The sign of the tech value turns spontaneous infection on or off; a value of 0 leaves the
    // flag unchanged.
    if (tech.changeToAllowSpontaneousInfectionFlag > 0.0f) {
      spontaneousInfectionFlag = 1;
    }
    if (tech.changeToAllowSpontaneousInfectionFlag < 0.0f) {
      spontaneousInfectionFlag = 0;
    }
    // The opponent's DominationFlag and NexusSmashedFlag take this tech's values.
    otherDisease.DominationFlag += tech.changeToDominationFlag;
    otherDisease.NexusSmashedFlag += tech.changeToNexusSmashedFlag;

    // FINALLY: add to history (after abilities)
    ((MPWorld)World.instance).allHistory.Add(new TechHistory(tech.id, true, this.turnNumber, ((MPWorld)World.instance).allHistory.Count, this));
  }

  /// <summary>
  /// De-evolving goes straight to ApplyDeEvolveTech; unlike EvolveTech it does not check the
  /// external pointer.
  /// </summary>
  public override void DeEvolveTech (Technology tech, bool free = false)
  {
    ApplyDeEvolveTech (tech, free);
  }

  /// <summary>
  /// Subtracts the same per-tech deltas as ApplyEvolveTech for the fields listed here, with the
  /// spontaneous-infection flag flipped the other way, and records the de-evolve in history.
  /// </summary>
  public override void ApplyDeEvolveTech (Technology tech, bool free = false) {
    // FIRST: actually de-evolve it
    base.ApplyDeEvolveTech (tech, free);

    MPDisease otherDisease = (World.instance.diseases[0] == this ? World.instance.diseases[1] : World.instance.diseases[0]) as MPDisease;

    NonControlInfectAttack -= tech.changeToNonControlInfectAttack;
    NonControlLethalAttack -= tech.changeToNonControlLethalAttack;
    ControlInfectDefence -= tech.changeToControlInfectDefence;
    ControlLethalDefence -= tech.changeToControlLethalDefence;
    corpseIncomeMultiplier -= tech.changeToCorpseIncomeMultiplier;
    otherDisease.globalInfectiousnessMax -= tech.changeToOtherInfectiousness;
    otherDisease.globalSeverityMax -= tech.changeToOtherSeverity;
    otherDisease.globalLethalityMax -= tech.changeToOtherLethality;
    otherDisease.cureBaseMultiplier -= tech.changeToOtherCureBaseMultiplier;
    otherDisease.researchInefficiencyMultiplier -= tech.changeToOtherResearchInefficiencyMultiplier;
    if (tech.changeToAllowSpontaneousInfectionFlag > 0.0f) {
      spontaneousInfectionFlag = 0;
    }
    if (tech.changeToAllowSpontaneousInfectionFlag < 0.0f) {
      spontaneousInfectionFlag = 1;
    }
    otherDisease.DominationFlag -= tech.changeToDominationFlag;

    // FINALLY: add to history (after abilities)
    ((MPWorld)World.instance).allHistory.Add(new TechHistory(tech.id, false, this.turnNumber, ((MPWorld)World.instance).allHistory.Count, this));
  }

  /// <summary>
  /// The ability use is appended to the shared history, with its index set to the current history
  /// length, before the base class records it.
  /// </summary>
  public override void RecordActiveAbilityUse (EAbilityType type) {
    ((MPWorld)World.instance).allHistory.Add(new AbilityHistory(type, this.turnNumber, ((MPWorld)World.instance).allHistory.Count, this));

    base.RecordActiveAbilityUse(type);
  }

  /// <summary>
  /// benign_mimic costs more only while this disease leads in research focus. The extra is the
  /// ceiling of researchFocusMod * 4: 0.2 adds 1, 0.45 adds 2 and 0.99 adds 4.
  /// </summary>
  public override float GetActiveAbilityCost(ActiveAbility ability, EAbilityType abilityType) {
    float cost = base.GetActiveAbilityCost(ability, abilityType);

    if (abilityType == EAbilityType.benign_mimic) {
      if (researchFocusMod > 0) {
        cost += Mathf.CeilToInt(researchFocusMod * 4);
      }
    }

    return cost;
  }
}
