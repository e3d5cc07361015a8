using System;
using System.Collections.Generic;
using System.IO;
using Accessibility;
using UnityEngine;

/// <summary>
/// Static hub for the current game: its type and object, speed and pause, the name tables the
/// menus show, and the game's text data.
/// </summary>
public static class CGameManager
{
    public static IGame game;
    public static IGame.GameType gameType = IGame.GameType.Classic;
    public static IPlayerInfo localPlayerInfo;
    public static ISaves saves;
    public static IScores scores;

    /// <summary>Network version a copy needs to play online, and the version for beta builds.</summary>
    public static int multiplayerVersionRequired = 1;
    public static int betaMultiplayerVersionRequired = 1;

    /// <summary>Cure games: the player tunes a custom Disease X instead of a listed disease.</summary>
    public static bool usingDiseaseX;
    /// <summary>Set while a help popup holds the game paused.</summary>
    public static bool pausePopup;
    public static bool canPlaySFX = true;
    /// <summary>JSON for the main menu's news popup; empty when there is none.</summary>
    public static string dynamicPopupText = string.Empty;

    public static event Action onGameSpeedChange;

    #region Game types
    public static bool IsVersusMPGame { get { return gameType == IGame.GameType.VersusMP; } }
    public static bool IsCoopMPGame { get { return gameType == IGame.GameType.CoopMP; } }
    public static bool IsMultiplayerGame { get { return IsVersusMPGame || IsCoopMPGame; } }
    public static bool IsAIGame { get { MultiplayerGame mp = game as MultiplayerGame; return mp != null && mp.IsAIGame; } }
    public static bool IsCureTutorialGame { get { return gameType == IGame.GameType.CureTutorial; } }
    public static bool IsTutorialGame { get { return gameType == IGame.GameType.Tutorial || IsCureTutorialGame; } }
    public static bool IsCureGame { get { return gameType == IGame.GameType.Cure || IsCureTutorialGame; } }
    public static bool IsOutbreakGame { get { return gameType == IGame.GameType.Outbreak; } }

    public static bool IsXenolithGame
    {
        get
        {
            Disease d = localPlayerInfo != null ? localPlayerInfo.disease : null;
            return d != null && d.diseaseType == Disease.EDiseaseType.XENOLITH_TYPE;
        }
    }
    #endregion

    #region Name tables
    public static Dictionary<IGame.GameType, string> GameTypeNames = new Dictionary<IGame.GameType, string>
    {
        { IGame.GameType.Classic, "FE_Game_Mode_Classic" },
        { IGame.GameType.Tutorial, "FE_Help_Tutorial" },
        { IGame.GameType.SpeedRun, "Speed Run" },
        { IGame.GameType.Official, "FE_Game_Mode_Official_Scenarios" },
        { IGame.GameType.Custom, "FE_Game_Mode_Custom_Scenarios" },
        { IGame.GameType.VersusMP, "Versus" },
        { IGame.GameType.CoopMP, "Co-op" },
        { IGame.GameType.Cure, "FE_Game_Mode_Cure" },
        { IGame.GameType.CureTutorial, "FE_Help_Tutorial" },
        { IGame.GameType.Outbreak, "Outbreak" },
    };

    /// <summary>Scenario difficulty names, in difficulty order (index = difficulty).</summary>
    public static List<string> Difficulties = new List<string> { "casual", "normal", "brutal", "mega_brutal" };

    public static Dictionary<uint, string> DifficultyNames = new Dictionary<uint, string>
    {
        { 0, "Casual" }, { 1, "Normal" }, { 2, "Brutal" }, { 3, "Mega Brutal" },
    };

    public static Dictionary<uint, string> DifficultyDescriptions = new Dictionary<uint, string>
    {
        { 0, "Humans are slow to react. Recommended for new players." },
        { 1, "Humans react at a normal pace. A balanced challenge." },
        { 2, "Humans react fast and research the cure hard." },
        { 3, "Humans react at once and work together on the cure." },
    };

    public static string[] CureDifficultyLabel = { "Casual", "Normal", "Brutal", "Mega Brutal" };

    public static string[][] CureDifficultyBullets =
    {
        new[] { "The disease spreads slowly", "People follow your orders" },
        new[] { "The disease spreads at a normal pace", "Most people follow your orders" },
        new[] { "The disease spreads fast", "People resist your orders" },
        new[] { "The disease spreads very fast", "People resist your orders strongly" },
    };

