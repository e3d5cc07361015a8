/*
 * Whole-game checks of how the HUD ties into the simulation. Two tests drive a Classic game object
 * directly, checking that a free mutation happens on a day and that bubbles on the map can be
 * popped. The rest feed a key script through StartProgramRun and search the lines the screen
 * reader spoke. NewGame brings a fresh game to the HUD, and each test appends its own keys. When
 * an anchor line is missing, the asserts print every spoken line.
 */
using System;
using System.Linq;
using Accessibility;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class HudJoinsTests
    {
        /// <summary>Main menu → a Classic Bacteria game named "Pest" started in Canada, on the HUD.</summary>
        const string NewGame =
            "Down\nReturn\nReturn\nDown\nReturn\nEnd\nReturn\nEnd\nReturn\nDown\nReturn\nEnd\nReturn\n" +
            "Down\nReturn\nshift+p\ne\ns\nt\nReturn\nDown\nDown\nReturn\nDown\nReturn\nReturn\n";

        [Fact]
        public void A_day_whose_model_trips_the_mutation_flag_mutates_a_symptom_for_free()
        {
            using var g = new ClassicGame();
            Disease d = g.ChooseBacteria();
            g.Game.ChooseCountry("canada", false);
            // With a trigger this low, the first day's model trips the mutation flag, so the day
            // alone, with no DNA spent, evolves a symptom.
            d.mutationTrigger = 0.01f;

            g.Game.AdvanceDay();

            // Assert.Single checks that exactly one tech was evolved and returns it, and that tech
            // must be one of the two symptoms listed.
            Assert.Contains(Assert.Single(d.techEvolved), new[] { "nausea", "coughing" });
            Assert.Contains(g.World.popupMessages, p => p.diseases.Contains(d));
        }

        [Fact]
        public void F1_pops_the_bubbles_on_the_map_and_their_DNA_is_the_players()
        {
            using var g = new ClassicGame();
            Disease d = g.ChooseBacteria();
            g.Game.ChooseCountry("canada", false);
            // A real manager component is used so that PopBonusBubbles can find the bubble in its
            // mpBonuses list. The finally block destroys it even when an assert fails.
            var map = new GameObject("InterfaceManager").AddComponent<CInterfaceManager>();
            try
            {
                BonusObject bubble = BonusObject.CreateBonus(BonusIcon.EBonusIconType.DNA, d);
                bubble.Initialise(new BonusIcon(d, g.Country("canada"), BonusIcon.EBonusIconType.DNA), null, Vector3.zero);
                map.mpBonuses.Add(bubble);
                int before = d.evoPoints;

                // PopBonusBubbles returns how many bubbles it popped, and only one was added.
                Assert.Equal(1, AccessibilityMgr.PopBonusBubbles());
                Assert.True(d.evoPoints > before, "DNA " + before + " -> " + d.evoPoints);
            }
            finally { UnityEngine.Object.DestroyImmediate(map.gameObject); }
        }

        [Fact]
        public void A_HUD_country_row_follows_the_days_and_Enter_opens_its_panel_with_cure_funding_and_rank()
        {
            // The 20-step wait lets days pass between the two readings of the Canada row. Return
            // then opens its panel, and the nine Downs read through the panel's lines.
            string[] spoken = StartProgramRun.Run(NewGame + "Down\nalt+F3\nalt+F3\nwait 20\nDown\nUp\nReturn\n" + string.Concat(Enumerable.Repeat("Down\n", 9))).spoken;
            // Only lines after "Starting in Canada." count, and the row is recognised by its
            // "Canada, " start and its ", 1 of 6" position.
            string[] canada = spoken.SkipWhile(l => l != "Starting in Canada.").Where(l => l.StartsWith("Canada, ", StringComparison.Ordinal) && l.EndsWith(", 1 of 6", StringComparison.Ordinal)).ToArray();
            Assert.Equal(2, canada.Length);
            Assert.Equal("Canada, clean, 1 of 6", canada[0]);
            // The second reading must show an infected percentage, which proves the row changed as
            // the days passed.
            Assert.Matches(@"^Canada, [\d.]+% infected, 1 of 6$", canada[1]);
            int panel = Array.IndexOf(spoken, "Country Panel");
            Assert.True(panel >= 0, string.Join("\n", spoken));
            Assert.Contains(spoken.Skip(panel), l => l.StartsWith("Cure funding, 0%", StringComparison.Ordinal));
            Assert.Contains(spoken.Skip(panel), l => l.StartsWith("Cure rank, 1,", StringComparison.Ordinal));
        }

        [Fact]
        public void Number_keys_on_the_disease_screen_open_and_say_the_tabs_they_name()
        {
            string[] spoken = StartProgramRun.Run(NewGame + "ctrl+Tab\nctrl+Tab\n3\n1\n").spoken;
            int screen = Array.FindIndex(spoken, l => l.StartsWith("Disease evolution, Overview.", StringComparison.Ordinal));
            Assert.True(screen >= 0, string.Join("\n", spoken));
            // Tab names are picked out as single words ending in "s.", so pressing 3 and then 1
            // must say Abilities first and Transmissions second.
            Assert.Equal(new[] { "Abilities.", "Transmissions." }, spoken.Skip(screen).Where(l => l.EndsWith("s.") && !l.Contains(' ')));
        }

        [Fact]
        public void On_the_graphs_Backspace_returns_from_a_series_to_the_series_list_and_then_leaves()
        {
            // q for the world screen, Space for its graphs, Enter on the second series, Backspace twice.
            string[] spoken = StartProgramRun.Run(NewGame + "wait 5\nq\nwait 1\nSpace\nwait 1\nDown\nReturn\nBackspace\nBackspace\nwait 1\n").spoken;
            // Each search starts from the previous hit, so the series view, the series list and
            // the world map must be spoken in that order.
            int series = Array.FindIndex(spoken, l => l.EndsWith(". Backspace returns to the series list.", StringComparison.Ordinal));
            Assert.True(series >= 0, string.Join("\n", spoken));
            int list = Array.FindIndex(spoken, series, l => l.StartsWith("Graphs. 7 series", StringComparison.Ordinal));
            Assert.True(list > series, string.Join("\n", spoken));
            Assert.Contains("World map. 6 countries.", spoken.Skip(list));
        }
    }
}
