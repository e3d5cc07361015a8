// Mirrored field for field, in order, by struct CoopLocalDiseaseData in stubs/PlagueNative/records.h.
using System.Runtime.InteropServices;

/// <summary>
/// Fields are laid out in declaration order with 8-byte packing, and properties take no space, so
/// only the field sequence counts. Adding, removing or reordering any field shifts every later
/// offset.
/// </summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 8)]
public class CoopLocalDiseaseData
{
	[MarshalAs(UnmanagedType.I4)]
	public int countryNumber;

	[MarshalAs(UnmanagedType.I4)]
	public int diseaseID;

	public long killedPopulation;

	/// <summary>
	/// Backing store for controlledInfected. It is a public field, so writing to it directly skips
	/// the clamp in that property's setter.
	/// </summary>
	public long _controlledInfected;

	public long zombie;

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
	/// Set when the object is constructed; every other field starts at zero.
	/// </summary>
	public double borderStatusValue = 1.0;

	/// <summary>
	/// Kept as a 4-byte int in _isSuperCureCountry. Any nonzero value reads as true, and the setter
	/// writes only 1 or 0.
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
	/// These four 4-byte ints fill 16 bytes, so the next double stays on an 8-byte boundary without
	/// padding.
	/// </summary>
	[MarshalAs(UnmanagedType.I4)]
	public int turnsSinceBluePlane;

	[MarshalAs(UnmanagedType.I4)]
	public int _isSuperCureCountry;

	[MarshalAs(UnmanagedType.I4)]
	public int _isNexus;

	[MarshalAs(UnmanagedType.I4)]
	public int zombieInactivityCounter;

	public double localZombieCombatStrength;

	public double localZombieCombatStrengthMax;

	public double localZombieDecayMultiplier;

	public double localZombieDecayOverride;

	public double maxDecayChangePerTurn;

	public long originalPopulation;

	public long uninfectedPopulation;

	/// <summary>
	/// These three ints take 12 bytes, so with 8-byte packing four bytes of padding precede
	/// I2DAdditional.
	/// </summary>
	public int flaskBroken;

	public int flaskResearched;

	public int flaskEmpty;

	public double I2DAdditional;

	public long apeHealthyPopulation;

	public long apeDeadPopulation;

	public long apeInfectedPopulation;

	public double healthyImmunePercent;

	public double healthySusceptiblePercent;

	/// <summary>
	/// Same value as allInfected; the uncontrolled part is included.
	/// </summary>
	public long infectedPopulation
	{
		get
		{
			return allInfected;
		}
	}

	public long allInfected
	{
		get
		{
			// Adds the controlled and uncontrolled counts. For example, 100 controlled plus 50
			// uncontrolled gives 150.
			return controlledInfected + uncontrolledInfected;
		}
	}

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
			// Clamps to zero only when the stored value is not already negative. For example, 5
			// set to -3 becomes 0, but -2 set to -3 stays -3.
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

	/// <summary>
	/// Fields resume here. The properties above do not affect the layout, so this field follows
	/// healthySusceptiblePercent directly.
	/// </summary>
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

	/// <summary>
	/// These five ints take 20 bytes, so four bytes of padding precede apeSuitability.
	/// </summary>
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

	/// <summary>
	/// These seven trailing ints take 28 bytes, and the total size is rounded up to a multiple of 8
	/// with four bytes of padding at the end.
	/// </summary>
	public int immuneShockCounter;

	public int unscheduledFlightCounter;

	public int benignMimicCounter;

	public int infectBoostCounter;

	public int lethalBoostCounter;

	public int coopLabLocalCounter;

	public int coopLabDaysActive;
}