    public static Dictionary<Gene.EGeneCategory, string> GeneCategoryNames = new Dictionary<Gene.EGeneCategory, string>
    {
        { Gene.EGeneCategory.NONE, "Genes" },
        { Gene.EGeneCategory.dna, "DNA Genes" },
        { Gene.EGeneCategory.travel, "Travel Genes" },
        { Gene.EGeneCategory.evolve, "Evolution Genes" },
        { Gene.EGeneCategory.mutation, "Mutation Genes" },
        { Gene.EGeneCategory.environmental, "Environmental Genes" },
        { Gene.EGeneCategory.zombie, "Zombie Genes" },
        { Gene.EGeneCategory.simian1, "Ape Genes" },
        { Gene.EGeneCategory.simian2, "Colony Genes" },
        { Gene.EGeneCategory.blood, "Blood Genes" },
        { Gene.EGeneCategory.shadow, "Shadow Genes" },
        { Gene.EGeneCategory.network, "Network Genes" },
        { Gene.EGeneCategory.flight, "Flight Genes" },
        { Gene.EGeneCategory.structure, "Structure Genes" },
        { Gene.EGeneCategory.outer_space, "Outer Space Genes" },
        { Gene.EGeneCategory.cure_abilities, "Ability Genes" },
        { Gene.EGeneCategory.cure_country, "Country Genes" },
        { Gene.EGeneCategory.cure_operation, "Operation Genes" },
        { Gene.EGeneCategory.cure_quarantine, "Quarantine Genes" },
        { Gene.EGeneCategory.cure_transmission, "Transmission Genes" },
    };

    public static Dictionary<Disease.ECheatType, string> CheatDescriptions = new Dictionary<Disease.ECheatType, string>
    {
        { Disease.ECheatType.UNLIMITED, "Start with unlimited DNA points" },
        { Disease.ECheatType.IMMUNE, "Humans struggle to research a cure" },
        { Disease.ECheatType.TURBO, "Everyone in the start country is infected at once" },
        { Disease.ECheatType.SHUFFLE, "Traits are shuffled around the evolution screen" },
        { Disease.ECheatType.LUCKY_DIP, "Start with random traits evolved" },
        { Disease.ECheatType.DOUBLE_STRAIN, "The disease starts in two countries" },
        { Disease.ECheatType.GOLDEN_HANDSHAKE, "Start with a vast amount of resources" },
        { Disease.ECheatType.ADVANCE_PLANNING, "Responses are researched in advance" },
        { Disease.ECheatType.FULL_SUPPORT, "Every country supports your orders" },
        { Disease.ECheatType.MAXIMUM_POWER, "Responses work at maximum strength" },
        { Disease.ECheatType.THE_AVENGERS, "Response teams are ready at once" },
        { Disease.ECheatType.CURE_LUCKY_DIP, "Start with random responses researched" },
        { Disease.ECheatType.CURE_SHUFFLE, "Responses are shuffled around the screen" },
    };

    public static Disease.EDiseaseType[] ActiveDiseases =
    {
        Disease.EDiseaseType.BACTERIA, Disease.EDiseaseType.VIRUS, Disease.EDiseaseType.FUNGUS,
        Disease.EDiseaseType.PARASITE, Disease.EDiseaseType.PRION, Disease.EDiseaseType.NANO_VIRUS,
        Disease.EDiseaseType.BIO_WEAPON, Disease.EDiseaseType.NEURAX, Disease.EDiseaseType.NECROA,
        Disease.EDiseaseType.SIMIAN_FLU, Disease.EDiseaseType.VAMPIRE, Disease.EDiseaseType.FROZEN_VIRUS,
        Disease.EDiseaseType.FAKE_NEWS, Disease.EDiseaseType.XENOLITH_TYPE,
    };

    /// <summary>Beating a disease unlocks the next one in this order.</summary>
    public static Disease.EDiseaseType[] DiseaseUnlockOrder =
    {
        Disease.EDiseaseType.BACTERIA, Disease.EDiseaseType.VIRUS, Disease.EDiseaseType.FUNGUS,
        Disease.EDiseaseType.PARASITE, Disease.EDiseaseType.PRION, Disease.EDiseaseType.NANO_VIRUS,
        Disease.EDiseaseType.BIO_WEAPON,
    };

    public static Disease.EDiseaseType[] ActiveDiseases_Cure =
    {
        Disease.EDiseaseType.BACTERIA, Disease.EDiseaseType.FUNGUS, Disease.EDiseaseType.PRION,
        Disease.EDiseaseType.NANO_VIRUS, Disease.EDiseaseType.FROZEN_VIRUS,
    };

