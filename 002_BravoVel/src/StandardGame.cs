using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>
/// The single player game. CreateGame builds the world; the setup screens then choose the
/// difficulty, cheats, disease and genes, and the start country starts the days. Each day runs
/// the world's simulation and events, records history, and checks for the end of the game.
/// Vehicles travel here in game time and are handed back to the world on arrival. The setup seed,
/// each day's seeds and the player's actions go into ReplayData, from which ReplayGame rebuilds
/// a saved game.
/// </summary>
public class StandardGame : IGame
{
    /// <summary>The disease type the game was created for; the setup screen starts on it.</summary>
    public Disease.EDiseaseType DiseaseType { get; set; } = Disease.EDiseaseType.BACTERIA;

    Gene[] genes = new Gene[0];
    Disease.ECheatType[] cheats = new Disease.ECheatType[0];
    bool genesApplied;

    #region Setup
    public override void CreateGame()
    {
        Scenario scenario = CurrentLoadedScenario;
        world = World.Initialise(new SPWorld(), scenario,
            CGameManager.LoadGameText("World/countries.txt"),
            CGameManager.LoadGameText("World/routes.txt"),
            CGameManager.LoadGameText("World/countryorder.txt", true),
            CGameManager.LoadGameText("World/petridish.txt", true));
        world.isSpeedRun = CGameManager.gameType == IGame.GameType.SpeedRun;
        world.startDate = DateTime.Today.Ticks;
        world.LoadDynamicNews(CGameManager.LoadGameText("News/dynamicnews.txt"));
        Abilities = ImportAbilities(scenario != null && !string.IsNullOrEmpty(scenario.aaData) ? scenario.aaData : CGameManager.LoadGameText("Disease/aa.txt"));
        if (CGameManager.IsCureGame)
        {
            LoadDiseaseSimulator(true, false);
        }
        CurrentGameState = GameState.Setup;
    }

    /// <summary>
    /// Active abilities data: one entry per ability, headed by its type name ("zombie_horde:")
    /// with the ActiveAbility values indented under it ("aa_cost:3"). The entries may sit in one
    /// section of their own.
    /// </summary>
    static Dictionary<EAbilityType, ActiveAbility> ImportAbilities(string text)
    {
        Dictionary<EAbilityType, ActiveAbility> abilities = new Dictionary<EAbilityType, ActiveAbility>();
        List<DataImporter.Node> entries = DataImporter.Parse(text);
        EAbilityType type;
        if (entries.Count == 1 && !Enum.TryParse(entries[0].key, true, out type))
        {
            entries = entries[0].children;
        }
        foreach (DataImporter.Node entry in entries)
        {
            if (!Enum.TryParse(entry.key, true, out type))
            {
                Debug.LogWarning("Unknown active ability: " + entry.key);
                continue;
            }
            ActiveAbility ability = new ActiveAbility();
            foreach (DataImporter.Node value in entry.children)
            {
                DataImporter.SetMember(ability, value.key, value.value);
            }
            abilities[type] = ability;
        }
        return abilities;
    }

    /// <summary>An outbreak mission: the map mods and loadout of a generated mission.</summary>
    public void ChooseMission(int seed, int loadout)
    {
        world.InitialiseMission(seed, loadout);
    }

    /// <summary>Cheats change how the disease starts, so they are chosen before the disease.</summary>
    public void ChooseCheats(Disease.ECheatType[] chosen)
    {
        cheats = chosen ?? new Disease.ECheatType[0];
    }

    public override void AddDisease(string name, Disease.EDiseaseType diseaseType)
    {
        ChooseDisease(name, diseaseType);
    }

