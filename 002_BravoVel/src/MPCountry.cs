/// <summary>
/// Country of a multiplayer game. The per-country model the native library reads and writes lives
/// in mData; the overrides below read and write straight through to it, so managed code and the
/// native pass always see the same values. Everything else stays in Country.
/// </summary>
public class MPCountry : Country
{
    /// <summary>
    /// Every override below reads and writes this object on each access and keeps no copy of its
    /// own. Assigning a different MPCountryData here switches all of them at once. It starts as a
    /// fresh instance, so the overrides only meet null if code sets it to null.
    /// </summary>
    public MPCountryData mData = new MPCountryData();

    /// <summary>
    /// Integer, long, bool and enum members pass values through unchanged in both directions. A
    /// value written through one of them is exactly what its getter and the mData field return.
    /// </summary>
    public override int countryNumber { get => mData.countryNumber; set => mData.countryNumber = value; }
    public override long originalPopulation { get => mData.originalPopulation; set => mData.originalPopulation = value; }
    public override long healthyPopulation { get => mData.healthyPopulation; set => mData.healthyPopulation = value; }
    public override long deadPopulation { get => mData.deadPopulation; set => mData.deadPopulation = value; }
    /// <summary>
    /// Float members narrow what mData holds with an explicit (float) cast on every read, and hand
    /// the float straight to mData on write. A value stored in mData with more precision than a
    /// float reads back rounded here.
    /// </summary>
    public override float healthyPopulationImmune { get => (float)mData.healthyPopulationImmune; set => mData.healthyPopulationImmune = value; }
    public override float healthyPopulationSusceptible { get => (float)mData.healthyPopulationSusceptible; set => mData.healthyPopulationSusceptible = value; }
    public override long healthyRecoveredPopulation { get => mData.healthyRecoveredPopulation; set => mData.healthyRecoveredPopulation = value; }
    public override long apeOriginalPopulation { get => mData.apeOriginalPopulation; set => mData.apeOriginalPopulation = value; }
    public override float healthyPercent { get => (float)mData.healthyPercent; set => mData.healthyPercent = value; }
    public override float infectedPercent { get => (float)mData.infectedPercent; set => mData.infectedPercent = value; }
    public override float deadPercent { get => (float)mData.deadPercent; set => mData.deadPercent = value; }
    public override float zombiePercent { get => (float)mData.zombiePercent; set => mData.zombiePercent = value; }
    public override float healthyRecoveredPercent { get => (float)mData.healthyRecoveredPercent; set => mData.healthyRecoveredPercent = value; }
    /// <summary>
    /// The climate and wealth flags are independent bools, and no setter touches another. Nothing
    /// here stops, for example, hot and cold from both being true.
    /// </summary>
    public override bool wealthy { get => mData.wealthy; set => mData.wealthy = value; }
    public override bool poverty { get => mData.poverty; set => mData.poverty = value; }
    public override bool urban { get => mData.urban; set => mData.urban = value; }
    public override bool rural { get => mData.rural; set => mData.rural = value; }
    public override bool hot { get => mData.hot; set => mData.hot = value; }
    public override bool cold { get => mData.cold; set => mData.cold = value; }
    public override bool humid { get => mData.humid; set => mData.humid = value; }
    public override bool arid { get => mData.arid; set => mData.arid = value; }
    public override float medicalBudget { get => (float)mData.medicalBudget; set => mData.medicalBudget = value; }
    public override float importance { get => (float)mData.importance; set => mData.importance = value; }
    public override float basePopulationDensity { get => (float)mData.basePopulationDensity; set => mData.basePopulationDensity = value; }
    public override float landArea { get => (float)mData.landArea; set => mData.landArea = value; }
    /// <summary>
    /// govPublicOrder is kept apart from publicOrder, and neither setter changes the other.
    /// </summary>
    public override float publicOrder { get => (float)mData.publicOrder; set => mData.publicOrder = value; }
    public override float govPublicOrder { get => (float)mData.govPublicOrder; set => mData.govPublicOrder = value; }
    public override float govLocalInfectiousness { get => (float)mData.govLocalInfectiousness; set => mData.govLocalInfectiousness = value; }
    public override float govLocalSeverity { get => (float)mData.govLocalSeverity; set => mData.govLocalSeverity = value; }
    public override float govLocalLethality { get => (float)mData.govLocalLethality; set => mData.govLocalLethality = value; }
    public override float govLocalCorpseTransmission { get => (float)mData.govLocalCorpseTransmission; set => mData.govLocalCorpseTransmission = value; }
    public override float genericLocalConditionMod { get => (float)mData.genericLocalConditionMod; set => mData.genericLocalConditionMod = value; }
    public override bool airportStatus { get => mData.airportStatus; set => mData.airportStatus = value; }
    public override bool portStatus { get => mData.portStatus; set => mData.portStatus = value; }
    public override bool borderStatus { get => mData.borderStatus; set => mData.borderStatus = value; }
    /// <summary>
    /// battleVictoryCount is a count, yet it is exposed as a float through the same narrowing read
    /// as the ratios above.
    /// </summary>
    public override float battleVictoryCount { get => (float)mData.battleVictoryCount; set => mData.battleVictoryCount = value; }
    public override float localHumanCombatStrength { get => (float)mData.localHumanCombatStrength; set => mData.localHumanCombatStrength = value; }
    /// <summary>
    /// Enum states pass through as the enum type with no range check, so whatever value mData holds
    /// is returned as it is.
    /// </summary>
    public override EFortState fortState { get => mData.fortState; set => mData.fortState = value; }
    public override EApeLabState apeLabStatus { get => mData.apeLabStatus; set => mData.apeLabStatus = value; }

    /// <summary>
    /// Infects amount healthy people with disease here, e.g. a fungus spore landing in a country it
    /// has not reached yet.
    /// </summary>
    public void TransferInfected(int amount, MPDisease disease)
    {
        // Relies on the inherited TransferPopulation to move amount people from the HEALTHY group
        // into the INFECTED group of disease. Because amount is an int, one call moves at most
        // int.MaxValue people, even though the population fields are long.
        TransferPopulation(amount, EPopulationType.HEALTHY, disease, EPopulationType.INFECTED);
    }
}
