/*
 * Creates, damages, heals and removes vampires for this disease and sets up the nexus, narrative
 * path and fort escape flights. Every creation path builds a vampire with Vampire.Create, links it
 * to this disease and adds it to the shared vampires list. Most creation paths also convert one
 * person from the healthy or infected population to ZOMBIE, and raise maximum health by 10% when
 * vampHealthIncrease is positive. Killing a vampire detaches it from its country and queues it in
 * World.instance.destroyedVampires.
 */
using System.Collections.Generic;
using UnityEngine;

public partial class SPDisease : Disease, BravoVel.ITutorial
{
	/// <summary>
	/// For xenolith types, a kill sets back whichever research stage is active by 20%; for example,
	/// globalCureResearch of 50 becomes 40.
	/// </summary>
	private void KillVampire(Vampire v)
	{
		if (isXenolithType)
		{
			if (xenolithResearchStage == EResearchStage.Investigation)
			{
				xenolithInvestigating *= 0.8f;
			}
			else if (xenolithResearchStage == EResearchStage.Research)
			{
				globalCureResearch *= 0.8f;
			}
			else if (xenolithResearchStage == EResearchStage.Deployment && v.currentCountry != null)
			{
				// This stage only applies when the vampire has a country.
				v.currentCountry.medicalBudget *= 0.8f;
			}
		}
		// A vampire with no country is neither counted nor queued as destroyed.
		if (v.currentCountry != null)
		{
			LocalDisease localDisease = v.currentCountry.GetLocalDisease(this);
			localDisease.vampireObituaryCount++;
			localDisease.numberDeadVampires++;
			v.RemoveFromCountry();
			World.instance.destroyedVampires.Add(v);
		}
	}

	/// <summary>
	/// Each plane flies from source to a random fort that is still alive and is not the source; if
	/// no such fort exists, no planes are made.
	/// </summary>
	private void SpawnFortEscapePlanes(Country source, int numPlanes)
	{
		List<Country> previousTargets = new List<Country>();
		List<Country> aliveForts = new List<Country>();
		for (int i = 0; i < World.instance.fortCountries.Count; i++)
		{
			Country fortCountry = World.instance.fortCountries[i];
			if (fortCountry.fortState == EFortState.FORT_ALIVE && fortCountry != source)
			{
				aliveForts.Add(fortCountry);
			}
		}
		if (aliveForts.Count > 0)
		{
			float delay = 0f;
			for (int j = 0; j < numPlanes; j++)
			{
				Country target = aliveForts[ModelUtils.IntRand(0, aliveForts.Count - 1)];
				Vehicle vehicle = Vehicle.Create();
				vehicle.type = Vehicle.EVehicleType.Airplane;
				vehicle.subType = Vehicle.EVehicleSubType.FortEscapees;
				vehicle.SetRoute(source, target);
				vehicle.actingDisease = this;
				World.instance.AddVehicle(vehicle);
				// Each plane departs 0.5 after the previous one, plus 1 more when it repeats the
				// previous target; targets A, A, B give delays 0, 1.5 and 2.0.
				if (previousTargets.Count > 0 && target == previousTargets[previousTargets.Count - 1])
				{
					delay += 1f;
				}
				vehicle.delay = delay;
				previousTargets.Add(target);
				delay += 0.5f;
			}
		}
	}

	[GameEventFunction]
	public override void CreateInitialVampire(Country c)
	{
		// The vampire is placed at the country's initial spawn position with 100 health.
		Vampire vampire = Vampire.Create();
		vampire.actingDisease = this;
		vampire.AddToCountry(c, c.initialSpawnPosition, true);
		vampire.vampireHealth = 100f;
		// The maximum is copied before the boost, so with vampHealthIncrease the vampire starts at
		// 100 out of 110.
		vampire.vampireHealthMax = vampire.vampireHealth;
		if (vampHealthIncrease > 0f)
		{
			vampire.vampireHealthMax *= 1.1f;
		}
		vampires.Add(vampire);
		// The twin is created even when secondNexus has no healthy or infected person left to
		// convert.
		if (HasCheat(ECheatType.DOUBLE_STRAIN) && secondNexus != null)
		{
			if (secondNexus.healthyPopulation >= 1)
			{
				secondNexus.TransferPopulation(1.0, Country.EPopulationType.HEALTHY, this,
					Country.EPopulationType.ZOMBIE);
			}
			else if (GetLocalDisease(secondNexus).infectedPopulation >= 1)
			{
				secondNexus.TransferPopulation(1.0, Country.EPopulationType.INFECTED, this,
					Country.EPopulationType.ZOMBIE);
			}
			Vampire twinVampire = Vampire.Create();
			twinVampire.actingDisease = this;
			twinVampire.AddToCountry(secondNexus, secondNexus.initialSpawnPosition, true);
			twinVampire.vampireHealth = vampire.vampireHealth;
			twinVampire.vampireHealthMax = vampire.vampireHealthMax;
			vampires.Add(twinVampire);
		}
		CSoundManager.instance.PlaySFX("vampire_created");
	}