    /// <summary>
    /// Creates the player's disease from its data file (or the scenario's) and loads the events,
    /// government actions and abilities that go with it. In a cure game the type chooses which
    /// pathogen the cure is fought against.
    /// </summary>
    public void ChooseDisease(string name, Disease.EDiseaseType diseaseType)
    {
        if (DiseaseType == Disease.EDiseaseType.TUTORIAL)
        {
            diseaseType = DiseaseType;
        }
        Scenario scenario = CurrentLoadedScenario;
        bool cure = CGameManager.IsCureGame;
        string scenarioID = scenario != null ? scenario.scenarioInformation.id : null;
        if (cure && scenario == null)
        {
            scenarioID = CGameManager.GetCureScenarioID(diseaseType);
        }

        // Setup draws (shuffled trees, lucky dips, the start) come from a recorded seed, so a
        // replay builds the same game.
        if (!IsReplayActive)
        {
            ReplayData.initialSeed = UnityEngine.Random.Range(int.MinValue, int.MaxValue);
        }
        UnityEngine.Random.InitState(ReplayData.initialSeed);

        Disease disease = world.CreateDisease();
        disease.name = name;
        disease.diseaseType = cure ? Disease.EDiseaseType.CURE : diseaseType;
        disease.difficulty = (int)Difficulty;
        disease.scenario = scenarioID;
        int flags = 0;
        foreach (Disease.ECheatType cheat in cheats)
        {
            if (cheat != Disease.ECheatType.NONE)
            {
                flags |= Disease.GetCheatFlag(cheat);
            }
        }
        disease.cheatFlags = flags;

        DataImporter.ImportDisease(disease, DiseaseText(scenario, disease.diseaseType, scenarioID));
        world.AddDisease(disease);
        if (CGameManager.localPlayerInfo != null)
        {
            CGameManager.localPlayerInfo.disease = disease;
        }
        if (cure && CGameManager.usingDiseaseX && diseaseSimulator != null)
        {
            ApplyDiseaseX(disease);
        }

        bool allowAchievements = scenario == null || scenario.isOfficial;
        GameEvent.EEventDiseaseType eventType;
        if (!Enum.TryParse(disease.diseaseType.ToString(), true, out eventType))
        {
            eventType = GameEvent.EEventDiseaseType.STANDARD;
        }
        world.LoadEvents(scenario != null && !string.IsNullOrEmpty(scenario.eventData) ? scenario.eventData : CGameManager.LoadGameText("Events/events.txt"), eventType, allowAchievements);

        GameEvent.EEventDiseaseType actionType;
        Enum.TryParse(disease.diseaseType.ToString(), true, out actionType);
        world.LoadGovernmentActions(GovernmentActionText(scenario, disease.diseaseType), actionType);

        genesApplied = false;
        ApplyGenes();
    }

    /// <summary>Genes chosen before the disease wait for it.</summary>
    public void ChooseGenes(Gene[] chosen)
    {
        genes = chosen ?? new Gene[0];
        genesApplied = false;
        ReplayData.SetGenes(genes);
        ApplyGenes();
    }

    void ApplyGenes()
    {
        Disease disease = GetMyDisease();
        if (disease == null || genesApplied)
        {
            return;
        }
        genesApplied = true;
        foreach (Gene gene in genes)
        {
            disease.ApplyGene(gene);
        }
        if (disease.isCure)
        {
            disease.ApplyCureGenes();
        }
    }

    /// <summary>The player's own Disease X: the simulator's sliders replace the file values.</summary>
    void ApplyDiseaseX(Disease disease)
    {
        float[][] v = diseaseSimulator.StatValues;
        disease.globalInfectiousnessMax = v[0][1];
        disease.globalLethalityMax = v[1][1];
        disease.airTransmission = v[3][1];
        disease.landTransmission = v[4][1];
        disease.seaTransmission = v[5][1];
        disease.hot = v[6][1];
        disease.humid = v[7][1];
        disease.arid = v[8][1];
        disease.cold = v[9][1];
        disease.wealthy = v[10][1];
        disease.poverty = v[11][1];
        disease.urban = v[12][1];
        disease.rural = v[13][1];
    }

