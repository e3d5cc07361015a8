using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Static hooks that apply the current mission's map modifiers at load time, on simulation ticks,
/// on tech changes and on bubble events. Each effect is keyed by a modifier ident string, so
/// changing an ident here breaks the link to missions that use it. Random picks come from
/// FixedSeedRand seeded from the mission seed, so the same mission makes the same choices.
/// </summary>
public class MapModsCommon
{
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
		return string.Join(",", (from a in World.instance.Mission.mapmods
		select a.ident).ToArray<string>());
	}

	public static bool HasMapModifier(string ident)
	{
		// This returns false when there is no world or mission, so every hook is a no-op outside a
		// mission.
		return !(World.instance == null) && !(World.instance.Mission == null) && World.instance.Mission.HasMapModifier(ident);
	}

	/// <summary>
	/// mapMod is null whenever the method returns false.
	/// </summary>
	public static bool GetMapModifier(string ident, out MapMod mapMod)
	{
		if (!MapModsCommon.HasMapModifier(ident))
		{
			mapMod = null;
			return false;
		}
		return World.instance.Mission.GetMapModifier(ident, out mapMod);
	}

	public static void OnMutationEventFire(Disease d)
	{
		if (MapModsCommon.HasMapModifier("onmutationeventfire_dna"))
		{
			// Each matching event adds a flat 8 DNA.
			d.evoPoints += 8;
		}
	}

	public static void OnDiseaseLoaded(Disease w)
	{
		if (w.Mission != null)
		{
			// Any disease loaded with a mission sets this world-wide flag. It is set here and
			// never cleared in this method.
			World.instance.scenarioEventRestriction = true;
		}
		// The up and down modifiers for the same stat cancel each other. Both present leaves the
		// stat unchanged.
		if (MapModsCommon.HasMapModifier("ondiseaseloaded_wealth_up"))
		{
			w.wealthy += 1f;
		}
		if (MapModsCommon.HasMapModifier("ondiseaseloaded_wealth_down"))
		{
			w.wealthy += -1f;
		}
		if (MapModsCommon.HasMapModifier("ondiseaseloaded_poverty_up"))
		{
			w.poverty += 1f;
		}
		if (MapModsCommon.HasMapModifier("ondiseaseloaded_poverty_down"))
		{
			w.poverty += -1f;
		}
		if (MapModsCommon.HasMapModifier("ondiseaseloaded_urban_up"))
		{
			w.urban += 1f;
		}
		if (MapModsCommon.HasMapModifier("ondiseaseloaded_urban_down"))
		{
			w.urban += -1f;
		}
		if (MapModsCommon.HasMapModifier("ondiseaseloaded_rural_up"))
		{
			w.rural += 1f;
		}
		if (MapModsCommon.HasMapModifier("ondiseaseloaded_rural_down"))
		{
			w.rural += -1f;
		}
		if (MapModsCommon.HasMapModifier("ondiseaseloaded_hot_up"))
		{
			w.hot += 1f;
		}
		if (MapModsCommon.HasMapModifier("ondiseaseloaded_hot_down"))
		{
			w.hot += -1f;
		}
		if (MapModsCommon.HasMapModifier("ondiseaseloaded_cold_up"))
		{
			w.cold += 1f;
		}
		if (MapModsCommon.HasMapModifier("ondiseaseloaded_cold_down"))
		{
			w.cold += -1f;
		}
		if (MapModsCommon.HasMapModifier("ondiseaseloaded_humid_up"))
		{
			w.humid += 1f;
		}
		if (MapModsCommon.HasMapModifier("ondiseaseloaded_humid_down"))
		{
			w.humid += -1f;
		}
		if (MapModsCommon.HasMapModifier("ondiseaseloaded_arid_up"))
		{
			w.arid += 1f;
		}
		if (MapModsCommon.HasMapModifier("ondiseaseloaded_arid_down"))
		{
			w.arid += -1f;
		}
		if (MapModsCommon.HasMapModifier("ondiseaseloaded_mutation_up"))
		{
			w.mutation += 1f;
		}
		if (MapModsCommon.HasMapModifier("ondiseaseloaded_mutation_down"))
		{
			w.mutation += -1f;
		}
		if (MapModsCommon.HasMapModifier("ondiseaseloaded_air_transmission_up"))
		{
			// Doubling runs before halving, so having both up and down modifiers returns the
			// original rate.
			w.air_transmission *= 2f;
		}
		if (MapModsCommon.HasMapModifier("ondiseaseloaded_water_transmission_up"))
		{
			w.sea_transmission *= 2f;
		}
		if (MapModsCommon.HasMapModifier("ondiseaseloaded_land_transmission_up"))
		{
			w.land_transmission *= 2f;
		}
		if (MapModsCommon.HasMapModifier("ondiseaseloaded_air_transmission_down"))
		{
			w.air_transmission *= 0.5f;
		}
		if (MapModsCommon.HasMapModifier("ondiseaseloaded_water_transmission_down"))
		{
			w.sea_transmission *= 0.5f;
		}
		if (MapModsCommon.HasMapModifier("ondiseaseloaded_land_transmission_down"))
		{
			w.land_transmission *= 0.5f;
		}
		if (MapModsCommon.HasMapModifier("ondiseaseloaded_lethality_top_zero"))
		{
			// Zeroing this multiplier happens at load time only.
			w.global_lethality_top_multipler = 0f;
		}
		if (MapModsCommon.HasMapModifier("ondiseaseloaded_threat_prediction"))
		{
			w.minResearchAllocation = 0.1f;
		}
		if (MapModsCommon.HasMapModifier("ondiseaseloaded_ai_assistants"))
		{
			w.globalResearchAiAssistMod = 0.5f;
		}
		if (MapModsCommon.HasMapModifier("ondiseaseloaded_agi"))
		{
			w.globalResearchAgiMod = 0.5f;
		}
	}

	public static void OnDiseaseSimulate(Disease d)
	{
		World instance = World.instance;
		int iRandSeed = (int)d.cureCompletePerc * 26540;
		bool flag = false;
		// Each of the three cure thresholds latches once it is crossed and unlatches when cure
		// progress falls back below it. flag is only true on a tick where some latch newly closed,
		// so the effects below fire once per crossing, not on every tick above the threshold.
		if (d.cureCompletePerc >= 0.7f)
		{
			if (!d.cureCompletePercOn70)
			{
				d.cureCompletePercOn70 = true;
				flag = true;
			}
		}
		else
		{
			d.cureCompletePercOn70 = false;
		}
		if (d.cureCompletePerc >= 0.4f)
		{
			if (!d.cureCompletePercOn40)
			{
				d.cureCompletePercOn40 = true;
				flag = true;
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
				flag = true;
			}
		}
		else
		{
			d.cureCompletePercOn10 = false;
		}
		// If progress jumps from 0.05 to 0.75 in one tick, all three latches close together but
		// this block still runs only once.
		if (flag)
		{
			int num = 0;
			if (MapModsCommon.HasMapModifier("on_cure_%_mutate"))
			{
				num++;
				// The tier comes from the highest latched threshold. Once 0.7 is reached all three
				// flags are true, so the else-if chain picks 70 first. Keep the checks in the
				// order 70, 40, 10.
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
				num++;
				MapModsCommon.ChangeGlobalInfectiousness(d, 0.2f, 0.5f);
			}
			if (MapModsCommon.HasMapModifier("on_cure_%_global_infectivity_down"))
			{
				num++;
				MapModsCommon.ChangeGlobalInfectiousness(d, -0.2f, 0.5f);
			}
			if (MapModsCommon.HasMapModifier("on_cure_%_global_lethality_up"))
			{
				num++;
				MapModsCommon.ChangeGlobalLethality(d, 0.2f, 0.5f);
			}
			if (MapModsCommon.HasMapModifier("on_cure_%_global_lethality_down"))
			{
				num++;
				MapModsCommon.ChangeGlobalLethality(d, -0.2f, 0.5f);
			}
			if (MapModsCommon.HasMapModifier("on_cure_%_kill_random_country"))
			{
				num++;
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
				num++;
				MapModsCommon.OpenRandomCountryAirport(instance, 2, null);
			}
			if (MapModsCommon.HasMapModifier("on_cure_%_open_port"))
			{
				num++;
				MapModsCommon.OpenRandomCountryPort(instance, 2, null);
			}
			if (MapModsCommon.HasMapModifier("on_cure_%_open_land"))
			{
				num++;
				MapModsCommon.OpenRandomCountryLandBorder(instance, 2, null);
			}
			if (MapModsCommon.HasMapModifier("on_cure_%_close_airport"))
			{
				num++;
				MapModsCommon.CloseRandomCountryAirport(instance, 2, null);
			}
			if (MapModsCommon.HasMapModifier("on_cure_%_close_port"))
			{
				num++;
				MapModsCommon.CloseRandomCountryPort(instance, 2, null);
			}
			if (MapModsCommon.HasMapModifier("on_cure_%_close_land"))
			{
				num++;
				MapModsCommon.CloseRandomCountryLandBorder(instance, 2, null);
			}
			// num2 stays 0 unless the randomise modifier is present, and 0 means no rescale. num3
			// is a flat offset subtracted from every tech's cost mod after any rescale.
			float num2 = 0f;
			int num3 = 0;
			if (MapModsCommon.HasMapModifier("on_cure_%_randomise_cost"))
			{
				num++;
				num2 = new FixedSeedRand(d.Mission.seed + 6521 + iRandSeed).RandomFloat(0.5f, 2f);
			}
			if (MapModsCommon.HasMapModifier("on_cure_%_tech_costs_up"))
			{
				num++;
				if (d.cureCompletePercOn70)
				{
					num3 += 3;
				}
				else if (d.cureCompletePercOn40)
				{
					num3 += 2;
				}
				else if (d.cureCompletePercOn10)
				{
					num3++;
				}
			}
			if (MapModsCommon.HasMapModifier("on_cure_%_tech_costs_down"))
			{
				num++;
				if (d.cureCompletePercOn70)
				{
					num3 -= 3;
				}
				else if (d.cureCompletePercOn40)
				{
					num3 -= 2;
				}
				else if (d.cureCompletePercOn10)
				{
					num3--;
				}
			}
			// The rescale is written first, then the offset is read back and adjusted, so the two
			// effects stack. For example, cost 10 with factor 1.5 gives a mod of 5, and num3 = 2
			// then leaves a mod of 3.
			foreach (Technology technology in d.technologies)
			{
				if (num2 > 0f)
				{
					// The mod is the scaled cost minus the base cost, truncated toward zero. Cost
					// 10 with factor 1.5 gives 5; factor 0.55 gives (int)5.5 - 10 = -5.
					d.SetTechCostMod(technology, (int)((float)technology.cost * num2) - technology.cost);
				}
				d.SetTechCostMod(technology, d.GetTechCostMod(technology) - num3);
			}
			if (MapModsCommon.HasMapModifier("on_cure_%_tech_lock_random"))
			{
				num++;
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
				num++;
				d.evo_points += 8;
			}
			if (MapModsCommon.HasMapModifier("on_cure_%_scale_dna_up"))
			{
				num++;
				// This adds half the current DNA, rounded, and always at least 1. Mathf.RoundToInt
				// rounds halves to even, so 9 points gives RoundToInt(4.5) = 4 and ends at 13,
				// while 0 points gives 1.
				d.evo_points += Mathf.Max(1, Mathf.RoundToInt((float)d.evo_points * 0.5f));
			}
			// num counts how many cure modifiers matched. The bubble only spawns when at least one
			// of them applied.
			if (d.Mission != null && d.nexus != null && num > 0)
			{
				d.nexus.SpawnOutbreakCureBubble(d);
			}
		}
	}

	public static void OnTechEvolved(Disease d, Technology t, bool free, bool isEvolved)
	{
		// The seed comes from the DNA spent so far, so each evolution rolls a different cost
		// factor while a replay with the same spending repeats it.
		int iRandSeed = d.evoPointsSpent * 48;
		World instance = World.instance;
		if (isEvolved)
		{
			if (!free && MapModsCommon.HasMapModifier("ontechevolved_mutate_random_type"))
			{
				MapModsCommon.MutateRandomTech(d, t);
			}
			if (!free && MapModsCommon.HasMapModifier("ontechevolved_mutate_random"))
			{
				MapModsCommon.MutateRandomTech(d, null);
			}
			if (!free && MapModsCommon.HasMapModifier("ontechevolved_tech_lock_random"))
			{
				MapModsCommon.LockRandomTech(d, 1, false, new Technology.ETechType[]
				{
					Technology.ETechType.symptom,
					Technology.ETechType.transmission
				});
			}
			if (MapModsCommon.HasMapModifier("ontechevolved_randomise_cost_tab"))
			{
				IRand rand = new FixedSeedRand(d.Mission.seed + 1367 + iRandSeed);
				foreach (Technology technology in d.technologies)
				{
					if (technology.gridType == t.gridType)
					{
						d.SetTechCostMod(technology, (int)((float)technology.cost * rand.RandomFloat(0.5f, 2f)) - technology.cost);
					}
				}
			}
			if (MapModsCommon.HasMapModifier("ontechevolved_double_cost_tab"))
			{
				// The first choice is an unevolved, unlocked, available tech in the same tab and
				// level. If there is none, any such tech in the tab is used. If both lists are
				// empty, nothing changes.
				List<Technology> list = d.technologies.FindAll((Technology tech) => tech.gridType == t.gridType && tech.level == t.level && !d.IsTechEvolved(tech) && !tech.padlocked && d.IsTechAvailable(tech));
				if (list.Count <= 0)
				{
					list = d.technologies.FindAll((Technology tech) => tech.gridType == t.gridType && !d.IsTechEvolved(tech) && !tech.padlocked && d.IsTechAvailable(tech));
				}
				// This seed has no per-event offset, so the same candidate list shuffles into the
				// same order every time.
				FixedSeedRand fixedSeedRand = new FixedSeedRand(d.Mission.seed + 31415);
				fixedSeedRand.SetStdRandParameters();
				fixedSeedRand.Shuffle<Technology>(list);
				int num = 1;
				int num2 = 0;
				foreach (Technology technology2 in list)
				{
					if (technology2.gridType == t.gridType)
					{
						// The mod is -30% of the evolve cost and at least -1. An evolve cost of 10
						// gives (int)-3 = -3, and an evolve cost of 2 gives -1.
						d.SetTechCostMod(technology2, (int)Mathf.Min(-1f, 0.3f * (float)(-(float)d.GetEvolveCost(technology2))));
						num2++;
					}
					if (num2 >= num)
					{
						break;
					}
				}
			}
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
				IRand rand2 = new FixedSeedRand(d.Mission.seed + 1367 + iRandSeed);
				foreach (Technology technology3 in d.technologies)
				{
					if (technology3.gridType == t.gridType)
					{
						d.SetTechCostMod(technology3, (int)((float)technology3.cost * rand2.RandomFloat(0.5f, 2f) - (float)technology3.cost));
					}
				}
			}
			if (MapModsCommon.HasMapModifier("ontechdevolved_double_cost_tab"))
			{
				List<Technology> list2 = d.technologies.FindAll((Technology tech) => tech.gridType == t.gridType && tech.level == t.level && !d.IsTechEvolved(tech) && !tech.padlocked && d.IsTechAvailable(tech));
				if (list2.Count <= 0)
				{
					list2 = d.technologies.FindAll((Technology tech) => tech.gridType == t.gridType && !d.IsTechEvolved(tech) && !tech.padlocked && d.IsTechAvailable(tech));
				}
				FixedSeedRand fixedSeedRand2 = new FixedSeedRand(d.Mission.seed + 31415);
				fixedSeedRand2.SetStdRandParameters();
				fixedSeedRand2.Shuffle<Technology>(list2);
				int num3 = 1;
				int num4 = 0;
				foreach (Technology technology4 in list2)
				{
					// Here the same product is floored at 1 instead. For a positive evolve cost
					// such as 10, Max(1, -3) gives 1.
					d.SetTechCostMod(technology4, (int)Mathf.Max(1f, 0.3f * (float)(-(float)d.GetEvolveCost(technology4))));
					num4++;
					if (num4 >= num3)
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
				MapModsCommon.KillRandomCountryInfected(d);
			}
			if (MapModsCommon.HasMapModifier("ontechdevolved_kill_all_infected"))
			{
				foreach (LocalDisease localDisease in d.localDiseases)
				{
					Country country = localDisease.country;
					// Countries that are already fully dead are skipped, so the news item and fake
					// action are not repeated for them.
					if (localDisease.infectedPopulation > 0L && country.deadPopulation < country.originalPopulation)
					{
						country.TransferPopulation((double)localDisease.infectedPopulation, Country.EPopulationType.INFECTED, d, Country.EPopulationType.DEAD, 0.0);
						MapModsCommon.CreateFakeGovernmentAction("ontechdevolved_kill_all_infected" + country.id, "All Infected executed", country);
						// Government actions and travel only shut once the whole original
						// population is dead, not just the infected part.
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

	public static void OnTechLoaded(Disease w, Technology t)
	{
	}

	public static void OnTechsLoaded(Disease w, List<Technology> techs, bool isSaveGame = false)
	{
		if (w.Mission != null)
		{
			Mission mission = w.Mission;
			Dictionary<string, List<Reward>> dictionary = new Dictionary<string, List<Reward>>();
			// Rewards are grouped by tech id first, so each tech then looks up only its own
			// rewards. A reward listing several ids is applied to each of those techs.
			foreach (Reward reward in MissionController.Instance.rewards.GetChosen())
			{
				if (reward.techIdentVec.Count > 0 && reward.IsApplicable(mission, w))
				{
					foreach (string key in reward.techIdentVec)
					{
						List<Reward> list;
						if (!dictionary.TryGetValue(key, out list))
						{
							dictionary[key] = (list = new List<Reward>());
						}
						list.Add(reward);
					}
				}
			}
			foreach (Technology technology in techs)
			{
				List<Reward> list2;
				if (dictionary.TryGetValue(technology.id, out list2))
				{
					foreach (Reward reward2 in list2)
					{
						technology.Apply(reward2);
					}
				}
			}
		}
		float num = 0f;
		int num2 = 0;
		bool flag = false;
		int num3 = 0;
		bool flag2 = false;
		bool flag3 = false;
		// The factor is rolled once and applied to every tech below. A value of 0 means the
		// modifier is absent.
		if (MapModsCommon.HasMapModifier("ontechsloaded_randomise_cost"))
		{
			// With no mission the seed falls back to -1, so the roll is still deterministic.
			int num4 = -1;
			if (w.Mission != null)
			{
				num4 = w.Mission.seed;
			}
			num = new FixedSeedRand(num4 + 4855).RandomFloat(0.5f, 2f);
		}
		if (MapModsCommon.HasMapModifier("ontechsloaded_tech_costs_up"))
		{
			num2 += 2;
		}
		// These extra costs accumulate on the disease itself. They are skipped for save games
		// because the loaded values already include them, and adding them again would stack on
		// every load.
		if (!isSaveGame)
		{
			if (MapModsCommon.HasMapModifier("ontechsloaded_tech_costs_up_transmission"))
			{
				w.transmissionExtraCost += 4;
			}
			if (MapModsCommon.HasMapModifier("ontechsloaded_tech_costs_up_symptom"))
			{
				w.symptomExtraCost += 3;
			}
			if (MapModsCommon.HasMapModifier("ontechsloaded_tech_costs_up_ability"))
			{
				w.abilityExtraCost += 4;
			}
			if (MapModsCommon.HasMapModifier("ontechsloaded_tech_costs_down_transmission"))
			{
				w.transmissionExtraCost -= 3;
			}
			if (MapModsCommon.HasMapModifier("ontechsloaded_tech_costs_down_symptom"))
			{
				w.symptomExtraCost -= 4;
			}
			if (MapModsCommon.HasMapModifier("ontechsloaded_tech_costs_down_ability"))
			{
				w.abilityExtraCost -= 2;
			}
		}
		if (MapModsCommon.HasMapModifier("ontechsloaded_devolve_lock"))
		{
			flag = true;
		}
		if (MapModsCommon.HasMapModifier("ontechsloaded_devolve_cost_up"))
		{
			num3 += 4;
		}
		if (MapModsCommon.HasMapModifier("ontechsloaded_devolve_cost_down"))
		{
			num3 -= 3;
		}
		if (MapModsCommon.HasMapModifier("ontechsloaded_devolve_give_dna"))
		{
			flag2 = true;
		}
		foreach (Technology technology2 in techs)
		{
			if (num > 0f)
			{
				technology2.cost = (int)((float)technology2.cost * num);
			}
			technology2.cost -= num2;
			// Subtracting a flat amount must not flip a cost's sign relative to original_cost. An
			// original cost of 1 reduced by 2 would be -1 and is clamped to 0 instead.
			if (technology2.original_cost > 0 && technology2.cost < 0)
			{
				technology2.cost = 0;
			}
			else if (technology2.original_cost < 0 && technology2.cost > 0)
			{
				technology2.cost = 0;
			}
			// The lock runs before the devolve-cost step and sets cantDevolve, so when both
			// modifiers are on, no tech passes the check below.
			if (flag)
			{
				technology2.devolveCostMultipler = -1f;
				technology2.cantDevolve = true;
			}
			// The per-type devolve costs are shared, so they are bumped only once, at the first
			// qualifying tech.
			if (num3 != 0 && technology2.devolveCostMultipler > 0f && !technology2.cantDevolve && !isSaveGame && !flag3)
			{
				flag3 = true;
				w.symptomDevolveCost += num3;
				w.abilityDevolveCost += num3;
				w.transmissionDevolveCost += num3;
			}
			if (flag2)
			{
				// A refund percentage of 1 returns the full price on devolve.
				technology2.refundPerc = 1f;
			}
		}
		if (MapModsCommon.HasMapModifier("ontechsloaded_tech_lock_random"))
		{
			MapModsCommon.LockRandomTech(w, 3, true, new Technology.ETechType[]
			{
				Technology.ETechType.symptom
			});
		}
		if (MapModsCommon.HasMapModifier("ontechsloaded_transcendence_lock"))
		{
			// Only the first tech with the id "transcendence" is locked. The loop stops at the
			// first match.
			foreach (Technology technology3 in techs)
			{
				if (technology3.id == "transcendence")
				{
					technology3.padlocked = true;
					break;
				}
			}
		}
		if (MapModsCommon.HasMapModifier("ontechsloaded_severity_zero"))
		{
			foreach (Technology technology4 in techs)
			{
				technology4.changeToSeverity = 0f;
			}
		}
	}

	private static void CreateFakeGovernmentAction(string id, string actionName, Country c)
	{
		// The id argument is not used here. Only the name and the current turn reach the country.
		c.AddFakeGovAction(actionName, World.instance.DiseaseTurn);
	}

	public static void OnCountryLoaded(World w, Country c)
	{
		// A swap only happens when at least one of the pair is set. If both are set, both become
		// false and the action name stays empty. Clearing countryDescription drops any text that
		// described the old stats.
		if (c.hot || c.cold)
		{
			if (MapModsCommon.HasMapModifier("oncountryloaded_thermal_stat_swap"))
			{
				c.hot = !c.hot;
				c.cold = !c.cold;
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
		// This uses the same flip rule as the thermal swap above.
		if (c.poverty || c.wealthy)
		{
			if (MapModsCommon.HasMapModifier("oncountryloaded_wealth_stat_swap"))
			{
				c.poverty = !c.poverty;
				c.wealthy = !c.wealthy;
				c.countryDescription = "";
				string actionName2 = "";
				if (c.wealthy)
				{
					actionName2 = "Wealth Shift: Rich";
				}
				else if (c.poverty)
				{
					actionName2 = "Wealth Shift: Poor";
				}
				MapModsCommon.CreateFakeGovernmentAction("mapmodifier_oncountryloaded_wealth_stat_swap", actionName2, c);
			}
		}
		if (c.humid || c.arid)
		{
			if (MapModsCommon.HasMapModifier("oncountryloaded_humid_stat_swap"))
			{
				c.humid = !c.humid;
				c.arid = !c.arid;
				c.countryDescription = "";
				string actionName3 = "";
				if (c.humid)
				{
					actionName3 = "Climate Shift: Humid";
				}
				else if (c.arid)
				{
					actionName3 = "Climate Shift: Arid";
				}
				MapModsCommon.CreateFakeGovernmentAction("mapmodifier_oncountryloaded_humid_stat_swap", actionName3, c);
			}
		}
		if (c.urban || c.rural)
		{
			if (MapModsCommon.HasMapModifier("oncountryloaded_urban_stat_swap"))
			{
				c.urban = !c.urban;
				c.rural = !c.rural;
				c.countryDescription = "";
				string actionName4 = "";
				if (c.urban)
				{
					actionName4 = "Development Shift: Urban";
				}
				else if (c.rural)
				{
					actionName4 = "Development Shift: Rural";
				}
				MapModsCommon.CreateFakeGovernmentAction("mapmodifier_oncountryloaded_urban_stat_swap", actionName4, c);
			}
		}
		if (MapModsCommon.HasMapModifier("oncountryloaded_medical_budget_up"))
		{
			c.medicalBudget *= 2f;
		}
		if (MapModsCommon.HasMapModifier("oncountryloaded_medical_budget_down"))
		{
			c.medicalBudget *= 0.5f;
		}
	}

	public static void OnCountriesLoaded(World w, List<Country> countries)
	{
		if (MapModsCommon.HasMapModifier("oncountriesloaded_smallest_gain_pop"))
		{
			List<Country> list = new List<Country>(countries);
			// The list is sorted ascending on a copy, so the caller's list order is untouched. At
			// most three countries are changed, or fewer when the list is shorter.
			list.Sort((Country a, Country b) => a.originalPopulation.CompareTo(b.originalPopulation));
			for (int i = 0; i < 3 && i < list.Count; i++)
			{
				Country country = list[i];
				// For example, a population of 100,000 becomes 100,000 × 11 + 1,000,000 =
				// 2,100,000. healthyPopulation is reset to match, so any earlier split between
				// healthy, infected and dead is overwritten.
				country.originalPopulation *= 11L;
				country.originalPopulation += 1000000L;
				country.healthyPopulation = country.originalPopulation;
				country.medicalBudget *= 1.5f;
				Debug.Log(string.Format("Set {0} population to {1}", country.name, country.healthyPopulation));
				country.actionsTaken.Add("gov_trigger_oncountriesloaded_smallest_gain_pop");
			}
		}
		if (MapModsCommon.HasMapModifier("oncountriesloaded_largest_lose_pop"))
		{
			List<Country> list2 = new List<Country>(countries);
			// This sort is descending, so the three largest countries come first.
			list2.Sort((Country a, Country b) => b.originalPopulation.CompareTo(a.originalPopulation));
			for (int j = 0; j < 3 && j < list2.Count; j++)
			{
				Country country2 = list2[j];
				// The long is cast to float before flooring, so very large populations lose low
				// digits. 1,000,000,000 becomes 100,000,000.
				long num = (long)Mathf.Floor((float)country2.originalPopulation * 0.1f);
				country2.originalPopulation = num;
				country2.healthyPopulation = country2.originalPopulation;
				Debug.Log(string.Format("Set {0} population to {1}", country2.name, country2.healthyPopulation));
				country2.actionsTaken.Add("gov_trigger_oncountriesloaded_largest_lose_pop");
			}
		}
		if (MapModsCommon.HasMapModifier("oncountriesloaded_rand_one_pop"))
		{
			List<Country> list3 = new List<Country>(countries);
			// This needs w.Mission to be set. The shuffle picks three countries that repeat for
			// the same mission seed.
			FixedSeedRand fixedSeedRand = new FixedSeedRand(w.Mission.seed + 41612);
			fixedSeedRand.SetStdRandParameters();
			fixedSeedRand.Shuffle<Country>(list3);
			for (int k = 0; k < 3 && k < list3.Count; k++)
			{
				Country country3 = list3[k];
				country3.originalPopulation = 1L;
				country3.healthyPopulation = country3.originalPopulation;
				country3.medicalBudget *= 0.1f;
				Debug.Log(string.Format("Set {0} population to {1}", country3.name, country3.healthyPopulation));
				country3.actionsTaken.Add("gov_trigger_oncountriesloaded_rand_one_pop");
			}
		}
	}

	public static void OnDnaBubblePopped(Disease d, Country c)
	{
		// The seed comes from the number of DNA bubbles, so each pop rolls different cost factors.
		int iRandSeed = d.numDNABubbles * 55;
		World instance = World.instance;
		if (c != null)
		{
			if (MapModsCommon.HasMapModifier("ondnabubblepopped_local_infectivity_up"))
			{
				// The local change is a share of the global value, but at least 1. Global 2 gives
				// +1, and global 10 gives +2.5, or -4 on the down modifier.
				c.govLocalInfectiousness += Mathf.Max(1f, d.globalInfectiousness * 0.25f);
			}
			if (MapModsCommon.HasMapModifier("ondnabubblepopped_local_infectivity_down"))
			{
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
			// The guard skips countries that are already fully dead. Every population group is
			// moved to dead before travel and actions are closed.
			if (MapModsCommon.HasMapModifier("ondnabubblepopped_country_pop_dead") && c.deadPopulation < c.originalPopulation)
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
				MapModsCommon.CreateFakeGovernmentAction("ondnabubblepopped_country_pop_dead_" + c.id, CLocalisationManager.GetText("Destroyed", CLocalisationManager.ETextType.EAllText, null), c);
				World.instance.AddNewsItem(new IGame.NewsItem(new ParameterisedString("%s has been destroyed", new string[]
				{
					"country.name"
				}), d, c, 3));
			}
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
			if (MapModsCommon.HasMapModifier("ondnabubblepopped_country_healthy_infected") && c.healthyPopulation > 0L)
			{
				c.TransferPopulation((double)c.healthyPopulation, Country.EPopulationType.HEALTHY, d, Country.EPopulationType.INFECTED, 0.0);
				MapModsCommon.CreateFakeGovernmentAction("ondnabubblepopped_country_healthy_infected" + c.id, "All Healthy infected", c);
				World.instance.AddNewsItem(new IGame.NewsItem(new ParameterisedString("%s suffers spontaneous infection", new string[]
				{
					"country.name"
				}), d, c, 3));
			}
			if (MapModsCommon.HasMapModifier("ondnabubblepopped_country_infected_healthy") && c.GetLocalDisease(d).infectedPopulation > 0L)
			{
				c.TransferPopulation((double)c.GetLocalDisease(d).infectedPopulation, Country.EPopulationType.INFECTED, d, Country.EPopulationType.HEALTHY, 0.0);
				MapModsCommon.CreateFakeGovernmentAction("ondnabubblepopped_country_healthy_infected" + c.id, "All Infected recovered", c);
				World.instance.AddNewsItem(new IGame.NewsItem(new ParameterisedString("%s experiences miracle recovery", new string[]
				{
					"country.name"
				}), d, c, 3));
			}
			// The fake actions are recorded before the transfers, while infected plus dead is
			// still known to be above zero.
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
			// Airport and port opening is gated on the country having them. Land borders have no
			// such gate because the helper filters them itself.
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
			d.cureBaseMultiplier += 0.05f;
		}
		if (MapModsCommon.HasMapModifier("ondnabubblepopped_mutate"))
		{
			d.mutationCounter = d.mutationTrigger;
		}
		// The three tab factors and num5 follow the same 0-means-off rule as the global factor.
		float num = 0f;
		float num2 = 0f;
		float num3 = 0f;
		float num4 = 0f;
		int num5 = 0;
		// Each factor is 0 when its modifier is absent. Each uses its own seed offset, so the tab
		// factors are rolled independently.
		if (MapModsCommon.HasMapModifier("ondnabubblepopped_randomise_cost"))
		{
			num = new FixedSeedRand(d.Mission.seed + 6165 + iRandSeed).RandomFloat(0.5f, 2f);
		}
		if (MapModsCommon.HasMapModifier("ondnabubblepopped_randomise_transmission_cost"))
		{
			num2 = new FixedSeedRand(d.Mission.seed + 7518 + iRandSeed).RandomFloat(0.5f, 2f);
		}
		if (MapModsCommon.HasMapModifier("ondnabubblepopped_randomise_symptom_cost"))
		{
			num3 = new FixedSeedRand(d.Mission.seed + 3426 + iRandSeed).RandomFloat(0.5f, 2f);
		}
		if (MapModsCommon.HasMapModifier("ondnabubblepopped_randomise_ability_cost"))
		{
			num4 = new FixedSeedRand(d.Mission.seed + 1298 + iRandSeed).RandomFloat(0.5f, 2f);
		}
		if (MapModsCommon.HasMapModifier("ondnabubblepopped_tech_costs_up"))
		{
			num5++;
		}
		if (MapModsCommon.HasMapModifier("ondnabubblepopped_tech_costs_down"))
		{
			num5--;
		}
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
		// the mod from the base cost, so the last matching rescale wins before num5 is applied.
		foreach (Technology technology in d.technologies)
		{
			if (num > 0f)
			{
				d.SetTechCostMod(technology, (int)((float)technology.cost * num) - technology.cost);
			}
			if (num2 > 0f && technology.gridType == Technology.ETechType.transmission)
			{
				d.SetTechCostMod(technology, (int)((float)technology.cost * num2) - technology.cost);
			}
			if (num3 > 0f && technology.gridType == Technology.ETechType.symptom)
			{
				d.SetTechCostMod(technology, (int)((float)technology.cost * num3) - technology.cost);
			}
			if (num4 > 0f && technology.gridType == Technology.ETechType.ability)
			{
				d.SetTechCostMod(technology, (int)((float)technology.cost * num4) - technology.cost);
			}
			// num5 is subtracted after any rescale, so it stacks on the rescaled mod.
			d.SetTechCostMod(technology, d.GetTechCostMod(technology) - num5);
		}
		if (MapModsCommon.HasMapModifier("ondnabubblepopped_tech_lock_random"))
		{
			MapModsCommon.LockRandomTech(d, 1, false, new Technology.ETechType[0]);
		}
		if (MapModsCommon.HasMapModifier("ondnabubblepopped_scale_dna_up"))
		{
			// This adds 20% of the current DNA, rounded, and at least 1. 12 points gives +2, and 0
			// points gives +1.
			d.evo_points += Mathf.Max(1, Mathf.RoundToInt((float)d.evo_points * 0.2f));
		}
		if (MapModsCommon.HasMapModifier("ondnabubblepopped_stack_dna"))
		{
			d.bonusIconDnaGain++;
		}
	}

	public static void OnNexusPopped(Disease w, Country c, int nexus)
	{
		if (MapModsCommon.HasMapModifier("onnexuspopped_starting_infected"))
		{
			// Ten thousand healthy people are moved to infected for each person already infected.
			// With 3 infected, 30,000 are moved.
			c.TransferPopulation((double)(c.GetLocalDisease(w).infectedPopulation * 10000L), Country.EPopulationType.HEALTHY, w, Country.EPopulationType.INFECTED, 0.0);
		}
		if (MapModsCommon.HasMapModifier("onnexuspopped_starting_dna"))
		{
			w.evo_points += 12;
		}
		// These effects run only on the first nexus pop. Some of them are keyed by idents that use
		// other hook prefixes.
		if (nexus == 1)
		{
			if (MapModsCommon.HasMapModifier("onnexuspopped_bubbles_down"))
			{
				w.bubbleShowTimeMulti = 0.1f;
			}
			if (MapModsCommon.HasMapModifier("onnexuspopped_genetic_drift"))
			{
				w.geneticDrift += 1f;
				w.geneticDriftMulti += 0.1f;
			}
			if (MapModsCommon.HasMapModifier("onnexuspopped_win_infected_world"))
			{
				w.winInfectWorld = true;
			}
			if (MapModsCommon.HasMapModifier("ondnabubblepopped_double_dna"))
			{
				w.bonusIconDnaMulti = 2f;
			}
			if (MapModsCommon.HasMapModifier("oncountriesloaded_rand_borders_shut"))
			{
				MapModsCommon.CloseRandomCountryLandBorder(World.instance, 5, null);
			}
			if (MapModsCommon.HasMapModifier("oncountriesloaded_rand_ports_shut"))
			{
				MapModsCommon.CloseRandomCountryPort(World.instance, 5, null);
			}
		}
	}

	public static void OnDnaBubbleExpired(Disease d, Country c)
	{
		// The seed comes from the count of bubbles left untouched, so each expiry rolls
		// differently.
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
		if (MapModsCommon.HasMapModifier("ondnabubbleexpired_cure_progress_down"))
		{
			d.cureBaseMultiplier += 0.05f;
		}
		float num = 0f;
		int num2 = 0;
		if (MapModsCommon.HasMapModifier("ondnabubbleexpired_randomise_cost"))
		{
			num = new FixedSeedRand(d.Mission.seed + 6165 + iRandSeed).RandomFloat(0.5f, 2f);
		}
		if (MapModsCommon.HasMapModifier("ondnabubbleexpired_tech_costs_down"))
		{
			num2--;
		}
		foreach (Technology technology in d.technologies)
		{
			if (num > 0f)
			{
				d.SetTechCostMod(technology, (int)((float)technology.cost * num) - technology.cost);
			}
			// num2 is only ever 0 or -1, so this step adds 1 to the mod or leaves it unchanged.
			d.SetTechCostMod(technology, d.GetTechCostMod(technology) - num2);
		}
		if (MapModsCommon.HasMapModifier("ondnabubbleexpired_gain_dna"))
		{
			IRand rand = new FixedSeedRand(d.Mission.seed + 374 + iRandSeed);
			// This gives 2, 3 or 4 DNA. Both bounds are included.
			d.evoPoints += rand.RandomIntInclusive(2, 4);
		}
		if (MapModsCommon.HasMapModifier("ondnabubbleexpired_stack_dna"))
		{
			d.bonusIconDnaGain++;
		}
	}

	public static void OnCureFlaskBubblePopped(Disease d, Country c)
	{
		World instance = World.instance;
		// Closing is tried on all three routes, but only for the popped country.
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
			d.evoPoints -= 5;
		}
		if (MapModsCommon.HasMapModifier("oncureflaskbubblepopped_halve_dna"))
		{
			// This removes half the DNA, rounded, and at least 1. 9 points gives 9 - 4 = 5, and 1
			// point gives 0.
			d.evoPoints -= Mathf.Max(1, Mathf.RoundToInt((float)d.evoPoints * 0.5f));
		}
	}

	public static void OnCureFlaskBubbleExpired(Disease d, Country c)
	{
		World instance = World.instance;
		// The cure percentage is cast to int before multiplying.
		int iRandSeed = (int)d.cureCompletePerc * 586702;
		if (c != null)
		{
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
			float globalCureResearch = d.globalCureResearch;
			// This replaces cure research with a fraction of the requirement between 0.02 and 0.9.
			// The old value only decides whether the headline says setback or advance.
			d.globalCureResearch = d.cureRequirements * rand.RandomFloat(0.02f, 0.9f);
			string text;
			if (globalCureResearch > d.globalCureResearch)
			{
				text = "Cure research setback";
			}
			else
			{
				text = "Cure research advances";
			}
			World.instance.AddNewsItem(new IGame.NewsItem(new ParameterisedString(text), d, c, 3));
		}
		if (MapModsCommon.HasMapModifier("oncureflaskbubbleexpired_mutate"))
		{
			MapModsCommon.MutateRandomTech(d, null);
		}
		if (MapModsCommon.HasMapModifier("oncureflaskbubbleexpired_give_dna"))
		{
			d.evoPoints += 7;
		}
	}

	public static void KillRandomCountry(Disease w)
	{
		List<Country> list = new List<Country>();
		foreach (Country country in World.instance.countries)
		{
			if (country.deadPopulation < country.originalPopulation)
			{
				list.Add(country);
			}
		}
		// This offset is fixed, so within one mission the shuffle order depends only on which
		// countries are still alive.
		FixedSeedRand fixedSeedRand = new FixedSeedRand(w.Mission.seed + 726);
		fixedSeedRand.SetStdRandParameters();
		fixedSeedRand.Shuffle<Country>(list);
		int num = 1;
		// Only one country is picked per call. Callers repeat the call for more.
		for (int i = 0; i < num && i < list.Count; i++)
		{
			Country country2 = list[i];
			country2.TransferPopulation((double)country2.healthyPopulation, Country.EPopulationType.HEALTHY, w, Country.EPopulationType.DEAD, 0.0);
			country2.TransferPopulation((double)country2.healthyPopulationImmune, Country.EPopulationType.HEALTHY_IMMUNE, w, Country.EPopulationType.DEAD, 0.0);
			country2.TransferPopulation((double)country2.healthyPopulationSusceptible, Country.EPopulationType.HEALTHY_SUSCEPTIBLE, w, Country.EPopulationType.DEAD, 0.0);
			country2.TransferPopulation((double)country2.GetLocalDisease(w).infectedPopulation, Country.EPopulationType.INFECTED, w, Country.EPopulationType.DEAD, 0.0);
			if (country2.deadPopulation >= country2.originalPopulation)
			{
				country2.govActionsAllowed = false;
				country2.airportStatus = false;
				country2.portStatus = false;
				country2.borderStatus = false;
			}
			MapModsCommon.CreateFakeGovernmentAction("mod_kill_random_country_" + country2.id, "Destroyed", country2);
			World.instance.AddNewsItem(new IGame.NewsItem(new ParameterisedString("%s has been destroyed", new string[]
			{
				"country.name"
			}), w, country2, 3));
		}
	}

	public static void KillRandomCountryInfected(Disease w)
	{
		string[] array = new string[]
		{
			"greenland",
			"caribbean",
			"madagascar",
			"papua",
			"philipines"
		};
		List<Country> list = new List<Country>();
		foreach (Country country in World.instance.countries)
		{
			// The listed ids are excluded only while they still have healthy people. Once healthy
			// reaches zero, they can be picked.
			if (country.healthyPopulation <= 0L || !array.Contains(country.id))
			{
				// A country needs more than 10 infected to be picked.
				if (country.GetLocalDisease(w).infectedPopulation > 10L && country.deadPopulation < country.originalPopulation)
				{
					list.Add(country);
				}
			}
		}
		FixedSeedRand fixedSeedRand = new FixedSeedRand(w.Mission.seed + 5852);
		fixedSeedRand.SetStdRandParameters();
		fixedSeedRand.Shuffle<Country>(list);
		int num = 1;
		for (int j = 0; j < num && j < list.Count; j++)
		{
			Country country2 = list[j];
			country2.TransferPopulation((double)country2.GetLocalDisease(w).infectedPopulation, Country.EPopulationType.INFECTED, w, Country.EPopulationType.DEAD, 0.0);
			if (country2.deadPopulation >= country2.originalPopulation)
			{
				country2.govActionsAllowed = false;
				country2.airportStatus = false;
				country2.portStatus = false;
				country2.borderStatus = false;
			}
			MapModsCommon.CreateFakeGovernmentAction("mod_kill_random_country_infected_" + country2.id, "All Infected executed", country2);
			World.instance.AddNewsItem(new IGame.NewsItem(new ParameterisedString("%s executes all infected", new string[]
			{
				"country.name"
			}), w, country2, 3));
		}
	}

	public static void OpenRandomCountryAirport(World w, int numCountries = 1, Country onlyThisCountry = null)
	{
		List<ValueTuple<Country, float>> list = new List<ValueTuple<Country, float>>();
		if (w.diseases.Count == 0)
		{
			Debug.LogError("Cannot open airports, no diseases set yet");
			return;
		}
		// Only the first disease's local state is consulted and changed. Every open and close
		// helper shares this rule.
		Disease d = w.diseases[0];
		foreach (Country country in World.instance.countries)
		{
			if ((onlyThisCountry == null || country == onlyThisCountry) && country.hasAirports && !country.GetLocalDisease(d).AreAirportsOpen())
			{
				// The score is not random. It adds a weight for how infected the country is, plus
				// one term per route for the other end's healthy share. That term is doubled when
				// the neighbour's ports are open. The highest score opens first.
				float num = country.infectedPercent * (country.originalPopulation / World.instance.totalPopulation);
				foreach (TravelRoute travelRoute in country.airRoutes)
				{
					Country country2 = travelRoute.source;
					if (country2 == country)
					{
						country2 = travelRoute.destination;
					}
					float num2 = 1f - country2.infectedPercent;
					if (country2.GetLocalDisease(d).ArePortsOpen())
					{
						num2 *= 2f;
					}
					num += num2;
				}
				list.Add(new ValueTuple<Country, float>(country, num));
			}
		}
		// The sort is descending by score.
		list.Sort((ValueTuple<Country, float> a, ValueTuple<Country, float> b) => b.Item2.CompareTo(a.Item2));
		for (int j = 0; j < numCountries && j < list.Count; j++)
		{
			Country country3 = list[j].Item1;
			country3.GetLocalDisease(d).forceCloseAirBorders = false;
			country3.airportStatus = true;
			MapModsCommon.CreateFakeGovernmentAction("mod_openrandomcountryairport_" + country3.id, "Airports reopened", country3);
			World.instance.AddNewsItem(new IGame.NewsItem(new ParameterisedString("%s restarts all flights", new string[]
			{
				"country.name"
			}), d, country3, 3));
		}
	}

	public static void OpenRandomCountryPort(World w, int numCountries = 1, Country onlyThisCountry = null)
	{
		if (w.diseases.Count == 0)
		{
			Debug.LogError("Cannot open port, no diseases set yet");
			return;
		}
		Disease d = w.diseases[0];
		List<ValueTuple<Country, float>> list = new List<ValueTuple<Country, float>>();
		foreach (Country country in World.instance.countries)
		{
			if ((onlyThisCountry == null || country == onlyThisCountry) && country.hasPorts && !country.GetLocalDisease(d).ArePortsOpen())
			{
				float num = country.infectedPercent * (country.originalPopulation / World.instance.totalPopulation);
				foreach (TravelRoute travelRoute in country.seaRoutes)
				{
					Country country2 = travelRoute.source;
					if (country2 == country)
					{
						country2 = travelRoute.destination;
					}
					float num2 = 1f - country2.infectedPercent;
					if (country2.GetLocalDisease(d).ArePortsOpen())
					{
						num2 *= 2f;
					}
					num += num2;
				}
				list.Add(new ValueTuple<Country, float>(country, num));
			}
		}
		list.Sort((ValueTuple<Country, float> a, ValueTuple<Country, float> b) => b.Item2.CompareTo(a.Item2));
		for (int j = 0; j < numCountries && j < list.Count; j++)
		{
			Country country3 = list[j].Item1;
			country3.GetLocalDisease(d).forceClosePortBorders = false;
			country3.portStatus = true;
			MapModsCommon.CreateFakeGovernmentAction("mod_openrandomcountryport_" + country3.id, "Ports reopened", country3);
			World.instance.AddNewsItem(new IGame.NewsItem(new ParameterisedString("%s reopens all ports", new string[]
			{
				"country.name"
			}), d, country3, 3));
		}
	}

	public static void OpenRandomCountryLandBorder(World w, int numCountries = 1, Country onlyThisCountry = null)
	{
		if (w.diseases.Count == 0)
		{
			Debug.LogError("Cannot open airports, no diseases set yet");
			return;
		}
		Disease d = w.diseases[0];
		List<ValueTuple<Country, float>> list = new List<ValueTuple<Country, float>>();
		foreach (Country country in World.instance.countries)
		{
			if ((onlyThisCountry == null || country == onlyThisCountry) && !country.GetLocalDisease(d).AreBordersOpen())
			{
				float num = country.infectedPercent * (country.originalPopulation / World.instance.totalPopulation);
				// Sea routes feed the land-border score, and neighbours count double when their
				// land borders are open.
				foreach (TravelRoute travelRoute in country.seaRoutes)
				{
					Country country2 = travelRoute.source;
					if (country2 == country)
					{
						country2 = travelRoute.destination;
					}
					float num2 = 1f - country2.infectedPercent;
					if (country2.GetLocalDisease(d).AreBordersOpen())
					{
						num2 *= 2f;
					}
					num += num2;
				}
				// Islands score 0, so they sort last and are only reopened when nothing else
				// qualifies.
				if (country.IsIsland())
				{
					num = 0f;
				}
				list.Add(new ValueTuple<Country, float>(country, num));
			}
		}
		list.Sort((ValueTuple<Country, float> a, ValueTuple<Country, float> b) => b.Item2.CompareTo(a.Item2));
		for (int j = 0; j < numCountries && j < list.Count; j++)
		{
			Country country3 = list[j].Item1;
			country3.GetLocalDisease(d).forceCloseLandBorders = false;
			country3.borderStatus = true;
			MapModsCommon.CreateFakeGovernmentAction("mod_openrandomcountrylandborder_" + country3.id, "Land Borders reopened", country3);
			World.instance.AddNewsItem(new IGame.NewsItem(new ParameterisedString("%s reopens land borders", new string[]
			{
				"country.name"
			}), d, country3, 3));
		}
	}

	public static void CloseRandomCountryAirport(World w, int numCountries = 1, Country onlyThisCountry = null)
	{
		List<Country> list = new List<Country>();
		Disease disease = null;
		if (w.diseases.Count > 0)
		{
			disease = w.diseases[0];
		}
		string[] array = new string[]
		{
			"greenland",
			"caribbean",
			"madagascar",
			"papua",
			"philipines"
		};
		foreach (Country country in World.instance.countries)
		{
			// The excluded ids are skipped only when choosing among all countries. A named target
			// is always eligible. With no disease loaded, the plain status flag is checked
			// instead.
			if ((onlyThisCountry == null || country == onlyThisCountry) && (onlyThisCountry != null || !array.Contains(country.id)) && country.hasAirports && ((disease == null) ? country.airportStatus : country.GetLocalDisease(disease).AreAirportsOpen()))
			{
				list.Add(country);
			}
		}
		// Because this offset is fixed, repeated calls with unchanged candidates close the same
		// countries.
		FixedSeedRand fixedSeedRand = new FixedSeedRand(w.Mission.seed + 2256);
		fixedSeedRand.SetStdRandParameters();
		fixedSeedRand.Shuffle<Country>(list);
		for (int i = 0; i < numCountries && i < list.Count; i++)
		{
			Country country2 = list[i];
			country2.airportStatus = false;
			// Before the first disease turn there is nothing to report, so a trigger id is
			// recorded instead of a news item.
			if (w.DiseaseTurn <= 0)
			{
				country2.actionsTaken.Add("gov_trigger_close_random_airport");
			}
			else
			{
				MapModsCommon.CreateFakeGovernmentAction("mod_closerandomcountryairport_" + country2.id, "Airports Closed", country2);
				World.instance.AddNewsItem(new IGame.NewsItem(new ParameterisedString("%s bans all flights", new string[]
				{
					"country.name"
				}), disease, country2, 3));
			}
		}
	}

	private static void CloseRandomCountryPort(World w, int numCountries = 1, Country onlyThisCountry = null)
	{
		List<Country> list = new List<Country>();
		string[] array = new string[]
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
			if ((onlyThisCountry == null || country == onlyThisCountry) && (onlyThisCountry != null || !array.Contains(country.id)) && country.hasPorts && ((disease == null) ? country.portStatus : country.GetLocalDisease(disease).ArePortsOpen()))
			{
				list.Add(country);
			}
		}
		FixedSeedRand fixedSeedRand = new FixedSeedRand(w.Mission.seed + 73322);
		fixedSeedRand.SetStdRandParameters();
		fixedSeedRand.Shuffle<Country>(list);
		for (int i = 0; i < numCountries && i < list.Count; i++)
		{
			Country country2 = list[i];
			country2.portStatus = false;
			if (w.DiseaseTurn <= 0)
			{
				country2.actionsTaken.Add("gov_trigger_close_random_port");
			}
			else
			{
				MapModsCommon.CreateFakeGovernmentAction("mod_closerandomcountryport_" + country2.id, "Ports Closed", country2);
				World.instance.AddNewsItem(new IGame.NewsItem(new ParameterisedString("%s closes all ports", new string[]
				{
					"country.name"
				}), disease, country2, 3));
			}
		}
	}

	private static void CloseRandomCountryLandBorder(World w, int numCountries = 1, Country onlyThisCountry = null)
	{
		List<Country> list = new List<Country>();
		Disease disease = null;
		if (w.diseases.Count > 0)
		{
			disease = w.diseases[0];
		}
		foreach (Country country in World.instance.countries)
		{
			// Islands are excluded only when a disease exists. With no disease, only borderStatus
			// is checked.
			if ((onlyThisCountry == null || country == onlyThisCountry) && ((disease == null) ? country.borderStatus : (country.GetLocalDisease(disease).AreBordersOpen() && !country.IsIsland())))
			{
				list.Add(country);
			}
		}
		FixedSeedRand fixedSeedRand = new FixedSeedRand(w.Mission.seed + 314);
		fixedSeedRand.SetStdRandParameters();
		fixedSeedRand.Shuffle<Country>(list);
		for (int i = 0; i < numCountries && i < list.Count; i++)
		{
			Country country2 = list[i];
			country2.borderStatus = false;
			if (w.DiseaseTurn <= 0)
			{
				country2.actionsTaken.Add("gov_trigger_close_random_land_border");
			}
			else
			{
				MapModsCommon.CreateFakeGovernmentAction("mod_closerandomcountrylandborder_" + country2.id, "Land Borders Closed", country2);
				World.instance.AddNewsItem(new IGame.NewsItem(new ParameterisedString("%s shuts land borders", new string[]
				{
					"country.name"
				}), disease, country2, 3));
			}
		}
	}

	private static void LockRandomTech(Disease w, int numToLock = 1, bool starterTechsOnly = false, params Technology.ETechType[] techTypes)
	{
		List<Technology> list = new List<Technology>();
		list.AddRange(w.technologies.FindAll((Technology t) => !w.IsTechEvolved(t) && !t.padlocked && w.IsTechAvailable(t)));
		// Lowest techLevel comes first, so early techs are locked before later ones.
		list.Sort((Technology a, Technology b) => a.techLevel.CompareTo(b.techLevel));
		// An empty or null techTypes array means any type may be locked.
		bool flag = techTypes != null && techTypes.Length != 0;
		// These ids are never padlocked by this helper.
		HashSet<string> hashSet = new HashSet<string>();
		hashSet.Add("air_1");
		hashSet.Add("water_1");
		hashSet.Add("cytopathic_reanimation");
		hashSet.Add("anaerobic_resuscitation");
		hashSet.Add("genetic_swap");
		hashSet.Add("eggs_1");
		hashSet.Add("adoration");
		hashSet.Add("devotion");
		hashSet.Add("transcendence");
		HashSet<string> hashSet2 = hashSet;
		int num = numToLock;
		int num2 = 0;
		foreach (Technology technology in list)
		{
			if (!hashSet2.Contains(technology.id))
			{
				// With starterTechsOnly set, only techs with startPoint 1 are locked. Otherwise
				// only techs with startPoint 0 are locked.
				if (technology.startPoint == (starterTechsOnly ? 1 : 0) && (!flag || techTypes.Contains(technology.gridType)))
				{
					technology.padlocked = true;
					num2++;
				}
				// The stop check only runs for techs outside the protected set. A protected tech
				// never ends the loop.
				if (num2 >= num)
				{
					break;
				}
			}
		}
	}

	public static void MutateRandomTech(Disease w, Technology evolvedTech = null)
	{
		if (evolvedTech != null)
		{
			// The evolved tech itself is excluded. The fallback widens from the same level to the
			// whole tab. An empty list evolves nothing.
			List<Technology> list = w.technologies.FindAll((Technology a) => a != evolvedTech && a.gridType == evolvedTech.gridType && a.level == evolvedTech.level && !w.IsTechEvolved(a) && !a.padlocked && w.IsTechAvailable(a));
			if (list.Count == 0)
			{
				list = w.technologies.FindAll((Technology a) => a != evolvedTech && a.gridType == evolvedTech.gridType && !w.IsTechEvolved(a) && !a.padlocked && w.IsTechAvailable(a));
			}
			IRand rand;
			// The seed is constant, so the same candidate list always yields the same pick.
			rand = new FixedSeedRand(w.Mission.seed + 9861 + 36971);
			rand.Shuffle<Technology>(list);
			int num = 1;
			int num2 = 0;
			foreach (Technology technology in list)
			{
				// The true argument passes the evolution through as free, which matters because
				// the hooks skip their mutate and lock effects for free evolutions.
				w.EvolveTech(technology, true);
				num2++;
				if (num2 >= num)
				{
					break;
				}
			}
			return;
		}
		int iRandSeed = w.evoPointsSpent * 67;
		float num3 = new FixedSeedRand(w.Mission.seed + 9861 + iRandSeed).RandomFloat();
		// Rolls up to 0.3 pick transmission, above 0.3 up to 0.8 pick symptom, and anything higher
		// picks ability.
		if (num3 <= 0.3f)
		{
			w.EvolveRandomTech(Technology.ETechType.transmission);
			return;
		}
		if (num3 <= 0.8f)
		{
			w.EvolveRandomTech(Technology.ETechType.symptom);
			return;
		}
		w.EvolveRandomTech(Technology.ETechType.ability);
	}

	public static void ChangeGlobalInfectiousness(Disease w, float percentage, float minChange = 0.5f)
	{
		// The step is a percentage of the current value but never smaller than minChange in
		// magnitude. At 10, +0.2 gives +2; at 1 it gives +0.5. The value is floored at 0, and the
		// max moves by the same step.
		float num = minChange;
		if (percentage > 0f)
		{
			num = Mathf.Max(minChange, w.globalInfectiousness * percentage);
		}
		else
		{
			num = Mathf.Min(-minChange, w.globalInfectiousness * percentage);
		}
		w.globalInfectiousness = Mathf.Max(0f, w.globalInfectiousness + num);
		w.global_infectiousness_max = Mathf.Max(0f, w.global_infectiousness_max + num);
	}

	private static void ChangeGlobalLethality(Disease w, float percentage, float minChange = 0.5f)
	{
		// This follows the same rule as ChangeGlobalInfectiousness. At 4, -0.2 gives Min(-0.5,
		// -0.8) = -0.8, and the result is clamped at 0.
		float num = minChange;
		if (percentage > 0f)
		{
			num = Mathf.Max(minChange, w.globalLethality * percentage);
		}
		else
		{
			num = Mathf.Min(-minChange, w.globalLethality * percentage);
		}
		w.globalLethality = Mathf.Max(0f, w.globalLethality + num);
		w.global_lethality_max = Mathf.Max(0f, w.global_lethality_max + num);
	}
}
