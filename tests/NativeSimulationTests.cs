/*
 * Checks the native simulation library as the game calls it: its own self tests, the memory layout
 * of every record passed across the boundary, and days played in single-player, simian flu, cure
 * mode and versus. TestGame sets up the global game manager and clears it again, so games must not
 * overlap. Tests move people with TransferPopulation before they advance days, and
 * AssertPeopleAddUp then checks that the totals are kept.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using Xunit;
using PopType = Country.EPopulationType;

namespace Tests
{
    /// <summary>The replacement native simulation library (stubs/PlagueNative) as the game calls it.</summary>
    public class NativeSimulationTests
    {
        /// <summary>
        /// These exports report the library's own view of a record by type name: its total size,
        /// its number of fields and the byte offset of a named field.
        /// </summary>
        [DllImport("PlagueExternal")] static extern int PlagueRecordSize(string record);
        [DllImport("PlagueExternal")] static extern int PlagueFieldCount(string record);
        [DllImport("PlagueExternal")] static extern int PlagueFieldOffset(string record, string field);

        /// <summary>A game on the shipped world, started in its first country; cleared on dispose.</summary>
        sealed class TestGame : IDisposable
        {
            /// <summary>
            /// Captured on construction so that Dispose can restore the resource root, which the
            /// constructor may replace.
            /// </summary>
            readonly string oldRoot = UnityEngine.Resources.RootPath;
            public readonly IGame Game;
            public World World => World.instance;

            public TestGame(bool versus = false, Disease.EDiseaseType type = Disease.EDiseaseType.BACTERIA, string country = null)
            {
                // When there is no Data folder under the current root, resources are read from the
                // checkout instead.
                if (!Directory.Exists(Path.Combine(oldRoot, "Data")))
                {
                    UnityEngine.Resources.RootPath = Checkout.Resources;
                }
                CGameManager.InitialiseGame(versus ? IGame.GameType.VersusMP : IGame.GameType.Classic);
                Game = CGameManager.game;
                Game.CreateGame();
                // A versus game needs both diseases added and placed on the first country before
                // StartGame. A single-player game picks a disease and then a country, which
                // defaults to the first.
                if (versus)
                {
                    Game.AddDisease("A", Disease.EDiseaseType.BACTERIA);
                    Game.AddDisease("B", Disease.EDiseaseType.BACTERIA);
                    World.diseases.ForEach(d => World.SetNexus(d, World.countries[0]));
                    Game.StartGame();
                }
                else
                {
                    ((StandardGame)Game).ChooseDisease("Test", type);
                    Game.ChooseCountry(country ?? World.countries[0].id, false);
                }
            }

            public SPDisease MyDisease => (SPDisease)Game.GetMyDisease();

            public void Day()
            {
                // The two game classes each define their own AdvanceDay, so the cast picks the one
                // for the running game.
                if (Game is StandardGame sp) sp.AdvanceDay(); else ((MultiplayerGame)Game).AdvanceDay();
            }

            public void Dispose()
            {
                CGameManager.ClearGame();
                UnityEngine.Resources.RootPath = oldRoot;
            }
        }

        /// <summary>
        /// Sends Console.Error to a buffer while action runs and restores the old writer even if
        /// action throws. Returns everything that was written.
        /// </summary>
        static string CaptureLog(Action action)
        {
            TextWriter old = Console.Error;
            var log = new StringWriter();
            Console.SetError(log);
            try { action(); } finally { Console.SetError(old); }
            return log.ToString();
        }

        /// <summary>Nobody is lost or made up: the healthy, every disease's own infected and the dead add up.</summary>
        static void AssertPeopleAddUp(World world)
        {
            foreach (Country c in world.countries)
                Assert.Equal(c.originalPopulation, c.healthyPopulation + c.localDiseases.Sum(ld => ld.controlledInfected + ld.zombie) + c.deadPopulation);
        }

        [Fact]
        public void The_library_self_tests_of_both_game_families_log_every_check_as_succeeded()
        {
            string log = CaptureLog(() => { SPDisease.TestLibrary(); MPDisease.TestLibrary(); });
            // Clears the diseases that the multiplayer self test left set in the external layer.
            MPDiseaseExternal.SetDiseases(null);

            Assert.DoesNotContain("FAIL", log);
            // Tests numbered 0 to 30 make 31 disease lines, and the total of 47 allows 16 other
            // SUCCEED lines.
            for (int i = 0; i <= 30; i++) Assert.Contains("DISEASE TEST " + i + " SUCCEED", log);
            Assert.Equal(31 + 16, Regex.Matches(log, "SUCCEED").Count);
            Assert.Contains("POP: 7124543991", log);
        }

        [Fact]
        public void Every_record_the_game_pins_has_the_same_layout_in_the_library()
        {
            Type[] records = { typeof(SPDiseaseData), typeof(SPCountryData), typeof(SPLocalDiseaseData), typeof(MPDiseaseData),
                typeof(MPCountryData), typeof(MPLocalDiseaseData), typeof(CoopCountryData), typeof(CoopLocalDiseaseData) };
            foreach (Type t in records)
            {
                FieldInfo[] fields = t.GetFields(BindingFlags.Public | BindingFlags.Instance);
                // Marshal gives the managed layout. Size, field count and each field's offset must
                // equal the library's values, and a failing field is named in the message.
                Assert.Equal(Marshal.SizeOf(t), PlagueRecordSize(t.Name));
                Assert.Equal(fields.Length, PlagueFieldCount(t.Name));
                foreach (FieldInfo f in fields)
                    Assert.True((int)Marshal.OffsetOf(t, f.Name) == PlagueFieldOffset(t.Name, f.Name), t.Name + "." + f.Name);
            }
        }

        [Fact]
        public void A_day_infects_more_people_and_once_the_disease_is_lethal_it_kills_some()
        {
            using var game = new TestGame();
            SPDisease d = game.MyDisease;
            // Ten thousand people in the nexus are moved from healthy to infected, and one day
            // must push the count past 10001.
            d.nexus.TransferPopulation(10000, PopType.HEALTHY, d, PopType.INFECTED);

            game.Day();
            Assert.True(d.GetLocalDisease(d.nexus).allInfected > 10001);
            // The disease total must equal the sum of its local infected over every country.
            Assert.Equal(game.World.countries.Sum(c => d.GetLocalDisease(c).allInfected), d.totalInfected);
            Assert.Equal(0, d.totalDead); // the shipped bacteria has no lethality
            Assert.False(d.diseaseNoticed); // nor symptoms

            // Raising the lethality cap makes the next day kill. All the deaths are in the nexus,
            // the only place with infected people.
            d.globalLethalityMax = 20;
            game.Day();
            Assert.True(d.totalDead > 0);
            Assert.Equal(d.nexus.deadPopulation, d.totalDead);
            Assert.True(d.diseaseNoticed);
            AssertPeopleAddUp(game.World);
        }

        [Fact]
        public void In_simian_flu_the_apes_catch_it_from_the_people_and_the_world_totals_count_them()
        {
            using var game = new TestGame(type: Disease.EDiseaseType.SIMIAN_FLU, country: "brazil");
            SPDisease d = game.MyDisease;
            d.nexus.TransferPopulation(100000, PopType.HEALTHY_SUSCEPTIBLE, d, PopType.INFECTED);
            for (int i = 0; i < 5; i++) game.Day();

            LocalDisease brazil = d.GetLocalDisease(d.nexus);
            Assert.True(brazil.apeInfectedPopulation > 0);
            // Brazil's apes number 200000 in all, so for example 5000 infected gives
            // apeTotalInfectedPerc 0.025, compared to five decimals.
            Assert.Equal(200000, brazil.apeHealthyPopulation + brazil.apeInfectedPopulation + brazil.apeDeadPopulation);
            Assert.Equal(brazil.apeInfectedPopulation, (long)d.apeTotalInfected);
            Assert.Equal(brazil.apeInfectedPopulation / 200000f, d.apeTotalInfectedPerc, 5);
        }

        [Fact]
        public void Days_replay_the_same_from_the_same_seed()
        {
            long[] Run()
            {
                // Unity's random is reseeded before each run, so both runs must give identical
                // infected, dead and DNA totals.
                UnityEngine.Random.InitState(1234);
                using var game = new TestGame();
                SPDisease d = game.MyDisease;
                d.nexus.TransferPopulation(10000, PopType.HEALTHY, d, PopType.INFECTED);
                d.globalLethalityMax = 20;
                for (int i = 0; i < 3; i++) game.Day();
                return new[] { d.totalInfected, d.totalDead, d.evoPoints };
            }
            Assert.Equal(Run(), Run());
        }

        [Fact]
        public void In_cure_mode_vaccine_research_grows_once_development_has_begun()
        {
            using var game = new TestGame();
            SPDisease d = game.MyDisease;
            // The disease is switched to cure mode after setup, with six months set for vaccine
            // development.
            d.diseaseType = Disease.EDiseaseType.CURE;
            d.vaccineDevMonths = 6;
            d.nexus.TransferPopulation(200000, PopType.HEALTHY, d, PopType.INFECTED);

            game.Day(); // the outbreak is seen; with no knowledge time needed development starts
            Assert.True(d.diseaseNoticed);
            Assert.Equal(Disease.EVaccineProgressStage.VACCINE_DEVELOPMENT, d.vaccineStage);
            float before = d.globalCureResearch;

            game.Day();
            Assert.True(d.globalCureResearch > before);
            // cureCompletePercent is a fraction, so it must lie strictly between 0 and 1.
            Assert.True(d.cureCompletePercent > 0 && d.cureCompletePercent < 1);
            // In cure mode, people are also moved to the recovered population.
            Assert.True(game.World.countries.Sum(c => c.healthyRecoveredPopulation) > 0);
        }

        [Fact]
        public void A_versus_day_spreads_both_diseases_and_each_kills_in_the_shared_country()
        {
            using var game = new TestGame(versus: true);
            foreach (Disease d in game.World.diseases)
            {
                d.nexus.TransferPopulation(50000, PopType.HEALTHY, d, PopType.INFECTED);
                d.globalLethalityMax = 20;
            }

            game.Day();
            game.Day();
            foreach (Disease d in game.World.diseases)
            {
                // Each disease must have grown beyond the 50000 it was given and killed someone.
                // Its name is shown when this fails.
                Assert.True(d.totalControlledInfected > 50000, d.name);
                Assert.True(d.totalKilled > 0, d.name);
            }
            // Both diseases start in country 0, so that country's dead equal the two diseases'
            // kills added together.
            Assert.Equal(game.World.diseases.Sum(d => d.totalKilled), game.World.countries[0].deadPopulation);
            AssertPeopleAddUp(game.World);

            // Later a disease's own patients run short and those it shares with the other die too.
            for (int day = 0; day < 100; day++)
                game.Day();
            // After a hundred more days, the healthy, infected and dead counts must still add up
            // in every country.
            AssertPeopleAddUp(game.World);
        }
    }
}