    /// <summary>
    /// A scenario's own disease data wins; cure variants keep theirs in their scenario folder;
    /// every other type has a file named after it.
    /// </summary>
    static string DiseaseText(Scenario scenario, Disease.EDiseaseType type, string scenarioID)
    {
        if (scenario != null && !string.IsNullOrEmpty(scenario.diseaseData))
        {
            return scenario.diseaseData;
        }
        if (type == Disease.EDiseaseType.CURE && !string.IsNullOrEmpty(scenarioID))
        {
            return CGameManager.LoadGameText("OfficialScenarios/" + scenarioID + ".scenario/cure.txt", true)
                ?? CGameManager.LoadGameText("OfficialScenarios/" + scenarioID + ".scenario/disease.txt");
        }
        return CGameManager.LoadGameText("Disease/" + type.ToString().ToLowerInvariant() + ".txt");
    }

    static string GovernmentActionText(Scenario scenario, Disease.EDiseaseType type)
    {
        string fromScenario = null;
        string file;
        switch (type)
        {
            case Disease.EDiseaseType.NEURAX:
                file = "neurax";
                fromScenario = scenario != null ? scenario.actionsDataNeurax : null;
                break;
            case Disease.EDiseaseType.NECROA:
                file = "zombie";
                fromScenario = scenario != null ? scenario.actionsDataZombie : null;
                break;
            case Disease.EDiseaseType.SIMIAN_FLU:
                file = "simian_flu";
                fromScenario = scenario != null ? scenario.actionsDataSimian : null;
                break;
            case Disease.EDiseaseType.VAMPIRE:
                file = "vampire";
                fromScenario = scenario != null ? scenario.actionsDataVampire : null;
                break;
            case Disease.EDiseaseType.FAKE_NEWS:
                file = "fake_news";
                fromScenario = scenario != null ? scenario.actionsDataFakeNews : null;
                break;
            case Disease.EDiseaseType.CURE:
                file = "cure";
                fromScenario = scenario != null ? scenario.actionsDataCure : null;
                break;
            default:
                file = "standard";
                fromScenario = scenario != null ? scenario.actionsData : null;
                break;
        }
        return !string.IsNullOrEmpty(fromScenario) ? fromScenario : CGameManager.LoadGameText("GovActions/govactions_" + file + ".txt");
    }

    /// <summary>
    /// A new game of this one's setup (game type, scenario, difficulty, cheats, genes, disease type
    /// and name) in its place, on new seeds, waiting for the start country.
    /// </summary>
    public void Retry()
    {
        Disease disease = GetMyDisease();
        // A cure game's disease is the cure; its setup chose the pathogen its scenario fights.
        Disease.EDiseaseType type = disease.isCure ? CGameManager.GetCureDiseaseType(CGameManager.GetCureScenarioType(disease.scenario)) : disease.diseaseType;
        CGameManager.InitialiseGame(CGameManager.gameType);
        StandardGame fresh = (StandardGame)CGameManager.game;
        fresh.CurrentLoadedScenario = CurrentLoadedScenario;
        fresh.DiseaseType = DiseaseType;
        fresh.CreateGame();
        fresh.Difficulty = Difficulty;
        fresh.ChooseCheats(cheats);
        fresh.ChooseGenes(genes);
        fresh.AddDisease(disease.name, type);
    }

    /// <summary>
    /// The first choice sets where the disease starts; with the double strain cheat a second
    /// choice adds the second start. The days start once every start is placed, except for a
    /// xenolith, whose meteor starts them when it lands. A local game has no remote choices.
    /// </summary>
    public override void ChooseCountry(string countryID, bool isRemote)
    {
        Disease disease = GetMyDisease();
        if (disease == null || CurrentGameState != GameState.Setup)
        {
            return;
        }
        Country country = countryID == "random"
            ? world.countries[UnityEngine.Random.Range(0, world.countries.Count)]
            : world.countries.Find(c => c.id == countryID) ?? world.countries.Find(c => string.Equals(c.id, countryID, StringComparison.OrdinalIgnoreCase));
        if (country == null)
        {
            Debug.LogError("No country called " + countryID);
            return;
        }

        bool doubleStrain = disease.HasCheat(Disease.ECheatType.DOUBLE_STRAIN);
        if (disease.nexus == null)
        {
            UnityEngine.Random.InitState(unchecked(ReplayData.initialSeed * 31 + 7));
            world.SetNexus(disease, country);
        }
        else if (doubleStrain && disease.secondNexus == null && country != disease.nexus)
        {
            UnityEngine.Random.InitState(unchecked(ReplayData.initialSeed * 31 + 11));
            world.SetSecondNexus(disease, country);
        }
        else
        {
            return;
        }

        if (doubleStrain && disease.secondNexus == null)
        {
            return;
        }
        if (disease.diseaseType != Disease.EDiseaseType.XENOLITH_TYPE)
        {
            StartGame();
        }
    }

