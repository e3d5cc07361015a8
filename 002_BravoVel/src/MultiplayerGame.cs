using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A two-player versus game. CreateGame builds the world, AddDisease adds each player's disease in
/// slot order (the host's first; in a practice game the local player's, then the computer's) and
/// ConnectGameSession joins the session; the days start once both diseases have a start country.
/// The host runs the days and tells the other machine which day to run with which random seed, and
/// when each vehicle lands, so both simulations stay the same; DNA grants, start countries, gems,
/// nuclear strikes, chat and speed travel as RPCs on the game's network view. In a practice game,
/// or once a lost opponent has not come back, the computer plays the other disease.
/// </summary>
public class MultiplayerGame : IGame
{
    /// <summary>View id of the game's RPCs; the same on every machine.</summary>
    public const byte GAME_VIEW_ID = 200;

    /// <summary>Real seconds an opponent may be gone before the computer takes over their disease.</summary>
    const float RECONNECT_TIMEOUT = 60f;

    /// <summary>A practice game against the computer: nothing goes over the network.</summary>
    public bool IsAIGame { get; set; }

    /// <summary>The opponent left for good and the game goes on against the computer.</summary>
    public bool IsSPContinue { get; private set; }

    /// <summary>Start countries are picked at random instead of by the players.</summary>
    public bool WantRandomGame { get; set; }

    public bool IsAlowedToPickNexus { get; set; } = true;

    /// <summary>Gems that can be placed, by gem type.</summary>
    public Dictionary<string, GemAbility> gemAbilities { get; private set; } = new Dictionary<string, GemAbility>();

    protected INetworkView view;
    private float disconnectedTime;
    /// <summary>The last day the host has announced (other machines only).</summary>
    private int hostTurn;
    private readonly Dictionary<int, int> daySeeds = new Dictionary<int, int>();
    private readonly HashSet<int> landedVehicles = new HashSet<int>();
    private readonly HashSet<int> hostArrivals = new HashSet<int>();
    private bool hostArrival;
    private bool eventsLoaded;

    protected static INetwork Network
    {
        get { return CNetworkManager.network; }
    }

    /// <summary>Messages go to another machine: not in practice games nor after the opponent left.</summary>
    protected bool IsOnline
    {
        get { return !IsAIGame && !IsSPContinue && Network != null && !Network.IsOfflineGame; }
    }

    /// <summary>This machine decides the days: the host, or any game without a live opponent.</summary>
    protected bool RunsDays
    {
        get { return !IsOnline || Network.IsServer; }
    }

    #region Setup
    /// <summary>A rematch of a practice game (the network is still offline) is a practice game too.</summary>
    void Awake()
    {
        IsAIGame = Network != null && Network.IsOfflineGame;
    }

    public override void CreateGame()
    {
        world = World.Initialise(CreateWorld(), null,
            CGameManager.LoadGameText("World/countries.txt"),
            CGameManager.LoadGameText("World/routes.txt"),
            CGameManager.LoadGameText("World/countryorder.txt", true),
            CGameManager.LoadGameText("World/petridish.txt", true));
        world.startDate = DateTime.Today.Ticks;
        world.LoadDynamicNews(CGameManager.LoadGameText("News/dynamicnews.txt"));
        Abilities = DataImporter.ImportActiveAbilities(CGameManager.LoadGameText("Disease/aa.txt"));
        LoadGems(CGameManager.LoadGameText("Disease/gems.txt", true));
        eventsLoaded = false;
        CurrentGameState = GameState.Setup;
    }

    protected virtual World CreateWorld()
    {
        return new MPWorld();
    }

