/*
 * Checks what follows the end of a game. The start program is run through the result and end
 * screens, Retry and Main menu, on a data copy where every game is lost quickly. In process, it
 * checks what EndGame unlocks after a win or a loss and what a speed run records. The end-to-end
 * test matches spoken lines in order, while the in-process tests set the world's end fields and
 * call the private EndGame through reflection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
    public class EndOfGameTests
    {
        /// <summary>
        /// A Classic bacteria game named "Pest" in Canada, on data where the disease kills its first
        /// hosts before it can spread: the result screen, Continue, the end screen, Retry (the same
        /// setup from the start country on), the end again, then Main menu.
        /// </summary>
        static readonly string Keys =
            "Down\nReturn\nReturn\nDown\nReturn\nEnd\nReturn\nEnd\nReturn\nDown\nReturn\nEnd\nReturn\n" +
            "Down\nReturn\nshift+p\ne\ns\nt\nReturn\nDown\nDown\nReturn\nDown\nReturn\nReturn\n" +
            "alt+F3\nalt+F3\nwait 20\nDown\nDown\nReturn\nwait 1\n" + string.Concat(Enumerable.Repeat("Down\n", 12)) + "Return\n" +
            "Down\nReturn\nReturn\nF7\nalt+F3\nalt+F3\nwait 20\nDown\nDown\nReturn\nwait 1\nEnd\nReturn\nwait 1\n";

        [Fact]
        public void After_the_end_Retry_starts_the_same_setup_again_and_Main_menu_leaves_the_game()
        {
            string data = GameData.TempFolder();
            // All the shipped data is copied under this run's own folder, keeping relative paths,
            // so editing bacteria.txt affects only this run.
            string resources = Path.Combine(data, "Resources");
            foreach (string file in Directory.GetFiles(GameData.Root, "*", SearchOption.AllDirectories))
            {
                string to = Path.Combine(resources, Path.GetRelativePath(GameData.Root, file));
                Directory.CreateDirectory(Path.GetDirectoryName(to));
                File.Copy(file, to);
            }
            string bacteria = Path.Combine(resources, "Data", "Disease", "bacteria.txt");
            // Sets both lethality lines to 2000 and every air, sea and land transmission to 0,
            // keeping the captured name through $1: " sea_transmission:0.3" becomes "
            // sea_transmission:0". (?m) makes ^ match at the start of each line.
            File.WriteAllText(bacteria, Regex.Replace(Regex.Replace(File.ReadAllText(bacteria),
                @"(?m)^ global_lethality(_max)?:\d+", " global_lethality$1:2000"), @"(?m)^ (air|sea|land)_transmission:[\d.]+", " $1_transmission:0"));

            try
            {
                var (spoken, errors) = StartProgramRun.Run(Keys, new Dictionary<string, string> { ["GAME_RESOURCES"] = resources }, data);
                // Each step is searched for from the line after the previous match, so the lines
                // must be spoken in this order; a failure prints them all.
                int at = 0;
                foreach (string step in new[] { "Continue to stats, 2 of 2", "Defeat. Day ", "Retry, 12 of 22", "Select starting country.",
                    "Starting in Canada.", "Pest. Infectiousness", "Continue to stats, 2 of 2", "Defeat. Day ", "Main menu, 22 of 22", "Main Menu" })
                {
                    int found = Array.FindIndex(spoken, at, l => l.StartsWith(step, StringComparison.Ordinal));
                    Assert.True(found >= 0, "not spoken after line " + at + ": " + step + "\n" + string.Join("\n", spoken));
                    at = found + 1;
                }
                // The run must also end without any exception on the error stream.
                Assert.DoesNotContain("Exception", errors);
            }
            finally
            {
                Directory.Delete(data, true);
            }
        }

        [Fact]
        public void A_won_game_unlocks_the_next_locked_gene_and_cheat_and_a_lost_one_nothing()
        {
            // Game 0 is lost and game 1 is won, each in a fresh game that is disposed at the end
            // of its round.
            for (int game = 0; game < 2; game++)
            {
                using var g = new ClassicGame();
                Disease d = g.ChooseBacteria();
                g.Game.ChooseCountry("france", false);
                IPlayerInfo player = CGameManager.localPlayerInfo;
                var genes = DataImporter.ImportGenes(CGameManager.LoadGameText("Genes/genes.txt"));
                // The first gene and the first cheat not yet unlocked; First throws if every cheat
                // other than NONE is already unlocked.
                Gene next = genes.Find(x => !player.GetGeneUnlocked(x));
                var cheat = Enum.GetValues<Disease.ECheatType>().First(c => c != Disease.ECheatType.NONE && !player.GetCheatUnlocked(c));

                g.World.gameEnded = true;
                g.World.gameWon = game == 1;
                g.World.winner = game == 1 ? d : null;
                // EndGame is private to StandardGame, so it is reached through reflection once the
                // end fields are set.
                typeof(StandardGame).GetMethod("EndGame", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(g.Game, null);

                // A loss unlocks neither the gene nor the cheat, and a win unlocks both.
                Assert.Equal(game == 1, player.GetGeneUnlocked(next));
                Assert.Equal(game == 1, player.GetCheatUnlocked(cheat));
            }
        }

        [Fact]
        public void A_won_speed_run_puts_its_days_on_its_disease_board_where_the_speed_run_page_reads_them()
        {
            using var g = new ClassicGame(IGame.GameType.SpeedRun);
            Disease d = g.ChooseBacteria();
            g.Game.ChooseCountry("france", false);
            // Three days pass before the win, so the recorded score must be 3.
            for (int day = 0; day < 3; day++) g.Game.AdvanceDay();
            g.World.gameEnded = g.World.gameWon = true;
            g.World.winner = d;
            typeof(StandardGame).GetMethod("EndGame", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(g.Game, null);
            // CGameManager.gameType is shared static state, so it is set back before the scores
            // are read.
            CGameManager.gameType = IGame.GameType.Classic;

            List<IScores.Score> best = null;
            new IScores().LoadPersonalData(IGame.GameType.SpeedRun, new[] { Disease.EDiseaseType.BACTERIA }, s => best = s);
            // The score list arrives through a callback, which only fires when the pending
            // callbacks are run.
            Steamworks.SteamAPI.RunCallbacks();
            Assert.Equal(3, Assert.Single(best).score);
        }
    }
}
