using System;
using System.Diagnostics;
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
            string dir = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "Game.sln"))) dir = Path.GetDirectoryName(dir);
            string data = Path.Combine(Path.GetTempPath(), "game-end-test-" + Guid.NewGuid().ToString("N"));
            string resources = Path.Combine(data, "Resources");
            foreach (string file in Directory.GetFiles(Path.Combine(dir, "002_BravoVel", "Resources"), "*", SearchOption.AllDirectories))
            {
                string to = Path.Combine(resources, Path.GetRelativePath(Path.Combine(dir, "002_BravoVel", "Resources"), file));
                Directory.CreateDirectory(Path.GetDirectoryName(to));
                File.Copy(file, to);
            }
            string bacteria = Path.Combine(resources, "Data", "Disease", "bacteria.txt");
            File.WriteAllText(bacteria, Regex.Replace(Regex.Replace(File.ReadAllText(bacteria),
                @"(?m)^ global_lethality(_max)?:\d+", " global_lethality$1:2000"), @"(?m)^ (air|sea|land)_transmission:[\d.]+", " $1_transmission:0"));

            string tfm = AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);
            var psi = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false };
            psi.ArgumentList.Add(Path.Combine(dir, "start", "bin", Path.GetFileName(Path.GetDirectoryName(tfm)), Path.GetFileName(tfm), "start.dll"));
            psi.Environment["GAME_DATA_DIR"] = data;
            psi.Environment["GAME_RESOURCES"] = resources;
            try
            {
                using Process program = Process.Start(psi);
                var errors = program.StandardError.ReadToEndAsync();
                program.StandardInput.Write(Keys);
                program.StandardInput.Close();
                string output = program.StandardOutput.ReadToEnd();
                Assert.True(program.WaitForExit(120000), "the program did not end after its input");

                string[] spoken = output.Split('\n', StringSplitOptions.RemoveEmptyEntries);
                int at = 0;
                foreach (string step in new[] { "Continue to stats, 2 of 2", "Defeat. Day ", "Retry, 12 of 22", "Select starting country.",
                    "Starting in Canada.", "Pest. Infectiousness", "Continue to stats, 2 of 2", "Defeat. Day ", "Main menu, 22 of 22", "Main Menu" })
                {
                    int found = Array.FindIndex(spoken, at, l => l.StartsWith(step, StringComparison.Ordinal));
                    Assert.True(found >= 0, "not spoken after line " + at + ": " + step + "\n" + output);
                    at = found + 1;
                }
                Assert.DoesNotContain("Exception", errors.Result);
            }
            finally
            {
                if (Directory.Exists(data)) Directory.Delete(data, true);
            }
        }

        [Fact]
        public void A_won_game_unlocks_the_next_locked_gene_and_cheat_and_a_lost_one_nothing()
        {
            for (int game = 0; game < 2; game++)
            {
                using var g = new ClassicGame();
                Disease d = g.ChooseBacteria();
                g.Game.ChooseCountry("france", false);
                IPlayerInfo player = CGameManager.localPlayerInfo;
                var genes = DataImporter.ImportGenes(CGameManager.LoadGameText("Genes/genes.txt"));
                Gene next = genes.Find(x => !player.GetGeneUnlocked(x));
                var cheat = Enum.GetValues<Disease.ECheatType>().First(c => c != Disease.ECheatType.NONE && !player.GetCheatUnlocked(c));

                g.World.gameEnded = true;
                g.World.gameWon = game == 1;
                g.World.winner = game == 1 ? d : null;
                typeof(StandardGame).GetMethod("EndGame", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(g.Game, null);

                Assert.Equal(game == 1, player.GetGeneUnlocked(next));
                Assert.Equal(game == 1, player.GetCheatUnlocked(cheat));
            }
        }
    }
}
