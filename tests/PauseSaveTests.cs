using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
    public class PauseSaveTests
    {
        /// <summary>NewGameTests' Classic game up to its start in Canada (the disease named "Pest"), then very fast.</summary>
        const string ClassicGame =
            "Down\nReturn\nReturn\nDown\nReturn\nEnd\nReturn\nEnd\nReturn\nDown\nReturn\nEnd\nReturn\n" +
            "Down\nReturn\nshift+p\ne\ns\nt\nReturn\nDown\nDown\nReturn\n" + "Down\nReturn\nReturn\n" + "alt+F3\nalt+F3\n";

        static int[] Days(IEnumerable<string> spoken) =>
            spoken.Select(l => Regex.Match(l, @"^Day (\d+)$")).Where(m => m.Success).Select(m => int.Parse(m.Groups[1].Value)).ToArray();

        [Fact]
        public void A_game_saved_from_the_pause_menu_continues_from_the_main_menu_on_its_day_with_its_disease_and_trait()
        {
            // Evolve Air 1; slow down to a pause (a popup may have paused the game already), DNA and stats,
            // a wait for a mutation popup to close (it would take the Escape); Escape; Save, the new slot; Quit to menu, Yes;
            // Continue a saved game, slot 1; DNA and stats (still paused); the day; the disease
            // screen (on Overview), Transmissions and its evolved traits.
            List<string> spoken = StartProgramRun.Run(ClassicGame + "wait 25\nctrl+Tab\nctrl+Tab\nRight\nDown\nReturn\nctrl+Tab\n" +
                "alt+F2\nalt+F2\nalt+F2\nF2\nF3\nwait 3\nEscape\nDown\nReturn\nDown\nReturn\nEnd\nReturn\nEnd\nReturn\n" +
                "Down\nDown\nReturn\nDown\nReturn\nF2\nF3\nF6\nF7\nctrl+Tab\nctrl+Tab\nRight\nTab\nDown\n").spoken.ToList();
            string all = string.Join("\n", spoken);
            Assert.Contains("Evolved Air 1. Cost 9 DNA.", spoken);
            // The load page lists the save by the day it was made on.
            int loaded = spoken.FindIndex(l => l.StartsWith("Slot 1, Pest, day ", StringComparison.Ordinal));
            int menu = spoken.LastIndexOf("Main Menu"); // quit to after the trait was evolved
            Assert.True(menu > spoken.IndexOf("Evolved Air 1. Cost 9 DNA.") && loaded > menu, all);
            int saved = int.Parse(Regex.Match(spoken[loaded], @"day (\d+),").Groups[1].Value);

            // The loaded game: the same day, DNA and figures (the bubbles that faded or were popped
            // replayed too), Pest, Air 1 evolved.
            List<string> after = spoken.Skip(loaded).ToList();
            string[] Figures(IEnumerable<string> lines) => lines.Where(l => Regex.IsMatch(l, @"^\d+ DNA$|percent infected\.")).Take(2).ToArray();
            Assert.Equal(Figures(spoken.Skip(spoken.LastIndexOf("Game paused."))), Figures(after));
            Assert.InRange(Days(after).First(), saved, saved + 1);
            Assert.Contains(after, l => l.StartsWith("Pest. Infectiousness", StringComparison.Ordinal));
            Assert.Contains(after, l => l.StartsWith("Evolved Transmissions. 1 items", StringComparison.Ordinal));
            Assert.Contains(after, l => l.StartsWith("Air 1, evolved", StringComparison.Ordinal));
        }

        [Fact]
        public void A_save_that_fails_to_load_over_a_running_game_is_not_announced_as_loaded()
        {
            string data = Path.Combine(Path.GetTempPath(), "game-run-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(data, "Saves"));
            // A save of this version with its header alone: it is listed, and the load finds no disease.
            var save = new DataSerializer();
            save.Put(ISaves.SaveVersion); save.Put(new[] { "diseaseName", "Old Pox" });
            File.WriteAllBytes(Path.Combine(data, "Saves", "save4.sav"), save.GetBytes());
            try
            {
                // Escape; Save, whose page lists the save before the new slot, and Escape; Load; the slot,
                // Enter to arm it and Enter again to abandon the running game.
                List<string> spoken = StartProgramRun.Run(ClassicGame + "wait 3\nEscape\nDown\nReturn\nDown\nDown\nEscape\n" +
                    "Down\nDown\nReturn\nEnd\nReturn\nReturn\n", dataFolder: data).spoken.ToList();
                Assert.Contains("Save 4, 1 of 4", spoken);
                Assert.Contains("New save, 2 of 4", spoken);
                Assert.Contains("Loading slot 4, Old Pox failed. The game did not start.", spoken);
            }
            finally
            {
                Directory.Delete(data, true);
            }
        }

        [Fact]
        public void Restart_from_the_pause_menu_starts_the_same_disease_afresh_from_the_start_country()
        {
            // Escape, the day; Restart, Yes; Canada; the day and the disease.
            List<string> spoken = StartProgramRun.Run(ClassicGame + "wait 3\nEscape\nF6\nDown\nDown\nDown\nReturn\nEnd\nReturn\nDown\nReturn\nReturn\nF6\nF7\n").spoken.ToList();
            string all = string.Join("\n", spoken);
            int pause = spoken.IndexOf("Pause");
            Assert.True(Days(spoken.Skip(pause)).First() > 0, all);

            List<string> after = spoken.Skip(spoken.IndexOf("Restart, 3 of 4")).ToList();
            int select = after.FindIndex(l => l.StartsWith("Select starting country.", StringComparison.Ordinal));
            Assert.True(select > 0 && after.FindIndex(l => l.Contains("orld. 6 countries.")) > select, all); // the HUD, once started
            Assert.Equal(0, Days(after).First());
            Assert.Contains(after, l => l.StartsWith("Pest. Infectiousness", StringComparison.Ordinal));
        }
    }
}