    public static Disease.ECureScenario[] CureUnlockOrder =
    {
        Disease.ECureScenario.Cure_Standard, Disease.ECureScenario.Cure_Fungus, Disease.ECureScenario.Cure_Prion,
        Disease.ECureScenario.Cure_Nanovirus, Disease.ECureScenario.Cure_Frozen_Virus,
    };

    public static Dictionary<Disease.EDiseaseType, string> DiseaseDescriptions = new Dictionary<Disease.EDiseaseType, string>
    {
        { Disease.EDiseaseType.BACTERIA, "The most common form of disease. Adaptable and well rounded." },
        { Disease.EDiseaseType.VIRUS, "A fast mutating pathogen that is hard to control." },
        { Disease.EDiseaseType.FUNGUS, "Spreads through spores, and struggles to cross the sea." },
        { Disease.EDiseaseType.PARASITE, "Hides in its hosts, making it hard to notice." },
        { Disease.EDiseaseType.PRION, "Develops slowly and quietly in the nervous system." },
        { Disease.EDiseaseType.NANO_VIRUS, "A machine pathogen that everyone starts working to stop at once." },
        { Disease.EDiseaseType.BIO_WEAPON, "An extremely lethal pathogen that grows more lethal by itself." },
        { Disease.EDiseaseType.NEURAX, "A worm that takes over the minds of its hosts." },
        { Disease.EDiseaseType.NECROA, "A virus that raises the dead." },
        { Disease.EDiseaseType.SIMIAN_FLU, "A virus that makes apes intelligent as it spreads." },
        { Disease.EDiseaseType.VAMPIRE, "An ancient plague led by a vampire." },
        { Disease.EDiseaseType.FROZEN_VIRUS, "An ancient virus released from the melting ice." },
        { Disease.EDiseaseType.FAKE_NEWS, "A lie that spreads from mind to mind." },
        { Disease.EDiseaseType.XENOLITH_TYPE, "An alien crystal that transforms the planet." },
    };

    public static Dictionary<Disease.EDiseaseType, string> DiseaseDescriptionLocked = new Dictionary<Disease.EDiseaseType, string>
    {
        { Disease.EDiseaseType.VIRUS, "Win a game with %s on Normal or harder to unlock." },
        { Disease.EDiseaseType.FUNGUS, "Win a game with %s on Normal or harder to unlock." },
        { Disease.EDiseaseType.PARASITE, "Win a game with %s on Normal or harder to unlock." },
        { Disease.EDiseaseType.PRION, "Win a game with %s on Normal or harder to unlock." },
        { Disease.EDiseaseType.NANO_VIRUS, "Win a game with %s on Normal or harder to unlock." },
        { Disease.EDiseaseType.BIO_WEAPON, "Win a game with %s on Normal or harder to unlock." },
    };

    public static Dictionary<Disease.EDiseaseType, string> CureDiseaseDescriptions = new Dictionary<Disease.EDiseaseType, string>
    {
        { Disease.EDiseaseType.BACTERIA, "A common bacterium. Stop it before it spreads." },
        { Disease.EDiseaseType.FUNGUS, "A fungus whose spores burst out of its hosts." },
        { Disease.EDiseaseType.PRION, "A prion that is silent for a long time before it kills." },
        { Disease.EDiseaseType.NANO_VIRUS, "A machine virus that is hard to stop." },
        { Disease.EDiseaseType.FROZEN_VIRUS, "An ancient virus from the melting ice." },
    };

    public static Dictionary<Disease.EDiseaseType, string> CureDiseaseDescriptionLocked = new Dictionary<Disease.EDiseaseType, string>
    {
        { Disease.EDiseaseType.FUNGUS, "Save the world from %s to unlock." },
        { Disease.EDiseaseType.PRION, "Save the world from %s to unlock." },
        { Disease.EDiseaseType.NANO_VIRUS, "Save the world from %s to unlock." },
        { Disease.EDiseaseType.FROZEN_VIRUS, "Save the world from %s to unlock." },
    };

    /// <summary>Scores needed for each rating of a scenario; three scenarios use their own.</summary>
    public static int[] ScenarioRatingBands = { 10000, 25000, 50000 };
    public static int[] BoardGameRatingBands = { 20000, 40000, 60000 };
    public static int[] FakeNewsRatingBands = { 15000, 30000, 55000 };
    public static int[] MadCowDiseaseRatingBands = { 10000, 20000, 40000 };

