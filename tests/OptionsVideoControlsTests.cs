using Xunit;

namespace Tests
{
    /// <summary>Options pages played through the start program: Video's apply and revert, a key rebound on Controls.</summary>
    public class OptionsVideoControlsTests
    {
        [Fact]
        public void A_video_change_applied_then_reverted_comes_back_to_the_old_value()
        {
            // Options, Video, Vertical sync one step on, Apply (Space), Revert (the overlay's last row), Video again.
            string spoken = SceneTests.Play("o Return Down Down Down Return Down Down Down Down Right Space wait 1 End Return wait 1 Down Down Down Return Down Down Down Down");
            Assert.Contains("Vertical sync, on, every frame", spoken);
            Assert.EndsWith("Vertical sync, off, toggle, 5 of 10\n", spoken);
        }

        [Fact]
        public void A_key_rebound_on_controls_and_applied_is_in_the_key_map_when_options_open_again()
        {
            // Options, Controls, Move Down takes K, Apply controls, leave Options, Controls again.
            string spoken = SceneTests.Play("o Return Down Down Down Down Return Down Down Down Down Down Down Return k wait 0.5 End Up Return Backspace Backspace o Return Down Down Down Down Return Down Down Down Down Down Down");
            Assert.EndsWith("Move Down, K, alternate S, 7 of 21\n", spoken);
        }
    }
}
