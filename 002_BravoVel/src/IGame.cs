using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The running game: owns the world, its speed and state, the per-day history and the chat.
/// StandardGame runs single player; the networked games derive from this too.
/// </summary>
public abstract class IGame : MonoBehaviour
{
    public enum GameType
    {
        Invalid,
        Classic,
        Tutorial,
        SpeedRun,
        Official,
        Custom,
        VersusMP,
        CoopMP,
        Cure,
        CureTutorial,
        Outbreak
    }

    public enum GameState
    {
        /// <summary>Created; disease, genes and start country are still being chosen.</summary>
        Setup,
        InProgress,
        EndGame
    }

    public enum EndGameResult
    {
        None,
        Won,
        Lost
    }

    /// <summary>
    /// One headline for the news ticker. The text is parameterised and filled in from the diseases
    /// and countries when shown; turn is stamped by World.AddNewsItem.
    /// </summary>
    public class NewsItem
    {
        public enum NewsType
        {
            Standard,
            Event_Game_WellKnown
        }

        public ParameterisedString news;
        public Disease[] diseases;
        public Country[] countries;
        public int priority;
        public NewsType newsType = NewsType.Standard;
        public int turn;

        public Disease disease { get { return diseases != null && diseases.Length > 0 ? diseases[0] : null; } }
        public Country country { get { return countries != null && countries.Length > 0 ? countries[0] : null; } }

        public NewsItem(ParameterisedString news, Disease disease, Country country = null, int priority = 0)
            : this(news, disease == null ? new Disease[0] : new[] { disease }, country == null ? new Country[0] : new[] { country }, priority)
        {
        }

        public NewsItem(ParameterisedString news, Disease disease, Country country, NewsType newsType)
            : this(news, disease, country, 0)
        {
            this.newsType = newsType;
        }

        public NewsItem(ParameterisedString news, Disease[] diseases, Country[] countries, int priority)
        {
            this.news = news;
            this.diseases = diseases ?? new Disease[0];
            this.countries = countries ?? new Country[0];
            this.priority = priority;
        }
    }

    /// <summary>
    /// What a scenario fixes before play: the setup screens lock the matching choices.
    /// </summary>
    public class GameSetupParameters
    {
        public bool fixedStartCountry;
        /// <summary>A country id, or "random".</summary>
        public string startCountryID = "random";
        public bool lockAllCheats;
        public bool lockDifficulty;
        /// <summary>Allowed difficulty names (see CGameManager.Difficulties), comma separated.</summary>
        public string difficulty = string.Empty;
        public bool lockDiseaseType;
        public bool lockAllGenes;
        public List<Gene> defaultGenes = new List<Gene>();
    }

    /// <summary>Real seconds one day lasts at normal speed.</summary>
    public const float SECONDS_PER_DAY = 1f;

    /// <summary>At most this many days run in one frame, so a long frame cannot race ahead.</summary>
    protected const int MAX_DAYS_PER_FRAME = 4;

    /// <summary>Game seconds toward the next day.</summary>
    protected float dayTimer;

    public World world { get; protected set; }
    public ReplayData ReplayData { get; protected set; } = new ReplayData();
    public virtual bool IsReplayActive { get; set; }
    public bool HasReplayData { get { return ReplayData != null && ReplayData.hasData; } }
    public GameState CurrentGameState { get; protected set; } = GameState.Setup;
    public Scenario CurrentLoadedScenario { get; set; }
    public GameSetupParameters SetupParameters { get; protected set; } = new GameSetupParameters();
    public virtual uint Difficulty { get; set; }
    public DiseaseSimulator diseaseSimulator { get; protected set; }

    /// <summary>Active abilities by type, as loaded for the current game.</summary>
    public Dictionary<EAbilityType, ActiveAbility> Abilities { get; protected set; } = new Dictionary<EAbilityType, ActiveAbility>();

    /// <summary>One GameStats per day for each disease, oldest first.</summary>
    public Dictionary<Disease, List<GameStats>> gameHistory = new Dictionary<Disease, List<GameStats>>();
    public Dictionary<LocalDisease, List<LocalGameStats>> localHistory = new Dictionary<LocalDisease, List<LocalGameStats>>();

