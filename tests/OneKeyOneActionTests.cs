/*
 * Checks that one key press does exactly one action. Enter on a focused button clicks it once, and
 * on a disabled button does nothing. Space on the mode page only reads details, and Backspace in
 * the cheats overlay only closes it. The first test drives a MenuScene in-process with simulated
 * keys. The others run the whole program through StartProgramRun with a script of key names and
 * waits, then inspect the spoken lines.
 */
using System;
using System.Linq;
using Accessibility;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class OneKeyOneActionTests
    {
        [Fact]
        public void Enter_on_a_button_clicks_it_once_and_a_disabled_button_not_at_all()
        {
            // The accessibility layer is set up before the scene is built.
            AccessibilityMgr.Initialize();
            using var s = new MenuScene();
            EngineLoop.Step(2);
            Assert.True(AccessibilityMgr.Core.ActiveScreen.TryFocusLabel("How to play"));
            UnityEngine.Input.PressKey(KeyCode.Return);
            // Two frames let the key press be handled and the screen change.
            EngineLoop.Step(2);
            Assert.True(s.HowToPlay.isActive);

            // One click saved one breadcrumb, so one step back is the help page.
            s.UI.GoBack();
            EngineLoop.Step(2);
            Assert.True(s.Help.isActive);

            // The disabled button can still be focused by its label, but Enter must not click it.
            s.Help.buttonHowToPlay.isEnabled = false;
            Assert.True(AccessibilityMgr.Core.ActiveScreen.TryFocusLabel("How to play"));
            UnityEngine.Input.PressKey(KeyCode.Return);
            EngineLoop.Step(2);
            Assert.False(s.HowToPlay.isActive);
        }

        [Fact]
        public void Space_on_the_mode_page_reads_the_details_and_the_game_does_not_start_the_mode()
        {
            // The script moves down, opens the entry, presses Space on the mode page and waits;
            // the run may take up to 60 seconds.
            string[] spoken = StartProgramRun.Run("Down\nReturn\nSpace\nwait 1\n", timeoutMs: 60000).spoken;

            Assert.StartsWith("Game mode, Classic, slider. Classic. The standard game.", spoken.Last());
            // No "Disease type." line means Space did not advance past the mode step.
            Assert.DoesNotContain(spoken, l => l.StartsWith("Disease type.", StringComparison.Ordinal));
        }

        [Fact]
        public void Backspace_in_the_cheats_overlay_closes_it_and_stays_on_the_difficulty_step()
        {
            string[] spoken = StartProgramRun.Run("Down\nReturn\nReturn\nDown\nReturn\nEnd\nReturn\nEnd\nReturn\n" +
                "Down\nDown\nDown\nDown\nDown\nReturn\nDown\nBackspace\nwait 1\nDown\nwait 1\n", timeoutMs: 60000).spoken;

            // Only lines from the first "Cheats" on are checked, so menus read earlier don't
            // count.
            string[] after = spoken.SkipWhile(l => l != "Cheats").ToArray();
            Assert.Contains("Difficulty", after);
            // "New Game" would mean Backspace left the game setup entirely.
            Assert.DoesNotContain("New Game", after);
        }
    }
}
