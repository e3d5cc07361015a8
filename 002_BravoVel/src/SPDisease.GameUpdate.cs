/*
 * Advances one disease by one game turn. GameUpdate sends four special disease types to their own
 * update routines and returns. For every other type it runs the mini necroa adjustments,
 * evolution-point stagnation and DNA bubble spawning. It then passes diseaseData to
 * SPDiseaseExternal in a fixed order: disease update, totals, per-country update, post-country
 * update, each local disease's own update, then post-local update. NecroaUpdate (forts and zombie
 * decay) and SimianFluUpdate (lab spawning) run after that, followed by running averages,
 * local-player tallies and pending nuke effects, all shared through diseaseData, the partial
 * class's fields and the World singleton.
 */
using System.Collections.Generic;
using UnityEngine;
using BravoVel;

public partial class SPDisease : Disease, ITutorial
{
	public override void GameUpdate()
	{
		// Each of these four types has its own whole-turn routine, so none of the shared steps
		// below run for them.
		if (diseaseType == EDiseaseType.VAMPIRE) {
			GameUpdate_Vampire();
			return;
		} else if (diseaseType == EDiseaseType.FAKE_NEWS) {
			GameUpdate_FakeNews();
			return;
		} else if (diseaseType == EDiseaseType.CURE) {
			GameUpdate_Cure();
			return;
		} else if (diseaseType == EDiseaseType.XENOLITH_TYPE) {
			GameUpdate_Xenolith();
			return;
		}
		// Recomputed from the scenario name every turn, so NecroaUpdate's later reads of
		// isMiniNecroa match the current scenario.
		diseaseData.isMiniNecroa = scenario == "mini_necroa";
		bool maxHiZombiePercentIncreased = false;
		if (diseaseData.isMiniNecroa) {
			// Paths are recomputed only when seaTransmission differs from the value stored last
			// turn; storing it afterwards lets the next change be detected.
			if (migrationCountryDistanceMax != seaTransmission) {
				RecalculatePaths();
			}
			migrationCountryDistanceMax = seaTransmission;
			// The chance of a point rises with evoBoost and falls as apeSpeed rises: apeSpeed 0
			// and evoBoost 2 give a threshold of 12. On success the boost resets and apeSpeed
			// drops by 0.5, floored at -10, which raises the threshold for later turns.
			if (ModelUtils.IntRand(1, 130) < 10 - apeSpeed + evoBoost) {
				float newPoints = (float)ModelUtils.IntRand(1, 1 + Mathf.Min(0, Mathf.FloorToInt(globalZombiePercent / 0.5f)));
				// Guarantees that a successful roll awards at least one point.
				newPoints = Mathf.Max(newPoints, 1);
				evoPoints += (int)newPoints;
				evoBoost = 0;
				apeSpeed = apeSpeed - 0.5f;
				apeSpeed = Mathf.Max(-10, apeSpeed);
			}
			// Once humid reaches 1, each country holding a zombie summon has its colony cleared,
			// lowering the used counter once per country. The summon ability is then made free,
			// and the infestation removal tech is de-evolved and marked eventLocked.
			if (humid >= 1f) {

				foreach (Country c in World.instance.countries) {
					if (c.HasZombieSummon()) {
						c.ChangeApeColonyStateF(EApeColonyState.APE_COLONY_NONE);
						apeNumCreateColonyAAUsed--;
					}
				}
				CGameManager.game.GetActiveAbility(EAbilityType.zombie_summon_aa).aaIsFree = 1;
				Technology remove_infections = GetTechnology("mn_infestation_remove");
				// Guarded because the tech lookup can yield null.
				if (remove_infections != null) {
					DeEvolveTech(remove_infections, true);
					remove_infections.eventLocked = true;
				}
			}
			// Later keeps zombieDecreaseTurnCount at zero early in mini necroa games.
			maxHiZombiePercentIncreased = true;
		}
		diseaseData.mutatedThisTurn = false;
		World world = World.instance;
		diseaseData.apeTotalPopulation = world.apeTotalPopulation;
		// Counts turns where evoPoints equal last turn's value; every third such turn becomes one
		// evoBoost and the counter restarts.
		if (diseaseData.evoPointsPrevTurn == evoPoints) {
			diseaseData.numTurnsWithoutEvoChange++;
		}
		diseaseData.evoPointsPrevTurn = evoPoints;
		if (diseaseData.numTurnsWithoutEvoChange >= 3) {
			diseaseData.numTurnsWithoutEvoChange = 0;
			diseaseData.evoBoost++;
		}
		// Bubbles are considered only after turn 10, with at least one infected country and a
		// nonzero stagnation count. No bubble may already be showing, so at most one is on screen
		// at a time.
		if (infectedCountries.Count > 0 && world.DiseaseTurn > 10 && diseaseData.numTurnsWithoutEvoChange > 0 && !diseaseData.dnaBubbleShowing) {
			bool makeDnaBubble = false;
			// Parasites roll out of 150 only until 200 DNA points are gained, with no penalty for
			// earlier bubbles. Neurax waits more than 25 turns since its last worm bubble. For the
			// other types, 3 earlier bubbles, evoBoost 1 and a 50% cure give a threshold of
			// 10-3+1+5 = 13.
			if (diseaseData.diseaseType == EDiseaseType.PARASITE && diseaseData.dnaPointsGained < 200) {
				makeDnaBubble = ModelUtils.IntRand(1, 150) < 10 + diseaseData.evoBoost + diseaseData.cureCompletePercent * 10;
			} else if (diseaseType == EDiseaseType.NEURAX) {
				if (world.DiseaseTurn - diseaseData.wormBubbleLastDay > 25) {
					makeDnaBubble = ModelUtils.IntRand(1, 100) < 10 - diseaseData.numDNABubbles + diseaseData.evoBoost + diseaseData.cureCompletePercent * 10;
				}
			} else {
				makeDnaBubble = ModelUtils.IntRand(1, 100) < 10 - diseaseData.numDNABubbles + diseaseData.evoBoost + diseaseData.cureCompletePercent * 10;
			}
			if (makeDnaBubble) {
				diseaseData.numDNABubbles++;
				diseaseData.numDNABubblesWithoutTouch++;
				diseaseData.dnaBubbleShowing = true;
				// Random.Range with int bounds excludes the upper bound, so the index stays inside
				// infectedCountries. This list still holds last turn's countries, since it is
				// rebuilt further down.
				world.AddBonusIcon(new BonusIcon(this, infectedCountries[UnityEngine.Random.Range(0, infectedCountries.Count)], BonusIcon.EBonusIconType.DNA));

				// Module 5A is checked only once module 4B is complete.
				if (CGameManager.IsTutorialGame && TutorialSystem.IsModuleComplete("4B")) {
					TutorialSystem.CheckModule(() => true, "5A", false);
				}
			}
		}
		if (diseaseType == EDiseaseType.NEURAX) {
			CheckNeuraxBubble();
		}

		// Runs before the map modifier check, so the severity zeroing below is applied after this
		// call every turn.
		SPDiseaseExternal.DiseaseUpdate(diseaseData);

		if (MapModsCommon.HasMapModifier("ontechsloaded_severity_zero")) {
			// completely zero out severity
			globalSeverity = 0f;
			globalSeverityMax = 0f;
			// With severity forced to zero, the combined value is lethality alone.
			globalSeverityPlusLethality = globalLethality;
		}

		// assign a single infection to cause the disease to activate
		if (diseaseData.diseaseType == EDiseaseType.SIMIAN_FLU) {
			// Simian flu seeds from the susceptible healthy pool, the other types from the plain
			// healthy pool. The chance is clamped to 2..10 out of 0..100; for example,
			// nexusMinInfect 5 gives min(10, 7) = 7.
			if (world.DiseaseTurn < 40 && diseaseData.totalInfected < 25 && ModelUtils.IntRand(0, 100) < Mathf.Min(10, Mathf.Max(2, diseaseData.nexusMinInfect + 2))) {
				nexus.TransferPopulation(1, Country.EPopulationType.HEALTHY_SUSCEPTIBLE, this, Country.EPopulationType.INFECTED);
			}
		} else if (world.DiseaseTurn < 40 && diseaseData.totalInfected < 25 && ModelUtils.IntRand(0, 100) < Mathf.Min(10, Mathf.Max(2, diseaseData.nexusMinInfect + 2))) {
			nexus.TransferPopulation(1, Country.EPopulationType.HEALTHY, this, Country.EPopulationType.INFECTED);
		}

		// Captured before the totals are rebuilt, so the zombie change for this turn can be
		// judged.
		long oldZombies = diseaseData.totalZombie;

		SPDiseaseExternal.DiseasePrepareTotals(diseaseData);

		// All three lists are rebuilt from scratch each turn. The casts below throw
		// InvalidCastException for any country or local disease that is not an SP subtype.
		infectedCountries = new List<Country>();
		apeLabCountries = new List<Country>();
		apeColonyCountries = new List<Country>();
		for (int i = 0; i < World.instance.countries.Count; i++) {
			Country country = World.instance.countries[i];
			LocalDisease localDisease = GetLocalDisease(country);
			SPDiseaseExternal.DiseaseCountryUpdate(diseaseData, ((SPCountry)country).mData, ((SPLocalDisease)localDisease).mData);
			if (localDisease.allInfected > 0) {
				infectedCountries.Add(country);
			}
			if (country.hasApeLab) {
				apeLabCountries.Add(country);
			}
			if (country.hasApeColony) {
				apeColonyCountries.Add(country);
			}
		}

		diseaseData.infectedCountryCount = infectedCountries.Count;
		diseaseData.uninfectedCountryCount = World.instance.countries.Count - diseaseData.infectedCountryCount;
		// Labs still travelling on tracked lab planes count toward the lab total.
		diseaseData.apeTotalLabs = apeLabCountries.Count + World.instance.trackedLabPlanes.Count;
		diseaseData.apeTotalColonies = apeColonyCountries.Count;
		// Stashed horde zombies count toward the total used in the decrease check.
		diseaseData.totalZombie += diseaseData.apeHordeStash;

		// Counts consecutive turns without zombie growth, and any increase resets it; NecroaUpdate
		// speeds decay once this count exceeds 25.
		if (oldZombies >= diseaseData.totalZombie) {
			diseaseData.zombieDecreaseTurnCount++;
		} else {
			diseaseData.zombieDecreaseTurnCount = 0;
		}

		// In mini necroa the counter is held at zero while turnNumber is below 333 - 73 ×
		// globalZombiePercent; at 50% zombies the limit is 296.5.
		if (maxHiZombiePercentIncreased && turnNumber < (333f - 73f * globalZombiePercent)) {
			diseaseData.zombieDecreaseTurnCount = 0;
		}

		SPDiseaseExternal.DiseasePostCountryUpdate(diseaseData, World.instance.countries.Count, World.instance.totalPopulation);

		// Reset here, then summed from each local disease's H2Z, I2Z and D2Z after that disease
		// has run its own update.
		diseaseData.hiZombifiedPopulation = 0f;
		for (int i = 0; i < World.instance.countries.Count; i++) {
			Country country = World.instance.countries[i];
			LocalDisease localDisease = GetLocalDisease(country);
			localDisease.GameUpdate();
			World.instance.CheckGovernmentActions(country);
			diseaseData.hiZombifiedPopulation += localDisease.H2Z + localDisease.I2Z + localDisease.D2Z;
		}

		SPDiseaseExternal.DiseasePostLocalUpdate(diseaseData, World.instance.totalPopulation);

		// Board Game Evolution
		if (scenario == "board_game" && ModelUtils.IntRand(0, 4) < 1) {
			evoPoints++;
		}

		// Per-type follow-ups run after all local updates, so they see this turn's totals.
		if (diseaseType == EDiseaseType.SIMIAN_FLU) {
			SimianFluUpdate();
		} else if (diseaseType == EDiseaseType.NECROA) {
			NecroaUpdate();
		}

		// Negative per-turn deltas are clamped to zero before the incremental mean over turnNumber
		// turns is taken. At turn 4, an average of 100 plus a new 200 gives (100×3+200)/4 = 125.
		// turnNumber must be at least 1.
		long deltaInfected = diseaseData.infectedThisTurn;
		if (deltaInfected < 0) deltaInfected = 0;
		diseaseData.averageInfected = (diseaseData.averageInfected * (diseaseData.turnNumber - 1) + deltaInfected) / diseaseData.turnNumber;
		long deltaDead = diseaseData.deadThisTurn;
		if (deltaDead < 0) deltaDead = 0;
		diseaseData.averageDead = (diseaseData.averageDead * (diseaseData.turnNumber - 1) + deltaDead) / diseaseData.turnNumber;

		IPlayerInfo localPlayerInfo = CNetworkManager.network.LocalPlayerInfo;
		// Tallies are kept only for the local player's disease. A negative infectedThisTurn counts
		// as cures only while cureFlag is set.
		if (this == localPlayerInfo.disease) {
			if (infectedThisTurn >= 0) {
				accumulatedInfections += infectedThisTurn;
			} else if (cureFlag) {
				accumulatedCures += -infectedThisTurn;
			}
			if (zombiesThisTurn > 0 && diseaseType == EDiseaseType.NECROA) {
				accumulatedZombies += zombiesThisTurn;
			}
			if (infectedApesThisTurn > 0 && diseaseType == EDiseaseType.SIMIAN_FLU) {
				accumulatedIntelligentApes += infectedApesThisTurn;
			}
		}

		// Nuke flags are one-shot: the effect plays at the country view and the flag is cleared.
		// The second argument tells whether this disease belongs to the local player.
		if (nukeRussia) {
			CountryView russiaView = CInterfaceManager.instance.GetCountryView("russia");
			russiaView.NukeStrikeEffect(russiaView.transform.position, this == CNetworkManager.network.LocalPlayerInfo.disease);
			nukeRussia = false;
		}
		if (nukeChina) {
			CountryView chinaView = CInterfaceManager.instance.GetCountryView("china");
			chinaView.NukeStrikeEffect(chinaView.transform.position, this == CNetworkManager.network.LocalPlayerInfo.disease);
			nukeChina = false;
		}
	}

