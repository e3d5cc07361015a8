/*
 * Holds one multiplayer disease's per-country state in an MPLocalDiseaseData record and runs its
 * country step. Every overridden property reads and writes that record directly, so managed code
 * and MPDiseaseExternal.DiseaseCountryUpdate share one copy of every value. GameUpdate requires
 * the owning disease to be an MPDisease and the country an MPCountry. It finds the opposing local
 * disease in the same country and passes all four records to the native update. It then samples
 * the new percentages, spreads the disease, and raises the infect bubble once.
 */
using UnityEngine;

/// <summary>
/// One multiplayer disease in one country. Every model value lives in mData, the record handed to
/// the multiplayer native library, so the overrides below only forward to it; the native
/// per-country step runs in GameUpdate.
/// </summary>
public class MPLocalDisease : LocalDisease
{
	/// <summary>
	/// Created with the object and never replaced in this class, so every property below works on
	/// the same record from the first read.
	/// </summary>
	public MPLocalDiseaseData mData = new MPLocalDiseaseData();

	/// <summary>
	/// The country step of MPDisease.GameUpdate, run between the disease update and the post-local
	/// update: the native side moves this disease's population in the country, seeing the opponent's
	/// local data there too. Afterwards the weekly samples shown on the country screens are pushed,
	/// the disease spreads along routes and borders, and a first infection shows an infect bubble.
	/// </summary>
	public override void GameUpdate()
	{
		// Both casts must succeed because the native call needs the multiplayer records of the
		// disease and the country.
		MPDisease mpDisease = disease as MPDisease;
		MPCountry mpCountry = country as MPCountry;
		if (mpDisease == null || mpCountry == null)
		{
			// On failure nothing of this tick runs: no native step, no weekly samples, no spread
			// and no bubble.
			Debug.LogError("MPLocalDisease needs an MPDisease in an MPCountry");
			return;
		}

		// Stays null when no opponent is present, and the native step then receives null for the
		// opponent's record.
		MPLocalDisease other = null;
		// The opponent is the first local disease here that is multiplayer, is not this object and
		// belongs to a different disease. For example, with [this, opponent] it picks opponent; an
		// entry of this same disease is skipped.
		for (int i = 0; i < country.localDiseases.Count; i++)
		{
			MPLocalDisease ld = country.localDiseases[i] as MPLocalDisease;
			if (ld != null && ld != this && ld.disease != disease)
			{
				other = ld;
				break;
			}
		}

		// The native update must run before the pushes below, so the weekly samples hold this
		// tick's values and not last tick's.
		MPDiseaseExternal.DiseaseCountryUpdate(mpDisease.mData, mpCountry.mData, mData, other != null ? other.mData : null);

		// infectedPercent and deadPercent read mData, so these pushes record what the native step
		// just wrote.
		infectedPercWeeklyChange.Push(infectedPercent);
		deadPercWeeklyChange.Push(deadPercent);

		// The native step stays inside the country; spread to other countries is managed, as in
		// single player.
		LocalDiseaseSpread.FromCountry(this);

		// The first infection here shows an infect bubble once.
		if (allInfected > 0 && !infectBonusShown)
		{
			// The flag is set before the icon is added, so later ticks with infected people never
			// show a second bubble in this country.
			infectBonusShown = true;
			disease.numInfectBubblesWithoutTouch += 1;
			World.instance.AddBonusIcon(new BonusIcon(disease, country, BonusIcon.EBonusIconType.INFECT));
		}
	}

	/// <summary>
	/// Computed from this local disease's record, not the country's, then cast to float.
	/// </summary>
	public override float GetPublicOrderEffect()
	{
		return (float)MPCountryExternal.GetPublicOrderEffect(mData);
	}

	/// <summary>
	/// Integer and long properties below pass through unchanged; only the fractional ones cast on
	/// read.
	/// </summary>
	public override int diseaseID
	{
		get { return mData.diseaseID; }
		set { mData.diseaseID = value; }
	}

	public override int countryNumber
	{
		get { return mData.countryNumber; }
		set { mData.countryNumber = value; }
	}

	/// <summary>
	/// Population counts are kept as long in the record.
	/// </summary>
	public override long killedPopulation
	{
		get { return mData.killedPopulation; }
		set { mData.killedPopulation = value; }
	}

	/// <summary>
	/// The backing value of the controlled infected count is stored here.
	/// </summary>
	public override long _controlledInfected
	{
		get { return mData._controlledInfected; }
		set { mData._controlledInfected = value; }
	}

	public override long zombie
	{
		get { return mData.zombie; }
		set { mData.zombie = value; }
	}

