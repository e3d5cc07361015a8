using System;
using Xunit;

namespace Tests
{
    public class MultiplayerLobbyTests
    {
        [Fact]
        public void Multiplayer_reaches_the_mode_page_and_its_lobby_where_a_quick_match_searches_until_cancelled_and_the_plague_editor_opens_and_closes()
        {
            string[] spoken = StartProgramRun.Run(string.Join("\n",
                "Down Down Down Return", "wait 1", "Right", "wait 1", "Left", "wait 1", "Left Return", "wait 1", // Multiplayer, co-op, versus and back
                "Down Down Down Down Down Down Down Return", "wait 1",                                // Find a quick match
                "Down Down Down Down Return", "wait 1", "Home Return", "wait 1",                    // Edit my plague, Finish and close
                "End Up Up Return", "wait 1", "Up Up Up Up Up Return", "wait 1",                   // Stop searching, Invite a friend
                "Down Return", "wait 1", "End Return", "wait 1", "Escape", "wait 1", "End Up Return", "wait 1", "Escape", "wait 1")
                .Replace(' ', '\n').Replace("wait\n", "wait ") + "\n").spoken;
            int at = 0;
            foreach (string line in new[] { "Multiplayer", "Co-op. Team up with a friend against a cure.", "Versus. Race a rival disease for the world's population.",
                "Multiplayer Lobby", "Searching for an opponent.", "Plague Editor", "Plague editor closed. Bacteria, no genes chosen yet. You can ready up now.", "Lobby. Set up your plague, then press Enter on Ready up.",
                "Waiting for your friend to join.", "Confirmation. No friends to invite. None of your Steam friends can be invited.. Choices: OK.",
                "Lobby. Set up your plague, then press Enter on Ready up.", "Multiplayer", "Main Menu" })
            {
                at = Array.IndexOf(spoken, line, at) + 1;
                Assert.True(at > 0, "not spoken in this order: " + line);
            }
        }
    }
}
