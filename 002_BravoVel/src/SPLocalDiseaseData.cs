// Mirrored field for field, in order, by struct SPLocalDiseaseData in stubs/PlagueNative/records.h.
using System.Runtime.InteropServices;

/// <summary>
/// Per-country state of the single-player disease, behind SPLocalDisease's overrides and handed
/// pinned to the native simulation library by SPDiseaseExternal. The native replacement library
/// (stubs/PlagueNative) mirrors this field order, so fields must not be reordered, added, removed
/// or retyped without changing it. The first block is LocalDisease's abstract model (in
/// MPLocalDiseaseData's order), the second its virtual model used by the cure, vampire and
/// misinformation modes. Flags are int fields holding 1 or 0 behind bool properties.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 8)]
public class SPLocalDiseaseData
{
    // LocalDisease's abstract model.
    public int countryNumber;
    public int diseaseID;
    public long killedPopulation;
    public long _controlledInfected;
    public long zombie;
    public long uncontrolledInfected;
    public long prevKilled;
    public long prevInfected;
    public long prevZombie;
    public long prevInfectedApes;
    public float localPriority;
    public float localBonusPriority;
    public float localCureResearch;
    public float cureResearchAllocation;
    public float localPriorityCounter;
    public float localInfectiousness;
    public float localSeverity;
    public float localLethality;
    public float localCorpseTransmission;
    public float localInfectedPercent;
    public float deadPercent;
    public float infectedPercent;
    public float zombiePercent;
    public float infectedPopulationOverride;
    public float deadPopulationOverride;
    public float maxDeadChangePerTurn;
    public float H2I;
    public float I2D;
    public float D2Z;
    public float I2Z;
    public float H2Z;
    public float H2D;
    public float Z2D;
    public float D2ZOverride;
    public float I2ZOverride;
    public float H2ZOverride;
    public float H2DOverride;
    public float Z2DOverride;
    public float cureRollout;
    /// <summary>
    /// Starts at 1 (borders open); every other field starts at zero.
    /// </summary>
    public float borderStatusValue = 1f;
    public int turnsSinceBluePlane;
    public int _isSuperCureCountry;
    public int _isNexus;
    public int zombieInactivityCounter;
    public float localZombieCombatStrength;
    public float localZombieCombatStrengthMax;
    public float localZombieDecayMultiplier;
    public float localZombieDecayOverride;
    public float maxDecayChangePerTurn;
    public long originalPopulation;
    public long uninfectedPopulation;
    public int flaskBroken;
    public int flaskResearched;
    public int flaskEmpty;
    public float I2DAdditional;
    public long apeHealthyPopulation;
    public long apeDeadPopulation;
    public long apeInfectedPopulation;
    public float healthyImmunePercent;
    public float healthySusceptiblePercent;
    public float apeTotalAlivePopulation;
    public float apeH2I;
    public float apeI2D;
    public float apeH2D;
    public float apePercCaptivity;
    public float apeHealthyPercent;
    public float apeInfectedPercent;
    public float apeDeadPercent;
    public float immuneH2D;
    public float susceptibleH2D;
    public float apePriorityLevelLocal;
    public float apePriorityLevelLocalRaw;
    public float apeActivityLevel;
    public int apeStatusRampage;
    public int daysSinceLocalDrone;
    public int apeHiddenCounter;
    public int apeRampageCounter;
    public int apeFirstInfectionEffectDone;
    public float apeSuitability;
    public int masterLabFlag;
    public int apeRampageMission;
    public float localApeInfectiousness;
    public float localApeLethality;
    public float apePopMod;
    public float apeInfectionRate;
    public float humanStrength;
    public float localApeStrength;
    public float apeActivityImpact;
    public int apeColonyBubbleCounter;
    public int droneAttackSuccessFlag;
    public float localDroneCounter;

