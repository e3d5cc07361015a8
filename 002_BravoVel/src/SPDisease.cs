/*
 * Holds a single-player disease's state in one SPDiseaseData record and exposes it through
 * overrides of the Disease base properties, each of which reads or writes the same-named field of
 * diseaseData. A static self-check, TestLibrary, builds two records with identical starting values
 * and applies a fixed set of edits by hand to the second. It then passes the first record to
 * SPDiseaseExternal.DiseaseTest and compares thirty-one fields one at a time. Each comparison logs
 * a numbered success or a warning, so a test passes only when the external call has left the first
 * record equal to the hand-edited second one. The check writes only to the Unity log and returns
 * nothing.
 */
using UnityEngine;

public partial class SPDisease : Disease, BravoVel.ITutorial
{
    /// <summary>
    /// Runs as a standalone check with no instance and no return value, so a caller learns the
    /// outcome only from the console. Every test runs whether or not an earlier one failed, so one
    /// run reports each field's result independently.
    /// </summary>
    public static void TestLibrary()
    {
        // Both records must start from the same values. Any later difference then comes only from
        // the hand edits to data2 or from the external call on data1.
        SPDiseaseData data1 = new SPDiseaseData();
        SPDiseaseData data2 = new SPDiseaseData();
        
        // Each chained assignment is evaluated right to left. data1 receives the value first, and
        // data2 receives the result of that assignment, so both hold the same converted value,
        // such as 23 here.
        data2.superCureCountryNumber = data1.superCureCountryNumber = 23;
        data2.totalInfected = data1.totalInfected = 10;
        data2.totalFlaskEmpty = data1.totalFlaskEmpty = 3;
        data2.infectedCountryCount = data1.infectedCountryCount = 2;
        data2.zombiesThisTurn = data1.zombiesThisTurn = 17;
        // Float fields are later compared with exact equality and no tolerance. The external call
        // therefore has to produce the same single-precision result as the hand edit, for example
        // whatever float 5.5f + 0.34f yields for hordeWaterSpeed.
        data2.hordeWaterSpeed = data1.hordeWaterSpeed = 5.5f;
        data2.nexusMinInfect = data1.nexusMinInfect = 7.3f;
        data2.nexusBonus = data1.nexusBonus = 0;
        data2.totalControlledInfected = data1.totalControlledInfected = 18;
        data2.diseaseType = data1.diseaseType = Disease.EDiseaseType.NECROA;
        data2.numCheats = data1.numCheats = 3;
        // cheatFlags is a bitwise OR of three flags from GetCheatFlag, so it holds a mask of
        // several cheats rather than a single value.
        data2.cheatFlags = data1.cheatFlags = Disease.GetCheatFlag(Disease.ECheatType.IMMUNE) | Disease.GetCheatFlag(Disease.ECheatType.LUCKY_DIP) | Disease.GetCheatFlag(Disease.ECheatType.SHUFFLE);
        data2.apeBonusPriorityGlobal = data1.apeBonusPriorityGlobal = 14;
        data2.populationImmunity = data1.populationImmunity = 0.1f;
        data2.simianNarrativePath = data1.simianNarrativePath = 3;
        data2.recomputePathsFlag = data1.recomputePathsFlag = 0;
        data2.vampireConversionPotTrigger = data1.vampireConversionPotTrigger = 2356;
        data2.vampHealSacrificeMod = data1.vampHealSacrificeMod = 3.4f;
        data2.templarDestroyed = data1.templarDestroyed = 43;
        data2.brexitExecute = data1.brexitExecute = 54;
        data2.deadBodyTransmission = data1.deadBodyTransmission = 8;
        data2.fakeNewsInformDropPercent = data1.fakeNewsInformDropPercent = 1.9f;
        data2.preSimulate = data1.preSimulate = 12;
        // default gives the enum's zero value. data2 later replaces it with
        // VACCINE_KNOWLEDGE_FULL, so test 23 expects the call to advance the stage to that value.
        data2.vaccineStage = data1.vaccineStage = default(Disease.EVaccineProgressStage);
        data2.globalInfectModMAX = data1.globalInfectModMAX = 0.1f;
        data2.startingAuthority = data1.startingAuthority = 0.13f;
        data2.nationalPopUpper = data1.nationalPopUpper = 4;
        data2.totalInfectedIntel = data1.totalInfectedIntel = 1045;
        data2.genericFlags = data1.genericFlags = Disease.EGenericDiseaseFlag.CheatTheAvengers;

        // 7124543962 is above the 32-bit int maximum of 2147483647, so totalPopulation cannot be
        // an int. Test 29 then expects 7124543962 + 29 = 7124543991.
        data2.totalPopulation = data1.totalPopulation = 7124543962;
        data2.drillZeroCountryNumber = data1.drillZeroCountryNumber = 44;

        // This simulates object chaos
        data2.totalInfected += 57000;
        // From here on, data2 holds the values data1 should have after the call. For example,
        // totalInfected becomes 10 + 57000 = 57010 and totalFlaskEmpty becomes 3 + 666 = 669,
        // which tests 0 and 1 expect in data1.
        data2.totalFlaskEmpty += 666;
        data2.infectedCountryCount += 777;
        data2.zombiesThisTurn += 93;
        data2.hordeWaterSpeed += 0.34f;
        data2.nexusMinInfect += 0.123f;
        // nexusBonus is overwritten rather than incremented, so test 6 expects exactly 1, whatever
        // the starting value.
        data2.nexusBonus = 1;
        data2.totalControlledInfected += 67;
        // diseaseType is set to the value it already holds, so test 8 expects the call to leave
        // NECROA unchanged.
        data2.diseaseType = Disease.EDiseaseType.NECROA;
        // fortDifficultyModifier and isScenario are never assigned on data1, so data1 keeps
        // whatever SPDiseaseData starts with. Tests 9 and 10 pass only if the call sets them to
        // 0.5f and true.
        data2.fortDifficultyModifier = 0.5f;
        data2.isScenario = true;
        // ORing in TURBO adds a fourth bit to the mask. Test 11 compares the whole mask, so the
        // call must add that bit without clearing IMMUNE, LUCKY_DIP or SHUFFLE.
        data2.cheatFlags |= Disease.GetCheatFlag(Disease.ECheatType.TURBO);
        data2.apeBonusPriorityGlobal += 50;
        // An integer is added to a float here, taking populationImmunity from 0.1f to about 19.1f,
        // which test 12 compares exactly.
        data2.populationImmunity += 19;
        data2.simianNarrativePath += 2;
        data2.recomputePathsFlag += 1;
        // superCureCountryNumber becomes 23 + 1 = 24, which test 15 expects.
        data2.superCureCountryNumber += 1;
        data2.vampireConversionPotTrigger += 43;
        data2.vampHealSacrificeMod += 43.27f;
        data2.templarDestroyed += 245;
        data2.brexitExecute += 7;
        // Adding 0.5f by compound assignment requires a floating-point field, so
        // deadBodyTransmission goes from 8 to 8.5.
        data2.deadBodyTransmission += 0.5f;
        data2.fakeNewsInformDropPercent += 0.23f;
        data2.preSimulate += 22;
        data2.vaccineStage = Disease.EVaccineProgressStage.VACCINE_KNOWLEDGE_FULL;
        data2.globalInfectModMAX += 0.24f;
        data2.startingAuthority += 0.25f;
        data2.nationalPopUpper += 26;
        data2.totalInfectedIntel += 27;
        // CheatTheAvengers is already set from the start, so this OR leaves genericFlags
        // unchanged. Test 28 therefore expects the call to keep that flag and change no other bit.
        data2.genericFlags |= Disease.EGenericDiseaseFlag.CheatTheAvengers;
        data2.totalPopulation += 29;
        // drillZeroCountryNumber becomes 44 + 6 = 50, the last expected value that test 30 checks.
        data2.drillZeroCountryNumber += 6;
        
        // Only data1 goes to the external call. data2 is never passed and serves as the reference
        // that every comparison below checks data1 against.
        SPDiseaseExternal.DiseaseTest( data1 );

        // Tests are numbered 0 to 30. Some warnings print both values, so a failing test 0 shows
        // data1's value followed by 57010. Most others print only the test number.
        if (data1.totalInfected != data2.totalInfected)
        {
            Debug.LogWarning("DISEASE TEST 0 FAIL: " + data1.totalInfected + " != " + data2.totalInfected);
        }
        else
        {
            Debug.Log("DISEASE TEST 0 SUCCEED");
        }
                
        if (data1.totalFlaskEmpty != data2.totalFlaskEmpty)
        {
            Debug.LogWarning("DISEASE TEST 1 FAIL: " + data1.totalFlaskEmpty + " != " + data2.totalFlaskEmpty);
        }
        else
        {
            Debug.Log("DISEASE TEST 1 SUCCEED");
        }
                
        // Expects 2 + 777 = 779 countries. This warning prints no values, so a failure shows only
        // the number.
        if (data1.infectedCountryCount != data2.infectedCountryCount)
        {
            Debug.LogWarning("DISEASE TEST 2 FAIL");
        }
        else
        {
            Debug.Log("DISEASE TEST 2 SUCCEED");
        }

        // Expects 17 + 93 = 110.
        if (data1.zombiesThisTurn != data2.zombiesThisTurn)
        {
            Debug.LogWarning("DISEASE TEST 3 FAIL: " + data1.zombiesThisTurn + " != " + data2.zombiesThisTurn);
        }
        else
        {
            Debug.Log("DISEASE TEST 3 SUCCEED");
        }

        if (data1.hordeWaterSpeed != data2.hordeWaterSpeed)
        {
            Debug.LogWarning("DISEASE TEST 4 FAIL");
        }
        else
        {
            Debug.Log("DISEASE TEST 4 SUCCEED");
        }

        if (data1.nexusMinInfect != data2.nexusMinInfect)
        {
            Debug.LogWarning("DISEASE TEST 5 FAIL");
        }
        else
        {
            Debug.Log("DISEASE TEST 5 SUCCEED");
        }

        if (data1.nexusBonus != data2.nexusBonus)
        {
            Debug.LogWarning("DISEASE TEST 6 FAIL");
        }
        else
        {
            Debug.Log("DISEASE TEST 6 SUCCEED");
        }

        // Expects 18 + 67 = 85.
        if (data1.totalControlledInfected != data2.totalControlledInfected)
        {
            Debug.LogWarning("DISEASE TEST 7 FAIL");
        }
        else
        {
            Debug.Log("DISEASE TEST 7 SUCCEED");
        }

        if (data1.diseaseType != data2.diseaseType)
        {
            Debug.LogWarning("DISEASE TEST 8 FAIL");
        }
        else
        {
            Debug.Log("DISEASE TEST 8 SUCCEED");
        }

        // Compares against 0.5f, which data1 can only have if the call wrote it.
        if (data1.fortDifficultyModifier != data2.fortDifficultyModifier)
        {
            Debug.LogWarning("DISEASE TEST 9 FAIL");
        }
        else
        {
            Debug.Log("DISEASE TEST 9 SUCCEED");
        }

        if (data1.isScenario != data2.isScenario)
        {
            Debug.LogWarning("DISEASE TEST 10 FAIL");
        }
        else
        {
            Debug.Log("DISEASE TEST 10 SUCCEED");
        }

        if (data1.cheatFlags != data2.cheatFlags)
        {
            Debug.LogWarning("DISEASE TEST 11 FAIL");
        }
        else
        {
            Debug.Log("DISEASE TEST 11 SUCCEED");
        }

        if (data1.populationImmunity != data2.populationImmunity)
        {
            Debug.LogWarning("DISEASE TEST 12 FAIL");
        }
        else
        {
            Debug.Log("DISEASE TEST 12 SUCCEED");
        }

        // Expects 14 + 50 = 64.
        if (data1.apeBonusPriorityGlobal != data2.apeBonusPriorityGlobal)
        {
            Debug.LogWarning("DISEASE TEST 13 FAIL");
        }
        else
        {
            Debug.Log("DISEASE TEST 13 SUCCEED");
        }

        if (data1.simianNarrativePath != data2.simianNarrativePath)
        {
            Debug.LogWarning("DISEASE TEST 14 FAIL");
        }
        else
        {
            Debug.Log("DISEASE TEST 14 SUCCEED");
        }

        if (data1.superCureCountryNumber != data2.superCureCountryNumber)
        {
            Debug.LogWarning("DISEASE TEST 15 FAIL");
        }
        else
        {
            Debug.Log("DISEASE TEST 15 SUCCEED");
        }

        // Expects 2356 + 43 = 2399.
        if (data1.vampireConversionPotTrigger != data2.vampireConversionPotTrigger)
        {
            Debug.LogWarning("DISEASE TEST 16 FAIL");
        }
        else
        {
            Debug.Log("DISEASE TEST 16 SUCCEED");
        }

        if (data1.vampHealSacrificeMod != data2.vampHealSacrificeMod)
        {
            Debug.LogWarning("DISEASE TEST 17 FAIL");
        }
        else
        {
            Debug.Log("DISEASE TEST 17 SUCCEED");
        }

        // Expects 43 + 245 = 288.
        if (data1.templarDestroyed != data2.templarDestroyed)
        {
            Debug.LogWarning("DISEASE TEST 18 FAIL");
        }
        else
        {
            Debug.Log("DISEASE TEST 18 SUCCEED");
        }

        // Expects 54 + 7 = 61.
        if (data1.brexitExecute != data2.brexitExecute)
        {
            Debug.LogWarning("DISEASE TEST 19 FAIL");
        }
        else
        {
            Debug.Log("DISEASE TEST 19 SUCCEED");
        }

        if (data1.deadBodyTransmission != data2.deadBodyTransmission)
        {
            Debug.LogWarning("DISEASE TEST 20 FAIL");
        }
        else
        {
            Debug.Log("DISEASE TEST 20 SUCCEED");
        }

        if (data1.fakeNewsInformDropPercent != data2.fakeNewsInformDropPercent)
        {
            Debug.LogWarning("DISEASE TEST 21 FAIL");
        }
        else
        {
            Debug.Log("DISEASE TEST 21 SUCCEED");
        }

        // Expects 12 + 22 = 34.
        if (data1.preSimulate != data2.preSimulate)
        {
            Debug.LogWarning("DISEASE TEST 22 FAIL");
        }
        else
        {
            Debug.Log("DISEASE TEST 22 SUCCEED");
        }

        // Enum values are compared directly, so any stage other than VACCINE_KNOWLEDGE_FULL fails
        // this test.
        if (data1.vaccineStage != data2.vaccineStage)
        {
            Debug.LogWarning("DISEASE TEST 23 FAIL");
        }
        else
        {
            Debug.Log("DISEASE TEST 23 SUCCEED");
        }

        if (data1.globalInfectModMAX != data2.globalInfectModMAX)
        {
            Debug.LogWarning("DISEASE TEST 24 FAIL");
        }
        else
        {
            Debug.Log("DISEASE TEST 24 SUCCEED");
        }

        if (data1.startingAuthority != data2.startingAuthority)
        {
            Debug.LogWarning("DISEASE TEST 25 FAIL");
        }
        else
        {
            Debug.Log("DISEASE TEST 25 SUCCEED");
        }

        // Expects 4 + 26 = 30.
        if (data1.nationalPopUpper != data2.nationalPopUpper)
        {
            Debug.LogWarning("DISEASE TEST 26 FAIL");
        }
        else
        {
            Debug.Log("DISEASE TEST 26 SUCCEED");
        }

        // Expects 1045 + 27 = 1072.
        if (data1.totalInfectedIntel != data2.totalInfectedIntel)
        {
            Debug.LogWarning("DISEASE TEST 27 FAIL");
        }
        else
        {
            Debug.Log("DISEASE TEST 27 SUCCEED");
        }

        if (data1.genericFlags != data2.genericFlags)
        {
            Debug.LogWarning("DISEASE TEST 28 FAIL");
        }
        else
        {
            Debug.Log("DISEASE TEST 28 SUCCEED");
        }

        // Checks the large population value that cannot fit in an int. Its warning prints no
        // values.
        if (data1.totalPopulation != data2.totalPopulation)
        {
            Debug.LogWarning("DISEASE TEST 29 FAIL");
        }
        else
        {
            Debug.Log("DISEASE TEST 29 SUCCEED");
        }

        if (data1.drillZeroCountryNumber != data2.drillZeroCountryNumber)
        {
            Debug.LogWarning("DISEASE TEST 30 FAIL");
        }
        else
        {
            Debug.Log("DISEASE TEST 30 SUCCEED");
        }



        // Logged after all tests, whatever their outcome. It gives the raw population so a failing
        // test 29 can be compared by eye with 7124543991.
        Debug.Log("POP: " + data1.totalPopulation);


    }