	private void CheckNeuraxBubble() {
		int daysSince = World.instance.DiseaseTurn - wormBubbleLastDay;
		// daysSince / 25 is integer division, so the factor is 0 below 25 days and 1 from 25 to
		// 49. The bubble also needs more than 8 days since the last one, fewer than 95% dead, and
		// no cure.
		if (ModelUtils.FloatRand(0f, 11f) < wormPlaneChance * (1.1f - globalDeadPercent) * (daysSince / 25) && globalDeadPercent < 0.95f && daysSince > 8 && !cureFlag) {
			List<Country> safeInfectedCountries = new List<Country>();
			for (int i = 0; i < infectedCountries.Count; i++) {
				LocalDisease ld = GetLocalDisease(infectedCountries[i]);
				// Only countries more than 3.37% infected and less than 74.83% dead can host the
				// bubble.
				if (ld.infectedPercent > 0.0337f && ld.deadPercent < 0.7483f) {
					safeInfectedCountries.Add(infectedCountries[i]);
				}
			}
			if (safeInfectedCountries.Count > 0) {
				numWormBubblesWithoutTouch++;
				// Records the spawn day, which resets daysSince for the next check.
				wormBubbleLastDay = World.instance.DiseaseTurn;
				World.instance.AddNeuraxBubble(safeInfectedCountries[ModelUtils.IntRand(0, safeInfectedCountries.Count - 1)], this);
			}
		}
	}

