/*
 * Drives the multiplayer menus from the main menu with a key script and checks the spoken lines.
 * Each step is a run of space-separated keys. The spaces become newlines, and "wait\n" is turned
 * back into "wait " so each wait keeps its count. The second test seeds a progress file in a
 * temporary data folder before the run.
 */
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
            // at moves past each match, so every expected line is looked for only after the
            // previous one. A miss returns -1, which sets at to 0 and fails the assert with that
            // line's text.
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

        [Fact]
        public void The_plague_editors_empty_choice_empties_a_gene_slot_and_the_count_names_the_genes_listed()
        {
            // One gene unlocked in the kept progress; practice lobby, Edit my plague, Gene slot 1, DNA Surge, Leave this slot empty, Finish.
            string data = GameData.TempFolder();
            System.IO.File.WriteAllText(System.IO.Path.Combine(data, "PlayerPrefs.json"),
                "{\"ints\": {\"SteamStat_I_GENE_gene_dna_surge\": 1}, \"strings\": {\"SteamStatNames_I\": \"GENE_gene_dna_surge\"}}");
            string spoken = string.Join("\n", StartProgramRun.Run(string.Join("\n",
                "Down Down Down Return", "wait 1", "Right Left Right Left Down Return", "wait 1", "Down Down Down Down Down Down Down Down Down Down Return", "wait 1",
                "Down Return", "wait 1", "Down Down Down Return", "wait 1", "Down Down Down Down Return", "wait 1", "Up Return", "wait 1", "End", "Home Return", "wait 1")
                .Replace(' ', '\n').Replace("wait\n", "wait ") + "\n", dataFolder: data).spoken) + "\n";
            // The folder is deleted before the asserts, so a failing assert does not leave it
            // behind.
            System.IO.Directory.Delete(data, true);
            Assert.Contains("DNA Surge is now in gene slot 1.\nLeave this slot empty, 6 of 12\nGene slot 1 is now empty.\n", spoken);
            Assert.Contains("Unlocked, 1 of 5 genes, 12 of 12\n", spoken);
            Assert.Contains("Plague editor closed. Bacteria, no genes chosen yet. You can ready up now.", spoken);
        }
    }
}