    public List<ChatEntry> chatHistory = new List<ChatEntry>();
    public event Action<ChatEntry> onChatAdded;
    public bool isChatMuted { get; protected set; }

    /// <summary>Diseases by player number; each gets its own colours on the map.</summary>
    protected List<DiseaseColourSet> colourSets = new List<DiseaseColourSet>
    {
        new DiseaseColourSet(new Color(0.8f, 0.05f, 0.05f), new Color(0.2f, 0.02f, 0.02f)),
        new DiseaseColourSet(new Color(0.1f, 0.45f, 0.9f), new Color(0.02f, 0.1f, 0.25f))
    };

    int speedBeforePause = 1;

    /// <summary>
    /// The speed asked for: 0 paused, 1 normal, 2 fast, 3 very fast. The replay screen also asks
    /// for larger values, which are used as multipliers directly.
    /// </summary>
    public int WantedSpeed { get; protected set; } = 1;

    /// <summary>Multiplier of game time to real time; 0 while paused.</summary>
    public virtual int ActualSpeed { get { return WantedSpeed == 3 ? 4 : WantedSpeed; } }

    /// <summary>Game seconds that pass this frame.</summary>
    public virtual float DeltaGameTime { get { return Time.deltaTime * ActualSpeed; } }

    public bool IsPaused { get { return WantedSpeed == 0; } }

    public virtual int NumberOfPlayers { get { return world != null ? Mathf.Max(1, world.diseases.Count) : 1; } }

    public virtual void SetSpeed(int speed)
    {
        speed = Mathf.Max(0, speed);
        if (speed == WantedSpeed)
        {
            return;
        }
        WantedSpeed = speed;
        CGameManager.SpeedChanged();
    }

    /// <summary>
    /// Pausing remembers the speed; unpausing returns to it, unless the player picked a speed
    /// meanwhile.
    /// </summary>
    public virtual void SetPaused(bool paused)
    {
        if (paused)
        {
            if (WantedSpeed > 0)
            {
                speedBeforePause = WantedSpeed;
            }
            SetSpeed(0);
        }
        else if (WantedSpeed == 0)
        {
            SetSpeed(speedBeforePause > 0 ? speedBeforePause : 1);
        }
    }

    /// <summary>Builds the world and everything chosen before play.</summary>
    public abstract void CreateGame();

    /// <summary>Adds a player's disease by name and type.</summary>
    public abstract void AddDisease(string name, Disease.EDiseaseType diseaseType);

    /// <summary>
    /// Picks a start country by id ("random" picks one). isRemote marks a choice that came from
    /// another player rather than from this machine.
    /// </summary>
    public abstract void ChooseCountry(string countryID, bool isRemote);

    /// <summary>Networked games join their session here; a local game has none to join.</summary>
    public virtual void ConnectGameSession()
    {
    }

    public virtual void StartGame()
    {
        if (CurrentGameState == GameState.InProgress)
        {
            return;
        }
        CurrentGameState = GameState.InProgress;
        world.StartSimulation();
        // The days are played on the HUD.
        if (CUIManager.instance != null)
        {
            CUIManager.instance.OpenHUDScreen();
        }
        dayTimer = 0f;
        RecordStart();
        RecordHistory();
    }

    /// <summary>What a game keeps of its start before the first day's figures are recorded.</summary>
    protected virtual void RecordStart()
    {
    }

    /// <summary>
    /// Adds delta to the day timer and runs runDay for each whole day due, at most
    /// MAX_DAYS_PER_FRAME a frame and only while the game is in progress; at most one day is carried over.
    /// </summary>
    protected void RunDueDays(float delta, Action runDay)
    {
        dayTimer += delta;
        for (int days = 0; dayTimer >= SECONDS_PER_DAY && days < MAX_DAYS_PER_FRAME; days++)
        {
            dayTimer -= SECONDS_PER_DAY;
            runDay();
            if (CurrentGameState != GameState.InProgress)
            {
                return;
            }
        }
        if (dayTimer > SECONDS_PER_DAY)
        {
            dayTimer = SECONDS_PER_DAY;
        }
    }

