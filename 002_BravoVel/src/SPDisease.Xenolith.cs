/*
 * Runs one game turn for a disease mode in which roaming Vampire units travel between countries
 * while a staged cure (Investigating, Research, Deployment, Complete) gradually turns countries
 * inert. GameUpdate_Xenolith first sends each vampire whose wait has expired toward a new country,
 * then advances the cure stage and evo boost, may spawn a DNA bubble, and grows mutation and the
 * global stats. It then resets the totals and rebuilds them by walking every country, and updates
 * each local disease. After that it adds cure research, grows deployment using
 * FindNextInertCountryTarget, releases evolution points from the pots and removes dead vampires.
 * Several early steps read values such as globalPriority, cureCompletePerc and infectedCountries
 * that are only recomputed later in the same turn, so they see the previous turn's figures.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using BravoVel;

public partial class SPDisease : Disease, ITutorial
{
    /// <summary>
    /// Called once per turn; the order of the sections matters because totals are zeroed midway and
    /// rebuilt from every country before the cure, deployment and pot steps use them.
    /// </summary>
    public void GameUpdate_Xenolith()
    {
        World w = World.instance;
        // Cleared at the start of every turn.
        diseaseData.mutatedThisTurn = false;

        // vampire
        foreach (Vampire v in vampires)
        {
            // Vampires with no currentCountry are skipped entirely, so their wait timer does not
            // advance.
            if (v.currentCountry != null)
            {
                v.waitTurnsTimer++;
                // Only a living vampire whose timer has passed its wait picks a new target; the
                // timer is reset and a new wait drawn below even if no target is found.
                if (v.vampireHealth > 0 && v.waitTurnsTimer > v.waitTurnsTime)
                {
                    Country targetCountry = null;

                    // An absolute threshold, not a share of vampireHealthMax; when set, the later
                    // searches leave out countries that are fully crystal or fully dead.
                    bool isLowHealth = v.vampireHealth < 50f;

                    // Weight of the healing trip is the missing share of health: 40 of 100 gives
                    // 0.6, which beats FloatRand(0, 1.2) about half the time. With
                    // medivac_transports the weight is 1 (about 83% of rolls), and the heal
                    // restores half the missing health instead of a tenth.
                    float healVarP = 1f - (v.vampireHealth / v.vampireHealthMax);
                    float healVarV = 0.1f;
                    if (IsTechEvolved("medivac_transports"))
                    {
                        healVarP = 1f;
                        healVarV = 0.5f;
                    }

                    // look to go back to infected country
                    if (v.vampireHealth < v.vampireHealthMax * 0.8f && ModelUtils.FloatRand(0f, 1.2f) < healVarP)
                    {
                        Country healCountry = null;
                        float priority = 0f;
                        foreach (Country nextCountry in w.countries)
                        {
                            // A heal site must not be fully crystal, must still have healthy
                            // people, and must have no vampire present or inbound and no meteor
                            // incoming.
                            if (nextCountry.crystalTerrain < 1f && nextCountry.healthyPercent > 0f && (nextCountry.numVampiresArrived + nextCountry.numVampiresInbound == 0) && nextCountry.incomingMeteorCount == 0)
                            {
                                // Example: crystal 0.2, healthy 0.5, publicOrder 1, importance 1
                                // gives 0.8 × 0.25 = 0.2, times a random 0.75–1.25. The highest
                                // score wins, and because priority starts at 0, a country scoring
                                // 0 is never picked.
                                float nextHeal = (1f - nextCountry.crystalTerrain) * Mathf.Pow(nextCountry.healthyPercent, 2) * nextCountry.publicOrder * nextCountry.importance * ModelUtils.FloatRand(0.75f, 1.25f);
                                if (IsContinentXenolithTeamMod(nextCountry.continentType))
                                    nextHeal *= 2f;

                                if (nextHeal > priority)
                                {
                                    priority = nextHeal;
                                    healCountry = nextCountry;
                                }
                            }
                        }
                        if (healCountry != null)
                        {
                            // The heal is applied as soon as a site is chosen: health 40 of 100
                            // with healVarV 0.1 becomes 40 + 0.1 × 60 = 46.
                            v.vampireHealth += healVarV * (v.vampireHealthMax - v.vampireHealth);
                            targetCountry = healCountry;
                        }
                    }
                    // look to start investigation
                    else if (xenolithResearchStage == EResearchStage.Investigating && v.currentCountry.diseaseNexus == null)
                    {
                        foreach (Country nextCountry in w.countries)
                        {
                            if (nextCountry.diseaseNexus != null && (nextCountry.numVampiresArrived + nextCountry.numVampiresInbound == 0) && nextCountry.incomingMeteorCount == 0)
                            {
                                targetCountry = nextCountry;
                                break;
                            }
                        }
                    }
                    // look for engineering bonus
                    if (targetCountry == null && xenolithResearchStage == EResearchStage.Deployment && IsTechEvolved("engineering_specialists"))
                    {
                        RandomPicker rp = new RandomPicker();
                        for (int i = 0; i < w.countries.Count; i++)
                        {
                            Country c = w.countries[i];
                            // Only ALIVE countries qualify, and low-health vampires skip fully
                            // crystal or fully dead ones.
                            if (c.inertState == Country.EInertState.ALIVE && (c.numVampiresArrived + c.numVampiresInbound == 0) && (!isLowHealth || (c.crystalTerrain < 1f && c.deadPercent < 1f)))
                            {
                                // Example: crystal 0.5 gives 1.5; a nexus makes it 7.5; same
                                // continent 22.5; team continent 45; removed twice divides by 3 to
                                // 15; a recent removal divides by 3 again to 5.
                                float prio = 1f + c.crystalTerrain;
                                LocalDisease ld = GetLocalDisease(c);
                                if (ld.isNexus || ld.isSuperCureCountry)
                                    prio *= 5f;
                                if (c.continentType == v.currentCountry.continentType)
                                    prio *= 3f;
                                if (IsContinentXenolithTeamMod(c.continentType))
                                    prio *= 2f;
                                if (c.inertRemovedCount > 0)
                                    prio /= 1 + c.inertRemovedCount;
                                if (c.inertRemovedTimer < 30f - difficultyVariable)
                                    prio /= 3f;
                                // A country with an incoming meteor is still added, but with
                                // weight 0.
                                if (c.incomingMeteorCount > 0)
                                    prio = 0;
                                rp.AddPossibility(i, prio);
                            }
                        }
                        if (rp.Count() > 0)
                        {
                            // Pick returns the index given to AddPossibility, which here is the
                            // index into w.countries.
                            targetCountry = w.countries[rp.Pick()];
                        }
                    }

                    // look to target inected countries / crystal
                    if (targetCountry == null)
                    {
                        // Default search: any country with infection or crystal terrain, weighted
                        // toward the largest combined share.
                        RandomPicker rp = new RandomPicker();
                        for (int i = 0; i < w.countries.Count; i++)
                        {
                            Country c = w.countries[i];
                            if (c.infectedPercent > 0f || c.crystalTerrain > 0f)
                            {
                                if ((c.numVampiresArrived + c.numVampiresInbound == 0) && (!isLowHealth || (c.crystalTerrain < 1f && c.deadPercent < 1f)))
                                {
                                    float prio = c.infectedPercent + c.crystalTerrain;
                                    if (IsContinentXenolithTeamMod(c.continentType))
                                        prio *= 2f;
                                    // Meteorites multiply the weight by their count. Without
                                    // meteorites, a country that is fully crystal and fully dead
                                    // is halved.
                                    if (c.numMeteorites > 0)
                                    {
                                        prio *= c.numMeteorites;
                                    }
                                    else if (c.crystalTerrain >= 1f && c.deadPercent >= 1f)
                                        prio *= 0.5f;
                                    // An incoming meteor cuts the weight to 1% rather than
                                    // excluding the country.
                                    if (c.incomingMeteorCount > 0)
                                        prio *= 0.01f;
                                    rp.AddPossibility(i, prio);
                                }
                            }
                        }
                        if (rp.Count() > 0)
                        {
                            targetCountry = w.countries[rp.Pick()];
                        }
                    }

                    // fallback to someone random
                    if (targetCountry == null)
                    {
                        // The last resort accepts any country with no vampire and no incoming
                        // meteor; the picker indexes into this filtered list, not w.countries.
                        List<Country> workingCountries = w.countries.FindAll(c => (c.numVampiresArrived + c.numVampiresInbound == 0) && (!isLowHealth || (c.crystalTerrain < 1f && c.deadPercent < 1f)) && (c.incomingMeteorCount == 0));
                        RandomPicker rp = new RandomPicker();

                        for (int i = 0; i < workingCountries.Count; i++)
                        {
                            Country c = workingCountries[i];
                            float prio = 1f;
                            if (c.continentType == v.currentCountry.continentType)
                                prio *= 3f;
                            if (IsContinentXenolithTeamMod(c.continentType))
                                prio *= 2f;

                            rp.AddPossibility(i, prio);
                        }

                        // With no candidate at all, the vampire stays where it is until its next
                        // wait expires.
                        if (workingCountries.Count > 0)
                        {
                            targetCountry = workingCountries[rp.Pick()];
                        }
                    }

                    v.waitTurnsTimer = 0;
                    // During deployment with engineering_specialists, vampires wait longer between
                    // moves (30–40 turns instead of 10–20).
                    if (xenolithResearchStage == EResearchStage.Deployment && IsTechEvolved("engineering_specialists"))
                    {
                        v.waitTurnsTime = ModelUtils.IntRand(30, 40);
                    }
                    else
                    {
                        v.waitTurnsTime = ModelUtils.IntRand(10, 20);
                    }
                    if (targetCountry != null)
                    {
                        // The move is drawn as a ZombieHorde vehicle of subtype CureInvestigate,
                        // routed from the vampire's current position to a random point inside the
                        // target's country view.
                        Vehicle vh = Vehicle.Create();
                        vh.type = Vehicle.EVehicleType.ZombieHorde;
                        vh.subType = Vehicle.EVehicleSubType.CureInvestigate;
                        vh.actingDisease = this;
                        Vector3 endP = CInterfaceManager.instance.GetCountryView(targetCountry.id).GetRandomPositionInsideCountry();
                        vh.SetRoute(v.currentCountry, targetCountry, v.currentPosition.Value, endP);
                        vh.AddVampire(v);

                        w.AddVehicle(vh);

                        // The vehicle is registered with the world before the vampire is marked as
                        // travelling.
                        v.TravelTo(targetCountry);
                        // Example: base 25, halved by atmospheric interference to 12.5, then
                        // tripled by supersonic_flights to 37.5.
                        float flightSpeed = 25f;
                        if (HasFlag(EGenericDiseaseFlag.GWF_Gene_Atmospheric_Interference))
                        {
                            flightSpeed *= 0.5f;
                        }
                        if (IsTechEvolved("supersonic_flights"))
                        {
                            flightSpeed *= 3f;
                        }
                        vh.overrideFlightSpeed = flightSpeed;
                    }

                }
            }
        }

        // cure stuff
        switch (xenolithResearchStage)
        {
            case EResearchStage.Investigating:
                if (diseaseNoticed)
                {
                    // deep quest
                    // Changed by 99% to create long deliberate start to the game
                    float inc = Mathf.Min(0.05f, Mathf.Pow(globalPriority + 1, 1.5f) * 0.005f * 0.01f) * ModelUtils.FloatRand(0.5f, 1f);
                    if (researchInefficiencyMultiplier > 0)
                    {
                        // Inefficiency takes 0.01 off but never more than half: 0.04 becomes
                        // max(0.03, 0.02) = 0.03, while 0.01 becomes max(0, 0.005) = 0.005.
                        inc = Mathf.Max(inc - 0.01f, inc * 0.5f);
                    }
                    xenolithInvestigating += inc;
                }

                // Investigation is clamped at 1, and the stage moves to Research. The research
                // tech is unlocked and evolved for free, and volatile_isolation is event-locked.
                if (xenolithInvestigating > 1f)
                {
                    xenolithInvestigating = 1f;
                    shadowDayDone = true;
                    xenolithResearchStage = EResearchStage.Research;
                    Technology tech = GetTechnology("research");
                    if (tech != null)
                    {
                        tech.eventLocked = false;
                        EvolveTech(tech, true);
                    }
                    EventLockTech("volatile_isolation", true);
                }
                break;

            case EResearchStage.Research:
                // cureCompletePerc here is last turn's value; it is recomputed further down.
                if (cureCompletePerc >= 1f)
                {
                    xenolithResearchStage = EResearchStage.Deployment;
                    Technology tech = GetTechnology("disruption");
                    if (tech != null)
                    {
                        tech.eventLocked = false;
                        EvolveTech(tech, true);
                    }
                    // Entering Deployment unlocks and evolves disruption and event-locks both
                    // atomic_reconfiguration techs.
                    EventLockTech("atomic_reconfiguration_1", true);
                    EventLockTech("atomic_reconfiguration_2", true);
                }
                break;

            case EResearchStage.Deployment:
                if (xenolithDeployment >= 1f)
                {
                    xenolithDeployment = 1f;
                    xenolithResearchStage = EResearchStage.Complete;
                }
                break;

            case EResearchStage.Complete:
                if (xenolithDeployment < 1f)
                    xenolithResearchStage = EResearchStage.Deployment;
                break;
        }

        //evo boost
        if (evoPointsPrevTurn == evo_points)
        {
            numTurnsWithoutEvoChange++;
        }
        evoPointsPrevTurn = evo_points;
        // Every third such turn adds one to evoBoost and restarts the count.
        if (numTurnsWithoutEvoChange >= 3)
        {
            numTurnsWithoutEvoChange = 0;
            evoBoost++;
        }

        // DNA bubbles
        if (infectedCountries.Count >= infectedCountryCount && infectedCountries.Count > 0 && w.DiseaseTurn > 8 && numTurnsWithoutEvoChange > 0 && !dnaBubbleShowing && ModelUtils.IntRand(1, 80) < 10 - numDNABubbles + evoBoost && (global_infectiousness_max + global_lethality_max > 0))
        {
            // The bubble appears over a random country taken from last turn's infected list.
            Country randomCountry = infectedCountries[ModelUtils.IntRand(0, infectedCountries.Count - 1)];
            numDNABubbles++;
            numDNABubblesWithoutTouch++;
            dnaBubbleShowing = true;
            w.AddBonusIcon(new BonusIcon(this, randomCountry, BonusIcon.EBonusIconType.DNA));
        }


        // Do mutation stuff
        mutationCounter += ModelUtils.IntRand(1, 5) * (mutation * 0.4f) * (globalHealthyPerc + globalInfectedPercent * 0.1f);
        mutationCounter = Mathf.Max(mutationCounter, 0);
        // Each stat moves a random fraction of the gap to its max, or the bottom value if that is
        // larger, and is then clamped to the max. Example: max 10, current 4, multiplier 0.5, roll
        // 0.4 gives 0.5 × 0.4 × 6 = 1.2, ending at 5.2.
        globalInfectiousness += Mathf.Max(globalInfectiousnessTopMultipler * ModelUtils.FloatRand(0f, 1f) * (globalInfectiousnessMax - globalInfectiousness), globalInfectiousnessBottomValue);
        globalSeverity += Mathf.Max(globalSeverityTopMultipler * ModelUtils.FloatRand(0f, 1f) * (globalSeverityMax - globalSeverity), globalSeverityBottomValue);
        globalLethality += Mathf.Max(globalLethalityTopMultipler * ModelUtils.FloatRand(0f, 1f) * (globalLethalityMax - globalLethality), globalLethalityBottomValue);
        globalInfectiousness = Mathf.Min(globalInfectiousness, globalInfectiousnessMax);
        globalSeverity = Mathf.Min(globalSeverity, globalSeverityMax);
        globalLethality = Mathf.Min(globalLethality, globalLethalityMax);

        // This map modifier forces severity and its max to zero every turn, overriding the growth
        // above.
        if (MapModsCommon.HasMapModifier("ontechsloaded_severity_zero"))
        {
            globalSeverity = 0;
            globalSeverityMax = 0;
        }

        // Initialize public vars
        totalDead = totalKilled = totalInfected = totalControlledInfected = totalUninfected = totalZombie = totalHealthy = 0;

        globalPriority = cureResearchAllocationAverage = publicOrderAverage = bonusPriority = vampireActivity = 0;
        totalFlaskBroken = totalFlaskResearched = totalFlaskEmpty = 0;

        infectedApesThisTurn = zombiesThisTurn = deadThisTurn = infectedThisTurn = 0;

        globalCureResearchThisTurn = 0;
        infectedCountries = new List<Country>();
        apeLabCountries = new List<Country>();
        numInertCountries = 0;
        numAlignedCountries = 0;
        crystalCountries = 0;
        fullyCrystalCountries = 0;
        crystalTerrainWeightedAvg = 0;
        totalMeteor = 0;
        totalAsteroidKill = 0;

        // Loop over countries,calculate local stats
        for (int i = 0; i < w.countries.Count; i++)
        {
            Country c = w.countries[i];
            LocalDisease ld = GetLocalDisease(c);

            totalDead += c.deadPopulation;
            totalKilled += ld.killedPopulation;
            totalControlledInfected += ld.controlledInfected;
            totalInfected += ld.controlledInfected + ld.uncontrolledInfected;
            totalZombie += ld.zombie;
            totalHealthy += c.healthyPopulation;
            // Uninfected is everyone not infected, zombie or dead: 1000 people with 200 infected,
            // 50 zombie and 100 dead gives 650.
            totalUninfected += c.originalPopulation - (ld.controlledInfected + ld.uncontrolledInfected + c.totalZombie + c.deadPopulation);

            // Each country adds its local priority, scaled down by the outbreak multiplier and up
            // by importance; the sum is averaged over countries later.
            globalPriority += ld.localPriority / outbreakLocalPriorityMultiplier * c.importance * 1.1f;
            globalCureResearchThisTurn += ld.localCureResearch;
            cureResearchAllocationAverage += ld.cureResearchAllocation;
            publicOrderAverage += c.publicOrder;

            totalFlaskBroken += ld.flaskBroken;
            totalFlaskEmpty += ld.flaskEmpty;
            totalFlaskResearched += ld.flaskResearched;

            // Any single country with a counter above 3 sets this flag; it is not cleared in this
            // method.
            if (ld.localPriorityCounter > 3f)
            {
                priorityCounter = 1;
            }
            // Crystal terrain alone is enough to count a country as infected for this list.
            if (ld.allInfected + c.crystalTerrain > 0f)
            {
                infectedCountries.Add(c);
            }
            if (c.inertState != Country.EInertState.ALIVE)
            {
                numInertCountries++;
            }

            totalMeteor += c.numMeteorites;
            totalAsteroidKill += c.asteroidKillCount;

            // Aligned countries are counted only among those with some crystal terrain.
            if (c.crystalTerrain > 0f)
            {
                crystalCountries++;
                if (c.crystalTerrain >= 1f)
                {
                    fullyCrystalCountries++;
                }
                if (ld.IsAligned())
                {
                    numAlignedCountries++;
                }
            }
            // Crystal share weighted by land area; dividing by total land area below gives the
            // area-weighted average.
            crystalTerrainWeightedAvg += c.crystalTerrain * c.landArea;
        }

        // The stash is added to the zombie total. zombieDecreaseTurnCount counts consecutive turns
        // in which that did not raise the total: a stash of 0 increments it, any positive stash
        // resets it.
        long zombieTotalBeforeStash = diseaseData.totalZombie;
        diseaseData.infectedCountryCount = infectedCountries.Count;
        diseaseData.uninfectedCountryCount = World.instance.countries.Count - diseaseData.infectedCountryCount;

        diseaseData.apeTotalLabs = apeLabCountries.Count + World.instance.trackedLabPlanes.Count;
        diseaseData.apeTotalColonies = apeColonyCountries.Count;

        diseaseData.totalZombie += diseaseData.apeHordeStash;
        if (zombieTotalBeforeStash >= diseaseData.totalZombie)
        {
            diseaseData.zombieDecreaseTurnCount++;
        }
        else
        {
            diseaseData.zombieDecreaseTurnCount = 0;
        }

        crystalTerrainWeightedAvg = crystalTerrainWeightedAvg / w.totalLandArea;

        // Decays by 10% each turn.
        percRecentPeopleShattered *= 0.9f;

        if (globalAwareness > 0)
        {
            int rand = ModelUtils.IntRand(0, 100);
            int threshold;
            threshold = (4 + globalInfectedPerc * 60 * difficulty >= 2f) ? 1 : 0;
            if (rand < threshold)
            {
                bonusPriority += 1;
            }
        }

        // Example: bonus 0, infectedCountryCount 10, crystal average 0.2 (adds 20), average
        // country priority 5 × multiplier 2 (adds 10) gives floor(40). The result is capped at
        // 200.
        globalPriority = Mathf.Floor(Mathf.Min(200, bonusPriority + infectedCountryCount + crystalTerrainWeightedAvg * 100 + (globalPriority / w.countries.Count) * outbreakGlobalPriorityMultiplier));
        cureResearchAllocationAverage /= w.countries.Count;
        publicOrderAverage /= w.countries.Count;

        // Uses this turn's cureRequirements before it is recomputed below, and globalCureResearch
        // before this turn's research is added.
        if (cureRequirements != 0)
            cureCompletePerc = (float)globalCureResearch / (float)cureRequirements;
        else
            cureCompletePerc = 0;

        // globalInfected percent
        if (w.totalPopulation != 0)
        {
            globalInfectedPerc = (float)totalInfected / w.totalPopulation;
            globalDeadPercent = (float)totalDead / w.totalPopulation;
            globalHealthyPerc = (float)totalHealthy / w.totalPopulation;
        }
        else
        {
            globalHealthyPercent = globalDeadPercent = globalInfectedPerc = 0;
        }
        // Local diseases update only after the global totals are rebuilt, so they read this turn's
        // global values.
        for (int i = 0; i < w.countries.Count; i++)
        {
            Country c = w.countries[i];
            GetLocalDisease(c).GameUpdate();
            World.instance.CheckGovernmentActions(c);
        }

        // Research counts only from the Research stage on; a negative turn total is clamped to 0.
        // Research also grows researchInefficiency, which raises the requirement on the next line.
        if (xenolithResearchStage >= EResearchStage.Research)
        {
            globalCureResearchThisTurn = Mathf.Max(0, globalCureResearchThisTurn);
            globalCureResearch += globalCureResearchThisTurn;
            researchInefficiency += globalCureResearchThisTurn * researchInefficiencyMultiplier;
        }

        cureRequirements = (cureRequirementBase * cureBaseMultiplier) + researchInefficiency;
        // Floored at 1 so the cure percentage division next turn has a nonzero divisor.
        if (cureRequirements < 1) cureRequirements = 1;

        // xenolith deploy
        if (xenolithResearchStage >= EResearchStage.Deployment)
        {
            // Deployment growth is driven by this turn's research, compounded by the share of
            // countries already inert, plus the square of the stale-evo count.
            float inertPerc = (float)numInertCountries / (float)w.countries.Count;
            float researchThisTurn = Mathf.Max(0, globalCureResearchThisTurn);
            float variaceNerf = difficultyVariable * 0.01f;

            // Example: research 50, difficultyVariable 5 (factor 0.2), inertPerc 0.2 (1.2^5 ≈
            // 2.49) gives ≈ 24.9. Two stale turns add 4, making ≈ 28.9, and a cureRequirementBase
            // of 1000 leaves ≈ 0.029.
            float add = researchThisTurn * (0.15f + variaceNerf) * Mathf.Pow(1f + inertPerc, 5);
            add += Mathf.Pow(numTurnsWithoutEvoChange, 2);
            add /= cureRequirementBase;

            // add research
            float mod = 1f + Mathf.Pow(numTurnsWithoutEvoChange / 10f, 1.5f) * 0.10f;
            if (evo_points < 10)
            {
                mod = 1f + ((mod - 1f) * 2);
            }
            add *= mod;

            // let disease destory 3% on its own
            if (xenolithDeployment >= 0.97f)
            {
                add = Mathf.Min(add, ModelUtils.FloatRand(0.01f, 0.02f));
            }
            else
            {
                add = Mathf.Min(add, ModelUtils.FloatRand(0.04f, 0.06f));
                if (xenolithDeployment + add > 0.97f)
                {
                    add = 0.97f + ModelUtils.FloatRand(0f, 0.01f) - xenolithDeployment;
                }
            }

            xenolithDeployment += add;
            // Deployment never reads lower than the share of countries already inert.
            if (xenolithDeployment < inertPerc)
                xenolithDeployment = inertPerc;

            // Truncated: 0.55 × 30 countries = 16.5, so 16 countries should be inert.
            int numShouldBeInert = (int)(xenolithDeployment * w.countries.Count);

            // Converts one country at a time, counting it by hand since the inert total is only
            // recomputed next turn; stops early if no candidate is left.
            while (numInertCountries < numShouldBeInert)
            {
                Country randomCountry = FindNextInertCountryTarget();

                if (randomCountry == null)
                    break;

                // im a tree
                randomCountry.inertState = Country.EInertState.IS_INERT;
                numInertCountries++;
            }
        }

        /** Update infection progress **/
        if (infectedPointsPotAll < 200 - dnaPointsGained)
        {
            // Example: globalInfectedPerc 0.5 with severity 20 gives 0.05. With 1,000,000 newly
            // infected it adds 0.02 × 1.2 = 0.024, for 0.074 in total.
            float inc = (infectedThisTurn * (0.00000002f)) * (1 + globalSeverity / 100) + (globalInfectedPerc * globalSeverity / 200);
            infectedPointsPot += inc;
            infectedPointsPot = Mathf.Max(infectedPointsPot, 0f);
            infectedPointsPotAll += inc;
        }

        // add to pots
        if (globalLethality + globalInfectiousness > 0)
        {
            // add from crystal (makes up for incorrect evo buildup rates)
            float potIncrease = 1f;
            // On the easiest difficulty, crystal not yet undone by deployment adds income: crystal
            // 0.4 with deployment 0.25 gives 1.3, then / 4 = 0.325.
            if (difficulty == 0)
            {
                potIncrease += (crystalTerrainWeightedAvg * (1f - xenolithDeployment));
            }
            potIncrease /= 4f;
            // On difficulty 2 and above, asteroid kills per country cut income quadratically (0.5
            // gives × 0.25). Holding more evo points than the threshold cuts it to a tenth.
            if (difficulty >= 2)
            {
                float asteroidKillsPerCountry = 0;
                asteroidKillsPerCountry = totalAsteroidKill * 1f / World.instance.countries.Count;
                potIncrease *= Mathf.Pow(1f - asteroidKillsPerCountry, 2);

                if (evo_points > (20 + (globalLethality * 3) + globalInfectiousness + crystalTerrainWeightedAvg * 100f))
                {
                    potIncrease *= 0.1f;
                }
            }
            infectedPointsPot += potIncrease;
            infectedPointsPotAll += potIncrease;

            // remove from pots
            float randRelease = Mathf.Min(w.DiseaseTurn / 100f, infectedPointsPot);

            randRelease = Mathf.Max(1, randRelease);
            randRelease = ModelUtils.IntRand(-3, (int)randRelease);
            randRelease = Mathf.Max(randRelease, 0);

            // The release never exceeds the pot. When the pot is emptied, its fractional part is
            // dropped by the int cast below.
            if (infectedPointsPot > randRelease)
            {
                infectedPointsPot -= randRelease;
            }
            else
            {
                randRelease = infectedPointsPot;
                infectedPointsPot = 0;
            }

            evoPoints += (int)randRelease;
        }
        else if (turnNumber > 54 - difficultyVariable && ModelUtils.FloatRand(0f, 6f) < 1f + xenolithInvestigating + cureCompletePerc + xenolithDeployment)
        {
            if (evo_points > 0)
            {
                evo_points -= 1;
            }
            else
            if (infectedPointsPot > 0 && ModelUtils.IntRand(0, 1) < 1)
            {
                infectedPointsPot -= 1;
            }
            else
            if (xenolithResearchStage == EResearchStage.Investigating)
            {
                xenolithInvestigating += (0.01f * ModelUtils.IntRand(1, 2) * (1f + xenolithInvestigating));
            }
            else
            if (xenolithResearchStage == EResearchStage.Research)
            {
                // Adds 1–2% of the requirement, increased by the cure share already done.
                globalCureResearch += ((float)cureRequirements * 0.01f * ModelUtils.IntRand(1, 2) * (1f +cureCompletePerc));
            }
            else
            if (xenolithResearchStage == EResearchStage.Deployment)
            {
                xenolithDeployment += (0.01f * ModelUtils.FloatRand(1f, 2f) * (1f + xenolithDeployment));
            }
        }
        // Setting the cureFlag
        if (!cureFlag)
        {
            if (globalCureResearch >= cureRequirements || cureFlagOverride)
            {
                cureFlag = true;
            }
        }
        if (cureFlag && cureRequirements > globalCureResearch && !cureFlagOverride)
        {
            cureFlag = false;
        }


        // handle inert countries
        if (numToMakeInert > 0)
        {
            ProcessInertCountryQueue();
        }

        // Example: average crystal 0.8 gives a tint of 0.3. The tint is 0 at or below 0.5, rises
        // toward 0.5 as the average nears 1, and is 1 at full coverage.
        float interwebsTint = 0;
        if (crystalTerrainWeightedAvg >= 1)
        {
            interwebsTint = 1;
        }
        else if (crystalTerrainWeightedAvg > 0.5f)
        {
            interwebsTint = crystalTerrainWeightedAvg - 0.5f;
        }
        CInterfaceManager.instance.SetSeaFlowTint(interwebsTint);

        // Handle Vampire Stuff
        weakestGlobalVampireHealth = 1;
        for (int i = 0; i < vampires.Count; i++)
        {
            Vampire v = vampires[i];
            if (v.vampireHealth <= 0)
            {
                KillVampire(v);
                vampires.Remove(v);
                i--;
            }
            else
            {
                float health = v.vampireHealth / v.vampireHealthMax;
                if (health < weakestGlobalVampireHealth)
                {
                    weakestGlobalVampireHealth = health;
                }
            }
        }
    }

    /// <summary>
    /// Candidates are ALIVE countries whose inertRemovedTimer exceeds 20 minus difficultyVariable,
    /// picked by weight. The neighbour list and then the full candidate list are used only when no
    /// candidate had a positive weight, and null is returned when there are no candidates.
    /// </summary>
    private Country FindNextInertCountryTarget()
    {
        RandomPicker randomPick = new RandomPicker();
        List<Country> workingCountries = new List<Country>();
        List<Country> otherCountries = new List<Country>();
        List<Country> countries = World.instance.countries;

        // look for countries near inert countries
        for (int j = 0; j < countries.Count; j++)
        {
            Country randomCountry = countries[j];

            if (randomCountry.inertState == Country.EInertState.ALIVE && randomCountry.inertRemovedTimer > 20f - difficultyVariable)
            {
                otherCountries.Add(randomCountry);

                int neighbourDeadCount = 0;
                int neighbourCrystalCount = 0;
                foreach (Country neighbour in randomCountry.neighbours)
                {
                    if (neighbour.inertState != Country.EInertState.ALIVE)
                    {
                        neighbourDeadCount++;
                    }
                    if (neighbour.crystalTerrain > 0.1f)
                    {
                        neighbourCrystalCount++;
                    }
                }
                if (neighbourDeadCount > 0)
                {
                    workingCountries.Add(randomCountry);
                }

                LocalDisease ld = randomCountry.GetLocalDisease(this);
                // Example: importance 2 and healthy 0.5 give 20. Aligned makes it 2, and one
                // earlier removal halves it to 1. One inert neighbour may multiply it by 101, and
                // two crystal neighbours by 5.
                float prio = 1f;
                prio *= randomCountry.importance;
                if (randomCountry.healthyPercent > 0.1f)
                {
                    prio *= 10f;
                }
                else if (randomCountry.healthyPercent + ld.infectedPercent > 0.1f)
                {
                    prio *= 5f;
                }
                if (ld.IsAligned())
                {
                    prio *= 0.1f;
                }
                if (randomCountry.inertRemovedCount > 0)
                {
                    prio /= 1f + Mathf.Pow(randomCountry.inertRemovedCount, 2);
                }

                // Each neighbour multiplier is applied only on a coin flip, so the strong pull
                // toward inert neighbours is random from turn to turn.
                if (ModelUtils.FloatRand(0f, 1f) > 0.5)
                {
                    prio *= 1 + (neighbourDeadCount * 100);
                }
                if (ModelUtils.FloatRand(0f, 1f) > 0.5)
                {
                    prio *= 1 + (neighbourCrystalCount * 2);
                }
                // Fully crystal countries are made ten times less likely.
                if (randomCountry.crystalTerrain >= 1)
                {
                    prio *= 0.1f;
                }

                // Zero weights, such as from importance 0, are not added to the picker.
                if (prio > 0)
                {
                    randomPick.AddPossibility(j, prio);
                }
            }
        }

        if (randomPick.Count() > 0)
        {
            return countries[randomPick.Pick()];
        }
        else if (workingCountries.Count > 0)
        {
            return workingCountries[ModelUtils.IntRand(0, workingCountries.Count - 1)];
        }
        else if (otherCountries.Count > 0)
        {
            return otherCountries[ModelUtils.IntRand(0, otherCountries.Count - 1)];
        }
        return null;
    }

    /// <summary>
    /// Makes one random country inert per call and always uses up one queued entry, even if nothing
    /// qualifies. It prefers countries that are still fairly healthy, have some land and at least
    /// two land routes, and are under half crystal; otherwise any country not already IS_INERT is
    /// used.
    /// </summary>
    private void ProcessInertCountryQueue()
    {
        // Nothing happens when the queue is empty.
        if (numToMakeInert <= 0) return;

        List<Country> workingCountries = new List<Country>();
        foreach (Country c in World.instance.countries)
        {
            if (c.inertState != Country.EInertState.IS_INERT && c.healthyPercent > 0.1f && c.landArea >= 0.01f && c.landRoutes.Count >= 2 && c.crystalTerrain < 0.5f)
            {
                workingCountries.Add(c);
            }
        }
        if (workingCountries.Count > 0)
        {
            workingCountries[ModelUtils.IntRand(0, workingCountries.Count - 1)].inertState = Country.EInertState.IS_INERT;
        }
        else
        {
            List<Country> otherCountries = new List<Country>();
            foreach (Country c in World.instance.countries)
            {
                if (c.inertState != Country.EInertState.IS_INERT)
                {
                    otherCountries.Add(c);
                }
            }
            if (otherCountries.Count > 0)
                otherCountries[ModelUtils.IntRand(0, otherCountries.Count - 1)].inertState = Country.EInertState.IS_INERT;
        }
        numToMakeInert--;
    }
}
