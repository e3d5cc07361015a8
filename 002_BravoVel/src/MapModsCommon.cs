using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Static-only helper with no fields; every method works on the current World.instance and its
/// Mission, so those must exist before any hook that reads them unguarded.
/// </summary>
public class MapModsCommon
{
	/// <summary>
	/// Builds a debug string of the active mission's modifier idents, or a fixed message naming the
	/// missing World or Mission.
	/// </summary>
	public static string DebugMapModifiers()
	{
		if (World.instance == null)
		{
			return "No World";
		}
		if (World.instance.Mission == null)
		{
			return "No Mission";
		}
		// Joins the idents with commas in list order; a mission with no modifiers gives an empty
		// string.
		return string.Join(",", (from a in World.instance.Mission.mapmods
		select a.ident).ToArray<string>());
	}

	/// <summary>
	/// Returns false when there is no world or no mission, so every hook can test idents before a
	/// mission exists and simply apply nothing.
	/// </summary>
	public static bool HasMapModifier(string ident)
	{
		return !(World.instance == null) && !(World.instance.Mission == null) && World.instance.Mission.HasMapModifier(ident);
	}

	/// <summary>
	/// Same null guards as HasMapModifier, but also hands back the MapMod object through the out
	/// parameter.
	/// </summary>
	public static bool GetMapModifier(string ident, out MapMod mapMod)
	{
		if (!MapModsCommon.HasMapModifier(ident))
		{
			// The out parameter must be assigned on every path, so the absent case sets it to null
			// alongside returning false.
			mapMod = null;
			return false;
		}
		return World.instance.Mission.GetMapModifier(ident, out mapMod);
	}

	/// <summary>
	/// Adds a flat 8 to evoPoints each time a mutation event fires, if the modifier is present.
	/// </summary>
	public static void OnMutationEventFire(Disease d)
	{
		if (MapModsCommon.HasMapModifier("onmutationeventfire_dna"))
		{
			d.evoPoints += 8;
		}
	}

	/// <summary>
	/// Adjusts the disease's starting stats once when it is loaded; World.instance is used without
	/// a null check, so a world must exist by then.
	/// </summary>
	public static void OnDiseaseLoaded(Disease d)
	{
		if (d.Mission != null)
		{
			// Any disease with a mission turns on the world's scenario event restriction,
			// whichever modifiers are present.
			World.instance.scenarioEventRestriction = true;
		}
		// Each stat has an up and a down ident adding +1 or -1; if both are present they cancel,
		// e.g. wealthy 2 stays 2.
		if (MapModsCommon.HasMapModifier("ondiseaseloaded_wealth_up"))
		{
			d.wealthy += 1f;
		}
		if (MapModsCommon.HasMapModifier("ondiseaseloaded_wealth_down"))
		{
			d.wealthy += -1f;
		}
		if (MapModsCommon.HasMapModifier("ondiseaseloaded_poverty_up"))
		{
			d.poverty += 1f;
		}
		if (MapModsCommon.HasMapModifier("ondiseaseloaded_poverty_down"))
		{
			d.poverty += -1f;
		}
		if (MapModsCommon.HasMapModifier("ondiseaseloaded_urban_up"))
		{
			d.urban += 1f;
		}
		if (MapModsCommon.HasMapModifier("ondiseaseloaded_urban_down"))
		{
			d.urban += -1f;
		}
		if (MapModsCommon.HasMapModifier("ondiseaseloaded_rural_up"))
		{
			d.rural += 1f;
		}
		if (MapModsCommon.HasMapModifier("ondiseaseloaded_rural_down"))
		{
			d.rural += -1f;
		}
		if (MapModsCommon.HasMapModifier("ondiseaseloaded_hot_up"))
		{
			d.hot += 1f;
		}
		if (MapModsCommon.HasMapModifier("ondiseaseloaded_hot_down"))
		{
			d.hot += -1f;
		}
		if (MapModsCommon.HasMapModifier("ondiseaseloaded_cold_up"))
		{
			d.cold += 1f;
		}
		if (MapModsCommon.HasMapModifier("ondiseaseloaded_cold_down"))
		{
			d.cold += -1f;
		}
		if (MapModsCommon.HasMapModifier("ondiseaseloaded_humid_up"))
		{
			d.humid += 1f;
		}
		if (MapModsCommon.HasMapModifier("ondiseaseloaded_humid_down"))
		{
			d.humid += -1f;
		}
		if (MapModsCommon.HasMapModifier("ondiseaseloaded_arid_up"))
		{
			d.arid += 1f;
		}
		if (MapModsCommon.HasMapModifier("ondiseaseloaded_arid_down"))
		{
			d.arid += -1f;
		}
		if (MapModsCommon.HasMapModifier("ondiseaseloaded_mutation_up"))
		{
			d.mutation += 1f;
		}
		if (MapModsCommon.HasMapModifier("ondiseaseloaded_mutation_down"))
		{
			d.mutation += -1f;
		}
		// The transmission modifiers multiply rather than add, so up (×2) and down (×0.5) together
		// also cancel: air_transmission 3 becomes 6, then 3.
		if (MapModsCommon.HasMapModifier("ondiseaseloaded_air_transmission_up"))
		{
			d.air_transmission *= 2f;
		}
		if (MapModsCommon.HasMapModifier("ondiseaseloaded_water_transmission_up"))
		{
			d.sea_transmission *= 2f;
		}
		if (MapModsCommon.HasMapModifier("ondiseaseloaded_land_transmission_up"))
		{
			d.land_transmission *= 2f;
		}
		if (MapModsCommon.HasMapModifier("ondiseaseloaded_air_transmission_down"))
		{
			d.air_transmission *= 0.5f;
		}
		if (MapModsCommon.HasMapModifier("ondiseaseloaded_water_transmission_down"))
		{
			d.sea_transmission *= 0.5f;
		}
		if (MapModsCommon.HasMapModifier("ondiseaseloaded_land_transmission_down"))
		{
			d.land_transmission *= 0.5f;
		}
		// This and the next three modifiers overwrite the field with a fixed value instead of
		// adjusting it.
		if (MapModsCommon.HasMapModifier("ondiseaseloaded_lethality_top_zero"))
		{
			d.global_lethality_top_multipler = 0f;
		}
		if (MapModsCommon.HasMapModifier("ondiseaseloaded_threat_prediction"))
		{
			d.minResearchAllocation = 0.1f;
		}
		if (MapModsCommon.HasMapModifier("ondiseaseloaded_ai_assistants"))
		{
			d.globalResearchAiAssistMod = 0.5f;
		}
		if (MapModsCommon.HasMapModifier("ondiseaseloaded_agi"))
		{
			d.globalResearchAgiMod = 0.5f;
		}
	}

