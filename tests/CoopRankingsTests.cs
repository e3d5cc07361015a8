/*
 * Three xUnit tests. The first drives a practice co-op game object directly for five days and
 * checks that each disease's local record agrees with its co-op split into controlled and
 * uncontrolled infected. The other two replay key scripts through StartProgramRun.Run and check
 * the spoken lines and the error text: one for the scores page's mode filter and its rank request,
 * and one for the chat keys in a game that has no chat.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;
using DT = Disease.EDiseaseType;

namespace Tests
{
    /// <summary>The co-op game's day, the scores page's multiplayer rankings and the chat keys.</summary>
    public class CoopRankingsTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test and disposes it afterwards, so every test ends
        /// with the network cleanup of a fresh NetworkTests.
        /// </summary>
        public void Dispose() => new NetworkTests().Dispose();

        [Fact]
        public void A_practice_coop_game_runs_its_days_on_the_coop_records_and_public_order()
        {
            // The cast throws if VersusGame returns anything other than a CooperativeGame for the
            // CoopMP type.
            var game = (CooperativeGame)NetworkTests.VersusGame(practice: true, IGame.GameType.CoopMP);
            game.ChooseCountry("usa", false);
            for (int day = 0; day < 5; day++)
                game.AdvanceDay();

            // Five AdvanceDay calls give a DiseaseTurn of 5, so each call must move the turn by
            // exactly one from zero.
            Assert.Equal(5, game.world.DiseaseTurn);
            foreach (Disease d in game.world.diseases)
            {
                var local = (CoopLocalDisease)d.nexus.GetLocalDisease(d);
                Assert.True(d.totalInfected > 0);
                // Every infected person must be counted in exactly one of the co-op record's two
                // parts.
                Assert.Equal(local.infectedPopulation, local.coopData._controlledInfected + local.coopData.uncontrolledInfected);
                // The co-op percent is cast to float before the comparison, so the two values are
                // compared as floats.
                Assert.Equal(local.infectedPercent, (float)local.coopData.infectedPercent);
            }
            Country usa = game.world.GetCountry("usa");
            Assert.IsType<CoopCountryData>(((MPCountry)usa).mData);
        }

        [Fact]
        public void The_scores_page_steps_its_mode_filter_with_the_arrows_and_asks_for_the_players_own_multiplayer_ranks()
        {
            // Each space-separated key goes on its own line, and the trailing newline ends the
            // last one.
            string keys = string.Join("\n", "End Up Up Up Up Up Return End Up Return Home Down Return Down Down Right Right Left".Split(' ')) + "\n";
            (string[] spoken, string errors) = StartProgramRun.Run(keys);

            Assert.Contains("Mode, Classic, 2 of 16", spoken);
            // The last three spoken lines come from Right, Right, Left: two steps forward and one
            // back land on the value two positions earlier.
            Assert.Equal(new[] { "Mode, Speed Run", "Mode, Official scenarios", "Mode, Speed Run" }, spoken[^3..]);
            Assert.Contains("mpstats/ranktable", errors);
            Assert.Contains("type=coop&difficulty=2", errors);
            // The ranks request must ask for 100 rows and must not ask for zero.
            Assert.Contains("&count=100&", errors);
            Assert.DoesNotContain("&count=0&", errors);
        }

        [Fact]
        public void In_a_game_without_chat_F10_and_slash_both_say_so()
        {
            string game = "Down Return Return Down Return End Return End Return Down Return End Return Down Return shift+p e s t Return Down Down Return Down Return Return";
            (string[] spoken, _) = StartProgramRun.Run(string.Join("\n", game.Split(' ')) + "\nwait 3\nF10\n/\n");

            // Each key says it (a DNA bubble may be spoken between them).
            Assert.Equal(2, spoken.Count(l => l == "Chat is only available in a match against another player."));
        }
    }
}