	private void NecroaUpdate()
	{
		int fortCountryCount;

		// During Z-day, zdayDead compounds by 1.25 each turn (1, 1.25, 1.5625) and zdayInfected
		// grows by 0.005. Once the counter passes zdayLength, Z-day ends and the first fort
		// selection is scheduled IntRand(10, 30) counter steps ahead.
		if (diseaseData.zday && diseaseData.globalZombiePercent > 0f) {
			diseaseData.zdayDead *= 1.25f;
			diseaseData.zdayInfected += 0.005f;
			if (++diseaseData.zdayCounter > diseaseData.zdayLength) {
				diseaseData.zday = false;
				diseaseData.zdayDone = true;
				diseaseData.fortSelectionDay = diseaseData.zdayCounter + ModelUtils.IntRand(10, 30);
			}
		} else if (diseaseData.zdayDone) {
			// When healthy outweighs all other states, evo points are below 20 and zombies have
			// stalled for over 25 turns, the decay multiplier compounds. Otherwise it grows slowly
			// only late in the game with little infection; in any other case it resets to 1.
			if (diseaseData.globalHealthyPercent > diseaseData.globalInfectedPercent + diseaseData.globalDeadPercent + diseaseData.globalZombiePercent && evoPoints < 20 && diseaseData.zombieDecreaseTurnCount > 25) {
				float fortCheck = 1f;
				if (hiZombifiedPopulation >= 1f) {
					fortCheck = 0.1f;
				}
				// With fortCheck 1 the multiplier doubles each turn (1, 2, 4); with 0.1 it grows
				// by 10% (1, 1.1, 1.21).
				diseaseData.globalZombieDecayMultiplier += diseaseData.globalZombieDecayMultiplier * fortCheck;
			} else if (diseaseData.hiZombifiedPopulation < 1f && evoPoints < 11 && diseaseData.zdayCounter > 100 && diseaseData.globalInfectedPercent < 0.001f) {
				diseaseData.globalZombieDecayMultiplier += 0.005f + 0.1f * diseaseData.globalZombieDecayMultiplier;
			} else {
				diseaseData.globalZombieDecayMultiplier = 1f;
			}

			int outbreakBonus = GetOutbreakGeneBonusValue(globalDecayChance, 81372);
			// A wider roll range from globalDecayChance and the gene bonus makes the 0.01 tech
			// decay increase rarer.
			if (ModelUtils.IntRand(0, (int)(14f + Mathf.Floor(diseaseData.globalDecayChance) + outbreakBonus)) < 1) {
				diseaseData.zombieDecayTechMultiplier += 0.01f;
			}

			if (isMiniNecroa) {
				globalZombieDecayMultiplier = 1f;
			}

			// The post-increment compares the old counter value, so selection fires only on the
			// turn the counter equals fortSelectionDay.
			if (diseaseData.zdayCounter++ == diseaseData.fortSelectionDay) {
				float maxHealthy = 0f;
				int minifortResourceBonus = 1;
				if (isMiniNecroa && difficulty > 0) {
					minifortResourceBonus++;
				}
				List<Country> potentialFortCountries = new List<Country>();
				for (int i = 0; i < World.instance.countries.Count; i++) {
					Country country = World.instance.countries[i];

					// A strictly higher healthy share clears the list, so only countries tied at
					// the maximum remain. Mini necroa also skips cold countries and islands.
					if (!country.HasFort() && !country.poverty && country.healthyPercent >= maxHealthy && country.healthyPercent + country.infectedPercent > 0.25f) {
						if (!isMiniNecroa || (!country.cold && !country.IsIsland())) {
							if (country.healthyPercent > maxHealthy) {
								maxHealthy = country.healthyPercent;
								potentialFortCountries.Clear();
							}
							potentialFortCountries.Add(country);
						}
					}                    
				}
				// One fort is placed normally and two in mini necroa above difficulty 0; each
				// chosen country is removed so it cannot be picked twice.
				while (minifortResourceBonus-- > 0 && potentialFortCountries.Count > 0) {
					Country newFortCountry = potentialFortCountries[ModelUtils.IntRand(0, potentialFortCountries.Count - 1)];
					newFortCountry.fortState = EFortState.FORT_ALIVE;
					diseaseData.firstFortSelected = true;
					fortSelectedCount++;
					World.instance.AddFort(newFortCountry);
					potentialFortCountries.Remove(newFortCountry);
				}
				diseaseData.daysUntilMinifortPlaneSpawn = ModelUtils.IntRand(12, 30);
			}
		}

		// Both values are rebuilt each turn from the forts that are still alive.
		diseaseData.globalBattleVictoryCount = 0f;
		diseaseData.numAliveForts = 0;
		fortCountryCount = World.instance.fortCountries.Count;

		if (fortCountryCount > 0) {
			for (int i = 0; i < fortCountryCount; i++) {
				Country country = World.instance.fortCountries[i];
				// Check for remaining citizen threat
				// Anything more than 100 zombies means a national threat
				if (country.fortState == EFortState.FORT_ALIVE && country.healthyPopulation + country.totalInfected < ModelUtils.IntRand(200, 7000) && country.totalZombie > 100) {
					country.fortState = EFortState.FORT_DESTROYED;
					country.fortWasDestroyed = true;
				}
				if (country.fortState == EFortState.FORT_ALIVE) {
					diseaseData.globalBattleVictoryCount += country.battleVictoryCount;
					diseaseData.numAliveForts++;
				}
			}

			World.instance.UpdateDestroyedForts();

			// The average victory count is scaled by the difficulty modifier: 3 forts, a modifier
			// of 2 and 6 total victories give 1, which triggers a new fort plane.
			diseaseData.globalBattleVictoryCount /= (float)(fortCountryCount * diseaseData.fortDifficultyModifier);
			if (diseaseData.globalBattleVictoryCount >= 1f) {
				List<Country> potentialFortCountries = new List<Country>();
				for (int i = 0; i < World.instance.countries.Count; i++) {
					Country country = World.instance.countries[i];
					// The weighted list gives each eligible country 2 entries, plus 1 if hot, 2 if
					// wealthy, 2 if over 60% healthy and 2 if zombie-free. For example, a hot,
					// wealthy, zombie-free country at 50% healthy gets 7.
					if (country.fortState == EFortState.FORT_NONE && country.healthyPercent > 0.1f) {
						potentialFortCountries.Add(country);
						potentialFortCountries.Add(country);
						if (country.hot) {
							potentialFortCountries.Add(country);
						}
						if (country.wealthy) {
							potentialFortCountries.Add(country);
							potentialFortCountries.Add(country);
						}
						if (country.healthyPercent > 0.6f) {
							potentialFortCountries.Add(country);
							potentialFortCountries.Add(country);
						}
						if (country.totalZombie < 1) {
							potentialFortCountries.Add(country);
							potentialFortCountries.Add(country);
						}
					}
				}
				if (potentialFortCountries.Count > 0) {
					Country newFortCountry = potentialFortCountries[ModelUtils.IntRand(0, potentialFortCountries.Count - 1)];
					float maxVictoryCount = 0f;
					Country newSpawnCenter = null;
					for (int i = 0; i < World.instance.fortCountries.Count; i++) {
						Country country = World.instance.fortCountries[i];
						// The source is the alive fort with the most victories; if none has a
						// positive count, no plane is sent.
						if (country.fortState == EFortState.FORT_ALIVE && country.battleVictoryCount > maxVictoryCount) {
							maxVictoryCount = country.battleVictoryCount;
							newSpawnCenter = country;
						}
					}
          			Debug.LogWarning("ZCOM NEW FORT: " + newFortCountry.id + " FROM: " + newSpawnCenter);
					if (newSpawnCenter == null) {
						Debug.Log("No source fort country available.");
					} else {
						bool seedInfection = false;
						// Infection is seeded with a 10% chance when over 300 are infected and
						// healthy is below 0.4 of infected, and always when no healthy remain.
						if (newFortCountry.totalInfected > 300 && ((float)newFortCountry.healthyPopulation / (float)newFortCountry.totalInfected) < 0.4f) {
							seedInfection = ModelUtils.IntRand(0, 100) < 10;
						} else if (newFortCountry.healthyPopulation < 1) {
							seedInfection = true;
						}
						int infectionCount = ModelUtils.IntRand(10, 250);
						Vehicle fortPlane = Vehicle.Create();
						fortPlane.type = Vehicle.EVehicleType.Airplane;
						fortPlane.subType = Vehicle.EVehicleSubType.Fort;
						if (seedInfection) {
							fortPlane.AddInfected(this, infectionCount);
						}
						fortPlane.SetRoute(newSpawnCenter, newFortCountry);
						fortPlane.actingDisease = this;
						newSpawnCenter.fortPlaneSpawned = true;
						World.instance.AddVehicle(fortPlane);
						// Victory counts are cleared everywhere, so the next fort needs fresh
						// victories.
						for (int i = 0; i < World.instance.countries.Count; i++) {
							World.instance.countries[i].battleVictoryCount = 0f;
						}
					}
				}
			}

			if (diseaseData.daysUntilMinifortPlaneSpawn-- == 0) {
				List<Country> potentialRedeploymentCountries = new List<Country>();
				for (int i = 0; i < World.instance.fortCountries.Count; i++) {
					Country country = World.instance.fortCountries[i];
					if (country.fortState == EFortState.FORT_ALIVE) {
						potentialRedeploymentCountries.Add(country);
					}
				}
				// With fewer than two alive forts, the spawn is retried in 10 turns; the return
				// ends NecroaUpdate.
				if (potentialRedeploymentCountries.Count < 2) {
					Debug.Log("Not enough forts to spawn a minifort plane");
					diseaseData.daysUntilMinifortPlaneSpawn = 10;
					return;
				}
				Country fromCountry = potentialRedeploymentCountries[ModelUtils.IntRand(0, potentialRedeploymentCountries.Count - 1)];
				// Removing the source guarantees the destination is a different fort.
				potentialRedeploymentCountries.Remove(fromCountry);
				Country toCountry = potentialRedeploymentCountries[ModelUtils.IntRand(0, potentialRedeploymentCountries.Count - 1)];
				Vehicle fortPlane = Vehicle.Create();
				fortPlane.type = Vehicle.EVehicleType.Airplane;
				fortPlane.subType = Vehicle.EVehicleSubType.MiniFort;
				fortPlane.SetRoute(fromCountry, toCountry);
				fortPlane.actingDisease = this;
				World.instance.AddVehicle(fortPlane);
			}
		}
	}