    /// <summary>Gem data: one entry per gem type ("gem_id:") with its values indented under it.</summary>
    private void LoadGems(string text)
    {
        gemAbilities = new Dictionary<string, GemAbility>();
        if (string.IsNullOrEmpty(text))
        {
            return;
        }
        foreach (DataImporter.Node entry in DataImporter.Parse(text))
        {
            GemAbility gem = new GemAbility();
            gem.id = entry.key;
            foreach (DataImporter.Node value in entry.children)
            {
                DataImporter.SetMember(gem, value.key, value.value);
            }
            gemAbilities[gem.id] = gem;
        }
    }

    /// <summary>
    /// Adds the next player's disease from its data file and gives it to the player of that slot.
    /// The first disease also brings the events and government actions.
    /// </summary>
    public override void AddDisease(string name, Disease.EDiseaseType diseaseType)
    {
        Disease disease = world.CreateDisease();
        disease.name = name;
        disease.diseaseType = diseaseType;
        disease.difficulty = (int)Difficulty;
        DataImporter.ImportDisease(disease, CGameManager.LoadGameText("Disease/" + diseaseType.ToString().ToLowerInvariant() + ".txt"));
        world.AddDisease(disease);
        OnDiseaseAdded(disease, PlayerInSlot(disease.id));

        if (!eventsLoaded)
        {
            eventsLoaded = true;
            world.LoadEvents(CGameManager.LoadGameText("Events/events.txt"), GameEvent.EEventDiseaseType.STANDARD, false);
            GameEvent.EEventDiseaseType actionType;
            Enum.TryParse(diseaseType.ToString(), true, out actionType);
            world.LoadGovernmentActions(CGameManager.LoadGameText("GovActions/govactions_standard.txt"), actionType);
        }
    }

    protected virtual void OnDiseaseAdded(Disease disease, IPlayerInfo player)
    {
        if (player != null)
        {
            player.disease = disease;
        }
    }

    /// <summary>Genes the player chose in the lobby, applied to their disease.</summary>
    public void ChooseGenes(Disease disease, Gene[] genes)
    {
        foreach (Gene gene in genes)
        {
            disease.ApplyGene(gene);
        }
    }

    /// <summary>
    /// The players in slot order: the host first, then by player id; in a game without a live
    /// opponent only the local player, in slot 0.
    /// </summary>
    protected List<IPlayerInfo> PlayerOrder()
    {
        List<IPlayerInfo> order = new List<IPlayerInfo>();
        if (Network == null)
        {
            return order;
        }
        if (!IsOnline)
        {
            order.Add(Network.LocalPlayerInfo);
            return order;
        }
        string host = Network.IsServer ? Network.LocalPlayerInfo.PlayerID : HostPlayerID();
        order.AddRange(Network.PlayerInfos);
        order.Sort((a, b) =>
        {
            int hostFirst = (a.PlayerID == host ? 0 : 1).CompareTo(b.PlayerID == host ? 0 : 1);
            return hostFirst != 0 ? hostFirst : string.CompareOrdinal(a.PlayerID, b.PlayerID);
        });
        return order;
    }

    protected IPlayerInfo PlayerInSlot(int slot)
    {
        List<IPlayerInfo> order = PlayerOrder();
        return slot >= 0 && slot < order.Count ? order[slot] : null;
    }

    private static string HostPlayerID()
    {
        CNetworkSteam steam = Network as CNetworkSteam;
        return steam != null && steam.LobbyHandler != null ? steam.LobbyHandler.Parameters.hostPlayerID : string.Empty;
    }

    /// <summary>Opens the game's message channel; a practice game runs offline.</summary>
    public override void ConnectGameSession()
    {
        INetwork network = Network;
        if (network == null)
        {
            return;
        }
        network.SetIsOfflineGame(IsAIGame);
        view = GetComponent<INetworkView>() ?? gameObject.AddComponent<INetworkView>();
        view.viewID = GAME_VIEW_ID;
        if (network.FindNetworkView(GAME_VIEW_ID) != view)
        {
            network.RegisterNetworkView(view);
        }
        network.ConnectGameSession();
    }

