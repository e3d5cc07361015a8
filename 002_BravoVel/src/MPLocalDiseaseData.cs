// Mirrored field for field, in order, by struct MPLocalDiseaseData in stubs/PlagueNative/records.h.
using System.Runtime.InteropServices;

/// <summary>
/// Sequential layout with 8-byte packing marshals fields in declaration order, and properties take
/// no space. Inserting, removing, reordering or retyping any field therefore shifts every later
/// offset.
/// </summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 8)]
public class MPLocalDiseaseData
{
    /// <summary>
    /// Backed by an int flag rather than a bool field. Any nonzero value reads as true, and the
    /// setter writes exactly 1 or 0.
    /// </summary>
    public bool isSuperCureCountry
    {
        get
        {
            return _isSuperCureCountry != 0;
        }
        set
        {
            _isSuperCureCountry = (value ? 1 : 0);
        }
    }

    /// <summary>
    /// Same int-backed flag pattern as isSuperCureCountry, over _isNexus.
    /// </summary>
    public bool isNexus
    {
        get
        {
            return _isNexus != 0;
        }
        set
        {
            _isNexus = (value ? 1 : 0);
        }
    }

    /// <summary>
    /// Alias kept alongside allInfected, so both names give the same computed sum.
    /// </summary>
    public long infectedPopulation
    {
        get
        {
            return allInfected;
        }
    }

    /// <summary>
    /// Derived on each read, not stored. For example, 300 controlled plus 200 uncontrolled gives
    /// 500.
    /// </summary>
    public long allInfected
    {
        get
        {
            return controlledInfected + uncontrolledInfected;
        }
    }

    /// <summary>
    /// Reads the uninfectedPopulation field, which is declared further down in the marshalled
    /// block.
    /// </summary>
    public long uninfected
    {
        get
        {
            return uninfectedPopulation;
        }
    }

    public long controlledInfected
    {
        get
        {
            return _controlledInfected;
        }
        set
        {
            // A negative value becomes zero only while the current value is non-negative. For
            // example, from 50, setting -10 stores 0, but from -5, setting -10 stores -10.
            if (_controlledInfected >= 0 && value < 0)
            {
                _controlledInfected = 0;
            }
            else
            {
                _controlledInfected = value;
            }
        }
    }

    public int countryNumber;

    public int diseaseID;

    public long killedPopulation;

    /// <summary>
    /// Public so that it is marshalled. Writing it directly skips the controlledInfected setter's
    /// clamp.
    /// </summary>
    public long _controlledInfected;

    public long zombie;

    /// <summary>
    /// Has no clamp, unlike the controlled count, and is added as-is into allInfected.
    /// </summary>
    public long uncontrolledInfected;

    public long prevKilled;

    public long prevInfected;

    public long prevZombie;

    public long prevInfectedApes;

    public double localPriority;

    public double localBonusPriority;

    public double localCureResearch;

    public double cureResearchAllocation;

    public double localPriorityCounter;

    public double localInfectiousness;

    public double localSeverity;

    public double localLethality;

    public double localCorpseTransmission;

    public double localInfectedPercent;

    public double diseaseSpecificLocalInfectiousness;

    public double diseaseSpecificLocalLethality;

    public double deadPercent;

    public double infectedPercent;

    public double zombiePercent;

    public double infectedPopulationOverride;

    public double deadPopulationOverride;

    public double maxDeadChangePerTurn;

    public double H2I;

    public double I2D;

    public double D2Z;

    public double I2Z;

    public double H2Z;

    public double H2D;

    public double Z2D;

    public double D2ZOverride;

    public double I2ZOverride;

    public double H2ZOverride;

    public double H2DOverride;

    public double Z2DOverride;

    public double cureRollout;

    /// <summary>
    /// Only this field starts non-zero when the object is created on the managed side. Every other
    /// field starts at zero until filled.
    /// </summary>
    public double borderStatusValue = 1.0;

    public int turnsSinceBluePlane;

    /// <summary>
    /// Backing ints for the two bool properties above, placed at this position in the marshalled
    /// order.
    /// </summary>
    public int _isSuperCureCountry;

    public int _isNexus;

    public int zombieInactivityCounter;

    public double localZombieCombatStrength;

    public double localZombieCombatStrengthMax;

    public double localZombieDecayMultiplier;

    public double localZombieDecayOverride;

    public double maxDecayChangePerTurn;

    public long originalPopulation;

    /// <summary>
    /// The only source for the uninfected property. Nothing here ties it to originalPopulation or
    /// to the infected counts.
    /// </summary>
    public long uninfectedPopulation;

    public int flaskBroken;

    public int flaskResearched;

    public int flaskEmpty;

    public double I2DAdditional;

    public long apeHealthyPopulation;

    public long apeDeadPopulation;

    public long apeInfectedPopulation;

    public double healthyImmunePercent;

    public double healthySusceptiblePercent;

    public double apeTotalAlivePopulation;

    public double apeH2I;

    public double apeI2D;

    public double apeH2D;

    public double apePercCaptivity;

    public double apeHealthyPercent;

    public double apeInfectedPercent;

    public double apeDeadPercent;

    public double immuneH2D;

    public double susceptibleH2D;

    public double apePriorityLevelLocal;

    public double apePriorityLevelLocalRaw;

    public double apeActivityLevel;

    public int apeStatusRampage;

    public int daysSinceLocalDrone;

    public int apeHiddenCounter;

    public int apeRampageCounter;

    public int apeFirstInfectionEffectDone;

    public double apeSuitability;

    public int masterLabFlag;

    public int apeRampageMission;

    public double localApeInfectiousness;

    public double localApeLethality;

    public double apePopMod;

    public double apeInfectionRate;

    public double humanStrength;

    public double localApeStrength;

    public double apeActivityImpact;

    public int apeColonyBubbleCounter;

    public int droneAttackSuccessFlag;

    public double localDroneCounter;

    public double gemBonusInfectivity;

    public double gemBonusSeverity;

    public double gemBonusLethality;

    public double gemBonusInfectivityMultiplier;

    public double gemBonusSeverityMultiplier;

    public double gemBonusLethalityMultiplier;

    public double gemBonusLocalConditionMultiplierMin;

    public double gemBonusLocalConditionMultiplierMax;

    public int immuneShockCounter;

    public int unscheduledFlightCounter;

    /// <summary>
    /// Last field of the marshalled block. Any new field belongs in the matching position on the
    /// native side as well.
    /// </summary>
    public int benignMimicCounter;
}