    /// <summary>Score bands a scenario is rated against: its own for three, the shared ones otherwise.</summary>
    public static int[] GetScenarioRatingBands(string scenarioID)
    {
        switch (scenarioID)
        {
            case "board_game": return BoardGameRatingBands;
            case "fake_news": return FakeNewsRatingBands;
            case "mad_cow_disease": return MadCowDiseaseRatingBands;
            default: return ScenarioRatingBands;
        }
    }

    static readonly Dictionary<Disease.EDiseaseType, string> diseaseNames = new Dictionary<Disease.EDiseaseType, string>
    {
        { Disease.EDiseaseType.BACTERIA, "Bacteria" },
        { Disease.EDiseaseType.VIRUS, "Virus" },
        { Disease.EDiseaseType.FUNGUS, "Fungus" },
        { Disease.EDiseaseType.PARASITE, "Parasite" },
        { Disease.EDiseaseType.PRION, "Prion" },
        { Disease.EDiseaseType.NANO_VIRUS, "Nano-Virus" },
        { Disease.EDiseaseType.BIO_WEAPON, "Bio-Weapon" },
        { Disease.EDiseaseType.NEURAX, "Neurax Worm" },
        { Disease.EDiseaseType.NECROA, "Necroa Virus" },
        { Disease.EDiseaseType.SIMIAN_FLU, "Simian Flu" },
        { Disease.EDiseaseType.VAMPIRE, "Shadow Plague" },
        { Disease.EDiseaseType.FROZEN_VIRUS, "Frozen Virus" },
        { Disease.EDiseaseType.FAKE_NEWS, "Fake News" },
        { Disease.EDiseaseType.XENOLITH_TYPE, "Xenolith" },
        { Disease.EDiseaseType.CURE, "Cure" },
        { Disease.EDiseaseType.TUTORIAL, "Bacteria" },
        { Disease.EDiseaseType.CURETUTORIAL, "Bacteria" },
        { Disease.EDiseaseType.DISEASEX, "Disease X" },
    };

    static readonly Dictionary<EAchievement, string[]> achievementTexts = new Dictionary<EAchievement, string[]>
    {
        { EAchievement.A_batmobile, new[] { "Batmobile", "Fly a vampire to another country" } },
        { EAchievement.A_BottleSmasher, new[] { "Bottle Smasher", "Destroy a cure bubble" } },
        { EAchievement.A_heartofdarkness, new[] { "Heart of Darkness", "Send every ape colony into a blood rage" } },
        { EAchievement.A_iwillfindyou, new[] { "I Will Find You", "Spread intelligence to a new country" } },
        { EAchievement.A_luckofthedevil, new[] { "Luck of the Devil", "Keep a vampire alive below 5% health" } },
        { EAchievement.A_onTheFence, new[] { "On the Fence", "Have 40% of the world infected and 40% dead" } },
        { EAchievement.A_OutbreakLegend, new[] { "Outbreak Legend", "Earn 20 XP in one outbreak" } },
        { EAchievement.A_OutbreakSurvivor, new[] { "Outbreak Survivor", "Earn 5 XP in one outbreak" } },
        { EAchievement.A_OutbreakVeteran, new[] { "Outbreak Veteran", "Earn 10 XP in one outbreak" } },
        { EAchievement.A_thetraveller, new[] { "The Traveller", "Move an ape horde to another country" } },
    };
    #endregion

    #region Game lifetime
    /// <summary>
    /// Puts the game object for a game type in place: the networked types get their own game,
    /// every other type a StandardGame. The object outlives menu changes until ClearGame.
    /// </summary>
    public static void InitialiseGame(IGame.GameType type)
    {
        ClearGame();
        gameType = type;
        // The native simulation draws its random numbers from the game's own source, so a day
        // replays the same from its seed.
        SPPluginManager.InitialisePluginCallbacks();
        GameObject go = new GameObject("Game");
        UnityEngine.Object.DontDestroyOnLoad(go);
        switch (type)
        {
            case IGame.GameType.VersusMP:
                game = go.AddComponent<MultiplayerGame>();
                break;
            case IGame.GameType.CoopMP:
                game = go.AddComponent<CooperativeGame>();
                break;
            default:
                game = go.AddComponent<StandardGame>();
                break;
        }
        // The network backend holds the local player, whose progress single player uses too.
        localPlayerInfo = CNetworkManager.CreateNetwork().LocalPlayerInfo;
    }