    private void OnDestroy()
    {
        if (view != null && Network != null && Network.FindNetworkView(GAME_VIEW_ID) == view)
        {
            Network.UnregisterNetworkView(view);
        }
    }

    /// <summary>
    /// "notRandom" only tells the other player this one picks by hand; "random" picks a country no
    /// disease starts in. isRemote marks the other player's pick, which sets their disease's start.
    /// The computer picks right after the local player.
    /// </summary>
    public override void ChooseCountry(string countryID, bool isRemote)
    {
        if (countryID == "notRandom")
        {
            if (!isRemote)
            {
                Send("ReceiveCountry", countryID);
            }
            return;
        }
        Disease disease = isRemote ? GetTheirDisease() : GetMyDisease();
        if (disease == null || disease.nexus != null || CurrentGameState != GameState.Setup)
        {
            return;
        }
        Country country = countryID == "random" ? RandomFreeCountry()
            : world.GetCountry(countryID) ?? world.countries.Find(c => string.Equals(c.id, countryID, StringComparison.OrdinalIgnoreCase));
        if (country == null)
        {
            Debug.LogError("No country called " + countryID);
            return;
        }
        world.SetNexus(disease, country);
        if (!isRemote)
        {
            Send("ReceiveCountry", country.id);
            if (!IsOnline)
            {
                ChooseComputerCountries();
            }
        }
        TryStart();
    }

    /// <summary>The other player's start country.</summary>
    protected void ReceiveCountry(string countryID)
    {
        if (countryID != "notRandom")
        {
            ChooseCountry(countryID, true);
        }
    }

    private Country RandomFreeCountry()
    {
        List<Country> free = world.countries.FindAll(c => !world.diseases.Exists(d => d.nexus == c));
        return free.Count > 0 ? free[UnityEngine.Random.Range(0, free.Count)] : null;
    }

    private void ChooseComputerCountries()
    {
        Disease mine = GetMyDisease();
        foreach (Disease disease in world.diseases)
        {
            if (disease != mine && disease.nexus == null)
            {
                Country country = RandomFreeCountry();
                if (country != null)
                {
                    world.SetNexus(disease, country);
                }
            }
        }
    }