	/// <summary>
	/// Runs every simulation tick but only applies cure-progress effects on the tick a 10%, 40% or
	/// 70% threshold is newly crossed; all the effects in the big block fire together on that one
	/// tick.
	/// </summary>
	public static void OnDiseaseSimulate(Disease d)
	{
		// Cached once because the open and close helpers below take the world as an argument.
		World instance = World.instance;
		int iRandSeed = (int)d.cureCompletePerc * 26540;
		bool thresholdCrossed = false;
		// Each of the three cure thresholds latches once it is crossed and unlatches when cure
		// progress falls back below it. thresholdCrossed is only true on a tick where some latch newly closed,
		// so the effects below fire once per crossing, not on every tick above the threshold.
		if (d.cureCompletePerc >= 0.7f)
		{
			if (!d.cureCompletePercOn70)
			{
				d.cureCompletePercOn70 = true;
				thresholdCrossed = true;
			}
		}
		else
		{
			// Unlatching here lets the same threshold fire again: cure at 0.72 latches 70, a drop
			// to 0.65 clears it, and a return to 0.7 counts as a new crossing.
			d.cureCompletePercOn70 = false;
		}
		if (d.cureCompletePerc >= 0.4f)
		{
			if (!d.cureCompletePercOn40)
			{
				d.cureCompletePercOn40 = true;
				thresholdCrossed = true;
			}
		}
		else
		{
			d.cureCompletePercOn40 = false;
		}
		if (d.cureCompletePerc >= 0.1f)
		{
			if (!d.cureCompletePercOn10)
			{
				d.cureCompletePercOn10 = true;
				thresholdCrossed = true;
			}
		}
		else
		{
			d.cureCompletePercOn10 = false;
		}
		// If progress jumps from 0.05 to 0.75 in one tick, all three latches close at once but
		// this block still runs only once, and the tiered effects below see the 70 latch first and
		// apply only its tier.
		if (thresholdCrossed)
		{
			int matchedModCount = 0;
			// Tiered by the highest closed latch: three mutations at 70, two at 40, one at 10; the
			// else-if chain stops lower tiers adding to higher ones.
			if (MapModsCommon.HasMapModifier("on_cure_%_mutate"))
			{
				matchedModCount++;
				if (d.cureCompletePercOn70)
				{
					MapModsCommon.MutateRandomTech(d, null);
					MapModsCommon.MutateRandomTech(d, null);
					MapModsCommon.MutateRandomTech(d, null);
				}
				else if (d.cureCompletePercOn40)
				{
					MapModsCommon.MutateRandomTech(d, null);
					MapModsCommon.MutateRandomTech(d, null);
				}
				else if (d.cureCompletePercOn10)
				{
					MapModsCommon.MutateRandomTech(d, null);
				}
			}
			if (MapModsCommon.HasMapModifier("on_cure_%_global_infectivity_up"))
			{
				matchedModCount++;
				// Changes infectiousness by 20% of its current value with a floor of 0.5 per step;
				// see ChangeGlobalInfectiousness for the arithmetic.
				MapModsCommon.ChangeGlobalInfectiousness(d, 0.2f, 0.5f);
			}
			if (MapModsCommon.HasMapModifier("on_cure_%_global_infectivity_down"))
			{
				matchedModCount++;
				MapModsCommon.ChangeGlobalInfectiousness(d, -0.2f, 0.5f);
			}
			if (MapModsCommon.HasMapModifier("on_cure_%_global_lethality_up"))
			{
				matchedModCount++;
				MapModsCommon.ChangeGlobalLethality(d, 0.2f, 0.5f);
			}
			if (MapModsCommon.HasMapModifier("on_cure_%_global_lethality_down"))
			{
				matchedModCount++;
				MapModsCommon.ChangeGlobalLethality(d, -0.2f, 0.5f);
			}
			if (MapModsCommon.HasMapModifier("on_cure_%_kill_random_country"))
			{
				matchedModCount++;
				// Each call picks from countries not yet fully dead, so three calls can take three
				// different countries only if each earlier one ends fully dead.
				if (d.cureCompletePercOn70)
				{
					MapModsCommon.KillRandomCountry(d);
					MapModsCommon.KillRandomCountry(d);
					MapModsCommon.KillRandomCountry(d);
				}
				else if (d.cureCompletePercOn40)
				{
					MapModsCommon.KillRandomCountry(d);
					MapModsCommon.KillRandomCountry(d);
				}
				else if (d.cureCompletePercOn10)
				{
					MapModsCommon.KillRandomCountry(d);
				}
			}
			if (MapModsCommon.HasMapModifier("on_cure_%_open_airport"))
			{
				matchedModCount++;
				// Opens up to two countries; the helper ranks candidates by score and caps at the
				// number of candidates found.
				MapModsCommon.OpenRandomCountryAirport(instance, 2, null);
			}
			if (MapModsCommon.HasMapModifier("on_cure_%_open_port"))
			{
				matchedModCount++;
				MapModsCommon.OpenRandomCountryPort(instance, 2, null);
			}
			if (MapModsCommon.HasMapModifier("on_cure_%_open_land"))
			{
				matchedModCount++;
				MapModsCommon.OpenRandomCountryLandBorder(instance, 2, null);
			}
			if (MapModsCommon.HasMapModifier("on_cure_%_close_airport"))
			{
				matchedModCount++;
				// Closes up to two randomly shuffled countries that still have open airports;
				// small listed regions are excluded by the helper.
				MapModsCommon.CloseRandomCountryAirport(instance, 2, null);
			}
			if (MapModsCommon.HasMapModifier("on_cure_%_close_port"))
			{
				matchedModCount++;
				MapModsCommon.CloseRandomCountryPort(instance, 2, null);
			}
			if (MapModsCommon.HasMapModifier("on_cure_%_close_land"))
			{
				matchedModCount++;
				MapModsCommon.CloseRandomCountryLandBorder(instance, 2, null);
			}
			// costFactor stays 0 unless the randomise modifier is present, and 0 means no rescale. costOffset
			// is a flat offset subtracted from every tech's cost mod after any rescale.
			float costFactor = 0f;
			int costOffset = 0;
			if (MapModsCommon.HasMapModifier("on_cure_%_randomise_cost"))
			{
				matchedModCount++;
				// One factor is drawn per crossing and shared by every tech, so all costs scale
				// together between 0.5 and 2 times.
				costFactor = new FixedSeedRand(d.Mission.seed + 6521 + iRandSeed).RandomFloat(0.5f, 2f);
			}
			// The offset is tiered like the mutate modifier: 3, 2 or 1 by the highest closed
			// latch.
			if (MapModsCommon.HasMapModifier("on_cure_%_tech_costs_up"))
			{
				matchedModCount++;
				if (d.cureCompletePercOn70)
				{
					costOffset += 3;
				}
				else if (d.cureCompletePercOn40)
				{
					costOffset += 2;
				}
				else if (d.cureCompletePercOn10)
				{
					costOffset++;
				}
			}
			// When both the up and down idents are present their offsets cancel, leaving
			// costOffset at 0.
			if (MapModsCommon.HasMapModifier("on_cure_%_tech_costs_down"))
			{
				matchedModCount++;
				if (d.cureCompletePercOn70)
				{
					costOffset -= 3;
				}
				else if (d.cureCompletePercOn40)
				{
					costOffset -= 2;
				}
				else if (d.cureCompletePercOn10)
				{
					costOffset--;
				}
			}
			// The rescale is written first, then the offset is read back and adjusted, so the two
			// effects stack. For example, cost 10 with factor 1.5 gives a mod of 5, and costOffset = 2
			// then leaves a mod of 3.
			foreach (Technology technology in d.technologies)
			{
				if (costFactor > 0f)
				{
					d.SetTechCostMod(technology, (int)((float)technology.cost * costFactor) - technology.cost);
				}
				d.SetTechCostMod(technology, d.GetTechCostMod(technology) - costOffset);
			}
			// Each tier asks LockRandomTech for three locks, drawn from non-starter techs of any
			// type.
			if (MapModsCommon.HasMapModifier("on_cure_%_tech_lock_random"))
			{
				matchedModCount++;
				if (d.cureCompletePercOn70)
				{
					MapModsCommon.LockRandomTech(d, 3, false, new Technology.ETechType[0]);
				}
				else if (d.cureCompletePercOn40)
				{
					MapModsCommon.LockRandomTech(d, 3, false, new Technology.ETechType[0]);
				}
				else if (d.cureCompletePercOn10)
				{
					MapModsCommon.LockRandomTech(d, 3, false, new Technology.ETechType[0]);
				}
			}
			if (MapModsCommon.HasMapModifier("on_cure_%_dna"))
			{
				matchedModCount++;
				// Adds a flat 8 to evo_points on every crossing.
				d.evo_points += 8;
			}
			if (MapModsCommon.HasMapModifier("on_cure_%_scale_dna_up"))
			{
				matchedModCount++;
				// Raises evo_points by half, at least 1: 10 points become 15, and 1 point becomes
				// 2 because 0.5 rounds to 0 and the floor of 1 applies.
				d.evo_points += Mathf.Max(1, Mathf.RoundToInt((float)d.evo_points * 0.5f));
			}
			// matchedModCount counts how many cure modifiers matched. The bubble only spawns when at least one
			// of them applied.
			if (d.Mission != null && d.nexus != null && matchedModCount > 0)
			{
				// Needs a mission and a nexus; matchedModCount counts every matched cure idents
				// above and below the cost loop alike.
				d.nexus.SpawnOutbreakCureBubble(d);
			}
		}
	}

	/// <summary>
	/// Runs after a tech changes state; isEvolved picks the evolve or devolve branch and free marks
	/// a change the player did not pay for.
	/// </summary>
	public static void OnTechEvolved(Disease d, Technology t, bool free, bool isEvolved)
	{
		// The seed offset moves with evoPointsSpent, so each paid change draws a different cost
		// factor for the same mission.
		int iRandSeed = d.evoPointsSpent * 48;
		World instance = World.instance;
		if (isEvolved)
		{
			// The mutate and lock modifiers skip free changes; this keeps a mutation they trigger,
			// which evolves a tech for free, from setting off another.
			if (!free && MapModsCommon.HasMapModifier("ontechevolved_mutate_random_type"))
			{
				// Passing t makes MutateRandomTech evolve a sibling in the same tab and level,
				// falling back to the whole tab.
				MapModsCommon.MutateRandomTech(d, t);
			}
			if (!free && MapModsCommon.HasMapModifier("ontechevolved_mutate_random"))
			{
				MapModsCommon.MutateRandomTech(d, null);
			}
			if (!free && MapModsCommon.HasMapModifier("ontechevolved_tech_lock_random"))
			{
				// Locks one non-starter tech, limited to symptom or transmission types.
				MapModsCommon.LockRandomTech(d, 1, false, new Technology.ETechType[]
				{
					Technology.ETechType.symptom,
					Technology.ETechType.transmission
				});
			}
			if (MapModsCommon.HasMapModifier("ontechevolved_randomise_cost_tab"))
			{
				// One generator feeds the whole loop, so each tech in the tab draws its own factor
				// from the same seeded sequence.
				IRand rand = new FixedSeedRand(d.Mission.seed + 1367 + iRandSeed);
				foreach (Technology technology in d.technologies)
				{
					if (technology.gridType == t.gridType)
					{
						// The cost mod is the difference from the base cost: cost 10 with a drawn
						// 1.5 gives a mod of 5.
						d.SetTechCostMod(technology, (int)((float)technology.cost * rand.RandomFloat(0.5f, 2f)) - technology.cost);
					}
				}
			}
			if (MapModsCommon.HasMapModifier("ontechevolved_double_cost_tab"))
			{
				// Prefers unevolved, unpadlocked, available techs in the same tab and level as t,
				// then widens to the whole tab if none are left.
				List<Technology> candidates = d.technologies.FindAll((Technology tech) => tech.gridType == t.gridType && tech.level == t.level && !d.IsTechEvolved(tech) && !tech.padlocked && d.IsTechAvailable(tech));
				if (candidates.Count <= 0)
				{
					candidates = d.technologies.FindAll((Technology tech) => tech.gridType == t.gridType && !d.IsTechEvolved(tech) && !tech.padlocked && d.IsTechAvailable(tech));
				}
				// The seed has no per-call offset, so the shuffled order depends only on the
				// mission seed and the candidate list.
				FixedSeedRand fixedSeedRand = new FixedSeedRand(d.Mission.seed + 31415);
				fixedSeedRand.SetStdRandParameters();
				fixedSeedRand.Shuffle<Technology>(candidates);
				int numToChange = 1;
				int numChanged = 0;
				foreach (Technology candidate in candidates)
				{
					if (candidate.gridType == t.gridType)
					{
						// The mod is 30% of the evolve cost, negated, and at most -1: an evolve
						// cost of 10 gives -3, and a cost of 2 gives -1.
						d.SetTechCostMod(candidate, (int)Mathf.Min(-1f, 0.3f * -(float)d.GetEvolveCost(candidate)));
						numChanged++;
					}
					// numToChange is 1, so at most one candidate is changed; an empty list changes
					// nothing.
					if (numChanged >= numToChange)
					{
						break;
					}
				}
			}
			// The world-wide effects below each act on a single country per evolve.
			if (MapModsCommon.HasMapModifier("ontechevolved_kill_country_random"))
			{
				MapModsCommon.KillRandomCountry(d);
			}
			if (MapModsCommon.HasMapModifier("ontechevolved_open_airport"))
			{
				MapModsCommon.OpenRandomCountryAirport(instance, 1, null);
			}
			if (MapModsCommon.HasMapModifier("ontechevolved_open_port"))
			{
				MapModsCommon.OpenRandomCountryPort(instance, 1, null);
			}
			if (MapModsCommon.HasMapModifier("ontechevolved_open_land"))
			{
				MapModsCommon.OpenRandomCountryLandBorder(instance, 1, null);
			}
			if (MapModsCommon.HasMapModifier("ontechevolved_close_airport"))
			{
				MapModsCommon.CloseRandomCountryAirport(instance, 1, null);
			}
			if (MapModsCommon.HasMapModifier("ontechevolved_close_port"))
			{
				MapModsCommon.CloseRandomCountryPort(instance, 1, null);
			}
			if (MapModsCommon.HasMapModifier("ontechevolved_close_land"))
			{
				MapModsCommon.CloseRandomCountryLandBorder(instance, 1, null);
				return;
			}
		}
		else
		{
			// The devolve branch mirrors the evolve branch with its own idents, plus two modifiers
			// that kill infected populations.
			if (!free && MapModsCommon.HasMapModifier("ontechdevolved_mutate_random_type"))
			{
				MapModsCommon.MutateRandomTech(d, t);
			}
			if (!free && MapModsCommon.HasMapModifier("ontechdevolved_mutate_random"))
			{
				MapModsCommon.MutateRandomTech(d, null);
			}
			if (!free && MapModsCommon.HasMapModifier("ontechdevolved_tech_lock_random"))
			{
				MapModsCommon.LockRandomTech(d, 1, false, new Technology.ETechType[]
				{
					Technology.ETechType.symptom,
					Technology.ETechType.transmission
				});
			}
			if (MapModsCommon.HasMapModifier("ontechdevolved_randomise_cost_tab"))
			{
				IRand rand = new FixedSeedRand(d.Mission.seed + 1367 + iRandSeed);
				foreach (Technology technology in d.technologies)
				{
					if (technology.gridType == t.gridType)
					{
						// Here the cast comes after the subtraction, so the fraction is truncated
						// toward zero: cost 10 with factor 0.55 gives -4.5, stored as -4.
						d.SetTechCostMod(technology, (int)((float)technology.cost * rand.RandomFloat(0.5f, 2f) - (float)technology.cost));
					}
				}
			}
			if (MapModsCommon.HasMapModifier("ontechdevolved_double_cost_tab"))
			{
				List<Technology> candidates = d.technologies.FindAll((Technology tech) => tech.gridType == t.gridType && tech.level == t.level && !d.IsTechEvolved(tech) && !tech.padlocked && d.IsTechAvailable(tech));
				if (candidates.Count <= 0)
				{
					// Same widening rule as the evolve branch: whole tab when the same level has
					// no candidates.
					candidates = d.technologies.FindAll((Technology tech) => tech.gridType == t.gridType && !d.IsTechEvolved(tech) && !tech.padlocked && d.IsTechAvailable(tech));
				}
				FixedSeedRand fixedSeedRand = new FixedSeedRand(d.Mission.seed + 31415);
				fixedSeedRand.SetStdRandParameters();
				fixedSeedRand.Shuffle<Technology>(candidates);
				int numToChange = 1;
				int numChanged = 0;
				foreach (Technology candidate in candidates)
				{
					// The value is 30% of the evolve cost, negated, and at least 1, so any evolve
					// cost of zero or more gives a mod of 1.
					d.SetTechCostMod(candidate, (int)Mathf.Max(1f, 0.3f * -(float)d.GetEvolveCost(candidate)));
					numChanged++;
					if (numChanged >= numToChange)
					{
						break;
					}
				}
			}
			if (MapModsCommon.HasMapModifier("ontechdevolved_kill_country_random"))
			{
				MapModsCommon.KillRandomCountry(d);
			}
			if (MapModsCommon.HasMapModifier("ontechdevolved_kill_country_infected_random"))
			{
				// Kills the infected of one shuffled country that has more than 10 infected; see
				// KillRandomCountryInfected.
				MapModsCommon.KillRandomCountryInfected(d);
			}
			if (MapModsCommon.HasMapModifier("ontechdevolved_kill_all_infected"))
			{
				// Walks every country where the disease has a local record, not just one picked
				// country.
				foreach (LocalDisease localDisease in d.localDiseases)
				{
					Country country = localDisease.country;
					// Skips countries with no infected or that are already fully dead, so no news
					// item is posted for them.
					if (localDisease.infectedPopulation > 0L && country.deadPopulation < country.originalPopulation)
					{
						country.TransferPopulation((double)localDisease.infectedPopulation, Country.EPopulationType.INFECTED, d, Country.EPopulationType.DEAD, 0.0);
						MapModsCommon.CreateFakeGovernmentAction("ontechdevolved_kill_all_infected" + country.id, "All Infected executed", country);
						// Only a country whose transfer leaves it fully dead loses government
						// actions and all three kinds of travel.
						if (country.deadPopulation >= country.originalPopulation)
						{
							country.govActionsAllowed = false;
							country.airportStatus = false;
							country.portStatus = false;
							country.borderStatus = false;
						}
						World.instance.AddNewsItem(new IGame.NewsItem(new ParameterisedString("%s executes all infected", new string[]
						{
							"country.name"
						}), d, country, 3));
					}
				}
			}
			if (MapModsCommon.HasMapModifier("ontechdevolved_open_airport"))
			{
				MapModsCommon.OpenRandomCountryAirport(instance, 1, null);
			}
			if (MapModsCommon.HasMapModifier("ontechdevolved_open_port"))
			{
				MapModsCommon.OpenRandomCountryPort(instance, 1, null);
			}
			if (MapModsCommon.HasMapModifier("ontechdevolved_open_land"))
			{
				MapModsCommon.OpenRandomCountryLandBorder(instance, 1, null);
			}
			if (MapModsCommon.HasMapModifier("ontechdevolved_close_airport"))
			{
				MapModsCommon.CloseRandomCountryAirport(instance, 1, null);
			}
			if (MapModsCommon.HasMapModifier("ontechdevolved_close_port"))
			{
				MapModsCommon.CloseRandomCountryPort(instance, 1, null);
			}
			if (MapModsCommon.HasMapModifier("ontechdevolved_close_land"))
			{
				MapModsCommon.CloseRandomCountryLandBorder(instance, 1, null);
			}
		}
	}