	[GameEventFunction]
	public override void SetVampireNexus(Country c)
	{
		// Clearing the old nexus's back-reference leaves only the new country pointing at this
		// disease.
		if (nexus != null)
		{
			nexus.diseaseNexus = null;
		}
		nexus = c;
		c.diseaseNexus = this;
		// Hot is checked first, so a country flagged both hot and cold only raises hot; a neutral
		// country gets 0.03 on both.
		if (c.hot)
		{
			hot += 0.08f;
		}
		else if (c.cold)
		{
			cold += 0.08f;
		}
		else
		{
			hot += 0.03f;
			cold += 0.03f;
		}
	}

	[GameEventFunction]
	public override void CreatePurityVampire(Country c)
	{
		Debug.LogWarning("CREATING VAMPIRE!");
		purityEnabledFlag = 0;
		bonusPriority += 3f;
		// With a trigger of 1000 and a pot of 900, the pot drops to 100 after the shadow day, or
		// to -100 before it, which is then clamped to 0.
		vampireConversionPot -= (long)((float)vampireConversionPotTrigger * (shadowDayDone ? 0.8f : 1f));
		if (vampireConversionPot < 0L)
		{
			vampireConversionPot = 0L;
		}
		// The next trigger grows by 1.2 times a random factor between 0.8 and 1.1; from 1000 it
		// lands between 960 and 1320.
		vampireConversionPotTrigger = (long)((float)vampireConversionPotTrigger * 1.2f * ModelUtils.FloatRand(0.8f, 1.1f));
		DeEvolveTech(GetTechnology("purity_of_the_chosen"));
		Vampire vampire = Vampire.Create();
		vampire.actingDisease = this;
		// Unlike the initial vampire, this one gets its country directly with no position rather
		// than through AddToCountry.
		vampire.currentCountry = c;
		vampire.currentPosition = null;
		// Starts at 60 health below difficulty 2, otherwise 40, against a maximum of 100 or 110.
		vampire.vampireHealth = ((difficulty < 2) ? 60 : 40);
		vampire.vampireHealthMax = 100f;
		if (vampHealthIncrease > 0f)
		{
			vampire.vampireHealthMax *= 1.1f;
		}
		vampires.Add(vampire);
		c.GetLocalDisease(this).vampireBirthCount++;
		c.TransferPopulation(1.0, Country.EPopulationType.INFECTED, this, Country.EPopulationType.ZOMBIE);
		CSoundManager.instance.PlaySFX("vampire_created");
	}

	[GameEventFunction]
	public override void ChooseVampireNarrativePath()
	{
		List<string> storyCountryIds = new List<string> { "turkey", "central_european_states", "united_kingdom" };
		List<Country> eligibleCountries = new List<Country>();
		for (int i = 0; i < storyCountryIds.Count; i++)
		{
			Country country = World.instance.GetCountry(storyCountryIds[i]);
			if (country.deadPopulation < 1L)
			{
				eligibleCountries.Add(country);
			}
		}
		if (eligibleCountries.Count > 0)
		{
			Country chosenCountry = eligibleCountries[UnityEngine.Random.Range(0, eligibleCountries.Count)];
			// The story number is the 1-based index in storyCountryIds: turkey 1,
			// central_european_states 2, united_kingdom 3. Only countries with no dead are
			// eligible, and if none is, vampireNarrativeStory is left unchanged.
			vampireNarrativeStory = 1 + storyCountryIds.IndexOf(chosenCountry.id);
			chosenCountry.govLocalSeverity -= 3f;
		}
	}

	[GameEventFunction]
	public override void CreateDraculaVampire(Country c)
	{
		// A Dracula vampire starts almost dead, at 10 of 100 health.
		LocalDisease localDisease = GetLocalDisease(c);
		Vampire vampire = Vampire.Create();
		vampire.actingDisease = this;
		vampire.currentCountry = c;
		vampire.currentPosition = null;
		vampire.vampireHealth = 10f;
		vampire.vampireHealthMax = 100f;
		if (vampHealthIncrease > 0f)
		{
			vampire.vampireHealthMax *= 1.1f;
		}
		vampires.Add(vampire);
		// An infected person is converted if any exist; otherwise a healthy one is.
		if (localDisease.infectedPopulation > 0L)
		{
			c.TransferPopulation(1.0, Country.EPopulationType.INFECTED, this, Country.EPopulationType.ZOMBIE);
		}
		else
		{
			c.TransferPopulation(1.0, Country.EPopulationType.HEALTHY, this, Country.EPopulationType.ZOMBIE);
		}
		CSoundManager.instance.PlaySFX("vampire_created");
	}