    /// <summary>Plays the recorded game again from the start; only recorded games have one.</summary>
    public virtual void ReplayGame()
    {
        if (!HasReplayData)
        {
            Debug.Log("No replay recorded for this game");
        }
    }

    public virtual Disease GetMyDisease()
    {
        if (CGameManager.localPlayerInfo != null && CGameManager.localPlayerInfo.disease != null)
        {
            return CGameManager.localPlayerInfo.disease;
        }
        return world != null && world.diseases.Count > 0 ? world.diseases[0] : null;
    }

    /// <summary>The opponent's or partner's disease; null when playing alone.</summary>
    public virtual Disease GetTheirDisease()
    {
        Disease mine = GetMyDisease();
        if (world == null)
        {
            return null;
        }
        return world.diseases.Find(d => d != mine);
    }

    /// <summary>Whether the local player sees the infection dots of every disease in a country.</summary>
    public virtual bool CanSeeDots(Country country)
    {
        return true;
    }

    public DiseaseColourSet GetColourSet(Disease disease)
    {
        return GetColourSet(disease != null ? disease.id : 0);
    }

    public DiseaseColourSet GetColourSet(int playerID)
    {
        return colourSets[Mathf.Clamp(playerID, 0, colourSets.Count - 1)];
    }

    public List<GameStats> GetHistory(Disease disease)
    {
        List<GameStats> history;
        if (disease == null || !gameHistory.TryGetValue(disease, out history))
        {
            return new List<GameStats>();
        }
        return history;
    }

    public List<LocalGameStats> GetLocalHistory(LocalDisease localDisease)
    {
        List<LocalGameStats> history;
        if (localDisease == null || !localHistory.TryGetValue(localDisease, out history))
        {
            return new List<LocalGameStats>();
        }
        return history;
    }

    /// <summary>The end of a day's step: vehicles sent off, history, achievements awarded.</summary>
    protected void FinishDay()
    {
        ForceSpawnVehicles();
        RecordHistory();
        foreach (EAchievement achievement in world.achievements)
        {
            CGameManager.AwardAchievement(achievement);
        }
        world.ClearAchievements();
    }

    /// <summary>
    /// Adds today's figures of every disease (NewGameStats), and of every country for the diseases
    /// that GraphsCountries names.
    /// </summary>
    protected void RecordHistory()
    {
        for (int i = 0; i < world.diseases.Count; i++)
        {
            Disease disease = world.diseases[i];
            Disease other = world.diseases.Count > 1 ? world.diseases[(i + 1) % world.diseases.Count] : null;
            if (!gameHistory.ContainsKey(disease))
            {
                gameHistory[disease] = new List<GameStats>();
            }
            gameHistory[disease].Add(NewGameStats(disease, other));
            if (!GraphsCountries(disease))
            {
                continue;
            }
            foreach (Country country in world.countries)
            {
                LocalDisease localDisease = disease.GetLocalDisease(country);
                if (localDisease == null)
                {
                    continue;
                }
                if (!localHistory.ContainsKey(localDisease))
                {
                    localHistory[localDisease] = new List<LocalGameStats>();
                }
                localHistory[localDisease].Add(new LocalGameStats(localDisease));
            }
        }
    }

    protected virtual GameStats NewGameStats(Disease disease, Disease other)
    {
        return new GameStats(disease, other);
    }

    /// <summary>Only the cure screens graph single countries.</summary>
    protected virtual bool GraphsCountries(Disease disease)
    {
        return disease.isCure;
    }

    /// <summary>
    /// A finished game counts as won or not, and its length in game calendar seconds is kept when
    /// it is the quickest win or loss so far.
    /// </summary>
    protected void RecordResult(bool won, ref long gamesWon, ref int quickestWin, ref int quickestLoss)
    {
        int seconds = world.DiseaseTurn * 86400;
        if (won)
        {
            gamesWon++;
            if (quickestWin <= 0 || seconds < quickestWin)
            {
                quickestWin = seconds;
            }
        }
        else if (quickestLoss <= 0 || seconds < quickestLoss)
        {
            quickestLoss = seconds;
        }
    }

    public ActiveAbility GetActiveAbility(EAbilityType abilityType)
    {
        ActiveAbility ability;
        Abilities.TryGetValue(abilityType, out ability);
        return ability;
    }

