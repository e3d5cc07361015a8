/*
 * Tests the Steam network backend, the local player's kept progress and versus games. Restart
 * simulates a new run: it tears the network down, empties Steam's in-memory stat stores and
 * PlayerPrefs' store by reflection, and then builds a new local player, so every value read back
 * must come from what was kept. FreshPlayer gives each progress test an empty start. VersusGame
 * builds a multiplayer game step by step, and the tests then drive it with EngineLoop.Step frames
 * or AdvanceDay days. xUnit disposes the class after every test, so Dispose runs after each one
 * and clears the game and any network it left.
 */
using System;
using System.Reflection;
using Steamworks;
using UnityEngine;
using Xunit;
using DT = Disease.EDiseaseType;

namespace Tests
{
    /// <summary>The network backend, the local player's kept progress and a practice versus game.</summary>
    public class NetworkTests : IDisposable
    {
        /// <summary>
        /// The cast throws if the factory makes another backend, so the lobby test relies on
        /// getting the Steam one.
        /// </summary>
        static CNetworkSteam Network() => (CNetworkSteam)CNetworkManager.CreateNetwork();

        public void Dispose()
        {
            // The game is cleared first and the engine is stepped once, so the clearing is
            // processed before the network is terminated.
            CGameManager.ClearGame();
            EngineLoop.Step();
            CNetworkManager network = CNetworkManager.network;
            // The network is null when the test never created one.
            if (network != null)
            {
                network.Terminate();
                // DestroyImmediate removes the object at once, so the next test starts with no old
                // network object in the scene.
                UnityEngine.Object.DestroyImmediate(network.gameObject);
            }
        }

