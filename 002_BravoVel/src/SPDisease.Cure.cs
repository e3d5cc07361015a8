/*
 * Runs the cure-mode turn update for this disease and a set of game-event handlers.
 * GameUpdate_Cure copies evolved technologies into diseaseData and sends intel vehicles to
 * countries that lack intel. It then interleaves SPDiseaseExternal stages with loops over every
 * country that rebuild totals and closure ratios. After that it advances vaccine knowledge and the
 * vaccine stage, resets research targets when a stage changes, spawns dead bubbles and turns
 * influence into evo points. The methods marked GameEventFunction create the investigation team,
 * apply gene and cheat modifiers, post an authority-loss popup, set a fungal infection source and
 * raise compliance in every country.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SimpleJSON;
using UnityEngine;

using BravoVel;
using ProtoBuf;

public partial class SPDisease : Disease, BravoVel.ITutorial
{
    public void GameUpdate_Cure()
    {
        // Last call's GUI totals are kept before the loop at the end of this method zeroes and
        // rebuilds them, so the previous and current values can be compared.
        this.lastTotalInfectedIntelGUI = this.totalInfectedIntelGUI;
        this.lastTotalDeadIntelGUI = this.totalDeadIntelGUI;
        this.diseaseData.mutatedThisTurn = false;
        World instance = World.instance;
        this.diseaseData.apeTotalPopulation = instance.apeTotalPopulation;
        this.diseaseData.totalPopulation = instance.totalPopulation;
        // Each Researched field holds 1 if the named technology is evolved and 0 if not;
        // diseaseData is filled before any SPDiseaseExternal stage receives it below.
        this.diseaseData.vaccineDevResearched = ((!base.IsTechEvolved("Development")) ? 0 : 1);
        bool prepManufacturingEvolved = base.IsTechEvolved("Prepare_Manufacturing");
        this.diseaseData.vaccinePrepManResearched = ((!prepManufacturingEvolved) ? 0 : 1);
        this.diseaseData.declareKnowledgeResearched = ((!base.IsTechEvolved("Declare_Knowledge")) ? 0 : 1);
        this.diseaseData.skipDevResearched = ((!base.IsTechEvolved("Skip_Development")) ? 0 : 1);
        this.diseaseData.NorthAmericaAlertResearched = ((!base.IsTechEvolved("North_America_Alert")) ? 0 : 1);
        this.diseaseData.SouthAmericaAlertResearched = ((!base.IsTechEvolved("South_America_Alert")) ? 0 : 1);
        this.diseaseData.EuropeAlertResearched = ((!base.IsTechEvolved("Europe_Alert")) ? 0 : 1);
        this.diseaseData.AfricaAlertResearched = ((!base.IsTechEvolved("Africa_Alert")) ? 0 : 1);
        this.diseaseData.AsiaAlertResearched = ((!base.IsTechEvolved("Asia-Pacific_Alert")) ? 0 : 1);
        this.diseaseData.teamCt1Researched = ((!base.IsTechEvolved("Disease_Containment_Experts")) ? 0 : 1);
        this.diseaseData.teamAidResearched = ((!base.IsTechEvolved("Emergency_Aid_Experts")) ? 0 : 1);
        this.diseaseData.teamFieldResearchersResearched = ((!base.IsTechEvolved("Field_Reseach_Experts")) ? 0 : 1);
        this.diseaseData.aaLockdownsResearched = ((!base.IsTechEvolved("Lockdowns")) ? 0 : 1);
        this.diseaseData.aaMedicalAidResearched = ((!base.IsTechEvolved("Debt_Relief")) ? 0 : 1);
        this.diseaseData.borderMonitoringResearched = ((!base.IsTechEvolved("Border_Monitoring")) ? 0 : 1);
        this.diseaseData.damageLimitationResearched = ((!base.IsTechEvolved("Damage_Limitation")) ? 0 : 1);
        // Intel spreads only outside pre-simulation, only while some country still lacks intel,
        // and only once Build_Monitoring_Stations is evolved.
        if (this.preSimulate == 0 && this.numCountriesIntel < instance.countries.Count && base.IsTechEvolved("Build_Monitoring_Stations"))
        {
            // Countdown between intel waves. On firing it resets to IntRand(8, 10) minus
            // intelTimeReduction and minus one per evolved partnership tech: a roll of 9 with a
            // reduction of 2 and both techs gives 5. A result of zero or less fires again on the
            // next call.
            if (--this.nextIntelSpread <= 0)
            {
                World.instance.AddAchievement(EAchievement.A_iwillfindyou);
                this.nextIntelSpread = ModelUtils.IntRand(8, 10) - this.intelTimeReduction;
                if (base.IsTechEvolved("Government_Partnerships"))
                {
                    this.nextIntelSpread--;
                }
                if (base.IsTechEvolved("Outbreak_Intelligence_Service"))
                {
                    this.nextIntelSpread--;
                }
                // possibleRoutes and picker are kept in step: each possibility id given to the
                // picker is the index of its route in possibleRoutes.
                List<TravelRoute> possibleRoutes = new List<TravelRoute>();
                RandomPicker picker = new RandomPicker();
                for (int i = 0; i < instance.countries.Count; i++)
                {
                    Country sourceCountry = instance.countries[i];
                    LocalDisease sourceLocal = sourceCountry.GetLocalDisease(this);
                    // Routes start from countries that already have intel and from the HQ country,
                    // even when the HQ has no intel.
                    if (sourceLocal.hasIntel || sourceCountry == this.hqCountry)
                    {
                        // Scores every route whose destination has neither intel nor an intel
                        // vehicle already on its way. Only routes with a positive weight become
                        // candidates.
                        Action<List<TravelRoute>, bool> addRouteCandidates = delegate (List<TravelRoute> routeList, bool border)
                        {
                            foreach (TravelRoute route in routeList)
                            {
                                Country destination = route.destination;
                                // Routes that lead back to their own source are logged and
                                // skipped.
                                if (destination == sourceCountry)
                                {
                                    UnityEngine.Debug.LogError("TARGET IS SOURCE? CHECK THIS! - KT");
                                    continue;
                                }
                                LocalDisease destinationLocal = destination.GetLocalDisease(this);
                                if (!destinationLocal.hasIntel && !destinationLocal.HasFlag(Country.EGenericCountryFlag.IntelVehicleDispatched))
                                {
                                    // Base weight is route frequency, times 10 from the HQ, times
                                    // destination importance. For example, frequency 2 from the HQ
                                    // with importance 0.5 gives 10, and an infected share of 0.001
                                    // in normal mode raises it to 10 × 11 = 110.
                                    float weight = route.frequency;
                                    if (sourceCountry == this.hqCountry)
                                    {
                                        weight *= 10f;
                                    }
                                    weight *= destination.importance;
                                    if (!this.easyIntel)
                                    {
                                        if (destination.infectedPercent > 0f)
                                        {
                                            weight *= 1f + destination.infectedPercent * 10000f;
                                        }
                                        // In normal mode the nexus is excluded until 7 countries
                                        // have intel, and any infected destination is excluded
                                        // until 5 do. The infection boost above therefore only
                                        // counts from 5 intel countries on.
                                        if (destination == this.nexus && this.numCountriesIntel < 7)
                                        {
                                            weight = 0f;
                                        }
                                        if (destination.infectedPercent > 0f && this.numCountriesIntel < 5)
                                        {
                                            weight = 0f;
                                        }
                                    }
                                    else
                                    {
                                        // In easy mode an infected destination is weighted ×500
                                        // and marks intelInfectedFound. The nexus is excluded
                                        // while turnNumber is below 3.
                                        if (destination.infectedPercent > 0f)
                                        {
                                            this.intelInfectedFound = true;
                                            weight *= 500f;
                                        }
                                        if (this.turnNumber < 3 && destination == this.nexus)
                                        {
                                            weight = 0f;
                                        }
                                    }
                                    // The current team travel target is never chosen as an intel
                                    // destination.
                                    if (destination == this.teamTravelTarget)
                                    {
                                        weight = 0f;
                                    }
                                    // The continent alert multiplier comes after the exclusions,
                                    // so an excluded route stays at zero.
                                    if (base.IsContinentAlert(destination.continentType))
                                    {
                                        weight *= 100f;
                                    }
                                    if (weight > 0f)
                                    {
                                        picker.AddPossibility(possibleRoutes.Count, weight);
                                        possibleRoutes.Add(route);
                                    }
                                }
                            }
                        };
                        // Land, air and sea routes are each scored, so one destination can enter
                        // the picker several times through different routes or sources.
                        addRouteCandidates(sourceCountry.landRoutes, sourceLocal.AreBordersOpen());
                        addRouteCandidates(sourceCountry.airRoutes, sourceLocal.AreAirportsOpen());
                        addRouteCandidates(sourceCountry.seaRoutes, sourceLocal.ArePortsOpen());
                    }
                }
                List<Country> pickedDestinations = new List<Country>();
                // Wave size: IntRand(1, 3), or 1 in easy mode. Government_Partnerships adds one
                // (in easy mode to a fresh IntRand(1, 3) roll), and Outbreak_Intelligence_Service
                // adds another.
                int spreadCount = ModelUtils.IntRand(1, 3);
                if (this.easyIntel)
                {
                    spreadCount = 1;
                }
                if (base.IsTechEvolved("Government_Partnerships"))
                {
                    if (this.easyIntel)
                    {
                        spreadCount = ModelUtils.IntRand(1, 3);
                        spreadCount++;
                    }
                    else
                    {
                        spreadCount++;
                    }
                }
                if (base.IsTechEvolved("Outbreak_Intelligence_Service"))
                {
                    spreadCount++;
                }
                // Easy-mode head start: while at most one country has intel and no infected
                // country has been found, one slot of the wave is spent on an intel airplane
                // flying straight from the HQ to an infected country.
                if (this.numCountriesIntel <= 1 && !this.intelInfectedFound && this.easyIntel)
                {
                    Country randomInfectedCountry = base.GetRandomInfectedCountry(this.nexus);
                    if (randomInfectedCountry != null)
                    {
                        spreadCount--;
                        Vehicle intelPlane = Vehicle.Create();
                        intelPlane.type = Vehicle.EVehicleType.Airplane;
                        intelPlane.subType = Vehicle.EVehicleSubType.Intel;
                        intelPlane.actingDisease = this;
                        intelPlane.SetRoute(this.hqCountry, randomInfectedCountry);
                        World.instance.AddVehicle(intelPlane);
                    }
                }
                // Each pick is removed from the picker so a route cannot be drawn twice. The loop
                // ends when the wave is filled or no candidates are left.
                for (int j = 0; j < spreadCount && picker.Count() > 0; j++)
                {
                    int pickedIndex = picker.Pick();
                    picker.RemovePossibility(pickedIndex);
                    if (pickedIndex != -1)
                    {
                        TravelRoute travelRoute = possibleRoutes[pickedIndex];
                        Country source = travelRoute.source;
                        Country destination = travelRoute.destination;
                        Vehicle.EVehicleType type = Vehicle.EVehicleType.None;
                        // Vehicle type follows route type: land gives a helicopter, sea a boat and
                        // air an airplane. Any other route type leaves None.
                        if (travelRoute.routeType == ERouteType.Land)
                        {
                            type = Vehicle.EVehicleType.Helicopter;
                        }
                        else if (travelRoute.routeType == ERouteType.Sea)
                        {
                            type = Vehicle.EVehicleType.Boat;
                        }
                        else if (travelRoute.routeType == ERouteType.Air)
                        {
                            type = Vehicle.EVehicleType.Airplane;
                        }
                        // A second route to a destination already chosen does not use up a slot.
                        // The loop still ends because every pass removes one possibility.
                        if (pickedDestinations.Contains(destination))
                        {
                            j--;
                        }
                        else
                        {
                            pickedDestinations.Add(destination);
                            LocalDisease destinationLocal = base.GetLocalDisease(destination);
                            // The dispatched flag keeps the destination out of candidate scoring
                            // in later waves while it is set.
                            base.GetLocalDisease(destination).AddFlag(Country.EGenericCountryFlag.IntelVehicleDispatched);
                            if (type != Vehicle.EVehicleType.None)
                            {
                                Vehicle intelVehicle = Vehicle.Create();
                                intelVehicle.type = type;
                                intelVehicle.actingDisease = this;
                                intelVehicle.subType = Vehicle.EVehicleSubType.Intel;
                                intelVehicle.SetRoute(source, destination);
                                World.instance.AddVehicle(intelVehicle);
                            }
                            else
                            {
                                UnityEngine.Debug.LogError("This probably shouldn't be reached - vehicle type null!");
                                // Without a vehicle type no vehicle is sent, so intel is granted
                                // to the destination directly.
                                destinationLocal.hasIntel = true;
                            }
                        }
                    }
                }
            }
        }
        // Each call on which evoPoints equals the stored previous value adds to the counter.
        // Reaching 3 resets it and raises evoBoost by one.
        if (this.diseaseData.evoPointsPrevTurn == this.evoPoints)
        {
            this.diseaseData.numTurnsWithoutEvoChange++;
        }
        this.diseaseData.evoPointsPrevTurn = this.evoPoints;
        if (this.diseaseData.numTurnsWithoutEvoChange >= 3)
        {
            this.diseaseData.numTurnsWithoutEvoChange = 0;
            this.diseaseData.evoBoost++;
        }
        if (this.difficulty > 1)
        {
            // Above difficulty 1, the Development cost mod is min(15, base + max(0.16 ×
            // turnsSinceKnowledge, globalPriority, infectedCountriesIntel)), where base is 7 at
            // difficulty 2 and 0 above it. For example, difficulty 2 with 25 turns (4), priority 3
            // and 6 intel countries gives 13.
            base.SetTechCostMod(base.GetTechnology("Development"), (int)Mathf.Min(15f, (float)((this.difficulty == 2) ? 7 : 0) + Mathf.Max(this.turnsSinceKnowledge * 0.16f, Mathf.Max(this.globalPriority, (float)this.infectedCountriesIntel))));
            // The Prepare_Manufacturing mod is -5 minus round(10 at difficulty 2, else 15, times
            // the unfinished cure share). At difficulty 3 with cureCompletePerc 0.4 this gives -5
            // - 9 = -14.
            base.SetTechCostMod(base.GetTechnology("Prepare_Manufacturing"), -5 - Mathf.RoundToInt((((this.difficulty != 2) ? 15f : 10f) * (1f - this.cureCompletePerc))));
        }
        else
        {
            base.SetTechCostMod(base.GetTechnology("Development"), 15);
            base.SetTechCostMod(base.GetTechnology("Prepare_Manufacturing"), -5);
        }
        // A one-off Kill_code_Supercomputing discount applied on turn 2 for difficulties 2 and 3.
        if (this.preSimulate == 0 && this.turnNumber == 2)
        {
            if (this.difficulty == 2)
            {
                base.SetTechCostMod(base.GetTechnology("Kill_code_Supercomputing"), -5);
            }
            if (this.difficulty == 3)
            {
                base.SetTechCostMod(base.GetTechnology("Kill_code_Supercomputing"), -10);
            }
        }
        SPDiseaseExternal.DiseaseUpdate_Cure(this.diseaseData);
        // Early seeding: before disease turn 40 and while fewer than 121 are infected, about one
        // call in ten moves 1 to 5 healthy people in the nexus to infected.
        if (instance.DiseaseTurn < 40 && this.diseaseData.totalInfected < 121L)
        {
            if (ModelUtils.IntRand(0, 100) < 10)
            {
                this.nexus.TransferPopulation(ModelUtils.IntRand(1, 5), Country.EPopulationType.HEALTHY, this, Country.EPopulationType.INFECTED, 0.0);
            }
        }
        SPDiseaseExternal.DiseasePrepareTotals_Cure(this.diseaseData);
        // The infected country list is rebuilt from scratch each call. The following loop also
        // counts closures and the healthy population in intel countries.
        this.infectedCountries.Clear();
        int airportCountryCount = 0;
        int portCountryCount = 0;
        this.totalHealthyIntel = 0L;
        for (int k = 0; k < World.instance.countries.Count; k++)
        {
            Country country = World.instance.countries[k];
            LocalDisease localDisease = this.GetLocalDisease(country);
            if (localDisease.hasIntel)
            {
                this.totalHealthyIntel += country.healthyPopulation;
            }
            // Passes the model data of each country and of its local disease to the external
            // per-country stage. This relies on every country being an SPCountry and every local
            // disease an SPLocalDisease.
            SPDiseaseExternal.DiseaseCountryUpdate_Cure(this.diseaseData, ((SPCountry)country).mData, ((SPLocalDisease)localDisease).mData);
            if (!localDisease.AreBordersOpen())
            {
                this.globalBorderClosedNum++;
            }
            // Airport and port ratios use as denominators only the countries that have airports or
            // ports. With none at all, the ratio keeps its previous value.
            if (country.hasAirports)
            {
                airportCountryCount += (country.hasAirports ? 1 : 0);
                if (!localDisease.AreAirportsOpen())
                {
                    this.globalAirportClosedNum += (country.hasAirports ? 1 : 0);
                }
            }
            if (country.hasPorts)
            {
                portCountryCount += (country.hasPorts ? 1 : 0);
                if (!localDisease.ArePortsOpen())
                {
                    this.globalPortClosedNum += (country.hasPorts ? 1 : 0);
                }
            }
            if (localDisease.allInfected > 0)
            {
                this.infectedCountries.Add(country);
                // A country counts toward spreadCountries once it has more than 20 infected or
                // more than one dead.
                if (localDisease.allInfected > 20L || country.deadPopulation > 1L)
                {
                    this.spreadCountries++;
                }
            }
            if (localDisease.HasTeams())
            {
                // Tracks the highest infected share among countries where a team is present.
                this.teamHighestInfectedPerc = Mathf.Max(localDisease.infectedPercent, this.teamHighestInfectedPerc);
            }
        }
        this.diseaseData.infectedCountryCount = this.infectedCountries.Count;
        this.diseaseData.uninfectedCountryCount = World.instance.countries.Count - this.diseaseData.infectedCountryCount;
        // Divides these global fields by the country count to turn them into per-country averages.
        this.globalAvgCompliance /= World.instance.countries.Count;
        this.averageCountryInfectedPerc /= World.instance.countries.Count;
        this.averageCountryDeadPerc /= World.instance.countries.Count;
        this.globalBorderClosedPerc = (float)this.globalBorderClosedNum / (float)World.instance.countries.Count;
        if (airportCountryCount > 0)
        {
            this.globalAirportClosedPerc = (float)this.globalAirportClosedNum / (float)airportCountryCount;
        }
        if (portCountryCount > 0)
        {
            this.globalPortClosedPerc = (float)this.globalPortClosedNum / (float)portCountryCount;
        }
        SPDiseaseExternal.DiseasePostCountryUpdate_Cure(this.diseaseData, World.instance.countries.Count, World.instance.totalPopulation);
        // The zombified total is reset and then summed from the three conversion counts of each
        // local disease after that disease's own GameUpdate.
        this.diseaseData.hiZombifiedPopulation = 0f;
        for (int l = 0; l < World.instance.countries.Count; l++)
        {
            Country country = World.instance.countries[l];
            LocalDisease localDisease = this.GetLocalDisease(country);
            localDisease.GameUpdate();
            // Government actions for a country are checked only after its local disease has
            // updated on this call.
            World.instance.CheckGovernmentActions(country);
            this.diseaseData.hiZombifiedPopulation += (float)(localDisease.H2Z + localDisease.I2Z + localDisease.D2Z);
        }
        SPDiseaseExternal.DiseasePostLocalUpdate_Cure(this.diseaseData, World.instance.countries.Count, World.instance.totalPopulation);
        if (this.diseaseNoticed)
        {
            float understandingRate = this.understandingSpeed;
            if (base.HasFlag(Disease.EGenericDiseaseFlag.GeneMolecularBiologist))
            {
                understandingRate += 0.1f;
            }
            // Knowledge grows by 1 / (months × 30) per call, up to doubled as intel infected
            // countries approach 15, times the understanding rate. With 2 months, 15 countries and
            // the biologist gene (rate 1.1), each call adds about 0.037.
            this.vaccineKnowledge += 1f / (this.vaccineKnowledgeMonths * 30f) * (1f + 1f * Mathf.Min(1f, (float)this.infectedCountriesIntel / 15f)) * understandingRate;
            // On every fourth turn, a team or team expansion in the nexus adds a flat 0.01 of
            // knowledge.
            if (this.turnNumber % 4 == 0 && (this.nexus.GetLocalDisease(this).hasTeam || this.nexus.GetLocalDisease(this).hasTeamExpansion))
            {
                this.vaccineKnowledge += 0.01f;
            }
            // Once knowledge is complete, or no knowledge time is set, turnsSinceKnowledge counts
            // up for the Development cost formula and Declare_Knowledge is evolved once.
            if (this.vaccineKnowledge >= 1f || this.vaccineKnowledgeMonths == 0f)
            {
                this.turnsSinceKnowledge++;
                if (!base.IsTechEvolved("Declare_Knowledge"))
                {
                    this.EvolveTech(base.GetTechnology("Declare_Knowledge"), true);
                }
            }
        }
        else if (this.vaccineKnowledgeMonths > 0f && this.turnNumber > 5 && this.preSimulate == 0)
        {
            // Before the disease is noticed, each call after turn 5 shortens knowledge time by
            // 0.017 months, down to half its starting value. A start of 6 months bottoms out at 3
            // after about 177 calls.
            this.vaccineKnowledgeMonths -= 0.017f;
            this.vaccineKnowledgeMonths = Mathf.Max(this.vaccineKnowledgeMonthsStart * 0.5f, this.vaccineKnowledgeMonths);
        }
        // Moves the vaccine forward by at most one stage per call. From NONE it jumps straight to
        // DEVELOPMENT when no knowledge time remains. A nanovirus skips MANUFACTURE and goes from
        // DEVELOPMENT to RELEASE.
        switch (this.vaccineStage)
        {
            case Disease.EVaccineProgressStage.VACCINE_NONE:
                if (this.vaccineKnowledgeMonths <= 0f && this.diseaseNoticed)
                {
                    this.vaccineStage = Disease.EVaccineProgressStage.VACCINE_DEVELOPMENT;
                }
                else if (this.diseaseNoticed)
                {
                    this.vaccineStage = Disease.EVaccineProgressStage.VACCINE_KNOWLEDGE;
                }
                break;
            case Disease.EVaccineProgressStage.VACCINE_KNOWLEDGE:
                if (this.vaccineKnowledge >= 1f)
                {
                    this.vaccineStage = Disease.EVaccineProgressStage.VACCINE_KNOWLEDGE_FULL;
                }
                break;
            case Disease.EVaccineProgressStage.VACCINE_KNOWLEDGE_FULL:
                if (this.vaccineKnowledge >= 1f && base.IsTechEvolved("Development"))
                {
                    this.vaccineStage = Disease.EVaccineProgressStage.VACCINE_DEVELOPMENT;
                }
                if (this.isNanovirus && base.IsTechEvolved("Develop_Kill_code"))
                {
                    this.vaccineStage = Disease.EVaccineProgressStage.VACCINE_DEVELOPMENT;
                }
                break;
            case Disease.EVaccineProgressStage.VACCINE_DEVELOPMENT:
                if (this.cureCompletePerc >= 1f)
                {
                    if (this.isNanovirus)
                    {
                        this.vaccineStage = Disease.EVaccineProgressStage.VACCINE_RELEASE;
                    }
                    else
                    {
                        this.vaccineStage = Disease.EVaccineProgressStage.VACCINE_MANUFACTURE;
                    }
                }
                break;
            case Disease.EVaccineProgressStage.VACCINE_MANUFACTURE:
                if (this.cureCompletePerc >= 1f)
                {
                    this.vaccineStage = Disease.EVaccineProgressStage.VACCINE_RELEASE;
                }
                break;
        }
        Technology skipDevelopmentTech = base.GetTechnology("Skip_Development");
        if (skipDevelopmentTech != null)
        {
            if ((int)this.vaccineStage >= 5)
            {
                // Skip_Development is padlocked once the stage value reaches 5 or more.
                skipDevelopmentTech.padlocked = true;
            }
            // The Skip_Development gamble runs once per disease because skipDevFired is then set.
            // Before the cure is complete it succeeds with chance cureCompletePerc (if at least
            // 0.1), adding 20% of the requirement, and otherwise removes 20%, floored at zero. At
            // 0.3 the chance of success is 30%.
            if (base.IsTechEvolved(skipDevelopmentTech) && !this.skipDevFired)
            {
                if (this.cureCompletePerc < 1f)
                {
                    if (this.cureCompletePerc >= 0.1f && ModelUtils.FloatRand(0f, 1f) < this.cureCompletePerc)
                    {
                        this.globalCureResearch += this.cureRequirements * 0.2f;
                        this.skipDevSuccess = true;
                    }
                    else
                    {
                        this.globalCureResearch -= this.cureRequirements * 0.2f;
                        this.globalCureResearch = Mathf.Max(0f, this.globalCureResearch);
                    }
                }
                else if (this.manufactureProgress >= 0.1f && ModelUtils.FloatRand(0f, 1f) < this.manufactureProgress)
                {
                    this.manufactureProgress += 0.2f;
                    this.manufactureProgress = Mathf.Min(this.manufactureProgress, 1f);
                    this.skipDevSuccess = true;
                }
                else
                {
                    this.manufactureProgress -= 0.2f;
                    this.manufactureProgress = Mathf.Max(this.manufactureProgress, 0f);
                }
                this.skipDevFired = true;
            }
        }
        // While development shows no progress, research is zeroed on every call and the
        // requirement is rebuilt from vaccineDevMonths.
        if (this.vaccineStage == Disease.EVaccineProgressStage.VACCINE_DEVELOPMENT && this.cureCompletePercent <= 0f)
        {
            this.globalCureResearch = 0f;
            this.cureBaseMultiplier = 0f;
            this.cureRequirements = this.ConvertMonthsToResearchRequirement(this.vaccineDevMonths);
        }
        // Runs once, guarded by manufactureSet. The manufacturing requirement replaces the
        // development one, and starting research is capped at 90% of it so carried progress cannot
        // finish the stage at once.
        if (this.vaccineStage == Disease.EVaccineProgressStage.VACCINE_MANUFACTURE && this.cureCompletePercent >= 1f && !this.manufactureSet)
        {
            this.cureBaseMultiplier = 0f;
            this.cureRequirements = this.ConvertMonthsToResearchRequirement(this.vaccineManMonths);
            this.globalCureResearch = Mathf.Min(0.9f * this.cureRequirements, this.manufactureProgress);
            // The research history is cleared so weekly change is not measured across the reset.
            this.researchWeeklyChange.Clear();
            if (!base.IsTechEvolved("Prepare_Manufacturing"))
            {
                this.EvolveTech(base.GetTechnology("Prepare_Manufacturing"), true);
            }
            if (!base.IsTechEvolved("Accelerated_Research"))
            {
                this.PadlockTech("Accelerated_Research", true);
            }
            if (!base.IsTechEvolved("Global_Research_Treaty"))
            {
                this.PadlockTech("Global_Research_Treaty", true);
            }
            this.manufactureSet = true;
            // The percent is recomputed from the new target, or 0 if the target is 0, and then
            // floored at 0.0001.
            this.cureCompletePercent = ((this.cureRequirements == 0f) ? 0f : ((float)this.globalCureResearch / this.cureRequirements));
            this.cureCompletePercent = Mathf.Max(0.0001f, this.cureCompletePercent);
        }
        // Runs once, guarded by cureFlag. The release stage starts from zero research with a
        // requirement built from vaccineReleaseMonths, and manufacturing boosts not yet evolved
        // are padlocked.
        if (this.vaccineStage == Disease.EVaccineProgressStage.VACCINE_RELEASE && this.cureCompletePercent >= 1f && !this.cureFlag)
        {
            this.globalCureResearch = 0f;
            this.cureBaseMultiplier = 0f;
            this.cureRequirements = this.ConvertMonthsToResearchRequirement(this.vaccineReleaseMonths);
            if (!base.IsTechEvolved("Accelerated_Manufacturing"))
            {
                this.PadlockTech("Accelerated_Manufacturing", true);
            }
            if (!base.IsTechEvolved("Global_Manufacturing_Treaty"))
            {
                this.PadlockTech("Global_Manufacturing_Treaty", true);
            }
            if (this.isPrion && !base.IsTechEvolved("Neural_Enhancers"))
            {
                this.PadlockTech("Neural_Enhancers", true);
            }
            this.cureFlag = true;
            this.cureCompletePercent = ((this.cureRequirements == 0f) ? 0f : ((float)this.globalCureResearch / this.cureRequirements));
            this.cureCompletePercent = Mathf.Max(0.0001f, this.cureCompletePercent);
        }
        SPDiseaseExternal.DiseasePostLocalUpdate_Cure2(this.diseaseData, World.instance.countries.Count, World.instance.totalPopulation);
        // One history entry is pushed per call for each cause of authority loss.
        this.authLossInfectedList.Push(this.authLossInfectedActual);
        this.authLossDeadList.Push(this.authLossDeadActual);
        this.authLossOtherList.Push(this.authLossSpread);
        this.authLossComplianceList.Push(this.authLossCompliance);
        // Chance = (estimatedDeathRate + 200 × globalDeadPerc) / max(1, 0.01 × bubbles²), then ×4.
        // The divisor stays at 1 up to 10 DNA bubbles. With rate 0.1, dead share 0.001 and 20
        // bubbles, the chance is 0.3 / 4 × 4 = 0.3.
        this.deadBubbleChance = (this.estimatedDeathRate + 200f * this.globalDeadPerc) / Mathf.Max(1f, Mathf.Pow((float)this.numTotalDeadBubblesDNA, 2f) * 0.01f);
        this.deadBubbleChance *= 4f;
        // The wait counter only advances outside pre-simulation and while the chance is above
        // zero.
        if (this.preSimulate == 0 && this.deadBubbleChance > 0f)
        {
            this.turnsSinceDeadBubble++;
        }
        // After at least 20 counted calls a roll against the chance is made. The counter resets
        // whether or not a country qualifies.
        if (this.turnsSinceDeadBubble >= 20 && this.deadBubbleChance > ModelUtils.FloatRand(0f, 1f))
        {
            float bestScore = 0f;
            LocalDisease bestCandidate = null;
            foreach (Country country in instance.countries)
            {
                LocalDisease localDisease = country.GetLocalDisease(this);
                if (!localDisease.IsColouredBubbleVisible())
                {
                    float oldestDeadPerc = localDisease.deadPercWeeklyChange.Oldest();
                    // Growth is measured against the oldest value in the weekly history. When that
                    // value is zero, growth is 0 and the country cannot qualify.
                    float deadPercGrowth = (oldestDeadPerc == 0f) ? 0f : ((localDisease.deadPercent - oldestDeadPerc) / oldestDeadPerc);
                    // A country qualifies when its overflow lethality is above 0.4 plus 0.1 per
                    // bubble it already had, when it has more than 1000 dead and its dead share
                    // has grown by over half, and when it has people left. The last condition also
                    // guards the division below.
                    if (localDisease.overflowLocalLethality > 0.4f + 0.1f * (float)localDisease.numDeadBubbles && localDisease.country.deadPopulation > 1000L && deadPercGrowth > 0.5f && localDisease.country.currentPopulation > 0L)
                    {
                        // The population ratio uses integer division. For example, lethality 0.6
                        // with 1,000,000 original and 400,000 current people scores 0.6 × (1 + 2)
                        // = 1.8.
                        float score = localDisease.overflowLocalLethality * (1f + (float)(localDisease.country.originalPopulation / localDisease.country.currentPopulation));
                        if (bestCandidate == null || score > bestScore)
                        {
                            bestCandidate = localDisease;
                            bestScore = score;
                        }
                    }
                }
            }
            if (bestCandidate != null)
            {
                bestCandidate.SpawnColoredBubble(Country.EGenericCountryFlag.DeadBubbleForCure);
                bestCandidate.numDeadBubbles++;
                this.numTotalDeadBubbles++;
            }
            this.turnsSinceDeadBubble = 0;
        }
        if (this.preSimulate == 0)
        {
            foreach (Country country in instance.countries)
            {
                LocalDisease localDisease = this.GetLocalDisease(country);
                if (!localDisease.unrestActive)
                {
                    // Influence per country without unrest is the product of local and global
                    // influence, quarantine influence, the 0.3 power of the public order gap, and
                    // the share of people not recovered.
                    float influence = localDisease.actualBaseInfluence * this.globalBaseInfluence * this.quarantineInfluence * Mathf.Pow(country.publicOrder - country.govPublicOrder, 0.3f) * (1f - country.healthyRecoveredPercent);
                    // With the fundraiser gene, an uninfected HQ yields ×1.5. Countries without
                    // intel yield ×0.7, and higher death shares raise the yield before a flat
                    // ×0.8.
                    if (base.HasFlag(Disease.EGenericDiseaseFlag.GeneStrategicFundraiser) && country == this.hqCountry && country.infectedPercent <= 0f)
                    {
                        influence *= 1.5f;
                    }
                    if (!localDisease.hasIntel)
                    {
                        influence *= 0.7f;
                    }
                    influence *= 1f + 3f * Mathf.Max(this.globalDeadPerc, this.averageCountryDeadPerc);
                    influence *= 0.8f;
                    this.influencePoints += influence;
                }
            }
        }
        // Conversion happens when turnNumber is divisible by a fresh random divisor, and never
        // during release.
        if (this.preSimulate == 0 && this.turnNumber % ModelUtils.IntRand(1, 7) == 0 && this.vaccineStage != Disease.EVaccineProgressStage.VACCINE_RELEASE)
        {
            // Influence is scaled by the infected share of its maximum, clamped to 0.7..1. It is
            // then divided by 1 + manufactureSpeedAuthBonus and halved from stage value 5. At
            // least 1 point is always granted. For example, 10 influence at share 0.5 with bonus
            // 0.4 gives 10 × 0.7 / 1.4 = 5.
            float infectedShare = this.globalInfectedPerc / this.globalInfectedPercMAX;
            this.influencePoints *= Mathf.Min(1f, Mathf.Max(0.7f, infectedShare));
            this.influencePoints /= 1f + this.manufactureSpeedAuthBonus;
            if ((int)this.vaccineStage >= 5)
            {
                this.influencePoints *= 0.5f;
            }
            this.evoPoints += (int)Mathf.Max(1f, this.influencePoints);
            this.influencePoints = 0f;
        }
        this.infectedPercWeeklyChange.Push(this.globalInfectedPercent);
        this.deadPercWeeklyChange.Push(this.globalDeadPercent);
        this.authorityWeeklyChange.Push(this.authority);
        this.researchWeeklyChange.Push(this.globalCureResearch);
        // The death rate is known dead divided by known dead plus recovered, capped at 1. For
        // example, 30 dead and 270 recovered give 0.1. With no known dead it is 0, which also
        // avoids dividing zero by zero.
        float resolvedCases = this.totalHealthyRecovered + this.totalDeadIntel;
        float knownDead = this.totalDeadIntel;
        if (knownDead > 0f)
        {
            this.estimatedDeathRate = Mathf.Min(1f, knownDead / resolvedCases);
        }
        else
        {
            this.estimatedDeathRate = 0f;
        }
        // Recovered totals count every country, while the intel totals count only countries with
        // intel.
        this.totalInfectedIntelGUI = 0L;
        this.totalDeadIntelGUI = 0L;
        this.totalHealthyRecoveredIntelGUI = 0L;
        this.totalHealthyRecoveredGUI = 0L;
        for (int m = 0; m < World.instance.countries.Count; m++)
        {
            Country country = World.instance.countries[m];
            LocalDisease localDisease = this.GetLocalDisease(country);
            this.totalHealthyRecoveredGUI += country.healthyRecoveredPopulation;
            if (localDisease.hasIntel)
            {
                this.totalInfectedIntelGUI += localDisease.infectedPopulation;
                this.totalHealthyRecoveredIntelGUI += country.healthyRecoveredPopulation;
                this.totalDeadIntelGUI += country.deadPopulation;
            }
        }
    }

    /// <summary>
    /// Creates the investigation team as a team-type Vampire based at the HQ with 100 health, marks
    /// the HQ local disease as having a team, registers the team and activates the investigation
    /// ability.
    /// </summary>
    [GameEventFunction]
    public override void CreateInvestigationTeam()
    {
        Vampire vampire = Vampire.Create();
        vampire.actingDisease = this;
        vampire.currentCountry = this.hqCountry;
        vampire.vampireType = Vampire.VampireType.VT_TEAM;
        vampire.currentPosition = null;
        vampire.vampireHealth = 100f;
        vampire.vampireHealthMax = vampire.vampireHealth;
        // The bonus raises only the maximum health, so a new team starts at 100 of 110.
        if (this.vampHealthIncrease > 0f)
        {
            vampire.vampireHealthMax *= 1.1f;
        }
        // Falls back to the first country when there is no HQ, so team bookkeeping still has a
        // local disease to update.
        Country country = this.hqCountry;
        if (country == null)
        {
            country = World.instance.countries[0];
        }
        LocalDisease localDisease = country.GetLocalDisease(this);
        localDisease.vampireBirthCount++;
        localDisease.hasTeam = true;
        this.vampires.Add(vampire);
        base.SetAbilityActive(EAbilityType.investigation_team.ToString());
        // In the cure tutorial, creating the team completes module C10 only after C9 is done and
        // while C10 is still open.
        if (CGameManager.IsTutorialGame && CGameManager.gameType == IGame.GameType.CureTutorial && TutorialSystem.IsModuleComplete("C9") && !TutorialSystem.IsModuleComplete("C10"))
        {
            TutorialSystem.CheckModule(() => true, "C10", false);
        }
    }

    /// <summary>
    /// Gene flags shrink maximum infectiousness by 8% and maximum lethality by 6%. Each call cuts
    /// again, so two calls take 1.0 to 0.92 × 0.92. The listed cheats evolve
    /// Build_Monitoring_Stations, which allows intel spreading in the turn update.
    /// </summary>
    [GameEventFunction]
    public override void ApplyCureGenes()
    {
        if (this.HasFlag(Disease.EGenericDiseaseFlag.GeneTechnicalOfficer))
        {
            this.globalInfectiousnessMax -= this.globalInfectiousnessMax * 0.08f;
        }
        if (this.HasFlag(Disease.EGenericDiseaseFlag.GeneConstructionManager))
        {
            this.globalLethalityMax -= this.globalLethalityMax * 0.06f;
        }
        if (this.HasFlag(Disease.EGenericDiseaseFlag.CheatAdvancePlanning) || this.HasCheat(Disease.ECheatType.SHUFFLE) || this.HasFlag(Disease.EGenericDiseaseFlag.CheatCureShuffle))
        {
            this.EvolveTech(base.GetTechnology("Build_Monitoring_Stations"), true);
        }
    }

    /// <summary>
    /// Posts a popup and a news item for the first authority-loss reason. The text keys are
    /// localised, and %s is filled from the disease name parameter. The tutorial and unlisted
    /// reason types return without posting anything.
    /// </summary>
    [GameEventFunction]
    public override void CureAuthFallingPopup()
    {
        if (CGameManager.gameType == IGame.GameType.CureTutorial)
        {
            return;
        }
        string messageText;
        string descriptionText;
        string category = "event_authority";
        int priority = 3;
        // Reads index 0 of the reason list without a length check, so the list must not be empty.
        Disease.AuthorityLoss authorityLoss = this.GetAuthorityLossReasons(0)[0];
        switch (authorityLoss.type)
        {
            case Disease.EAuthLoss.AUTH_LOSS_PANIC:
                messageText = "%s Panic hurts Authority";
                descriptionText = "Infected people are panicking about dying. Fund Response initiatives and lockdowns to reduce Infection";
                break;
            case Disease.EAuthLoss.AUTH_LOSS_DEATHS:
                messageText = "%s Fatality rate hurts Authority";
                descriptionText = "Too many dead people. Fund Response initiatives and lockdowns to reduce the Fatality rate";
                break;
            case Disease.EAuthLoss.AUTH_LOSS_SPREAD:
                messageText = "%s spread hurts Authority";
                descriptionText = "Too many countries infected. Use Quarantine measures to slow the spread";
                break;
            case Disease.EAuthLoss.AUTH_LOSS_COMPLIANCE:
                messageText = "Non-Compliance damaging Authority";
                descriptionText = "Too much Non-Compliance. Fund economic easing initiatives or disable Quarantine measures";
                break;
            default:
                return;
        }
        ParameterisedString message = new ParameterisedString(CLocalisationManager.GetText(messageText, CLocalisationManager.ETextType.EAllText, null), new string[]
        {
            "disease.name"
        });
        ParameterisedString description = new ParameterisedString(CLocalisationManager.GetText(descriptionText, CLocalisationManager.ETextType.EAllText, null));
        World.instance.popupMessages.Add(new PopupMessage(category, message, CGameManager.GetDisplayDate(), description, this, null, PopupMessage.PopupType.Default));
        World.instance.AddNewsItem(new IGame.NewsItem(message, this, null, priority));
    }

    /// <summary>
    /// Records where a country's fungal infection came from: a random infected country chosen
    /// through c, or the nexus when none is returned.
    /// </summary>
    [GameEventFunction]
    public override void SetFungusInfectedFromCountry(Country c)
    {
        LocalDisease localDisease = this.GetLocalDisease(c);
        Country country = base.GetRandomInfectedCountry(c);
        if (country == null)
            country = this.nexus;

        localDisease.infectedFromCountry = country;
        localDisease.infectionMethod = Country.EInfectionMethod.IM_FUNGALSPORE;
    }

    /// <summary>
    /// Raises the compliance modifier of every country by 0.09 to 0.11. There is no cap here, so
    /// repeated calls add up.
    /// </summary>
    [GameEventFunction]
    public override void CureVirusWarnDanger()
    {
        foreach (Country country in World.instance.countries)
        {
            LocalDisease localDisease = this.GetLocalDisease(country);
            localDisease.compliancePercMod += ModelUtils.FloatRand(0.09f, 0.11f);
        }
    }

    /// <summary>
    /// Same as the warning event, with a smaller 0.01 to 0.05 rise in every country.
    /// </summary>
    [GameEventFunction]
    public override void CureComboCooperation()
    {
        foreach (Country country in World.instance.countries)
        {
            LocalDisease localDisease = this.GetLocalDisease(country);
            localDisease.compliancePercMod += ModelUtils.FloatRand(0.01f, 0.05f);
        }
    }

    /// <summary>
    /// Raises each country's compliance cap by half a random value, up to 1, and compliance by the
    /// full value, up to the new cap. With cap 0.8, compliance 0.78 and value 0.04, both end at
    /// 0.82.
    /// </summary>
    [GameEventFunction]
    public override void CureComboSnitches()
    {
        foreach (Country country in World.instance.countries)
        {
            LocalDisease localDisease = this.GetLocalDisease(country);
            float value = ModelUtils.FloatRand(0.01f, 0.05f);
            localDisease.complianceMAX = Mathf.Min(localDisease.complianceMAX + value / 2f, 1f);
            localDisease.compliance = Mathf.Min(localDisease.compliance + value, localDisease.complianceMAX);
        }
    }
}