    /// <summary>
    /// Fresh simulator for the disease X sliders. loadConditionBasedVariables fills it from the
    /// selected type's data file; otherwise it keeps its default values. The simulator holds no
    /// countries, so setupStartingCountries changes nothing for it.
    /// </summary>
    public virtual void LoadDiseaseSimulator(bool loadConditionBasedVariables, bool setupStartingCountries)
    {
        Disease.EDiseaseType type = diseaseSimulator != null ? diseaseSimulator.diseaseType : Disease.EDiseaseType.BACTERIA;
        diseaseSimulator = new DiseaseSimulator();
        diseaseSimulator.SetSimulatorDiseaseType(type);
        if (loadConditionBasedVariables)
        {
            diseaseSimulator.SetSimulatorValuesFromDisease();
        }
    }

    #region Vehicles
    /// <summary>A vehicle on its way: game seconds left, and for drones the attack time left.</summary>
    protected class Journey
    {
        public Vehicle vehicle;
        public float timeLeft;
        public bool circling;
    }

    protected readonly List<Journey> journeys = new List<Journey>();

    /// <summary>
    /// A vehicle reached its target; targetPosition, when known, replaces the planned landing point.
    /// </summary>
    public virtual void VehicleArrived(Vehicle vehicle, Vector3? targetPosition)
    {
        if (targetPosition.HasValue)
        {
            vehicle.destinationPosition = targetPosition;
        }
        world.VehicleArrived(vehicle);
    }

    public virtual void VehicleDisappeared(Vehicle vehicle)
    {
        if (!IsReplayActive)
        {
            ReplayData.AddEvent(ReplayData.ReplayEventType.VEHICLE_DISAPPEAR, world.DiseaseTurn, world.eventTurn, vehicle.actingDisease, vehicle.id);
        }
        world.VehicleDisappeared(vehicle);
    }

    public virtual void DroneDestroyed(Vehicle vehicle)
    {
        world.DroneDestroyed(vehicle);
    }

    /// <summary>
    /// A horde crossed a border (country null: it is over water). Apes carried along move
    /// between the countries' populations.
    /// </summary>
    public virtual void HordeCountryChange(HordeObject horde, Country country)
    {
        Vehicle vehicle = horde.mpVehicle;
        if (vehicle.apes != null)
        {
            if (!IsReplayActive)
            {
                ReplayData.AddEvent(ReplayData.ReplayEventType.APE_HORDE_CHANGE_COUNTRY, world.DiseaseTurn, world.eventTurn, vehicle.actingDisease, vehicle.id + ":" + (country != null ? country.id : ""));
            }
            world.ChangeApeHordeCountry(vehicle, vehicle.currentCountry, country);
        }
    }

    /// <summary>Nuclear strikes are a networked-game ability; a local game launches none.</summary>
    public virtual void CreateNukeStrike(string countryID, Vector3 position, IPlayerInfo sender)
    {
    }

    /// <summary>
    /// Sends the vehicles waiting in the world on their way now rather than at the next day: takes
    /// the vehicles the world launched and sets them travelling.
    /// </summary>
    public void ForceSpawnVehicles()
    {
        if (world == null)
        {
            return;
        }
        foreach (Vehicle vehicle in world.GetVehicles())
        {
            Journey journey = new Journey();
            journey.vehicle = vehicle;
            journey.timeLeft = TravelTime(vehicle);
            journeys.Add(journey);
        }
        world.ClearVehicles();
    }

    /// <summary>
    /// Game seconds a trip takes: hordes walk for a few days, everything else travels one to four
    /// and a half days, set by the vehicle's own delay.
    /// </summary>
    protected virtual float TravelTime(Vehicle vehicle)
    {
        float days = 1f + vehicle.delay;
        if (vehicle.type == Vehicle.EVehicleType.ZombieHorde)
        {
            days = (2f + vehicle.delay) / Mathf.Max(0.25f, vehicle.hordeSpeed);
        }
        return days * SECONDS_PER_DAY;
    }

    /// <summary>False on a machine that lands vehicles only when another machine says they landed.</summary>
    protected virtual bool LandsVehiclesOnTime
    {
        get { return true; }
    }

