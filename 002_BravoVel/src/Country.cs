using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One region of the world map. The description read from the country and route data (id, name,
/// continent, neighbours, routes) is held in fields; the simulated state is held in virtual
/// properties, so SPCountry/MPCountry can keep it in the data record the native update reads.
/// Each disease's figures for this country live in its LocalDisease (localDiseases).
/// </summary>
public class Country
{
	public enum EContinentType
	{
		NORTH_AMERICA,
		SOUTH_AMERICA,
		EUROPE,
		AFRICA,
		ASIA
	}

	/// <summary>Bit flags kept per local disease (LocalDisease.genericFlags).</summary>
	[System.Flags]
	public enum EGenericCountryFlag
	{
		None = 0,
		RedBubble = 1,
		OrangeBubble = 2,
		BlackBubble = 4,
		GreenBubble = 8,
		DeadBubbleForCure = 16,
		IntelVehicleDispatched = 32
	}

	/// <summary>ALIVE and NOT_INERT are the same state: the region takes part in the simulation.</summary>
	public enum EInertState
	{
		NOT_INERT = 0,
		ALIVE = NOT_INERT,
		IS_INERT = 1
	}

	/// <summary>How a disease first reached the country (LocalDisease.infectionMethod).</summary>
	public enum EInfectionMethod
	{
		IM_NONE,
		IM_LAND,
		IM_SEA,
		IM_AIR,
		IM_VEHICLE,
		IM_FUNGALSPORE
	}

	/// <summary>Population pools TransferPopulation moves people between. NONE is outside the
	/// world: moving from it adds people, moving to it removes them.</summary>
	public enum EPopulationType
	{
		NONE,
		HEALTHY,
		HEALTHY_IMMUNE,
		HEALTHY_SUSCEPTIBLE,
		INFECTED,
		DEAD,
		ZOMBIE,
		APE_INFECTED,
		APE_DEAD
	}

	/// <summary>Country icons; the sprite of each icon is the trait's name.</summary>
	public enum Trait
	{
		None,
		Wealthy,
		Poverty,
		Urban,
		Rural,
		Hot,
		Cold,
		Humid,
		Arid
	}

	/// <summary>
	/// Running total of the people moved from one country to another by TransferPopulation
	/// (World.countryTransferPipes, keyed by source number * 1000 + destination number).
	/// </summary>
	public class PopulationPipe
	{
		public Country source;
		public Country destination;
		public EPopulationType type;
		public double amount;
		public int lastTurn;
	}

	#region Description
	public string id;
	public string name;
	public string countryDescription;
	public EContinentType continentType;

	public List<Country> neighbours = new List<Country>();
	public List<TravelRoute> landRoutes = new List<TravelRoute>();
	public List<TravelRoute> seaRoutes = new List<TravelRoute>();
	public List<TravelRoute> airRoutes = new List<TravelRoute>();
	public List<TravelRoute> apeMigrationRoutes = new List<TravelRoute>();

	/// <summary>The data's "airport" flag.</summary>
	public bool airport;
	public Vector3? airportPos;
	public Vector3? fortPos;
	public Vector3? initialSpawnPosition;

	public bool isNuclear;
	public int startCountryEvoBonus;
	#endregion

	[System.NonSerialized]
	public List<LocalDisease> localDiseases = new List<LocalDisease>();

	/// <summary>Ids of the government actions taken here.</summary>
	public List<string> actionsTaken = new List<string>();

	/// <summary>Actions shown as taken here without a government action behind them (name, turn).</summary>
	public List<KeyValuePair<string, int>> fakeGovActions = new List<KeyValuePair<string, int>>();

	#region Description kept in the data record
	public virtual int countryNumber { get; set; }
	public virtual long originalPopulation { get; set; }
	public virtual long apeOriginalPopulation { get; set; }
	public virtual float medicalBudget { get; set; }
	public virtual float importance { get; set; } = 1f;
	public virtual float basePopulationDensity { get; set; } = 1f;
	public virtual float landArea { get; set; }
	public virtual float genericLocalConditionMod { get; set; } = 1f;
	public virtual bool wealthy { get; set; }
	public virtual bool poverty { get; set; }
	public virtual bool urban { get; set; }
	public virtual bool rural { get; set; }
	public virtual bool hot { get; set; }
	public virtual bool cold { get; set; }
	public virtual bool humid { get; set; }
	public virtual bool arid { get; set; }
	#endregion

	#region Simulated state
	public virtual long healthyPopulation { get; set; }
	public virtual long deadPopulation { get; set; }
	public virtual float healthyPopulationImmune { get; set; }
	public virtual float healthyPopulationSusceptible { get; set; }
	public virtual long healthyRecoveredPopulation { get; set; }

	public virtual float healthyPercent { get; set; } = 1f;
	public virtual float infectedPercent { get; set; }
	public virtual float deadPercent { get; set; }
	public virtual float zombiePercent { get; set; }
	public virtual float healthyRecoveredPercent { get; set; }

	public virtual float publicOrder { get; set; } = 1f;
	public virtual float govPublicOrder { get; set; }
	public virtual float govLocalInfectiousness { get; set; }
	public virtual float govLocalSeverity { get; set; }
	public virtual float govLocalLethality { get; set; }
	public virtual float govLocalCorpseTransmission { get; set; }
	public virtual bool govActionsAllowed { get; set; } = true;

	public virtual bool borderStatus { get; set; } = true;
	public virtual bool airportStatus { get; set; } = true;
	public virtual bool portStatus { get; set; } = true;

	public virtual float battleVictoryCount { get; set; }
	public virtual float localHumanCombatStrength { get; set; } = 1f;
	/// <summary>Ceiling for localHumanCombatStrength raised by government actions; 0 means none.</summary>
	public virtual float localHumanCombatStrengthMax { get; set; }
	public virtual float labDailyResearch { get; set; }

	public virtual EFortState fortState { get; set; }
	public virtual bool fortWasDestroyed { get; set; }
	public virtual bool fortPlaneSpawned { get; set; }
	public Vector3? fortPosition;

	public virtual EApeLabState apeLabStatus { get; set; }
	public virtual bool hasApeColony { get; set; }
	public virtual bool apeHordeMoving { get; set; }
	public Vector3? apeColonyPosition;
	public virtual int numHordesFrom { get; set; }

	public virtual EInertState inertState
	{
		get { return _inertState; }
		set
		{
			// Leaving the inert state starts the removal timer that keeps the region from being
			// made inert again at once.
			if (_inertState == EInertState.IS_INERT && value != EInertState.IS_INERT)
			{
				inertRemovedCount++;
				inertRemovedTimer = 0f;
			}
			_inertState = value;
		}
	}
	private EInertState _inertState = EInertState.NOT_INERT;
	public virtual int inertRemovedCount { get; set; }
	/// <summary>Turns since the inert state was last removed; high while it never was.</summary>
	public virtual float inertRemovedTimer { get; set; } = 1000f;

	public virtual float crystalTerrain { get; set; }
	public virtual int numMeteorites { get; set; }
	public virtual int incomingMeteorCount { get; set; }
	public virtual int asteroidKillCount { get; set; }
	public virtual float shatterAnimationSeconds { get; set; }
	public virtual float shatterDnaRemnant { get; set; }
	public virtual bool fullCrystalBubbleSpawned { get; set; }
	public virtual int alignmentDuration { get; set; } = 10;
	public virtual int gameturnLastAlignment { get; set; }

	public virtual int numVampiresArrived { get; set; }
	public virtual int numVampiresInbound { get; set; }

	public virtual Disease diseaseNexus { get; set; }
	public virtual string nukedBy { get; set; }
	#endregion

	#region Derived figures
	public bool hasAirports
	{
		get { return airport; }
	}

	public bool hasAirport
	{
		get { return airport; }
	}

	/// <summary>A sea route starts or ends here (routes are listed under their source only).</summary>
	public bool hasPorts
	{
		get
		{
			if (seaRoutes.Count > 0)
			{
				return true;
			}
			if (World.instance != null)
			{
				foreach (Country other in World.instance.countries)
				{
					if (other.seaRoutes.Exists(r => r.destination == this))
					{
						return true;
					}
				}
			}
			return false;
		}
	}

	public bool hasApeLab
	{
		get { return apeLabStatus == EApeLabState.APE_LAB_ACTIVE || apeLabStatus == EApeLabState.APE_LAB_INACTIVE; }
	}

	public bool hasZombieSummon
	{
		get { return HasZombieSummon(); }
	}

	/// <summary>Write-only shortcut that always re-applies the state.</summary>
	public EApeLabState ChangeApeLabState
	{
		set { ChangeApeLabStateF(value, true); }
	}

	public float localHCombatStrength
	{
		get { return localHumanCombatStrength; }
		set { localHumanCombatStrength = value; }
	}

	public long totalHealthy
	{
		get { return healthyPopulation; }
	}

	/// <summary>
	/// Infected people. With several diseases a disease's uncontrolled infected are among another
	/// disease's controlled ones, so only the controlled are added up.
	/// </summary>
	public long totalInfected
	{
		get
		{
			if (localDiseases.Count == 1)
			{
				return localDiseases[0].allInfected;
			}
			long total = 0;
			for (int i = 0; i < localDiseases.Count; i++)
			{
				total += localDiseases[i].controlledInfected;
			}
			return total;
		}
	}

	public long totalZombie
	{
		get
		{
			long total = 0;
			for (int i = 0; i < localDiseases.Count; i++)
			{
				total += localDiseases[i].zombie;
			}
			return total;
		}
	}

	public long totalDead
	{
		get { return deadPopulation; }
	}

	/// <summary>Living people: healthy and infected.</summary>
	public long currentPopulation
	{
		get { return healthyPopulation + totalInfected; }
	}

	/// <summary>Share of the population the local player's disease has not reached.</summary>
	public float myUninfectedPercentage
	{
		get { return UninfectedShare(CGameManager.localPlayerInfo != null ? CGameManager.localPlayerInfo.disease : null); }
	}

	/// <summary>Share of the population the other player's disease has not reached.</summary>
	public float theirUninfectedPercentage
	{
		get
		{
			Disease mine = CGameManager.localPlayerInfo != null ? CGameManager.localPlayerInfo.disease : null;
			for (int i = 0; i < localDiseases.Count; i++)
			{
				if (localDiseases[i].disease != mine)
				{
					return UninfectedShare(localDiseases[i].disease);
				}
			}
			return 0f;
		}
	}

	/// <summary>Wealth, development, temperature and humidity, in that order.</summary>
	public Trait[] Traits
	{
		get
		{
			return new Trait[]
			{
				wealthy ? Trait.Wealthy : (poverty ? Trait.Poverty : Trait.None),
				urban ? Trait.Urban : (rural ? Trait.Rural : Trait.None),
				hot ? Trait.Hot : (cold ? Trait.Cold : Trait.None),
				humid ? Trait.Humid : (arid ? Trait.Arid : Trait.None)
			};
		}
	}
	#endregion

	/// <summary>
	/// Puts the simulated state back to the start of a game: everyone healthy, borders, ports and
	/// airports open, no government changes.
	/// </summary>
	public virtual void Initialise()
	{
		// Set through the properties so a data record behind them gets the same start values.
		if (importance <= 0f)
		{
			importance = 1f;
		}
		genericLocalConditionMod = 1f;
		healthyPopulation = originalPopulation;
		deadPopulation = 0;
		healthyRecoveredPopulation = 0;
		healthyPopulationImmune = 0;
		healthyPopulationSusceptible = 0;
		healthyPercent = originalPopulation > 0 ? 1f : 0f;
		infectedPercent = 0f;
		deadPercent = 0f;
		zombiePercent = 0f;
		healthyRecoveredPercent = 0f;
		publicOrder = 1f;
		govPublicOrder = 0f;
		govLocalInfectiousness = 0f;
		govLocalSeverity = 0f;
		govLocalLethality = 0f;
		govLocalCorpseTransmission = 0f;
		govActionsAllowed = true;
		borderStatus = true;
		airportStatus = hasAirports;
		portStatus = hasPorts;
		battleVictoryCount = 0f;
		localHumanCombatStrength = 1f;
		crystalTerrain = 0f;
		numMeteorites = 0;
		incomingMeteorCount = 0;
		asteroidKillCount = 0;
		numVampiresArrived = 0;
		numVampiresInbound = 0;
		numHordesFrom = 0;
	}

	/// <summary>
	/// The area comes from the country's map mesh, which this build does not draw, so the area the
	/// data gave is kept (never below zero).
	/// </summary>
	public void CalculateMeshSurfaceArea()
	{
		if (landArea < 0f)
		{
			landArea = 0f;
		}
	}

	/// <summary>Readies this country's apes for a simian game.</summary>
	public void InitialiseSimian(Disease disease)
	{
		LocalDisease localDisease = GetLocalDisease(disease);
		if (localDisease != null && localDisease.apeHealthyPopulation + localDisease.apeInfectedPopulation + localDisease.apeDeadPopulation <= 0)
		{
			localDisease.apeHealthyPopulation = apeOriginalPopulation;
		}
		if (localDisease != null)
		{
			localDisease.apeTotalAlivePopulation = localDisease.apeHealthyPopulation + localDisease.apeInfectedPopulation;
		}
		apeLabStatus = EApeLabState.APE_LAB_NONE;
		hasApeColony = false;
		apeHordeMoving = false;
		apeColonyPosition = null;
	}

	#region Local diseases
	public void AddLocalDisease(LocalDisease localDisease)
	{
		localDiseases.Add(localDisease);
	}

	/// <summary>This country's figures for the disease, or null when it has none here.</summary>
	public LocalDisease GetLocalDisease(Disease disease)
	{
		if (disease == null)
		{
			return null;
		}
		for (int i = 0; i < localDiseases.Count; i++)
		{
			if (localDiseases[i].disease == disease)
			{
				return localDiseases[i];
			}
		}
		return null;
	}

	private float UninfectedShare(Disease disease)
	{
		LocalDisease localDisease = GetLocalDisease(disease);
		if (localDisease == null || originalPopulation <= 0)
		{
			return 0f;
		}
		return Mathf.Clamp01((float)localDisease.uninfected / originalPopulation);
	}
	#endregion

	#region Population transfers
	/// <summary>
	/// Moves people of this country from one pool to another for a disease and returns the part of
	/// the amount that could not be moved because the source pool ran short. The fraction of the
	/// amount moves one whole person with that chance. keep is left behind in the source pool.
	/// </summary>
	public double TransferPopulation(double amount, EPopulationType from, Disease disease, EPopulationType to, double keep = 0)
	{
		if (!(amount > 0) || double.IsInfinity(amount) || from == to)
		{
			return 0;
		}
		double whole = System.Math.Floor(amount);
		long wanted = (long)System.Math.Min(whole, long.MaxValue / 4);
		if (amount > whole && ModelUtils.FloatRand(0f, 1f) < amount - whole)
		{
			wanted++;
		}
		if (wanted <= 0)
		{
			return 0;
		}

		LocalDisease localDisease = GetLocalDisease(disease);
		long moved = wanted;
		if (from != EPopulationType.NONE)
		{
			long available = System.Math.Max(0, Available(from, localDisease) - (long)System.Math.Max(0, keep));
			moved = System.Math.Min(wanted, available);
			Remove(from, localDisease, moved);
		}
		if (to != EPopulationType.NONE)
		{
			Add(to, localDisease, moved, from);
		}
		return wanted - moved;
	}

	/// <summary>
	/// Moves people of one pool from this country to the same pool of another and returns the part
	/// that could not be moved. Healthy people who move take their place in the population with
	/// them.
	/// </summary>
	public double TransferPopulation(double amount, Country destination, EPopulationType type, Disease disease)
	{
		if (destination == null || destination == this || !(amount > 0))
		{
			return 0;
		}
		long before = Available(type, GetLocalDisease(disease));
		double notMoved = TransferPopulation(amount, type, disease, EPopulationType.NONE);
		long moved = before - Available(type, GetLocalDisease(disease));
		if (moved <= 0)
		{
			return notMoved;
		}
		if (type == EPopulationType.HEALTHY || type == EPopulationType.HEALTHY_IMMUNE || type == EPopulationType.HEALTHY_SUSCEPTIBLE)
		{
			originalPopulation -= moved;
			destination.originalPopulation += moved;
		}
		destination.TransferPopulation(moved, EPopulationType.NONE, disease, type);
		RecordPipe(destination, type, moved);
		return notMoved;
	}

	private void RecordPipe(Country destination, EPopulationType type, long moved)
	{
		World world = World.instance;
		if (world == null)
		{
			return;
		}
		int key = countryNumber * 1000 + destination.countryNumber;
		PopulationPipe pipe;
		if (!world.countryTransferPipes.TryGetValue(key, out pipe))
		{
			pipe = new PopulationPipe { source = this, destination = destination, type = type };
			world.countryTransferPipes[key] = pipe;
		}
		pipe.type = type;
		pipe.amount += moved;
		pipe.lastTurn = world.DiseaseTurn;
	}

	private long Available(EPopulationType type, LocalDisease localDisease)
	{
		switch (type)
		{
			case EPopulationType.HEALTHY:
				return healthyPopulation;
			case EPopulationType.HEALTHY_IMMUNE:
				return (long)System.Math.Min(healthyPopulationImmune, healthyPopulation);
			case EPopulationType.HEALTHY_SUSCEPTIBLE:
				return HasImmunitySplit() ? (long)System.Math.Min(healthyPopulationSusceptible, healthyPopulation) : healthyPopulation;
			case EPopulationType.DEAD:
				return deadPopulation;
		}
		if (localDisease == null)
		{
			return 0;
		}
		switch (type)
		{
			case EPopulationType.INFECTED:
				return localDisease.allInfected;
			case EPopulationType.ZOMBIE:
				return localDisease.zombie;
			case EPopulationType.APE_INFECTED:
				return localDisease.apeInfectedPopulation;
			case EPopulationType.APE_DEAD:
				return localDisease.apeDeadPopulation;
		}
		return 0;
	}

	private bool HasImmunitySplit()
	{
		return healthyPopulationImmune > 0 || healthyPopulationSusceptible > 0;
	}

	private void Remove(EPopulationType type, LocalDisease localDisease, long n)
	{
		if (n <= 0)
		{
			return;
		}
		switch (type)
		{
			case EPopulationType.HEALTHY:
				healthyPopulation -= n;
				if (HasImmunitySplit())
				{
					// Susceptible people go first; the immune only once none are left.
					float fromSusceptible = System.Math.Min(n, healthyPopulationSusceptible);
					healthyPopulationSusceptible -= fromSusceptible;
					healthyPopulationImmune = System.Math.Max(0, healthyPopulationImmune - (n - fromSusceptible));
				}
				break;
			case EPopulationType.HEALTHY_IMMUNE:
				healthyPopulation -= n;
				healthyPopulationImmune -= n;
				break;
			case EPopulationType.HEALTHY_SUSCEPTIBLE:
				healthyPopulation -= n;
				if (HasImmunitySplit())
				{
					healthyPopulationSusceptible -= n;
				}
				break;
			case EPopulationType.DEAD:
				deadPopulation -= n;
				if (localDisease != null)
				{
					localDisease.killedPopulation = System.Math.Max(0, localDisease.killedPopulation - n);
				}
				break;
			case EPopulationType.INFECTED:
				long fromControlled = System.Math.Min(n, System.Math.Max(0, localDisease.controlledInfected));
				localDisease.controlledInfected -= fromControlled;
				localDisease.uncontrolledInfected -= n - fromControlled;
				break;
			case EPopulationType.ZOMBIE:
				localDisease.zombie -= n;
				break;
			case EPopulationType.APE_INFECTED:
				localDisease.apeInfectedPopulation -= n;
				break;
			case EPopulationType.APE_DEAD:
				localDisease.apeDeadPopulation -= n;
				break;
		}
	}

	private void Add(EPopulationType type, LocalDisease localDisease, long n, EPopulationType from)
	{
		if (n <= 0)
		{
			return;
		}
		switch (type)
		{
			case EPopulationType.HEALTHY:
			case EPopulationType.HEALTHY_SUSCEPTIBLE:
				healthyPopulation += n;
				if (HasImmunitySplit() || from == EPopulationType.HEALTHY_IMMUNE)
				{
					healthyPopulationSusceptible += n;
				}
				if (from == EPopulationType.INFECTED)
				{
					healthyRecoveredPopulation += n;
				}
				break;
			case EPopulationType.HEALTHY_IMMUNE:
				healthyPopulation += n;
				healthyPopulationImmune += n;
				break;
			case EPopulationType.DEAD:
				deadPopulation += n;
				if (localDisease != null)
				{
					localDisease.killedPopulation += n;
				}
				break;
		}
		if (localDisease == null)
		{
			return;
		}
		switch (type)
		{
			case EPopulationType.INFECTED:
				localDisease.controlledInfected += n;
				break;
			case EPopulationType.ZOMBIE:
				localDisease.zombie += n;
				break;
			case EPopulationType.APE_INFECTED:
				localDisease.apeInfectedPopulation += n;
				break;
			case EPopulationType.APE_DEAD:
				localDisease.apeDeadPopulation += n;
				break;
		}
	}
	#endregion

	#region Labs, colonies, forts
	public void ChangeApeLabStateF(EApeLabState state, bool force)
	{
		if (apeLabStatus != state || force)
		{
			apeLabStatus = state;
			if (World.instance != null)
			{
				World.instance.UpdateApeLab(this);
			}
		}
	}

	public void ChangeApeColonyStateF(EApeColonyState state)
	{
		bool alive = state == EApeColonyState.APE_COLONY_ALIVE;
		if (!alive)
		{
			apeColonyPosition = null;
		}
		hasApeColony = alive;
		if (World.instance != null)
		{
			World.instance.UpdateApeColony(this);
		}
	}

	/// <summary>A fort that comes alive is registered with the world's forts.</summary>
	public void ChangeFortStateF(EFortState state)
	{
		if (fortState == state)
		{
			return;
		}
		fortState = state;
		if (state == EFortState.FORT_ALIVE && World.instance != null && !World.instance.fortCountries.Contains(this))
		{
			World.instance.AddFort(this);
		}
		else if (state == EFortState.FORT_DESTROYED)
		{
			fortWasDestroyed = true;
		}
	}

	public bool HasFort()
	{
		return fortState == EFortState.FORT_ALIVE;
	}

	/// <summary>The zombie summon of the necroa game uses the ape colony slot.</summary>
	public bool HasZombieSummon()
	{
		return hasApeColony;
	}

	/// <summary>A country with no land neighbours.</summary>
	public bool IsIsland()
	{
		return neighbours.Count == 0;
	}
	#endregion

	#region Xenolith
	public string GetCrystalTerrainPercentString()
	{
		return (Mathf.Clamp01(crystalTerrain) * 100f).ToString("0.##") + "%";
	}

	/// <summary>
	/// Country part of the xenolith update, run after the local disease has updated: keeps the
	/// terrain and meteor counts in range and refreshes the healthy and dead shares.
	/// </summary>
	public void GameUpdate_Xenolith()
	{
		crystalTerrain = Mathf.Clamp01(crystalTerrain);
		if (incomingMeteorCount < 0)
		{
			incomingMeteorCount = 0;
		}
		if (inertState == EInertState.IS_INERT)
		{
			// Nothing shatters in an inert region.
			shatterAnimationSeconds = 0f;
		}
		if (originalPopulation > 0)
		{
			healthyPercent = Mathf.Clamp01((float)healthyPopulation / originalPopulation);
			deadPercent = Mathf.Clamp01((float)deadPopulation / originalPopulation);
		}
	}
	#endregion

	#region Bubbles and vehicles
	public void SpawnOutbreakCureBubble(Disease disease)
	{
		World.instance.AddBonusIcon(new BonusIcon(disease, this, BonusIcon.EBonusIconType.CURE));
	}

	/// <summary>
	/// Records a change shown in the country's action history that no government action stands
	/// behind, such as a map modifier swapping the country's climate.
	/// </summary>
	public void AddFakeGovAction(string actionName, int turn)
	{
		if (string.IsNullOrEmpty(actionName))
		{
			return;
		}
		fakeGovActions.Add(new KeyValuePair<string, int>(actionName, turn));
	}

	/// <summary>
	/// What a vehicle brings when it reaches this country. presetInt, when not negative, is the
	/// number of infected a replay recorded for the landing.
	/// </summary>
	public void VehicleArrived(Vehicle vehicle, int presetInt)
	{
		World world = World.instance;
		Disease acting = vehicle.actingDisease;

		// Carried infected of every disease start an infection here.
		if (vehicle.infected != null)
		{
			for (int i = 0; i < vehicle.infected.Length; i++)
			{
				int count = vehicle.infected[i];
				Disease disease = world.GetDisease(i);
				if (count <= 0 || disease == null)
				{
					continue;
				}
				if (presetInt >= 0)
				{
					count = presetInt;
				}
				LocalDisease localDisease = GetLocalDisease(disease);
				bool firstInfection = localDisease != null && localDisease.allInfected <= 0;
				TransferPopulation(count, EPopulationType.HEALTHY, disease, EPopulationType.INFECTED);
				if (firstInfection && localDisease.allInfected > 0)
				{
					localDisease.infectedFromCountry = vehicle.source;
					localDisease.infectionMethod = vehicle.type == Vehicle.EVehicleType.Boat ? EInfectionMethod.IM_SEA : (vehicle.type == Vehicle.EVehicleType.Airplane ? EInfectionMethod.IM_AIR : EInfectionMethod.IM_VEHICLE);
				}
			}
		}

		LocalDisease actingLocal = GetLocalDisease(acting);
		if (actingLocal != null)
		{
			actingLocal.turnVehicleArrived = world.DiseaseTurn;
		}

		switch (vehicle.subType)
		{
			case Vehicle.EVehicleSubType.Intel:
				if (actingLocal != null)
				{
					actingLocal.hasIntel = true;
				}
				break;
			case Vehicle.EVehicleSubType.Fort:
				if (fortState != EFortState.FORT_ALIVE)
				{
					ChangeFortStateF(EFortState.FORT_ALIVE);
				}
				if (vehicle.source != null)
				{
					vehicle.source.fortPlaneSpawned = false;
				}
				break;
			case Vehicle.EVehicleSubType.MiniFort:
				localHumanCombatStrength += 0.1f;
				break;
			case Vehicle.EVehicleSubType.FortEscapees:
				if (vehicle.source != null && acting != null)
				{
					vehicle.source.TransferPopulation(vehicle.source.healthyPopulation * 0.1, this, EPopulationType.HEALTHY, acting);
				}
				break;
			case Vehicle.EVehicleSubType.Xeno_Meteor:
			case Vehicle.EVehicleSubType.Xeno_Start_Meteor:
				MeteorLanded(vehicle, acting);
				break;
			case Vehicle.EVehicleSubType.ApeHorde:
				if (vehicle.destinationPosition.HasValue)
				{
					apeColonyPosition = vehicle.destinationPosition;
				}
				ChangeApeColonyStateF(EApeColonyState.APE_COLONY_ALIVE);
				apeHordeMoving = false;
				break;
			case Vehicle.EVehicleSubType.ApeHordeNoColony:
				apeHordeMoving = false;
				break;
			case Vehicle.EVehicleSubType.ApeLabPlane:
				ChangeApeLabStateF(EApeLabState.APE_LAB_ACTIVE, false);
				break;
			case Vehicle.EVehicleSubType.VampireTravel:
			case Vehicle.EVehicleSubType.VampireReturn:
			case Vehicle.EVehicleSubType.CureInvestigate:
				VampireLanded(vehicle, acting);
				break;
		}

		if (vehicle.type == Vehicle.EVehicleType.Drone && actingLocal != null)
		{
			actingLocal.hasDrone = false;
		}

		// Zombies of an ordinary horde leave the country it set out from for this one.
		if (vehicle.type == Vehicle.EVehicleType.ZombieHorde && vehicle.zombies != null && vehicle.source != null && vehicle.source != this)
		{
			for (int i = 0; i < vehicle.zombies.Length; i++)
			{
				Disease disease = world.GetDisease(i);
				if (vehicle.zombies[i] > 0 && disease != null)
				{
					vehicle.source.TransferPopulation(vehicle.zombies[i], this, EPopulationType.ZOMBIE, disease);
					LocalDisease localDisease = GetLocalDisease(disease);
					if (localDisease != null)
					{
						localDisease.zombieInactivityCounter = 0;
					}
				}
			}
		}
	}

	/// <summary>
	/// A meteor strike brings the xenolith, kills a few people, starts the terrain and wakes an
	/// inert region.
	/// </summary>
	private void MeteorLanded(Vehicle vehicle, Disease disease)
	{
		incomingMeteorCount = Mathf.Max(0, incomingMeteorCount - 1);
		numMeteorites++;
		if (inertState == EInertState.IS_INERT)
		{
			inertState = EInertState.NOT_INERT;
		}
		if (disease == null)
		{
			return;
		}
		bool armageddon = vehicle.payload == 1;
		TransferPopulation(ModelUtils.IntRand(1, 10) * (armageddon ? 5 : 1), EPopulationType.HEALTHY, disease, EPopulationType.INFECTED);
		double killed = healthyPopulation * ModelUtils.FloatRand(0.00001f, 0.0001f) * (armageddon ? 10f : 1f);
		if (killed >= 1 && vehicle.subType == Vehicle.EVehicleSubType.Xeno_Meteor)
		{
			TransferPopulation(killed, EPopulationType.HEALTHY, disease, EPopulationType.DEAD);
			asteroidKillCount++;
		}
	}

	/// <summary>A travelling vampire or team joins this country.</summary>
	private void VampireLanded(Vehicle vehicle, Disease disease)
	{
		if (disease == null)
		{
			return;
		}
		Vampire vampire = disease.vampires.Find(v => v.id == vehicle.vampireID);
		if (vampire != null)
		{
			// Teams sent with TravelTo are counted inbound; vampires flown by the player are not.
			vampire.AddToCountry(this, vehicle.destinationPosition, vehicle.subType != Vehicle.EVehicleSubType.CureInvestigate);
		}
		if (vehicle.subType != Vehicle.EVehicleSubType.CureInvestigate)
		{
			// The vampire left its country as a stashed horde; it becomes one of this country's.
			TransferPopulation(1, EPopulationType.NONE, disease, EPopulationType.ZOMBIE);
			if (disease.vampireHordeStash > 0)
			{
				disease.vampireHordeStash--;
			}
		}
	}
	#endregion

	#region Continent tags
	/// <summary>
	/// Whether a title should name the country's continent too: when another country of the world
	/// has the same name, the continent tells them apart.
	/// </summary>
	public static bool CheckUsesContinentTag(string countryId)
	{
		World world = World.instance;
		Country country = world != null && countryId != null ? world.GetCountry(countryId) : null;
		if (country == null || string.IsNullOrEmpty(country.name))
		{
			return false;
		}
		return world.countries.Exists(c => c != country && string.Equals(c.name, country.name, System.StringComparison.OrdinalIgnoreCase));
	}

	/// <summary>Localisation tag of the continent's name.</summary>
	public static string GetContinentTag(EContinentType continentType)
	{
		switch (continentType)
		{
			case EContinentType.NORTH_AMERICA: return "North America";
			case EContinentType.SOUTH_AMERICA: return "South America";
			case EContinentType.EUROPE: return "Europe";
			case EContinentType.AFRICA: return "Africa";
			default: return "Asia-Pacific";
		}
	}
	#endregion
}