    protected override void RecordStart()
    {
        if (!IsReplayActive)
        {
            // From here on the seeds of every day and the player's actions are recorded.
            ReplayData.startDate = world.startDate;
            ReplayData.cheatFlags = GetMyDisease().cheatFlags;
            foreach (Disease disease in world.diseases)
            {
                ReplayData.AddDisease(disease);
            }
            ReplayData.initialBonusIcon = BonusIcon.GetCounter();
        }
        else
        {
            // The start country's bubbles took bubble ids in the live game; recorded bubbles are found by id.
            BonusIcon.ResetCounter(ReplayData.initialBonusIcon);
        }
    }
    #endregion

    #region Days
    void Update()
    {
        if (world == null || World.instance != world || CurrentGameState == GameState.EndGame)
        {
            return;
        }
        float delta = DeltaGameTime;
        UpdateJourneys(delta);
        if (CurrentGameState != GameState.InProgress)
        {
            return;
        }
        RunDueDays(delta, AdvanceDay);
    }

    /// <summary>
    /// One day: simulation step, events, vehicles sent off, history, achievements. Each step runs
    /// from a fresh seed that is recorded, so a replay can run the same day again.
    /// </summary>
    public void AdvanceDay()
    {
        int seed = UnityEngine.Random.Range(int.MinValue, int.MaxValue);
        UnityEngine.Random.InitState(seed);
        ReplayData.GameTurn(seed);
        world.GameUpdate();
        seed = UnityEngine.Random.Range(int.MinValue, int.MaxValue);
        UnityEngine.Random.InitState(seed);
        ReplayData.EventTurn(seed);
        world.EventUpdate();
        FinishDay();

        if (world.gameEnded && world.turnsUntilGameEnd <= 0)
        {
            EndGame();
        }
    }

    /// <summary>
    /// The game is over: stats and unlocks are recorded and the result screen shown.
    /// </summary>
    void EndGame()
    {
        CurrentGameState = GameState.EndGame;
        Disease disease = GetMyDisease();
        bool won = world.gameWon && world.winner == disease;
        world.gameEndResult = won ? EndGameResult.Won : EndGameResult.Lost;
        if (disease == null)
        {
            return;
        }
        RecordPlayerStats(disease, won);

        CResultScreen resultScreen = CUIManager.instance != null ? CUIManager.instance.GetScreen("ResultScreen") as CResultScreen : null;
        if (resultScreen == null)
        {
            resultScreen = FindObjectOfType<CResultScreen>();
        }
        if (resultScreen != null)
        {
            resultScreen.SetEnding(disease, won ? 0 : 1);
            CUIManager.instance.SetActiveScreen(resultScreen);
        }
    }

