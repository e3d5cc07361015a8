using Xunit;

namespace Tests
{
    /// <summary>Jobs that need what the first scene holds, played through the start program.</summary>
    public class SceneTests
    {
        /// <summary>What the program speaks for the keys, with a fresh data folder.</summary>
        internal static string Play(string keys)
        {
            var (spoken, errors) = StartProgramRun.Run(keys.Replace(' ', '\n').Replace("wait\n", "wait ") + "\n", timeoutMs: 60000);
            Assert.DoesNotContain("Exception", errors);
            return string.Join("\n", spoken) + "\n";
        }

        [Fact]
        public void A_speed_run_lists_its_challenges_and_sets_up_the_one_chosen_without_asking_for_a_disease()
        {
            // New game, Speed run, the first challenge starting with S (Simian Flu, listed in the game's order), Continue, then on through genes and difficulty.
            string spoken = Play("Down Return Right Return s Return Home Down Down Return wait 1 End Return wait 1 End Return wait 1");
            Assert.Contains("Simian Flu, 14 of 18", spoken);
            Assert.DoesNotContain("Disease Select", spoken);
            Assert.Contains("Current name: Simian Flu.", spoken);
        }

        [Fact]
        public void The_statistics_page_lists_the_single_player_rows_at_its_first_open()
        {
            // Leaderboards and statistics, the Statistics tab, Show, then down to the first row.
            string spoken = Play("Down Down Down Down Down Down Return wait 1 Down Down Down Down Down Return wait 1 Up Up Up Return wait 1 Down Down Down Down Down Down Down");
            Assert.Contains("\nPeople infected, 0, 7 of 23\n", spoken);
        }

        [Fact]
        public void Space_in_the_cheats_overlay_explains_the_cheat_and_leaves_the_overlay_open()
        {
            // New game, Classic, Bacteria, genes, the difficulty's Cheats row, the second cheat, Space, the next cheat.
            string spoken = Play("Down Return Return Down Return End Return wait 1 End Return wait 1 End Up Return wait 1 Down Space Down");
            Assert.Contains("Immune, locked, toggle. Immune. Humans struggle to research a cure.", spoken);
            Assert.EndsWith("Turbo, locked, toggle, 3 of 7\n", spoken);
        }

        [Fact]
        public void The_outbreak_notice_after_a_first_win_keeps_the_keys_until_it_is_closed()
        {
            // Virus unlocked (a first win on Normal) in the kept progress; Enter with nothing chosen, Escape, Space, Down.
            string data = GameData.TempFolder();
            System.IO.File.WriteAllText(System.IO.Path.Combine(data, "PlayerPrefs.json"),
                "{\"ints\": {\"SteamStat_I_UNLOCK_VIRUS\": 1}, \"strings\": {\"SteamStatNames_I\": \"UNLOCK_VIRUS\"}}");
            string spoken = string.Join("\n", StartProgramRun.Run("wait 1\nReturn\nEscape\nwait 1\nSpace\nwait 1\nDown\n", dataFolder: data).spoken) + "\n";
            System.IO.Directory.Delete(data, true);
            Assert.Contains("Confirm. Outbreak Mode. ", spoken);
            Assert.Contains("Confirm. 3 items.\nMain Menu\n", spoken);
            Assert.DoesNotContain("Outbreak Missions", spoken);
            Assert.EndsWith("New game, 1 of 11\n", spoken);
        }

        [Fact]
        public void Outbreak_lists_todays_missions_and_a_chosen_one_goes_on_to_its_loadouts()
        {
            // New game, Outbreak, the last mission listed, Continue.
            string spoken = Play("Down Return Right Right Right Return wait 1 End Up Return wait 1 End Return wait 1");
            Assert.Matches(@"Mission \d, Biosecurity Level: \d+, ", spoken);
            Assert.Contains("Outbreak Loadout", spoken);
            Assert.DoesNotContain("No loadouts available.", spoken);
        }
    }
}