	/// <summary>
	/// Per-tech load hook with no modifiers; it changes nothing.
	/// </summary>
	public static void OnTechLoaded(Disease d, Technology t)
	{
	}

	/// <summary>
	/// Runs once the disease's tech list is loaded: first applies chosen mission rewards to their
	/// techs, then modifier-driven cost, devolve and lock changes.
	/// </summary>
	public static void OnTechsLoaded(Disease d, List<Technology> techs, bool isSaveGame = false)
	{
		if (d.Mission != null)
		{
			Mission mission = d.Mission;
			// Rewards are grouped by tech id first, so each tech needs one lookup instead of a
			// pass over every reward.
			Dictionary<string, List<Reward>> rewardsByTechId = new Dictionary<string, List<Reward>>();
			foreach (Reward reward in MissionController.Instance.rewards.GetChosen())
			{
				// Rewards with no tech idents or not applicable to this mission and disease are
				// left out.
				if (reward.techIdentVec.Count > 0 && reward.IsApplicable(mission, d))
				{
					foreach (string techId in reward.techIdentVec)
					{
						List<Reward> techRewards;
						if (!rewardsByTechId.TryGetValue(techId, out techRewards))
						{
							// A reward naming several techs is added to each tech's list; a tech
							// named by several rewards gets them all, applied in reward order.
							rewardsByTechId[techId] = (techRewards = new List<Reward>());
						}
						techRewards.Add(reward);
					}
				}
			}
			foreach (Technology technology in techs)
			{
				List<Reward> techRewards;
				if (rewardsByTechId.TryGetValue(technology.id, out techRewards))
				{
					foreach (Reward techReward in techRewards)
					{
						technology.Apply(techReward);
					}
				}
			}
		}
		// costFactor of 0 means no rescale; the devolve values are gathered here and applied
		// inside the single tech loop below.
		float costFactor = 0f;
		int costOffset = 0;
		bool lockDevolve = false;
		int devolveCostChange = 0;
		bool refundOnDevolve = false;
		bool devolveCostsApplied = false;
		if (MapModsCommon.HasMapModifier("ontechsloaded_randomise_cost"))
		{
			// Without a mission the seed falls back to -1, so the factor is still drawn from a
			// fixed seed.
			int seed = -1;
			if (d.Mission != null)
			{
				seed = d.Mission.seed;
			}
			costFactor = new FixedSeedRand(seed + 4855).RandomFloat(0.5f, 2f);
		}
		if (MapModsCommon.HasMapModifier("ontechsloaded_tech_costs_up"))
		{
			costOffset += 2;
		}
		// These are increments on the disease's own fields, and they are skipped when loading a
		// save game.
		if (!isSaveGame)
		{
			if (MapModsCommon.HasMapModifier("ontechsloaded_tech_costs_up_transmission"))
			{
				d.transmissionExtraCost += 4;
			}
			if (MapModsCommon.HasMapModifier("ontechsloaded_tech_costs_up_symptom"))
			{
				d.symptomExtraCost += 3;
			}
			if (MapModsCommon.HasMapModifier("ontechsloaded_tech_costs_up_ability"))
			{
				d.abilityExtraCost += 4;
			}
			// Up and down for the same tab do not cancel: transmission with both present ends at
			// +1 (4 - 3).
			if (MapModsCommon.HasMapModifier("ontechsloaded_tech_costs_down_transmission"))
			{
				d.transmissionExtraCost -= 3;
			}
			if (MapModsCommon.HasMapModifier("ontechsloaded_tech_costs_down_symptom"))
			{
				d.symptomExtraCost -= 4;
			}
			if (MapModsCommon.HasMapModifier("ontechsloaded_tech_costs_down_ability"))
			{
				d.abilityExtraCost -= 2;
			}
		}
		if (MapModsCommon.HasMapModifier("ontechsloaded_devolve_lock"))
		{
			lockDevolve = true;
		}
		if (MapModsCommon.HasMapModifier("ontechsloaded_devolve_cost_up"))
		{
			devolveCostChange += 4;
		}
		if (MapModsCommon.HasMapModifier("ontechsloaded_devolve_cost_down"))
		{
			devolveCostChange -= 3;
		}
		if (MapModsCommon.HasMapModifier("ontechsloaded_devolve_give_dna"))
		{
			refundOnDevolve = true;
		}
		// Unlike the runtime hooks this edits technology.cost itself: cost 10 with factor 1.5
		// becomes 15, and costOffset 2 then makes it 13.
		foreach (Technology technology in techs)
		{
			if (costFactor > 0f)
			{
				// The cast truncates, so cost 7 with factor 1.3 (9.1) becomes 9.
				technology.cost = (int)((float)technology.cost * costFactor);
			}
			technology.cost -= costOffset;
			// A cost may not cross zero away from the sign of original_cost: a positive tech
			// pushed below 0 stops at 0, and a negative one pushed above 0 stops at 0.
			if (technology.original_cost > 0 && technology.cost < 0)
			{
				technology.cost = 0;
			}
			else if (technology.original_cost < 0 && technology.cost > 0)
			{
				technology.cost = 0;
			}
			if (lockDevolve)
			{
				// Setting the multiplier to -1 and cantDevolve on every tech also makes the
				// devolve-cost change below fail for each of them.
				technology.devolveCostMultipler = -1f;
				technology.cantDevolve = true;
			}
			// The per-type devolve costs are shared, so they are bumped only once, at the first
			// qualifying tech.
			if (devolveCostChange != 0 && technology.devolveCostMultipler > 0f && !technology.cantDevolve && !isSaveGame && !devolveCostsApplied)
			{
				devolveCostsApplied = true;
				d.symptomDevolveCost += devolveCostChange;
				d.abilityDevolveCost += devolveCostChange;
				d.transmissionDevolveCost += devolveCostChange;
			}
			// With the modifier present, every tech's refundPerc is set to 1.
			if (refundOnDevolve)
			{
				technology.refundPerc = 1f;
			}
		}
		if (MapModsCommon.HasMapModifier("ontechsloaded_tech_lock_random"))
		{
			// Locks up to three starter symptom techs, since starterTechsOnly is true.
			MapModsCommon.LockRandomTech(d, 3, true, new Technology.ETechType[]
			{
				Technology.ETechType.symptom
			});
		}
		if (MapModsCommon.HasMapModifier("ontechsloaded_transcendence_lock"))
		{
			foreach (Technology technology in techs)
			{
				// Only the first tech with this id is padlocked; the loop stops there.
				if (technology.id == "transcendence")
				{
					technology.padlocked = true;
					break;
				}
			}
		}
		if (MapModsCommon.HasMapModifier("ontechsloaded_severity_zero"))
		{
			foreach (Technology technology in techs)
			{
				// Sets each tech's change to severity to zero.
				technology.changeToSeverity = 0f;
			}
		}
	}