    /// <summary>
    /// A win records the best difficulty beaten (per disease, cure variant and cheat) and, on
    /// normal or harder, unlocks the next disease; every game adds to the lifetime totals and the
    /// quickest times. Tutorials count for nothing.
    /// </summary>
    void RecordPlayerStats(Disease disease, bool won)
    {
        IPlayerInfo player = CGameManager.localPlayerInfo;
        if (player == null || CGameManager.IsTutorialGame)
        {
            return;
        }
        if (won)
        {
            if (disease.isCure)
            {
                player.SetCureCompletion(CGameManager.GetCureScenarioType(disease.scenario), disease.difficulty);
            }
            else if (CurrentLoadedScenario != null)
            {
                // Stars: how many of the scenario's score bands the final score reaches.
                ScenarioInformation info = CurrentLoadedScenario.scenarioInformation;
                long score = disease.GetScore(true, true);
                int stars = 0;
                foreach (int band in CGameManager.GetScenarioRatingBands(info.id))
                {
                    if (score >= band)
                    {
                        stars++;
                    }
                }
                player.SetScenarioComplete(info, disease.difficulty, stars);
            }
            else
            {
                player.SetDiseaseCompletion(disease.diseaseType, disease.difficulty);
                int index = Array.IndexOf(CGameManager.DiseaseUnlockOrder, disease.diseaseType);
                if (disease.difficulty >= 1 && index >= 0 && index + 1 < CGameManager.DiseaseUnlockOrder.Length)
                {
                    player.UnlockDisease(CGameManager.DiseaseUnlockOrder[index + 1]);
                }
            }
            foreach (Disease.ECheatType cheat in cheats)
            {
                if (cheat != Disease.ECheatType.NONE)
                {
                    player.SetCheatCompletion(cheat, disease.difficulty);
                }
            }
            UnlockNextGeneAndCheat(player, disease.isCure);
            // A speed run's score is its days, on its disease's board; the fewest days are kept.
            string board = IScores.LeaderboardName(IGame.GameType.SpeedRun, disease.diseaseType.ToString());
            int best = player.GetIntStat(board);
            if (disease.isSpeedRun && (best <= 0 || disease.turnNumber < best))
            {
                player.SetIntStat(board, disease.turnNumber);
            }
        }

        PlayerStats stats = player.playerStats;
        stats.SP_Lifetime_Infected += disease.totalInfected + disease.totalKilled;
        stats.SP_Lifetime_Killed += disease.totalKilled;
        stats.SP_Lifetime_Zombies += disease.totalZombie;
        stats.SP_Lifetime_Apes += (long)disease.apeTotalInfected;
        stats.SP_Lifetime_DNA_Spent += disease.evoPointsSpent;
        if (disease.isCure && won)
        {
            stats.SP_Lifetime_Cured += disease.totalHealthy;
        }
        RecordResult(won, ref stats.SP_Lifetime_Games_Won, ref stats.SP_Quickest_Win, ref stats.SP_Quickest_Loss);
        FieldInfo played = typeof(PlayerStats).GetField("SP_DISEASE_" + disease.diseaseType);
        if (played != null && played.FieldType == typeof(int))
        {
            played.SetValue(stats, (int)played.GetValue(stats) + 1);
        }
        player.StorePlayerStats();
    }

    /// <summary>
    /// A win unlocks the next gene still locked, in the genes data's order, and the next cheat
    /// still locked, in their list's order, of its kind of game: the cure game's genes are of the
    /// cure categories and its cheats come from Golden Handshake on. The gene screen tells of the
    /// gene when it next opens.
    /// </summary>
    static void UnlockNextGeneAndCheat(IPlayerInfo player, bool cure)
    {
        List<Gene> allGenes = DataImporter.ImportGenes(CGameManager.LoadGameText("Genes/genes.txt")) ?? new List<Gene>();
        Gene gene = allGenes.Find(g => (g.GetGameType() == IGame.GameType.Cure) == cure && !player.GetGeneUnlocked(g));
        if (gene != null)
        {
            player.UnlockGene(gene);
        }
        foreach (Disease.ECheatType cheat in Enum.GetValues(typeof(Disease.ECheatType)))
        {
            if (cheat != Disease.ECheatType.NONE && (cheat >= Disease.ECheatType.GOLDEN_HANDSHAKE) == cure && !player.GetCheatUnlocked(cheat))
            {
                player.UnlockCheat(cheat);
                break;
            }
        }
    }
    #endregion