	public override long uncontrolledInfected
	{
		get { return mData.uncontrolledInfected; }
		set { mData.uncontrolledInfected = value; }
	}

	/// <summary>
	/// The prev values live in the record with the current counts, so they persist between ticks.
	/// </summary>
	public override long prevKilled
	{
		get { return mData.prevKilled; }
		set { mData.prevKilled = value; }
	}

	public override long prevInfected
	{
		get { return mData.prevInfected; }
		set { mData.prevInfected = value; }
	}

	public override long prevZombie
	{
		get { return mData.prevZombie; }
		set { mData.prevZombie = value; }
	}

	public override long prevInfectedApes
	{
		get { return mData.prevInfectedApes; }
		set { mData.prevInfectedApes = value; }
	}

	/// <summary>
	/// From here the fractional properties cast the stored value to float on read. Any extra
	/// precision in the record is dropped for managed readers, while writes from managed code store
	/// the float as given.
	/// </summary>
	public override float localPriority
	{
		get { return (float)mData.localPriority; }
		set { mData.localPriority = value; }
	}

	public override float localBonusPriority
	{
		get { return (float)mData.localBonusPriority; }
		set { mData.localBonusPriority = value; }
	}

	public override float localCureResearch
	{
		get { return (float)mData.localCureResearch; }
		set { mData.localCureResearch = value; }
	}

	public override float cureResearchAllocation
	{
		get { return (float)mData.cureResearchAllocation; }
		set { mData.cureResearchAllocation = value; }
	}

	public override float localPriorityCounter
	{
		get { return (float)mData.localPriorityCounter; }
		set { mData.localPriorityCounter = value; }
	}

	public override float localInfectiousness
	{
		get { return (float)mData.localInfectiousness; }
		set { mData.localInfectiousness = value; }
	}

	public override float localSeverity
	{
		get { return (float)mData.localSeverity; }
		set { mData.localSeverity = value; }
	}

	public override float localLethality
	{
		get { return (float)mData.localLethality; }
		set { mData.localLethality = value; }
	}

	public override float localCorpseTransmission
	{
		get { return (float)mData.localCorpseTransmission; }
		set { mData.localCorpseTransmission = value; }
	}

	public override float localInfectedPercent
	{
		get { return (float)mData.localInfectedPercent; }
		set { mData.localInfectedPercent = value; }
	}

	/// <summary>
	/// deadPercent and infectedPercent are the values GameUpdate pushes into the weekly change
	/// samples.
	/// </summary>
	public override float deadPercent
	{
		get { return (float)mData.deadPercent; }
		set { mData.deadPercent = value; }
	}

	public override float infectedPercent
	{
		get { return (float)mData.infectedPercent; }
		set { mData.infectedPercent = value; }
	}

	public override float zombiePercent
	{
		get { return (float)mData.zombiePercent; }
		set { mData.zombiePercent = value; }
	}

	/// <summary>
	/// The override values are kept in the same record as the rates they go with.
	/// </summary>
	public override float infectedPopulationOverride
	{
		get { return (float)mData.infectedPopulationOverride; }
		set { mData.infectedPopulationOverride = value; }
	}

	public override float deadPopulationOverride
	{
		get { return (float)mData.deadPopulationOverride; }
		set { mData.deadPopulationOverride = value; }
	}

	public override float maxDeadChangePerTurn
	{
		get { return (float)mData.maxDeadChangePerTurn; }
		set { mData.maxDeadChangePerTurn = value; }
	}

	public override float H2I
	{
		get { return (float)mData.H2I; }
		set { mData.H2I = value; }
	}

	public override float I2D
	{
		get { return (float)mData.I2D; }
		set { mData.I2D = value; }
	}

	public override float D2Z
	{
		get { return (float)mData.D2Z; }
		set { mData.D2Z = value; }
	}

	public override float I2Z
	{
		get { return (float)mData.I2Z; }
		set { mData.I2Z = value; }
	}

	public override float H2Z
	{
		get { return (float)mData.H2Z; }
		set { mData.H2Z = value; }
	}

	public override float H2D
	{
		get { return (float)mData.H2D; }
		set { mData.H2D = value; }
	}

	public override float Z2D
	{
		get { return (float)mData.Z2D; }
		set { mData.Z2D = value; }
	}

	/// <summary>
	/// Each Override property has its own slot next to the matching rate, so setting one leaves the
	/// plain rate untouched.
	/// </summary>
	public override float D2ZOverride
	{
		get { return (float)mData.D2ZOverride; }
		set { mData.D2ZOverride = value; }
	}

	public override float I2ZOverride
	{
		get { return (float)mData.I2ZOverride; }
		set { mData.I2ZOverride = value; }
	}