    /// <summary>
    /// This is the single backing record for every overridden property below. Each instance creates
    /// its own, and assigning a different record here changes what all the properties return at
    /// once.
    /// </summary>
    public SPDiseaseData diseaseData = new SPDiseaseData();
    
    private string _scenario = "";

    /// <summary>
    /// Each override forwards get and set straight to the same-named field of diseaseData, with no
    /// validation, clamping or notification. A value written through a property and one written
    /// into diseaseData directly land in the same place.
    /// </summary>
    public override int id { get => diseaseData.id; set => diseaseData.id = value; }
    public override int evoPoints { get => diseaseData.evoPoints; set => diseaseData.evoPoints = value; }
    public override float closedBordersSpreadEnhance { get => diseaseData.closedBordersSpreadEnhance; set => diseaseData.closedBordersSpreadEnhance = value; }
    public override float nexusBonus { get => diseaseData.nexusBonus; set => diseaseData.nexusBonus = value; }
    public override float globalInfectiousness { get => diseaseData.globalInfectiousness; set => diseaseData.globalInfectiousness = value; }
    /// <summary>
    /// A value and its Max counterpart are stored independently. Nothing in these accessors keeps
    /// globalInfectiousness, globalSeverity or globalLethality at or below their Max values.
    /// </summary>
    public override float globalInfectiousnessMax { get => diseaseData.globalInfectiousnessMax; set => diseaseData.globalInfectiousnessMax = value; }
    public override float globalSeverity { get => diseaseData.globalSeverity; set => diseaseData.globalSeverity = value; }
    public override float globalSeverityMax { get => diseaseData.globalSeverityMax; set => diseaseData.globalSeverityMax = value; }
    public override float globalLethality { get => diseaseData.globalLethality; set => diseaseData.globalLethality = value; }
    public override float globalLethalityMax { get => diseaseData.globalLethalityMax; set => diseaseData.globalLethalityMax = value; }
    public override float cureRequirements { get => diseaseData.cureRequirements; set => diseaseData.cureRequirements = value; }
    public override float cureRequirementBase { get => diseaseData.cureRequirementBase; set => diseaseData.cureRequirementBase = value; }
    public override float cureBaseMultiplier { get => diseaseData.cureBaseMultiplier; set => diseaseData.cureBaseMultiplier = value; }
    public override float researchInefficiencyMultiplier { get => diseaseData.researchInefficiencyMultiplier; set => diseaseData.researchInefficiencyMultiplier = value; }
    public override float researchInefficiency { get => diseaseData.researchInefficiency; set => diseaseData.researchInefficiency = value; }
    /// <summary>
    /// The cure research totals, the per-turn amount and the completion percent are each plain
    /// stored numbers. No accessor here derives one from another.
    /// </summary>
    public override float globalCureResearch { get => diseaseData.globalCureResearch; set => diseaseData.globalCureResearch = value; }
    public override float globalCureResearchThisTurn { get => diseaseData.globalCureResearchThisTurn; set => diseaseData.globalCureResearchThisTurn = value; }
    public override float cureCompletePercent { get => diseaseData.cureCompletePercent; set => diseaseData.cureCompletePercent = value; }
    public override float globalAirRate { get => diseaseData.globalAirRate; set => diseaseData.globalAirRate = value; }
    public override float globalSeaRate { get => diseaseData.globalSeaRate; set => diseaseData.globalSeaRate = value; }
    public override float globalLandRate { get => diseaseData.globalLandRate; set => diseaseData.globalLandRate = value; }
    public override float globalInfectedPercent { get => diseaseData.globalInfectedPercent; set => diseaseData.globalInfectedPercent = value; }
    public override float globalZombiePercent { get => diseaseData.globalZombiePercent; set => diseaseData.globalZombiePercent = value; }
    public override float infectedPointsPotAll { get => diseaseData.infectedPointsPotAll; set => diseaseData.infectedPointsPotAll = value; }
    public override float infectedPointsPot { get => diseaseData.infectedPointsPot; set => diseaseData.infectedPointsPot = value; }
    /// <summary>
    /// dnaPointsGained and the evo point counters are ints, while most other properties are floats.
    /// Each getter returns its field directly, so the field's type must convert to the type the
    /// base property declares.
    /// </summary>
    public override int dnaPointsGained { get => diseaseData.dnaPointsGained; set => diseaseData.dnaPointsGained = value; }
    public override float globalSeverityPlusLethality { get => diseaseData.globalSeverityPlusLethality; set => diseaseData.globalSeverityPlusLethality = value; }
    public override int natCatCounter { get => diseaseData.natCatCounter; set => diseaseData.natCatCounter = value; }
    public override int turnNumber { get => diseaseData.turnNumber; set => diseaseData.turnNumber = value; }
    public override float uncontrolledAttackBias { get => diseaseData.uncontrolledAttackBias; set => diseaseData.uncontrolledAttackBias = value; }
    public override int evoPointsSpent { get => diseaseData.evoPointsSpent; set => diseaseData.evoPointsSpent = value; }
    public override int evoPointsPrevTurn { get => diseaseData.evoPointsPrevTurn; set => diseaseData.evoPointsPrevTurn = value; }
    public override int numTurnsWithoutEvoChange { get => diseaseData.numTurnsWithoutEvoChange; set => diseaseData.numTurnsWithoutEvoChange = value; }
    public override int evoBoost { get => diseaseData.evoBoost; set => diseaseData.evoBoost = value; }
    public override int symptomExtraCost { get => diseaseData.symptomExtraCost; set => diseaseData.symptomExtraCost = value; }
    public override int abilityExtraCost { get => diseaseData.abilityExtraCost; set => diseaseData.abilityExtraCost = value; }
    public override int transmissionExtraCost { get => diseaseData.transmissionExtraCost; set => diseaseData.transmissionExtraCost = value; }
    /// <summary>
    /// The three cost-increase flags sit beside the three extra-cost ints. The accessors keep no
    /// link between a flag and its amount, so setting one does not change the other.
    /// </summary>
    public override bool symptomCostIncrease { get => diseaseData.symptomCostIncrease; set => diseaseData.symptomCostIncrease = value; }
    public override bool abilityCostIncrease { get => diseaseData.abilityCostIncrease; set => diseaseData.abilityCostIncrease = value; }
    public override bool transmissionCostIncrease { get => diseaseData.transmissionCostIncrease; set => diseaseData.transmissionCostIncrease = value; }
    public override float geneticDrift { get => diseaseData.geneticDrift; set => diseaseData.geneticDrift = value; }
    public override float geneticDriftMax { get => diseaseData.geneticDriftMax; set => diseaseData.geneticDriftMax = value; }
    /// <summary>
    /// The bubble counters, the multipliers and the bubble flags are each read and written
    /// separately. Resetting one counter here leaves the others untouched.
    /// </summary>
    public override int numDNABubbles { get => diseaseData.numDNABubbles; set => diseaseData.numDNABubbles = value; }
    public override int numDNABubblesWithoutTouch { get => diseaseData.numDNABubblesWithoutTouch; set => diseaseData.numDNABubblesWithoutTouch = value; }
    public override int numCureBubblesWithoutTouch { get => diseaseData.numCureBubblesWithoutTouch; set => diseaseData.numCureBubblesWithoutTouch = value; }
    public override int numInfectBubblesWithoutTouch { get => diseaseData.numInfectBubblesWithoutTouch; set => diseaseData.numInfectBubblesWithoutTouch = value; }
    public override float orangeBubbleMult { get => diseaseData.orangeBubbleMult; set => diseaseData.orangeBubbleMult = value; }
    public override float redBubbleMult { get => diseaseData.redBubbleMult; set => diseaseData.redBubbleMult = value; }
    public override bool blueBubbleBonusDNA { get => diseaseData.blueBubbleBonusDNA; set => diseaseData.blueBubbleBonusDNA = value; }
    public override bool bubbleAutopress { get => diseaseData.bubbleAutopress; set => diseaseData.bubbleAutopress = value; }
    public override bool dnaBubbleShowing { get => diseaseData.dnaBubbleShowing; set => diseaseData.dnaBubbleShowing = value; }
    /// <summary>
    /// Devolve costs and their increase amounts are separate fields. These accessors never add an
    /// increase to its cost.
    /// </summary>
    public override int symptomDevolveCost { get => diseaseData.symptomDevolveCost; set => diseaseData.symptomDevolveCost = value; }
    public override int symptomDevolveCostIncrease { get => diseaseData.symptomDevolveCostIncrease; set => diseaseData.symptomDevolveCostIncrease = value; }
    public override int transmissionDevolveCost { get => diseaseData.transmissionDevolveCost; set => diseaseData.transmissionDevolveCost = value; }
    public override int transmissionDevolveCostIncrease { get => diseaseData.transmissionDevolveCostIncrease; set => diseaseData.transmissionDevolveCostIncrease = value; }
    public override int abilityDevolveCost { get => diseaseData.abilityDevolveCost; set => diseaseData.abilityDevolveCost = value; }
    public override int abilityDevolveCostIncrease { get => diseaseData.abilityDevolveCostIncrease; set => diseaseData.abilityDevolveCostIncrease = value; }
    /// <summary>
    /// cureFlag and cureFlagOverride are independent stored booleans. These accessors apply no
    /// precedence between them.
    /// </summary>
    public override bool cureFlag { get => diseaseData.cureFlag; set => diseaseData.cureFlag = value; }
    public override bool cureFlagOverride { get => diseaseData.cureFlagOverride; set => diseaseData.cureFlagOverride = value; }
    public override bool diseaseNoticed { get => diseaseData.diseaseNoticed; set => diseaseData.diseaseNoticed = value; }
    /// <summary>
    /// The eight environment values come in four opposed pairs but are stored separately. Raising
    /// one side of a pair does not lower the other through these accessors.
    /// </summary>
    public override float wealthy { get => diseaseData.wealthy; set => diseaseData.wealthy = value; }
    public override float poverty { get => diseaseData.poverty; set => diseaseData.poverty = value; }
    public override float urban { get => diseaseData.urban; set => diseaseData.urban = value; }
    public override float rural { get => diseaseData.rural; set => diseaseData.rural = value; }
    public override float hot { get => diseaseData.hot; set => diseaseData.hot = value; }
    public override float cold { get => diseaseData.cold; set => diseaseData.cold = value; }
    public override float humid { get => diseaseData.humid; set => diseaseData.humid = value; }
    public override float arid { get => diseaseData.arid; set => diseaseData.arid = value; }
    /// <summary>
    /// The four transmission values are stored apart from the global air, sea and land rates above.
    /// Writing one does not update the others.
    /// </summary>
    public override float landTransmission { get => diseaseData.landTransmission; set => diseaseData.landTransmission = value; }
    public override float seaTransmission { get => diseaseData.seaTransmission; set => diseaseData.seaTransmission = value; }
    public override float airTransmission { get => diseaseData.airTransmission; set => diseaseData.airTransmission = value; }
    public override float corpseTransmission { get => diseaseData.corpseTransmission; set => diseaseData.corpseTransmission = value; }
    /// <summary>
    /// mutation, mutationCounter and mutationTrigger are separate numbers. The accessors do not
    /// compare the counter with the trigger or reset it.
    /// </summary>
    public override float mutation { get => diseaseData.mutation; set => diseaseData.mutation = value; }
    public override float mutationCounter { get => diseaseData.mutationCounter; set => diseaseData.mutationCounter = value; }
    public override float mutationTrigger { get => diseaseData.mutationTrigger; set => diseaseData.mutationTrigger = value; }
    public override bool transmissionRandomMutations { get => diseaseData.transmissionRandomMutations; set => diseaseData.transmissionRandomMutations = value; }
    public override bool abilityRandomMutations { get => diseaseData.abilityRandomMutations; set => diseaseData.abilityRandomMutations = value; }
    public override bool mutatedThisTurn { get => diseaseData.mutatedThisTurn; set => diseaseData.mutatedThisTurn = value; }
    public override float nexusMinInfect { get => diseaseData.nexusMinInfect; set => diseaseData.nexusMinInfect = value; }
    public override float nexusBonusGene { get => diseaseData.nexusBonusGene; set => diseaseData.nexusBonusGene = value; }
    /// <summary>
    /// The Top multiplier and Bottom value properties for infectiousness, severity and lethality
    /// are plain stored numbers. Each must keep the same name in the base class and in
    /// SPDiseaseData for the forwarding to line up.
    /// </summary>
    public override float globalInfectiousnessTopMultipler { get => diseaseData.globalInfectiousnessTopMultipler; set => diseaseData.globalInfectiousnessTopMultipler = value; }
    public override float globalInfectiousnessBottomValue { get => diseaseData.globalInfectiousnessBottomValue; set => diseaseData.globalInfectiousnessBottomValue = value; }
    public override float globalSeverityTopMultipler { get => diseaseData.globalSeverityTopMultipler; set => diseaseData.globalSeverityTopMultipler = value; }
    public override float globalSeverityBottomValue { get => diseaseData.globalSeverityBottomValue; set => diseaseData.globalSeverityBottomValue = value; }
    public override float globalLethalityTopMultipler { get => diseaseData.globalLethalityTopMultipler; set => diseaseData.globalLethalityTopMultipler = value; }
    public override float globalLethalityBottomValue { get => diseaseData.globalLethalityBottomValue; set => diseaseData.globalLethalityBottomValue = value; }
    public override float cureRequirementBaseMultipler { get => diseaseData.cureRequirementBaseMultipler; set => diseaseData.cureRequirementBaseMultipler = value; }
    public override float infectedPointsPotChange { get => diseaseData.infectedPointsPotChange; set => diseaseData.infectedPointsPotChange = value; }
    /// <summary>
    /// difficulty is an int and difficultyVariable a float, and both are stored side by side.
    /// Neither is derived from the other here.
    /// </summary>
    public override int difficulty { get => diseaseData.difficulty; set => diseaseData.difficulty = value; }
    public override float difficultyVariable { get => diseaseData.difficultyVariable; set => diseaseData.difficultyVariable = value; }
    /// <summary>
    /// zday, zdayDone and the zday counters are independent fields. These accessors do not tie
    /// zdayDone to zdayCounter or zdayLength.
    /// </summary>
    public override bool zday { get => diseaseData.zday; set => diseaseData.zday = value; }
    public override bool zdayDone { get => diseaseData.zdayDone; set => diseaseData.zdayDone = value; }
    public override bool firstFortSelected { get => diseaseData.firstFortSelected; set => diseaseData.firstFortSelected = value; }
    public override int zdayCounter { get => diseaseData.zdayCounter; set => diseaseData.zdayCounter = value; }
    public override int zombieDecreaseTurnCount { get => diseaseData.zombieDecreaseTurnCount; set => diseaseData.zombieDecreaseTurnCount = value; }
    public override int zdayLength { get => diseaseData.zdayLength; set => diseaseData.zdayLength = value; }
    public override int daysUntilMinifortPlaneSpawn { get => diseaseData.daysUntilMinifortPlaneSpawn; set => diseaseData.daysUntilMinifortPlaneSpawn = value; }
    public override int fortSelectionDay { get => diseaseData.fortSelectionDay; set => diseaseData.fortSelectionDay = value; }
    public override int numAliveForts { get => diseaseData.numAliveForts; set => diseaseData.numAliveForts = value; }
    public override float zdayDead { get => diseaseData.zdayDead; set => diseaseData.zdayDead = value; }
    public override float zdayInfected { get => diseaseData.zdayInfected; set => diseaseData.zdayInfected = value; }
    /// <summary>
    /// The zombie conversion, combat, decay and infect values are stored as given. The decay
    /// multipliers are not applied to zombieDecay on read or write.
    /// </summary>
    public override float zombieConversionMod { get => diseaseData.zombieConversionMod; set => diseaseData.zombieConversionMod = value; }
    public override float zombieCombatStrength { get => diseaseData.zombieCombatStrength; set => diseaseData.zombieCombatStrength = value; }
    public override float humanCombatStrength { get => diseaseData.humanCombatStrength; set => diseaseData.humanCombatStrength = value; }
    public override float zombieDecay { get => diseaseData.zombieDecay; set => diseaseData.zombieDecay = value; }
    public override float zombieInfect { get => diseaseData.zombieInfect; set => diseaseData.zombieInfect = value; }
    public override float zombieDecayTechMultiplier { get => diseaseData.zombieDecayTechMultiplier; set => diseaseData.zombieDecayTechMultiplier = value; }
    public override float globalZombieDecayMultiplier { get => diseaseData.globalZombieDecayMultiplier; set => diseaseData.globalZombieDecayMultiplier = value; }
}
