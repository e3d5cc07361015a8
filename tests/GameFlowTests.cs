/*
 * Checks how a classic game is built and run: the shipped world, the start country, double strain,
 * government actions, events, world import, the expansion checks and the random source.
 * ClassicGame makes games the way the main menu does, so the tests share CGameManager's static
 * game and clear it on dispose before the next one is made. ChooseBacteria sets cheats before the
 * disease, and the tests choose a start country before advancing days or updating events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// A classic game made the way the main menu makes it (CGameManager.CreateGame from the shipped
    /// data), cleared again on Dispose.
    /// </summary>
    sealed class ClassicGame : IDisposable
    {
        public readonly StandardGame Game;
        public World World => Game.world;

        public ClassicGame(IGame.GameType type = IGame.GameType.Classic)
        {
            // The resource root and the game type are static settings read by CreateGame, so they
            // are set first.
            Resources.RootPath = Checkout.Resources;
            CGameManager.gameType = type;
            CGameManager.CreateGame(null);
            // The cast throws if the game type creates some other kind of game.
            Game = (StandardGame)CGameManager.game;
        }

        /// <summary>The bacteria the setup screen adds, with the cheats chosen before it.</summary>
        public Disease ChooseBacteria(params Disease.ECheatType[] cheats)
        {
            // Cheats go in first, so choosing the disease afterwards applies them to it.
            Game.ChooseCheats(cheats);
            Game.ChooseDisease("Test plague", Disease.EDiseaseType.BACTERIA);
            return Game.GetMyDisease();
        }

        public Country Country(string id) => World.GetCountry(id);

        /// <summary>
        /// Clears CGameManager's static game so the next test starts without it.
        /// </summary>
        public void Dispose() => CGameManager.ClearGame();
    }

    public class GameFlowTests
    {
        [Fact]
        public void A_new_classic_game_builds_the_shipped_world_and_waits_for_its_setup()
        {
            using var g = new ClassicGame();

            Assert.Same(World.instance, g.World);
            Assert.Equal(IGame.GameState.Setup, g.Game.CurrentGameState);
            // The shipped world has these six countries in this order, numbered 0 to 5.
            Assert.Equal(new[] { "usa", "canada", "brazil", "argentina", "france", "germany" }, g.World.countries.Select(c => c.id));
            Assert.Equal(Enumerable.Range(0, 6), g.World.countries.Select(c => c.countryNumber));
            Assert.Equal(g.World.countries.Sum(c => c.originalPopulation), g.World.totalPopulation);
            Assert.All(g.World.countries, c => Assert.Equal(c.originalPopulation, c.healthyPopulation));
            Assert.All(g.World.countries, c => Assert.True(c.airportStatus && c.portStatus && c.borderStatus));
        }

        [Fact]
        public void Choosing_the_start_country_starts_the_days_with_the_disease_there()
        {
            using var g = new ClassicGame();
            Disease d = g.ChooseBacteria();
            Assert.NotEmpty(d.technologies);

            // An unknown id is ignored, and the game stays in setup.
            g.Game.ChooseCountry("nowhere", false);
            Assert.Equal(IGame.GameState.Setup, g.Game.CurrentGameState);
            g.Game.ChooseCountry("france", false);

            Assert.Equal(IGame.GameState.InProgress, g.Game.CurrentGameState);
            Assert.Same(g.Country("france"), d.nexus);
            Assert.Equal("france", g.Game.ReplayData.diseases[0].nexus);

            g.Game.AdvanceDay();
            Assert.Equal(1, g.World.DiseaseTurn);
            Assert.Equal(2, g.Game.GetHistory(d).Count);
        }

        [Fact]
        public void With_the_double_strain_cheat_the_days_start_once_a_second_country_is_chosen()
        {
            using var g = new ClassicGame();
            Disease d = g.ChooseBacteria(Disease.ECheatType.DOUBLE_STRAIN);

            g.Game.ChooseCountry("usa", false);
            // Choosing the same country twice does not count as the second start; only a different
            // country does.
            g.Game.ChooseCountry("usa", false);
            Assert.Equal(IGame.GameState.Setup, g.Game.CurrentGameState);
            g.Game.ChooseCountry("germany", false);

            Assert.Equal(IGame.GameState.InProgress, g.Game.CurrentGameState);
            Assert.Same(g.Country("germany"), d.secondNexus);
            Assert.Equal(1, d.GetLocalDisease(g.Country("germany")).allInfected);
        }

        [Fact]
        public void A_government_action_is_taken_once_when_its_conditions_hold_and_makes_the_news()
        {
            using var g = new ClassicGame();
            Disease d = g.ChooseBacteria();
            g.Game.ChooseCountry("usa", false);
            Country usa = g.Country("usa"), canada = g.Country("canada");
            // The USA at priority 30 takes the action, while Canada at 29 does not, with the same
            // severity.
            d.globalSeverity = 5;
            d.GetLocalDisease(usa).localPriority = 30;
            d.GetLocalDisease(canada).localPriority = 29;
            // Cleared so that the single news item left must come from this action.
            g.World.ClearNewsItems();

            g.World.CheckGovernmentActions(usa);
            g.World.CheckGovernmentActions(canada);
            // The airports are reopened by hand, and the later check must neither take the action
            // again nor close them, so the action is taken only once per country.
            usa.airportStatus = true;
            g.World.CheckGovernmentActions(usa);

            Assert.Equal(new[] { "close_airports" }, usa.actionsTaken);
            Assert.True(usa.airportStatus);
            Assert.True(canada.airportStatus);
            Assert.Empty(canada.actionsTaken);
            // The action also lowers public order by 0.05.
            Assert.Equal(-0.05f, usa.govPublicOrder, 4);
            IGame.NewsItem news = Assert.Single(g.World.GetNewsItems());
            // The text keeps its %s placeholder, with the country stored next to it.
            Assert.Equal("%s closes its airports", news.news.text);
            Assert.Same(usa, news.country);
        }

        /// <summary>
        /// A single event: once Coughing is researched, it evolves Pneumonia.
        /// </summary>
        const string CoughingEvent = @"<Events>
  <Event Name=""cough_spreads"">
    <DiseaseCondition><TechResearched><Tech>Coughing</Tech></TechResearched></DiseaseCondition>
    <Outcome LogicalOp=""ALWAYS""><DiseaseEffect><EvolveTech>Pneumonia</EvolveTech></DiseaseEffect></Outcome>
  </Event>
</Events>";

        [Fact]
        public void An_event_fires_once_on_the_event_turn_after_its_condition_holds()
        {
            using var g = new ClassicGame();
            Disease d = g.ChooseBacteria();
            g.Game.ChooseCountry("usa", false);
            g.World.LoadEvents(CoughingEvent);

            // Before Coughing is evolved the condition fails and nothing fires.
            g.World.EventUpdate();
            Assert.False(d.IsTechEvolved("Pneumonia"));
            d.EvolveTech(d.GetTechnology("Coughing"), true);
            g.World.EventUpdate();
            Assert.True(d.IsTechEvolved("Pneumonia"));

            d.DeEvolveTech(d.GetTechnology("Pneumonia"), true);
            // The event is not repeatable, so it does not bring Pneumonia back, even though
            // Coughing is still evolved.
            g.World.EventUpdate();
            Assert.False(d.IsTechEvolved("Pneumonia"));
        }

        [Fact]
        public void A_repeatable_event_fires_again_only_after_its_cooldown()
        {
            using var g = new ClassicGame();
            Disease d = g.ChooseBacteria();
            g.Game.ChooseCountry("usa", false);
            // A repeatable event with cooldown 2, whose outcome always evolves a random tech.
            g.World.LoadEvents(@"<Events><Event Name=""drift"" Repeatable=""true"" Cooldown=""2"">
              <Outcome LogicalOp=""ALWAYS""><DiseaseEffect><EvolveRandomTech>true</EvolveRandomTech></DiseaseEffect></Outcome>
            </Event></Events>");

            // Four rounds of a game update followed by an event update; with the cooldown the
            // event fires in two of them, so two techs are evolved.
            for (int day = 0; day < 4; day++)
            {
                g.World.GameUpdate();
                g.World.EventUpdate();
            }

            Assert.Equal(2, d.techEvolved.Count);
        }

        [Fact]
        public void A_country_event_happens_in_a_country_that_meets_its_local_condition()
        {
            using var g = new ClassicGame();
            g.ChooseBacteria();
            g.Game.ChooseCountry("germany", false);
            // The local condition picks countries whose local disease has anyone infected, and the
            // effect lowers their public order by 0.25.
            g.World.LoadEvents(@"<Events><Event Name=""riots"">
              <LocalCondition><Conditions><Cond Target=""LOCAL_DISEASE"" Field=""allInfected"" Comp=""GREATER_THAN"" Val=""0"" /></Conditions></LocalCondition>
              <Outcome LogicalOp=""ALWAYS""><CountryEffect><Effects><Effect Field=""govPublicOrder"" Op=""MINUS"" Val=""0.25"" /></Effects></CountryEffect></Outcome>
            </Event></Events>");

            g.World.EventUpdate();

            // Only Germany, the start country, has an infected person, so only Germany loses 0.25
            // public order.
            Assert.All(g.World.countries, c => Assert.Equal(c.id == "germany" ? -0.25f : 0f, c.govPublicOrder, 4));
        }

        [Fact]
        public void Countries_are_numbered_in_the_order_file_and_borders_and_routes_join_them()
        {
            var world = new SPWorld();
            // Three texts: the countries, the routes, and the order file.
            DataImporter.ImportWorld(world,
                "a:\n name:A\n airport:1\n neighbours:b\nb:\n name:B\n airport_pos:(1, 2, 3)\nc:\n name:C\n",
                "air_routes:\n a,c:0.5\n a,x:1\nland_routes:\n b,c:1\nocean_routes:\n c,a:0.2\n",
                "c\na\n");

            // Ids in the order file come first, in its order, and the unlisted b follows after
            // them.
            Assert.Equal(new[] { "c", "a", "b" }, world.countries.Select(c => c.id));
            Assert.Equal(new[] { 0, 1, 2 }, world.countries.Select(c => c.countryNumber));
            Country a = world.GetCountry("a"), b = world.GetCountry("b"), c = world.GetCountry("c");
            Assert.True(a.airport);
            Assert.Equal(new Vector3(1, 2, 3), b.airportPos);
            // b has no neighbours line, yet it lists a, which names b, and c, which is joined to
            // it by the land route.
            Assert.Equal(new[] { b }, a.neighbours);
            Assert.Equal(new[] { a, c }, b.neighbours);
            Assert.Equal(new[] { b }, c.landRoutes.Select(r => r.destination));
            // The route to x, an unknown country, is dropped, leaving a with one air route.
            TravelRoute air = Assert.Single(a.airRoutes);
            Assert.Same(c, air.destination);
            Assert.Equal(0.5f, air.frequency);
            // The ocean route from c gives c one sea route, to a.
            Assert.Same(a, Assert.Single(c.seaRoutes).destination);
        }

        [Fact]
        public void No_expansion_is_owned()
        {
            Assert.False(Main.HasCureDLC());
            Assert.False(Main.HasXenolithDLC());
        }

        [Fact]
        public void The_engine_random_source_keeps_its_draws_inside_the_range_it_was_given()
        {
            IRand rand = CRand.Instance;
            // RandomInt's upper bound is exclusive: 300 draws from (0, 2) give only 0 and 1, and
            // both appear.
            var ints = Enumerable.Range(0, 300).Select(_ => rand.RandomInt(0, 2)).ToList();
            Assert.Equal(new[] { 0, 1 }, ints.Distinct().OrderBy(i => i));
            // RandomIntInclusive can return both ends of its range.
            Assert.All(Enumerable.Range(0, 100), _ => Assert.InRange(rand.RandomIntInclusive(3, 4), 3, 4));
            Assert.Equal(new[] { "a", "b" }, Enumerable.Range(0, 100).Select(_ => rand.RandomItem(new List<string> { "a", "b" })).Distinct().OrderBy(s => s));
            var list = new List<int> { 1, 2, 3, 4 };
            rand.Shuffle(list);
            // Shuffle keeps the same elements; only their order may change.
            Assert.Equal(new[] { 1, 2, 3, 4 }, list.OrderBy(i => i));
        }
    }
}