	/// <summary>
	/// Records actionName on the country, stamped with the world's current DiseaseTurn, so the
	/// modifier shows as a government action.
	/// </summary>
	private static void CreateFakeGovernmentAction(string id, string actionName, Country c)
	{
		c.AddFakeGovAction(actionName, World.instance.DiseaseTurn);
	}

	/// <summary>
	/// Runs per country at load; the swap modifiers invert paired traits and the budget modifiers
	/// scale medicalBudget.
	/// </summary>
	public static void OnCountryLoaded(World w, Country c)
	{
		// A swap only runs when at least one trait of the pair is set; both flags are inverted, so
		// hot-only becomes cold-only.
		if (c.hot || c.cold)
		{
			if (MapModsCommon.HasMapModifier("oncountryloaded_thermal_stat_swap"))
			{
				c.hot = !c.hot;
				c.cold = !c.cold;
				// The description is cleared after the swap; if both traits had been set, both are
				// now false and the action name stays empty.
				c.countryDescription = "";
				string actionName = "";
				if (c.hot)
				{
					actionName = "Thermal Shift: Hot";
				}
				else if (c.cold)
				{
					actionName = "Thermal Shift: Cold";
				}
				MapModsCommon.CreateFakeGovernmentAction("mapmodifier_oncountryloaded_thermal_stat_swap", actionName, c);
			}
		}
		// Same inversion for poverty and wealthy.
		if (c.poverty || c.wealthy)
		{
			if (MapModsCommon.HasMapModifier("oncountryloaded_wealth_stat_swap"))
			{
				c.poverty = !c.poverty;
				c.wealthy = !c.wealthy;
				c.countryDescription = "";
				string actionName = "";
				if (c.wealthy)
				{
					actionName = "Wealth Shift: Rich";
				}
				else if (c.poverty)
				{
					actionName = "Wealth Shift: Poor";
				}
				MapModsCommon.CreateFakeGovernmentAction("mapmodifier_oncountryloaded_wealth_stat_swap", actionName, c);
			}
		}
		// Same inversion for humid and arid.
		if (c.humid || c.arid)
		{
			if (MapModsCommon.HasMapModifier("oncountryloaded_humid_stat_swap"))
			{
				c.humid = !c.humid;
				c.arid = !c.arid;
				c.countryDescription = "";
				string actionName = "";
				if (c.humid)
				{
					actionName = "Climate Shift: Humid";
				}
				else if (c.arid)
				{
					actionName = "Climate Shift: Arid";
				}
				MapModsCommon.CreateFakeGovernmentAction("mapmodifier_oncountryloaded_humid_stat_swap", actionName, c);
			}
		}
		// Same inversion for urban and rural.
		if (c.urban || c.rural)
		{
			if (MapModsCommon.HasMapModifier("oncountryloaded_urban_stat_swap"))
			{
				c.urban = !c.urban;
				c.rural = !c.rural;
				c.countryDescription = "";
				string actionName = "";
				if (c.urban)
				{
					actionName = "Development Shift: Urban";
				}
				else if (c.rural)
				{
					actionName = "Development Shift: Rural";
				}
				MapModsCommon.CreateFakeGovernmentAction("mapmodifier_oncountryloaded_urban_stat_swap", actionName, c);
			}
		}
		if (MapModsCommon.HasMapModifier("oncountryloaded_medical_budget_up"))
		{
			// Up and down together cancel: 100 becomes 200, then 100.
			c.medicalBudget *= 2f;
		}
		if (MapModsCommon.HasMapModifier("oncountryloaded_medical_budget_down"))
		{
			c.medicalBudget *= 0.5f;
		}
	}

	/// <summary>
	/// Reshapes populations once all countries exist; each modifier picks up to three countries and
	/// resets healthyPopulation to the new total.
	/// </summary>
	public static void OnCountriesLoaded(World w, List<Country> countries)
	{
		if (MapModsCommon.HasMapModifier("oncountriesloaded_smallest_gain_pop"))
		{
			// A sorted copy leaves the caller's country list in its original order.
			List<Country> sorted = new List<Country>(countries);
			sorted.Sort((Country a, Country b) => a.originalPopulation.CompareTo(b.originalPopulation));
			for (int i = 0; i < 3 && i < sorted.Count; i++)
			{
				Country country = sorted[i];
				// Population becomes 11 times plus one million: 500,000 becomes 6,500,000.
				country.originalPopulation *= 11L;
				country.originalPopulation += 1000000L;
				country.healthyPopulation = country.originalPopulation;
				country.medicalBudget *= 1.5f;
				Debug.Log(string.Format("Set {0} population to {1}", country.name, country.healthyPopulation));
				country.actionsTaken.Add("gov_trigger_oncountriesloaded_smallest_gain_pop");
			}
		}
		// Runs after the previous modifier, so a country enlarged there can then be picked here if
		// it now ranks in the top three.
		if (MapModsCommon.HasMapModifier("oncountriesloaded_largest_lose_pop"))
		{
			List<Country> sorted = new List<Country>(countries);
			sorted.Sort((Country a, Country b) => b.originalPopulation.CompareTo(a.originalPopulation));
			for (int j = 0; j < 3 && j < sorted.Count; j++)
			{
				Country country = sorted[j];
				// Keeps a tenth, rounded down through a float: 80,000,000 becomes 8,000,000.
				long newPopulation = (long)Mathf.Floor((float)country.originalPopulation * 0.1f);
				country.originalPopulation = newPopulation;
				country.healthyPopulation = country.originalPopulation;
				Debug.Log(string.Format("Set {0} population to {1}", country.name, country.healthyPopulation));
				country.actionsTaken.Add("gov_trigger_oncountriesloaded_largest_lose_pop");
			}
		}
		if (MapModsCommon.HasMapModifier("oncountriesloaded_rand_one_pop"))
		{
			List<Country> shuffled = new List<Country>(countries);
			// w.Mission is read without a null check; the seeded shuffle makes the three picks
			// repeat for the same mission seed.
			FixedSeedRand fixedSeedRand = new FixedSeedRand(w.Mission.seed + 41612);
			fixedSeedRand.SetStdRandParameters();
			fixedSeedRand.Shuffle<Country>(shuffled);
			for (int k = 0; k < 3 && k < shuffled.Count; k++)
			{
				Country country = shuffled[k];
				// Population 1 and a tenth of the medical budget, each logged and recorded as a
				// government trigger.
				country.originalPopulation = 1L;
				country.healthyPopulation = country.originalPopulation;
				country.medicalBudget *= 0.1f;
				Debug.Log(string.Format("Set {0} population to {1}", country.name, country.healthyPopulation));
				country.actionsTaken.Add("gov_trigger_oncountriesloaded_rand_one_pop");
			}
		}
	}