    // LocalDisease's virtual model (cure, vampire and misinformation modes).
    public float vampireUnderAttackFlag;
    public float vampirePresenceCounter;
    public ECastleState castleState;
    public float fortDestroyedCounter;
    public float fortResearchDays;
    public float fortRebuildDelay;
    public int _vampireSpawn;
    public float fortHealth;
    public float fortHealthMax;
    public int consumeFlag;
    public int lastConsumeTurn;
    public int castleBubbleCounter;
    public float localVampireActivity;
    public int vampireObituaryCount;
    public int numberDeadVampires;
    public int castleObituaryCount;
    public int vampireBirthCount;
    public int fortAttackFailedFlag;
    public int droneTargetFlag;
    public int daysTillActive;
    public float vampireHealthDamage;
    public float H2DAdditional;
    public int _peopleAttackVampire;
    public int _castleBubbleShowing;
    public float localDeadBodyTransmission;
    public float fakeNewsWinRollout;
    public int framesWithoutHistory;
    public int _firstHistoryFrame;
    public long lastKnownInfectedCount;
    public int diseaseLength;
    public int temporalCounter;
    public float highestInfectedPercent;
    public int _hasIntel;
    public float authority;
    public float vehicleInfectionBoostChance;
    public float overflowLocalLethality;
    public float capacityOverflowTime;
    public float localCureProgress;
    public float standardLocalPriority;
    public float connectedLocalPriority;
    public float paranoia;
    public float capacityOverload;
    public float teamMedicalCapacityMod;
    public float actualBaseInfluence;
    public float actualMedicalCapacity;
    public float buriedDeadPercent;
    public float societyUnrest;
    public float economy;
    public float economyMAX;
    public float lowestEconomy;
    public float economyDamage;
    public float economyDefense;
    public float diseaseUnrest;
    public int _dark;
    public int tempLockdownTimer;
    public int _forceCloseLandBorders;
    public int _forceCloseAirBorders;
    public int _forceClosePortBorders;
    public int turnVehicleArrived;
    public float localMedicalAidCapacityMod;
    public float localTempLockdownPriorityMulti;
    public float lockdownDamagePublicOrder;
    public float localInfectivityReductionMod;
    public float localInfectivityReductionPerc;
    public float localContactTracingPop;
    public float contactTracingRampUp;
    public float ctFailureChance;
    public int _selfDiscovered;
    public float tempLocalPriorityMultiplier;
    public float tempConnectedLocalPriorityMultiplier;
    public float localNewInfectedGUI;
    public float govActionOddsMulti;
    public float lockdownAACount;
    public int _lockdownAAActive;
    public int _lockdownAAUpgraded;
    public int lockdownAACashback;
    public int _supportActive;
    public int supportTimer;
    public int supportAACashback;
    public int _hasTeam;
    public int teamTurnsSinceArrived;
    public float localInfectionRate;
    public float infectionRateToday;
    public float infectionRateYesterday;
    public float localEstimatedDeathRate;
    public int numDeadBubbles;
    public int _isRussia;
    public int _hasInfectedConnection;
    public int authLossStatusCounter;
    public float localAuthLossInfected;
    public float localAuthLossDead;
    public float totalLocalAuthLoss;
    public int controlLossPulse;
    public int _contactTracingOverride;
    public int _landBorderOverride;
    public int _airportOverride;
    public int _portOverride;
    public int _lockdownOverride;
    public int _borderOrLockdownOverride;
    public float compliance;
    public float complianceMAX;
    public float complianceMAXTime;
    public float complianceMAXRand;
    public float compliancePercMod;
    public float unrestCooldown;
    public float unrestCooldownMod;
    public int _unrestActive;
    public int unrestDays;
    public float complianceDropLand;
    public float complianceDropAir;
    public float complianceDropSea;
    public float complianceDropLockdown;
    public float complianceMulti;
    public float complianceBefore;
    public float complianceRestingPoint;
    public int _complianceFalling;
    public float complianceIconScale;
    public float complianceBin;
    public Country.EGenericCountryFlag genericFlags;
    public float localPriorityTimeDelayed;
    public float complianceIconFiredAt;
    public int _fireComplianceIcon;
    public int infectedFromCountryNumber;
    public Country.EInfectionMethod infectionMethod;
    public int _hasTeamExpansion;