    /// <summary>
    /// Starts a new single player game of the current game type, from a scenario when one is
    /// given, and opens its setup screen.
    /// </summary>
    public static void CreateGame(Scenario scenario, Disease.EDiseaseType diseaseType = Disease.EDiseaseType.BACTERIA)
    {
        InitialiseGame(gameType);
        game.CurrentLoadedScenario = scenario;
        StandardGame standardGame = game as StandardGame;
        if (standardGame != null)
        {
            standardGame.DiseaseType = diseaseType;
        }
        game.CreateGame();

        if (CUIManager.instance != null)
        {
            IGameScreen setupScreen = CUIManager.instance.GetScreen(IsCureGame ? "GameSetupScreen_Cure" : IsOutbreakGame ? "GameSetupScreen_Outbreak" : "GameSetupScreen");
            if (setupScreen != null)
            {
                CUIManager.instance.SetActiveScreen(setupScreen);
            }
        }
    }

    /// <summary>Ends the current game object and forgets the world.</summary>
    public static void ClearGame()
    {
        if (game != null)
        {
            UnityEngine.Object.Destroy(game.gameObject);
        }
        game = null;
        pausePopup = false;
        if (World.instance != null)
        {
            World.instance.Clear();
            World.instance = null;
        }
        if (localPlayerInfo != null)
        {
            localPlayerInfo.disease = null;
        }
    }

    /// <summary>
    /// Starts the running single player game's setup afresh, on new seeds: the same game type,
    /// scenario, difficulty, cheats, genes, disease type and name, from the choice of the start
    /// country. The pause menu's Restart and the end screen's Retry use it.
    /// </summary>
    public static void RestartGame()
    {
        StandardGame old = game as StandardGame;
        if (old == null || old.GetMyDisease() == null)
        {
            return;
        }
        old.Retry();

        CUIManager ui = CUIManager.instance;
        if (ui != null)
        {
            ui.SetupScreens();
            ui.ClearHistory();
            ui.SetActiveScreen(ui.GetModeScreen("CountrySelect"));
        }
    }

    /// <summary>
    /// Leaves the running game for the main menu's start page, with no history to go back to. The
    /// pause menu's Quit uses it.
    /// </summary>
    public static void QuitToMainMenu()
    {
        ClearGame();
        DynamicMusic.instance.FadeOut();
        CUIManager ui = CUIManager.instance;
        if (ui != null)
        {
            ui.SetupScreens();
            ui.ClearHistory();
            ui.SetActiveScreen("MainMenuScreen");
        }
        if (BravoVel.TutorialSystem.Instance != null)
        {
            BravoVel.TutorialSystem.Instance.ResetAndRewind();
        }
    }

    /// <summary>
    /// Loads the game saved in a slot. wasLoading is set when the save needs a custom scenario that
    /// is still being fetched, so a false result is not a failure yet.
    /// </summary>
    public static bool LoadGame(int saveSlot, ref bool wasLoading)
    {
        if (saves == null)
        {
            return false;
        }
        return saves.LoadGame(saveSlot, ref wasLoading);
    }

    public static void SetPaused(bool paused, bool force = false)
    {
        if (game == null)
        {
            return;
        }
        // A networked game runs on for the other player unless the pause is forced.
        if (paused && IsMultiplayerGame && !force)
        {
            return;
        }
        game.SetPaused(paused);
    }

    internal static void SpeedChanged()
    {
        if (onGameSpeedChange != null)
        {
            onGameSpeedChange();
        }
    }
    #endregion

    #region Data
    /// <summary>
    /// Text of a game data file, by path below the data folder ("World/countries.txt"). Encoded
    /// resources are asked first, then the resources folder. Null when there is no such file,
    /// which is logged as an error unless the file is optional.
    /// </summary>
    public static string LoadGameText(string path, bool optional = false)
    {
        TextAsset asset = null;
        if (EncodedResources.instance != null)
        {
            asset = EncodedResources.Load("Data/" + path);
        }
        if (asset == null)
        {
            asset = Resources.Load("Data/" + path, typeof(TextAsset)) as TextAsset;
        }
        if (asset == null)
        {
            if (!optional)
            {
                Debug.LogError("Could not load game data: Data/" + path);
            }
            return null;
        }
        return asset.text;
    }

    static List<ScenarioInformation> officialScenarios;