	/// <summary>
	/// Runs when a DNA bubble is popped; country effects need c, while the global, cure, mutation
	/// and cost effects run with or without it.
	/// </summary>
	public static void OnDnaBubblePopped(Disease d, Country c)
	{
		// The seed offset grows with each bubble popped, so each pop draws new cost factors.
		int iRandSeed = d.numDNABubbles * 55;
		World instance = World.instance;
		if (c != null)
		{
			if (MapModsCommon.HasMapModifier("ondnabubblepopped_local_infectivity_up"))
			{
				// Adds a quarter of global infectiousness, at least 1: global 2 adds 1, global 10
				// adds 2.5.
				c.govLocalInfectiousness += Mathf.Max(1f, d.globalInfectiousness * 0.25f);
			}
			if (MapModsCommon.HasMapModifier("ondnabubblepopped_local_infectivity_down"))
			{
				// The down modifiers subtract 40%, at least 1, so up and down together lower the
				// value overall.
				c.govLocalInfectiousness -= Mathf.Max(1f, d.globalInfectiousness * 0.4f);
			}
			if (MapModsCommon.HasMapModifier("ondnabubblepopped_local_lethality_up"))
			{
				c.govLocalLethality += Mathf.Max(1f, d.globalLethality * 0.25f);
			}
			if (MapModsCommon.HasMapModifier("ondnabubblepopped_local_lethality_down"))
			{
				c.govLocalLethality -= Mathf.Max(1f, d.globalLethality * 0.4f);
			}
			// Skipped for a country that is already fully dead.
			if (MapModsCommon.HasMapModifier("ondnabubblepopped_country_pop_dead") && c.deadPopulation < c.originalPopulation)
			{
				// Every living group, including immune and susceptible healthy people and the
				// infected, moves to dead, and the country is shut down and loses 20 public order.
				c.TransferPopulation((double)c.healthyPopulation, Country.EPopulationType.HEALTHY, d, Country.EPopulationType.DEAD, 0.0);
				c.TransferPopulation((double)c.healthyPopulationImmune, Country.EPopulationType.HEALTHY_IMMUNE, d, Country.EPopulationType.DEAD, 0.0);
				c.TransferPopulation((double)c.healthyPopulationSusceptible, Country.EPopulationType.HEALTHY_SUSCEPTIBLE, d, Country.EPopulationType.DEAD, 0.0);
				c.TransferPopulation((double)c.GetLocalDisease(d).infectedPopulation, Country.EPopulationType.INFECTED, d, Country.EPopulationType.DEAD, 0.0);
				c.govActionsAllowed = false;
				c.airportStatus = false;
				c.portStatus = false;
				c.borderStatus = false;
				c.govPublicOrder -= 20f;
				MapModsCommon.CreateFakeGovernmentAction("ondnabubblepopped_country_pop_dead_" + c.id, CLocalisationManager.GetText("Destroyed", CLocalisationManager.ETextType.EAllText, null), c);
				World.instance.AddNewsItem(new IGame.NewsItem(new ParameterisedString("%s has been destroyed", new string[]
				{
					"country.name"
				}), d, c, 3));
			}
			// Needs at least one infected in the country; the shut-down only follows if the
			// transfer leaves it fully dead.
			if (MapModsCommon.HasMapModifier("ondnabubblepopped_country_infected_dead") && c.GetLocalDisease(d).infectedPopulation > 0L)
			{
				c.TransferPopulation((double)c.GetLocalDisease(d).infectedPopulation, Country.EPopulationType.INFECTED, d, Country.EPopulationType.DEAD, 0.0);
				MapModsCommon.CreateFakeGovernmentAction("ondnabubblepopped_country_infected_dead" + c.id, "All Infected executed", c);
				if (c.deadPopulation >= c.originalPopulation)
				{
					c.govActionsAllowed = false;
					c.airportStatus = false;
					c.portStatus = false;
					c.borderStatus = false;
				}
				World.instance.AddNewsItem(new IGame.NewsItem(new ParameterisedString("%s executes all infected", new string[]
				{
					"country.name"
				}), d, c, 3));
			}
			// Moves the whole healthy group to infected.
			if (MapModsCommon.HasMapModifier("ondnabubblepopped_country_healthy_infected") && c.healthyPopulation > 0L)
			{
				c.TransferPopulation((double)c.healthyPopulation, Country.EPopulationType.HEALTHY, d, Country.EPopulationType.INFECTED, 0.0);
				MapModsCommon.CreateFakeGovernmentAction("ondnabubblepopped_country_healthy_infected" + c.id, "All Healthy infected", c);
				World.instance.AddNewsItem(new IGame.NewsItem(new ParameterisedString("%s suffers spontaneous infection", new string[]
				{
					"country.name"
				}), d, c, 3));
			}
			// Moves all infected back to healthy.
			if (MapModsCommon.HasMapModifier("ondnabubblepopped_country_infected_healthy") && c.GetLocalDisease(d).infectedPopulation > 0L)
			{
				c.TransferPopulation((double)c.GetLocalDisease(d).infectedPopulation, Country.EPopulationType.INFECTED, d, Country.EPopulationType.HEALTHY, 0.0);
				MapModsCommon.CreateFakeGovernmentAction("ondnabubblepopped_country_healthy_infected" + c.id, "All Infected recovered", c);
				World.instance.AddNewsItem(new IGame.NewsItem(new ParameterisedString("%s experiences miracle recovery", new string[]
				{
					"country.name"
				}), d, c, 3));
			}
			// The two actions are recorded first, then infected and then dead move to healthy; the
			// condition needs infected plus dead above zero.
			if (MapModsCommon.HasMapModifier("ondnabubblepopped_country_infected_dead_healthy") && c.GetLocalDisease(d).infectedPopulation + c.deadPopulation > 0L)
			{
				MapModsCommon.CreateFakeGovernmentAction("ondnabubblepopped_country_infected_dead_healthyA" + c.id, "All Infected recovered", c);
				MapModsCommon.CreateFakeGovernmentAction("ondnabubblepopped_country_infected_dead_healthyB" + c.id, "All Dead reincarnated", c);
				c.TransferPopulation((double)c.GetLocalDisease(d).infectedPopulation, Country.EPopulationType.INFECTED, d, Country.EPopulationType.HEALTHY, 0.0);
				c.TransferPopulation((double)c.deadPopulation, Country.EPopulationType.DEAD, d, Country.EPopulationType.HEALTHY, 0.0);
				World.instance.AddNewsItem(new IGame.NewsItem(new ParameterisedString("%s experiences reincarnation", new string[]
				{
					"country.name"
				}), d, c, 3));
			}
			// The airport and port idents also check the country has them; land borders have no
			// such flag here.
			if (c.hasAirports && MapModsCommon.HasMapModifier("ondnabubblepopped_open_airport"))
			{
				MapModsCommon.OpenRandomCountryAirport(instance, 1, c);
			}
			if (c.hasPorts && MapModsCommon.HasMapModifier("ondnabubblepopped_open_port"))
			{
				MapModsCommon.OpenRandomCountryPort(instance, 1, c);
			}
			if (MapModsCommon.HasMapModifier("ondnabubblepopped_open_land"))
			{
				MapModsCommon.OpenRandomCountryLandBorder(instance, 1, c);
			}
			if (c.hasAirports && MapModsCommon.HasMapModifier("ondnabubblepopped_close_airport"))
			{
				MapModsCommon.CloseRandomCountryAirport(instance, 1, c);
			}
			if (c.hasPorts && MapModsCommon.HasMapModifier("ondnabubblepopped_close_port"))
			{
				MapModsCommon.CloseRandomCountryPort(instance, 1, c);
			}
			if (MapModsCommon.HasMapModifier("ondnabubblepopped_close_land"))
			{
				MapModsCommon.CloseRandomCountryLandBorder(instance, 1, c);
			}
			if (MapModsCommon.HasMapModifier("ondnabubblepopped_medical_budget_up"))
			{
				c.medicalBudget *= 2f;
			}
			if (MapModsCommon.HasMapModifier("ondnabubblepopped_medical_budget_down"))
			{
				c.medicalBudget *= 0.5f;
			}
		}
		// Global changes at 1% use the 0.5 floor most of the time: infectiousness 10 would give
		// 0.1, so the step is 0.5.
		if (MapModsCommon.HasMapModifier("ondnabubblepopped_global_infectivity_up"))
		{
			MapModsCommon.ChangeGlobalInfectiousness(d, 0.01f, 0.5f);
		}
		if (MapModsCommon.HasMapModifier("ondnabubblepopped_global_infectivity_down"))
		{
			MapModsCommon.ChangeGlobalInfectiousness(d, -0.01f, 0.5f);
		}
		if (MapModsCommon.HasMapModifier("ondnabubblepopped_global_lethality_up"))
		{
			MapModsCommon.ChangeGlobalLethality(d, 0.01f, 0.5f);
		}
		if (MapModsCommon.HasMapModifier("ondnabubblepopped_global_lethality_down"))
		{
			MapModsCommon.ChangeGlobalLethality(d, -0.01f, 0.5f);
		}
		if (MapModsCommon.HasMapModifier("ondnabubblepopped_cure_progress_down"))
		{
			// Raises cureBaseMultiplier by 0.05 per pop.
			d.cureBaseMultiplier += 0.05f;
		}
		if (MapModsCommon.HasMapModifier("ondnabubblepopped_mutate"))
		{
			// Sets the counter to its trigger value.
			d.mutationCounter = d.mutationTrigger;
		}
		// The three tab factors and costOffset follow the same 0-means-off rule as the global factor.
		float costFactor = 0f;
		float transmissionCostFactor = 0f;
		float symptomCostFactor = 0f;
		float abilityCostFactor = 0f;
		int costOffset = 0;
		// Each factor uses its own seed constant, so the global and tab factors differ even on the
		// same pop.
		if (MapModsCommon.HasMapModifier("ondnabubblepopped_randomise_cost"))
		{
			costFactor = new FixedSeedRand(d.Mission.seed + 6165 + iRandSeed).RandomFloat(0.5f, 2f);
		}
		if (MapModsCommon.HasMapModifier("ondnabubblepopped_randomise_transmission_cost"))
		{
			transmissionCostFactor = new FixedSeedRand(d.Mission.seed + 7518 + iRandSeed).RandomFloat(0.5f, 2f);
		}
		if (MapModsCommon.HasMapModifier("ondnabubblepopped_randomise_symptom_cost"))
		{
			symptomCostFactor = new FixedSeedRand(d.Mission.seed + 3426 + iRandSeed).RandomFloat(0.5f, 2f);
		}
		if (MapModsCommon.HasMapModifier("ondnabubblepopped_randomise_ability_cost"))
		{
			abilityCostFactor = new FixedSeedRand(d.Mission.seed + 1298 + iRandSeed).RandomFloat(0.5f, 2f);
		}
		if (MapModsCommon.HasMapModifier("ondnabubblepopped_tech_costs_up"))
		{
			costOffset++;
		}
		if (MapModsCommon.HasMapModifier("ondnabubblepopped_tech_costs_down"))
		{
			costOffset--;
		}
		// Up and down for one tab give net +1 for transmission and ability, and 0 for symptom.
		if (MapModsCommon.HasMapModifier("ondnabubblepopped_tech_costs_up_transmission"))
		{
			d.transmissionExtraCost += 2;
		}
		if (MapModsCommon.HasMapModifier("ondnabubblepopped_tech_costs_up_symptom"))
		{
			d.symptomExtraCost += 2;
		}
		if (MapModsCommon.HasMapModifier("ondnabubblepopped_tech_costs_up_ability"))
		{
			d.abilityExtraCost += 2;
		}
		if (MapModsCommon.HasMapModifier("ondnabubblepopped_tech_costs_down_transmission"))
		{
			d.transmissionExtraCost -= 1;
		}
		if (MapModsCommon.HasMapModifier("ondnabubblepopped_tech_costs_down_symptom"))
		{
			d.symptomExtraCost -= 2;
		}
		if (MapModsCommon.HasMapModifier("ondnabubblepopped_tech_costs_down_ability"))
		{
			d.abilityExtraCost -= 1;
		}
		// For one tech, several rescales can match: the global one and its tab's one. Each writes
		// the mod from the base cost, so the last matching rescale wins before costOffset is applied.
		foreach (Technology technology in d.technologies)
		{
			if (costFactor > 0f)
			{
				d.SetTechCostMod(technology, (int)((float)technology.cost * costFactor) - technology.cost);
			}
			if (transmissionCostFactor > 0f && technology.gridType == Technology.ETechType.transmission)
			{
				d.SetTechCostMod(technology, (int)((float)technology.cost * transmissionCostFactor) - technology.cost);
			}
			if (symptomCostFactor > 0f && technology.gridType == Technology.ETechType.symptom)
			{
				d.SetTechCostMod(technology, (int)((float)technology.cost * symptomCostFactor) - technology.cost);
			}
			if (abilityCostFactor > 0f && technology.gridType == Technology.ETechType.ability)
			{
				d.SetTechCostMod(technology, (int)((float)technology.cost * abilityCostFactor) - technology.cost);
			}
			// costOffset is subtracted after any rescale, so it stacks on the rescaled mod.
			d.SetTechCostMod(technology, d.GetTechCostMod(technology) - costOffset);
		}
		if (MapModsCommon.HasMapModifier("ondnabubblepopped_tech_lock_random"))
		{
			// Locks one non-starter tech of any type.
			MapModsCommon.LockRandomTech(d, 1, false, new Technology.ETechType[0]);
		}
		if (MapModsCommon.HasMapModifier("ondnabubblepopped_scale_dna_up"))
		{
			// A fifth of evo_points, at least 1: 10 points add 2, and 0 points add 1.
			d.evo_points += Mathf.Max(1, Mathf.RoundToInt((float)d.evo_points * 0.2f));
		}
		if (MapModsCommon.HasMapModifier("ondnabubblepopped_stack_dna"))
		{
			// Increments bonusIconDnaGain once per pop.
			d.bonusIconDnaGain++;
		}
	}

	/// <summary>
	/// Runs when a nexus is popped; c is used without a null check, and nexus number 1 gates the
	/// one-time effects.
	/// </summary>
	public static void OnNexusPopped(Disease d, Country c, int nexus)
	{
		if (MapModsCommon.HasMapModifier("onnexuspopped_starting_infected"))
		{
			// Moves 10,000 healthy people to infected for each one already infected: 3 infected
			// moves 30,000.
			c.TransferPopulation((double)(c.GetLocalDisease(d).infectedPopulation * 10000L), Country.EPopulationType.HEALTHY, d, Country.EPopulationType.INFECTED, 0.0);
		}
		if (MapModsCommon.HasMapModifier("onnexuspopped_starting_dna"))
		{
			d.evo_points += 12;
		}
		// The idents checked in this block carry other hooks' prefixes but are applied here, only
		// for the first nexus.
		if (nexus == 1)
		{
			if (MapModsCommon.HasMapModifier("onnexuspopped_bubbles_down"))
			{
				d.bubbleShowTimeMulti = 0.1f;
			}
			if (MapModsCommon.HasMapModifier("onnexuspopped_genetic_drift"))
			{
				d.geneticDrift += 1f;
				d.geneticDriftMulti += 0.1f;
			}
			if (MapModsCommon.HasMapModifier("onnexuspopped_win_infected_world"))
			{
				d.winInfectWorld = true;
			}
			if (MapModsCommon.HasMapModifier("ondnabubblepopped_double_dna"))
			{
				d.bonusIconDnaMulti = 2f;
			}
			if (MapModsCommon.HasMapModifier("oncountriesloaded_rand_borders_shut"))
			{
				// Closes land borders in up to five shuffled countries, and ports in up to five
				// with the next ident.
				MapModsCommon.CloseRandomCountryLandBorder(World.instance, 5, null);
			}
			if (MapModsCommon.HasMapModifier("oncountriesloaded_rand_ports_shut"))
			{
				MapModsCommon.CloseRandomCountryPort(World.instance, 5, null);
			}
		}
	}