	private void SimianFluUpdate()
	{
		diseaseData.daysSinceGlobalDrone++;
		diseaseData.apeDaysSinceLastColonyBubble++;

		diseaseData.apeTotalAliveGlobal = diseaseData.apeTotalHealthy + diseaseData.apeTotalInfected;

		// A pending immunity change moves that fraction of each country's immune healthy
		// population back to susceptible. It is then zeroed so it applies only once.
		if (diseaseData.changeToHumanImmunity > 0f) {
			for (int i = 0; i < World.instance.countries.Count; i++) {
				Country country = World.instance.countries[i];
				country.TransferPopulation(country.healthyPopulationImmune * diseaseData.changeToHumanImmunity, Country.EPopulationType.HEALTHY_IMMUNE, this, Country.EPopulationType.HEALTHY_SUSCEPTIBLE);
			}
		}
		diseaseData.changeToHumanImmunity = 0f;

		// Counts destroyed and current labs, so the spawn threshold keeps rising with every lab
		// ever spawned.
		int tempLabCount = diseaseData.apeTotalDestroyedLabs + diseaseData.apeTotalLabs;
		diseaseData.labDayCounter++;
		if (diseaseData.genSysWorking > 1 && diseaseData.apeTotalLabs <= diseaseData.apeMaxLabs) {
			// Growth falls with deaths and with labs relative to the maximum, and public order is
			// floored at 0.1. Priority 10, no dead, order 0.5 and no labs give 2×1.2×0.75×2.2 =
			// 3.96, truncated to 3.
			diseaseData.labCounter += (int)(diseaseData.globalPriority / 5 * (1.2f - diseaseData.globalDeadPercent) * (Mathf.Max(0.1f, diseaseData.publicOrderAverage * 1.5f)) * (2.2f - 2f * (float)(diseaseData.apeTotalLabs / (diseaseData.apeMaxLabs + 1f))));
		};
		// A lab spawns once the counter beats the threshold and roughly 29..34 days, minus
		// difficultyVariable, have passed.
		if (diseaseData.labCounter > diseaseData.labSpawnThreshold && diseaseData.labDayCounter > (29 + ModelUtils.IntRand(0, 5) - diseaseData.difficultyVariable)) {
			Country toInfectCountry = GetSuitableApeLabCountry();
			// With no suitable country the counters are kept, so the spawn is retried next turn.
			if (toInfectCountry != null) {
				toInfectCountry.ChangeApeLabStateF(EApeLabState.APE_LAB_INACTIVE, false);
				tempLabCount++;
				// For 3 labs and a factor of 1, 15×9 = 135 exceeds the 70-based floor, so the
				// threshold becomes 135.
				diseaseData.labSpawnThreshold = (int)Mathf.Max((70f - diseaseData.difficultyVariable * 3), 15f * ModelUtils.FloatRand(0.7f, 1.2f) * tempLabCount * tempLabCount);
				diseaseData.labCounter = 0;
				diseaseData.labDayCounter = 0;
			}
		}
	}
}