    /// <summary>Every official scenario, read from the OfficialScenarios data folder.</summary>
    public static List<ScenarioInformation> OfficialScenarios
    {
        get
        {
            if (officialScenarios == null)
            {
                officialScenarios = new List<ScenarioInformation>();
                foreach (string folder in GetDataFolders("OfficialScenarios"))
                {
                    if (!folder.EndsWith(".scenario"))
                    {
                        continue;
                    }
                    string text = LoadGameText("OfficialScenarios/" + folder + "/scenario.txt");
                    if (text == null)
                    {
                        continue;
                    }
                    ScenarioInformation info = DataImporter.ImportScenarioInformation(text);
                    if (info == null)
                    {
                        continue;
                    }
                    if (string.IsNullOrEmpty(info.id))
                    {
                        info.id = folder.Substring(0, folder.Length - ".scenario".Length);
                    }
                    info.filePath = "Data/OfficialScenarios/" + folder;
                    officialScenarios.Add(info);
                }
            }
            return officialScenarios;
        }
    }

    static List<string> defaultScenarios;

    /// <summary>
    /// Scenarios open to every player, one id a line in OfficialScenarios/defaults.txt; without
    /// that file every official scenario is open.
    /// </summary>
    public static List<string> DefaultScenarios
    {
        get
        {
            if (defaultScenarios == null)
            {
                defaultScenarios = new List<string>();
                string text = LoadGameText("OfficialScenarios/defaults.txt", true);
                if (text != null)
                {
                    foreach (string line in text.Replace("\r", "").Split('\n'))
                    {
                        if (line.Trim().Length > 0)
                        {
                            defaultScenarios.Add(line.Trim());
                        }
                    }
                }
                else
                {
                    foreach (ScenarioInformation info in OfficialScenarios)
                    {
                        defaultScenarios.Add(info.id);
                    }
                }
            }
            return defaultScenarios;
        }
    }

