using System.Linq;
using Xunit;

namespace Tests
{
    public class StartTests
    {
        [Fact]
        public void The_program_starts_on_the_main_menu_the_layer_announces_and_keys_from_its_input_drive_it()
        {
            var (spoken, errors) = StartProgramRun.Run("Down\nno such key\nReturn\n", timeoutMs: 60000);

            // Standard output carries only what the screen reader stand-in was given to speak.
            Assert.Matches(@"^Main menu\. \d+ options\. ", spoken.First(l => l.StartsWith("Main menu.")));
            Assert.Contains("New game, 1 of ", string.Join("\n", spoken));
            Assert.StartsWith("Game mode. ", spoken.Last());
            Assert.Contains("\"no such key\"; skipped", errors);
        }
    }
}
