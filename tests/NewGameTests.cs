using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using PlagueIncAccess;
using PlagueIncAccess.Config;
using PlagueIncAccess.Input;
using PlagueIncAccess.Menu;
using PlagueIncAccess.Plugin.Binders;
using PlagueIncAccess.ScreenReader;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class NewGameTests
    {
        /// <summary>
        /// Main menu (an unknown key skipped) → New game → Classic → Bacteria → genes → Casual → "Pest" → Canada,
        /// then the disease screen with no DNA: Enter on Air 1, Tab to the evolved list, back; then the
        /// HUD: the day, infected and dead, the disease; very fast for a few seconds; the same again;
        /// Tab to the next continent.
        /// </summary>
        const string Keys =
            "Down\nno such key\nReturn\nReturn\nDown\nReturn\nEnd\nReturn\nEnd\nReturn\nDown\nReturn\nEnd\nReturn\n" +
            "Down\nReturn\nshift+p\ne\ns\nt\nReturn\nDown\nDown\nReturn\n" +
            "Down\nReturn\nReturn\n" + "ctrl+Tab\nctrl+Tab\nRight\nDown\nReturn\nTab\nctrl+Tab\n" +
            "F6\nF3\nF7\nalt+F3\nalt+F3\nwait 10\nF6\nF3\nDown\nTab\n";

        [Fact]
        public void A_classic_game_set_up_from_the_keyboard_passes_its_days_on_the_HUD()
        {
            var (lines, errors) = StartProgramRun.Run(Keys);
            List<string> spoken = lines.ToList();
            string output = string.Join("\n", spoken);
            Assert.Contains("\"no such key\"; skipped", errors);

            // Each step's screen, in order.
            int at = 0;
            foreach (string step in new[] { "Main menu. ", "New game, 1 of ", "Game mode. ", "Disease type. 14 diseases.", "Bacteria selected.", "Genes screen.",
                "Difficulty. 4 levels.", "Casual selected.", "Current name: Bacteria.", "Saved. Name is Pest.",
                "Select starting country. 6 countries, grouped by continent.", "Canada picked.", "Starting in Canada.",
                "Game world. 6 countries.", "Pest. Infectiousness" })
            {
                int found = spoken.FindIndex(at, l => l.StartsWith(step, StringComparison.Ordinal));
                Assert.True(found >= 0, "not spoken after line " + at + ": " + step + "\n" + output);
                at = found + 1;
            }

            // The disease screen: the refused evolve is not spoken as done, and Tab lists the evolved (none).
            Assert.Contains("Cannot evolve Air 1. 0 DNA available.", spoken);
            Assert.DoesNotContain(spoken, l => l.StartsWith("Evolved Air 1", StringComparison.Ordinal));
            Assert.Contains(spoken, l => l.StartsWith("Evolved Transmissions. 0 items.", StringComparison.Ordinal));

            // F6 and F3 twice: the day moves on and more people are infected.
            int hud = spoken.FindIndex(l => l.StartsWith("Game world.", StringComparison.Ordinal));
            int[] days = spoken.Skip(hud).Select(l => Regex.Match(l, @"^Day (\d+)$")).Where(m => m.Success).Select(m => int.Parse(m.Groups[1].Value)).ToArray();
            long[] infected = spoken.Select(l => Regex.Match(l, @"^[\d.]+ percent infected\. ([\d,]+) infected\.")).Where(m => m.Success)
                .Select(m => long.Parse(m.Groups[1].Value.Replace(",", ""))).ToArray();
            Assert.True(days.Length >= 2 && days.Last() > days.First(), "days: " + string.Join(", ", days));
            Assert.Equal(2, infected.Length);
            Assert.True(infected[1] > infected[0], "infected: " + string.Join(", ", infected));

            // The countries are listed by continent: Tab goes from North America to South America.
            Assert.Contains(spoken, l => Regex.IsMatch(l, @"^Canada, .*1 of 6$"));
            Assert.Contains(spoken, l => Regex.IsMatch(l, @"^Argentina, .*3 of 6$"));
        }

        [Fact]
        public void A_key_bound_on_the_active_screen_reaches_binders_listening_on_the_input_once_while_that_screen_is_active()
        {
            var core = new AccessibilityCore(new AccessibilityConfig(), new IScreenReaderBackend[] { new RecordingReader("R") });
            var heard = new List<LogicalAction>();
            core.Input.OnAction += a => core.DispatchAction(a); // as the layer joins them
            core.Input.OnAction += heard.Add;
            var other = new AccessibleScreen("Other", core.Speech, core.Input);
            var screen = new AccessibleScreen("Disease", core.Speech, core.Input);
            DefaultKeyMap.Apply(screen);
            screen.Context.Bind(KeyCode.RightArrow, LogicalAction.NextLocalTab);
            screen.AddItem(new AccessibleItem("Air 1"));
            screen.AddItem(new AccessibleItem("Water 1", onActivate: () => core.SetActiveScreen(other)));
            core.SetActiveScreen(screen);

            Assert.True(core.OnKey(new KeyChord(KeyCode.RightArrow, false)));
            Assert.True(core.OnKey(new KeyChord(KeyCode.DownArrow, false)));
            Assert.Equal("Air 1", screen.Current.Label); // moved once, not again through the dispatch
            Assert.Equal(new[] { LogicalAction.NextLocalTab, LogicalAction.MoveNext }, heard);

            core.OnKey(new KeyChord(KeyCode.DownArrow, false));
            core.OnKey(new KeyChord(KeyCode.Return, false)); // opens the other screen
            Assert.Same(other, core.ActiveScreen);
            Assert.Equal(new[] { LogicalAction.NextLocalTab, LogicalAction.MoveNext, LogicalAction.MoveNext }, heard);
        }
    }
}
