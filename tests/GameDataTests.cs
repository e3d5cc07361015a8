/*
 * Runs the start program through the quit dialog and the official scenarios list, checking the
 * dialog's spoken texts and that a locked scenario says why it cannot start.
 */
using System.Linq;
using Xunit;

namespace Tests
{
    public class GameDataTests
    {
        [Fact]
        public void The_quit_dialog_is_told_in_its_texts_and_a_locked_official_scenario_says_why_it_does_not_start()
        {
            string[] spoken = StartProgramRun.Run("Down\nUp\nEnd\nReturn\nwait 1\nEscape\nwait 1\n"
                + "Down\nUp\nHome\nReturn\nwait 1\nRight\nRight\nRight\nRight\nReturn\nwait 1\nRight\nwait 0.5\nHome\nwait 0.5\nReturn\nwait 1\n").spoken;
            Assert.Contains("Confirmation. Quit. Are you sure?. Choices: No. Yes.", spoken);
            Assert.Contains("Official Scenarios. 2 available. Left and right arrows cycle. Enter plays. Space reads details.", spoken);
            // The locked reason must be the very last line spoken.
            Assert.Equal("Long Summer, locked. Win an unlocked scenario to unlock it.", spoken.Last());
        }
    }
}