    public static ScenarioInformation GetOfficialScenario(string id)
    {
        return OfficialScenarios.Find(s => string.Equals(s.id, id, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>Marks every official scenario unlocked for the local player.</summary>
    public static void UnlockAllScenariosForPlayer()
    {
        IPlayerInfo player = LocalPlayer;
        if (player == null)
        {
            return;
        }
        foreach (ScenarioInformation info in OfficialScenarios)
        {
            player.UnlockScenario(info.id);
        }
        player.Save();
    }

    /// <summary>The local player: the game's, or the network backend's outside a game.</summary>
    static IPlayerInfo LocalPlayer
    {
        get
        {
            if (localPlayerInfo != null)
            {
                return localPlayerInfo;
            }
            return CNetworkManager.network != null ? CNetworkManager.network.LocalPlayerInfo : null;
        }
    }

    /// <summary>Sub folders of a data folder, from the encoded resources or the resources folder.</summary>
    static string[] GetDataFolders(string folder)
    {
        if (EncodedResources.instance != null)
        {
            string[] encoded = EncodedResources.instance.GetDirectories("Data/" + folder);
            if (encoded.Length > 0)
            {
                return encoded;
            }
        }
        string path = Path.Combine(Resources.RootPath, "Data", folder);
        if (!Directory.Exists(path))
        {
            return new string[0];
        }
        string[] folders = Directory.GetDirectories(path);
        for (int i = 0; i < folders.Length; i++)
        {
            folders[i] = Path.GetFileName(folders[i]);
        }
        Array.Sort(folders, StringComparer.Ordinal);
        return folders;
    }
    #endregion

    #region Names
    /// <summary>Localisation key of a disease type's name.</summary>
    public static string GetDiseaseName(Disease.EDiseaseType type)
    {
        string name;
        return diseaseNames.TryGetValue(type, out name) ? name : type.ToString();
    }

    public static string GetDiseaseNameLoc(Disease.EDiseaseType type)
    {
        return CLocalisationManager.GetText(GetDiseaseName(type));
    }

    public static string GetDiseaseNameLoc(Disease.ECureScenario scenario)
    {
        return GetDiseaseNameLoc(GetCureDiseaseType(scenario));
    }

    /// <summary>A cure game's disease is named after the pathogen its cure scenario fights.</summary>
    public static string GetDiseaseNameLoc(Disease disease)
    {
        return disease.isCure ? GetDiseaseNameLoc(disease.cureScenario) : GetDiseaseNameLoc(disease.diseaseType);
    }

    /// <summary>A disease type from its name, as data files write it ("bacteria", "neurax").</summary>
    public static Disease.EDiseaseType GetDiseaseType(string name)
    {
        Disease.EDiseaseType type;
        if (Enum.TryParse(name, true, out type))
        {
            return type;
        }
        foreach (KeyValuePair<Disease.EDiseaseType, string> pair in diseaseNames)
        {
            if (pair.Value.StartsWith(name, StringComparison.OrdinalIgnoreCase))
            {
                return pair.Key;
            }
        }
        return Disease.EDiseaseType.BACTERIA;
    }

    /// <summary>The disease that must be beaten to unlock this one; null for the first.</summary>
    public static Disease.EDiseaseType? GetDiseasePrev(Disease.EDiseaseType type)
    {
        int index = Array.IndexOf(DiseaseUnlockOrder, type);
        return index > 0 ? DiseaseUnlockOrder[index - 1] : (Disease.EDiseaseType?)null;
    }

    /// <summary>Localised description of a disease as the multiplayer screens show it.</summary>
    public static string GetDiseaseDescriptionMPLoc(Disease.EDiseaseType type)
    {
        string text;
        return DiseaseDescriptions.TryGetValue(type, out text) ? CLocalisationManager.GetText(text) : string.Empty;
    }

    public static string GetDiseaseSprite(Disease.EDiseaseType type)
    {
        return "disease_icon_" + type.ToString().ToLowerInvariant();
    }

    public static string GetDiseaseTechBackground(Disease.EDiseaseType type, bool researched)
    {
        return "tech_hex_" + type.ToString().ToLowerInvariant() + (researched ? "_on" : "_off");
    }

    public static string GetTechBackground(Technology.EHexType hexType, bool researched)
    {
        return "tech_hex_" + hexType.ToString().ToLowerInvariant() + (researched ? "_on" : "_off");
    }

    public static string GetGameModeName(IGame.GameType type)
    {
        string name;
        return GameTypeNames.TryGetValue(type, out name) ? name : type.ToString();
    }

    public static string GetDifficultyLocalisedString(int difficulty, bool shortName)
    {
        string name;
        if (!DifficultyNames.TryGetValue((uint)Mathf.Max(0, difficulty), out name))
        {
            return difficulty.ToString();
        }
        string text = CLocalisationManager.GetText(name);
        return shortName && text.Length > 0 ? text.Substring(0, 1) : text;
    }

    /// <summary>Sprite of a scenario rating: none, bronze, silver or gold for -1 to 2.</summary>
    public static string GetDifficultyIcon(int rating)
    {
        switch (rating)
        {
            case 0: return "scenario_rating_bronze";
            case 1: return "scenario_rating_silver";
            case 2: return "scenario_rating_gold";
            default: return "scenario_rating_none";
        }
    }

    public static List<int> GetCoopDifficulties()
    {
        return new List<int> { 0, 1, 2 };
    }

    /// <summary>Which cure scenario a disease's scenario id runs ("cure_fungus" and so on).</summary>
    public static Disease.ECureScenario GetCureScenarioType(string scenario)
    {
        switch (scenario)
        {
            case "cure_prion": return Disease.ECureScenario.Cure_Prion;
            case "cure_fungus": return Disease.ECureScenario.Cure_Fungus;
            case "cure_nanovirus": return Disease.ECureScenario.Cure_Nanovirus;
            case "cure_frozen_virus": return Disease.ECureScenario.Cure_Frozen_Virus;
            default: return Disease.ECureScenario.Cure_Standard;
        }
    }

    public static Disease.ECureScenario GetCureScenarioType(Disease.EDiseaseType type)
    {
        switch (type)
        {
            case Disease.EDiseaseType.PRION: return Disease.ECureScenario.Cure_Prion;
            case Disease.EDiseaseType.FUNGUS: return Disease.ECureScenario.Cure_Fungus;
            case Disease.EDiseaseType.NANO_VIRUS: return Disease.ECureScenario.Cure_Nanovirus;
            case Disease.EDiseaseType.FROZEN_VIRUS: return Disease.ECureScenario.Cure_Frozen_Virus;
            default: return Disease.ECureScenario.Cure_Standard;
        }
    }

    /// <summary>The disease type a cure scenario is fought against.</summary>
    public static Disease.EDiseaseType GetCureDiseaseType(Disease.ECureScenario scenario)
    {
        switch (scenario)
        {
            case Disease.ECureScenario.Cure_Prion: return Disease.EDiseaseType.PRION;
            case Disease.ECureScenario.Cure_Fungus: return Disease.EDiseaseType.FUNGUS;
            case Disease.ECureScenario.Cure_Nanovirus: return Disease.EDiseaseType.NANO_VIRUS;
            case Disease.ECureScenario.Cure_Frozen_Virus: return Disease.EDiseaseType.FROZEN_VIRUS;
            default: return Disease.EDiseaseType.BACTERIA;
        }
    }

    /// <summary>Scenario id a cure game against a disease type runs; null for the standard one.</summary>
    public static string GetCureScenarioID(Disease.EDiseaseType type)
    {
        switch (GetCureScenarioType(type))
        {
            case Disease.ECureScenario.Cure_Prion: return "cure_prion";
            case Disease.ECureScenario.Cure_Fungus: return "cure_fungus";
            case Disease.ECureScenario.Cure_Nanovirus: return "cure_nanovirus";
            case Disease.ECureScenario.Cure_Frozen_Virus: return "cure_frozen_virus";
            default: return null;
        }
    }

    /// <summary>
    /// Speed run rating, 1 to 5 biohazards: the fewer days the better. A run inside the par time
    /// of its disease earns all five.
    /// </summary>
    public static int GetSpeedrunScore(Disease.EDiseaseType type, int days)
    {
        if (days <= 0)
        {
            return 0;
        }
        int par;
        switch (type)
        {
            case Disease.EDiseaseType.NEURAX:
            case Disease.EDiseaseType.NECROA:
            case Disease.EDiseaseType.SIMIAN_FLU:
            case Disease.EDiseaseType.VAMPIRE:
                par = 500;
                break;
            case Disease.EDiseaseType.PRION:
            case Disease.EDiseaseType.PARASITE:
                par = 450;
                break;
            default:
                par = 400;
                break;
        }
        // Each further fifth of the par time costs one biohazard.
        int over = Mathf.CeilToInt((days - par) / (par * 0.2f));
        return Mathf.Clamp(5 - Mathf.Max(0, over), 1, 5);
    }

    /// <summary>World alert level for the cure world screen, from DEFCON 5 (calm) to 1.</summary>
    public static string GetWorldDefconText()
    {
        Disease disease = game != null ? game.GetMyDisease() : null;
        int level = 5;
        if (disease != null)
        {
            float infected = disease.globalInfectedPercent;
            float dead = disease.globalDeadPercent;
            float severity = infected + dead * 2f;
            level = severity >= 0.5f ? 1 : severity >= 0.2f ? 2 : severity >= 0.05f ? 3 : severity > 0f ? 4 : 5;
        }
        return CLocalisationManager.GetText("DEFCON") + " " + level;
    }

    /// <summary>Game date of today: the world's start date plus the days played.</summary>
    public static DateTime currentGameDate
    {
        get
        {
            World world = World.instance;
            if (world == null)
            {
                return DateTime.Today;
            }
            return new DateTime(world.startDate).AddDays(world.DiseaseTurn);
        }
    }

    public static string GetDisplayDate()
    {
        return CUtils.FormatDateShort(currentGameDate);
    }

    /// <summary>Evo points an active ability costs the disease now.</summary>
    public static int GetActiveAbilityCost(EAbilityType abilityType, Disease disease)
    {
        ActiveAbility ability = game != null ? game.GetActiveAbility(abilityType) : null;
        if (ability == null || disease == null)
        {
            return 0;
        }
        return Mathf.Max(0, Mathf.RoundToInt(disease.GetActiveAbilityCost(ability, abilityType)));
    }
    #endregion

    #region Achievements
    /// <summary>Achievements this version awards; the others are hidden from the list.</summary>
    public static bool IsAchievementActive(EAchievement achievement)
    {
        return achievementTexts.ContainsKey(achievement);
    }

    public static string GetAchievementTitle(EAchievement achievement)
    {
        string[] texts;
        return achievementTexts.TryGetValue(achievement, out texts) ? texts[0] : achievement.ToString();
    }

    public static string GetAchievementDescription(EAchievement achievement)
    {
        string[] texts;
        return achievementTexts.TryGetValue(achievement, out texts) ? texts[1] : string.Empty;
    }

    /// <summary>Unlocks an achievement for the local player; awarding it again does nothing.</summary>
    public static void AwardAchievement(EAchievement achievement)
    {
        IPlayerInfo player = LocalPlayer;
        if (player == null || player.GetAchievement(achievement))
        {
            return;
        }
        player.SetAchievement(achievement);
        player.Save();
        AccessibilityMgr.OnAchievementUnlocked((int)achievement);
    }
    #endregion
}
