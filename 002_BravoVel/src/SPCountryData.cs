// Mirrored field for field, in order, by struct SPCountryData in stubs/PlagueNative/records.h.
using System.Runtime.InteropServices;

/// <summary>
/// Per-country model of a single-player game, behind SPCountry's overrides and handed pinned to the
/// native simulation library by SPDiseaseExternal. The native replacement library (stubs/PlagueNative)
/// mirrors this field order, so fields must not be reordered, added, removed or retyped
/// without changing it. Flags are int fields holding 1 or 0 behind bool properties. Initial values
/// match Country's defaults (open borders, full public order, everyone healthy).
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 8)]
public class SPCountryData
{
    public int countryNumber;
    public long originalPopulation;
    public long healthyPopulation;
    public long deadPopulation;
    public float healthyPopulationImmune;
    public float healthyPopulationSusceptible;
    public long healthyRecoveredPopulation;
    public long apeOriginalPopulation;
    public float healthyPercent = 1f;
    public float infectedPercent;
    public float deadPercent;
    public float zombiePercent;
    public float healthyRecoveredPercent;
    public int _wealthy;
    public int _poverty;
    public int _urban;
    public int _rural;
    public int _hot;
    public int _cold;
    public int _humid;
    public int _arid;
    public float medicalBudget;
    public float importance = 1f;
    public float basePopulationDensity = 1f;
    public float landArea;
    public float publicOrder = 1f;
    public float govPublicOrder;
    public float govLocalInfectiousness;
    public float govLocalSeverity;
    public float govLocalLethality;
    public float govLocalCorpseTransmission;
    public float genericLocalConditionMod = 1f;
    public int _airportStatus = 1;
    public int _portStatus = 1;
    public int _borderStatus = 1;
    public float battleVictoryCount;
    public float localHumanCombatStrength = 1f;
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