	public override float H2ZOverride
	{
		get { return (float)mData.H2ZOverride; }
		set { mData.H2ZOverride = value; }
	}

	public override float H2DOverride
	{
		get { return (float)mData.H2DOverride; }
		set { mData.H2DOverride = value; }
	}

	public override float Z2DOverride
	{
		get { return (float)mData.Z2DOverride; }
		set { mData.Z2DOverride = value; }
	}

	public override float cureRollout
	{
		get { return (float)mData.cureRollout; }
		set { mData.cureRollout = value; }
	}

	public override float borderStatusValue
	{
		get { return (float)mData.borderStatusValue; }
		set { mData.borderStatusValue = value; }
	}

	/// <summary>
	/// Counters and flags of integer type are read without a cast.
	/// </summary>
	public override int turnsSinceBluePlane
	{
		get { return mData.turnsSinceBluePlane; }
		set { mData.turnsSinceBluePlane = value; }
	}

	/// <summary>
	/// Boolean flags pass straight through to the record.
	/// </summary>
	public override bool isSuperCureCountry
	{
		get { return mData.isSuperCureCountry; }
		set { mData.isSuperCureCountry = value; }
	}

	public override bool isNexus
	{
		get { return mData.isNexus; }
		set { mData.isNexus = value; }
	}

	public override int zombieInactivityCounter
	{
		get { return mData.zombieInactivityCounter; }
		set { mData.zombieInactivityCounter = value; }
	}

	public override float localZombieCombatStrength
	{
		get { return (float)mData.localZombieCombatStrength; }
		set { mData.localZombieCombatStrength = value; }
	}

	public override float localZombieCombatStrengthMax
	{
		get { return (float)mData.localZombieCombatStrengthMax; }
		set { mData.localZombieCombatStrengthMax = value; }
	}

	public override float localZombieDecayMultiplier
	{
		get { return (float)mData.localZombieDecayMultiplier; }
		set { mData.localZombieDecayMultiplier = value; }
	}

	public override float localZombieDecayOverride
	{
		get { return (float)mData.localZombieDecayOverride; }
		set { mData.localZombieDecayOverride = value; }
	}

	public override float maxDecayChangePerTurn
	{
		get { return (float)mData.maxDecayChangePerTurn; }
		set { mData.maxDecayChangePerTurn = value; }
	}

	/// <summary>
	/// originalPopulation and uninfectedPopulation are long, like the other head counts.
	/// </summary>
	public override long originalPopulation
	{
		get { return mData.originalPopulation; }
		set { mData.originalPopulation = value; }
	}

	public override long uninfectedPopulation
	{
		get { return mData.uninfectedPopulation; }
		set { mData.uninfectedPopulation = value; }
	}

	/// <summary>
	/// The flask values are stored as ints, not bools, so they can hold values other than 0 and 1.
	/// </summary>
	public override int flaskBroken
	{
		get { return mData.flaskBroken; }
		set { mData.flaskBroken = value; }
	}

	public override int flaskResearched
	{
		get { return mData.flaskResearched; }
		set { mData.flaskResearched = value; }
	}

	public override int flaskEmpty
	{
		get { return mData.flaskEmpty; }
		set { mData.flaskEmpty = value; }
	}

	public override float I2DAdditional
	{
		get { return (float)mData.I2DAdditional; }
		set { mData.I2DAdditional = value; }
	}

	/// <summary>
	/// The ape head counts are long. Population sums them across countries for its Simian split.
	/// </summary>
	public override long apeHealthyPopulation
	{
		get { return mData.apeHealthyPopulation; }
		set { mData.apeHealthyPopulation = value; }
	}

	public override long apeDeadPopulation
	{
		get { return mData.apeDeadPopulation; }
		set { mData.apeDeadPopulation = value; }
	}

	public override long apeInfectedPopulation
	{
		get { return mData.apeInfectedPopulation; }
		set { mData.apeInfectedPopulation = value; }
	}

	public override float healthyImmunePercent
	{
		get { return (float)mData.healthyImmunePercent; }
		set { mData.healthyImmunePercent = value; }
	}

	public override float healthySusceptiblePercent
	{
		get { return (float)mData.healthySusceptiblePercent; }
		set { mData.healthySusceptiblePercent = value; }
	}

	/// <summary>
	/// Unlike the other ape counts, this total is a float property, so it is cast on read like the
	/// rates.
	/// </summary>
	public override float apeTotalAlivePopulation
	{
		get { return (float)mData.apeTotalAlivePopulation; }
		set { mData.apeTotalAlivePopulation = value; }
	}

	public override float apeH2I
	{
		get { return (float)mData.apeH2I; }
		set { mData.apeH2I = value; }
	}

