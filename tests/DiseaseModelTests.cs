/*
 * Checks the disease rules on the shipped bacteria data. It covers what evolving and devolving
 * cost and undo, which techs are offered, and how techs replace, padlock and unlock each other. It
 * also covers how random mutations and devolutions choose, what cheats set up, and how a start
 * country seeds the infection. Each test builds a fresh ClassicGame, picks the bacteria, then
 * edits single techs or fields to force the case it checks, and the game is cleared on dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace Tests
{
    public class DiseaseModelTests
    {
        /// <summary>
        /// Looks a tech up by the id as spelled in the data; techEvolved holds the ids in lower
        /// case, as the assertions show.
        /// </summary>
        static Technology Tech(Disease d, string id) => d.GetTechnology(id);

        [Fact]
        public void Evolving_pays_its_price_from_the_DNA_pool_only_for_an_offered_tech_and_makes_its_tab_dearer()
        {
            using var g = new ClassicGame();
            Disease d = g.ChooseBacteria();
            Technology air = Tech(d, "Air_1"), air2 = Tech(d, "Air_2"), water = Tech(d, "Water_1");
            int price = d.GetEvolveCost(air), waterPrice = d.GetEvolveCost(water), spent = d.evoPointsSpent;
            Assert.True(price > 0);
            // One point short of the price, so the evolve must leave the tech unevolved.
            d.evoPoints = price - 1;
            d.EvolveTech(air, false);
            Assert.False(d.IsTechEvolved(air));

            // With price + 100 points, Air_2 is tried first. It is not offered before Air_1, so it
            // costs nothing, and the pool ends at exactly 100 once Air_1 is paid.
            d.evoPoints = price + 100;
            d.EvolveTech(air2, false);
            d.EvolveTech(air, false);

            Assert.Equal(new[] { "air_1" }, d.techEvolved);
            Assert.Equal(100, d.evoPoints);
            Assert.Equal(spent + price, d.evoPointsSpent);
            // Buying Air_1 raises the next price in the same tab by one, so Water_1 costs one more
            // than before.
            Assert.Equal(waterPrice + 1, d.GetEvolveCost(water));
            // A padlocked tech stays unevolved even with points to spare.
            water.padlocked = true;
            d.EvolveTech(water, false);
            Assert.False(d.IsTechEvolved(water));
        }

        [Fact]
        public void Devolving_charges_its_tab_devolve_cost_which_then_rises_or_refunds_a_share_never_above_the_price()
        {
            using var g = new ClassicGame();
            Disease d = g.ChooseBacteria();
            Technology nausea = Tech(d, "Nausea"), coughing = Tech(d, "Coughing");
            d.evoPoints = 100;
            d.EvolveTech(nausea, false);
            int before = d.evoPoints;
            d.EvolveTech(coughing, false);
            // The price charged for Coughing, which was evolved second.
            int paid = before - d.evoPoints;
            // A devolve cost of 2 that rises by 3 after each devolve, and a half refund on
            // Coughing.
            d.symptomDevolveCost = 2;
            d.symptomDevolveCostIncrease = 3;
            coughing.refundPerc = 0.5f;
            before = d.evoPoints;

            // Devolving Nausea charges the current cost of 2 and raises it to 5.
            d.DeEvolveTech(nausea, false);
            Assert.Equal(before - 2, d.evoPoints);
            Assert.Equal(5, d.symptomDevolveCost);
            // Coughing has a refund share, so devolving it returns half of what was paid instead
            // of charging 5: with paid at 10, the pool ends at before - 2 + 5.
            d.DeEvolveTech(coughing, false);

            Assert.Empty(d.techEvolved);
            Assert.Equal(before - 2 + paid / 2, d.evoPoints);
            // A devolve cost far below zero would refund more than the evolve price; the refund is
            // held at that price, so the devolve cost equals its negative.
            d.symptomDevolveCost = -1000;
            Assert.Equal(-d.GetEvolveCost(nausea), d.GetDeEvolveCost(nausea));
        }

        [Fact]
        public void A_tech_is_offered_once_a_tech_it_grows_from_is_evolved_and_removing_it_reverses_its_changes()
        {
            using var g = new ClassicGame();
            Disease d = g.ChooseBacteria();
            float air = d.airTransmission, infectiousness = d.globalInfectiousnessMax;
            // Air_1 is offered from the start, but Air_2 only once Air_1 is evolved.
            Assert.True(d.CanEvolve(Tech(d, "Air_1")));
            Assert.False(d.CanEvolve(Tech(d, "Air_2")));

            // Evolving adds the tech's stat changes, 0.5 to air transmission and 1 to maximum
            // infectiousness on the shipped data, compared to four decimal places.
            d.EvolveTech(Tech(d, "Air_1"), true);

            Assert.True(d.IsTechEvolved("air_1"));
            Assert.True(d.CanEvolve(Tech(d, "Air_2")));
            Assert.Equal(air + 0.5f, d.airTransmission, 4);
            Assert.Equal(infectiousness + 1f, d.globalInfectiousnessMax, 4);

            // Devolving takes the same amounts off again and withdraws the offer of Air_2.
            d.DeEvolveTech(Tech(d, "Air_1"), true);

            Assert.False(d.CanEvolve(Tech(d, "Air_2")));
            Assert.Equal(air, d.airTransmission, 4);
            Assert.Equal(infectiousness, d.globalInfectiousnessMax, 4);
            // The history records the evolve and then the devolve, in that order.
            Assert.Equal(new[] { true, false }, d.history.OfType<TechHistory>().Select(h => h.evolved));
        }

        [Fact]
        public void Evolving_a_tech_replaces_the_techs_it_names_padlocks_its_group_and_unlocks_its_ability_while_a_tech_holds_it()
        {
            using var g = new ClassicGame();
            Disease d = g.ChooseBacteria();
            Technology nausea = Tech(d, "Nausea"), coughing = Tech(d, "Coughing"), fever = Tech(d, "Fever");
            // Fever names Nausea's devolve group, so evolving Fever removes Nausea.
            nausea.devolveId = "mild";
            fever.applyDevolveIds = "mild";
            // Nausea applies Coughing's padlock group, so Coughing is padlocked while Nausea is
            // evolved and freed once Fever removes it.
            coughing.padlockId = "lungs";
            nausea.applyPadlockId = "lungs";
            // Both techs unlock the same ability, so it stays active through Fever after Nausea is
            // gone and turns off only when Fever is devolved.
            nausea.unlockAa = fever.unlockAa = "spread";

            d.EvolveTech(nausea, true);
            Assert.True(coughing.padlocked);
            d.EvolveTech(fever, true);

            Assert.False(d.IsTechEvolved(nausea));
            Assert.False(coughing.padlocked);
            Assert.True(d.IsAbilityActive("spread"));
            d.DeEvolveTech(fever, true);
            Assert.False(d.IsAbilityActive("spread"));
        }

        [Fact]
        public void A_mutation_evolves_for_free_a_symptom_the_tree_offers_and_tells_the_player()
        {
            using var g = new ClassicGame();
            Disease d = g.ChooseBacteria();
            d.evoPoints = 3;

            // A mutation in the USA picks a symptom on offer without taking points; on the shipped
            // tree that is Nausea or Coughing.
            g.World.EvolveRandomTech(d, null, g.Country("usa"));

            string evolved = Assert.Single(d.techEvolved);
            Assert.Contains(evolved, new[] { "nausea", "coughing" });
            Assert.Equal(3, d.evoPoints);
            // The mutation marks the turn and queues exactly one popup message for the player.
            Assert.True(d.mutatedThisTurn);
            Assert.Single(g.World.popupMessages);
        }

        [Fact]
        public void A_mutation_picks_only_from_the_techs_named_that_it_can_still_get()
        {
            using var g = new ClassicGame();
            Disease d = g.ChooseBacteria();
            d.EvolveTech(Tech(d, "Coughing"), true);
            Tech(d, "Water_1").padlocked = true;
            Tech(d, "Air_1").eventLocked = true;
            // Coughing is evolved, Water_1 padlocked, Air_1 event-locked, and Air_2 not offered
            // while Air_1 is unevolved, which leaves only Livestock_1.
            string[] named = { "Coughing", "Water_1", "Air_1", "Air_2", "Livestock_1" };

            Assert.Equal("Livestock_1", d.EvolveRandomTech(named).id);
            // Once Livestock_1 is evolved, no named tech is left and null comes back.
            Assert.Null(d.EvolveRandomTech(named));
        }

        [Fact]
        public void A_random_devolution_removes_an_evolved_tech_that_may_be_removed()
        {
            using var g = new ClassicGame();
            Disease d = g.ChooseBacteria();
            d.EvolveTech(Tech(d, "Nausea"), true);
            d.EvolveTech(Tech(d, "Coughing"), true);
            // cantDevolve on Coughing leaves Nausea as the only choice; after that, null is
            // returned and Coughing remains.
            Tech(d, "Coughing").cantDevolve = true;

            Assert.Equal("Nausea", d.DeEvolveRandomTech().id);
            Assert.Null(d.DeEvolveRandomTech());
            Assert.Equal(new[] { "coughing" }, d.techEvolved);
        }

        [Fact]
        public void Cheats_chosen_before_the_disease_set_its_flags_and_how_it_starts()
        {
            using var g = new ClassicGame();
            // Cheats are chosen before the disease is made, so they shape how it starts.
            Disease d = g.ChooseBacteria(Disease.ECheatType.UNLIMITED, Disease.ECheatType.LUCKY_DIP);

            Assert.True(d.HasCheat(Disease.ECheatType.UNLIMITED) && d.HasCheat(Disease.ECheatType.LUCKY_DIP));
            Assert.False(d.HasCheat(Disease.ECheatType.TURBO));
            Assert.True(d.HasFlag(Disease.EGenericDiseaseFlag.CheatLuckyDip));
            // With these two cheats the disease starts with 9999 points and one evolved tech for
            // each of three grid types, in transmission, symptom, ability order.
            Assert.Equal(9999, d.evoPoints);
            Assert.Equal(new[] { Technology.ETechType.transmission, Technology.ETechType.symptom, Technology.ETechType.ability },
                d.techEvolved.Select(id => Tech(d, id).gridType));
        }

        [Fact]
        public void The_shuffle_cheat_moves_techs_between_slots_that_keep_their_start_points_and_links()
        {
            // Imported straight from the data before any game exists, so it holds the unshuffled
            // layout.
            var original = DataImporter.ImportTechnologies(CGameManager.LoadGameText("Disease/bacteria.txt"));
            using var g = new ClassicGame();
            Disease d = g.ChooseBacteria(Disease.ECheatType.SHUFFLE);

            // ToDictionary needs unique ids, so a duplicated tech would throw here.
            Dictionary<string, int> slotOf = d.technologies.ToDictionary(t => t.id, t => t.gridPosition);
            Dictionary<string, int> oldSlotOf = original.ToDictionary(t => t.id, t => t.gridPosition);
            foreach (Technology was in original)
            {
                // After the shuffle, each slot, keyed by grid type and position, must hold exactly
                // one tech.
                Technology now = d.technologies.Single(t => t.gridType == was.gridType && t.gridPosition == was.gridPosition);
                // The slot keeps its start point, and its prerequisites lead to the same slots;
                // each required id is turned into a slot through the layout it belongs to.
                Assert.Equal(was.startPoint, now.startPoint);
                Assert.Equal(was.requiredTechOR.Select(id => oldSlotOf[id]), now.requiredTechOR.Select(id => slotOf[id]));
                // shuffleMap gives each tech's new grid position.
                Assert.Equal(now.gridPosition, d.shuffleMap[now.id]);
            }
            Assert.True(d.HasFlag(Disease.EGenericDiseaseFlag.CheatShuffle));
        }

        [Fact]
        public void Starting_in_a_country_gives_every_country_one_local_disease_and_infects_one_person_in_the_start()
        {
            using var g = new ClassicGame();
            Disease d = g.ChooseBacteria();
            Country france = g.Country("france");
            // France's start bonus of 2 must land in the DNA pool.
            france.startCountryEvoBonus = 2;
            int dna = d.evoPoints;
            // No local disease exists before a start country is chosen.
            Assert.Null(d.GetLocalDisease(france, false));

            g.Game.ChooseCountry("france", false);

            Assert.Equal(dna + 2, d.evoPoints);
            foreach (Country c in g.World.countries)
            {
                LocalDisease ld = Assert.Single(c.localDiseases);
                Assert.Same(ld, d.GetLocalDisease(c, false));
                // Every country gets exactly one local disease, the one GetLocalDisease returns,
                // but only France holds an infected person.
                Assert.Equal(c == france ? 1 : 0, ld.allInfected);
            }
            // That one infected person comes out of France's healthy population.
            Assert.Equal(france.originalPopulation - 1, france.healthyPopulation);
        }

        [Fact]
        public void The_turbo_cheat_infects_everyone_in_the_start_country()
        {
            using var g = new ClassicGame();
            Disease d = g.ChooseBacteria(Disease.ECheatType.TURBO);
            Country brazil = g.Country("brazil");

            // Under the turbo cheat, the start country's whole population is infected at once.
            g.Game.ChooseCountry("brazil", false);

            Assert.Equal(0, brazil.healthyPopulation);
            Assert.Equal(brazil.originalPopulation, d.GetLocalDisease(brazil).allInfected);
        }
    }
}