    /// <summary>
    /// Flags over the int fields above: any non-zero value reads as true, and writing stores 1 or 0.
    /// </summary>
    public bool isSuperCureCountry { get { return _isSuperCureCountry != 0; } set { _isSuperCureCountry = value ? 1 : 0; } }
    public bool isNexus { get { return _isNexus != 0; } set { _isNexus = value ? 1 : 0; } }
    public bool vampireSpawn { get { return _vampireSpawn != 0; } set { _vampireSpawn = value ? 1 : 0; } }
    public bool peopleAttackVampire { get { return _peopleAttackVampire != 0; } set { _peopleAttackVampire = value ? 1 : 0; } }
    public bool castleBubbleShowing { get { return _castleBubbleShowing != 0; } set { _castleBubbleShowing = value ? 1 : 0; } }
    public bool firstHistoryFrame { get { return _firstHistoryFrame != 0; } set { _firstHistoryFrame = value ? 1 : 0; } }
    public bool hasIntel { get { return _hasIntel != 0; } set { _hasIntel = value ? 1 : 0; } }
    public bool dark { get { return _dark != 0; } set { _dark = value ? 1 : 0; } }
    public bool forceCloseLandBorders { get { return _forceCloseLandBorders != 0; } set { _forceCloseLandBorders = value ? 1 : 0; } }
    public bool forceCloseAirBorders { get { return _forceCloseAirBorders != 0; } set { _forceCloseAirBorders = value ? 1 : 0; } }
    public bool forceClosePortBorders { get { return _forceClosePortBorders != 0; } set { _forceClosePortBorders = value ? 1 : 0; } }
    public bool selfDiscovered { get { return _selfDiscovered != 0; } set { _selfDiscovered = value ? 1 : 0; } }
    public bool lockdownAAActive { get { return _lockdownAAActive != 0; } set { _lockdownAAActive = value ? 1 : 0; } }
    public bool lockdownAAUpgraded { get { return _lockdownAAUpgraded != 0; } set { _lockdownAAUpgraded = value ? 1 : 0; } }
    public bool supportActive { get { return _supportActive != 0; } set { _supportActive = value ? 1 : 0; } }
    public bool hasTeam { get { return _hasTeam != 0; } set { _hasTeam = value ? 1 : 0; } }
    public bool isRussia { get { return _isRussia != 0; } set { _isRussia = value ? 1 : 0; } }
    public bool hasInfectedConnection { get { return _hasInfectedConnection != 0; } set { _hasInfectedConnection = value ? 1 : 0; } }
    public bool contactTracingOverride { get { return _contactTracingOverride != 0; } set { _contactTracingOverride = value ? 1 : 0; } }
    public bool landBorderOverride { get { return _landBorderOverride != 0; } set { _landBorderOverride = value ? 1 : 0; } }
    public bool airportOverride { get { return _airportOverride != 0; } set { _airportOverride = value ? 1 : 0; } }
    public bool portOverride { get { return _portOverride != 0; } set { _portOverride = value ? 1 : 0; } }
    public bool lockdownOverride { get { return _lockdownOverride != 0; } set { _lockdownOverride = value ? 1 : 0; } }
    public bool borderOrLockdownOverride { get { return _borderOrLockdownOverride != 0; } set { _borderOrLockdownOverride = value ? 1 : 0; } }
    public bool unrestActive { get { return _unrestActive != 0; } set { _unrestActive = value ? 1 : 0; } }
    public bool complianceFalling { get { return _complianceFalling != 0; } set { _complianceFalling = value ? 1 : 0; } }
    public bool fireComplianceIcon { get { return _fireComplianceIcon != 0; } set { _fireComplianceIcon = value ? 1 : 0; } }
    public bool hasTeamExpansion { get { return _hasTeamExpansion != 0; } set { _hasTeamExpansion = value ? 1 : 0; } }
}
