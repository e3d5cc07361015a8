// Mirrored field for field, in order, by struct MPCountryData in stubs/PlagueNative/records.h.
using System.Runtime.InteropServices;

/// <summary>
/// Per-country model of a multiplayer game, behind MPCountry's overrides and handed pinned to the
/// multiplayer native library. The native side is written in C and mirrors these fields
/// in this exact order and with these types, so fields must not be reordered, added, removed or
/// retyped without changing it. Value-type fields only; flags are int fields holding 1 or 0 behind
/// bool properties. Initial values match Country's defaults (open borders, full public order).
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 8)]
public class MPCountryData
{
    public int countryNumber;
    public long originalPopulation;
    public long healthyPopulation;
    public long deadPopulation;
    public double healthyPopulationImmune;
    public double healthyPopulationSusceptible;
    public long healthyRecoveredPopulation;
    public long apeOriginalPopulation;
    public double healthyPercent = 1.0;
    public double infectedPercent;
    public double deadPercent;
    public double zombiePercent;
    public double healthyRecoveredPercent;
    public int _wealthy;
    public int _poverty;
    public int _urban;
    public int _rural;
    public int _hot;
    public int _cold;
    public int _humid;
    public int _arid;
    public double medicalBudget;
    public double importance = 1.0;
    public double basePopulationDensity = 1.0;
    public double landArea;
    public double publicOrder = 1.0;
    public double govPublicOrder;
    public double govLocalInfectiousness;
    public double govLocalSeverity;
    public double govLocalLethality;
    public double govLocalCorpseTransmission;
    public double genericLocalConditionMod = 1.0;
    public int _airportStatus = 1;
    public int _portStatus = 1;
    public int _borderStatus = 1;
    public double battleVictoryCount;
    public double localHumanCombatStrength = 1.0;
    public EFortState fortState;
    public EApeLabState apeLabStatus;

    /// <summary>
    /// Flags over the int fields above: any non-zero value reads as true, and writing stores 1 or 0.
    /// </summary>
    public bool wealthy { get { return _wealthy != 0; } set { _wealthy = value ? 1 : 0; } }
    public bool poverty { get { return _poverty != 0; } set { _poverty = value ? 1 : 0; } }
    public bool urban { get { return _urban != 0; } set { _urban = value ? 1 : 0; } }
    public bool rural { get { return _rural != 0; } set { _rural = value ? 1 : 0; } }
    public bool hot { get { return _hot != 0; } set { _hot = value ? 1 : 0; } }
    public bool cold { get { return _cold != 0; } set { _cold = value ? 1 : 0; } }
    public bool humid { get { return _humid != 0; } set { _humid = value ? 1 : 0; } }
    public bool arid { get { return _arid != 0; } set { _arid = value ? 1 : 0; } }
    public bool airportStatus { get { return _airportStatus != 0; } set { _airportStatus = value ? 1 : 0; } }
    public bool portStatus { get { return _portStatus != 0; } set { _portStatus = value ? 1 : 0; } }
    public bool borderStatus { get { return _borderStatus != 0; } set { _borderStatus = value ? 1 : 0; } }
}
