/*
 * Holds the shared simulation state for a game: countries, diseases, vehicles, news, popups, bonus
 * icons and per-update change lists. Concrete subclasses supply the turn logic and factories, and
 * one World is reachable through the static instance. Initialise loads map and symptom text,
 * optionally builds the mission, then rebuilds population and land totals. During play, GameUpdate
 * and EventUpdate advance two separate turn counters, and vehicle, bonus icon and drone handlers
 * record replay events whenever no replay is active. The Update/Get/Clear method trios fill
 * per-update change lists for other code to drain.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Accessibility;
using BravoVel;
using UnityEngine;

public abstract class World
{
    /// <summary>
    /// Static handle to the current world; Initialise sets it before any import work, and the horde
    /// lookups read their list through it rather than through this.
    /// </summary>
    public static World instance;
    public Mission Mission { get; set; }
    public float totalLandArea { get; set; }

    /// <summary>
    /// Fields marked NonSerialized are skipped by serializers that honour the attribute, so those
    /// serializers do not restore these lists or managers.
    /// </summary>
    [NonSerialized]
    public List<Country> countries = new List<Country>();
    [NonSerialized]
    public List<Disease> diseases = new List<Disease>();
    [NonSerialized]
    public List<IGame.NewsItem> news = new List<IGame.NewsItem>();
    [NonSerialized]
    public List<PopupMessage> popupMessages = new List<PopupMessage>();
    [NonSerialized]
    public GameEventManager eventManager;
    [NonSerialized]
    public GovernmentActionManager governmentActionManager;

    /// <summary>
    /// Forts are in three lists: fortCountries holds live forts, while createdForts and
    /// destroyedForts collect changes until ClearForts empties them.
    /// </summary>
    [NonSerialized]
    public List<Country> createdForts = new List<Country>();
    [NonSerialized]
    public List<Country> destroyedForts = new List<Country>();
    [NonSerialized]
    public List<Country> fortCountries = new List<Country>();
    /// <summary>
    /// Change lists filled by UpdateApeLab, UpdateCoopLab, UpdateApeColony and UpdateCastle, read
    /// through the matching Get methods and emptied by the Clear methods; a country added twice
    /// appears twice.
    /// </summary>
    [NonSerialized]
    public List<Country> updatedLabs = new List<Country>();
    [NonSerialized]
    public List<Country> updatedCoopLabs = new List<Country>();
    [NonSerialized]
    public List<Country> updatedColonies = new List<Country>();
    [NonSerialized]
    public List<LocalDisease> updatedCastles = new List<LocalDisease>();
    [NonSerialized]
    public List<Vampire> destroyedVampires = new List<Vampire>();


    private List<Vehicle> vehicles = new List<Vehicle>();
    public List<BonusIcon> bonusIcons = new List<BonusIcon>();
    public List<DynamicNewsItem> dynamicNews = new List<DynamicNewsItem>();
    public List<string> dynamicNewsSeen = new List<string>();
    public List<EAchievement> achievements = new List<EAchievement>();
    /// <summary>
    /// A HashSet, so calling SetNexus again for the same country does not add a duplicate.
    /// </summary>
    public HashSet<Country> nexusCountries = new HashSet<Country>();
    public float scenarioScoreMultiplier = 1;
    public bool scenarioEventRestriction = false;
    /// <summary>
    /// Starts at 1 rather than 0, and Initialise and InitialiseMission also clamp it to at least 1,
    /// so an empty map still reports 1.
    /// </summary>
    public long totalPopulation = 1;
    public long apeTotalPopulation = 1;
    public int landRoutesMult = 11;
    public bool isScenario = false;
    public bool isSpeedRun = false;
    [NonSerialized]
    public Disease winner;
    public long startDate;

    private int diseaseTurn = 0;
    internal IDictionary<string, IDictionary<int, int>> firedEvents = new Dictionary<string, IDictionary<int, int>>();

    internal List<Vehicle> trackedHordes = new List<Vehicle>();
    internal List<Vehicle> trackedLabPlanes = new List<Vehicle>();
    /// <summary>
    /// Shadow copy of diseaseTurn that the DiseaseTurn setter moves by the same amount;
    /// SetDiseaseTurn changes only diseaseTurn, and CheckDiseaseTurn reports whether the two still
    /// match.
    /// </summary>
    private int _dt2;
    internal bool testWinGame = false;
    public float gameSpeedModifier = 1f;

    public bool gameWon = false;
    public bool gameEnded = false;
    public IGame.EndGameResult gameEndResult;
    public int turnsUntilGameEnd;

    public int eventTurn = 0;

    public int DiseaseTurn
    {
        get { return diseaseTurn; }
        // Applies the change as a delta to both counters. Example: with diseaseTurn 5 and _dt2 5,
        // setting 7 adds 2 to each. If SetDiseaseTurn had already made them differ, the gap
        // between them is kept.
        set
        {
            int toAdd = value - diseaseTurn;
            diseaseTurn += toAdd;
            _dt2 += toAdd;
        }
    }

    internal IDictionary<int, Country.PopulationPipe> countryTransferPipes = new Dictionary<int, Country.PopulationPipe>();

    [NonSerialized]
    public List<PetriDishSymptom> petriDishSymptoms = new List<PetriDishSymptom>();

    /// <summary>
    /// Scenario country and route data replace the passed text only when they are non-empty. All
    /// scenario and speed-run flags are reset here whatever the scenario holds, and a fresh event
    /// manager and government action manager are created, discarding any events or actions loaded
    /// before.
    /// </summary>
    public static World Initialise(World world, Scenario scenario, string countryText, string routeText, string countryOrderText, string symptomText)
    {
        if (scenario != null && !string.IsNullOrEmpty(scenario.countryData))
        {
            countryText = scenario.countryData;
        }

        if (scenario != null && !string.IsNullOrEmpty(scenario.routeData))
        {
            routeText = scenario.routeData;
        }

        // Set before importing, so any code reached during the import that reads World.instance
        // sees this world.
        instance = world;
        DataImporter.ImportWorld(world, countryText, routeText, countryOrderText);
        world.petriDishSymptoms = DataImporter.ImportPetriDishSymptoms(symptomText, scenario);
        world.isSpeedRun = false;
        world.scenarioEventRestriction = false;
        world.scenarioScoreMultiplier = 1f;
        world.isScenario = false;
        world.trackedHordes.Clear();
        world.eventManager = new GameEventManager();
        world.governmentActionManager = new GovernmentActionManager();
        
        // missionGenerationSeed defaults to -1, so a mission is built only when LoadMission or
        // InitialiseMission has stored a seed on this world before.
        if (world.missionGenerationSeed != -1)
        {
            world.InitialiseMission(world.missionGenerationSeed, world.chosenLoadout);
        }

        // Totals are rebuilt from scratch here, including totalLandArea, so running Initialise
        // twice on the same world gives the same totals.
        world.totalPopulation = 0;
        world.totalLandArea = 0;
        world.apeTotalPopulation = 0;
        // Every country is initialised before any totals are summed. The totals that
        // InitialiseMission computed are overwritten by this second pass.
        foreach (Country country in world.countries)
        {
            country.Initialise();
            country.CalculateMeshSurfaceArea();
        }
        foreach (Country country in world.countries)
        {
            world.totalPopulation += country.originalPopulation;
            world.apeTotalPopulation += country.apeOriginalPopulation;
            world.totalLandArea += country.landArea;
        }
        // An empty map, or one whose countries all have zero original population, still gets 1
        // here.
        if (world.totalPopulation < 1)
        {
            world.totalPopulation = 1;
        }
        Vehicle.ResetCounter();
        BonusIcon.ResetCounter();
        world.testWinGame = false;

        // Unity objects overload the bool conversion, so this also skips a minimap whose object
        // has been destroyed.
        if (MiniMapController.instance)
        {
            MiniMapController.instance.Initialise();
        }

        return world;
    }

    /// <summary>
    /// Stores the seed and loadout and selects the mission through the controller's selection.
    /// Unlike InitialiseMission, it runs no map-mod hooks and does not recompute population.
    /// </summary>
    public void LoadMission(int seed, int loadout)
    {
        missionGenerationSeed = seed;
        chosenLoadout = loadout;

        MissionController mc = MissionController.Instance;
        mc.SelectMission(seed);
        Mission = mc.SelectedMission;
        // Loadouts are generated only once per mission object, so repeat calls keep the existing
        // loadouts and only change the chosen one.
        if (!Mission.hasGeneratedLoadouts)
        {
            Mission.GenerateLoadouts();
        }
        Mission.SetChosenLoadout(loadout, false);
    }

    /// <summary>
    /// Fetches the mission for the seed without selecting it. It then runs the per-country and
    /// all-countries map-mod hooks and re-sums both population totals, so any population change a
    /// hook makes is counted. Land area is left untouched.
    /// </summary>
    public void InitialiseMission(int seed, int loadout)
    {
        missionGenerationSeed = seed;
        chosenLoadout = loadout;

        MissionController mc = MissionController.Instance;
        Mission = mc.GetMission(seed);
        if (!Mission.hasGeneratedLoadouts)
        {
            Mission.GenerateLoadouts();
        }
        Mission.SetChosenLoadout(loadout, false);

        totalPopulation = 0;
        apeTotalPopulation = 0;
        foreach (Country country in countries)
        {
            MapModsCommon.OnCountryLoaded(this, country);
        }
        MapModsCommon.OnCountriesLoaded(this, countries);
        foreach (Country country in countries)
        {
            totalPopulation += country.originalPopulation;
            apeTotalPopulation += country.apeOriginalPopulation;
        }
        if (totalPopulation < 1)
        {
            totalPopulation = 1;
        }
    }

    /// <summary>
    /// -1 means no mission has been set; Initialise compares against this value.
    /// </summary>
    public int missionGenerationSeed { get; set; } = -1;
    public int chosenLoadout { get; set; } = -1;

    /// <summary>
    /// Resets DiseaseTurn through its setter, so _dt2 moves by the same delta and any existing gap
    /// between the two counters survives. totalPopulation goes back to 1 to match its default.
    /// </summary>
    public virtual void Clear()
    {
        countries.Clear();

        eventTurn = 0;
        DiseaseTurn = 0;
        totalPopulation = 1;
        testWinGame = false;

        winner = null;
        gameWon = false;
        gameEnded = false;
        turnsUntilGameEnd = 0;
        dynamicNewsSeen.Clear();

        diseases.Clear();
        news.Clear();
        popupMessages.Clear();
        vehicles.Clear();
        bonusIcons.Clear();

        createdForts.Clear();
        destroyedForts.Clear();
        fortCountries.Clear();

        firedEvents.Clear();
        nexusCountries.Clear();
        trackedHordes.Clear();
        updatedLabs.Clear();
        updatedCastles.Clear();
        updatedCoopLabs.Clear();
        countryTransferPipes.Clear();
    }

    public abstract void StartSimulation();
    public abstract void DoGameUpdate(int turn);

    public abstract void UseActiveAbility(EAbilityType abilityType, Disease disease, IList<Vector3> positions, IList<Country> targetCountries, long presetInt = -1);

    /// <summary>
    /// Replaces the whole dynamic news list; dynamicNewsSeen is left as it is.
    /// </summary>
    public void LoadDynamicNews(string newsData)
    {
        this.dynamicNews = DataImporter.ImportDynamicNews(newsData);
    }

    /// <summary>
    /// Both overloads forward to the event manager, so eventManager must exist first, which
    /// Initialise ensures.
    /// </summary>
    public void LoadEvents(string eventData = null, GameEvent.EEventDiseaseType eventType = GameEvent.EEventDiseaseType.STANDARD, bool allowAchievements = false, string categories = null)
    {
        eventManager.LoadEvents(eventData, eventType, allowAchievements, categories);
    }
    public void LoadEvents(byte[] eventData, GameEvent.EEventDiseaseType eventType, bool allowAchievements, string categories = null)
    {
        eventManager.LoadEvents(eventData, eventType, allowAchievements, categories);
    }

    /// <summary>
    /// Loads the base actions first. When a mission is present, the additional outbreak actions are
    /// loaded next and the amendments are applied after them.
    /// </summary>
    public void LoadGovernmentActions(string actionData, GameEvent.EEventDiseaseType actionType)
    {
        governmentActionManager.LoadActions(actionData, actionType);

        // Amend and append actions from an additional txt
        if (Mission != null)
        {
            string outbreakGovActions = CGameManager.LoadGameText("Outbreak/govactions_outbreak.txt");
            string amendments = CGameManager.LoadGameText("Outbreak/govamendments.txt");

            Debug.Log("LOAD AMENDMENTS: " + amendments);
            governmentActionManager.LoadAdditionalActions(outbreakGovActions);
            governmentActionManager.AmendActions(amendments);
        }
    }

    /// <summary>
    /// Marks the country as the disease's start and seeds it only if the local disease has no
    /// infected yet. Vampires move 1 healthy person to dead, Cure moves 10 to infected, and other
    /// types except Xenolith move 1 to infected. Xenolith drops a start meteor instead and does so
    /// only when a game object exists.
    /// </summary>
    public virtual void SetNexus(Disease forDisease, Country forCountry)
    {
        forDisease.SetNexus(forCountry);
        nexusCountries.Add(forCountry);
        LocalDisease localDisease = forDisease.GetLocalDisease(forCountry);

        if (localDisease.allInfected < 1)
        {
            if (forDisease.diseaseType == Disease.EDiseaseType.VAMPIRE)
            {
                forDisease.nexus.TransferPopulation(1, Country.EPopulationType.HEALTHY, forDisease, Country.EPopulationType.DEAD);
            }
            else if (forDisease.diseaseType == Disease.EDiseaseType.CURE)
            {
                forDisease.nexus.TransferPopulation(10, Country.EPopulationType.HEALTHY, forDisease,
                    Country.EPopulationType.INFECTED);
            }
            else if (forDisease.diseaseType == Disease.EDiseaseType.XENOLITH_TYPE)
            {
                if (CGameManager.game != null)
                {
                    // Uses the country's preset spawn position when one is set, otherwise a random
                    // point inside the country's view.
                    localDisease.TriggerMeteorite(Vehicle.EVehicleSubType.Xeno_Start_Meteor,
                        forCountry.initialSpawnPosition ??
                        CInterfaceManager.instance.GetCountryView(forCountry.id).GetRandomPositionInsideCountry());
                    // With the DOUBLE_STRAIN cheat, vehicles are not force-spawned here.
                    if (!forDisease.HasCheat(Disease.ECheatType.DOUBLE_STRAIN))
                    {
                        CGameManager.game.ForceSpawnVehicles();
                    }
                }
            }
            else
            {
                forDisease.nexus.TransferPopulation(1, Country.EPopulationType.HEALTHY, forDisease, Country.EPopulationType.INFECTED);
            }
        }

        // The TURBO cheat applies even when the country was already infected, and moves every
        // remaining healthy person in the nexus to infected.
        if (forDisease.HasCheat(Disease.ECheatType.TURBO))
        {
            forDisease.nexus.TransferPopulation(forDisease.nexus.totalHealthy, Country.EPopulationType.HEALTHY,
                forDisease, Country.EPopulationType.INFECTED);
        }
    }

    public virtual void CheckAndUpdateNexus(Disease forDisease, Country forCountry)
    {

    }

    /// <summary>
    /// Xenolith always drops a meteor and returns at once, so its TURBO step below never runs for
    /// the second nexus. Unlike SetNexus, this does not check CGameManager.game for null and does
    /// not add to nexusCountries.
    /// </summary>
    public void SetSecondNexus(Disease forDisease, Country forCountry)
    {
        forDisease.secondNexus = forCountry;
        LocalDisease localDisease = forDisease.GetLocalDisease(forCountry);
        if (forDisease.diseaseType == Disease.EDiseaseType.XENOLITH_TYPE)
        {
            localDisease.TriggerMeteorite(Vehicle.EVehicleSubType.Xeno_Start_Meteor,
                forCountry.initialSpawnPosition ??
                CInterfaceManager.instance.GetCountryView(forCountry.id).GetRandomPositionInsideCountry());
            CGameManager.game.ForceSpawnVehicles();
            return;
        }
        else if (localDisease.allInfected < 1){
            Debug.Log("INITIAL TRANSFER OF POP: "+forDisease.name + " in "+ forCountry.name);
            forDisease.secondNexus.TransferPopulation(1, Country.EPopulationType.HEALTHY, forDisease, Country.EPopulationType.INFECTED);
        }

        if (forDisease.HasCheat(Disease.ECheatType.TURBO))
        {
            forDisease.secondNexus.TransferPopulation(forDisease.secondNexus.totalHealthy, Country.EPopulationType.HEALTHY,
                forDisease, Country.EPopulationType.INFECTED);
        }
    }

    /// <summary>
    /// Ids are list indices, because AddDisease assigns diseases.Count before adding. An
    /// out-of-range id logs and returns null instead of throwing.
    /// </summary>
    public Disease GetDisease(int id)
    {
        if (id < 0 || id >= diseases.Count)
        {
            Debug.Log("Invalid disease access");
            return null;
        }
        return diseases[id];
    }

    public void EventUpdate()
    {
        DoEventUpdate(eventTurn + 1);
    }

    /// <summary>
    /// Rotates the starting disease each event turn so the same disease is not always evaluated
    /// first. Example: with 3 diseases and turn 4, the order is index 1, 2, then 0. With no
    /// diseases the loop never runs, so the modulo by zero is never evaluated.
    /// </summary>
    public void DoEventUpdate(int turn)
    {
        eventTurn = turn;
        for (int i = 0; i < diseases.Count; i++)
        {
            eventManager.Evaluate(this, diseases[(i + eventTurn) % diseases.Count]);
        }
    }

    /// <summary>
    /// The pre-increment goes through the DiseaseTurn setter, so _dt2 advances with it before the
    /// subclass update runs.
    /// </summary>
    public void GameUpdate()
    {
        DoGameUpdate(++DiseaseTurn);
    }

    public void CheckGovernmentActions(Country forCountry)
    {
        governmentActionManager.CheckGovernmentActions(forCountry);
    }

    internal void SetDiseaseTurn(int toTurn)
    {
        diseaseTurn = toTurn;
    }

    internal bool CheckDiseaseTurn()
    {
        return diseaseTurn == _dt2;
    }

    /// <summary>
    /// The id is set before the add, so it equals the disease's index and GetDisease(id) returns
    /// it. isSpeedRun is copied before Initialise runs.
    /// </summary>
    public void AddDisease(Disease disease)
    {
        disease.id = diseases.Count;
        disease.isSpeedRun = isSpeedRun;
        disease.Initialise();
        diseases.Add(disease);
    }

    /// <summary>
    /// Unlike AddDisease, Initialise runs here before countryNumber is assigned; countryNumber
    /// becomes the country's index for GetCountry(int).
    /// </summary>
    public void AddCountry(Country country)
    {
        country.Initialise();
        country.countryNumber = countries.Count;
        countries.Add(country);
    }

    /// <summary>
    /// Linear search by id; List.Find returns null when no country matches.
    /// </summary>
    public Country GetCountry(string id)
    {
        return countries.Find(a => a.id == id);
    }

    /// <summary>
    /// No range check, so a bad number throws from the list indexer.
    /// </summary>
    public Country GetCountry(int number)
    {
        return countries[number];
    }

    /// <summary>
    /// Posts the end message both as a news item, stamped with the current turn, and as a popup.
    /// </summary>
    public void ShowGameEndMessage(Disease disease)
    {
        AddNewsItem(new IGame.NewsItem(disease.endMessageTitle, disease));

        PopupMessage popup = new PopupMessage(disease.endMessageImage, disease.endMessageTitle, CGameManager.GetDisplayDate(), disease.endMessageText, disease);
        popupMessages.Add(popup);
    }

    public abstract Disease CreateDisease();
    public abstract Country CreateCountry();

    /// <summary>
    /// Notifies accessibility first, then stamps the item with the current DiseaseTurn.
    /// </summary>
    public void AddNewsItem(IGame.NewsItem newsItem)
    {
        AccessibilityMgr.OnNewsItem(newsItem);
        newsItem.turn = DiseaseTurn;
        news.Add(newsItem);
    }

    /// <summary>
    /// Returns the live list rather than a copy.
    /// </summary>
    public List<IGame.NewsItem> GetNewsItems()
    {
        return news;
    }

    public void ClearNewsItems()
    {
        news.Clear();
    }

    public void AddVehicle(Vehicle vehicle)
    {
        vehicles.Add(vehicle);
    }

    public List<Vehicle> GetVehicles()
    {
        return vehicles;
    }

    public void ClearVehicles()
    {
        vehicles.Clear();
    }

    /// <summary>
    /// Returns the first tracked horde whose current country matches, or null if none does.
    /// </summary>
    public Vehicle GetHordeFromCountry(Country country)
    {
        for (int n = 0; n < instance.trackedHordes.Count; ++n)
        {
            Vehicle v = instance.trackedHordes[n];
            if (v.currentCountry == country)
            {
                return v;
            }
        }
        return null;
    }

    /// <summary>
    /// Same as GetHordeFromCountry but matches on the destination country.
    /// </summary>
    public Vehicle GetHordeToCountry(Country country)
    {
        for (int n = 0; n < instance.trackedHordes.Count; ++n)
        {
            Vehicle v = instance.trackedHordes[n];
            if (v.destination == country)
            {
                return v;
            }
        }
        return null;
    }

    /// <summary>
    /// Sends a zombie horde from targetCountries[0] to targetCountries[1]; a non-negative presetInt
    /// is its size. The caller pays for the ability.
    /// </summary>
    protected Vehicle LaunchZombieHorde(Disease disease, IList<Vector3> positions, IList<Country> targetCountries, long presetInt)
    {
        // Needs at least two entries in both targetCountries and positions: index 0 is the source
        // and index 1 the destination.
        Vehicle _hordeV = Vehicle.Create();
        _hordeV.type = Vehicle.EVehicleType.ZombieHorde;
        _hordeV.subType = Vehicle.EVehicleSubType.Normal;

        _hordeV.SetRoute(targetCountries[0], targetCountries[1], positions[0], positions[1]);

        LocalDisease _hordeLD = targetCountries[0].GetLocalDisease(disease);
        long _hordeSize = 0;
        // A negative presetInt means the size is rolled. It starts at the disease's horde size
        // times a random factor from 0.5 to 2, and if that exceeds 75% of the source's zombies it
        // drops to 45% of them, but never below 1. Example: size 100, factor 1.5 gives 150; with
        // 100 zombies, 150 exceeds 75, so it becomes 45.
        if(presetInt >= 0)
        {
            _hordeSize = presetInt;
        }
        else
        {
            float _calcZombieHordeNew = disease.hordeSize * ModelUtils.FloatRand(0.5f, 2f);
            if (_calcZombieHordeNew > _hordeLD.zombie * 0.75f)
            {
                _calcZombieHordeNew = Mathf.Max(1, _hordeLD.zombie * 0.45f);
            }
            _hordeSize = (long)Mathf.Floor(_calcZombieHordeNew);
        }

        // The final size goes into the replay string as source:destination:size, so a replay can
        // rebuild the horde without rolling again.
        if(!CGameManager.game.IsReplayActive)
        {
            CGameManager.game.ReplayData.AddEvent(ReplayData.ReplayEventType.ZOMBIE_HORDE, World.instance.DiseaseTurn, World.instance.eventTurn, disease, targetCountries[0].id + ":" + targetCountries[1].id + ":" + _hordeSize);
        }
        _hordeV.AddZombies(disease, _hordeSize);

        // The horde is added both to the general vehicle list and to trackedHordes, which the
        // horde lookups and VehicleArrived use.
        AddVehicle(_hordeV);
        TrackHorde(_hordeV);
        return _hordeV;
    }

    /// <summary>
    /// Only zombie hordes are tracked; any other type is logged and ignored.
    /// </summary>
    public void TrackHorde(Vehicle vehicle)
    {
        if (vehicle.type == Vehicle.EVehicleType.ZombieHorde)
        {
            trackedHordes.Add(vehicle);
        }
        else
        {
            Debug.LogWarning("Unable to track vehicle : " + vehicle.type);
        }
    }

    /// <summary>
    /// Only ape lab airplanes are accepted; anything else logs a warning.
    /// </summary>
    public void TrackLabPlane(Vehicle vehicle)
    {
        if (vehicle.type == Vehicle.EVehicleType.Airplane && vehicle.subType == Vehicle.EVehicleSubType.ApeLabPlane)
        {
            trackedLabPlanes.Add(vehicle);
        }
        else
        {
            Debug.LogWarning("Unable to track plane vehicle : " + vehicle.type);
        }
    }

    /// <summary>
    /// When not replaying, an arriving start meteor starts the game if needed and is recorded with
    /// its destination, position and the current random seed. Every other arrival except mini-forts
    /// is recorded by vehicle id.
    /// </summary>
    public void VehicleArrived(Vehicle vehicle, int presetInt = -1)
    {
        if (vehicle.subType == Vehicle.EVehicleSubType.Xeno_Start_Meteor && !CGameManager.game.IsReplayActive)
        {
            if (CGameManager.game.CurrentGameState != IGame.GameState.InProgress)
            {
                CGameManager.game.StartGame();
            }
            int saveSeed = UnityEngine.Random.seed;
            UnityEngine.Random.seed = saveSeed;
            CGameManager.game.ReplayData.AddEvent(ReplayData.ReplayEventType.METEOR, -1, -1, vehicle.actingDisease, vehicle.subType.ToString()+":"+vehicle.destination.id+":"+CUtils.SerializeVector3(vehicle.destinationPosition) + ":"+saveSeed);
        }
        if (!CGameManager.game.IsReplayActive && vehicle.subType != Vehicle.EVehicleSubType.MiniFort && vehicle.subType != Vehicle.EVehicleSubType.Xeno_Start_Meteor)
        {
            CGameManager.game.ReplayData.AddEvent(ReplayData.ReplayEventType.VEHICLE_ARRIVED, DiseaseTurn, eventTurn, null, vehicle.id);
        }
	
        // The destination handles the arrival before the vehicle is destroyed. Removing it from
        // both tracked lists does nothing when it was not in them.
        vehicle.destination.VehicleArrived(vehicle, presetInt);
        vehicle.Destroy();
        trackedHordes.Remove(vehicle);
        trackedLabPlanes.Remove(vehicle);
    }

    /// <summary>
    /// Records the change for replays first, then switches the drone to its circling subtype.
    /// </summary>
    public void DroneStartCircling(Vehicle v)
    {
        if (!CGameManager.game.IsReplayActive)
        {
            CGameManager.game.ReplayData.AddEvent(ReplayData.ReplayEventType.DRONE_CIRCLE , instance.DiseaseTurn, instance.eventTurn, v.actingDisease, v.id);
        }
        v.subType = Vehicle.EVehicleSubType.TargetingDrone_Circular;
    }

    /// <summary>
    /// Resets consumeFlag and raises local vampire activity by 15 for the acting disease in the
    /// drone's destination country.
    /// </summary>
    public void DroneDestroyed(Vehicle v)
    {
        if (!CGameManager.game.IsReplayActive)
        {
            CGameManager.game.ReplayData.AddEvent(ReplayData.ReplayEventType.DRONE_DESTROYED, instance.DiseaseTurn,
        instance.eventTurn, v.actingDisease, v.id);

        }
        Debug.Log("DRONE DESTROYED IN: "+v.destination.id);
        LocalDisease diseaseX = v.actingDisease.GetLocalDisease(v.destination);
        diseaseX.consumeFlag = 0;
        diseaseX.localVampireActivity += 15f;
    }
    
    /// <summary>
    /// Destroys the vehicle and drops it from trackedHordes; it does not call the destination's
    /// arrival handling.
    /// </summary>
    public void VehicleDisappeared(Vehicle vehicle)
    {
        vehicle.Destroy();
        trackedHordes.Remove(vehicle);
    }

    /// <summary>
    /// Stamps the icon with the current DiseaseTurn.
    /// </summary>
    public virtual void AddBonusIcon(BonusIcon bonusIcon)
    {
        bonusIcon.bornTurn = DiseaseTurn;
        bonusIcons.Add(bonusIcon);
    }

    public List<BonusIcon> GetBonusIcons()
    {
        return bonusIcons;
    }

    public void ClearBonusIcons()
    {
        bonusIcons.Clear();
    }

    /// <summary>
    /// The click is recorded before its outcome is known. The owner's own click always succeeds. In
    /// co-op, any player's click counts as the owner's and returns true. Otherwise the clicker
    /// steals the icon if CanSteal allows it, else nothing happens and false is returned.
    /// </summary>
    public bool ClickBonusIcon(BonusIcon bonusIcon, Disease clicker)
    {
        if (!CGameManager.game.IsReplayActive)
        {
            CGameManager.game.ReplayData.AddEvent(ReplayData.ReplayEventType.BONUS_ICON_PRESSED, DiseaseTurn, eventTurn, clicker, bonusIcon.id);
        }
        if (clicker != bonusIcon.disease)
        {
            if (CGameManager.IsCoopMPGame)
            {
                bonusIcon.disease.OnBonusIconClicked(bonusIcon);

                return true;
            }

            if (clicker.CanSteal(bonusIcon))
            {
                Debug.Log("Bonus icon: " + bonusIcon.id + " stolen by: " + clicker.id);
                clicker.StealBonusIcon(bonusIcon);
                return true;
            }
            Debug.Log("Bonus icon: " + bonusIcon.id + " clicked by: " + clicker.id + " - owner: " + (bonusIcon.disease == null ? "null" : "" + bonusIcon.disease.id) + " clicker: " + (clicker == null ? "null" : "" + clicker.id) + " but unable to steal");
            return false;
        }
        else
        {
            clicker.OnBonusIconClicked(bonusIcon);
        }
        return true;
    }

    /// <summary>
    /// Records the fade for replays, then lets the owning disease react to the hidden icon.
    /// </summary>
    public void HideBonusIcon(BonusIcon bonusIcon)
    {
        if (!CGameManager.game.IsReplayActive)
        {
            CGameManager.game.ReplayData.AddEvent(ReplayData.ReplayEventType.BONUS_ICON_FADED, DiseaseTurn, eventTurn, bonusIcon.disease, bonusIcon.id);
        }
        bonusIcon.disease.OnBonusIconHidden(bonusIcon);
    }

    public void AddNeuraxBubble(Country inCountry, Disease disease)
    {
        AddBonusIcon(new BonusIcon(disease, inCountry, BonusIcon.EBonusIconType.NEURAX));
    }

    /// <summary>
    /// Achievements are dropped in the cure tutorial and when usingDiseaseX is set.
    /// </summary>
    public void AddAchievement(EAchievement achievement)
    {
        if (CGameManager.gameType == IGame.GameType.CureTutorial || CGameManager.usingDiseaseX) // ignore achievements during cure tutorial
        {
            return;
        }

        //make sure it doesnt grant achievement if we only played the tutorial
        bool notFree = CGameManager.game == null || CGameManager.gameType != IGame.GameType.Tutorial ||
                       TutorialSystem.IsModuleSectionComplete("Free Play");
        if (notFree)
            achievements.Add(achievement);
    }

    public void ClearAchievements()
    {
        achievements.Clear();
    }

    public void UpdateApeLab(Country country)
    {
        updatedLabs.Add(country);
    }

    public void UpdateCoopLab(Country country)
    {
        updatedCoopLabs.Add(country);
    }

    public void UpdateCastle(LocalDisease ld)
    {
        updatedCastles.Add(ld);
    }

    public void ClearApeLabs()
    {
        updatedLabs.Clear();
    }

    public void ClearCoopLabs()
    {
        updatedCoopLabs.Clear();
    }

    public void ClearCastles()
    {
        updatedCastles.Clear();
    }

    public List<Country> GetUpdatedLabs()
    {
        return updatedLabs;
    }

    public List<Country> GetUpdatedCoopLabs()
    {
        return updatedCoopLabs;
    }

    public List<LocalDisease> GetUpdatedCastles()
    {
        return updatedCastles;
    }

    public void UpdateApeColony(Country country)
    {
        updatedColonies.Add(country);
    }

    public void ClearApeColonies()
    {
        updatedColonies.Clear();
    }

    public List<Country> GetUpdatedColonies()
    {
        return updatedColonies;
    }

    public void AddFort(Country country)
    {
        fortCountries.Add(country);
        createdForts.Add(country);
    }

    /// <summary>
    /// Collects destroyed forts first and removes them in a second pass, so fortCountries is not
    /// changed while it is indexed. Each destroyed fort moves from fortCountries to destroyedForts.
    /// </summary>
    public void UpdateDestroyedForts()
    {
        List<Country> fortsToRemove = new List<Country>();
        for (int i = 0; i < fortCountries.Count; ++i)
        {
            if (fortCountries[i].fortState == EFortState.FORT_DESTROYED)
            {
                fortsToRemove.Add(fortCountries[i]);
            }
        }
        for (int i = 0; i < fortsToRemove.Count; ++i)
        {
            fortCountries.Remove(fortsToRemove[i]);
            destroyedForts.Add(fortsToRemove[i]);
        }
    }

    /// <summary>
    /// Returns copies, so clearing afterwards does not empty arrays already handed out.
    /// </summary>
    public Country[] GetCreatedForts()
    {
        return createdForts.ToArray();
    }

    public Country[] GetDestroyedForts()
    {
        return destroyedForts.ToArray();
    }

    /// <summary>
    /// Clears only the change lists; fortCountries keeps the live forts.
    /// </summary>
    public void ClearForts()
    {
        createdForts.Clear();
        destroyedForts.Clear();
    }

    /// <summary>
    /// Summed per disease from each disease's current killed count.
    /// </summary>
    public long GetTotalDead()
    {
        long totalDead = 0;
        for (int i = 0; i < diseases.Count; ++i)
        {
            totalDead += diseases[i].GetCurrentTotalKilled();
        }
        return totalDead;
    }

    public long GetTotalInfected()
    {
        long infected = 0;
        for (int i = 0; i < diseases.Count; ++i)
        {
            infected += diseases[i].GetCurrentTotalControlledInfected();
        }
        return infected;
    }

    /// <summary>
    /// Summed per country rather than per disease.
    /// </summary>
    public long GetTotalHealthy()
    {
        long healthy = 0;
        for (int i = 0; i < countries.Count; ++i)
        {
            healthy += countries[i].totalHealthy;
        }
        return healthy;
    }

    /// <summary>
    /// Apes are returned only when the horde dies between countries, meaning it has no current
    /// country but has a last one. Each disease's apes, capped at that disease's stash, become ape
    /// dead there, and the stash shrinks to match. Example: 30 apes with a stash of 20 moves 20 and
    /// leaves the stash at 0.
    /// </summary>
    public void HordeKilled(Vehicle horde)
    {
        if (horde.currentCountry == null && horde.lastHordeCountry != null)
        {
            for (int i = 0; i < horde.apes.Length; ++i)
            {
                long numApes = horde.apes[i];
                if (numApes > 0)
                {
                    // The ape array index is used as a disease id.
                    Disease virus = GetDisease(i);
                    if (numApes > virus.apeHordeStash)
                    {
                        numApes = virus.apeHordeStash;
                    }
                    horde.lastHordeCountry.TransferPopulation(numApes, Country.EPopulationType.NONE, virus, Country.EPopulationType.APE_DEAD);
                    virus.apeHordeStash -= numApes;
                }
            }
        }
        VehicleDisappeared(horde);
    }

    /// <summary>
    /// Restarts the drone day count and raises the threshold by 4%, truncated. Example: 100 becomes
    /// 104, while 20 stays 20 because 20.8 truncates.
    /// </summary>
    public void ResetDroneData(Vehicle droneVehicle)
    {
        Disease d = droneVehicle.actingDisease;
        d.daysSinceGlobalDrone = 0;
        d.droneThreshold = (int)(d.droneThreshold*1.04f);
    }

    public void ChangeApeHordeCountry(Vehicle apeHorde, Country from, Country to)
    {
        // Clears the moving flag only when the horde is leaving the country it currently occupies.
        if (from == apeHorde.currentCountry && from != null)
        {
            from.apeHordeMoving = false;
        }

        if (apeHorde.apes == null)
        {
            Debug.LogError("HORDE CHANGING COUNTRY WITH NO APES! ID " + apeHorde.id);
            return;
        }

        // Each disease slot is handled by case. Leaving to nowhere trims the count, removes apes
        // from the source and banks them in the stash. Arriving from nowhere places the stashed
        // apes and empties the stash. A direct move trims, removes and places them. Slots with no
        // apes are skipped.
        for (int i = 0; i < apeHorde.apes.Length; ++i)
        {
            long tape = apeHorde.apes[i];
            float tdead = apeHorde.apesEnteringDead[i];
            float hratio = apeHorde.apesHordeRatio[i];
            long tstored = apeHorde.apesStashed[i];
            if (tape > 0)
            {
                Disease disease = GetDisease(i);
                if (from != null && to == null)
                {
                    LocalDisease localDisease = from.GetLocalDisease(disease);
                    // Trims apes that died in the source since the horde entered, scaled by the
                    // horde ratio. Example: 100 apes, 50 dead now, 40 on entry and a ratio of 0.5
                    // give 100 − 10×0.5 = 95.
                    tape = (long)(tape - (Mathf.Max(0,localDisease.apeDeadPopulation - tdead) * hratio));
                    tstored = tape;
                    // The value TransferPopulation returns is subtracted before the rest is added
                    // to the stash.
                    tstored -= (long)from.TransferPopulation(tstored, Country.EPopulationType.APE_INFECTED, disease,
                        Country.EPopulationType.NONE);
                    disease.apeHordeStash += tstored;
                }
                else if (from == null && to != null)
                {
                    to.TransferPopulation(tstored, Country.EPopulationType.NONE, disease, Country.EPopulationType.APE_INFECTED);
                    // Records the destination's current ape dead count as the baseline for the
                    // next trim.
                    tdead = to.GetLocalDisease(disease).apeDeadPopulation;
                    disease.apeHordeStash -= tstored;
                    tstored = 0;
                }
                else if (from != null && to != null)
                {
                    LocalDisease localDisease = from.GetLocalDisease(disease);
                    tape = (long)(tape - (Mathf.Max(0, localDisease.apeDeadPopulation - tdead) * hratio));

                    long amt = tape;
                    // The same subtraction applies here, and only the remainder is placed in the
                    // destination.
                    amt -= (long)from.TransferPopulation(amt, Country.EPopulationType.APE_INFECTED, disease,
                        Country.EPopulationType.NONE);
                    to.TransferPopulation(amt, Country.EPopulationType.NONE, disease, Country.EPopulationType.APE_INFECTED);
                    tdead = to.GetLocalDisease(disease).apeDeadPopulation;
                }

                apeHorde.apesHordeRatio[i] = hratio;
                apeHorde.apesEnteringDead[i] = tdead;
                apeHorde.apes[i] = tape;
                apeHorde.apesStashed[i] = tstored;
            }
        }
    }

    /// <summary>
    /// When a tech evolves, the disease is flagged as mutated this turn. A popup is shown in single
    /// player, or in multiplayer only to the player who owns the disease. The map-mod mutation hook
    /// fires in every case.
    /// </summary>
    public void EvolveRandomTech(Disease disease, string[] randomTech, Country country)
    {
        Technology evolvedTech = disease.EvolveRandomTech(randomTech);
        if (evolvedTech != null)
        {
            disease.mutatedThisTurn = true;
            StringParameter pDiseaseName = new StringParameter("disease.name");
            StringParameter pTechName = new StringParameter(null, evolvedTech.name);
            // string.Format fills {0} with the grid type first, and the %s markers are left for
            // the ParameterisedString parameters in the order given.
            ParameterisedString popupText = new ParameterisedString(string.Format("%s has mutated and developed the %s {0} without using DNA points", evolvedTech.gridType), pDiseaseName, pTechName);
            ParameterisedString popupTitle = new ParameterisedString(string.Format("%s {0} mutated", evolvedTech.gridType), pTechName);

            if (!CGameManager.IsMultiplayerGame)
            {
                string popupImage = "popup_disease";
                if (disease.diseaseType == Disease.EDiseaseType.VAMPIRE)
                {
                    popupImage = "vamp_shadow_plague";
                }                
                popupMessages.Add(new PopupMessage(popupImage, popupTitle, CGameManager.GetDisplayDate(), popupText, disease, country, PopupMessage.PopupType.Default));
            }
            else if (disease == CNetworkManager.network.LocalPlayerInfo.disease)
            {
                popupMessages.Add(new PopupMessage("Mp_popup_disease", popupTitle, CGameManager.GetDisplayDate(), popupText, disease, country, PopupMessage.PopupType.Default));
            }
            MapModsCommon.OnMutationEventFire(disease);
        }
    }

    /// <summary>
    /// The title and text are localisation keys built from the grid type. The warning popup is
    /// shown only when the disease belongs to the local network player, so this needs the network
    /// manager to be set up.
    /// </summary>
    public void DeEvolveRandomTech(Disease disease)
    {
        Technology evolvedTech = disease.DeEvolveRandomTech();
        if (evolvedTech != null)
        {
            disease.mutatedThisTurn = true;
            StringParameter pDiseaseName = new StringParameter("disease.name");
            StringParameter pTechName = new StringParameter(null, evolvedTech.name);
            string titleString = "MP_Mutation_Devolve_" + evolvedTech.gridType.ToString()+"_Title";
            string textString = "MP_Mutation_Devolve_" + evolvedTech.gridType.ToString() + "_Text";
            ParameterisedString popupTitle = new ParameterisedString(titleString, pTechName);
            ParameterisedString popupText = new ParameterisedString(textString, pDiseaseName, pTechName);

            if (disease == CNetworkManager.network.LocalPlayerInfo.disease)
            {
                popupMessages.Add(new PopupMessage("Mp_popup_disease", popupTitle, CGameManager.GetDisplayDate(), popupText, disease, null, PopupMessage.PopupType.Warning));
            }
        }
    }
}
