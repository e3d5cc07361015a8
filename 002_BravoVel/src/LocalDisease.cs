/*
 * Holds one disease's per-country state and runs the abilities and the xenolith daily update that
 * act on it. Subclasses supply the abstract serialized properties and GameUpdate, while the
 * virtual ones are plain auto-properties. Each instance is bound to a Country through the country
 * setter and to its Disease through the non-serialized disease field, and nearly every method
 * reads and writes both, plus World.instance, which takes the vehicles, bonus icons and news items
 * created here. GameUpdate_Xenolith recomputes percentages and rates, launches travel vehicles,
 * moves people between the healthy, infected, dead and zombie pools through
 * Country.TransferPopulation, and calls the country's own update last. Most active-ability methods
 * spend evo points and then trigger effects, and several Trigger methods recurse into neighbouring
 * countries' instances.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public abstract class LocalDisease
{
	/// <summary>
	/// Several unrelated checks reuse this value. It is the alignment-duration floor under
	/// field_persistence, the cure plane needs turnsSinceBluePlane above this plus one (21), and
	/// SpawnXenolithTeam counts births only after this turn, so changing it shifts all three.
	/// </summary>
	private const int EXTENDED_ALIGNMENT_DURATION = 20;

	public float customLocalVariable1;

	public float customLocalVariable2;

	public float customLocalVariable3;

	public float customLocalVariable4;

	public float customLocalVariable5;

	public float customLocalVariable6;

	#region Model Serialized
	/// <summary>
	/// GetIndex combines it with countryNumber.
	/// </summary>
	public abstract int diseaseID { get; set; }

	/// <summary>
	/// Number of the country this applies to.
	/// </summary>
	public abstract int countryNumber { get; set; }

	public abstract long killedPopulation { get; set; }

	/// <summary>
	/// Backing store for controlledInfected. Write through that property so its negative-value
	/// clamp applies.
	/// </summary>
	public abstract long _controlledInfected { get; set; }

	public abstract long zombie { get; set; }

	/// <summary>
	/// Added to controlledInfected in allInfected. Unlike the controlled count it has no clamp on
	/// write.
	/// </summary>
	public abstract long uncontrolledInfected { get; set; }

	/// <summary>
	/// The prev* values are snapshots taken near the end of GameUpdate_Xenolith. The next update
	/// subtracts them from the current totals and adds the differences to the disease-wide per-turn
	/// counters.
	/// </summary>
	public abstract long prevKilled { get; set; }

	public abstract long prevInfected { get; set; }

	public abstract long prevZombie { get; set; }

	public abstract long prevInfectedApes { get; set; }

	public abstract float localPriority { get; set; }

	public abstract float localBonusPriority { get; set; }

	public abstract float localCureResearch { get; set; }

	/// <summary>
	/// Percentage of global cure allocated here
	/// </summary>
	public abstract float cureResearchAllocation { get; set; }

	/// <summary>
	/// Counts consecutive xenolith updates in which localPriority was above zero, and returns to
	/// zero on the first update where it is not.
	/// </summary>
	public abstract float localPriorityCounter { get; set; }

	public abstract float localInfectiousness { get; set; }

	public abstract float localSeverity { get; set; }

	public abstract float localLethality { get; set; }

	public abstract float localCorpseTransmission { get; set; }

	public abstract float localInfectedPercent { get; set; }

	public abstract float deadPercent { get; set; }

	public abstract float infectedPercent { get; set; }

	public abstract float zombiePercent { get; set; }

	/// <summary>
	/// Extra healthy-to-infected amount added to H2I in the next xenolith transfer and then reset
	/// to zero. deadPopulationOverride works the same way on top of I2D.
	/// </summary>
	public abstract float infectedPopulationOverride { get; set; }

	public abstract float deadPopulationOverride { get; set; }

	public abstract float maxDeadChangePerTurn { get; set; }

	/// <summary>
	/// Per-update transfer amounts, named source-to-destination. GameUpdate_Xenolith passes H2I as
	/// HEALTHY to INFECTED, I2D as INFECTED to DEAD, D2Z as DEAD to ZOMBIE, I2Z as INFECTED to
	/// ZOMBIE, H2Z as HEALTHY to ZOMBIE, Z2D as ZOMBIE to DEAD and H2D as HEALTHY to DEAD.
	/// </summary>
	public abstract float H2I { get; set; }

	public abstract float I2D { get; set; }

	public abstract float D2Z { get; set; }

	public abstract float I2Z { get; set; }

	public abstract float H2Z { get; set; }

	public abstract float H2D { get; set; }

	public abstract float Z2D { get; set; }

	/// <summary>
	/// Each *Override is added to its matching rate when the transfer runs and is then set back to
	/// zero in the same update, so a value written here applies to one update only. Z2DOverride is
	/// first raised to at least zero.
	/// </summary>
	public abstract float D2ZOverride { get; set; }

	public abstract float I2ZOverride { get; set; }

	public abstract float H2ZOverride { get; set; }

	public abstract float H2DOverride { get; set; }

	public abstract float Z2DOverride { get; set; }

	public abstract float cureRollout { get; set; }

	/// <summary>
	/// Set each xenolith update: 1 with open borders, 0.05 with closed ones, or 0.6 ×
	/// closedBordersSpreadEnhance when that enhance is at least 1. Land spread multiplies the two
	/// countries' values, so one closed side cuts the factor from 1 to 0.05.
	/// </summary>
	public abstract float borderStatusValue { get; set; }

	/// <summary>
	/// Counts xenolith updates in the super-cure country since the last cure plane. It is reset
	/// when the launch roll succeeds, even if no target is found.
	/// </summary>
	public abstract int turnsSinceBluePlane { get; set; }

	public abstract bool isSuperCureCountry { get; set; }

	public abstract bool isNexus { get; set; }

	/// <summary>
	/// Reset by Reanimate, UseZombieSummon and each horde spawn. DrawZombiesFromNeighbours launches
	/// a horde only once a neighbour's counter reaches a random 3 or 4.
	/// </summary>
	public abstract int zombieInactivityCounter { get; set; }

	public abstract float localZombieCombatStrength { get; set; }

	public abstract float localZombieCombatStrengthMax { get; set; }

	public abstract float localZombieDecayMultiplier { get; set; }

	public abstract float localZombieDecayOverride { get; set; }

	public abstract float maxDecayChangePerTurn { get; set; }

	/// <summary>
	/// Copied from the country in the country setter and again at the end of every xenolith update.
	/// Shatter and infected-percent maths divide by it.
	/// </summary>
	public abstract long originalPopulation { get; set; }

	public abstract long uninfectedPopulation { get; set; }

	/// <summary>
	/// The three flask counts are recomputed together at the end of each xenolith update. broken +
	/// researched + empty always equals the orange count computed there.
	/// </summary>
	public abstract int flaskBroken { get; set; }

	public abstract int flaskResearched { get; set; }

	public abstract int flaskEmpty { get; set; }

	public abstract float I2DAdditional { get; set; }

	public abstract long apeHealthyPopulation { get; set; }

	public abstract long apeDeadPopulation { get; set; }

	public abstract long apeInfectedPopulation { get; set; }

	public abstract float healthyImmunePercent { get; set; }

	public abstract float healthySusceptiblePercent { get; set; }

	public abstract float apeTotalAlivePopulation { get; set; }

	public abstract float apeH2I { get; set; }

	public abstract float apeI2D { get; set; }

	public abstract float apeH2D { get; set; }

	public abstract float apePercCaptivity { get; set; }

	public abstract float apeHealthyPercent { get; set; }

	public abstract float apeInfectedPercent { get; set; }

	public abstract float apeDeadPercent { get; set; }

	public abstract float immuneH2D { get; set; }

	public abstract float susceptibleH2D { get; set; }

	public abstract float apePriorityLevelLocal { get; set; }

	public abstract float apePriorityLevelLocalRaw { get; set; }

	public abstract float apeActivityLevel { get; set; }

	/// <summary>
	/// UseApeRampage sets it to 1. DrawApesFromNeighbours skips any source country whose value is
	/// 1.
	/// </summary>
	public abstract int apeStatusRampage { get; set; }

	public abstract int daysSinceLocalDrone { get; set; }

	public abstract int apeHiddenCounter { get; set; }

	public abstract int apeRampageCounter { get; set; }

	public abstract int apeFirstInfectionEffectDone { get; set; }

	public abstract float apeSuitability { get; set; }

	public abstract int masterLabFlag { get; set; }

	/// <summary>
	/// UseApeRampage picks 1, 2 or 3 by the first condition that matches. When none matches, the
	/// previous value stays.
	/// </summary>
	public abstract int apeRampageMission { get; set; }

	public abstract float localApeInfectiousness { get; set; }

	public abstract float localApeLethality { get; set; }

	public abstract float apePopMod { get; set; }

	public abstract float apeInfectionRate { get; set; }

	public abstract float humanStrength { get; set; }

	public abstract float localApeStrength { get; set; }

	public abstract float apeActivityImpact { get; set; }

	public abstract int apeColonyBubbleCounter { get; set; }

	public abstract int droneAttackSuccessFlag { get; set; }

	/// <summary>
	/// CreateDrone zeroes it here and then halves it in every country, which leaves this country's
	/// value at zero.
	/// </summary>
	public abstract float localDroneCounter { get; set; }

	public abstract void GameUpdate();

	public abstract float GetPublicOrderEffect();

	/// <summary>
	/// Alias for zombie. In cure mode, HasTeams and NumTeams read this count as the number of
	/// teams.
	/// </summary>
	public long zombiePopulation
	{
		get
		{
			return this.zombie;
		}
		set
		{
			this.zombie = value;
		}
	}

	public bool isSuperCure
	{
		get
		{
			return this.isSuperCureCountry;
		}
		set
		{
			this.isSuperCureCountry = value;
		}
	}

	/// <summary>
	/// The localZ* properties are shorter names that read and write the same abstract storage as
	/// the localZombie* properties.
	/// </summary>
	public float localZCombatStrength
	{
		get
		{
			return this.localZombieCombatStrength;
		}
		set
		{
			this.localZombieCombatStrength = value;
		}
	}

	public float localZCombatStrengthMax
	{
		get
		{
			return this.localZombieCombatStrengthMax;
		}
		set
		{
			this.localZombieCombatStrengthMax = value;
		}
	}

	public float localZDecayMultiplier
	{
		get
		{
			return this.localZombieDecayMultiplier;
		}
		set
		{
			this.localZombieDecayMultiplier = value;
		}
	}

	public float localZDecayOverride
	{
		get
		{
			return this.localZombieDecayOverride;
		}
		set
		{
			this.localZombieDecayOverride = value;
		}
	}

	public virtual float vampireUnderAttackFlag { get; set; }

	public virtual float vampirePresenceCounter { get; set; }

	/// <summary>
	/// Change it through ChangeCastleStateF or ChangeCastleState so the world view and the castle
	/// counters follow. HasCastle is true only for CASTLE_ALIVE.
	/// </summary>
	public virtual ECastleState castleState { get; set; }

	public virtual float fortDestroyedCounter { get; set; }

	public virtual float fortResearchDays { get; set; }

	public virtual float fortRebuildDelay { get; set; }

	public virtual bool vampireSpawn { get; set; }

	public virtual float fortHealth { get; set; }

	public virtual float fortHealthMax { get; set; }

	/// <summary>
	/// UseBloodRage toggles it between 0 and 1. Any positive value counts as on and is cleared by
	/// the next toggle.
	/// </summary>
	public virtual int consumeFlag { get; set; }

	public virtual int lastConsumeTurn { get; set; }

	public virtual int castleBubbleCounter { get; set; }

	public virtual float localVampireActivity { get; set; }

	public virtual int vampireObituaryCount { get; set; }

	public virtual int numberDeadVampires { get; set; }

	/// <summary>
	/// Raised once for each transition into CASTLE_DESTROYED handled by ChangeCastleStateF.
	/// </summary>
	public virtual int castleObituaryCount { get; set; }

	public virtual int vampireBirthCount { get; set; }

	public virtual int fortAttackFailedFlag { get; set; }

	public virtual int droneTargetFlag { get; set; }

	public virtual int daysTillActive { get; set; }

	public virtual float vampireHealthDamage { get; set; }

	public virtual float H2DAdditional { get; set; }

	public virtual bool peopleAttackVampire { get; set; }

	public virtual bool castleBubbleShowing { get; set; }

	public virtual float localDeadBodyTransmission { get; set; }

	public virtual float fakeNewsWinRollout { get; set; }

	public virtual int framesWithoutHistory { get; set; }

	public virtual bool firstHistoryFrame { get; set; }

	public virtual long lastKnownInfectedCount { get; set; }

	public virtual int diseaseLength { get; set; }

	public virtual int temporalCounter { get; set; }

	public TemporalBuckets infectedTemporal = new TemporalBuckets(0x15);

	/// <summary>
	/// infectedWeekly and deadWeekly compare the current percentages with Oldest() of these two
	/// averages.
	/// </summary>
	public MovingAverage infectedPercWeeklyChange = new MovingAverage(7, 0f);

	public MovingAverage deadPercWeeklyChange = new MovingAverage(7, 0f);

	public RollingHistory historyInfectedPerc = new RollingHistory(0x19, 200, 5);

	public RollingHistory historyLocalInfectionRate = new RollingHistory(0x19, 200, 5);

	public RollingHistory historyDeathRate = new RollingHistory(0x19, 200, 5);

	public RollingHistory historyCompilance = new RollingHistory(0x19, 200, 5);


	/// <summary>
	/// Running maximum of infectedPercent, raised in each xenolith update and never lowered in this
	/// class.
	/// </summary>
	public virtual float highestInfectedPercent { get; set; }

	public virtual bool hasIntel { get; set; }

	public virtual float authority { get; set; }

	public virtual float vehicleInfectionBoostChance { get; set; }

	public virtual float overflowLocalLethality { get; set; }

	public virtual float capacityOverflowTime { get; set; }

	public virtual float localCureProgress { get; set; }

	public virtual float standardLocalPriority { get; set; }

	public virtual float connectedLocalPriority { get; set; }

	public virtual float paranoia { get; set; }

	public virtual float capacityOverload { get; set; }

	public virtual float teamMedicalCapacityMod { get; set; }

	public virtual float actualBaseInfluence { get; set; }

	public virtual float actualMedicalCapacity { get; set; }

	public virtual float buriedDeadPercent { get; set; }

	public virtual float societyUnrest { get; set; }

	public virtual float economy { get; set; }

	public virtual float economyMAX { get; set; }

	public virtual float lowestEconomy { get; set; }

	public virtual float economyDamage { get; set; }

	public virtual float economyDefense { get; set; }

	public virtual float diseaseUnrest { get; set; }

	public virtual bool dark { get; set; }

	public virtual int tempLockdownTimer { get; set; }

	public virtual bool forceCloseLandBorders { get; set; }

	public virtual bool forceCloseAirBorders { get; set; }

	public virtual bool forceClosePortBorders { get; set; }

	public virtual int turnVehicleArrived { get; set; }

	public virtual float localMedicalAidCapacityMod { get; set; }

	public virtual float localTempLockdownPriorityMulti { get; set; }

	public virtual float lockdownDamagePublicOrder { get; set; }

	public virtual float localInfectivityReductionMod { get; set; }

	public virtual float localInfectivityReductionPerc { get; set; }

	public virtual float localContactTracingPop { get; set; }

	public virtual float contactTracingRampUp { get; set; }

	public virtual float ctFailureChance { get; set; }

	public virtual bool selfDiscovered { get; set; }

	public virtual float tempLocalPriorityMultiplier { get; set; }

	public virtual float tempConnectedLocalPriorityMultiplier { get; set; }

	public virtual float localNewInfectedGUI { get; set; }

	public virtual float govActionOddsMulti { get; set; }

	public virtual float lockdownAACount { get; set; }

	public virtual bool lockdownAAActive { get; set; }

	public virtual bool lockdownAAUpgraded { get; set; }

	public virtual int lockdownAACashback { get; set; }

	public virtual bool supportActive { get; set; }

	public virtual int supportTimer { get; set; }

	public virtual int supportAACashback { get; set; }

	public virtual bool hasTeam { get; set; }

	public virtual int teamTurnsSinceArrived { get; set; }

	public virtual float localInfectionRate { get; set; }

	public virtual float infectionRateToday { get; set; }

	public virtual float infectionRateYesterday { get; set; }

	public virtual float localEstimatedDeathRate { get; set; }

	public virtual int numDeadBubbles { get; set; }

	public virtual bool isRussia { get; set; }

	public virtual bool hasInfectedConnection { get; set; }

	public virtual int authLossStatusCounter { get; set; }

	public virtual float localAuthLossInfected { get; set; }

	public virtual float localAuthLossDead { get; set; }

	public virtual float totalLocalAuthLoss { get; set; }

	public virtual int controlLossPulse { get; set; }

	public virtual bool contactTracingOverride { get; set; }

	public virtual bool landBorderOverride { get; set; }

	public virtual bool airportOverride { get; set; }

	public virtual bool portOverride { get; set; }

	public virtual bool lockdownOverride { get; set; }

	public virtual bool borderOrLockdownOverride { get; set; }

	/// <summary>
	/// GiveEconomicAid moves it toward complianceMAX and never leaves it above that ceiling.
	/// </summary>
	public virtual float compliance { get; set; }

	public virtual float complianceMAX { get; set; }

	public virtual float complianceMAXTime { get; set; }

	public virtual float complianceMAXRand { get; set; }

	public virtual float compliancePercMod { get; set; }

	public virtual float unrestCooldown { get; set; }

	public virtual float unrestCooldownMod { get; set; }

	public virtual bool unrestActive { get; set; }

	public virtual int unrestDays { get; set; }

	public virtual float complianceDropLand { get; set; }

	public virtual float complianceDropAir { get; set; }

	public virtual float complianceDropSea { get; set; }

	public virtual float complianceDropLockdown { get; set; }

	public virtual float complianceMulti { get; set; }

	public virtual float complianceBefore { get; set; }

	public virtual float complianceRestingPoint { get; set; }

	public virtual bool complianceFalling { get; set; }

	public virtual float complianceIconScale { get; set; }

	public virtual float complianceBin { get; set; }

	/// <summary>
	/// Bit field. HasFlag tests it, and AddFlag and SpawnColoredBubble set bits in it.
	/// </summary>
	public virtual Country.EGenericCountryFlag genericFlags { get; set; }

	/// <summary>
	/// Holds action ids. Not serialized, so it starts empty on every new instance. Because it is a
	/// set, taking the same action twice stores one entry, and one removal clears it.
	/// </summary>
	[System.NonSerializedAttribute()]
	public System.Collections.Generic.HashSet<string> actionsTaken = new System.Collections.Generic.HashSet<string>();

	public virtual float localPriorityTimeDelayed { get; set; }

	public virtual float complianceIconFiredAt { get; set; }

	public virtual bool fireComplianceIcon { get; set; }

	/// <summary>
	/// True when any bit of flag is set. For a combined flag A|B, a genericFlags value holding only
	/// A already returns true.
	/// </summary>
	public bool HasFlag(Country.EGenericCountryFlag flag)
	{
		return (flag & this.genericFlags) != (Country.EGenericCountryFlag)0;
	}

	/// <summary>
	/// Sets bits with OR, so adding a flag that is already present changes nothing. Nothing here
	/// clears bits.
	/// </summary>
	public void AddFlag(Country.EGenericCountryFlag flag)
	{
		this.genericFlags |= flag;
	}


	/// <summary>
	/// -1 means no source country. infectedFromCountry keeps this number and its cached Country in
	/// step.
	/// </summary>
	public virtual int infectedFromCountryNumber { get; set; }

	public virtual Country.EInfectionMethod infectionMethod { get; set; }


	public virtual bool hasTeamExpansion { get; set; }

	/// <summary>
	/// Compares object references, so country and disease must both be set.
	/// </summary>
	public virtual bool isDrillZeroCountry
	{
		get
		{
			return this.country == this.disease.drillZeroCountry;
		}
	}

	#endregion Model Serialized

	/// <summary>
	/// Combines the two ids into one key. For example, disease 3 and country 45 give 3045. Keys
	/// stay distinct only while countryNumber is between 0 and 999.
	/// </summary>
	public virtual int GetIndex()
	{
		return this.diseaseID * 1000 + this.countryNumber;
	}

	/// <summary>
	/// Lazily resolves the country from infectedFromCountryNumber through World.instance and caches
	/// it. With the number at -1 the getter returns the cache as it is.
	/// </summary>
	public Country infectedFromCountry
	{
		get
		{
			// The lookup runs only while the cache is empty, so a cached Country is not refreshed
			// when the number later changes directly.
			if (this._infectedFromCountry == null && this.infectedFromCountryNumber != -1)
				this._infectedFromCountry = World.instance.GetCountry(this.infectedFromCountryNumber);
			return this._infectedFromCountry;
		}

		set
		{
			// Setting null also sets the number to -1, so the getter will not look it up again.
			this._infectedFromCountry = value;
			if (this._infectedFromCountry != null)
				this.infectedFromCountryNumber = this._infectedFromCountry.countryNumber;
			else
				this.infectedFromCountryNumber = -1;
		}
	}
	/// <summary>
	/// Tests the field that SpawnColoredBubble sets, not the genericFlags bits.
	/// </summary>
	public bool IsColouredBubbleVisible()
	{
		return this.mColoredBubble != Country.EGenericCountryFlag.None;
	}
	/// <summary>
	/// Percent change against the oldest sample. For example, oldest 0.02 and current 0.03 give 50.
	/// Returns 0 when the oldest sample is 0, which avoids dividing by zero.
	/// </summary>
	public float infectedWeekly
	{
		get
		{
			return this.infectedPercWeeklyChange.Oldest() != 0f ? (this.infectedPercent - this.infectedPercWeeklyChange.Oldest()) / this.infectedPercWeeklyChange.Oldest() * 100f : 0f;
		}
	}

	/// <summary>
	/// Same formula as infectedWeekly, using deadPercent and its own average.
	/// </summary>
	public float deadWeekly
	{
		get
		{
			return this.deadPercWeeklyChange.Oldest() != 0f ? (this.deadPercent - this.deadPercWeeklyChange.Oldest()) / this.deadPercWeeklyChange.Oldest() * 100f : 0f;
		}
	}

	public bool isHeadquarters
	{
		get
		{
			return this.country == this.disease.hqCountry;
		}
	}

	/// <summary>
	/// Last bubble type passed to SpawnColoredBubble. None means no coloured bubble.
	/// </summary>
	public Country.EGenericCountryFlag mColoredBubble = Country.EGenericCountryFlag.None;

	/// <summary>
	/// World.instance.DiseaseTurn at the time of the last SpawnColoredBubble call.
	/// </summary>
	public int mColoredBubbleLastCreated;
	public Country.EGenericCountryFlag mCountryStatusIcon = Country.EGenericCountryFlag.None;
	public bool applyDotLimiter = true;

	public virtual float weakestVampireHealth { get; set; }

	/// <summary>
	/// Trigger property. Reads always return false. Assigning true asks the disease to create a
	/// vampire here, and assigning false does nothing.
	/// </summary>
	public bool CustomCreateVampire
	{
		get
		{
			return false;
		}
		set
		{
			if (value == true)
			{
				this.disease.CustomCreateVampire(this.country);
			}
		}
	}

	/// <summary>
	/// Trigger property. Reads return 0, and every assignment forwards the value to
	/// disease.CustomHealVampires for this country.
	/// </summary>
	public float CustomHealVampires
	{
		get
		{
			return 0f;
		}
		set
		{
			this.disease.CustomHealVampires(this.country, value);
		}
	}

	/// <summary>
	/// Trigger property. Reads always return false, and assigning true forces a ZCom spawn here
	/// through the disease.
	/// </summary>
	public bool CustomSpawnZComFort
	{
		get
		{
			return false;
		}
		set
		{
			if (value == true)
			{
				this.disease.CustomForceZComSpawn(this.country);
			}
		}
	}

	/// <summary>
	/// Not serialized, so it must be assigned after loading. Almost every method dereferences it.
	/// </summary>
	[System.NonSerializedAttribute()]
	public Disease disease;

	private Country _country;

	private Country _infectedFromCountry;
	public bool infectBonusShown;
	public bool deadBonusShown;
	public bool hasApeColonyBubble;
	public bool hasDrone;
	public bool labCureBubbleVisible;
	public int lastLabBubbleTurn;
	public Vector3? castlePosition;
	/// <summary>
	/// Built lazily by PrepareDijkstra. Other instances read it in DrawZombiesFromNeighbours and
	/// skip any instance whose finder was never prepared.
	/// </summary>
	protected PathFindingDijkstra pathFinder;
	/// <summary>
	/// Assigning a country copies its number and original population and recomputes
	/// uninfectedPopulation. Assigning null only sets countryNumber to -1 and leaves the other
	/// copied values as they were.
	/// </summary>
	public Country country
	{
		get
		{
			return this._country;
		}

		set
		{
			this._country = value;
			if (this._country != null)
			{
				this.countryNumber = this._country.countryNumber;
				this.originalPopulation = this._country.originalPopulation;
				// Uses this instance's allInfected together with the country's zombie and dead
				// totals. For example, 1000 original, 100 infected, 20 zombie and 30 dead give
				// 850.
				this.uninfectedPopulation = this.country.originalPopulation - (this.allInfected + this.country.totalZombie + this.country.totalDead);
			}
			else
				this.countryNumber = -1;
		}
	}

	/// <summary>
	/// Delegates to the country, so it throws if country is unset.
	/// </summary>
	public virtual float healthyPercent {
		get {
			return country.healthyPercent;
		}
	}

	public virtual long healthyPopulation {
		get {
			return country.healthyPopulation;
		}
	}

	/// <summary>
	/// Write-only shortcut that always forces the change, even when the state is unchanged.
	/// </summary>
	public ECastleState ChangeCastleState
	{
		set { ChangeCastleStateF(value, true); }
	}

	/// <summary>
	/// Does nothing when the state is unchanged, unless force is true. Because force skips the
	/// equality check, every forced CASTLE_DESTROYED call raises the obituary count and lowers
	/// disease.castleNumber again.
	/// </summary>
	public void ChangeCastleStateF(ECastleState state, bool force = false)
	{
		if(this.castleState != state || force)
		{
			this.castleState = state;

			// The world view is updated before the destroyed-state bookkeeping below.
			World.instance.UpdateCastle(this);

			//Keep track for decrementing the castle count when this castle is eventually destroyed
			if (state == ECastleState.CASTLE_DESTROYED)
			{
				this.castleObituaryCount++;

				this.disease.castleNumber--;
			}
		}
	}

	/// <summary>
	/// Alias for allInfected.
	/// </summary>
	public long infectedPopulation
	{
		get
		{
			return this.allInfected;
		}
	}

	/// <summary>
	/// Sum of both infected pools read through their properties.
	/// </summary>
	public long allInfected
	{
		get
		{
			return this.controlledInfected + this.uncontrolledInfected;
		}
	}

	public long controlledInfected
	{
		get
		{
			return this._controlledInfected;
		}

		// Example: with 500 stored, writing -3 stores 0. With a negative value already stored, the
		// negative value written is kept as it is.
		set
		{
			//if we have a valid value, and then call operation (like (value = long.max - _controlledInfected) for controlleInfectedPercent override)
			//We need to protect the long variable from overflow
			if (this._controlledInfected >= 0 && value < 0)
				this._controlledInfected = 0;
			else
				this._controlledInfected = value;
		}
	}

	/// <summary>
	/// Computed live from the country's totals, unlike uninfectedPopulation, which is a stored
	/// snapshot.
	/// </summary>
	public long uninfected
	{
		get
		{
			return this.country.originalPopulation - (this.allInfected + this.country.totalZombie + this.country.totalDead);
		}
	}

	/// <summary>
	/// Needs disease.nexus to be set.
	/// </summary>
	public bool isNexusContinent
	{
		get
		{
			return this.country.continentType == this.disease.nexus.continentType;
		}
	}

	/// <summary>
	/// Launches a drone vehicle over this country and resets the drone counters. The attack timer
	/// is (15 + IntRand(5, 10)) × (1 + 3 × apeSurvival). For example, a roll of 7 with apeSurvival
	/// 0.5 gives 22 × 2.5 = 55.
	/// </summary>
	public void CreateDrone()
	{
		Vehicle v = Vehicle.Create();

		v.type = Vehicle.EVehicleType.Drone;
		v.subType = Vehicle.EVehicleSubType.Normal;
		v.actingDisease = this.disease;
		v.SetRoute(this.country, this.country);
		v.droneAttackTimer = (15 + ModelUtils.IntRand(5, 10)) * (1f + this.disease.apeSurvival * 3f);
		// The colony launch point needs a colony and a random 0.05–1.2 roll above apeSurvival ×
		// apeInfectedPercent. A higher product makes a colony launch less likely.
		if (this.country.hasApeColony && ModelUtils.FloatRand(0.05f, 1.2f) > this.disease.apeSurvival * this.apeInfectedPercent)
		{
			v.sourcePosition = this.country.apeColonyPosition;
			v.currentPosition = v.sourcePosition;

			//We drone from home, reset drone cooldown
			this.disease.daysSinceGlobalDrone = 0;
			v.circleRadius = 20;
		}
		else if (this.country.apeHordeMoving)
		{
			Vehicle horde = World.instance.GetHordeFromCountry(this.country);
			// Positions are copied only when a horde exists and has a source position. The global
			// cooldown is reset in either case.
			if (horde != null && horde.sourcePosition != null)
			{
				v.sourcePosition = new Vector3(horde.sourcePosition.Value.x, horde.sourcePosition.Value.y,
					horde.sourcePosition.Value.z);
				v.currentPosition = v.sourcePosition;
			}

			//We drone from home, reset drone cooldown
			this.disease.daysSinceGlobalDrone = 0;
			v.circleRadius = 23;
		}
		else
		{
			// With no colony or moving horde, the global drone cooldown is shortened instead of
			// reset: min(30, days × 0.4). For example, 50 gives 20 and 100 gives 30.
			this.disease.daysSinceGlobalDrone = (int)Mathf.Min(30f, this.disease.daysSinceGlobalDrone * 0.4f);
			v.circleRadius = 24;
		}

		World.instance.AddVehicle(v);
		this.daysSinceLocalDrone = 0;
		this.localDroneCounter = 0;
		this.droneAttackSuccessFlag = 1;
		// Halves every country's counter, including this one's, which was just zeroed. Each
		// country must return a LocalDisease for this disease.
		foreach (Country c in World.instance.countries)
		{
			c.GetLocalDisease(this.disease).localDroneCounter *= 0.5f;
		}

		this.hasDrone = true;
	}

	/// <summary>
	/// Same formula as Reanimate but with no side effects. For example, 10,000 dead × reanimateSize
	/// 0.25 gives 2,500.
	/// </summary>
	public long GetReanimateValue()
	{
		return (long)(this.country.deadPopulation * this.disease.reanimateSize);
	}

	// Reanimate dead to zombifies, return the number of bodies consumed
	public long Reanimate()
	{
		// Moves dead to zombie, resets decay to 1 and adds the reanimate strength bonus. Human
		// defences then drop harder when the batch is large relative to the healthy population.
		long deadSacrificeNum = (long)(this.country.deadPopulation * this.disease.reanimateSize);
		this.country.TransferPopulation(deadSacrificeNum, Country.EPopulationType.DEAD, this.disease, Country.EPopulationType.ZOMBIE, 0);
		this.localZombieDecayMultiplier = 1f;
		this.localZombieCombatStrength = this.localZombieCombatStrength + this.disease.reanimateZombieCombatStrengthMod;

		//Reanimate is catastrophic for humans and zombies. Reset all humand defence 
		this.zombieInactivityCounter = 0;
		// Threshold is healthy × 0.00005. For example, 2,000,000 healthy gives 100. Above it,
		// victories are divided by 1.5 and strength by 1.3. Otherwise both are divided by 1.1.
		if (deadSacrificeNum > (long)(this.country.healthyPopulation * 0.00005))
		{
			this.country.battleVictoryCount = this.country.battleVictoryCount / 1.5f;
			this.country.localHumanCombatStrength = Mathf.Max(0, this.country.localHumanCombatStrength / 1.3f);
		}
		else
		{
			this.country.battleVictoryCount = this.country.battleVictoryCount / 1.1f;
			this.country.localHumanCombatStrength = Mathf.Max(0, this.country.localHumanCombatStrength / 1.1f);
		}

		return deadSacrificeNum;
	}

	/// <summary>
	/// Use the Ape Rampage ability.
	/// </summary>
	public void UseApeRampage()
	{
		// Resets the rampage counter and marks the rampage active before choosing the mission.
		this.apeRampageCounter = 0;
		this.apeStatusRampage = 1;

		// Mission precedence: an ape lab first (1), then healthy apes (2), then any remaining
		// people (3).
		if (this.country.hasApeLab)
		{
			this.apeRampageMission = 1;
		}
		else if (this.apeHealthyPopulation > 0)
		{
			this.apeRampageMission = 2;
		}
		else if (this.country.currentPopulation > 0)
		{
			this.apeRampageMission = 3;
		}
	}

	/// <summary>
	/// Guarded by hasApeColonyBubble, which ClickApeColonyBubble clears, so only one colony bubble
	/// exists per instance at a time.
	/// </summary>
	public void SpawnApeColonyBubble()
	{
		if (!this.hasApeColonyBubble)
		{
			World.instance.AddBonusIcon(new BonusIcon(this.disease, this.country, BonusIcon.EBonusIconType.APE_COLONY));
			this.hasApeColonyBubble = true;
		}
	}
	public virtual void ClickCastleBubble(BonusIcon b)
	{
	}
	/// <summary>
	/// Turns the infected ape count into evo points on a logistic-like scale from 1 to 10. For
	/// example, 25,000 apes give x 0.5 and ratio 0.0039/0.25, so log10 is -1.81, × 0.6 + 10 = 8.92,
	/// which rounds to 9. 500 apes give 0.41, which rounds to 0 and is clamped to 1.
	/// </summary>
	public void ClickApeColonyBubble(BonusIcon b)
	{
		float clampedInfected = 0;
		// The clamp keeps the log's numerator above zero and 1 - x above zero. With the upper
		// limit at 0.99, ratioDenominator is never zero.
		clampedInfected = Mathf.Clamp(this.apeInfectedPopulation / 50000f, 0.001f, 0.99f);
		// x to the eighth power. It shrinks fast for small colonies, which keeps the log very
		// negative until x nears 1.
		float ratioNumerator = clampedInfected * clampedInfected * clampedInfected * clampedInfected * clampedInfected * clampedInfected * clampedInfected * clampedInfected;
		float ratioDenominator = (1f - clampedInfected) * (1f - clampedInfected);
		if (ratioDenominator != 0)
		{
			float logresult = Mathf.Log10(ratioNumerator / ratioDenominator);
			logresult *= 0.6f;
			logresult = logresult + 10;
			logresult = Mathf.Round(logresult);
			logresult = Mathf.Clamp(logresult, 1, 10);
			// The easy-difficulty bonus is added after the clamp, so the value can reach 11.
			if (this.disease.difficulty < 1)
				logresult = logresult + 1;

			float reward = (int)logresult + this.disease.apeColonyBonusPoints;


			//Gene Check "Outbreak"
			var outbreakGeneBonus = this.disease.GetOutbreakGeneBonusValue(this.disease.apeColonyBonusPoints, 12439);
			// The awarded amount is logresult plus the floored colony bonus plus the gene bonus,
			// then truncated to an int when added.
			reward = (logresult + Mathf.Floor(this.disease.apeColonyBonusPoints) + outbreakGeneBonus);

			this.disease.evoPoints += (int)reward;
		}

		// Cleared even if no points were awarded, so SpawnApeColonyBubble can show a new bubble.
		this.hasApeColonyBubble = false;
	}

	/// <summary>
	/// Create an Ape Colony in this country at the given position.
	/// </summary>
	public void CreateApeColony(Vector3 pos)
	{
		// Counts the use, stores the position and switches the colony state to alive before
		// StartApeColony runs. UseZombieSummon relies on this counter to lock and unlock the
		// removal gene.
		this.disease.apeNumCreateColonyAAUsed += 1;
		this.country.apeColonyPosition = pos;
		this.country.ChangeApeColonyStateF(EApeColonyState.APE_COLONY_ALIVE);
		this.StartApeColony();
	}

	/// <summary>
	/// Sets the castle alive and stores its position. The state is set before the position, so
	/// UpdateCastle inside ChangeCastleStateF runs while castlePosition still holds its previous
	/// value.
	/// </summary>
	public void CreateCastle(Vector3 pos)
	{
		ChangeCastleStateF(ECastleState.CASTLE_ALIVE);
		this.castlePosition = pos;
		this.disease.castleNumber++;

		// Each new castle adds 0.2 to local vampire activity.
		this.localVampireActivity = this.localVampireActivity + 0.2f;

		if(this.disease.isVampire)
		{
			// Splits the research gain across the country's climate and wealth types. For example,
			// a wealthy and cold country has two types and gains 0.125 wealthy and 0.16 cold.
			float numCountryTypes = 0;
			if (this.country.wealthy)
				numCountryTypes++;
			if (this.country.cold)
				numCountryTypes++;
			if (this.country.hot)
				numCountryTypes++;

			if (this.country.wealthy)
				this.disease.castleWealthyResearch = this.disease.castleWealthyResearch + (0.25f / numCountryTypes);
			if (this.country.cold)
				this.disease.castleColdResearch = this.disease.castleColdResearch + (0.32f / numCountryTypes);
			if (this.country.hot)
				this.disease.castleHotResearch = this.disease.castleHotResearch + (0.32f / numCountryTypes);
			// A country with none of the three types gives +1 global infectiousness cap instead.
			// The divisions above run only when their own type is present, so a zero count is
			// never a divisor.
			if (numCountryTypes < 1f)
				this.disease.globalInfectiousnessMax = this.disease.globalInfectiousnessMax + 1;
			// Easy difficulty adds a flat 0.07 to all three research values, on top of any split.
			if (this.disease.difficulty < 1)
			{
				this.disease.castleWealthyResearch = this.disease.castleWealthyResearch + 0.07f;
				this.disease.castleColdResearch = this.disease.castleColdResearch + 0.07f;
				this.disease.castleHotResearch = this.disease.castleHotResearch + 0.07f;
			}
		}
	}

	/// <summary>
	/// Toggle. It switches off when on and switches on otherwise, recording the turn only when
	/// switching on.
	/// </summary>
	public void UseBloodRage()
	{
		if (this.consumeFlag > 0)
		{
			this.consumeFlag = 0;
		}
		else
		{
			this.consumeFlag = 1;
			this.lastConsumeTurn = this.disease.turnNumber;
		}
	}

	public void StartApeColony()
	{
	}

	/// <summary>
	/// Both overloads look up the action id in actionsTaken.
	/// </summary>
	public bool IsActionTaken(GovernmentAction action)
	{
		return this.actionsTaken.Contains(action.id);
	}

	public bool IsActionTaken(string actionID)
	{
		return this.actionsTaken.Contains(actionID);
	}

	/// <summary>
	/// Adding an id that is already present leaves the set unchanged.
	/// </summary>
	public void SetActionTaken(GovernmentAction action)
	{
		this.actionsTaken.Add(action.id);
	}

	public void RemoveActionTaken(GovernmentAction action)
	{
		this.actionsTaken.Remove(action.id);
	}

	public bool HasCastle
	{
		get
		{
			return this.castleState == ECastleState.CASTLE_ALIVE;
		}
	}

	/// <summary>
	/// Open only when the country's own status is open and this disease has not forced it closed.
	/// The port and airport checks follow the same rule.
	/// </summary>
	public bool AreBordersOpen()
	{
		return this.country.borderStatus && !this.forceCloseLandBorders;
	}

	public bool ArePortsOpen()
	{
		return this.country.portStatus && !this.forceClosePortBorders;
	}

	public bool AreAirportsOpen()
	{
		return this.country.airportStatus && !this.forceCloseAirBorders;
	}

	/// <summary>
	/// In cure mode the zombie count is used as the team count, and outside cure mode there are
	/// never teams.
	/// </summary>
	public bool HasTeams()
	{
		return this.disease.isCure && this.zombiePopulation > 0;
	}

	public long NumTeams()
	{
		return this.disease.isCure ? this.zombiePopulation : 0;
	}

	/// <summary>
	/// Rebuilds the migration graph only when none exists or disease.pathFinderStatus has changed,
	/// so changing that status invalidates every instance's graph on its next use.
	/// </summary>
	private void PrepareDijkstra()
	{
		List<Country> countries = World.instance.countries;

		// Changes to neighbours, routes or the distance mods have no effect here until
		// pathFinderStatus changes.
		if (this.pathFinder == null || this.pathFinder.status != this.disease.pathFinderStatus)
		{
			if (this.pathFinder == null)
				this.pathFinder = new PathFindingDijkstra(countries.Count);

			this.pathFinder.status = this.disease.pathFinderStatus;
			this.pathFinder.Clear();

			// Land neighbours cost 1 × migrationDistanceLandMod. Ape migration routes cost 10 ×
			// frequency × migrationDistanceWaterMod. For example, two land hops at mod 1 cost 2.
			foreach (Country c in countries)
			{
				foreach (Country n in c.neighbours)
					this.pathFinder.ConnectNodes(c.countryNumber, n.countryNumber, 1f * this.disease.migrationDistanceLandMod);
				foreach (TravelRoute t in c.apeMigrationRoutes)
					this.pathFinder.ConnectNodes(c.countryNumber, t.destination.countryNumber, 10f * t.frequency * this.disease.migrationDistanceWaterMod);
			}

			// Distances are computed from every country toward this one and limited by
			// migrationCountryDistanceMax.
			this.pathFinder.ComputeFromAllToTarget(this.country.countryNumber, this.disease.migrationCountryDistanceMax);
		}
	}

	/// <summary>
	/// Pulls infected apes toward this country along shortest paths, moving a share hop by hop. A
	/// zero or negative maximum distance disables the whole pull before any graph work.
	/// </summary>
	public void DrawApesFromNeighbours()
	{
		List<Country> countries = World.instance.countries;

		if (this.disease.migrationCountryDistanceMax <= 0)
			return;

		//Create/refresh the dijkstra method of pathing
		this.PrepareDijkstra();

		// A source must be another country with no colony and no moving horde, with infected apes,
		// at least 99% infected plus dead, and no rampage.
		foreach (Country c in countries)
		{
			if (c != this.country && !c.hasApeColony && !c.apeHordeMoving)
			{
				LocalDisease neighbourLocal = c.GetLocalDisease(this.disease);
				// Any one of these conditions disqualifies the source.
				if (neighbourLocal.apeInfectedPopulation <= 0 || (neighbourLocal.apeInfectedPercent + neighbourLocal.apeDeadPercent) < 0.99f || neighbourLocal.apeStatusRampage == 1)
					continue;

				List<PathFindingDijkstra.NodeDistance> shortestPath = this.pathFinder.GetShortestPathFrom(c.countryNumber);

				//No source country or path with no destination available
				if (shortestPath == null || shortestPath.Count == 0)
					continue;

				// The first hop only sets the starting country. Each later hop moves apes from the
				// previous node to this hop's node, with prevDist starting at 1.
				Country sourceCountry = null;
				float prevDist = 1;

				//Iterate through ordered list of countries to migrate to
				foreach (PathFindingDijkstra.NodeDistance hop in shortestPath)
				{
					Country destinationC = countries[hop.node];
					if (sourceCountry != null)
					{
						//Cannot migrate to a country with an established ape colony
						if (sourceCountry.hasApeColony)
							break;

						//Number of apes that would migrate, decays as distance increases
						float transfermentFactor = (0.1f) / prevDist;
						// The share is 0.1 / previous distance. For example, 10,000 infected apes
						// at distance 1 move about 1,000 (× 0.9–1.1), and at distance 2 about 500.
						double apesToTransfer = sourceCountry.GetLocalDisease(this.disease).apeInfectedPopulation * transfermentFactor * ModelUtils.FloatRand(0.9f, 1.1f);
						// Adds IntRand(0, 3) on top, so even small populations can move.
						if (transfermentFactor > 0)
							apesToTransfer += ModelUtils.IntRand(0, 3);

						//transfer the population transferred to destination
						apesToTransfer -= sourceCountry.TransferPopulation(apesToTransfer, destinationC, Country.EPopulationType.APE_INFECTED, this.disease);
					}
					//roll next
					sourceCountry = destinationC;
					// The hop distance is kept as the divisor for the next transfer, so farther
					// hops move smaller shares.
					prevDist = hop.distance;
				}
			}
		}
	}

	/// <summary>
	/// Launches zombie hordes toward this country from countries that have zombies but no healthy
	/// people left. When several summon colonies exist, each country feeds only the colony nearest
	/// to it.
	/// </summary>
	public void DrawZombiesFromNeighbours()
	{
		List<Country> countries = World.instance.countries;

		//Create/refresh the dijkstra method of pathing
		this.PrepareDijkstra();


		// Sums zombies in countries without a summon that are not claimed by a nearer colony. The
		// total drives apeActivityLevel at the end.
		long totalZpop = 0;
		foreach (Country c in countries)
		{
			if (c != this.country)
			{
				LocalDisease neighbourLocal = c.GetLocalDisease(this.disease);

				List<PathFindingDijkstra.NodeDistance> shortestPath = this.pathFinder.GetShortestPathFrom(c.countryNumber);
				//No source country or path with no destination available
				if (shortestPath == null || shortestPath.Count == 0)
					continue;

				// Ownership contest. With more than one summon placed, a country is skipped when
				// another summon instance's finder reports a shorter distance to it, or an equal
				// one from a lower country number.
				if(this.disease.apeNumCreateColonyAAUsed > 1)
				{
					// The first entry's distance is used as this colony's distance to c.
					float thisCountryDistance = shortestPath[0].distance;
					bool blockFromSpreading = false;
					foreach (var otherLocalDisease in this.disease.localDiseases)
					{
						// Instances without a summon, or whose finder was never prepared, take no
						// part in the contest.
						if (otherLocalDisease == null || otherLocalDisease == this || !otherLocalDisease.HasZombieSummon() || otherLocalDisease.pathFinder == null)
							continue;

						// Only positive distances count, so a country the other finder reports at
						// zero never blocks this colony.
						float numForClosestApeColony = otherLocalDisease.pathFinder.GetPathDistanceFrom(c.countryNumber);

						//check if their colony is closer to c than our colony
						if (numForClosestApeColony > 0)
						{
							if (numForClosestApeColony < thisCountryDistance)
							{
								blockFromSpreading = true;
								break;
							}
							else if(numForClosestApeColony == thisCountryDistance)
							{
								//Tie breaker: the lower country number wins
								if(otherLocalDisease.countryNumber < this.countryNumber)
								{
									blockFromSpreading = true;
									break;
								}
							}
						}
					}

					if(blockFromSpreading)
						continue;
				}

				// Counted before the horde conditions, so idle zombie countries still keep
				// apeActivityLevel at zero.
				if (!c.HasZombieSummon()) totalZpop += neighbourLocal.zombiePopulation;
				// Requires zombies, no healthy people and an inactivity count of at least a random
				// 3 or 4 in country c.
				if (!c.HasZombieSummon() && neighbourLocal.zombiePopulation > 0 && c.healthyPopulation <= 0 && c.GetLocalDisease(this.disease).zombieInactivityCounter >= ModelUtils.IntRand(3, 4))
				{
					Vehicle zHorde = World.instance.GetHordeFromCountry(c);
					// A horde with payload 1 already tracked for c blocks a new one. Hordes
					// created here always get payload 1.
					if (zHorde == null || zHorde.payload != 1)
					{
						// Walks the path. The first later hop that finds zombies at its previous
						// node sends all of them to this hop's node and stops, so at most one
						// horde leaves per source path.
						Country sourceCountry = null;

						//Iterate through ordered list of countries to migrate to
						foreach (PathFindingDijkstra.NodeDistance hop in shortestPath)
						{
							Country destinationC = countries[hop.node];
							if (sourceCountry != null)
							{
								if (sourceCountry.HasZombieSummon())
									break;

								LocalDisease sourceLocal = sourceCountry.GetLocalDisease(this.disease);
								// All zombies of the hop's source go into the horde at once.
								long zomPop = sourceLocal.zombiePopulation;
								if (zomPop > 0)
								{
									Vehicle v = Vehicle.Create();
									v.type = Vehicle.EVehicleType.ZombieHorde;
									v.subType = Vehicle.EVehicleSubType.Normal;
									v.actingDisease = this.disease;
									CountryView cvSource = CInterfaceManager.instance.GetCountryView(sourceCountry.id);
									CountryView cvDestination = CInterfaceManager.instance.GetCountryView(destinationC.id);
									if (cvSource != null && cvDestination != null)
									{
										Vector3 fromPosition = cvSource.mpLabLocation.transform.position;
										Vector3 toPosition;
										// The target point prefers a summon colony, then a fort,
										// then the lab location. With no country views, SetRoute
										// runs without explicit points.
										if (destinationC.HasZombieSummon() && cvDestination.mpColonyLocation != null)
											toPosition = cvDestination.mpColonyLocation.transform.position;
										else if (destinationC.HasFort())
											toPosition = cvDestination.mpFortLocation.transform.position;
										else
											toPosition = cvDestination.mpLabLocation.transform.position;

										v.SetRoute(sourceCountry, destinationC, fromPosition, toPosition);
									}
									else
										v.SetRoute(sourceCountry, destinationC);

									// Horde speed follows the disease's air transmission value.
									v.overrideFlightSpeed = this.disease.airTransmission;
									// Marks the vehicle as a zombie horde for the payload check
									// above.
									v.payload = 1;
									v.AddZombies(this.disease, zomPop);
									World.instance.AddVehicle(v);
									World.instance.TrackHorde(v);
									sourceLocal.zombieInactivityCounter = 0;

									// a zombie horde can't go anywhere else this turn if it was spawned here
									break;
								}
							}

							//roll next
							sourceCountry = destinationC;
						}
					}
				}
			}
		}

		// Counts updates in which no unclaimed country has zombies, and resets to zero as soon as
		// any has.
		if (totalZpop == 0)
			this.apeActivityLevel += 1f;
		else
			this.apeActivityLevel = 0f;
	}


	/// <summary>
	/// Write-only trigger. Any assignment, true or false, runs a mass migration from this country
	/// to a random uninfected refuge.
	/// </summary>
	public bool TeleportToSafety
	{
		set
		{
			// Incremented before the refuge check, and the value picks the message below. After a
			// failed pick sets it to -1, the next call reaches 0 and shows the generic message.
			this.disease.migrationCounter += 1;
			Country refuge = World.instance.GetCountry("greenland");
			RandomPicker<Country> pick = new RandomPicker<Country>();
			// A candidate qualifies only with no infected and no dead (sum below 1). Weights are
			// 1, 0.7, 0.5 and 0.5.
			if (refuge != null && refuge.totalInfected + refuge.deadPopulation < 1)
				pick.Add(refuge, 1);
			refuge = World.instance.GetCountry("new_zealand");
			if (refuge != null && refuge.totalInfected + refuge.deadPopulation < 1)
				pick.Add(refuge, 0.7f);
			refuge = World.instance.GetCountry("madagascar");
			if (refuge != null && refuge.totalInfected + refuge.deadPopulation < 1)
				pick.Add(refuge, 0.5f);
			refuge = World.instance.GetCountry("caribbean");
			if (refuge != null && refuge.totalInfected + refuge.deadPopulation < 1)
				pick.Add(refuge, 0.5f);
			// Nothing is moved and no news is posted when no candidate qualifies.
			refuge = pick.Pick();
			if (refuge == null)
			{
				//cooling off
				this.disease.migrationCounter = -1;
				return;
			}

			// Asks to move 99% of the original population. For example, 10,000,000 gives 9,900,000
			// as healthy people.
			long fugitives = (long)(this.country.originalPopulation * 0.99f);
			if (this.disease.difficulty > 1)
				this.country.basePopulationDensity = 0.25f;
			else
				this.country.basePopulationDensity = 0.5f;
			// Infectiousness drops by 8 + 2 × difficulty (12 at difficulty 2), and public order
			// drops by 0.3.
			this.country.govLocalInfectiousness = this.country.govLocalInfectiousness - (8 + 2 * this.disease.difficulty);
			this.country.govPublicOrder = this.country.govPublicOrder - 30 * 0.01f;
			// The refuge is densified to 1.5 regardless of its previous density.
			refuge.basePopulationDensity = 1.5f;
			this.country.TransferPopulation(fugitives, refuge, Country.EPopulationType.HEALTHY, this.disease);


			ParameterisedString headline = new ParameterisedString("Mass teleportation from %s", new string[] { "country.0.name" });
			ParameterisedString message = null;
			// The message depends on how many migrations have happened. The fifth and later ones,
			// and the 0 after a reset, share the generic text.
			if (this.disease.migrationCounter == 1)
				message = new ParameterisedString("Large numbers of people in %s are worried about %s, and have managed to successfully teleport to %s! %s is almost empty, which will slow disease spread", new string[] { "country.0.name", "disease.0.name", "country.1.name", "country.0.name" });
			else if (this.disease.migrationCounter == 2)
				message = new ParameterisedString("Large numbers of people from %s have decided to teleport to %s to make sure they escape %s. The few that remain in %s are unlikely to come into contact with each other, significantly decreasing infectivity", new string[] { "country.0.name", "country.1.name", "disease.0.name", "country.0.name" });
			else if (this.disease.migrationCounter == 3)
				message = new ParameterisedString("Millions of people in %s have charged through the portal and teleported to %s. Those that didn't make it in time decide to move to remote locations within %s", new string[] { "country.0.name", "country.1.name", "country.0.name" });
			else if (this.disease.migrationCounter == 4)
				message = new ParameterisedString("Millions of people in %s have teleported to %s. It must be getting quite crowded in %s now...", new string[] { "country.0.name", "country.1.name", "country.1.name" });
			else
				message = new ParameterisedString("Millions of people have gone through the portal in %s and teleported to %s. Will it still be safe in %s with so many people there?", new string[] { "country.0.name", "country.1.name", "country.1.name" });

			ParameterisedString feedText = new ParameterisedString("Mass teleportation from %s to %s", new string[] { "country.0.name", "country.1.name" });

			// Country parameters index the array in order: 0 is this country and 1 is the refuge.
			World.instance.popupMessages.Add(new PopupMessage("scenario_teleportation", headline, CGameManager.GetDisplayDate(), message, new Disease[] { this.disease }, new Country[] { this.country, refuge }, PopupMessage.PopupType.Default));
			World.instance.AddNewsItem(new IGame.NewsItem(feedText, new Disease[] { this.disease }, new Country[] { this.country, refuge }, 3));
		}
	}

	/// <summary>
	/// Shows a bonus icon of the type matching the flag, records the flag and turn, and sets the
	/// flag bit.
	/// </summary>
	public void SpawnColoredBubble(Country.EGenericCountryFlag type)
	{
		// Flags without a case in the switch fall back to the CURE icon.
		BonusIcon.EBonusIconType bonusIconType = BonusIcon.EBonusIconType.CURE;
		this.mColoredBubble = type;
		this.mColoredBubbleLastCreated = World.instance.DiseaseTurn;
		switch (type)
		{
			case Country.EGenericCountryFlag.OrangeBubble:
				bonusIconType = BonusIcon.EBonusIconType.MEDICAL_SYSTEMS_OVERWHELMED;
				break;
			case Country.EGenericCountryFlag.BlackBubble:
				bonusIconType = BonusIcon.EBonusIconType.DEATH;
				break;
			case Country.EGenericCountryFlag.GreenBubble:
				bonusIconType = BonusIcon.EBonusIconType.DISEASE_ORIGIN_COUNTRY;
				break;
			case Country.EGenericCountryFlag.RedBubble:
				bonusIconType = BonusIcon.EBonusIconType.INFECT;
				break;
			case Country.EGenericCountryFlag.DeadBubbleForCure:
				bonusIconType = BonusIcon.EBonusIconType.DEADBUBBLE_FOR_CURE;
				break;
		}

		BonusIcon bonus = new BonusIcon(this.disease, this.country, bonusIconType);
		World.instance.AddBonusIcon(bonus);
		// The flag bit is set after the icon is added, and the switch above handles one flag value
		// at a time.
		this.AddFlag(type);
	}

	/// <summary>
	/// Shows at most one lab cure bubble at a time. Calls made while labCureBubbleVisible is true
	/// do nothing.
	/// </summary>
	public void SpawnVaccineBubble()
	{
		if (labCureBubbleVisible == false)
		{
			BonusIcon bonus = new BonusIcon(this.disease, this.country, BonusIcon.EBonusIconType.CURE);
			World.instance.AddBonusIcon(bonus);
			//local
			this.labCureBubbleVisible = true;
			this.lastLabBubbleTurn = this.disease.turnNumber;
		}
	}

	/// <summary>
	/// Spends the cost, lifts the compliance ceiling and moves compliance part of the way toward
	/// it, then starts the support timer.
	/// </summary>
	public void GiveEconomicAid(ActiveAbility aa)
	{
		int cost = (int)this.disease.GetActiveAbilityCost(aa, EAbilityType.economic_support);
		this.disease.SpendEvoPoints(cost);
		// The ceiling is scaled by a random 1.4–1.6 and capped at 1. For example, 0.5 × 1.5 gives
		// 0.75.
		this.complianceMAX = this.complianceMAX * ModelUtils.FloatRand(1.4f, 1.6f);
		this.complianceMAX = Mathf.Min(1f, this.complianceMAX);
		float complianceGain = 0;
		// Debt_Relief closes 80% of the gap instead of 40%. For example, compliance 0.35 under
		// ceiling 0.75 gains 0.16 at 40%, reaching 0.51.
		if (this.disease.IsTechEvolved("Debt_Relief"))
		{
			complianceGain = (this.complianceMAX - this.compliance) * 0.8f;
		}
		else
		{
			complianceGain = (this.complianceMAX - this.compliance) * 0.4f;
		}

		// A negative gap gives no gain, and the Min below then pulls compliance down to the
		// ceiling.
		complianceGain = Mathf.Max(0, complianceGain);
		this.compliance += complianceGain;
		this.compliance = Mathf.Min(this.compliance, this.complianceMAX);
		this.supportActive = true;
		// The timer is set one above the disease maximum.
		this.supportTimer = this.disease.supportTimerMAX + 1;
	}

	/// <summary>
	/// Spends the cost and starts or extends a lockdown. Each repeat shortens the timer by 3 and
	/// adds its cost to the cashback.
	/// </summary>
	public void UseRaisePriority(ActiveAbility aa)
	{
		int cost = (int)this.disease.GetActiveAbilityCost(aa, EAbilityType.raise_priority);
		this.disease.SpendEvoPoints(cost);

		// Only the first use marks the lockdown active and raises the disease-wide active count.
		// Later uses only add to the cashback.
		if (!this.lockdownAAActive)
		{
			this.lockdownAAActive = true;

			//Create marker for disease AA counter
			this.disease.quarantinesActiveCount += 1;

			this.lockdownAACashback = cost;
			// Uses the count before it is raised. With a maximum of 20, the first use gives 21,
			// the second 18 and the third 15.
			this.tempLockdownTimer = (int)(this.disease.lockdownTimerMAX - 3 * this.lockdownAACount + 1);
			this.lockdownAACount = this.lockdownAACount + 1;
		}
		else
		{
			this.lockdownAACashback = this.lockdownAACashback + cost;
			this.tempLockdownTimer = (int)(this.disease.lockdownTimerMAX - 3 * this.lockdownAACount + 1);
			this.lockdownAACount = this.lockdownAACount + 1;
		}

		// The extra cost equals the number of active quarantines across all countries.
		this.disease.SetAACostAdditional(EAbilityType.raise_priority, this.disease.quarantinesActiveCount);
	}


	/// <summary>
	/// Spends the cost, consumes a limited use when the ability is limited, and shatters this
	/// country as a direct trigger.
	/// </summary>
	public void UseShatter(ActiveAbility aa)
	{
		int cost = (int)this.disease.GetActiveAbilityCost(aa, EAbilityType.shatter_aa);
		this.disease.SpendEvoPoints(cost);

		// Uses are consumed only when aaLimited is exactly 1.
		if (aa.aaLimited == 1)
		{
			aa.aaLimitedUsesAvailable--;
		}

		// resonance_cascade overwrites the interval with 40 rather than adding to it.
		if (this.disease.IsTechEvolved("resonance_cascade"))
		{
			aa.aaLimitedInterval = 40;
		}

		this.TriggerShatter(false);
	}

	/// <summary>
	/// Spends the cost, lengthens the limit and interval, and aligns this country as a direct
	/// trigger, which lets amplification techs spread it.
	/// </summary>
	public void UseAlignment(ActiveAbility aa)
	{
		int cost = (int)this.disease.GetActiveAbilityCost(aa, EAbilityType.alignment_aa);
		this.disease.SpendEvoPoints(cost);

		if (aa.aaLimited == 1)
		{
			aa.aaLimitedUsesAvailable--;
		}

		// Every use raises the maximum count and the interval by 1.
		aa.aaLimitedMaxCount += 1;
		aa.aaLimitedInterval += 1;
		// tectonic_amplification adds 4 more to the interval (5 in total) and 1 to the cost.
		// Otherwise local_amplification adds 1 more.
		if (this.disease.IsTechEvolved("tectonic_amplification"))
		{
			aa.aaLimitedInterval += 4;
			this.disease.AdjustAACost(EAbilityType.alignment_aa, 1);
		}
		else if (this.disease.IsTechEvolved("local_amplification"))
		{
			aa.aaLimitedInterval += 1;
		}
		this.TriggerAlignment(false);
	}

	/// <summary>
	/// Drops one meteor on impactPosition and, without armageddon, may add extra meteors on
	/// same-continent countries. Costs and intervals grow with the number of meteors. Only the
	/// first meteor plays the travel sound.
	/// </summary>
	public void UseMeteor(ActiveAbility aa, Vector3 impactPosition)
	{
		int cost = (int)this.disease.GetActiveAbilityCost(aa, EAbilityType.meteorite_aa);
		this.disease.SpendEvoPoints(cost);

		if (aa.aaLimited == 1)
		{
			aa.aaLimitedUsesAvailable--;
		}

		bool playSound = true;

		bool armageddon = this.disease.IsTechEvolved("armageddon");
		// The main meteor is skipped only when Unstable Trajectory is set and armageddon is not.
		// In that case at least one extra meteor follows.
		if (!this.disease.HasFlag(Disease.EGenericDiseaseFlag.GWF_Gene_Unstable_Trajectory) || armageddon)
		{
			if (!this.disease.HasFlag(Disease.EGenericDiseaseFlag.GWF_Gene_Unstable_Trajectory))
			{
				// Without Unstable Trajectory, the cost rises by 1 unless Orbital Abundance is set
				// and IntRand(0, 1) comes out below 1.
				if (!this.disease.HasFlag(Disease.EGenericDiseaseFlag.GWF_Gene_Orbital_Abundance) || ModelUtils.IntRand(0, 1) >= 1)
				{
					this.disease.AdjustAACost(EAbilityType.meteorite_aa, 1);
				}
			}

			this.TriggerMeteorite(Vehicle.EVehicleSubType.Xeno_Meteor, impactPosition, playSound);
			playSound = false;
		}

		// Armageddon adds 10 to the cost and 30 to the interval, with a possible 1 refunded under
		// Orbital Abundance.
		if (armageddon)
		{
			this.disease.AdjustAACost(EAbilityType.meteorite_aa, 10);
			aa.aaLimitedInterval += 30;
			if (this.disease.HasFlag(Disease.EGenericDiseaseFlag.GWF_Gene_Orbital_Abundance) && ModelUtils.IntRand(0, 1) < 1)
			{
				this.disease.AdjustAACost(EAbilityType.meteorite_aa, -1);
			}
		}
		else
		{
			// Extra meteors: 1 for Unstable Trajectory, 3–5 for meteor_storm and 3–4 for
			// meteor_shower.
			int numAdditionalMeteors = 0;
			if (this.disease.HasFlag(Disease.EGenericDiseaseFlag.GWF_Gene_Unstable_Trajectory))
			{
				numAdditionalMeteors = numAdditionalMeteors + 1;
			}

			if (this.disease.IsTechEvolved("meteor_storm"))
			{
				numAdditionalMeteors = numAdditionalMeteors + ModelUtils.IntRand(3, 5);
			}

			if (this.disease.IsTechEvolved("meteor_shower"))
			{
				numAdditionalMeteors = numAdditionalMeteors + ModelUtils.IntRand(3, 4);
			}

			//Add cost and countdown on top of that
			if (numAdditionalMeteors > 0)
			{
				// Cost rises by 1 + floor(n / 2) and the interval by n. For example, a storm roll
				// of 4 adds 3 to the cost and 4 to the interval.
				this.disease.AdjustAACost(EAbilityType.meteorite_aa, 1 + Mathf.FloorToInt((float)numAdditionalMeteors / 2f));
				aa.aaLimitedInterval += numAdditionalMeteors;
				// Unstable Trajectory adds 1–2 meteors after the cost has been set, so these are
				// not charged.
				if (this.disease.HasFlag(Disease.EGenericDiseaseFlag.GWF_Gene_Unstable_Trajectory))
				{
					numAdditionalMeteors = numAdditionalMeteors + ModelUtils.IntRand(1, 2);
				}

				if (this.disease.HasFlag(Disease.EGenericDiseaseFlag.GWF_Gene_Orbital_Abundance) && ModelUtils.IntRand(0, 1) < 1)
				{
					this.disease.AdjustAACost(EAbilityType.meteorite_aa, -1);
				}

				//Source countries
				RandomPicker countriesByContinentAndExpense = new RandomPicker();
				// flatList is indexed by the picker. Same-continent land neighbours enter with
				// weight 2, and then every same-continent country enters with weight 1, including
				// this one, so neighbours appear twice.
				List<Country> flatList = new List<Country>();
				HashSet<Country> addedMap = new HashSet<Country>();
				//Get adjacent countries that are on the same continent and stack weights, then same contient without land neighbours
				foreach (Country adj in this.country.neighbours)
				{
					if (adj.continentType == this.country.continentType)
					{
						addedMap.Add(adj);
						flatList.Add(adj);
						countriesByContinentAndExpense.AddPossibility(flatList.Count - 1, 2);
					}
				}

				// Countries on other continents are never candidates.
				foreach (Country c in World.instance.countries)
				{
					//Same continent
					if (c.continentType == this.country.continentType)
					{
						flatList.Add(c);
						countriesByContinentAndExpense.AddPossibility(flatList.Count - 1, 1);
					}
				}

				//Reduce chances of getting picked again after each pick
				for (int a = 0; a < numAdditionalMeteors; a++)
				{
					// Picks with replacement. A country can be hit more than once, but its weight
					// shrinks each time.
					int pick = countriesByContinentAndExpense.Pick();
					if (pick >= 0 && pick < flatList.Count)
					{
						Country enCountry = flatList[pick];
						CountryView cv = CInterfaceManager.instance.GetCountryView(enCountry.id);
						enCountry.GetLocalDisease(this.disease).TriggerMeteorite(Vehicle.EVehicleSubType.Xeno_Meteor, cv.GetRandomPositionInsideCountry(), playSound);
						playSound = false;
						// A picked entry keeps 10% of its weight, so repeat hits on that entry
						// become unlikely.
						float origWeight = countriesByContinentAndExpense.GetWeight(pick);
						countriesByContinentAndExpense.UpdatePossibility(pick, origWeight * 0.1f);
					}
				}
			}
		}
	}

	/// <summary>
	/// Toggle. On a country that already has a summon it removes it at no cost. Otherwise it
	/// charges, places a colony at pos and offers the removal gene.
	/// </summary>
	public void UseZombieSummon(ActiveAbility aa, Vector3 pos)
	{
		// Removal lowers the colony count and locks the removal gene once no summons remain.
		if(this.HasZombieSummon())
		{
			this.country.ChangeApeColonyStateF(EApeColonyState.APE_COLONY_NONE);
			this.disease.apeNumCreateColonyAAUsed--;

			//If no more spawn points left, lock removal gene
			if(this.disease.apeNumCreateColonyAAUsed <= 0)
				this.disease.GetTechnology("mn_infestation_remove").eventLocked = true;
		}
		else
		{
			// The extra cost is set to -(aaCost) + 4. For example, aaCost 10 gives -6, and the
			// free flag is cleared.
			int cost = (int)this.disease.GetActiveAbilityCost(aa, EAbilityType.zombie_summon_aa);
			this.disease.SpendEvoPoints(cost);
			// Placing the colony raises apeNumCreateColonyAAUsed, so the check below always
			// unlocks the removal gene after a placement.
			this.disease.SetAACostAdditional(EAbilityType.zombie_summon_aa, -(aa.aaCost) + 4);
			aa.aaIsFree = 0;

			this.CreateApeColony(pos);
			this.zombieInactivityCounter = 0;

			//Offer the removal gene
			if(this.disease.apeNumCreateColonyAAUsed > 0)
				this.disease.GetTechnology("mn_infestation_remove").eventLocked = false;
		}
	}

	/// <summary>
	/// Sends infected planes from random infected countries to the hit point here, then charges the
	/// cost and raises it by 1.
	/// </summary>
	public void UseAntivaxConvention(ActiveAbility aa, Vector3 hit)
	{
		// One plane per five infected countries, between 1 and 5. For example, 3 countries give 1,
		// 12 give 2 and 40 give 5.
		int vehicleCount = Mathf.Min(Mathf.Max(Mathf.FloorToInt(this.disease.infectedCountryCount / 5f), 1), 5);
		for (int i = 0; i < vehicleCount; ++i)
		{
			// A null pick skips that plane without retrying, so fewer planes than the count can
			// launch.
			Country c = this.disease.GetRandomInfectedCountry(this.country);
			if (c != null)
			{
				Vehicle v = Vehicle.Create();
				v.type = Vehicle.EVehicleType.Airplane;
				v.subType = Vehicle.EVehicleSubType.Neurax;
				// Each plane carries 120 × 0.7–1.8 infected, truncated to an int (84 to 216).
				v.AddInfected(this.disease, (int)(120f * ModelUtils.FloatRand(0.7f, 1.8f)));
				CountryView cv = CInterfaceManager.instance.GetCountryView(c.id);
				v.SetRoute(c, this.country, cv.GetRandomPositionInsideCountry(), hit);
				World.instance.AddVehicle(v);
			}
		}

		// Charged after the planes are created.
		int cost = (int)this.disease.GetActiveAbilityCost(aa, EAbilityType.antivax_convention_aa);
		this.disease.SpendEvoPoints(cost);
		this.disease.AdjustAACost(EAbilityType.antivax_convention_aa, 1);
	}

	/// <summary>
	/// Makes this country a fort, sets its raw ape priority to 1, cuts lab research in every
	/// country, posts news, and charges the cost last.
	/// </summary>
	public void UseAntivaxCapital(ActiveAbility aa, Vector3 pos)
	{
		this.country.fortPosition = pos;
		this.country.ChangeFortStateF(EFortState.FORT_ALIVE);
		this.apePriorityLevelLocalRaw = 1;


		// Applies to every country, this one included.
		foreach (Country c in World.instance.countries)
		{
			// The cut is 0.13 for poor countries and 0.08 for others, divided by 1 + |2 ×
			// research|. For example, research 0.5 loses 0.04 and drops to 0.46, while research 0
			// loses the full 0.08.
			c.labDailyResearch -= (((c.poverty ? 0.13f : 0.08f) / (1f + Mathf.Abs(c.labDailyResearch * 2f))));
		}

		World.instance.AddNewsItem(new IGame.NewsItem(new ParameterisedString("%s becomes Anti-vax capital", new StringParameter[] {
				new StringParameter("country.name", null)
				}), this.disease, this.country, 3));

		//Apply Cost
		int cost = (int)this.disease.GetActiveAbilityCost(aa, EAbilityType.antivax_capital_aa);
		// The cost is charged after all effects have been applied.
		this.disease.SpendEvoPoints(cost);
	}

	/// <summary>
	/// Delegates to the country, which stores the summon state.
	/// </summary>
	public bool HasZombieSummon()
	{
		return this.country.HasZombieSummon();
	}

	public virtual void UpdateTeamExpansion(Country c)
	{
	}

	/// <summary>
	/// Places the castle at a random point inside the country's view, which must exist.
	/// </summary>
	public virtual void BuildSatanCastle()
	{
		CreateCastle(CInterfaceManager.instance.GetCountryView(this.country.id).GetRandomPositionInsideCountry());
	}

	/// <summary>
	/// True only within alignmentDuration turns of a recorded alignment while not inert. For
	/// example, alignment at turn 50 with duration 20 stays true through turn 69.
	/// </summary>
	public bool IsAligned()
	{
		// A last-alignment turn of 0 counts as never aligned.
		return country.gameturnLastAlignment > 0 && country.inertState == Country.EInertState.NOT_INERT && World.instance.DiseaseTurn - country.gameturnLastAlignment < country.alignmentDuration;
	}

	/// <summary>
	/// Uses the stored infectedPercent from the last update, not the live count. TriggerShatter
	/// checks the live count.
	/// </summary>
	public bool CanBeShattered()
	{
		return this.infectedPercent > 0 && country.inertState == Country.EInertState.NOT_INERT;
	}

	public bool IsShattered()
	{
		return country.shatterAnimationSeconds > 0;
	}

	public bool HasIncomingMeteor()
	{
		return country.incomingMeteorCount > 0;
	}

	/// <summary>
	/// Crystal terrain alone qualifies, even with no infected.
	/// </summary>
	public bool CanBeAligned()
	{
		return (this.infectedPopulation + country.crystalTerrain > 0) && country.inertState == Country.EInertState.NOT_INERT;
	}

	/// <summary>
	/// Records the alignment turn, may grow the spore counter, applies the duration tech, and for
	/// direct triggers spreads to eligible same-continent or neighbouring instances.
	/// </summary>
	public void TriggerAlignment(bool triggeredByNeighbour)
	{
		World w = World.instance;
		// This turn is what IsAligned measures from.
		country.gameturnLastAlignment = w.DiseaseTurn;

		// A direct trigger always adds a spore. A neighbour trigger adds one only when IntRand(0,
		// 1 + difficulty × sporeCounter) is below 1, which becomes rarer as spores accumulate. For
		// example, difficulty 2 with 5 spores rolls IntRand(0, 11).
		if (this.disease.HasFlag(Disease.EGenericDiseaseFlag.GWF_Gene_Lattice_Shedding))
		{
			if (!triggeredByNeighbour || ModelUtils.IntRand(0, (int)(1f + (disease.difficulty * disease.sporeCounter))) < 1)
			{
				this.disease.sporeCounter++;
			}
		}

		// Only raises a shorter duration to the extended one and never shortens a longer one.
		if (country.alignmentDuration < LocalDisease.EXTENDED_ALIGNMENT_DURATION && this.disease.IsTechEvolved("field_persistence"))
			country.alignmentDuration = LocalDisease.EXTENDED_ALIGNMENT_DURATION;

		//To avoid infinite cascade looping
		if (!triggeredByNeighbour)
		{
			// Propagated calls pass true, so they never propagate further. A country reached by
			// both techs is simply re-aligned on the same turn.
			if (this.disease.IsTechEvolved("tectonic_amplification"))
			{
				Country.EContinentType c = country.continentType;
				for (int i = 0; i < this.disease.localDiseases.Count; i++)
				{
					LocalDisease d = this.disease.localDiseases[i];
					if (d != this && d.country.continentType == c && d.CanBeAligned())
						d.TriggerAlignment(true);
				}
			}
			// Neighbours are aligned as well, and ones already aligned through the continent pass
			// are re-aligned.
			if (this.disease.IsTechEvolved("local_amplification"))
			{
				foreach (Country n in country.neighbours)
				{
					LocalDisease d = n.GetLocalDisease(this.disease);
					if (d.CanBeAligned())
						d.TriggerAlignment(true);
				}
			}
		}
	}

	/// <summary>
	/// Creates a meteor vehicle from a random off-screen start to endPosition, counts incoming
	/// meteors, adjusts vampire wait times, and plays the travel sound if it is not already
	/// playing.
	/// </summary>
	public void TriggerMeteorite(Vehicle.EVehicleSubType subType, Vector3 endPosition, bool useSound = true)
	{
		World w = World.instance;
		// Set on every call, not only the first.
		this.disease.hasInitialMeteoriteLaunched = true;
		Vector3 startPosition = endPosition;
		// The start point is mirrored to the side opposite the target. A target at x 3 starts at x
		// between -25 and -15.
		bool side = startPosition.x > 0f;
		// Half the time the start is on the top edge (y 15, x 15–25), and otherwise on the side (x
		// 25, y 5–15).
		if (ModelUtils.FloatRand(0f, 1f) < 0.5)
		{
			startPosition.x = ModelUtils.FloatRand(15f, 25f);
			startPosition.y = 15f;
		}
		else
		{
			startPosition.x = 25f;
			startPosition.y = ModelUtils.FloatRand(5f, 15f);
		}
		// Applied after both branches, so either start point is flipped.
		if (side)
		{
			startPosition.x *= -1f;
		}

		Vehicle v = Vehicle.Create();
		v.type = Vehicle.EVehicleType.Meteor;
		v.subType = subType;
		v.actingDisease = this.disease;
		v.SetRoute(this.country, this.country, startPosition, endPosition);
		// Armageddon meteors carry payload 1 and fly at half speed (175 instead of 350).
		bool armageddon = this.disease.IsTechEvolved("armageddon");
		v.payload = armageddon ? 1 : 0;
		float speed = 350;
		if (armageddon)
		{
			speed *= 0.5f;
		}

		v.overrideFlightSpeed = speed;
		w.AddVehicle(v);

		// Armageddon counts an incoming meteor in every same-continent country, this one included.
		// Otherwise only this country is counted.
		if (armageddon)
		{
			foreach (Country c in World.instance.countries)
			{
				if (c.continentType == this.country.continentType)
				{
					c.incomingMeteorCount++;

					//Shorten vampire wait time
					foreach (Vampire vam in this.disease.GetVampires(c))
					{
						// Sets waitTurnsTime one above the current waitTurnsTimer when the country
						// still has healthy people.
						if (c.healthyPercent > 0)
						{
							vam.waitTurnsTime = vam.waitTurnsTimer + 1;
						}

						//Super quick revive on attacks
						if (this.disease.IsTechEvolved("medivac_transports"))
						{
							// Applied per vampire and per country, so globalCureResearch
							// compounds. Three vampires give × 1.331.
							vam.waitTurnsTime = 1;
							this.disease.globalCureResearch *= 1.1f;
						}
					}

					// Each continent tech found is set to startPoint 1. Missing techs are skipped.
					Technology continentMeteorDefense = this.disease.GetTechnology(this.disease.GetContinentMeteorDefenseTech(c.continentType));
					if (continentMeteorDefense != null && continentMeteorDefense.startPoint != 1)
						continentMeteorDefense.startPoint = 1;

					Technology continentTeamMod = this.disease.GetTechnology(this.disease.GetContinentTeamModTech(c.continentType));
					if (continentTeamMod != null && continentTeamMod.startPoint != 1)
						continentTeamMod.startPoint = 1;

					Technology continentStatMod = this.disease.GetTechnology(this.disease.GetContinentStatModTech(c.continentType));
					if (continentStatMod != null && continentStatMod.startPoint != 1)
						continentStatMod.startPoint = 1;
				}
			}
		}
		else
		{
			// Non-armageddon meteors count only toward this country.
			this.country.incomingMeteorCount++;
		}

		// Both paths end in break, so only the first vampire returned for this country is
		// adjusted.
		foreach (Vampire vam in this.disease.GetVampires(this.country))
		{
			if (!armageddon)
				vam.waitTurnsTime = vam.waitTurnsTime + 50;
			if (this.disease.IsTechEvolved("medivac_transports"))
			{
				vam.waitTurnsTime = 1;
				break;
			}

			break;
		}

		// Skipped when the sound is already playing, so overlapping meteors do not stack the
		// effect.
		if (useSound && !CSoundManager.instance.IsPlaying("meteor_travel"))
			CSoundManager.instance.PlaySFX("meteor_travel", false, 1f);
	}

	/// <summary>
	/// Kills every infected person in this country, with optional DNA, spore and explosive side
	/// effects and vampire damage, and may cascade into neighbours. It is refused when nobody is
	/// infected or the country is inert.
	/// </summary>
	public void TriggerShatter(bool triggeredByNeighbor)
	{
		World w = World.instance;
		// Uses the live count, so a country emptied by an earlier shatter returns here.
		if (this.infectedPopulation <= 0 || country.inertState == Country.EInertState.IS_INERT)
			return;

		// Vulnerability is the country's share of world population × density × 100, clamped to
		// 1–8, plus 1 for tiny land areas. For example, 2% of the world at density 1 gives 2.
		float vulnerability = (float)this.originalPopulation / w.totalPopulation;
		vulnerability *= country.basePopulationDensity;
		vulnerability *= 100f;
		if (vulnerability < 1f)
			vulnerability = 1f;
		else
			vulnerability = Mathf.Min(8f, vulnerability);
		// Land area below 0.01 lifts the result by one, so the overall range is 1 to 9.
		if (country.landArea < 0.01f)
		{
			vulnerability = vulnerability + 1f;
		}


		//Shatter DNA from Victims
		if (this.disease.IsTechEvolved("unstable_construct"))
		{
			// DNA is 2 × infected% × vulnerability, halved when humid, plus the stored fraction.
			// For example, 0.4 × 2 × 2 = 1.6, plus 0.5 carried over, gives 2.1: 2 points are paid
			// and 0.1 is kept.
			float dnaMod = 2f * this.infectedPercent * vulnerability;
			if (country.humid)
			{
				dnaMod = dnaMod * 0.5f;
			}

			// The remnant carries fractional DNA across shatters so none is lost to truncation.
			dnaMod += country.shatterDnaRemnant;
			int dna = Mathf.FloorToInt(dnaMod);
			country.shatterDnaRemnant = dnaMod - dna;
			this.disease.evoPoints += dna;
		}

		if (this.disease.IsTechEvolved("crystal_bloom"))
		{
			// Spores are 0.7 × infected% × vulnerability, halved when humid.
			float sporecount = 1f * this.infectedPercent * vulnerability * 0.7f;
			if (country.humid)
			{
				sporecount = sporecount * 0.5f;
			}

			// Below 1 the value becomes a chance of one spore, and from 1 up it is added as it is,
			// fraction included.
			if (sporecount < 1f)
			{
				if (ModelUtils.FloatRand(0f, 1f) < sporecount)
				{
					this.disease.sporeCounter += 1f;
				}
			}
			else
			{
				this.disease.sporeCounter += sporecount;
			}
		}

		if (this.disease.IsTechEvolved("explosive_fracture"))
		{
			// Takes a random 0.1 to (1 + 1% of global infectiousness) of the infected count as the
			// number of healthy people killed.
			double infectiousDead = (double)this.infectedPopulation*
									ModelUtils.FloatRand(0.1f, 1f + this.disease.globalInfectiousness * 0.01f);

			if (country.humid)
			{
				infectiousDead = infectiousDead * (0.5f + Mathf.Max(0.1f, (float)this.disease.humid));
			}

			// The share of the original population killed drives the extra vampire damage: a
			// random 70–100 × that share, raised by team armour.
			float infectiousDeadPerc = (float)(infectiousDead / this.originalPopulation);
			// For example, 10% killed with a roll of 80 gives 8, before the armour factor.
			float vampireExtraDamage = ModelUtils.IntRand(70, 100) * infectiousDeadPerc;
			vampireExtraDamage *= 1f + this.disease.gcomTeamArmour * 0.5f;

			//0 HP Kill
			if (this.healthyPopulation <= 1)
			{
				vampireExtraDamage *= 1.1f;
			}

			// Healthy people are moved to dead here, before the infected are.
			country.TransferPopulation(infectiousDead, Country.EPopulationType.HEALTHY, this.disease, Country.EPopulationType.DEAD);
			foreach (Vampire v in this.disease.vampires)
			{
				if (v.currentCountry == this.country)
					v.TakeDamage(Mathf.Max(1, vampireExtraDamage));
			}
		}

		// Base damage is a random 10–50 × infected%². For example, 0.5 infected with a roll of 20
		// gives 5. Every hit is at least 1.
		float vampireDamage = ModelUtils.IntRand(10, 50) * Mathf.Pow(this.infectedPercent, 2f);
		foreach (Vampire v in this.disease.vampires)
		{
			if (v.currentCountry == this.country)
				v.TakeDamage(Mathf.Max(1, vampireDamage));
		}

		// Captured before the transfer, so the global shattered share uses the pre-shatter count.
		double infected = this.infectedPopulation;

		country.TransferPopulation(infected, Country.EPopulationType.INFECTED, this.disease, Country.EPopulationType.DEAD);

		// Skipped when the world population is zero, avoiding a division by zero.
		if (w.totalPopulation > 0)
			this.disease.percRecentPeopleShattered += (float)(infected / w.totalPopulation);

		// Neighbours shatter only from direct triggers, unless resonance_cascade is evolved.
		if(this.disease.IsTechEvolved("cascade"))
		{
			//Only cascade further from neighbours with resonance cascade
			if((this.disease.IsTechEvolved("resonance_cascade") || !triggeredByNeighbor))
			{
				foreach (Country c in this.country.neighbours)
				{
					LocalDisease localDisease = c.GetLocalDisease(this.disease);
					if (localDisease.CanBeShattered())
					{
						localDisease.TriggerShatter(true);
					}
				}
			}
		}

		// GameUpdate_Xenolith lowers this by one each update, and IsShattered stays true until it
		// reaches zero.
		country.shatterAnimationSeconds = 5f;
	}

	/// <summary>
	/// The update process for Xenolith type Diseases.
	/// </summary>
	public void GameUpdate_Xenolith()
	{
		// Xenolith daily update. It refreshes percentages and the local stat multipliers, computes
		// priority, public order and cure research, runs team effects, spawns air and sea traffic,
		// spreads crystal and land infection, and then applies the population transfers and
		// counters. It ends by calling the country's own xenolith update.
		World w = World.instance;
		// Recomputed every update from the live border status.
		if (this.country.borderStatus)
			this.borderStatusValue = 1f;
		else
		{
			this.borderStatusValue = 0.05f;
			if (this.disease.closedBordersSpreadEnhance >= 1f)
				this.borderStatusValue = 0.6f * this.disease.closedBordersSpreadEnhance;
		}

		// Both flags are refreshed here from the disease's current picks.
		this.isSuperCureCountry = this.disease.superCureCountry == this.country;
		this.isNexus = this.disease.nexus == this.country;

		float totalCPop;
		// Chained assignments write each percentage to the country and to this instance. All of
		// them divide by originalPopulation.
		country.deadPercent = deadPercent = 1f * country.totalDead / country.originalPopulation;
		country.infectedPercent = infectedPercent = 1f * country.totalInfected / country.originalPopulation;
		country.zombiePercent = zombiePercent = 1f * country.totalZombie / country.originalPopulation;
		country.healthyPercent = 1f * country.totalHealthy / country.originalPopulation;
		country.healthyRecoveredPercent = 1f * country.healthyRecoveredPopulation / country.originalPopulation;
		// Only this instance's zombiePercent is zeroed. The country keeps its value.
		if (this.disease.HasScenExtraPop() == true)
		{
			this.zombiePercent = 0;
		}

		this.highestInfectedPercent = Mathf.Max(this.infectedPercent, this.highestInfectedPercent);

		// Immune and susceptible healthy shares of the original population.
		healthyImmunePercent = 1f * country.healthyPopulationImmune / country.originalPopulation;
		healthySusceptiblePercent = 1f * country.healthyPopulationSusceptible / country.originalPopulation;

		// An empty ape population (below 0.5) is reported as 100% dead and 0% healthy or infected.
		totalCPop = this.apeHealthyPopulation + this.apeInfectedPopulation + this.apeDeadPopulation;
		if (totalCPop < 0.5f)
		{
			this.apeInfectedPercent = 0f;
			this.apeHealthyPercent = 0f;
			this.apeDeadPercent = 1f;
		}
		else
		{
			this.apeHealthyPercent = 1f * this.apeHealthyPopulation / totalCPop;
			this.apeInfectedPercent = 1f * this.apeInfectedPopulation / totalCPop;
			this.apeDeadPercent = 1f * this.apeDeadPopulation / totalCPop;
		}
		// Rates are cleared every update. Of these, only H2I is recomputed below, so the zombie
		// and healthy-to-dead transfers apply their overrides alone.
		this.H2I = 0f;
		this.I2D = 0f;
		this.Z2D = 0f;
		this.H2D = 0f;
		this.H2Z = 0f;
		this.I2Z = 0f;
		this.D2Z = 0f;
		this.apeI2D = 0f;
		this.apeH2I = 0f;
		this.apeH2D = 0f;
		this.susceptibleH2D = 0f;
		this.immuneH2D = 0f;

		// Countdown started by TriggerShatter.
		if (country.shatterAnimationSeconds > 0)
		{
			country.shatterAnimationSeconds--;
		}

		// Counts updates since the country stopped being inert, but only after it has been made
		// non-inert at least once.
		if (country.inertState == Country.EInertState.NOT_INERT && country.inertRemovedCount > 0)
		{
			country.inertRemovedTimer++;
		}

		// Builds a weighted average of the disease's trait values over the country's traits.
		// Weights: wealthy 2, poverty 1, urban, rural, hot, cold and arid 3, humid 10.
		int numberCountryTypesAffectingInfectivity = 0;
		float infectivityModMultiplier = 0;
		if (country.wealthy)
		{
			numberCountryTypesAffectingInfectivity += 2;
			infectivityModMultiplier += this.disease.wealthy * 2;
		}

		if (country.poverty)
		{
			numberCountryTypesAffectingInfectivity += 1;
			infectivityModMultiplier += this.disease.poverty * 1;
		}

		if (country.urban)
		{
			numberCountryTypesAffectingInfectivity += 3;
			infectivityModMultiplier += this.disease.urban * 3;
		}

		if (country.rural)
		{
			numberCountryTypesAffectingInfectivity += 3;
			infectivityModMultiplier += this.disease.rural * 3;
		}

		if (country.hot)
		{
			numberCountryTypesAffectingInfectivity += 3;
			infectivityModMultiplier += this.disease.hot * 3;
		}

		if (country.cold)
		{
			numberCountryTypesAffectingInfectivity += 3;
			infectivityModMultiplier += this.disease.cold * 3;
		}

		if (country.humid)
		{
			numberCountryTypesAffectingInfectivity += 10;
			infectivityModMultiplier += this.disease.humid * 10;
		}

		if (country.arid)
		{
			numberCountryTypesAffectingInfectivity += 3;
			infectivityModMultiplier += this.disease.arid * 3;
		}

		// A country with no traits gets 1. For example, urban plus humid with urban 1 and humid
		// 0.5 gives (3 + 5) / 13 ≈ 0.615.
		if (numberCountryTypesAffectingInfectivity == 0)
		{
			infectivityModMultiplier = 1;
		}
		else
		{
			infectivityModMultiplier = infectivityModMultiplier / numberCountryTypesAffectingInfectivity;
		}


		// Stays 0 while global infectiousness is not positive. Otherwise it is the global value
		// plus the scaled government modifier, floored at 0.05.
		this.localInfectiousness = 0f;
		if (this.disease.globalInfectiousness > 0)
		{
			this.localInfectiousness = this.disease.globalInfectiousness + country.govLocalInfectiousness * infectivityModMultiplier;

			if (this.localInfectiousness < 0.05f)
				this.localInfectiousness = 0.05f;
		}

		// Severity is floored at 0.05 and not scaled. Lethality is scaled by the trait multiplier
		// and later floored at 0.
		this.localSeverity = (this.disease.globalSeverity + country.govLocalSeverity);
		if (this.localSeverity < 0.05f)
			this.localSeverity = 0.05f;
		// Negative sums are corrected by the checks below.
		this.localLethality = ((this.disease.globalLethality + country.govLocalLethality)) * infectivityModMultiplier;
		this.localCorpseTransmission = (this.disease.corpse_transmission + country.govLocalCorpseTransmission);

		this.localInfectedPercent = ((float)this.infectedPopulation / (float)this.originalPopulation);

		if (this.localSeverity < 0)
			this.localSeverity = 0;
		if (this.localLethality < 0)
			this.localLethality = 0;

		// While aligned, each stat whose global cap is positive becomes 2 × value + 5. For
		// example, 10 becomes 25.
		if (this.IsAligned())
		{
			if (this.disease.globalInfectiousnessMax > 0f)
				this.localInfectiousness = this.localInfectiousness * 2 + 5;
			if (this.disease.globalLethalityMax > 0f)
				this.localLethality = this.localLethality * 2 + 5;

			// Grows crystal terrain by infected%³ × 0.03. For example, 0.5 infected adds 0.00375.
			if (this.disease.IsTechEvolved("atomic_bonding"))
			{
				country.crystalTerrain += Mathf.Pow(this.infectedPercent, 3) * 0.03f;
			}
		}

		// The priority inputs. Severity with the scaled government part removed, and a severity² /
		// 100000 bonus once more than 10 people are infected.
		float severity = this.localSeverity - country.govLocalSeverity * infectivityModMultiplier;
		float interactionEffect = 0;
		// Ten or fewer infected give no interaction bonus.
		if (this.infectedPopulation > 10)
			interactionEffect = (severity * severity) / 100000;
		else
			interactionEffect = 0;
		// Saturating severity factor. Severity 30 gives 0.5.
		float infectionElement = severity / (30 + severity);
		float infectedRounding =  infectedPercent * 1.5f * infectionElement * (infectionElement)  + interactionEffect;

		// Saturating dead term: 3d / (0.3 + d). For example, 30% dead gives 1.5.
		float deadRounding = deadPercent * 3f / (0.3f + deadPercent);
		// Crystal contributes crystal² × 100, plus 0.1 per meteorite when global lethality is
		// positive.
		float crystalRounding = Mathf.Pow(country.crystalTerrain, 2) * 100f;

		//Add some value if the country has been hit by meteors
		if (this.disease.globalLethality > 0)
				crystalRounding += (country.numMeteorites * 0.1f);

		// Capped at 200 and floored. For example, importance 1, 20% infected at severity 30 gives
		// 0.075 + 0.009 = 0.084. With no dead or crystal, × 96 gives 8.
		this.localPriority = Mathf.Floor(Mathf.Min(200f, this.localBonusPriority + country.importance * (infectedRounding + deadRounding + crystalRounding * ModelUtils.FloatRand(0.8f, 1f)) * (96f + this.disease.difficultyVariable) * this.disease.outbreakLocalPriorityMultiplier));

		// Public order damage is 2i / (0.5 + i) × (severity / 135)² plus dead%.
		float legacyHumanKillLocal = (this.localSeverity / 135f);

		float percpublic = this.infectedPercent * 2 / (0.5f + this.infectedPercent) * legacyHumanKillLocal * legacyHumanKillLocal;
		float numpublic = this.deadPercent;

		float public_order_damage = percpublic + numpublic;
		// ComputePublicOrder also decays the disease-wide shield on every call.
		country.publicOrder = this.ComputePublicOrder(public_order_damage, this.disease);

		// Cure research runs only from the Analysing stage on. It is cut by 20% with no healthy
		// people left, floored at 0, and zeroed while aligned under Harmonic Vibrations.
		if (this.disease.xenolithResearchStage >= Disease.EResearchStage.Analysing)
		{
			this.localCureResearch = this.ComputeLocalCureResearch(this.disease);
			// Uses this instance's healthyPercent, which reads the country's value updated above.
			if (this.healthyPercent == 0f)
			{
				this.localCureResearch = this.localCureResearch * 0.8f;
			}

			this.localCureResearch = Mathf.Max(this.localCureResearch, 0);

			// This zeroing comes before the team bonus below, which can still add research.
			if (this.IsAligned() && this.disease.HasFlag(Disease.EGenericDiseaseFlag.GWF_Gene_Harmonic_Vibrations))
			{
				this.localCureResearch = 0;
			}
		}

		//Handle vampire teams in country
		if (this.hasTeam)
		{
			// teamMod is 1 when the continent has the xenolith team tech and 0 otherwise.
			float teamMod = 0;
			if (disease.IsContinentXenolithTeamMod(country.continentType))
				teamMod++;

			//Normal
			float currentteamMod = 1f;
			// Starts at 1 + (difficultyVariable − 1) × 0.1. For example, 3 gives 1.2.
			currentteamMod += (this.disease.difficultyVariable - 1) * 0.1f;
			// Each vampire is damaged on fully crystallised, empty, active ground, or repaired
			// where healthy people remain. The same pass adjusts the shared multiplier, so each
			// additional vampire compounds it.
			foreach (Vampire v in this.disease.GetVampires(this.country))
			{
				// Damage needs full crystal, no healthy people and a non-inert country.
				if((this.country.crystalTerrain >= 1f && this.healthyPercent <= 0f && this.country.inertState == Country.EInertState.NOT_INERT))
				{
					// Damage is a random 0 to (1 − global healthy), plus 3 × average crystal³,
					// plus global dead³, divided by 1 + teamMod.
					float damage = 1 * ModelUtils.FloatRand(0f, 1f - this.disease.globalHealthyPerc);
					damage += 3 * Mathf.Pow(this.disease.crystalTerrainWeightedAvg, 3f) + Mathf.Pow(this.disease.globalDeadPerc, 3f);
					damage /= 1 + teamMod;

					// From 100 meteorites on, damage is scaled by (1 − global healthy)².
					if(country.numMeteorites >= 100) //Meteorite death rate start
					{
						damage *= Mathf.Pow(1 - this.disease.globalHealthyPerc, 2f);
					}

					//Max Death Rate
					if(this.disease.crystalTerrainWeightedAvg >= 0.999f)
					{
						damage += 20f;
					}

					v.TakeDamage(damage);
				}
				else if (this.healthyPercent > 0 && v.vampireHealth < v.vampireHealthMax)
				{
					// Repair adds 1 + teamMod (+1 with medivac), minus 0.1 × difficulty, plus
					// healthy%, plus (1 − crystal), capped at max. For example, 1 − 0.1 + 0.5 +
					// 0.8 gives 2.2.
					float repair = 1 + teamMod;
					if (this.disease.IsTechEvolved("medivac_transports"))
					{
						repair += 1;
					}

					v.vampireHealth = Mathf.Min(v.vampireHealthMax, v.vampireHealth + (repair - this.disease.difficultyVariable * 0.1f) + this.healthyPercent + (1 - country.crystalTerrain));
				}



				// Fallback if player has accumulated excess of evo points and does not spend them (only on non-cheat mode)
				int fallbackEvo = 10 + disease.evoPointsSpent;
				// Evo points held above 10 + points spent add up to 5, at one per 20. For example,
				// 70 held and 20 spent give an excess of 40 and +2. Outside unlimited-cheat mode
				// this is added once per vampire.
				if (disease.evoPoints > fallbackEvo && !disease.HasCheat(Disease.ECheatType.UNLIMITED))
				{
					currentteamMod += Mathf.Min(5, (disease.evoPoints - fallbackEvo) / 20f);
				}

				// The multiplier is then scaled by the vampire's health ratio and floored at 0.1.
				// Two vampires at half health each halve it.
				float lifeRatio = v.vampireHealth / v.vampireHealthMax;
				// reduce scaling when vampire is low (even in cheat mode) to prevent countries with full crystal terrain depopulation
				currentteamMod = Mathf.Max(0.1f, currentteamMod * lifeRatio);
			}

			// teamMod is added after the loop, so health scaling does not reduce it.
			currentteamMod += teamMod;
			// Teams on crystal advance the investigation by 0.03 × (1 + crystal) × mod, or from
			// Analysing on add research.
			if (country.crystalTerrain > 0)
			{
				if (this.disease.xenolithResearchStage == Disease.EResearchStage.Investigation)
				{
					this.disease.xenolithInvestigating = this.disease.xenolithInvestigating +
												  (0.03f * (1 + country.crystalTerrain)) * currentteamMod;
				}
				else if (this.disease.xenolithResearchStage >= Disease.EResearchStage.Analysing)
				{
					if (this.disease.IsTechEvolved("research_specialists"))
					{
						currentteamMod += 1f;
					}

					// Adds max(research, 10000) × (crystal + 0.1 × min(100, meteorites)) × mod.
					// For example, 0.5 crystal, 10 meteorites and mod 2 add 10000 × 1.5 × 2 =
					// 30000.
					this.localCureResearch = this.localCureResearch + Mathf.Max(localCureResearch, 10000) * (country.crystalTerrain + 0.1f * Mathf.Min(100, country.numMeteorites)) * currentteamMod;
				}
			}

			if (this.disease.xenolithResearchStage == Disease.EResearchStage.Deployment
				&& country.inertRemovedTimer < 30f - this.disease.difficultyVariable && !this.hasTeam)
			{
				float max = 20f - this.disease.difficultyVariable;
				float min = 30f - this.disease.difficultyVariable - max;
				float inertTimeProportion = (country.inertRemovedTimer - max) / min;

				float inertTimeMultiplier = Mathf.Lerp(0f, 1, inertTimeProportion);
				this.localCureResearch = this.localCureResearch * (inertTimeMultiplier);
			}

			//Engineering Specialists
			//4% chance each day of country becoming inert
			if (this.disease.xenolithResearchStage == Disease.EResearchStage.Deployment
				&& this.disease.IsTechEvolved("engineering_specialists") && ModelUtils.FloatRand(0f, 100f) < 4 * currentteamMod)
			{
				// Reached with a chance of 4 × currentteamMod percent. For example, mod 2 gives 8
				// percent. Vampire timers are set one below their wait time either way.
				if (this.country.inertState == Country.EInertState.NOT_INERT)
					this.country.inertState = Country.EInertState.IS_INERT;

				foreach (Vampire v in this.disease.GetVampires(country))
				{
					v.waitTurnsTimer = v.waitTurnsTime - 1;
				}
			}
		}

		// Counts updates while priority stays above zero.
		if (this.localPriority > 0f)
			this.localPriorityCounter = this.localPriorityCounter + 1f;
		else
			this.localPriorityCounter = 0f;


		// Infectiousness is cut to 20% while there are infected and either lethality or crystal is
		// zero.
		float infectiousness = this.localInfectiousness;

		// The cut does not apply when no one is infected.
		if (localLethality == 0 || country.crystalTerrain == 0)
		{
			if (this.infectedPopulation > 0)
			{
				infectiousness = infectiousness * 0.2f;
			}
		}
		float lethality = this.localLethality;

		//Contribute to infectivity handling
		float ICounter = (infectiousness / 100);
		// Personal density is base density × current / original. For example, base 1 with half the
		// population left gives 0.5. Zero current population leaves it at 0.
		float personalPopulationDensity = 0f;
		if (country.currentPopulation > 0)
			personalPopulationDensity = country.basePopulationDensity / ((float)country.originalPopulation / country.currentPopulation);

		// The larger of base density and crystal terrain. It is used for crystal spread and
		// crystal deaths, not for personal contact.
		float popDensity = Mathf.Max(country.basePopulationDensity, country.crystalTerrain);
		// Corpse term is corpse transmission × dead / original, floored at 0.
		float deadbodyInfectivity = 0f;
		if (country.deadPopulation > 0)
			deadbodyInfectivity = this.localCorpseTransmission / ((float)country.originalPopulation / country.deadPopulation);
		if (deadbodyInfectivity < 0)
			deadbodyInfectivity = 0f;

		// Infection chance is infectiousness / 100 × (personal density + corpse term).
		float infectionChance = ICounter * personalPopulationDensity + ICounter * deadbodyInfectivity;

		// Lethality per mille is the crystal growth rate fed into the terrain spread below.
		float lethalityTerm = lethality * 0.001f;

		// On continents with the stat mod, both infection chance and crystal growth scale by the
		// humid trait, floored at 0.1.
		if(disease.IsContinentXenolithStatMod(country.continentType))
		{
			infectionChance *= Mathf.Max(0.1f, (float)disease.humid);
			lethalityTerm *= Mathf.Max(0.1f, (float)disease.humid);
		}

		infectionChance *= country.genericLocalConditionMod;

		// Air traffic runs only from a non-inert country with open airports, over each of its
		// routes.
		if (country.hasAirports && country.airportStatus && country.inertState == Country.EInertState.NOT_INERT)
		{
			for (int i = 0; i < country.airRoutes.Count; i++)
			{
				TravelRoute r = country.airRoutes[i];

				//Prepare initial values
				if (!r.initialised)
				{
					// A random start between -1 and 1 staggers first departures, and the direction
					// is randomised once.
					r.currentTime = ModelUtils.FloatRand(-1f, 1f);
					r.forward = (ModelUtils.IntRand(0, 10) > 5);
					r.initialised = true;
				}

				//Unpredictability factor
				if (ModelUtils.IntRand(0, 100) < 80)
				{
					// With IntRand(0, 100) below 80 the direction flips, so a route is processed
					// from either end across updates.
					r.forward = !r.forward;
				}

				//fill from source to destination in the predetermined direction
				Country source = r.forward ? r.source : r.destination;
				Country destination = r.forward ? r.destination : r.source;

				if (source != null && destination != null && source.airportStatus && destination.airportStatus)
				{
					LocalDisease sourceLocal = source.GetLocalDisease(this.disease);

					LocalDisease destinationLocal = this.disease.GetLocalDisease(destination);

					// Departures scale with frequency, the remaining population share and (1 −
					// severity / 100). At most one plane leaves per route per update.
					float numFlights = r.frequency * source.currentPopulation / (source.originalPopulation) * (1 - sourceLocal.localSeverity / 100);
					r.currentTime += numFlights;
					// Fractions carry over. Frequency 0.4 launches a plane on roughly every second
					// or third update.
					if (r.currentTime >= 1f)
					{
						r.currentTime = r.currentTime - 1f;

						Vehicle v = Vehicle.Create();
						v.type = Vehicle.EVehicleType.Airplane;
						v.subType = Vehicle.EVehicleSubType.Normal;
						v.SetRoute(source, destination);

						// Infected board when 100 × infected share × air rate × air transmission ×
						// random 0.1–2 × a rare 5000 or 100 boost reaches max(12 − destination
						// infectiousness / 10, 1). For example, destination infectiousness 50 sets
						// the bar at 7.
						if (100f * ((float)sourceLocal.infectedPopulation / source.originalPopulation) * this.disease.globalAirRate * this.disease.airTransmission * ModelUtils.FloatRand(0.1f, 2) * (ModelUtils.IntRand(0, 100) < 1 ? 5000 : (ModelUtils.IntRand(0, 100) < 5 ? 100 : 1)) >= Mathf.Max(12f - destinationLocal.localInfectiousness / 10, 1f))
						{
							v.AddInfected(this.disease, ModelUtils.IntRand(1, 10));
						}

						World.instance.AddVehicle(v);
					}
				}
			}
		}

		// A country with no crystal, and not inert, can gain 0.0001 crystal from each active
		// crystal neighbour whose roll reaches 0.8.
		if (country.crystalTerrain == 0 && country.inertState == Country.EInertState.NOT_INERT)
		{
			foreach (Country n in country.neighbours)
			{
				if (n.crystalTerrain != 0 && n.inertState != Country.EInertState.IS_INERT)
				{
					float bypass = 1f;
					if (n.humid)
					{
						bypass = Mathf.Max(0.1f, Mathf.Min(1f, (float)this.disease.humid));
						bypass = ModelUtils.FloatRand(bypass, 1f);
					}

					// The roll is neighbour crystal^(1 + landArea × landRate) × bypass × random 0
					// to land transmission, with a rare ×10. Larger neighbours need more crystal,
					// and a humid neighbour's bypass is a random humid-based value to 1.
					if (Mathf.Pow(n.crystalTerrain, 1f + n.landArea * this.disease.globalLandRate) * bypass * ModelUtils.FloatRand(0f, this.disease.land_transmission) * (ModelUtils.IntRand(0, 100) < 1 ? 10 : 1) >= (0.8f))
					{
						country.crystalTerrain += 0.0001f;
					}
				}
			}
		}


		// Land infection only seeds countries with no infected. Each infected neighbour can add
		// 1–10 infected.
		if (this.infectedPopulation < 1)
		{
			foreach (Country n in country.neighbours)
			{
				LocalDisease other = n.GetLocalDisease(this.disease);
				if (other.infectedPopulation >= 1)
				{
					float borderFactor = other.borderStatusValue * this.borderStatusValue;
					// Needs 100 × neighbour infected share × the product of both border values ×
					// random 0–2, with a rare ×1000, to reach max(13 − infectiousness, 1). It also
					// needs landRoutesMult above a random 0–100.
					if ((100f * ((float)other.infectedPopulation / n.originalPopulation) * borderFactor * ModelUtils.FloatRand(0f, 2f) * (ModelUtils.IntRand(0, 100) < 1 ? 1000 : 1) >= Mathf.Max(13f - infectiousness, 1f)) && World.instance.landRoutesMult > ModelUtils.IntRand(0, 100))
					{
						country.TransferPopulation(ModelUtils.IntRand(1, 10), Country.EPopulationType.HEALTHY, this.disease, Country.EPopulationType.INFECTED);
					}
				}
			}
		}

		// Sea traffic mirrors air traffic but uses port status, sea rate and transmission, and a
		// lower bar.
		if (country.seaRoutes.Count > 0 && country.portStatus && country.inertState == Country.EInertState.NOT_INERT)
		{
			for (int i = 0; i < country.seaRoutes.Count; i++)
			{
				TravelRoute r = country.seaRoutes[i];

				//Prepare initial values
				if (!r.initialised)
				{
					r.currentTime = ModelUtils.FloatRand(-1f, 1f);
					r.forward = (ModelUtils.IntRand(0, 10) > 5);
					r.initialised = true;
				}

				//Unpredictability factor
				if (ModelUtils.IntRand(0, 100) < 80)
				{
					r.forward = !r.forward;
				}

				//fill from source to destination in the predetermined direction
				Country source = r.forward ? r.source : r.destination;
				Country destination = r.forward ? r.destination : r.source;

				LocalDisease sourceLocal = source.GetLocalDisease(this.disease);

				LocalDisease destinationLocal = this.disease.GetLocalDisease(destination);

				// Computed before the port check, from the source's population share and severity.
				float numBoats = r.frequency * source.currentPopulation / (source.originalPopulation) * (1 - sourceLocal.localSeverity / 100);

				if (source.portStatus && destination.portStatus)
				{
					r.currentTime += numBoats;
					if (r.currentTime >= 1f)
					{
						r.currentTime = r.currentTime - 1f;

						if (destination != null)
						{
							// The same score as for planes, with sea rate and transmission. The
							// bar is max(10 − destination infectiousness / 10, 1), two lower than
							// for air.
							float bypass = (100f * ((float)sourceLocal.infectedPopulation / source.originalPopulation) * this.disease.globalSeaRate * this.disease.seaTransmission) * ModelUtils.FloatRand(0.1f, 2f) * (ModelUtils.IntRand(0, 100) < 1 ? 5000 : (ModelUtils.IntRand(0, 100) < 5 ? 100 : 1));

							Vehicle v = Vehicle.Create();

							v.type = Vehicle.EVehicleType.Boat;
							v.subType = Vehicle.EVehicleSubType.Normal;
							v.SetRoute(source, destination);

							// A boat with no infected still sails.
							if (bypass >= Mathf.Max(10f - destinationLocal.localInfectiousness / 10, 1f))
							{
								v.AddInfected(this.disease, ModelUtils.IntRand(1, 10));
							}

							World.instance.AddVehicle(v);
						}
					}
				}
			}
		}



		//blue plane
		if (this.country == this.disease.superCureCountry)
		{
			// Counts only in the super-cure country.
			this.turnsSinceBluePlane++;

			// A launch needs more than 21 updates since the last plane, awareness above 0.5,
			// positive public order, and a random 0–1.3 roll below (infected + 2 × dead) / world ×
			// priority / 100. For example, 10% infected, 5% dead and priority 50 give 0.1, about a
			// 7.7% chance.
			if (this.turnsSinceBluePlane > LocalDisease.EXTENDED_ALIGNMENT_DURATION + 1
				&& this.disease.globalAwareness > 0.5f
				&& this.country.publicOrder > 0f
				&& ModelUtils.FloatRand(0f, 1.3f) < ((float)disease.totalInfected + (float)disease.totalDead * 2) / World.instance.totalPopulation * disease.globalPriority / 100f)
			{
				// Reset on a successful roll even if no infected target is found.
				this.turnsSinceBluePlane = 0;
				Country randomInfected = this.disease.GetRandomInfectedCountry(this.country);
				if (randomInfected != null)
				{
					Vehicle v = Vehicle.Create();
					v.type = Vehicle.EVehicleType.Airplane;
					v.subType = Vehicle.EVehicleSubType.Cure;
					v.actingDisease = this.disease;
					v.SetRoute(this.country, randomInfected);
					World.instance.AddVehicle(v);
				}
			}
		}

		// Always cleared in the xenolith update.
		this.cureRollout = 0f;

		{
			// Crystal-driven infection: healthy × 1.2 × crystal² × chance² × random 0 to (1 +
			// meteorites) × density. It is capped by infected × random 1 to 10(1 + meteorites) ×
			// (100 × crystal)², and the cap is never below 1. With no crystal the first term is 0,
			// so H2I stays 0.
			H2I = H2I + Mathf.Min(healthyPopulation * 1.2f * Mathf.Pow(country.crystalTerrain, 2) * Mathf.Pow(infectionChance, 2) * ModelUtils.FloatRand(0, 1 + country.numMeteorites) * popDensity, Mathf.Max((infectedPopulation * ModelUtils.FloatRand(1f, 10 * (1 + country.numMeteorites)) * Mathf.Pow(country.crystalTerrain * 100f, 2f)), 1));
			// Ground infection adds infected × chance × ground × random × personal density × (1.2
			// − infected%), never negative.
			if (this.disease.groundInfection > 0)
				H2I = H2I + Mathf.Max(0f, (infectedPopulation * (infectionChance * this.disease.groundInfection * ModelUtils.FloatRand(0f, 1f) * personalPopulationDensity * (1.2f - infectedPercent))));

			long countryHealthySpread = 0;
			if (country.inertState == Country.EInertState.NOT_INERT)
			{
				// Inert countries skip terrain growth, crystal deaths and all H2I and I2D
				// transfers.
				int numLandNeighbours = ComputeTotalLandNeighbours();
				int numInfectedLandNeighbours = ComputeInfectedLandNeighbours();
				float G = 0.2f; //Building growth across borders multiplier
				// The border factor is (infected neighbours / neighbours)². For example, 2 of 4
				// infected gives 0.25, a multiplier of 1 + 2 × 0.2 × 0.25 = 1.1, and shrinks the
				// effective land area to match.
				float contaminatedBorderMod = Mathf.Pow(numLandNeighbours > 0 ? (float)numInfectedLandNeighbours / (float)numLandNeighbours : 0f, 2f);
				float landBorderEffectMultiplier = 1 + numInfectedLandNeighbours * G * contaminatedBorderMod;
				float adjustedLandArea = country.landArea / landBorderEffectMultiplier;

				// Resistance constant 400, divided by 2 + meteorites while aligned, and scaled by
				// 1 − average crystal³.
				float C_Pipes = 400;
				if (IsAligned())
					C_Pipes = C_Pipes / (2 + country.numMeteorites);


				//Checking resistance by combining terrain shielding
				C_Pipes = C_Pipes * (1 - Mathf.Pow(this.disease.crystalTerrainWeightedAvg, 3));
				// Larger areas resist growth more. For example, area 0.1 with 400 gives 1 / (1 +
				// 4) = 0.2.
				float resistanceProportion = 1 / (1 + Mathf.Pow(adjustedLandArea, 2) * C_Pipes);

				// Terrain grows only once it already has crystal or has been hit by a meteor.
				if (country.crystalTerrain > 0 || country.numMeteorites > 0)
				{
					country.crystalTerrain += lethalityTerm * resistanceProportion * ModelUtils.FloatRand(0f, 1 + 0.5f * country.numMeteorites);
				}

				// Crystal deaths start above 0.75 crystal and follow ((c − 0.75) / 0.25)³. For
				// example, 0.875 gives 0.125, × random × density × 0.003.
				float D_CtoD = Mathf.Pow(Mathf.Clamp((country.crystalTerrain - 0.75f) / 0.25f, 0, 1), 3) * ModelUtils.FloatRand(0, 1) * popDensity * 0.003f;
				// Poor countries triple the rate. Others scale it by 1 + average crystal.
				// Importance divides it.
				if (country.poverty)
					D_CtoD = D_CtoD * 3;
				else
					D_CtoD = D_CtoD * (1 + this.disease.crystalTerrainWeightedAvg);
				// The same rate is applied to healthy people, and to infected people with an extra
				// random factor.
				D_CtoD = D_CtoD / country.importance;
				country.TransferPopulation((long)(healthyPopulation * D_CtoD), Country.EPopulationType.HEALTHY, this.disease, Country.EPopulationType.DEAD);
				country.TransferPopulation((long)(infectedPopulation * D_CtoD * ModelUtils.FloatRand(0f, 1f)), Country.EPopulationType.INFECTED, this.disease,
					Country.EPopulationType.DEAD);

				//Spread internally
				double remH2I = country.TransferPopulation(H2I + infectedPopulationOverride, Country.EPopulationType.HEALTHY, this.disease, Country.EPopulationType.INFECTED);

				//we'll take it as the amount that should have been H2I, adding the override and cutting off what wasn't spread
				countryHealthySpread = (long)(H2I + infectedPopulationOverride - remH2I);

				// countryHealthySpread above is requested H2I plus override minus the value
				// returned by that transfer. I2D is always zero in this update, so only the dead
				// override moves infected people to dead here.
				double infectionToDead = I2D + deadPopulationOverride;

				// When this call returns a positive value, the same amount is then requested from
				// healthy to dead.
				double toDead = country.TransferPopulation(infectionToDead, Country.EPopulationType.INFECTED, this.disease, Country.EPopulationType.DEAD);

				// The difference between the request and the healthy-to-dead call's return is
				// added to countryHealthySpread.
				if (toDead > 0)
				{
					double spreadAmount = toDead;
					double toDeadTrue = country.TransferPopulation(toDead, Country.EPopulationType.HEALTHY, this.disease,
						Country.EPopulationType.DEAD);

					countryHealthySpread += (long)(spreadAmount - toDeadTrue);
				}

			}

			// Crystal is capped at 1. Reaching the cap shows the full-crystal bubble once per
			// country.
			if (country.crystalTerrain > 1)
			{
				country.crystalTerrain = 1f;
				SpawnFullCrystalBubble();
			}

			// Negative zombie-to-dead rates and overrides are raised to zero before the transfer.
			if (this.Z2D < 0)
			{
				this.Z2D = 0;
			}

			if (this.Z2DOverride < 0)
			{
				this.Z2DOverride = 0;
			}

			// Transfers run in a fixed order: dead→zombie, infected→zombie, healthy→zombie,
			// zombie→dead, healthy→dead. Each sees the pools left by the previous one.
			country.TransferPopulation(this.D2Z + D2ZOverride, Country.EPopulationType.DEAD, this.disease, Country.EPopulationType.ZOMBIE);

			country.TransferPopulation(this.I2Z + I2ZOverride, Country.EPopulationType.INFECTED, this.disease, Country.EPopulationType.ZOMBIE);

			country.TransferPopulation(this.H2Z + H2ZOverride, Country.EPopulationType.HEALTHY, this.disease, Country.EPopulationType.ZOMBIE);

			country.TransferPopulation(this.Z2D + Z2DOverride, Country.EPopulationType.ZOMBIE, this.disease, Country.EPopulationType.DEAD);

			country.TransferPopulation(this.H2D + H2DOverride, Country.EPopulationType.HEALTHY, this.disease, Country.EPopulationType.DEAD);

			// Every override is consumed by this update.
			this.deadPopulationOverride = 0f;
			this.infectedPopulationOverride = 0f;
			this.Z2DOverride = 0f;
			this.H2DOverride = 0f;
			this.H2ZOverride = 0f;
			this.I2ZOverride = 0f;
			this.D2ZOverride = 0f;

			// The reported spread is raised to the real rise in infected when it is lower. For
			// example, a spread of 40 with infected up 60 since the last update reports 60.
			if (countryHealthySpread >= 0 && countryHealthySpread < (this.allInfected - this.prevInfected))
				countryHealthySpread = this.allInfected - this.prevInfected;
			// Disease-wide per-turn counters receive this country's deltas, then the prev*
			// snapshots move to the current values.
			this.disease.infectedThisTurn += countryHealthySpread;
			this.disease.deadThisTurn += (this.killedPopulation - this.prevKilled);
			this.disease.zombiesThisTurn += (this.zombie - this.prevZombie);
			this.disease.infectedApesThisTurn += (this.apeInfectedPopulation - this.prevInfectedApes);
			this.prevInfected = this.allInfected;
			this.prevZombie = this.zombie;
			this.prevKilled = this.killedPopulation;
			this.prevInfectedApes = this.apeInfectedPopulation;

			// Zombies count toward the infect bubble except for vampire diseases. Xenolith
			// diseases use crystal presence alone.
			long showInfection = this.allInfected;
			if (this.disease.isVampire == false)
				showInfection += this.zombie;

			// Overrides the count with 1 or 0, so only crystal terrain matters for these diseases.
			if (this.disease.isXenolithType)
			{
				if (this.country.crystalTerrain > 0)
					showInfection = 1;
				else
					showInfection = 0;
			}

			// Shown once per instance. The counter of untouched bubbles rises with it.
			if (showInfection > 0 && !this.infectBonusShown)
			{
				this.infectBonusShown = true;
				this.disease.numInfectBubblesWithoutTouch += 1;
				BonusIcon bonus = new BonusIcon(this.disease, this.country, BonusIcon.EBonusIconType.INFECT);
				w.AddBonusIcon(bonus);
			}

			// One orange flask per 1000 of medical budget, between 1 and 10. For example, a budget
			// of 4500 gives 4.
			int orange = Mathf.Clamp( //Number of orange flasks
				(int)((this.country.medicalBudget + 1f) / 1000f),
				1, //Min = 1,
				10); //Max = 10;

			// Lost flasks are (1 − public order) × orange, truncated. For example, order 0.6 with
			// 4 flasks gives 1.
			this.flaskBroken = Mathf.Clamp(
				(int)((1f - country.publicOrder) * orange), //Number of lost flasks (based on public order)
				0,
				10); //Max = 10;

			// Researched flasks are ceil(allocation × orange), capped at what is left. For
			// example, 0.3 × 4 gives 2.
			this.flaskResearched = Mathf.Clamp(
				Mathf.CeilToInt(this.cureResearchAllocation * orange), //Number of used flasks(Instant - Based on allocation)
				0,
				orange - this.flaskBroken); //Max of orange calcualted leftover

			//With an active or inactive lab, allocate all remaining flasks to research
			if (country.apeLabStatus == EApeLabState.APE_LAB_ACTIVE || country.apeLabStatus == EApeLabState.APE_LAB_INACTIVE)
			{
				// With a working system and a lab, all remaining flasks become researched.
				if (this.disease.genSysWorking > 0)
				{
					this.flaskResearched = orange - this.flaskBroken;
				}
			}

			//Half flasks from inactive labs
			if (country.apeLabStatus == EApeLabState.APE_LAB_INACTIVE && this.disease.genSysWorking > 0)
			{
				// An inactive lab then halves that with integer division. For example, 3 left
				// gives 1.
				this.flaskResearched = (orange - this.flaskBroken) / 2;
			}

			//Remaining (Instant - Based on allocation)
			this.flaskEmpty = orange - this.flaskBroken - this.flaskResearched;

			// The snapshots are refreshed before the country update so it reads this turn's
			// values.
			this.originalPopulation = country.originalPopulation;
			this.uninfectedPopulation = this.uninfected;
			// The country's own xenolith update runs last, after all transfers above.
			country.GameUpdate_Xenolith();
		}
	}
	/// <summary>
	/// Delegates formatting to the country.
	/// </summary>
	public string GetCrystalTerrainPercentString()
	{
		return this.country.GetCrystalTerrainPercentString();
	}

	/// <summary>
	/// Counts neighbours that have infected or zombies for this disease, or any crystal terrain.
	/// </summary>
	private int ComputeInfectedLandNeighbours()
	{
		int numInfectedByLand = 0;
		foreach (Country n in country.neighbours)
		{
			LocalDisease l = n.GetLocalDisease(this.disease);
			if (l.infectedPopulation + l.zombiePopulation > 0 || n.crystalTerrain > 0)
			{
				numInfectedByLand++;
			}
		}

		return numInfectedByLand;
	}
	/// <summary>
	/// Counts every land neighbour, infected or not.
	/// </summary>
	private int ComputeTotalLandNeighbours()
	{
		return country.neighbours.Count;
	}

	/// <summary>
	/// Returns public order from 0 to 1 after applying the disease-wide shield. The shield decays
	/// on every call, so each country's update wears it down further.
	/// </summary>
	private float ComputePublicOrder(float public_order_damage, Disease d)
	{
		// The shield keeps 1 − dead⁵ of its value. For example, 50% dead keeps 0.96875, and 100%
		// dead removes it.
		d.globalPublicOrderShield *= 1 - Mathf.Pow(this.deadPercent, 5f);

		public_order_damage *= 1 - d.globalPublicOrderShield;
		public_order_damage = Mathf.Max(0, public_order_damage);

		// 1 − damage + government order × importance + difficulty / 100, clamped to 0–1. For
		// example, damage 0.2 behind a 0.5 shield gives 0.9.
		return Mathf.Min(Mathf.Max(0, 1 - public_order_damage + country.govPublicOrder * country.importance + (d.difficultyVariable / 100)), 1f);
	}

	/// <summary>
	/// Research is medical budget × allocation used × a public order factor.
	/// </summary>
	private float ComputeLocalCureResearch(Disease d)
	{
		// The allocation is at least half the allocation plus the disease minimum. For example,
		// 0.1 with a minimum of 0.2 gives 0.25.
		float howMuchToUse = Mathf.Max(this.cureResearchAllocation, (this.cureResearchAllocation * 0.5f + d.minResearchAllocation));
		float howMuchPublicOrderToUse = this.country.medicalBudget * howMuchToUse;

		float publicOrderMaxForCureResearch = this.country.publicOrder;

		// Positive research mods can lift the order factor. The AI-assist one applies only while
		// the country is not all dead.
		if (d.globalResearchAgiMod > 0f)
			publicOrderMaxForCureResearch = Mathf.Max(publicOrderMaxForCureResearch, d.globalResearchAgiMod);

		if (d.globalResearchAiAssistMod > 0f && this.deadPercent < 1f)
			publicOrderMaxForCureResearch = Mathf.Max(publicOrderMaxForCureResearch, d.globalResearchAiAssistMod);

		// only let player spend r&d proportional to remaining public order
		return howMuchPublicOrderToUse * publicOrderMaxForCureResearch;
	}

	/// <summary>
	/// Creates a xenolith team with 100 health and a wait time of 3–6 at a random point in the
	/// country, registers it with the disease and the country, and plays the creation sound. Births
	/// are counted only after turn 20 and not for vampire diseases.
	/// </summary>
	public void SpawnXenolithTeam()
	{
		//Vampire Team addition
		Vampire team = Vampire.Create();
		team.vampireType = Vampire.VampireType.VT_XENOLITH_TEAM;
		team.currentCountry = this.country;

		bool solo = this.disease.isVampire;
		CountryView cv = CInterfaceManager.instance.GetCountryView(this.country.id);
		team.currentPosition = cv.GetRandomPositionInsideCountry();
		team.actingDisease = this.disease;
		if (this.disease.turnNumber > EXTENDED_ALIGNMENT_DURATION && !solo)
			this.vampireBirthCount++;

		// Health and max health start equal, so repair has nothing to add until the team takes
		// damage.
		team.vampireHealth = team.vampireHealthMax = 100f;
		team.waitTurnsTimer = 0;
		// The timer starts at zero and the wait time is IntRand(3, 6).
		team.waitTurnsTime = ModelUtils.IntRand(3, 6);
		//Add to vampire lists
		this.disease.vampires.Add(team);

		//Add to country (fort system)
		team.AddToCountry(this.country, team.currentPosition, true);

		CSoundManager.instance.PlaySFX("vampire_fort_create", false, 1f);
	}
	/// <summary>
	/// The country's flag allows one full-crystal bubble per country, however many diseases or
	/// updates reach full crystal.
	/// </summary>
	public void SpawnFullCrystalBubble()
	{
		if (!country.fullCrystalBubbleSpawned)
		{
			country.fullCrystalBubbleSpawned = true;
			World.instance.AddBonusIcon(new BonusIcon(this.disease, this.country, BonusIcon.EBonusIconType.CRYSTAL));
		}
	}
}