    /// <summary>The days start once every disease has its start country.</summary>
    private void TryStart()
    {
        if (CurrentGameState == GameState.Setup && world.diseases.Count > 1 && world.diseases.TrueForAll(d => d.nexus != null))
        {
            StartGame();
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
        CheckConnection();
        if (CurrentGameState == GameState.Setup)
        {
            TryStart();
            return;
        }
        float delta = DeltaGameTime;
        UpdateJourneys(delta);
        if (CurrentGameState != GameState.InProgress)
        {
            return;
        }
        if (RunsDays)
        {
            RunDueDays(delta, () =>
            {
                int seed = UnityEngine.Random.Range(int.MinValue, int.MaxValue);
                Send("ReceiveDay", world.DiseaseTurn + 1, seed);
                RunDay(seed);
            });
        }
        else
        {
            for (int days = 0; world.DiseaseTurn < hostTurn && days < MAX_DAYS_PER_FRAME; days++)
            {
                int seed;
                daySeeds.TryGetValue(world.DiseaseTurn + 1, out seed);
                daySeeds.Remove(world.DiseaseTurn + 1);
                RunDay(seed);
                if (CurrentGameState != GameState.InProgress)
                {
                    return;
                }
            }
        }
    }

    /// <summary>The host announced a day: the other machine runs it with the same seed.</summary>
    protected void ReceiveDay(int turn, int seed)
    {
        daySeeds[turn] = seed;
        hostTurn = Mathf.Max(hostTurn, turn);
    }

    private void RunDay(int seed)
    {
        UnityEngine.Random.InitState(seed);
        AdvanceDay();
    }

    /// <summary>One day: simulation step, events, vehicles sent off, history, achievements.</summary>
    public void AdvanceDay()
    {
        world.GameUpdate();
        world.EventUpdate();
        FinishDay();
        if (!IsOnline)
        {
            ComputerTurn();
        }
        if (world.gameEnded && world.turnsUntilGameEnd <= 0)
        {
            EndGame();
        }
    }

    /// <summary>The computer evolves one technology it can afford, picked at random, each day.</summary>
    private void ComputerTurn()
    {
        Disease mine = GetMyDisease();
        foreach (Disease disease in world.diseases)
        {
            if (disease == mine)
            {
                continue;
            }
            Disease d = disease;
            List<Technology> options = d.technologies.FindAll(t => !d.IsTechEvolved(t) && !t.padlocked && d.CanEvolve(t) && d.GetEvolveCost(t) <= d.evoPoints);
            if (options.Count > 0)
            {
                d.EvolveTech(options[UnityEngine.Random.Range(0, options.Count)], false);
            }
        }
    }

    /// <summary>Both players' figures each day; versus graphs read MPGameStats.</summary>
    protected override GameStats NewGameStats(Disease disease, Disease other)
    {
        return new MPGameStats(disease, other);
    }

    /// <summary>Every country's figures are kept for every disease.</summary>
    protected override bool GraphsCountries(Disease disease)
    {
        return true;
    }

    /// <summary>
    /// An opponent who drops out is waited for; after RECONNECT_TIMEOUT the computer takes over
    /// their disease and this machine runs the days.
    /// </summary>
    private void CheckConnection()
    {
        if (!IsOnline)
        {
            return;
        }
        if (Network.NetworkState == CNetworkManager.ENetworkState.WaitingForReconnect)
        {
            disconnectedTime += Time.unscaledDeltaTime;
            if (disconnectedTime > RECONNECT_TIMEOUT)
            {
                IsSPContinue = true;
                Network.SetIsOfflineGame(true);
            }
        }
        else
        {
            disconnectedTime = 0f;
        }
    }
    #endregion

    #region End of game
    protected virtual bool IsWin(Disease mine)
    {
        return world.gameWon && world.winner == mine;
    }

    /// <summary>
    /// Records the result and shows it on the result screen, whose Continue opens the end screen.
    /// </summary>
    private void EndGame()
    {
        CurrentGameState = GameState.EndGame;
        Disease mine = GetMyDisease();
        bool won = mine != null && IsWin(mine);
        world.gameEndResult = won ? EndGameResult.Won : EndGameResult.Lost;
        CUIManager.Unlock unlock = new CUIManager.Unlock();
        unlock.gameType = CGameManager.gameType;
        IPlayerInfo me = Network != null ? Network.LocalPlayerInfo : null;
        if (mine != null && me != null)
        {
            RecordPlayerStats(me, mine, won, unlock);
            me.Save();
            me.RefreshPlayerStats();
        }

        MultiplayerEndScreen endScreen = CUIManager.instance != null ? CUIManager.instance.GetScreen("MP_EndScreen") as MultiplayerEndScreen : null;
        CResultScreen resultScreen = CUIManager.instance != null ? CUIManager.instance.GetScreen("ResultScreen") as CResultScreen : null;
        if (endScreen != null && resultScreen != null && mine != null)
        {
            endScreen.Unlocked = unlock;
            // Humanity gone: the winner's victory, named; else the ending of the disease wiped out.
            resultScreen.SetEnding(world.GetTotalHealthy() < 1 && world.winner != null ? world.winner : won ? world.diseases.Find(d => d != mine) : mine, won ? 0 : 1);
            CUIManager.instance.SetActiveScreen(resultScreen);
        }
    }

    /// <summary>
    /// Versus totals and quickest games (PlayerStats, stored first), then games played, the rating
    /// (online games only, Elo against the opponent's lobby rating) and, after a win, the next
    /// gene and disease.
    /// </summary>
    protected virtual void RecordPlayerStats(IPlayerInfo me, Disease mine, bool won, CUIManager.Unlock unlock)
    {
        PlayerStats stats = me.playerStats;
        RecordTotals(mine, won, ref stats.MP_VS_Lifetime_Infected, ref stats.MP_VS_Lifetime_Killed, ref stats.MP_VS_Lifetime_Cured, ref stats.MP_VS_Lifetime_DNA_Spent,
            ref stats.MP_VS_Lifetime_Bubbles_Popped, ref stats.MP_VS_Lifetime_Games_Won, ref stats.MP_VS_Quickest_Win, ref stats.MP_VS_Quickest_Loss);
        me.StorePlayerStats();
        me.IncrementStat("MP_GamesPlayed");

        if (!IsAIGame)
        {
            int rating = me.GetIntStat("MP_Rating");
            if (rating <= 0)
            {
                rating = PlayerStatsDefault.DEFAULT_MP_RATING;
            }
            float expected = 1f / (1f + Mathf.Pow(10f, (OpponentRating() - rating) / 400f));
            rating += Mathf.RoundToInt(32f * ((won ? 1f : 0f) - expected));
            me.SetIntStat("MP_Rating", rating);
            if (rating > stats.MP_HighestRating)
            {
                me.SetIntStat("MP_HighestRating", rating);
            }
        }
        if (won)
        {
            UnlockNextDisease(me, mine.diseaseType, IGame.GameType.VersusMP, unlock);
        }
    }

    /// <summary>Adds the game to one mode's lifetime totals, games won and quickest times.</summary>
    protected void RecordTotals(Disease mine, bool won, ref long infected, ref long killed, ref long cured, ref long dnaSpent,
        ref long bubbles, ref long gamesWon, ref int quickestWin, ref int quickestLoss)
    {
        infected += mine.totalInfected + mine.totalKilled;
        killed += mine.totalKilled;
        cured += (long)mine.accumulatedCures;
        dnaSpent += mine.evoPointsSpent;
        bubbles += (long)mine.bubblesPopped;
        RecordResult(won, ref gamesWon, ref quickestWin, ref quickestLoss);
    }

    /// <summary>A win unlocks the mode's next gene still locked, in the genes data's order, and the next disease of the unlock order.</summary>
    protected static void UnlockNextDisease(IPlayerInfo me, Disease.EDiseaseType played, IGame.GameType gameType, CUIManager.Unlock unlock)
    {
        bool coop = gameType == IGame.GameType.CoopMP;
        unlock.gene = (DataImporter.ImportGenes(CGameManager.LoadGameText("Genes/genes.txt")) ?? new List<Gene>()).Find(g => g.GetGameType() == IGame.GameType.Classic && !(coop ? me.GetMP_Coop_GeneUnlocked(g) : me.GetGeneUnlocked(g)));
        if (unlock.gene != null)
        {
            me.UnlockGene(unlock.gene, coop);
        }
        int index = Array.IndexOf(CGameManager.DiseaseUnlockOrder, played);
        if (index < 0 || index + 1 >= CGameManager.DiseaseUnlockOrder.Length)
        {
            return;
        }
        Disease.EDiseaseType next = CGameManager.DiseaseUnlockOrder[index + 1];
        bool already = gameType == IGame.GameType.CoopMP ? me.GetMP_Coop_DiseaseUnlocked(next) : me.GetMP_VS_DiseaseUnlocked(next);
        if (!already)
        {
            me.UnlockDisease(next, gameType);
            unlock.disease = next;
        }
    }

    /// <summary>The host's lobby rating when the opponent hosts; the default rating otherwise.</summary>
    private int OpponentRating()
    {
        CNetworkSteam steam = Network as CNetworkSteam;
        if (steam != null && !steam.IsServer && steam.LobbyHandler != null && steam.LobbyHandler.Parameters.playerRating > 0)
        {
            return steam.LobbyHandler.Parameters.playerRating;
        }
        return PlayerStatsDefault.DEFAULT_MP_RATING;
    }
    #endregion

    #region Messages
    /// <summary>Sends an RPC on the game's view to the other players, when there are any.</summary>
    protected void Send(string method, params object[] parameters)
    {
        if (IsOnline && view != null)
        {
            view.RPC(NetworkChannel.Game, method, RPCTarget.Others, parameters);
        }
    }

    /// <summary>
    /// The host's DNA grant to a disease: the other machine sets the same balance. evoPointsBefore
    /// is the balance before the grant; dna marks points that count as DNA gained.
    /// </summary>
    public void SendEvoPoints(MPDisease disease, int evoPointsBefore, int points, bool dna)
    {
        Send("ReceiveEvoPoints", disease.id, evoPointsBefore, points, dna);
    }

    protected void ReceiveEvoPoints(int diseaseID, int evoPointsBefore, int points, bool dna)
    {
        Disease disease = world.GetDisease(diseaseID);
        if (disease == null)
        {
            return;
        }
        disease.evoPoints = evoPointsBefore + points;
        if (dna)
        {
            disease.dnaPointsGained += points;
        }
    }

    /// <summary>
    /// Places a gem: paid for with DNA, its bonuses strengthen the disease in that country.
    /// </summary>
    public void CreateGem(GemAbility gem, Disease disease, Country country, Vector3 position)
    {
        if (gem == null || disease == null || country == null || disease.evoPoints < gem.cost)
        {
            return;
        }
        ApplyGem(gem, disease, country);
        Send("ReceiveGem", gem.id, disease.id, country.id);
    }

    protected void ReceiveGem(string gemID, int diseaseID, string countryID)
    {
        GemAbility gem;
        Disease disease = world.GetDisease(diseaseID);
        Country country = world.GetCountry(countryID);
        if (gemAbilities.TryGetValue(gemID, out gem) && disease != null && country != null)
        {
            ApplyGem(gem, disease, country);
        }
    }

    private static void ApplyGem(GemAbility gem, Disease disease, Country country)
    {
        disease.SpendEvoPoints(gem.cost);
        MPLocalDisease local = country.GetLocalDisease(disease) as MPLocalDisease;
        if (local == null)
        {
            return;
        }
        MPLocalDiseaseData data = local.mData;
        data.gemBonusInfectivity += gem.bonusInfectivity;
        data.gemBonusSeverity += gem.bonusSeverity;
        data.gemBonusLethality += gem.bonusLethality;
        data.gemBonusInfectivityMultiplier += gem.bonusInfectivityMultiplier;
        data.gemBonusSeverityMultiplier += gem.bonusSeverityMultiplier;
        data.gemBonusLethalityMultiplier += gem.bonusLethalityMultiplier;
        data.gemBonusLocalConditionMultiplierMin = gem.localConditionMultiplierMin;
        data.gemBonusLocalConditionMultiplierMax = gem.localConditionMultiplierMax;
    }

    /// <summary>
    /// A missile landed: half of every disease's infected there die, and a quarter of the healthy,
    /// counted to the launching player's disease (known only for a player, not the computer). Run
    /// by the host, which tells the other machine.
    /// </summary>
    public override void CreateNukeStrike(string countryID, Vector3 position, IPlayerInfo sender)
    {
        Disease attacker = sender != null ? sender.disease : null;
        NukeStrike(countryID, position, attacker != null ? attacker.id : -1);
        Send("ReceiveNukeStrike", countryID, position, attacker != null ? attacker.id : -1);
    }

    protected void ReceiveNukeStrike(string countryID, Vector3 position, int attackerID)
    {
        NukeStrike(countryID, position, attackerID);
    }

    private void NukeStrike(string countryID, Vector3 position, int attackerID)
    {
        Country country = world.GetCountry(countryID);
        if (country == null)
        {
            return;
        }
        Disease attacker = attackerID >= 0 ? world.GetDisease(attackerID) : null;
        foreach (LocalDisease local in new List<LocalDisease>(country.localDiseases))
        {
            country.TransferPopulation(Math.Floor(local.infectedPopulation * 0.5), Country.EPopulationType.INFECTED, local.disease, Country.EPopulationType.DEAD);
        }
        if (attacker != null)
        {
            country.TransferPopulation(Math.Floor(country.healthyPopulation * 0.25), Country.EPopulationType.HEALTHY, attacker, Country.EPopulationType.DEAD);
        }
        CountryView countryView = CInterfaceManager.instance != null ? CInterfaceManager.instance.GetCountryView(countryID) : null;
        if (countryView != null)
        {
            countryView.NukeStrikeEffect(position, attacker != null && attacker == GetMyDisease());
        }
    }

    public override void SendChat(string message)
    {
        Send("ReceiveChat", message);
    }

    protected void ReceiveChat(string message, IPlayerInfo sender)
    {
        AddChatMessage(sender, message);
    }

    /// <summary>Online, the game runs at the slowest speed either player asks for.</summary>
    public override void SetSpeed(int speed)
    {
        IPlayerInfo me = Network != null ? Network.LocalPlayerInfo : null;
        if (me != null)
        {
            me.gameSpeed = speed;
        }
        if (IsOnline)
        {
            Send("ReceiveSpeed", speed);
            base.SetSpeed(AgreedSpeed());
        }
        else
        {
            base.SetSpeed(speed);
        }
    }

    protected void ReceiveSpeed(int speed, IPlayerInfo sender)
    {
        sender.gameSpeed = speed;
        base.SetSpeed(AgreedSpeed());
    }

    private static int AgreedSpeed()
    {
        int speed = int.MaxValue;
        foreach (IPlayerInfo player in Network.PlayerInfos)
        {
            speed = Mathf.Min(speed, player.gameSpeed);
        }
        return speed == int.MaxValue ? 1 : speed;
    }

    /// <summary>
    /// Versus hides the opponent's infection where the local disease has not reached: a country
    /// shows all its dots once the local disease infects, has killed or has intel there.
    /// </summary>
    public override bool CanSeeDots(Country country)
    {
        Disease mine = GetMyDisease();
        if (CurrentGameState == GameState.EndGame || IsReplayActive || mine == null || country == null)
        {
            return true;
        }
        LocalDisease local = country.GetLocalDisease(mine);
        return local != null && (local.allInfected > 0 || local.killedPopulation > 0 || local.hasIntel);
    }
    #endregion

    #region Vehicles
    /// <summary>The machine that does not run the days lands vehicles when the host says so.</summary>
    protected override bool LandsVehiclesOnTime
    {
        get { return RunsDays; }
    }

    protected override bool TakeAnnouncedArrival(Vehicle vehicle)
    {
        hostArrival = hostArrivals.Remove(vehicle.id);
        return hostArrival;
    }

    /// <summary>The host landed a vehicle; it lands here on the next frame it is known.</summary>
    protected void ReceiveVehicleArrived(int vehicleID)
    {
        hostArrivals.Add(vehicleID);
    }

    /// <summary>
    /// Each vehicle lands once, whether its timer or its object on the map gets there first. The
    /// machine that runs the days tells the other one.
    /// </summary>
    public override void VehicleArrived(Vehicle vehicle, Vector3? targetPosition)
    {
        bool announced = hostArrival;
        hostArrival = false;
        if (landedVehicles.Contains(vehicle.id) || (!RunsDays && !announced))
        {
            return;
        }
        landedVehicles.Add(vehicle.id);
        journeys.RemoveAll(j => j.vehicle == vehicle);
        if (RunsDays)
        {
            Send("ReceiveVehicleArrived", vehicle.id);
        }
        base.VehicleArrived(vehicle, targetPosition);
    }

    #endregion
}