        /// <summary>
        /// A new run: the network goes, Steam forgets what it held for the run and PlayerPrefs is
        /// read from its file again; then the game sets up its network and local player anew.
        /// steamKeeps is what Steam itself still has at the next start (say, from another machine).
        /// </summary>
        static IPlayerInfo Restart(Action steamKeeps = null)
        {
            // A throwaway instance is used because Dispose reads no instance state.
            new NetworkTests().Dispose();
            foreach (string store in new[] { "s_intStats", "s_floatStats", "s_achieved" })
            {
                // The private static stores are found by name; if a name is wrong, GetField
                // returns null and the next call throws.
                object held = typeof(SteamUserStats).GetField(store, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
                // Clear is looked up on whatever collection type the field holds.
                held.GetType().GetMethod("Clear").Invoke(held, null);
            }
            typeof(PlayerPrefs).GetField("s_Store", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            // This runs after everything is cleared and before the game is initialised, so the
            // callback's values are all Steam holds when the new player loads.
            steamKeeps?.Invoke();
            CGameManager.InitialiseGame(IGame.GameType.Classic);
            return CGameManager.localPlayerInfo;
        }

        static IPlayerInfo FreshPlayer()
        {
            CGameManager.InitialiseGame(IGame.GameType.Classic);
            CPlayerInfoSteam.ClearAllSteamStats();
            return CGameManager.localPlayerInfo;
        }

        [Fact]
        public void The_local_players_unlocks_and_completions_read_back_after_a_restart()
        {
            IPlayerInfo me = FreshPlayer();
            me.UnlockDisease(DT.VIRUS);
            me.SetDiseaseCompletion(DT.BACTERIA, 2);
            me.UnlockDisease(DT.FUNGUS, IGame.GameType.VersusMP);
            me.UnlockCheat(Disease.ECheatType.TURBO);
            me.SetAchievement(EAchievement.A_BottleSmasher);

            IPlayerInfo after = Restart();

            Assert.NotSame(me, after);
            Assert.True(after.GetDiseaseUnlocked(DT.VIRUS));
            Assert.False(after.GetDiseaseUnlocked(DT.FUNGUS));
            Assert.True(after.GetMP_VS_DiseaseUnlocked(DT.FUNGUS));
            Assert.Equal(2, after.GetDiseaseCompletion(DT.BACTERIA));
            // A completion that was never set reads back as -1.
            Assert.Equal(-1, after.GetDiseaseCompletion(DT.VIRUS));
            Assert.True(after.GetCheatUnlocked(Disease.ECheatType.TURBO));
            Assert.True(after.GetAchievement(EAchievement.A_BottleSmasher));
        }

        [Fact]
        public void Player_figures_stored_at_a_game_end_are_loaded_again_after_a_restart()
        {
            IPlayerInfo me = FreshPlayer();
            // These figures change only in memory; StorePlayerStats is what makes them survive the
            // restart.
            me.playerStats.MP_VS_Lifetime_Killed += 123456;
            me.playerStats.MP_VS_Lifetime_Games_Won += 3;
            me.StorePlayerStats();

            PlayerStats after = Restart().playerStats;

            Assert.Equal(123456, after.MP_VS_Lifetime_Killed);
            Assert.Equal(3, after.MP_VS_Lifetime_Games_Won);
        }

        [Fact]
        public void The_kept_copy_fills_in_only_what_Steam_lacks_and_a_cleared_progress_stays_cleared()
        {
            IPlayerInfo me = FreshPlayer();
            me.SetDiseaseCompletion(DT.BACTERIA, 1);
            me.UnlockDisease(DT.VIRUS);

            // At the start Steam holds a BACTERIA completion, which wins over the kept 1 and reads
            // back as 3. VIRUS is absent from Steam, so it comes from the kept copy.
            IPlayerInfo after = Restart(() => SteamUserStats.SetStat(IPlayerInfo.COMPLETE_PREFIX + DT.BACTERIA, 4));
            Assert.Equal(3, after.GetDiseaseCompletion(DT.BACTERIA));
            Assert.True(after.GetDiseaseUnlocked(DT.VIRUS));

            // Without clearing the kept copy too, the next restart would fill VIRUS and BACTERIA
            // back in from it.
            CPlayerInfoSteam.ClearAllSteamStats();
            after = Restart();
            Assert.False(after.GetDiseaseUnlocked(DT.VIRUS));
            Assert.Equal(-1, after.GetDiseaseCompletion(DT.BACTERIA));
        }

        [Fact]
        public void A_quick_match_finds_no_one_and_waits_alone_in_its_own_public_lobby_until_cancelled()
        {
            CNetworkSteam steam = Network();
            steam.LobbyHandler.FindLobby(new GameParameters { friendMode = INetwork.FriendMode.Private });
            Assert.Equal(CNetworkManager.ENetworkState.SearchingLobbies, steam.NetworkState);

            // Within three frames the search is expected to find nothing and to open the player's
            // own lobby.
            EngineLoop.Step(3);

            Assert.True(steam.LobbyHandler.InLobby);
            // The state stays SearchingLobbies while the player waits; the one connected player is
            // the local one.
            Assert.Equal(CNetworkManager.ENetworkState.SearchingLobbies, steam.NetworkState);
            Assert.Equal(1, steam.NumberOfConnectedPlayers);
            Assert.Null(steam.OpponentPlayerInfo);
            Assert.Equal("Public", SteamMatchmaking.GetLobbyData(steam.LobbyHandler.LobbyID, "friendMode"));
            Assert.Equal(steam.LocalPlayerInfo.PlayerID, SteamMatchmaking.GetLobbyData(steam.LobbyHandler.LobbyID, "hostPlayerID"));

            // Cancelling leaves the lobby and returns the network to Idle.
            steam.LobbyHandler.CancelSearch();

            Assert.False(steam.LobbyHandler.InLobby);
            Assert.Equal(CNetworkManager.ENetworkState.Idle, steam.NetworkState);
        }

        /// <summary>A versus game set up as the game does: the world, then the two diseases in slot order.</summary>
        internal static MultiplayerGame VersusGame(bool practice, IGame.GameType type = IGame.GameType.VersusMP)
        {
            // The resource root must be set before InitialiseGame, because the loaders read the
            // shipped data.
            Resources.RootPath = Checkout.Resources;
            CGameManager.InitialiseGame(type);
            MultiplayerGame game = (MultiplayerGame)CGameManager.game;
            // The practice flag is set before the world and the diseases are made.
            game.IsAIGame = practice;
            game.CreateGame();
            game.AddDisease("Mine", DT.BACTERIA);
            game.AddDisease("Theirs", DT.BACTERIA);
            game.ConnectGameSession();
            return game;
        }

        [Fact]
        public void A_practice_versus_game_between_two_diseases_takes_a_day_through_the_native_library()
        {
            MultiplayerGame game = VersusGame(practice: true);
            Disease mine = game.GetMyDisease(), theirs = game.GetTheirDisease();
            Assert.Same(CGameManager.localPlayerInfo.disease, mine);
            Assert.NotSame(mine, theirs);

            // In a practice game the opponent's start country is picked too, so both diseases get
            // a nexus at once.
            game.ChooseCountry("usa", false);

            Assert.Equal(IGame.GameState.InProgress, game.CurrentGameState);
            Assert.Equal("usa", mine.nexus.id);
            Assert.NotNull(theirs.nexus);
            Assert.NotSame(mine.nexus, theirs.nexus);
            Assert.True(CNetworkManager.network.IsOfflineGame);

            // 70 frames are expected to run exactly the first day.
            EngineLoop.Step(70);

            Assert.Equal(1, game.world.DiseaseTurn);
            foreach (Disease d in new[] { mine, theirs })
            {
                Assert.True(d.totalInfected > 0);
                // After one day all of each disease's infection is still in its start country.
                Assert.Equal(d.nexus.GetLocalDisease(d).infectedPopulation, d.totalInfected);
            }
            // The two scores always share 100 between them.
            Assert.Equal(100, ((MPDisease)mine).currentScore + ((MPDisease)theirs).currentScore);
        }

        [Fact]
        public void In_a_versus_game_each_disease_spreads_beyond_its_start_country()
        {
            MultiplayerGame game = VersusGame(practice: true);
            game.ChooseCountry("usa", false);
            game.SetSpeed(3);

            // The 20000-frame cap ends the loop even if the spread never happens; otherwise it
            // stops once every disease holds at least two countries.
            for (int frame = 0; frame < 20000 && game.world.diseases.Exists(d => d.infectedCountries.Count < 2); frame++)
                EngineLoop.Step();

            Assert.All(game.world.diseases, d => Assert.True(d.infectedCountries.Count > 1, d.name));
        }

        [Fact]
        public void Winning_a_practice_game_counts_for_the_player_not_the_rating_and_unlocks_the_next_versus_disease_and_gene()
        {
            IPlayerInfo me = FreshPlayer();
            MultiplayerGame game = VersusGame(practice: true);
            game.ChooseCountry("usa", false);
            Disease theirs = game.GetTheirDisease();
            for (int day = 0; day < 11; day++)
                game.AdvanceDay();

            // Every infected person of the opponent's disease is moved to dead, so the next day
            // finds it extinct and the game ends with a win.
            foreach (Country c in game.world.countries)
                c.TransferPopulation(c.GetLocalDisease(theirs).infectedPopulation, Country.EPopulationType.INFECTED, theirs, Country.EPopulationType.DEAD);
            game.AdvanceDay();

            Assert.Equal(IGame.GameState.EndGame, game.CurrentGameState);
            Assert.Equal(IGame.EndGameResult.Won, game.world.gameEndResult);
            // A practice game counts as a game played and a lifetime win, but the rating stays 0.
            Assert.Equal(1, me.GetIntStat("MP_GamesPlayed"));
            Assert.Equal(1, me.playerStats.MP_VS_Lifetime_Games_Won);
            Assert.Equal(0, me.GetIntStat("MP_Rating"));
            IPlayerInfo after = Restart();
            Assert.True(after.GetMP_VS_DiseaseUnlocked(DT.VIRUS));
            // The first gene listed in Genes/genes.txt is the one expected to be unlocked.
            Assert.True(after.GetGeneUnlocked(DataImporter.ImportGenes(CGameManager.LoadGameText("Genes/genes.txt"))[0]));
        }

        [Fact]
        public void Online_the_game_starts_once_the_opponent_picks_and_the_guest_runs_only_the_days_the_host_announces()
        {
            MultiplayerGame game = VersusGame(practice: false);
            INetworkView view = game.GetComponent<INetworkView>();

            // Online, picking one's own country leaves the game in Setup until the opponent's pick
            // arrives.
            game.ChooseCountry("usa", false);
            Assert.Equal(IGame.GameState.Setup, game.CurrentGameState);
            Assert.Null(game.GetTheirDisease().nexus);

            // The RPC to All stands in for the opponent's pick and starts the game.
            view.RPC(NetworkChannel.Game, "ReceiveCountry", RPCTarget.All, "canada");
            Assert.Equal(IGame.GameState.InProgress, game.CurrentGameState);
            Assert.Equal("canada", game.GetTheirDisease().nexus.id);

            // With no day announced by the host, the guest runs no day even after 130 frames.
            EngineLoop.Step(130);
            Assert.Equal(0, game.world.DiseaseTurn);

            // The host announces day 1; only then does the guest advance a turn.
            view.RPC(NetworkChannel.Game, "ReceiveDay", RPCTarget.All, 1, 12345);
            EngineLoop.Step(130);
            Assert.Equal(1, game.world.DiseaseTurn);
        }
    }
}