    #region Replay
    /// <summary>
    /// Plays the recorded game back to where it was left: the game is built again from its
    /// recorded setup, then every recorded day runs with its own seeds, and the player's recorded
    /// actions (evolutions, points from bubbles, abilities, vehicle arrivals) are applied where
    /// they happened. Play then carries on live from that day.
    /// </summary>
    public override void ReplayGame()
    {
        if (!HasReplayData)
        {
            base.ReplayGame();
            return;
        }
        ReplayData replay = ReplayData;
        ReplayData.DiseaseParameters player = replay.diseases[0];
        IsReplayActive = true;
        replay.Rewind();

        journeys.Clear();
        gameHistory.Clear();
        localHistory.Clear();
        dayTimer = 0f;
        CreateGame();
        world.startDate = replay.startDate;
        Difficulty = (uint)player.difficulty;
        ChooseDisease(player.name, player.type);
        Disease disease = GetMyDisease();
        if (player.shuffleMap != null && player.shuffleMap.Count > 0)
        {
            disease.shuffleMap = new Dictionary<string, int>(player.shuffleMap);
        }
        RestoreSpawnPosition(player.nexus, player.initialSpawnPosition);
        ChooseCountry(player.nexus, false);
        if (!string.IsNullOrEmpty(player.secondNexus))
        {
            RestoreSpawnPosition(player.secondNexus, player.initialSecondSpawnPosition);
            ChooseCountry(player.secondNexus, false);
        }
        // A xenolith starts when its meteor lands; in a replay it lands at once.
        ApplyReplayEvents(-1, -1);
        if (CurrentGameState == GameState.Setup)
        {
            foreach (Journey journey in journeys.ToArray())
            {
                if (journey.vehicle.subType == Vehicle.EVehicleSubType.Xeno_Start_Meteor)
                {
                    journeys.Remove(journey);
                    Arrive(journey.vehicle);
                }
            }
            StartGame();
        }

        ApplyReplayEvents(0, 0);
        for (int turn = 1; turn <= replay.gameSeeds.Count && CurrentGameState == GameState.InProgress; turn++)
        {
            UnityEngine.Random.InitState(replay.GetGameSeed(turn));
            world.GameUpdate();
            ApplyReplayEvents(turn, turn - 1);
            if (turn <= replay.eventSeeds.Count)
            {
                UnityEngine.Random.InitState(replay.GetEventSeed(turn));
                world.EventUpdate();
            }
            ApplyReplayEvents(turn, turn);
            ForceSpawnVehicles();
            // Vehicles whose arrival is not recorded land after their travel time. The last day
            // was saved part way through; its vehicles travel on from its start once play resumes.
            UpdateJourneys(turn < replay.gameSeeds.Count ? SECONDS_PER_DAY : 0f);
            RecordHistory();
            world.ClearAchievements();
            if (world.gameEnded && world.turnsUntilGameEnd <= 0)
            {
                IsReplayActive = false;
                EndGame();
                return;
            }
        }
        IsReplayActive = false;
    }

    /// <summary>Where the player started the disease in a country; a zero position was never set.</summary>
    void RestoreSpawnPosition(string countryID, Vector3 position)
    {
        Country country = world.GetCountry(countryID);
        if (country != null && position != Vector3.zero)
        {
            country.initialSpawnPosition = position;
        }
    }

    void ApplyReplayEvents(int turn, int eventTurn)
    {
        List<ReplayData.ReplayEvent> events = ReplayData.GetEvents(turn, eventTurn);
        if (events == null)
        {
            return;
        }
        foreach (ReplayData.ReplayEvent e in events)
        {
            ApplyReplayEvent(e);
        }
    }