    /// <summary>Where LandsVehiclesOnTime is false: whether the vehicle's landing was announced (taken once).</summary>
    protected virtual bool TakeAnnouncedArrival(Vehicle vehicle)
    {
        return false;
    }

    /// <summary>
    /// Vehicles land when their time is up; a drone first circles its target for its attack time.
    /// In a replay, arrivals that were recorded wait for their recorded day.
    /// </summary>
    protected void UpdateJourneys(float delta)
    {
        if (delta <= 0f)
        {
            return;
        }
        for (int i = 0; i < journeys.Count; i++)
        {
            Journey journey = journeys[i];
            journey.timeLeft -= delta;
            Vehicle vehicle = journey.vehicle;
            if (!LandsVehiclesOnTime)
            {
                if (TakeAnnouncedArrival(vehicle))
                {
                    journeys.RemoveAt(i--);
                    Arrive(vehicle);
                }
                continue;
            }
            if (journey.circling && !IsReplayActive && vehicle.destination.GetLocalDisease(vehicle.actingDisease).consumeFlag > 0)
            {
                journeys.RemoveAt(i--);
                DroneDestroyed(vehicle);
                continue;
            }
            if (journey.timeLeft > 0f || (IsReplayActive && ArrivalIsRecorded(vehicle)))
            {
                continue;
            }
            if (vehicle.subType == Vehicle.EVehicleSubType.TargetingDrone_Linear && !journey.circling)
            {
                journey.circling = true;
                journey.timeLeft = vehicle.droneAttackTimer;
                world.DroneStartCircling(vehicle);
                continue;
            }
            journeys.RemoveAt(i--);
            Arrive(vehicle);
            if (CurrentGameState == GameState.EndGame)
            {
                return;
            }
        }
    }

    /// <summary>World.VehicleArrived records every arrival but those of mini forts and the start meteor.</summary>
    static bool ArrivalIsRecorded(Vehicle vehicle)
    {
        return vehicle.subType != Vehicle.EVehicleSubType.MiniFort && vehicle.subType != Vehicle.EVehicleSubType.Xeno_Start_Meteor;
    }

    /// <summary>Hordes walk into their destination before arriving; then the world takes over.</summary>
    protected void Arrive(Vehicle vehicle)
    {
        if (vehicle.type == Vehicle.EVehicleType.ZombieHorde && vehicle.destination != null && vehicle.currentCountry != vehicle.destination)
        {
            if (vehicle.apes != null)
            {
                world.ChangeApeHordeCountry(vehicle, vehicle.currentCountry, vehicle.destination);
            }
            if (vehicle.currentCountry != null)
            {
                vehicle.lastHordeCountry = vehicle.currentCountry;
            }
            vehicle.currentCountry = vehicle.destination;
        }
        VehicleArrived(vehicle, vehicle.destinationPosition);
    }
    #endregion

    #region Chat
    public void AddChatMessage(IPlayerInfo player, string message)
    {
        ChatEntry entry = new ChatEntry();
        entry.id = chatHistory.Count;
        entry.player = player;
        entry.message = message;
        entry.createdAt = Time.realtimeSinceStartup;
        chatHistory.Add(entry);
        if (onChatAdded != null)
        {
            onChatAdded(entry);
        }
    }

    /// <summary>A muted chat still records messages but the overlay stays closed.</summary>
    public virtual void SetChatMute(bool muted)
    {
        isChatMuted = muted;
    }

    /// <summary>Sends a chat line to the other players; a local game has nobody to send to.</summary>
    public virtual void SendChat(string message)
    {
    }
    #endregion

    /// <summary>The extra popups option; recorded so a replay shows the same popups.</summary>
    public virtual void UpdateExtraPopups(bool showExtraPopups)
    {
        if (ReplayData.showExtraPopups == showExtraPopups)
        {
            return;
        }
        ReplayData.showExtraPopups = showExtraPopups;
        if (world != null && !IsReplayActive)
        {
            ReplayData.AddEvent(showExtraPopups ? ReplayData.ReplayEventType.EXTRA_POPUPS_ENABLED : ReplayData.ReplayEventType.EXTRA_POPUPS_DISABLED, world.DiseaseTurn, world.eventTurn, null, 0);
        }
    }
}