	/// <summary>
	/// Runs when a DNA bubble expires untouched; a smaller set of the popped-bubble effects, with
	/// the same split between country and global effects.
	/// </summary>
	public static void OnDnaBubbleExpired(Disease d, Country c)
	{
		// The offset grows with the count of bubbles left untouched.
		int iRandSeed = d.numDNABubblesWithoutTouch * 78;
		World instance = World.instance;
		if (c != null)
		{
			if (MapModsCommon.HasMapModifier("ondnabubbleexpired_local_infectivity_up"))
			{
				c.govLocalInfectiousness += Mathf.Max(1f, d.globalInfectiousness * 0.25f);
			}
			if (MapModsCommon.HasMapModifier("ondnabubbleexpired_local_infectivity_down"))
			{
				c.govLocalInfectiousness -= Mathf.Max(1f, d.globalInfectiousness * 0.4f);
			}
			if (MapModsCommon.HasMapModifier("ondnabubbleexpired_local_lethality_up"))
			{
				c.govLocalLethality += Mathf.Max(1f, d.globalLethality * 0.25f);
			}
			if (MapModsCommon.HasMapModifier("ondnabubbleexpired_local_lethality_down"))
			{
				c.govLocalLethality -= Mathf.Max(1f, d.globalLethality * 0.4f);
			}
			if (MapModsCommon.HasMapModifier("ondnabubbleexpired_country_pop_dead") && c.deadPopulation < c.originalPopulation)
			{
				c.TransferPopulation((double)c.healthyPopulation, Country.EPopulationType.HEALTHY, d, Country.EPopulationType.DEAD, 0.0);
				c.TransferPopulation((double)c.healthyPopulationImmune, Country.EPopulationType.HEALTHY_IMMUNE, d, Country.EPopulationType.DEAD, 0.0);
				c.TransferPopulation((double)c.healthyPopulationSusceptible, Country.EPopulationType.HEALTHY_SUSCEPTIBLE, d, Country.EPopulationType.DEAD, 0.0);
				c.TransferPopulation((double)c.GetLocalDisease(d).infectedPopulation, Country.EPopulationType.INFECTED, d, Country.EPopulationType.DEAD, 0.0);
				c.govActionsAllowed = false;
				c.airportStatus = false;
				c.portStatus = false;
				c.borderStatus = false;
				c.govPublicOrder -= 20f;
				MapModsCommon.CreateFakeGovernmentAction("ondnabubbleexpired_country_pop_dead" + c.id, CLocalisationManager.GetText("Destroyed", CLocalisationManager.ETextType.EAllText, null), c);
				World.instance.AddNewsItem(new IGame.NewsItem(new ParameterisedString("%s has been destroyed", new string[]
				{
					"country.name"
				}), d, c, 3));
			}
			if (c.hasAirports && MapModsCommon.HasMapModifier("ondnabubbleexpired_open_airport"))
			{
				MapModsCommon.OpenRandomCountryAirport(instance, 1, c);
			}
			if (c.hasPorts && MapModsCommon.HasMapModifier("ondnabubbleexpired_open_port"))
			{
				MapModsCommon.OpenRandomCountryPort(instance, 1, c);
			}
			if (MapModsCommon.HasMapModifier("ondnabubbleexpired_open_land"))
			{
				MapModsCommon.OpenRandomCountryLandBorder(instance, 1, c);
			}
			if (c.hasAirports && MapModsCommon.HasMapModifier("ondnabubbleexpired_close_airport"))
			{
				MapModsCommon.CloseRandomCountryAirport(instance, 1, c);
			}
			if (c.hasPorts && MapModsCommon.HasMapModifier("ondnabubbleexpired_close_port"))
			{
				MapModsCommon.CloseRandomCountryPort(instance, 1, c);
			}
			if (MapModsCommon.HasMapModifier("ondnabubbleexpired_close_land"))
			{
				MapModsCommon.CloseRandomCountryLandBorder(instance, 1, c);
			}
			if (MapModsCommon.HasMapModifier("ondnabubbleexpired_medical_budget_down"))
			{
				c.medicalBudget *= 0.5f;
			}
		}
		// Raises cureBaseMultiplier by 0.05 per expiry.
		if (MapModsCommon.HasMapModifier("ondnabubbleexpired_cure_progress_down"))
		{
			d.cureBaseMultiplier += 0.05f;
		}
		float costFactor = 0f;
		int costOffset = 0;
		if (MapModsCommon.HasMapModifier("ondnabubbleexpired_randomise_cost"))
		{
			// Uses the same seed constant as the popped randomise_cost, but a different counter in
			// the offset.
			costFactor = new FixedSeedRand(d.Mission.seed + 6165 + iRandSeed).RandomFloat(0.5f, 2f);
		}
		if (MapModsCommon.HasMapModifier("ondnabubbleexpired_tech_costs_down"))
		{
			costOffset--;
		}
		foreach (Technology technology in d.technologies)
		{
			if (costFactor > 0f)
			{
				d.SetTechCostMod(technology, (int)((float)technology.cost * costFactor) - technology.cost);
			}
			// costOffset is only ever 0 or -1, so this step adds 1 to the mod or leaves it unchanged.
			d.SetTechCostMod(technology, d.GetTechCostMod(technology) - costOffset);
		}
		if (MapModsCommon.HasMapModifier("ondnabubbleexpired_gain_dna"))
		{
			// Adds between 2 and 4 evoPoints, both ends included.
			IRand rand = new FixedSeedRand(d.Mission.seed + 374 + iRandSeed);
			d.evoPoints += rand.RandomIntInclusive(2, 4);
		}
		if (MapModsCommon.HasMapModifier("ondnabubbleexpired_stack_dna"))
		{
			d.bonusIconDnaGain++;
		}
	}

	/// <summary>
	/// Runs when a cure flask bubble is popped; only the close-all modifier needs a country.
	/// </summary>
	public static void OnCureFlaskBubblePopped(Disease d, Country c)
	{
		World instance = World.instance;
		// Closes that one country's airports and ports when it has them, and its land border.
		if (c != null && MapModsCommon.HasMapModifier("oncureflaskbubblepopped_close_all"))
		{
			if (c.hasAirports)
			{
				MapModsCommon.CloseRandomCountryAirport(instance, 1, c);
			}
			if (c.hasPorts)
			{
				MapModsCommon.CloseRandomCountryPort(instance, 1, c);
			}
			MapModsCommon.CloseRandomCountryLandBorder(instance, 1, c);
		}
		if (MapModsCommon.HasMapModifier("oncureflaskbubblepopped_lethality_up"))
		{
			MapModsCommon.ChangeGlobalLethality(d, 0.01f, 0.5f);
		}
		if (MapModsCommon.HasMapModifier("oncureflaskbubblepopped_tech_lock_random"))
		{
			MapModsCommon.LockRandomTech(d, 1, false, new Technology.ETechType[0]);
		}
		if (MapModsCommon.HasMapModifier("oncureflaskbubblepopped_take_dna"))
		{
			// Takes a flat 5 from evoPoints.
			d.evoPoints -= 5;
		}
		if (MapModsCommon.HasMapModifier("oncureflaskbubblepopped_halve_dna"))
		{
			// Removes half, at least 1: 9 points lose 4 (4.5 rounds to the even 4), and 1 point
			// loses 1 because 0.5 rounds to 0.
			d.evoPoints -= Mathf.Max(1, Mathf.RoundToInt((float)d.evoPoints * 0.5f));
		}
	}

	/// <summary>
	/// Runs when a cure flask bubble expires; opening and killing need c, cure randomising and DNA
	/// effects do not.
	/// </summary>
	public static void OnCureFlaskBubbleExpired(Disease d, Country c)
	{
		World instance = World.instance;
		int iRandSeed = (int)d.cureCompletePerc * 586702;
		if (c != null)
		{
			// Opens that one country's airports and ports when it has them, and its land border.
			if (MapModsCommon.HasMapModifier("oncureflaskbubbleexpired_open_all"))
			{
				if (c.hasAirports)
				{
					MapModsCommon.OpenRandomCountryAirport(instance, 1, c);
				}
				if (c.hasPorts)
				{
					MapModsCommon.OpenRandomCountryPort(instance, 1, c);
				}
				MapModsCommon.OpenRandomCountryLandBorder(instance, 1, c);
			}
			// Has no alive check; it moves every living group to dead, then shuts the country only
			// if it is now fully dead.
			if (MapModsCommon.HasMapModifier("oncureflaskbubbleexpired_country_pop_dead"))
			{
				c.TransferPopulation((double)c.healthyPopulation, Country.EPopulationType.HEALTHY, d, Country.EPopulationType.DEAD, 0.0);
				c.TransferPopulation((double)c.healthyPopulationImmune, Country.EPopulationType.HEALTHY_IMMUNE, d, Country.EPopulationType.DEAD, 0.0);
				c.TransferPopulation((double)c.healthyPopulationSusceptible, Country.EPopulationType.HEALTHY_SUSCEPTIBLE, d, Country.EPopulationType.DEAD, 0.0);
				c.TransferPopulation((double)c.GetLocalDisease(d).infectedPopulation, Country.EPopulationType.INFECTED, d, Country.EPopulationType.DEAD, 0.0);
				if (c.deadPopulation >= c.originalPopulation)
				{
					c.govActionsAllowed = false;
					c.airportStatus = false;
					c.portStatus = false;
					c.borderStatus = false;
				}
				MapModsCommon.CreateFakeGovernmentAction("oncureflaskbubbleexpired_country_pop_dead" + c.id, CLocalisationManager.GetText("Destroyed", CLocalisationManager.ETextType.EAllText, null), c);
				World.instance.AddNewsItem(new IGame.NewsItem(new ParameterisedString("%s has been destroyed", new string[]
				{
					"country.name"
				}), d, c, 3));
			}
		}
		if (MapModsCommon.HasMapModifier("oncureflaskbubbleexpired_randomise_cure"))
		{
			IRand rand = new FixedSeedRand(instance.Mission.seed + 2890 + iRandSeed);
			float oldCureResearch = d.globalCureResearch;
			// Research is reset to between 2% and 90% of cureRequirements, so it can move either
			// way from its old value.
			d.globalCureResearch = d.cureRequirements * rand.RandomFloat(0.02f, 0.9f);
			string headline;
			// The headline compares against the saved old value: old 500 and new 300 gives a
			// setback.
			if (oldCureResearch > d.globalCureResearch)
			{
				headline = "Cure research setback";
			}
			else
			{
				headline = "Cure research advances";
			}
			World.instance.AddNewsItem(new IGame.NewsItem(new ParameterisedString(headline), d, c, 3));
		}
		if (MapModsCommon.HasMapModifier("oncureflaskbubbleexpired_mutate"))
		{
			MapModsCommon.MutateRandomTech(d, null);
		}
		if (MapModsCommon.HasMapModifier("oncureflaskbubbleexpired_give_dna"))
		{
			// Adds a flat 7 to evoPoints.
			d.evoPoints += 7;
		}
	}