	public override float apeI2D
	{
		get { return (float)mData.apeI2D; }
		set { mData.apeI2D = value; }
	}

	public override float apeH2D
	{
		get { return (float)mData.apeH2D; }
		set { mData.apeH2D = value; }
	}

	public override float apePercCaptivity
	{
		get { return (float)mData.apePercCaptivity; }
		set { mData.apePercCaptivity = value; }
	}

	public override float apeHealthyPercent
	{
		get { return (float)mData.apeHealthyPercent; }
		set { mData.apeHealthyPercent = value; }
	}

	public override float apeInfectedPercent
	{
		get { return (float)mData.apeInfectedPercent; }
		set { mData.apeInfectedPercent = value; }
	}

	public override float apeDeadPercent
	{
		get { return (float)mData.apeDeadPercent; }
		set { mData.apeDeadPercent = value; }
	}

	public override float immuneH2D
	{
		get { return (float)mData.immuneH2D; }
		set { mData.immuneH2D = value; }
	}

	public override float susceptibleH2D
	{
		get { return (float)mData.susceptibleH2D; }
		set { mData.susceptibleH2D = value; }
	}

	public override float apePriorityLevelLocal
	{
		get { return (float)mData.apePriorityLevelLocal; }
		set { mData.apePriorityLevelLocal = value; }
	}

	public override float apePriorityLevelLocalRaw
	{
		get { return (float)mData.apePriorityLevelLocalRaw; }
		set { mData.apePriorityLevelLocalRaw = value; }
	}

	public override float apeActivityLevel
	{
		get { return (float)mData.apeActivityLevel; }
		set { mData.apeActivityLevel = value; }
	}

	/// <summary>
	/// The ape status, counter and mission values are ints stored in the record.
	/// </summary>
	public override int apeStatusRampage
	{
		get { return mData.apeStatusRampage; }
		set { mData.apeStatusRampage = value; }
	}

	public override int daysSinceLocalDrone
	{
		get { return mData.daysSinceLocalDrone; }
		set { mData.daysSinceLocalDrone = value; }
	}

	public override int apeHiddenCounter
	{
		get { return mData.apeHiddenCounter; }
		set { mData.apeHiddenCounter = value; }
	}

	public override int apeRampageCounter
	{
		get { return mData.apeRampageCounter; }
		set { mData.apeRampageCounter = value; }
	}

	/// <summary>
	/// An int, not a bool, kept in the record with the other ape counters.
	/// </summary>
	public override int apeFirstInfectionEffectDone
	{
		get { return mData.apeFirstInfectionEffectDone; }
		set { mData.apeFirstInfectionEffectDone = value; }
	}

	public override float apeSuitability
	{
		get { return (float)mData.apeSuitability; }
		set { mData.apeSuitability = value; }
	}

	/// <summary>
	/// masterLabFlag is an int like the other flags in this group.
	/// </summary>
	public override int masterLabFlag
	{
		get { return mData.masterLabFlag; }
		set { mData.masterLabFlag = value; }
	}

	public override int apeRampageMission
	{
		get { return mData.apeRampageMission; }
		set { mData.apeRampageMission = value; }
	}

	public override float localApeInfectiousness
	{
		get { return (float)mData.localApeInfectiousness; }
		set { mData.localApeInfectiousness = value; }
	}

	public override float localApeLethality
	{
		get { return (float)mData.localApeLethality; }
		set { mData.localApeLethality = value; }
	}

	public override float apePopMod
	{
		get { return (float)mData.apePopMod; }
		set { mData.apePopMod = value; }
	}

	public override float apeInfectionRate
	{
		get { return (float)mData.apeInfectionRate; }
		set { mData.apeInfectionRate = value; }
	}

	public override float humanStrength
	{
		get { return (float)mData.humanStrength; }
		set { mData.humanStrength = value; }
	}

	public override float localApeStrength
	{
		get { return (float)mData.localApeStrength; }
		set { mData.localApeStrength = value; }
	}

	public override float apeActivityImpact
	{
		get { return (float)mData.apeActivityImpact; }
		set { mData.apeActivityImpact = value; }
	}

	public override int apeColonyBubbleCounter
	{
		get { return mData.apeColonyBubbleCounter; }
		set { mData.apeColonyBubbleCounter = value; }
	}

	/// <summary>
	/// The drone values are split: the success flag is an int, while the counter below is a float
	/// cast on read.
	/// </summary>
	public override int droneAttackSuccessFlag
	{
		get { return mData.droneAttackSuccessFlag; }
		set { mData.droneAttackSuccessFlag = value; }
	}

	public override float localDroneCounter
	{
		get { return (float)mData.localDroneCounter; }
		set { mData.localDroneCounter = value; }
	}
}