    void ApplyReplayEvent(ReplayData.ReplayEvent e)
    {
        Disease disease = world.GetDisease(e.diseaseID);
        if (disease == null)
        {
            return;
        }
        float amount;
        switch (e.type)
        {
            case ReplayData.ReplayEventType.TECH_EVOLVED:
                disease.EvolveTech(disease.GetTechnology(e.param), false);
                break;
            case ReplayData.ReplayEventType.TECH_DEEVOLVED:
                disease.DeEvolveTech(disease.GetTechnology(e.param));
                break;
            case ReplayData.ReplayEventType.EVO_POINTS:
                disease.evoPoints += e.id;
                break;
            case ReplayData.ReplayEventType.DNA_POINTS_GAINED:
                disease.dnaPointsGained += e.id;
                break;
            case ReplayData.ReplayEventType.BONUS_ICON_PRESSED:
            case ReplayData.ReplayEventType.BONUS_ICON_FADED:
                {
                    // The bubble never reached the map; it is taken from the world's list and popped
                    // (its recorded points follow) or let fade.
                    BonusIcon icon = world.bonusIcons.Find(b => b.id == e.id);
                    if (icon != null)
                    {
                        world.bonusIcons.Remove(icon);
                        if (e.type == ReplayData.ReplayEventType.BONUS_ICON_PRESSED)
                        {
                            world.ClickBonusIcon(icon, disease);
                        }
                        else
                        {
                            world.HideBonusIcon(icon);
                        }
                    }
                }
                break;
            case ReplayData.ReplayEventType.VACCINE_RESEARCH:
                if (float.TryParse(e.param, out amount))
                {
                    disease.globalCureResearch += amount;
                }
                break;
            case ReplayData.ReplayEventType.VACCINE_KNOWLEDGE:
                if (float.TryParse(e.param, out amount))
                {
                    disease.vaccineKnowledge += amount;
                }
                break;
            case ReplayData.ReplayEventType.ZOMBIE_HORDE:
            case ReplayData.ReplayEventType.NEURAX_PLANE:
                {
                    // Recorded as source:destination:size.
                    string[] parts = e.param.Split(':');
                    long size;
                    Country from = parts.Length == 3 ? world.GetCountry(parts[0]) : null;
                    Country to = parts.Length == 3 ? world.GetCountry(parts[1]) : null;
                    if (from != null && to != null && long.TryParse(parts[2], out size))
                    {
                        EAbilityType ability = e.type == ReplayData.ReplayEventType.ZOMBIE_HORDE ? EAbilityType.zombie_horde : EAbilityType.neurax;
                        world.UseActiveAbility(ability, disease, new[] { Vector3.zero, Vector3.zero }, new[] { from, to }, size);
                    }
                }
                break;
            case ReplayData.ReplayEventType.VEHICLE_ARRIVED:
            case ReplayData.ReplayEventType.METEOR:
                {
                    Journey journey = FindJourney(e);
                    if (journey != null)
                    {
                        journeys.Remove(journey);
                        Arrive(journey.vehicle);
                    }
                }
                break;
            case ReplayData.ReplayEventType.VEHICLE_DISAPPEAR:
                {
                    Journey journey = FindJourney(e);
                    if (journey != null)
                    {
                        journeys.Remove(journey);
                        VehicleDisappeared(journey.vehicle);
                    }
                }
                break;
            case ReplayData.ReplayEventType.DRONE_CIRCLE:
                {
                    Journey journey = FindJourney(e);
                    if (journey != null && !journey.circling)
                    {
                        journey.circling = true;
                        journey.timeLeft = journey.vehicle.droneAttackTimer;
                        world.DroneStartCircling(journey.vehicle);
                    }
                }
                break;
            case ReplayData.ReplayEventType.DRONE_DESTROYED:
                {
                    Journey journey = FindJourney(e);
                    if (journey != null)
                    {
                        journeys.Remove(journey);
                        DroneDestroyed(journey.vehicle);
                    }
                }
                break;
        }
    }

    /// <summary>The travelling vehicle an event names: by id, or for a meteor by its destination.</summary>
    Journey FindJourney(ReplayData.ReplayEvent e)
    {
        if (e.type == ReplayData.ReplayEventType.METEOR)
        {
            string[] parts = e.param.Split(':');
            return journeys.Find(j => j.vehicle.subType.ToString() == parts[0] && j.vehicle.destination != null && parts.Length > 1 && j.vehicle.destination.id == parts[1]);
        }
        return journeys.Find(j => j.vehicle.id == e.id);
    }
    #endregion

    #region Vehicles
    /// <summary>The start meteor takes a day; everything else travels as in every game.</summary>
    protected override float TravelTime(Vehicle vehicle)
    {
        return vehicle.subType == Vehicle.EVehicleSubType.Xeno_Start_Meteor ? SECONDS_PER_DAY : base.TravelTime(vehicle);
    }
    #endregion
}