	/// <summary>
	/// Kills every living person in one country not yet fully dead, picked by a seeded shuffle.
	/// </summary>
	public static void KillRandomCountry(Disease d)
	{
		List<Country> candidates = new List<Country>();
		foreach (Country country in World.instance.countries)
		{
			if (country.deadPopulation < country.originalPopulation)
			{
				candidates.Add(country);
			}
		}
		// The seed has no per-call offset, so for the same candidate list the same country comes
		// first.
		FixedSeedRand fixedSeedRand = new FixedSeedRand(d.Mission.seed + 726);
		fixedSeedRand.SetStdRandParameters();
		fixedSeedRand.Shuffle<Country>(candidates);
		int numToKill = 1;
		// numToKill is 1 and the loop also stops at the list size, so no living country means no
		// kill.
		for (int i = 0; i < numToKill && i < candidates.Count; i++)
		{
			Country target = candidates[i];
			target.TransferPopulation((double)target.healthyPopulation, Country.EPopulationType.HEALTHY, d, Country.EPopulationType.DEAD, 0.0);
			target.TransferPopulation((double)target.healthyPopulationImmune, Country.EPopulationType.HEALTHY_IMMUNE, d, Country.EPopulationType.DEAD, 0.0);
			target.TransferPopulation((double)target.healthyPopulationSusceptible, Country.EPopulationType.HEALTHY_SUSCEPTIBLE, d, Country.EPopulationType.DEAD, 0.0);
			target.TransferPopulation((double)target.GetLocalDisease(d).infectedPopulation, Country.EPopulationType.INFECTED, d, Country.EPopulationType.DEAD, 0.0);
			// The country is shut down only if the transfers leave it fully dead.
			if (target.deadPopulation >= target.originalPopulation)
			{
				target.govActionsAllowed = false;
				target.airportStatus = false;
				target.portStatus = false;
				target.borderStatus = false;
			}
			MapModsCommon.CreateFakeGovernmentAction("mod_kill_random_country_" + target.id, "Destroyed", target);
			World.instance.AddNewsItem(new IGame.NewsItem(new ParameterisedString("%s has been destroyed", new string[]
			{
				"country.name"
			}), d, target, 3));
		}
	}

	/// <summary>
	/// Kills the infected, and only the infected, in one shuffled country.
	/// </summary>
	public static void KillRandomCountryInfected(Disease d)
	{
		string[] excludedIds = new string[]
		{
			"greenland",
			"caribbean",
			"madagascar",
			"papua",
			"philipines"
		};
		List<Country> candidates = new List<Country>();
		foreach (Country country in World.instance.countries)
		{
			// The listed ids are only candidates once they have no healthy population; any other
			// country passes this test.
			if (country.healthyPopulation <= 0L || !excludedIds.Contains(country.id))
			{
				// Needs more than 10 infected and a country not yet fully dead.
				if (country.GetLocalDisease(d).infectedPopulation > 10L && country.deadPopulation < country.originalPopulation)
				{
					candidates.Add(country);
				}
			}
		}
		FixedSeedRand fixedSeedRand = new FixedSeedRand(d.Mission.seed + 5852);
		fixedSeedRand.SetStdRandParameters();
		fixedSeedRand.Shuffle<Country>(candidates);
		int numToKill = 1;
		for (int j = 0; j < numToKill && j < candidates.Count; j++)
		{
			Country target = candidates[j];
			target.TransferPopulation((double)target.GetLocalDisease(d).infectedPopulation, Country.EPopulationType.INFECTED, d, Country.EPopulationType.DEAD, 0.0);
			if (target.deadPopulation >= target.originalPopulation)
			{
				target.govActionsAllowed = false;
				target.airportStatus = false;
				target.portStatus = false;
				target.borderStatus = false;
			}
			MapModsCommon.CreateFakeGovernmentAction("mod_kill_random_country_infected_" + target.id, "All Infected executed", target);
			World.instance.AddNewsItem(new IGame.NewsItem(new ParameterisedString("%s executes all infected", new string[]
			{
				"country.name"
			}), d, target, 3));
		}
	}

	/// <summary>
	/// Reopens airports in the highest-scoring countries whose airports are closed for the first
	/// disease; picks come from the score order, with no random draw.
	/// </summary>
	public static void OpenRandomCountryAirport(World w, int numCountries = 1, Country onlyThisCountry = null)
	{
		List<ValueTuple<Country, float>> candidates = new List<ValueTuple<Country, float>>();
		// Without a disease there is no local disease to check, so it logs an error and opens
		// nothing.
		if (w.diseases.Count == 0)
		{
			Debug.LogError("Cannot open airports, no diseases set yet");
			return;
		}
		// Only the first disease's local state is checked and changed.
		Disease d = w.diseases[0];
		foreach (Country country in World.instance.countries)
		{
			if ((onlyThisCountry == null || country == onlyThisCountry) && country.hasAirports && !country.GetLocalDisease(d).AreAirportsOpen())
			{
				// Score is the infected share weighted by population share, plus one term per air
				// route: each neighbour adds 1 minus its infected share, doubled when its ports
				// are open.
				float score = country.infectedPercent * (country.originalPopulation / World.instance.totalPopulation);
				foreach (TravelRoute travelRoute in country.airRoutes)
				{
					Country neighbour = travelRoute.source;
					if (neighbour == country)
					{
						neighbour = travelRoute.destination;
					}
					// Example: neighbours 20% and 50% infected, first with open ports, add 1.6 +
					// 0.5 = 2.1.
					float routeScore = 1f - neighbour.infectedPercent;
					if (neighbour.GetLocalDisease(d).ArePortsOpen())
					{
						routeScore *= 2f;
					}
					score += routeScore;
				}
				candidates.Add(new ValueTuple<Country, float>(country, score));
			}
		}
		// Sorted highest score first; the first numCountries are opened, or fewer if fewer
		// qualify.
		candidates.Sort((ValueTuple<Country, float> a, ValueTuple<Country, float> b) => b.Item2.CompareTo(a.Item2));
		for (int j = 0; j < numCountries && j < candidates.Count; j++)
		{
			Country target = candidates[j].Item1;
			// Clears the forced closure flag and sets the status, both needed to reopen.
			target.GetLocalDisease(d).forceCloseAirBorders = false;
			target.airportStatus = true;
			MapModsCommon.CreateFakeGovernmentAction("mod_openrandomcountryairport_" + target.id, "Airports reopened", target);
			World.instance.AddNewsItem(new IGame.NewsItem(new ParameterisedString("%s restarts all flights", new string[]
			{
				"country.name"
			}), d, target, 3));
		}
	}

	/// <summary>
	/// Same ranking as for airports, over sea routes and countries with ports whose ports are
	/// closed.
	/// </summary>
	public static void OpenRandomCountryPort(World w, int numCountries = 1, Country onlyThisCountry = null)
	{
		if (w.diseases.Count == 0)
		{
			Debug.LogError("Cannot open port, no diseases set yet");
			return;
		}
		Disease d = w.diseases[0];
		List<ValueTuple<Country, float>> candidates = new List<ValueTuple<Country, float>>();
		foreach (Country country in World.instance.countries)
		{
			if ((onlyThisCountry == null || country == onlyThisCountry) && country.hasPorts && !country.GetLocalDisease(d).ArePortsOpen())
			{
				float score = country.infectedPercent * (country.originalPopulation / World.instance.totalPopulation);
				foreach (TravelRoute travelRoute in country.seaRoutes)
				{
					Country neighbour = travelRoute.source;
					if (neighbour == country)
					{
						neighbour = travelRoute.destination;
					}
					float routeScore = 1f - neighbour.infectedPercent;
					if (neighbour.GetLocalDisease(d).ArePortsOpen())
					{
						routeScore *= 2f;
					}
					score += routeScore;
				}
				candidates.Add(new ValueTuple<Country, float>(country, score));
			}
		}
		candidates.Sort((ValueTuple<Country, float> a, ValueTuple<Country, float> b) => b.Item2.CompareTo(a.Item2));
		for (int j = 0; j < numCountries && j < candidates.Count; j++)
		{
			Country target = candidates[j].Item1;
			// Clears the forced port closure and sets portStatus.
			target.GetLocalDisease(d).forceClosePortBorders = false;
			target.portStatus = true;
			MapModsCommon.CreateFakeGovernmentAction("mod_openrandomcountryport_" + target.id, "Ports reopened", target);
			World.instance.AddNewsItem(new IGame.NewsItem(new ParameterisedString("%s reopens all ports", new string[]
			{
				"country.name"
			}), d, target, 3));
		}
	}

	/// <summary>
	/// Same ranking over countries whose land borders are closed for the first disease, scored over
	/// sea routes with neighbours' borders doubling the term.
	/// </summary>
	public static void OpenRandomCountryLandBorder(World w, int numCountries = 1, Country onlyThisCountry = null)
	{
		if (w.diseases.Count == 0)
		{
			Debug.LogError("Cannot open airports, no diseases set yet");
			return;
		}
		Disease d = w.diseases[0];
		List<ValueTuple<Country, float>> candidates = new List<ValueTuple<Country, float>>();
		foreach (Country country in World.instance.countries)
		{
			if ((onlyThisCountry == null || country == onlyThisCountry) && !country.GetLocalDisease(d).AreBordersOpen())
			{
				float score = country.infectedPercent * (country.originalPopulation / World.instance.totalPopulation);
				foreach (TravelRoute travelRoute in country.seaRoutes)
				{
					Country neighbour = travelRoute.source;
					if (neighbour == country)
					{
						neighbour = travelRoute.destination;
					}
					float routeScore = 1f - neighbour.infectedPercent;
					if (neighbour.GetLocalDisease(d).AreBordersOpen())
					{
						routeScore *= 2f;
					}
					score += routeScore;
				}
				// Islands score 0 so they sort after most others, but they stay candidates and can
				// still be picked when few remain.
				if (country.IsIsland())
				{
					score = 0f;
				}
				candidates.Add(new ValueTuple<Country, float>(country, score));
			}
		}
		candidates.Sort((ValueTuple<Country, float> a, ValueTuple<Country, float> b) => b.Item2.CompareTo(a.Item2));
		for (int j = 0; j < numCountries && j < candidates.Count; j++)
		{
			Country target = candidates[j].Item1;
			// Clears the forced land closure and sets borderStatus.
			target.GetLocalDisease(d).forceCloseLandBorders = false;
			target.borderStatus = true;
			MapModsCommon.CreateFakeGovernmentAction("mod_openrandomcountrylandborder_" + target.id, "Land Borders reopened", target);
			World.instance.AddNewsItem(new IGame.NewsItem(new ParameterisedString("%s reopens land borders", new string[]
			{
				"country.name"
			}), d, target, 3));
		}
	}

