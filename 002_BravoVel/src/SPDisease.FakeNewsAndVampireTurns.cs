/*
 * Runs one simulation turn for a disease in two scenario modes, and builds a summary popup when a
 * fake-news creation is confirmed. Both turn methods follow the same outline: reset the mutation
 * flag, track stagnant evolution points to raise evoBoost, maybe spawn a DNA bonus icon, then call
 * the SPDiseaseExternal stages in a fixed order (update, prepare totals, per-country update,
 * post-country update, local updates, post-local update). After those stages they rebuild the
 * infected and lab country lists, update running averages and the local player's totals, and play
 * any pending nuke effects. The vampire turn also runs drone attacks on castles, research lab
 * spawning, the V-day and shadow-day counters, weighted fort placement, fort destruction rewards
 * and fort planes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using BravoVel;
using ICSharpCode.SharpZipLib.Zip;
using Steamworks;
using UnityEngine;

public partial class SPDisease : Disease, BravoVel.ITutorial
{
	/// <summary>
	/// Per-turn update for the fake-news mode. The infected country list used to place a bonus icon
	/// is the one built on the previous turn, because the list is rebuilt later in this method.
	/// </summary>
	public void GameUpdate_FakeNews()
	{
		this.diseaseData.mutatedThisTurn = false;
		World instance = World.instance;
		this.diseaseData.apeTotalPopulation = instance.apeTotalPopulation;
		
		// Counts turns on which evolution points did not change. On every third such turn the
		// counter returns to zero and evoBoost grows by one, which raises the bubble threshold
		// below. For example, if points stay at 12 for three turns, the counter goes 1, 2, 3, then
		// resets to 0 with evoBoost increased by 1.
		if (diseaseData.evoPointsPrevTurn == this.evoPoints)
		{
			this.diseaseData.numTurnsWithoutEvoChange += 1;
		}
		this.diseaseData.evoPointsPrevTurn = this.evoPoints;
		if (this.diseaseData.numTurnsWithoutEvoChange >= 3)
		{
			this.diseaseData.numTurnsWithoutEvoChange = 0;
			this.diseaseData.evoBoost += 1;
		}
		// A bubble needs at least one infected country, a started fake-news run, a turn past 10, a
		// nonzero stagnation counter and no bubble already showing. Because of the nonzero
		// counter, no bubble can spawn on the turn the counter was just reset.
		if (this.infectedCountries.Count > 0 && this.diseaseData.fakeNewsStarted && instance.DiseaseTurn > 10 && this.diseaseData.numTurnsWithoutEvoChange > 0 && !this.diseaseData.dnaBubbleShowing)
		{
			bool spawnBubble = false;
			if (this.diseaseData.diseaseType == Disease.EDiseaseType.PARASITE && this.diseaseData.dnaPointsGained < 200)
			{
				// For PARASITE with fewer than 200 DNA gained, the roll uses a wider 1..150 range
				// and is not reduced by earlier bubbles. For example, evoBoost 2 and cure 0.5 give
				// a threshold of 10 + 2 + 5 = 17.
				spawnBubble = (ModelUtils.IntRand(1, 150) < 10 + this.diseaseData.evoBoost + this.diseaseData.cureCompletePercent * 10f);
			}
			else if (this.diseaseType == Disease.EDiseaseType.NEURAX)
			{
				// NEURAX only rolls when more than 25 turns have passed since wormBubbleLastDay.
				// Each earlier bubble lowers the threshold by one, so 3 bubbles, evoBoost 1 and
				// cure 0.2 give 10 - 3 + 1 + 2 = 10.
				if (instance.DiseaseTurn - this.diseaseData.wormBubbleLastDay > 25)
					spawnBubble = (ModelUtils.IntRand(1, 100) < 10 - this.diseaseData.numDNABubbles + this.diseaseData.evoBoost + this.diseaseData.cureCompletePercent * 10f);
			}
			else
			{
 				spawnBubble = (ModelUtils.IntRand(1, 100) < 10 - this.diseaseData.numDNABubbles + this.diseaseData.evoBoost + this.diseaseData.cureCompletePercent * 10f);
			}
			if (spawnBubble)
			{
				// While dnaBubbleShowing is set, this method spawns no further bubble.
				// numDNABubbles also lowers future thresholds.
				this.diseaseData.numDNABubbles++;
				this.diseaseData.numDNABubblesWithoutTouch++;
				this.diseaseData.dnaBubbleShowing = true;
				// Unity's integer Random.Range excludes its upper bound, so any index of
				// infectedCountries can be picked.
				instance.AddBonusIcon(new BonusIcon(this, this.infectedCountries[UnityEngine.Random.Range(0, this.infectedCountries.Count)], BonusIcon.EBonusIconType.DNA));
				// In a tutorial game, once module 4B is complete, spawning a bubble satisfies
				// module 5A through an always-true check.
				if (CGameManager.IsTutorialGame && BravoVel.TutorialSystem.IsModuleComplete("4B"))
				{
					BravoVel.TutorialSystem.CheckModule( () => {return true;} , "5A", false);
				}
			}
		}
		// The severity override runs after the external update, so the map modifier decides
		// severity for this turn. Severity-plus-lethality then equals lethality alone.
		SPDiseaseExternal.DiseaseUpdate_FakeNews(this.diseaseData);
		if (MapModsCommon.HasMapModifier("ontechsloaded_severity_zero"))
		{
			this.globalSeverity = 0f;
			this.globalSeverityMax = 0f;
			this.globalSeverityPlusLethality = this.globalLethality;
		}
		// Early seeding: before turn 40 and with under 25 infected, there is a chance to move one
		// healthy person in the nexus country to infected. The threshold is nexusMinInfect + 2,
		// clamped to 2..10, so nexusMinInfect 0 gives 2 and 20 gives 10.
		if (instance.DiseaseTurn < 40 && this.diseaseData.totalInfected < 25L && ModelUtils.IntRand(0, 100) < Mathf.Min(10f, Mathf.Max(2f, this.diseaseData.nexusMinInfect + 2f)))
		{
			this.nexus.TransferPopulation(1.0, Country.EPopulationType.HEALTHY,  this, Country.EPopulationType.INFECTED, 0.0);
		}
		// Snapshot taken before totals are prepared, so the comparison below can tell whether the
		// zombie total grew this turn.
		long totalZombie = this.diseaseData.totalZombie;
		SPDiseaseExternal.DiseasePrepareTotals(this.diseaseData);
		// These lists are rebuilt from scratch every turn. Between turns they hold the previous
		// turn's result.
		this.infectedCountries = new List<Country>();
		this.apeLabCountries = new List<Country>();
		this.apeColonyCountries = new List<Country>();
		for (int i = 0; i < World.instance.countries.Count; i++)
		{
			Country country = World.instance.countries[i];
			LocalDisease localDisease = this.GetLocalDisease(country, false);
			// The casts require every country to be an SPCountry and every local disease an
			// SPLocalDisease; any other type throws InvalidCastException.
			SPDiseaseExternal.DiseaseCountryUpdate(this.diseaseData, ((SPCountry)country).mData, ((SPLocalDisease)localDisease).mData);
			if (localDisease.allInfected > 0L)
			{
				this.infectedCountries.Add(country);
			}
			if (country.hasApeLab)
			{
				this.apeLabCountries.Add(country);
			}
			if (country.hasApeColony)
			{
				this.apeColonyCountries.Add(country);
			}
		}
		this.diseaseData.infectedCountryCount = this.infectedCountries.Count;
		this.diseaseData.uninfectedCountryCount = World.instance.countries.Count - this.diseaseData.infectedCountryCount;
		// Lab planes tracked by the world count as labs alongside countries that host one.
		this.diseaseData.apeTotalLabs = this.apeLabCountries.Count + World.instance.trackedLabPlanes.Count;
		this.diseaseData.apeTotalColonies = this.apeColonyCountries.Count;
		// The ape horde stash is added before the comparison, so zombies in the stash count toward
		// growth.
		this.diseaseData.totalZombie += this.diseaseData.apeHordeStash;
		// The counter grows on every turn the zombie total does not rise (an equal total also
		// counts) and returns to zero on any rise.
		if (totalZombie >= this.diseaseData.totalZombie)
		{
			this.diseaseData.zombieDecreaseTurnCount += 1;
		}
		else
		{
			this.diseaseData.zombieDecreaseTurnCount = 0;
		}
		SPDiseaseExternal.DiseasePostCountryUpdate_FakeNews(this.diseaseData, World.instance.countries.Count, World.instance.totalPopulation);
		// Reset before the second pass so that hiZombifiedPopulation holds only this turn's
		// healthy, infected and dead conversions to zombies. The pass runs after
		// DiseasePostCountryUpdate_FakeNews, so each local update sees the post-country results.
		this.diseaseData.hiZombifiedPopulation = 0f;
		for (int j = 0; j < World.instance.countries.Count; j++)
		{
			Country country = World.instance.countries[j];
			LocalDisease localDisease = this.GetLocalDisease(country, false);
			localDisease.GameUpdate();
			World.instance.CheckGovernmentActions(country);
			this.diseaseData.hiZombifiedPopulation += localDisease.H2Z + localDisease.I2Z + localDisease.D2Z;
		}
		SPDiseaseExternal.DiseasePostLocalUpdate_FakeNews(this.diseaseData, World.instance.totalPopulation);
		// The achievement needs both the infected and the dead share of the world above 40% on the
		// same turn.
		if (this.globalInfectedPercent > 0.4f && this.globalDeadPercent > 0.4f)
		{
			World.instance.AddAchievement(EAchievement.A_onTheFence);
		}
		long turnTotal = this.diseaseData.infectedThisTurn;
		if (turnTotal < 0L)
		{
			turnTotal = 0L;
		}
		// Incremental mean in integer arithmetic, so it truncates: average 100, turn 3 and 130
		// this turn give (200 + 130) / 3 = 110. A negative turn value is clamped to zero first.
		// turnNumber must be at least 1, or the division throws.
		this.diseaseData.averageInfected = (this.diseaseData.averageInfected * (long)(this.diseaseData.turnNumber - 1) + turnTotal) / (long)this.diseaseData.turnNumber;
		turnTotal = this.diseaseData.deadThisTurn;
		if (turnTotal < 0L)
		{
			turnTotal = 0L;
		}
		this.diseaseData.averageDead = (this.diseaseData.averageDead * (long)(this.diseaseData.turnNumber - 1) + turnTotal) / (long)this.diseaseData.turnNumber;
		IPlayerInfo localPlayerInfo = CNetworkManager.network.LocalPlayerInfo;
		// Only the local player's disease feeds these totals. A negative infection change counts
		// as cures only while cureFlag is set. Zombies count only for NECROA and intelligent apes
		// only for SIMIAN_FLU.
		if (this == localPlayerInfo.disease)
		{
			if (this.infectedThisTurn >= 0L)
			{
				this.accumulatedInfections += this.infectedThisTurn;
			}
			else if (this.cureFlag)
			{
				this.accumulatedCures += -this.infectedThisTurn;
			}
			if (this.zombiesThisTurn > 0L && this.diseaseType == Disease.EDiseaseType.NECROA)
			{
				this.accumulatedZombies += this.zombiesThisTurn;
			}
			if (this.infectedApesThisTurn > 0L && this.diseaseType == Disease.EDiseaseType.SIMIAN_FLU)
			{
				this.accumulatedIntelligentApes += this.infectedApesThisTurn;
			}
		}
		// A pending nuke flag plays its effect once and is then cleared. The second argument tells
		// the effect whether this disease belongs to the local player.
		if (this.nukeRussia)
		{
			CountryView russiaView = CInterfaceManager.instance.GetCountryView("russia");
			russiaView.NukeStrikeEffect(russiaView.transform.position, this == CNetworkManager.network.LocalPlayerInfo.disease);
			this.nukeRussia = false;
		}
		if (this.nukeChina)
		{
			CountryView chinaView = CInterfaceManager.instance.GetCountryView("china");
			chinaView.NukeStrikeEffect(chinaView.transform.position, this == CNetworkManager.network.LocalPlayerInfo.disease);
			this.nukeChina = false;
		}
	}

	/// <summary>
	/// Builds the summary popup only when evolved technologies cover all four quantity kinds
	/// (theme, mechanics, component, player). Each line of the description uses the first matching
	/// technology's name in list order.
	/// </summary>
	[GameEventFunction]
	public override void FakeNewsCreationConfirmation()
	{
		List<Technology> themeTechs = this.technologies.FindAll((Technology a) => this.IsTechEvolved(a.id) && a.themeQtyChange > 0);
		List<Technology> mechanicsTechs = this.technologies.FindAll((Technology a) => this.IsTechEvolved(a.id) && a.mechanicsQtyChange > 0);
		List<Technology> componentTechs = this.technologies.FindAll((Technology a) => this.IsTechEvolved(a.id) && a.componentQtyChange > 0);
		List<Technology> playerTechs = this.technologies.FindAll((Technology a) => this.IsTechEvolved(a.id) && a.playerQtyChange > 0);
		if (themeTechs.Count > 0 && mechanicsTechs.Count > 0 && componentTechs.Count > 0 && playerTechs.Count > 0)
		{
			ParameterisedString title = new ParameterisedString(CLocalisationManager.GetText("%s manifesto complete!", CLocalisationManager.ETextType.EAllText, null), new string[]{"disease.name"});
			ParameterisedString description = new ParameterisedString(CLocalisationManager.GetText("%s\n%s\n%s\n%s", CLocalisationManager.ETextType.EAllText, null), new StringParameter[]
			{
				new StringParameter(null, CLocalisationManager.GetText(themeTechs[0].name, CLocalisationManager.ETextType.EAllText, null)),
				new StringParameter(null, CLocalisationManager.GetText(mechanicsTechs[0].name, CLocalisationManager.ETextType.EAllText, null)),
				new StringParameter(null, CLocalisationManager.GetText(componentTechs[0].name, CLocalisationManager.ETextType.EAllText, null)),
				new StringParameter(null, CLocalisationManager.GetText(playerTechs[0].name, CLocalisationManager.ETextType.EAllText, null))
			});
			// Each parameter is already run through the localisation manager, so the assembled
			// description is not localised a second time.
			description.useLocalisation = false;
			World.instance.popupMessages.Add(new PopupMessage("scenario_fake_news", title, CGameManager.GetDisplayDate(), description, this, null, PopupMessage.PopupType.Default));
		}
	}
	
	
	/// <summary>
	/// Per-turn update for the vampire mode. Fort, lab and drone timers are counted in turns and
	/// reset from difficulty and progress values.
	/// </summary>
	public void GameUpdate_Vampire()
	{
		World instance = World.instance;
		this.diseaseData.mutatedThisTurn = false;
		// The drone timer is decremented every turn, but the check uses the value before the
		// decrement. A timer at 1 therefore reaches 0 this turn and fires on the next, provided
		// recentEventCounter is at least 5.
		if (this.droneAttackFlag > 0)
		{
			int lairTimer = this.lairDroneAttackTimer;
            this.lairDroneAttackTimer = lairTimer - 1;
			if (lairTimer <= 0 && this.recentEventCounter >= 5 && this.totalZombie >= 0L)
			{
				// Picks one castle uniformly in a single pass: the k-th castle found replaces the
				// current pick with probability 1/k. With three castles, the first survives with 1
				// × 1/2 × 2/3 = 1/3. The null check guarantees the first castle is taken.
				LocalDisease castleDisease = null;
				int castleCount = 1;
				for (int i = 0; i < instance.countries.Count; i++)
				{
					LocalDisease candidate = this.GetLocalDisease(instance.countries[i], false);
					if (candidate.HasCastle)
					{
						if (ModelUtils.FloatRand(0f, 1f) < 1f / (float)castleCount || castleDisease == null)
						{
							castleDisease = candidate;
						}
						castleCount++;
					}
				}
				if (castleDisease != null)
				{
					Country fortCountry = null;
					float closestDistance = -1f;
					// Finds the living fort closest to the chosen castle by straight-line
					// distance. The drone launches from that fort.
					for (int j = 0; j < instance.countries.Count; j++)
					{
						if (instance.countries[j].fortState == EFortState.FORT_ALIVE)
						{
							float distance = Vector3.Distance(instance.countries[j].fortPosition.Value, castleDisease.castlePosition.Value);
							if (fortCountry == null || distance < closestDistance)
							{
								fortCountry = instance.countries[j];
								closestDistance = distance;
							}
						}
					}
					if (fortCountry != null)
					{
						// After scaling by the vehicle speed multiplier, a distance of 212.5 or
						// less gives the full bonus of 15, and 250 or more gives 0. For example,
						// difficulty 2 and scaled distance 230 give 18 + 8 + a roll of 0..3.
						closestDistance *= Vehicle.BASE_SPEED_MULTIPLIER;
						float distanceBonus = Mathf.Clamp(100f - closestDistance / 2.5f, 0f, 15f);
						float droneStrength = (float)(20 - this.difficulty) + distanceBonus + (float)ModelUtils.IntRand(0, 3);
						if (this.vampLairDefenseBonus > 0f)
						{
							// The lair defense bonus scales the strength by 1.25 times the bonus,
							// so a bonus of 1 gives ×1.25.
							droneStrength *= 1.25f * this.vampLairDefenseBonus;
						}
						Vehicle vehicle = Vehicle.Create();
						vehicle.type = Vehicle.EVehicleType.TargetingDrone;
						vehicle.subType = Vehicle.EVehicleSubType.TargetingDrone_Linear;
						vehicle.actingDisease = this;
						vehicle.SetTargetingPath(fortCountry, castleDisease.country, fortCountry.fortPosition.Value, castleDisease.castlePosition.Value, 30f, droneStrength);
						// Each launch lowers the launching fort's local combat strength by 0.1.
						fortCountry.localHCombatStrength -= 0.1f;
						World.instance.AddVehicle(vehicle);
					}
				}
				// The timer is reset even when no castle or fort was found. It is max(15, 190 −
				// (activity + difficultyVariable)) plus a roll of 0..20 plus 3 × forts destroyed ×
				// fortDifficultyModifier. For example, activity 100, difficultyVariable 10 and two
				// destroyed forts at modifier 1 give 86 + roll.
				this.lairDroneAttackTimer = (int)(Mathf.Max(15f, 190f - (this.vampireActivity + this.difficultyVariable)) + (float)ModelUtils.IntRand(0, 20) + (float)(this.fortDestroyedNumber * 3) * this.fortDifficultyModifier);
			}
		}
		if (diseaseData.evoPointsPrevTurn == this.evoPoints)
		{
			this.diseaseData.numTurnsWithoutEvoChange += 1;
		}
		this.diseaseData.evoPointsPrevTurn = this.evoPoints;
		if (this.diseaseData.numTurnsWithoutEvoChange >= 3)
		{
			this.diseaseData.numTurnsWithoutEvoChange = 0;
			this.diseaseData.evoBoost += 1;
		}
		// Same bubble threshold as the default fake-news branch, but gated on V-day instead of the
		// fake-news start flag.
		if (this.infectedCountries.Count > 0 && instance.DiseaseTurn > 10 && this.diseaseData.numTurnsWithoutEvoChange > 0 && !this.diseaseData.dnaBubbleShowing && this.vday && ModelUtils.IntRand(1, 100) < 10 - this.diseaseData.numDNABubbles + this.diseaseData.evoBoost + this.diseaseData.cureCompletePercent * 10f)
		{
			this.diseaseData.numDNABubbles++;
			this.diseaseData.numDNABubblesWithoutTouch++;
			this.diseaseData.dnaBubbleShowing = true;
			// Picks the bubble country with ModelUtils.IntRand over 0..Count−1 rather than Unity's
			// Random.
			instance.AddBonusIcon(new BonusIcon(this, this.infectedCountries[ModelUtils.IntRand(0, this.infectedCountries.Count - 1)], BonusIcon.EBonusIconType.DNA));
			if (CGameManager.IsTutorialGame && BravoVel.TutorialSystem.IsModuleComplete("4B"))
			{
				BravoVel.TutorialSystem.CheckModule(() =>{return true;}, "5A", false);
			}
		}
		SPDiseaseExternal.DiseaseUpdate_Vampire(this.diseaseData);
		if (MapModsCommon.HasMapModifier("ontechsloaded_severity_zero"))
		{
			this.globalSeverity = 0f;
			this.globalSeverityMax = 0f;
			this.globalSeverityPlusLethality = this.globalLethality;
		}
		// Labs spawn only while current plus destroyed labs stay below maxVampLabs, a lab is
		// working and recentEventCounter exceeds 6. The countdown fires once it drops to a random
		// value of 0..5 + floor(globalPriority / 4), so higher priority fires sooner.
		float vampLabTotal = this.vampLabsCurrent + this.vampLabsDestroyed;
		if (this.recentEventCounter > 6 && vampLabTotal < this.maxVampLabs && this.vampLabWorking > 0)
		{
			int labSpawnTimer = this.vampireLabLastspawn - 1;
			this.vampireLabLastspawn = labSpawnTimer;
			if (labSpawnTimer <= ModelUtils.IntRand(0, 5 + Mathf.FloorToInt(this.globalPriority / 4f)))
			{
				Country labCountry = this.GetSuitableVampireResearchLabCountry();
				if (labCountry != null)
				{
					UnityEngine.Debug.Log("Vampire lab spawned in: " + labCountry.id);
					// A lab appears as an inactive ape lab in the chosen country. If no country is
					// suitable, nothing spawns, but the timer is still reset.
					labCountry.ChangeApeLabStateF(EApeLabState.APE_LAB_INACTIVE, false);
				}
				// Because the lab total is below the maximum here, the middle term is negative.
				// For example, max 5, one current and one destroyed lab give 20 + 1 + (2 − 5) × 2
				// = 15, plus a roll of 0..37.
				this.vampireLabLastspawn = (int)(20f + this.vampLabsDestroyed + (vampLabTotal - (float)this.maxVampLabs) * 2f + (float)ModelUtils.IntRand(0, 35 + this.vampLabsCurrent + this.vampLabsCurrent));
			}
		}
		// Unlike the fake-news turn, the stash is not added to the zombie total.
		// apeColonyCountries is not rebuilt in this method, so the colony count reads whatever
		// list it currently holds.
		long totalZombie = this.diseaseData.totalZombie;
		SPDiseaseExternal.DiseasePrepareTotals_Vampire(this.diseaseData);
		this.infectedCountries = new List<Country>();
		this.apeLabCountries = new List<Country>();
		for (int i = 0; i < World.instance.countries.Count; i++)
		{
			Country country = World.instance.countries[i];
			LocalDisease localDisease = this.GetLocalDisease(country, false);
			SPDiseaseExternal.DiseaseCountryUpdate_Vampire(this.diseaseData, ((SPCountry)country).mData, ((SPLocalDisease)localDisease).mData);
			if (localDisease.allInfected > 0L)
			{
				this.infectedCountries.Add(country);
			}
			if (country.hasApeLab)
			{
				this.apeLabCountries.Add(country);
			}
		}
		this.diseaseData.infectedCountryCount = this.infectedCountries.Count;
		this.diseaseData.uninfectedCountryCount = World.instance.countries.Count - this.diseaseData.infectedCountryCount;
		this.diseaseData.apeTotalLabs = this.apeLabCountries.Count + World.instance.trackedLabPlanes.Count;
		this.diseaseData.apeTotalColonies = this.apeColonyCountries.Count;
		if (totalZombie >= this.diseaseData.totalZombie)
		{
			this.diseaseData.zombieDecreaseTurnCount += 1;
		}
		else
		{
			this.diseaseData.zombieDecreaseTurnCount = 0;
		}
		SPDiseaseExternal.DiseasePostCountryUpdate_Vampire(this.diseaseData, World.instance.countries.Count, World.instance.totalPopulation);
		this.diseaseData.hiZombifiedPopulation = 0f;
		for (int k = 0; k < World.instance.countries.Count; k++)
		{
			Country country = World.instance.countries[k];
			LocalDisease localDisease = this.GetLocalDisease(country, false);
			localDisease.GameUpdate();
			World.instance.CheckGovernmentActions(country);
			this.diseaseData.hiZombifiedPopulation += localDisease.H2Z + localDisease.I2Z + localDisease.D2Z;
		}
		SPDiseaseExternal.DiseasePostLocalUpdate_Vampire(this.diseaseData, World.instance.totalPopulation);
		// V-day ends only when the counter passes vdayLength and vdayDone is set. The VCOM alert
		// then starts and fort selection is scheduled 30..50 days ahead, minus 3 per difficulty
		// step. For example, counter 60, difficulty 2 and a roll of 40 give day 94.
		if (this.vday)
		{
			int vdayCount = this.vdayCounter + 1;
			this.vdayCounter = vdayCount;
			if (vdayCount > this.vdayLength && this.vdayDone)
			{
				// End V-Day
				this.vday = false;
				this.vcomAlert = 1f;
				this.fortSelectionDay = this.vdayCounter + ModelUtils.IntRand(30, 50) - this.difficulty * 3;
			}
		}
		else if (this.vcomAlert > 0f)
		{
			// vdayCounter keeps counting during the VCOM alert. Forts spawn once the value before
			// the increment reaches fortSelectionDay.
			int previousVdayCount = this.vdayCounter;
            vdayCounter = previousVdayCount + 1;
			if (previousVdayCount >= this.fortSelectionDay && this.numberOfFortsToSpawn > 0f && this.recentEventCounter > 6)
			{
				int fortsToSpawn = (int)this.numberOfFortsToSpawn;
				Debug.LogWarning("VCOM SPAWNING FORTS! " + fortsToSpawn);
				List<Country> candidates = new List<Country>();
				List<float> weights = new List<float>();
				float totalWeight = 0f;
				for (int l = 0; l < World.instance.countries.Count; l++)
				{
					Country candidate = World.instance.countries[l];
					if (candidate.fortState == EFortState.FORT_NOT_BUILT)
					{
						// Before shadow day is done, infected people count as living; afterwards,
						// only healthy people do. Countries at or below 0.1% living are skipped.
						float livingPercent = (!this.shadowDayDone) ? (candidate.healthyPercent + candidate.infectedPercent) : candidate.healthyPercent;
						if (livingPercent > 0.001f)
						{
							LocalDisease candidateDisease = this.GetLocalDisease(candidate, false);
							// The base weight is 25 − (lab status + 1)², so status 0 gives 24 and
							// a higher lab status lowers the odds. It is then scaled by the
							// healthy share (at least 0.02), the living share and the penalties
							// below. For example, status 0, 80% healthy, 10% dead and poverty give
							// 24 × 0.8 × 0.9 × 0.5 = 8.64.
							float labLevel = (float)((int)candidate.apeLabStatus + 1);
							float weight = Mathf.Pow(5f, 2f) - Mathf.Pow(labLevel, 2f);
							weight *= Mathf.Max(candidate.healthyPercent * 1f, 0.02f);
							weight *= 1f - candidateDisease.deadPercent;
							if (candidateDisease.zombiePopulation > 0L)
							{
								weight *= 0.01f;
							}
							if (candidate.healthyPercent < 0.01f)
							{
								weight *= 0.04f;
							}
							if (candidate.poverty)
							{
								weight *= 0.5f;
							}
							if (candidateDisease.HasCastle)
							{
								weight *= 0.1f;
							}
							// Every candidate gets the same factor, so relative odds do not
							// change.
							weight *= 0.42526346f;
							candidates.Add(candidate);
							weights.Add(weight);
							totalWeight += weight;
						}
					}
				}
				Debug.LogWarning("VCOM SPAWNING FORTS! " + fortsToSpawn + " suitable: " + candidates.Count);
				// Roulette selection: subtract weights from a roll in the total until the roll is
				// no longer positive. Weights [3, 5, 2] with roll 6 stop at index 1. The loop
				// cannot pass the last index, and a zero roll falls back to index 0. The chosen
				// country and its weight are removed, so no country gets two forts.
				while (fortsToSpawn-- > 0)
				{
					if (candidates.Count <= 0)
					{
						break;
					}
					float roll = ModelUtils.FloatRand(0f, totalWeight);
					int index;
					for (index = -1; roll > 0f && index < weights.Count - 1; )
					{
						index++;
						roll -= weights[index];
					}
					if (index < 0)
					{
						index = 0;
					}
					Country fortCountry = candidates[index];
					candidates.RemoveAt(index);
					totalWeight -= weights[index];
					weights.RemoveAt(index);
					// A fort replaces any active or inactive lab in its country.
					if (fortCountry.apeLabStatus == EApeLabState.APE_LAB_ACTIVE || fortCountry.apeLabStatus == EApeLabState.APE_LAB_INACTIVE)
					{
						fortCountry.ChangeApeLabState = EApeLabState.APE_LAB_NONE;
					}
					fortCountry.fortState = EFortState.FORT_ALIVE;
					LocalDisease fortDisease = this.GetLocalDisease(fortCountry, false);
					// Forts start at 100 health, or 75 at difficulty 0 and 90 at difficulty 1.
					fortDisease.fortHealthMax = 100f;
					if (this.difficulty < 1)
					{
						fortDisease.fortHealthMax *= 0.75f;
					}
					else if (this.difficulty < 2)
					{
						fortDisease.fortHealthMax *= 0.9f;
					}
					fortDisease.fortHealth = fortDisease.fortHealthMax;
					int fortsCreated = this.numberOfFortsCreated;
					this.numberOfFortsCreated = fortsCreated + 1;
					World.instance.AddFort(fortCountry);
					Debug.Log("Fort country selected: " + fortCountry.name);
					// Neighbours that are still candidates have their weight halved, which spreads
					// forts apart.
					foreach (Country neighbour in fortCountry.neighbours)
					{
						int neighbourIndex = candidates.IndexOf(neighbour);
						if (neighbourIndex >= 0)
						{
							weights[neighbourIndex] *= 0.5f;
						}
					}
				}
				// Spawning clears numberOfFortsToSpawn, so forts are placed once per request, and
				// the mini-fort plane countdown starts at 12..30 turns.
				this.daysUntilMinifortPlaneSpawn = ModelUtils.IntRand(12, 30);
				this.numberOfFortsToSpawn = 0f;
			}
		}
		// When shadow day ends, shadowDayDone changes how living share is measured and lets forts
		// fall once healthy people alone run out.
		if (this.shadowDay)
		{
			int shadowDayCount = this.shadowDayCounter + 1;
			this.shadowDayCounter = shadowDayCount;
			if (shadowDayCount > this.shadowDayLength)
			{
				this.shadowDay = false;
				this.shadowDayDone = true;
			}
		}
		// The damage bonus grows every turn, for example by 0.022 per turn at difficulty 2.
		this.fortDamageBonus += (0.008f + (float)this.difficulty * 0.007f);
		// Both thresholds can apply on the same turn, adding 0.5 per turn until the VCOM alert
		// starts.
		if (this.infectedCountries.Count > 42 - this.difficulty && this.vcomAlert < 1f)
		{
			this.globalVampireActivityBonus += 0.1f;
		}
		if (this.infectedCountries.Count > 48 - this.difficulty && this.vcomAlert < 1f)
		{
			this.globalVampireActivityBonus += 0.4f;
		}
		this.globalBattleVictoryCount = 0f;
		// numAliveForts and globalBattleVictoryCount are recounted from zero on each pass over the
		// fort countries.
		if (World.instance.fortCountries.Count > 0)
		{
			this.numAliveForts = 0;
			for (int m = 0; m < World.instance.fortCountries.Count; m++)
			{
				Country fortCountry = World.instance.fortCountries[m];
				bool fortDestroyed = false;
				LocalDisease fortDisease = this.GetLocalDisease(fortCountry, false);
				// Destroyed in combat: larger damage bonus, DNA reward, cure research cut and more
				// escape planes than a fort lost to population collapse.
				if (fortCountry.fortState == EFortState.FORT_ALIVE && fortDisease.fortHealth <= 0f)
				{
					fortCountry.fortState = EFortState.FORT_DESTROYED;
					fortCountry.fortWasDestroyed = true;
					fortDisease.consumeFlag = 0;
					fortDisease.fortHealth = 0f;
					// Above difficulty 1 the bonus also grows with the number of forts already
					// destroyed. Above difficulty 2 it also adds totalZombie − 1.
					this.fortDamageBonus += (1.5f + (float)this.difficulty + (float)((this.difficulty <= 1) ? 0 : this.fortDestroyedNumber));
					if (this.difficulty > 2)
					{
						this.fortDamageBonus += (float)(this.totalZombie - 1L);
					}
					int destroyedCount = this.fortDestroyedNumber;
                    this.fortDestroyedNumber = destroyedCount + 1;
					fortDisease.localVampireActivity += 50f;
					// For example, difficulty 0 and a roll of 4 give 4 + 3 + 4 = 11 DNA before any
					// lab bonus.
					int dnaReward = ModelUtils.IntRand(3, 6) + 3 - this.difficulty;
					if (this.difficulty < 1)
					{
						dnaReward += 4;
					}
					if (this.vampLabFortDnaBonus > 0f)
					{
						int outbreakGeneBonusValue = this.GetOutbreakGeneBonusValue(this.vampLabFortDnaBonus, 21976);
						dnaReward += ModelUtils.IntRand(1, 2) + outbreakGeneBonusValue;
					}
					this.evoPoints += dnaReward;
					// Cure research is cut to 70%, 75%, 83% or 84% for difficulty 0, 1, 2 and 3 or
					// higher.
					if (this.difficulty < 1)
					{
						this.globalCureResearch *= 0.7f;
					}
					else if (this.difficulty < 2)
					{
						this.globalCureResearch *= 0.75f;
					}
					else if (this.difficulty < 3)
					{
						this.globalCureResearch *= 0.83f;
					}
					else
					{
						this.globalCureResearch *= 0.84f;
					}
					fortDestroyed = true;
					// fortDestroyedNumber has already been incremented, so each destroyed fort
					// shrinks the escape-plane range, down to a floor of 3..5.
					this.SpawnFortEscapePlanes(fortCountry, ModelUtils.IntRand(3, Mathf.Max(5, 9 - this.fortDestroyedNumber)));
				}
				else if (fortCountry.fortState == EFortState.FORT_ALIVE && (((this.shadowDay || this.shadowDayDone) && ((fortCountry.healthyPercent < 0.0001f && ModelUtils.IntRand(0, 20) < 1) || fortCountry.healthyPopulation <= 0L)) || (fortCountry.healthyPercent + fortDisease.infectedPercent < 0.0001f && ModelUtils.IntRand(0, 20) < 1) || fortCountry.healthyPopulation + fortDisease.infectedPopulation <= 0L))
				{
					fortCountry.fortState = EFortState.FORT_DESTROYED;
					fortCountry.fortWasDestroyed = true;
					fortDisease.fortHealth = 0f;
					fortDisease.consumeFlag = 0;
					this.fortDamageBonus += (1f + this.difficultyVariable * 0.5f);
					int destroyedCount = this.fortDestroyedNumber;
                    this.fortDestroyedNumber = destroyedCount + 1;
					this.globalCureResearch *= 0.88f;
					int dnaReward = ModelUtils.IntRand(2, 4) + 3 - this.difficulty;
					if (this.difficulty < 1)
					{
						dnaReward += 4;
					}
					if (this.vampLabFortDnaBonus > 0f)
					{
						int outbreakGeneBonusValue = this.GetOutbreakGeneBonusValue(this.vampLabFortDnaBonus, 48379);
						dnaReward += ModelUtils.IntRand(1, 2) + outbreakGeneBonusValue;
					}
					this.evoPoints += dnaReward;
					this.SpawnFortEscapePlanes(fortCountry, ModelUtils.IntRand(2, 3));
					fortDestroyed = true;
				}
				// In vampire mode, each remaining living fort gains maximum health while keeping
				// its health fraction. For example, 50/100 with difficultyVariable 5 and
				// totalZombie 2 becomes 59.5/119. When at most one fort is left alive, the boost
				// and the damage bonus are larger.
				if (fortDestroyed && this.isVampire)
				{
					List<Vampire> fortVampires = this.GetVampires(fortCountry);
					for (int n = 0; n < fortVampires.Count; n++)
					{
						Vampire vampire = fortVampires[n];
						if (vampire.vampireHealth / vampire.vampireHealthMax < 0.05f)
						{
							World.instance.AddAchievement(EAchievement.A_luckofthedevil);
						}
					}
					for (int c = 0; c < World.instance.countries.Count; c++)
					{
						Country otherCountry = World.instance.countries[c];
						if (otherCountry.fortState == EFortState.FORT_ALIVE)
						{
							LocalDisease otherDisease = this.GetLocalDisease(otherCountry, false);
							float healthFraction = otherDisease.fortHealth / otherDisease.fortHealthMax;
							otherDisease.fortHealthMax += 10f + this.difficultyVariable + (float)(this.totalZombie * 2L);
							otherDisease.fortHealth = otherDisease.fortHealthMax * healthFraction;
							if (this.numberOfFortsCreated - this.fortDestroyedNumber <= 1)
							{
								otherDisease.fortHealthMax += 10f + this.difficultyVariable * 2f + 3L * this.totalZombie;
								otherDisease.fortHealth = otherDisease.fortHealthMax * healthFraction;
								this.fortDamageBonus += 1f + this.difficultyVariable;
							}
						}
					}
				}
				if (fortCountry.fortState == EFortState.FORT_ALIVE)
				{
					this.globalBattleVictoryCount += fortCountry.battleVictoryCount;
					int aliveCount = this.numAliveForts;
                    this.numAliveForts = aliveCount + 1;
				}
			}
			// The average divides by every fort country, destroyed ones included, times the
			// difficulty modifier. For example, two forts with 3 and 1 victories at modifier 1
			// give 2, which triggers a fort plane.
			this.globalBattleVictoryCount /= (float)World.instance.fortCountries.Count * this.fortDifficultyModifier;
		}
		World.instance.UpdateDestroyedForts();
		// Targets are listed once per weight point: 2 base, plus 1 if hot, 2 if wealthy, 2 if over
		// 60% healthy and 2 if under 20% infected. A wealthy country at 70% healthy gets 6
		// entries.
		if (World.instance.fortCountries.Count > 0 && this.globalBattleVictoryCount >= 2f)
		{
			List<Country> planeTargets = new List<Country>();
			for (int i = 0; i < World.instance.countries.Count; i++)
			{
				Country country = World.instance.countries[i];
				LocalDisease localDisease = this.GetLocalDisease(country, false);
				if (country.fortState == EFortState.FORT_NOT_BUILT && country.healthyPercent > 0.5f && localDisease.zombiePopulation < 1L)
				{
					planeTargets.Add(country);
					planeTargets.Add(country);
					if (country.hot)
					{
						planeTargets.Add(country);
					}
					if (country.wealthy)
					{
						planeTargets.Add(country);
						planeTargets.Add(country);
					}
					if (country.healthyPercent > 0.6f)
					{
						planeTargets.Add(country);
						planeTargets.Add(country);
					}
					if (country.infectedPercent < 0.2f)
					{
						planeTargets.Add(country);
						planeTargets.Add(country);
					}
				}
			}
			if (planeTargets.Count > 0)
			{
				Country toC = planeTargets[ModelUtils.IntRand(0, planeTargets.Count - 1)];
				float bestVictoryCount = 0f;
				Country fromC = null;
				// The source is the surviving fort with the highest victory count. It must be
				// strictly above zero, so a run where every count is zero finds no source.
				for (int n = 0; n < World.instance.fortCountries.Count; n++)
				{
					Country sourceCountry = World.instance.fortCountries[n];
					if (!sourceCountry.fortWasDestroyed && sourceCountry.battleVictoryCount > bestVictoryCount)
					{
						bestVictoryCount = sourceCountry.battleVictoryCount;
						fromC = sourceCountry;
					}
				}
				if (fromC == null)
				{
					UnityEngine.Debug.Log("Would spawn a fort plane but no source fort countries available.");
				}
				else
				{
					bool infectedPlane = false;
					LocalDisease targetDisease = this.GetLocalDisease(toC, false);
					// A target with over 300 infected and fewer than 0.4 healthy per infected gets
					// a small chance of an infected plane. A target with no healthy people always
					// gets one.
					if ((float)targetDisease.infectedPopulation > 300f && (float)toC.healthyPopulation / (float)targetDisease.infectedPopulation < 0.4f)
					{
						infectedPlane = (ModelUtils.IntRand(0, 100) < 10);
					}
					else if (toC.healthyPopulation < 1L)
					{
						infectedPlane = true;
					}
					int infectedCount = ModelUtils.IntRand(10, 250);
					Vehicle vehicle = Vehicle.Create();
					vehicle.type = Vehicle.EVehicleType.Airplane;
					vehicle.subType = Vehicle.EVehicleSubType.Fort;
					if (infectedPlane)
					{
						vehicle.AddInfected(this, infectedCount);
					}
					vehicle.SetRoute(fromC, toC);
					vehicle.actingDisease = this;
					fromC.fortPlaneSpawned = true;
					World.instance.AddVehicle(vehicle);
					// Victory counts are cleared everywhere after a launch, so the average must
					// build up again before the next plane.
					for (int j = 0; j < World.instance.countries.Count; j++)
					{
						World.instance.countries[j].battleVictoryCount = 0f;
					}
				}
			}
		}
		if (World.instance.fortCountries.Count > 1)
		{
			int daysLeft = this.daysUntilMinifortPlaneSpawn;
			this.daysUntilMinifortPlaneSpawn = daysLeft - 1;
			// The mini plane fires only when the value before the decrement is exactly 0.
			if (daysLeft == 0)
			{
				List<Country> aliveForts = new List<Country>();
				for (int i = 0; i < World.instance.fortCountries.Count; i++)
				{
					Country fortCountry = World.instance.fortCountries[i];
					if (!fortCountry.fortWasDestroyed)
					{
						aliveForts.Add(fortCountry);
					}
				}
				if (aliveForts.Count < 2)
				{
					UnityEngine.Debug.Log("Would spawn a fort mini plane but no source or target fort countries available.");
					// With fewer than two surviving forts, the attempt is retried in 10 turns.
					this.daysUntilMinifortPlaneSpawn = 10;
				}
				else
				{
					// Removing the source first guarantees the mini plane flies between two
					// different forts.
					Country fromFort = aliveForts[ModelUtils.IntRand(0, aliveForts.Count - 1)];
					aliveForts.Remove(fromFort);
					Country toFort = aliveForts[ModelUtils.IntRand(0, aliveForts.Count - 1)];
					Vehicle vehicle = Vehicle.Create();
					vehicle.type = Vehicle.EVehicleType.Airplane;
					vehicle.subType = Vehicle.EVehicleSubType.MiniFort;
					vehicle.SetRoute(fromFort, toFort);
					vehicle.actingDisease = this;
					World.instance.AddVehicle(vehicle);
				}
			}
		}
		long turnTotal = this.diseaseData.infectedThisTurn;
		if (turnTotal < 0L)
		{
			turnTotal = 0L;
		}
		this.diseaseData.averageInfected = (this.diseaseData.averageInfected * (long)(this.diseaseData.turnNumber - 1) + turnTotal) / (long)this.diseaseData.turnNumber;
		turnTotal = this.diseaseData.deadThisTurn;
		if (turnTotal < 0L)
		{
			turnTotal = 0L;
		}
		this.diseaseData.averageDead = (this.diseaseData.averageDead * (long)(this.diseaseData.turnNumber - 1) + turnTotal) / (long)this.diseaseData.turnNumber;
		IPlayerInfo localPlayerInfo = CNetworkManager.network.LocalPlayerInfo;
		if (this == localPlayerInfo.disease)
		{
			if (this.infectedThisTurn >= 0L)
			{
				this.accumulatedInfections += this.infectedThisTurn;
			}
			else if (this.cureFlag)
			{
				this.accumulatedCures += -this.infectedThisTurn;
			}
			// Unlike the fake-news turn, zombies accumulate here without a disease-type check.
			if (this.zombiesThisTurn > 0L)
			{
				this.accumulatedZombies += this.zombiesThisTurn;
			}
		}
		if (this.nukeRussia)
		{
			CountryView russiaView = CInterfaceManager.instance.GetCountryView("russia");
			russiaView.NukeStrikeEffect(russiaView.transform.position, this == CNetworkManager.network.LocalPlayerInfo.disease);
			this.nukeRussia = false;
		}
		if (this.nukeChina)
		{
			CountryView chinaView = CInterfaceManager.instance.GetCountryView("china");
			chinaView.NukeStrikeEffect(chinaView.transform.position, this == CNetworkManager.network.LocalPlayerInfo.disease);
			this.nukeChina = false;
		}
		// Starts at 1, so with no living vampires the weakest health stays 1.
		this.weakestGlobalVampireHealth = 1f;
		for (int i = 0; i < this.vampires.Count; i++)
		{
			Vampire vampire = this.vampires[i];
			if (vampire.vampireHealth <= 0f)
			{
				this.KillVampire(vampire);
				this.vampires.Remove(vampire);
				// The index is stepped back after Remove so the element that shifts into this slot
				// is not skipped.
				i--;
			}
			else
			{
				float healthFraction = vampire.vampireHealth / vampire.vampireHealthMax;
				if (healthFraction < this.weakestGlobalVampireHealth)
				{
					this.weakestGlobalVampireHealth = healthFraction;
				}
			}
		}
	}
}