	[GameEventFunction]
	public override void TemplarNuke(Country c)
	{
		LocalDisease localDisease = GetLocalDisease(c);
		// Healthy and infected populations above 1000 each lose a random 0.1% to 5% to dead; for
		// 200000 healthy at 0.02 that is 4000.
		if (c.healthyPopulation > 1000L)
		{
			float healthyLossFraction = ModelUtils.FloatRand(0.001f, 0.05f);
			c.TransferPopulation(c.healthyPopulation * healthyLossFraction,
				Country.EPopulationType.HEALTHY,
				this, Country.EPopulationType.DEAD);
		}
		if (localDisease.infectedPopulation > 1000L)
		{
			float infectedLossFraction = ModelUtils.FloatRand(0.001f, 0.05f);
			c.TransferPopulation(localDisease.infectedPopulation * infectedLossFraction,
				Country.EPopulationType.INFECTED,
				this, Country.EPopulationType.DEAD);
		}
		if (localDisease.zombie > 0L)
		{
			List<Vampire> vampires = GetVampires(c);
			for (int i = 0; i < vampires.Count; i++)
			{
				// Each vampire in the country keeps a random 20% to 70% of its current health.
				vampires[i].vampireHealth = ModelUtils.FloatRand(0.2f, 0.7f) * vampires[i].vampireHealth;
			}
		}
	}

	[GameEventFunction]
	public override void CustomCreateVampire(Country c)
	{
		// Ignored unless this disease is of the vampire type.
		if (diseaseType != EDiseaseType.VAMPIRE)
		{
			return;
		}
		Debug.LogWarning("CREATING CUSTOM VAMPIRE in " + c);
		LocalDisease localDisease = GetLocalDisease(c);
		// Infected are converted before healthy; with neither, an error is logged and no vampire
		// or birth count is added.
		if (localDisease.infectedPopulation > 0L)
		{
			c.TransferPopulation(1.0, Country.EPopulationType.INFECTED, this, Country.EPopulationType.ZOMBIE);
		}
		else if (localDisease.healthyPopulation > 0L)
		{
			c.TransferPopulation(1.0, Country.EPopulationType.HEALTHY, this, Country.EPopulationType.ZOMBIE);
		}
		else
		{
			Debug.LogError("No population to turn into vampires!");
			return;
		}
		Vampire vampire = Vampire.Create();
		vampire.actingDisease = this;
		vampire.currentCountry = c;
		vampire.currentPosition = null;
		vampire.vampireHealth = ((difficulty < 2) ? 60 : 40);
		vampire.vampireHealthMax = 100f;
		if (vampHealthIncrease > 0f)
		{
			vampire.vampireHealthMax *= 1.1f;
		}
		vampires.Add(vampire);
		localDisease.vampireBirthCount++;
		CSoundManager.instance.PlaySFX("vampire_created");
	}

	[GameEventFunction]
	public override void CustomHealVampires(Country c, float f)
	{
		if (diseaseType != EDiseaseType.VAMPIRE)
		{
			return;
		}
		Debug.Log("HEAL VAMPIRE IN " + c + " BY " + f);
		List<Vampire> vampires = GetVampires(c);
		foreach (Vampire current in vampires)
		{
			// Health is clamped between 0 and the maximum, so a negative f damages without going
			// below 0; 90 of 100 healed by 25 becomes 100.
			current.vampireHealth = Mathf.Clamp(current.vampireHealth + f, 0f, current.vampireHealthMax);
		}
	}

	[GameEventFunction]
	public override void CustomHealVampires(float f)
	{
		if (diseaseType != EDiseaseType.VAMPIRE)
		{
			return;
		}
		Debug.Log("HEAL ALL VAMPIRES BY " + f);
		// Acts on the whole vampires list, whatever country each vampire is in.
		foreach (Vampire current in vampires)
		{
			current.vampireHealth = Mathf.Clamp(current.vampireHealth + f, 0f, current.vampireHealthMax);
		}
	}

	public override bool CanMutate(string tech)
	{
		// For the vampire disease type, these two technologies can never be mutated; every other
		// technology can.
		if (diseaseType == EDiseaseType.VAMPIRE && (tech == "purity_of_the_chosen" || tech == "shadow_slaves"))
		{
			return false;
		}
		return true;
	}
}