	/// <summary>
	/// Closes airports in up to numCountries shuffled countries whose airports are open; works
	/// before any disease exists by reading airportStatus instead.
	/// </summary>
	public static void CloseRandomCountryAirport(World w, int numCountries = 1, Country onlyThisCountry = null)
	{
		List<Country> candidates = new List<Country>();
		Disease disease = null;
		if (w.diseases.Count > 0)
		{
			disease = w.diseases[0];
		}
		string[] excludedIds = new string[]
		{
			"greenland",
			"caribbean",
			"madagascar",
			"papua",
			"philipines"
		};
		foreach (Country country in World.instance.countries)
		{
			// The listed ids are excluded only when no single country is given; a named country is
			// used even if it is on the list.
			if ((onlyThisCountry == null || country == onlyThisCountry) && (onlyThisCountry != null || !excludedIds.Contains(country.id)) && country.hasAirports && ((disease == null) ? country.airportStatus : country.GetLocalDisease(disease).AreAirportsOpen()))
			{
				candidates.Add(country);
			}
		}
		// w.Mission is read without a null check; the fixed seed makes the same candidates shuffle
		// the same way.
		FixedSeedRand fixedSeedRand = new FixedSeedRand(w.Mission.seed + 2256);
		fixedSeedRand.SetStdRandParameters();
		fixedSeedRand.Shuffle<Country>(candidates);
		for (int i = 0; i < numCountries && i < candidates.Count; i++)
		{
			Country target = candidates[i];
			target.airportStatus = false;
			// Before the first disease turn the close is recorded as an action id instead of a
			// fake action and news item.
			if (w.DiseaseTurn <= 0)
			{
				target.actionsTaken.Add("gov_trigger_close_random_airport");
			}
			else
			{
				MapModsCommon.CreateFakeGovernmentAction("mod_closerandomcountryairport_" + target.id, "Airports Closed", target);
				World.instance.AddNewsItem(new IGame.NewsItem(new ParameterisedString("%s bans all flights", new string[]
				{
					"country.name"
				}), disease, target, 3));
			}
		}
	}

	/// <summary>
	/// Same selection and reporting as the airport close, applied to ports, with its own seed
	/// constant.
	/// </summary>
	private static void CloseRandomCountryPort(World w, int numCountries = 1, Country onlyThisCountry = null)
	{
		List<Country> candidates = new List<Country>();
		string[] excludedIds = new string[]
		{
			"greenland",
			"caribbean",
			"madagascar",
			"papua",
			"philipines"
		};
		Disease disease = null;
		if (w.diseases.Count > 0)
		{
			disease = w.diseases[0];
		}
		foreach (Country country in World.instance.countries)
		{
			if ((onlyThisCountry == null || country == onlyThisCountry) && (onlyThisCountry != null || !excludedIds.Contains(country.id)) && country.hasPorts && ((disease == null) ? country.portStatus : country.GetLocalDisease(disease).ArePortsOpen()))
			{
				candidates.Add(country);
			}
		}
		FixedSeedRand fixedSeedRand = new FixedSeedRand(w.Mission.seed + 73322);
		fixedSeedRand.SetStdRandParameters();
		fixedSeedRand.Shuffle<Country>(candidates);
		for (int i = 0; i < numCountries && i < candidates.Count; i++)
		{
			Country target = candidates[i];
			target.portStatus = false;
			if (w.DiseaseTurn <= 0)
			{
				target.actionsTaken.Add("gov_trigger_close_random_port");
			}
			else
			{
				MapModsCommon.CreateFakeGovernmentAction("mod_closerandomcountryport_" + target.id, "Ports Closed", target);
				World.instance.AddNewsItem(new IGame.NewsItem(new ParameterisedString("%s closes all ports", new string[]
				{
					"country.name"
				}), disease, target, 3));
			}
		}
	}

	/// <summary>
	/// Same as the airport close for land borders, but without the excluded id list; islands are
	/// skipped once a disease exists.
	/// </summary>
	private static void CloseRandomCountryLandBorder(World w, int numCountries = 1, Country onlyThisCountry = null)
	{
		List<Country> candidates = new List<Country>();
		Disease disease = null;
		if (w.diseases.Count > 0)
		{
			disease = w.diseases[0];
		}
		foreach (Country country in World.instance.countries)
		{
			// With no disease the test is only borderStatus, so islands can be picked before any
			// disease exists.
			if ((onlyThisCountry == null || country == onlyThisCountry) && ((disease == null) ? country.borderStatus : (country.GetLocalDisease(disease).AreBordersOpen() && !country.IsIsland())))
			{
				candidates.Add(country);
			}
		}
		FixedSeedRand fixedSeedRand = new FixedSeedRand(w.Mission.seed + 314);
		fixedSeedRand.SetStdRandParameters();
		fixedSeedRand.Shuffle<Country>(candidates);
		for (int i = 0; i < numCountries && i < candidates.Count; i++)
		{
			Country target = candidates[i];
			target.borderStatus = false;
			if (w.DiseaseTurn <= 0)
			{
				target.actionsTaken.Add("gov_trigger_close_random_land_border");
			}
			else
			{
				MapModsCommon.CreateFakeGovernmentAction("mod_closerandomcountrylandborder_" + target.id, "Land Borders Closed", target);
				World.instance.AddNewsItem(new IGame.NewsItem(new ParameterisedString("%s shuts land borders", new string[]
				{
					"country.name"
				}), disease, target, 3));
			}
		}
	}

	/// <summary>
	/// Padlocks up to numToLock techs that are unevolved, unpadlocked and available, lowest
	/// techLevel first.
	/// </summary>
	private static void LockRandomTech(Disease d, int numToLock = 1, bool starterTechsOnly = false, params Technology.ETechType[] techTypes)
	{
		List<Technology> candidates = new List<Technology>();
		candidates.AddRange(d.technologies.FindAll((Technology t) => !d.IsTechEvolved(t) && !t.padlocked && d.IsTechAvailable(t)));
		// Sorting by techLevel makes the lowest-level qualifying techs lock first.
		candidates.Sort((Technology a, Technology b) => a.techLevel.CompareTo(b.techLevel));
		// An empty techTypes array means any type matches.
		bool filterByType = techTypes != null && techTypes.Length != 0;
		// Protected ids are never locked and do not count toward numToLock.
		HashSet<string> protectedIds = new HashSet<string>();
		protectedIds.Add("air_1");
		protectedIds.Add("water_1");
		protectedIds.Add("cytopathic_reanimation");
		protectedIds.Add("anaerobic_resuscitation");
		protectedIds.Add("genetic_swap");
		protectedIds.Add("eggs_1");
		protectedIds.Add("adoration");
		protectedIds.Add("devotion");
		protectedIds.Add("transcendence");
		int numLocked = 0;
		foreach (Technology technology in candidates)
		{
			if (!protectedIds.Contains(technology.id))
			{
				// startPoint must be 1 when starter techs are asked for and 0 otherwise, so the
				// two modes never pick the same tech.
				if (technology.startPoint == (starterTechsOnly ? 1 : 0) && (!filterByType || techTypes.Contains(technology.gridType)))
				{
					technology.padlocked = true;
					numLocked++;
				}
				// The count is checked after each non-protected tech, so the loop stops as soon as
				// enough are locked.
				if (numLocked >= numToLock)
				{
					break;
				}
			}
		}
	}

	/// <summary>
	/// Evolves one tech for free: with evolvedTech, a sibling from its tab; without it, a random
	/// tech of a type chosen by a seeded roll.
	/// </summary>
	public static void MutateRandomTech(Disease d, Technology evolvedTech = null)
	{
		if (evolvedTech != null)
		{
			// Excludes evolvedTech itself; same level first, then widened to any level in the tab.
			List<Technology> candidates = d.technologies.FindAll((Technology a) => a != evolvedTech && a.gridType == evolvedTech.gridType && a.level == evolvedTech.level && !d.IsTechEvolved(a) && !a.padlocked && d.IsTechAvailable(a));
			if (candidates.Count == 0)
			{
				candidates = d.technologies.FindAll((Technology a) => a != evolvedTech && a.gridType == evolvedTech.gridType && !d.IsTechEvolved(a) && !a.padlocked && d.IsTechAvailable(a));
			}
			IRand rand;
			// The seed is the mission seed plus two constants, so the shuffle order depends only
			// on the mission and the candidate list.
			rand = new FixedSeedRand(d.Mission.seed + 9861 + 36971);
			rand.Shuffle<Technology>(candidates);
			int numToEvolve = 1;
			int numEvolved = 0;
			foreach (Technology technology in candidates)
			{
				// Only the first shuffled candidate is evolved; an empty list evolves nothing.
				d.EvolveTech(technology, true);
				numEvolved++;
				if (numEvolved >= numToEvolve)
				{
					break;
				}
			}
			return;
		}
		// Without evolvedTech the seed shifts with evoPointsSpent, so each spend gives a fresh
		// roll.
		int iRandSeed = d.evoPointsSpent * 67;
		float roll = new FixedSeedRand(d.Mission.seed + 9861 + iRandSeed).RandomFloat();
		// Roll bands: up to 0.3 transmission, up to 0.8 symptom, above that ability; a roll of 0.5
		// picks symptom.
		if (roll <= 0.3f)
		{
			d.EvolveRandomTech(Technology.ETechType.transmission);
			return;
		}
		if (roll <= 0.8f)
		{
			d.EvolveRandomTech(Technology.ETechType.symptom);
			return;
		}
		d.EvolveRandomTech(Technology.ETechType.ability);
	}

	/// <summary>
	/// Scales global infectiousness by percentage with a minimum step of minChange in the same
	/// direction, and applies the same step to its max.
	/// </summary>
	public static void ChangeGlobalInfectiousness(Disease d, float percentage, float minChange = 0.5f)
	{
		float step = minChange;
		if (percentage > 0f)
		{
			// Growth is at least minChange: value 10 at 0.2 gives step 2, value 1 at 0.2 gives
			// step 0.5.
			step = Mathf.Max(minChange, d.globalInfectiousness * percentage);
		}
		else
		{
			// Shrinking is at least minChange down: value 1 at -0.2 gives -0.5, so 1 becomes 0.5.
			step = Mathf.Min(-minChange, d.globalInfectiousness * percentage);
		}
		// Both values are floored at 0, so a step larger than the current value stops at zero.
		d.globalInfectiousness = Mathf.Max(0f, d.globalInfectiousness + step);
		d.global_infectiousness_max = Mathf.Max(0f, d.global_infectiousness_max + step);
	}

	/// <summary>
	/// Same step rules as ChangeGlobalInfectiousness, applied to global lethality and its max, each
	/// floored at 0.
	/// </summary>
	private static void ChangeGlobalLethality(Disease d, float percentage, float minChange = 0.5f)
	{
		float step = minChange;
		if (percentage > 0f)
		{
			step = Mathf.Max(minChange, d.globalLethality * percentage);
		}
		else
		{
			step = Mathf.Min(-minChange, d.globalLethality * percentage);
		}
		d.globalLethality = Mathf.Max(0f, d.globalLethality + step);
		d.global_lethality_max = Mathf.Max(0f, d.global_lethality_max + step);
	}
}
