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
        // Last turn's on-screen totals are saved before the totals are rebuilt at the end of this
        // method.
        this.lastTotalInfectedIntelGUI = this.totalInfectedIntelGUI;
        this.lastTotalDeadIntelGUI = this.totalDeadIntelGUI;
        this.diseaseData.mutatedThisTurn = false;
        World instance = World.instance;
        this.diseaseData.apeTotalPopulation = instance.apeTotalPopulation;
        this.diseaseData.totalPopulation = instance.totalPopulation;
        // Tech states are copied as 0/1 flags into diseaseData for the external update routines
        // called below.
        this.diseaseData.vaccineDevResearched = ((!base.IsTechEvolved("Development")) ? 0 : 1);
        bool flag = base.IsTechEvolved("Prepare_Manufacturing");
        this.diseaseData.vaccinePrepManResearched = ((!flag) ? 0 : 1);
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
        if (this.preSimulate == 0 && this.numCountriesIntel < instance.countries.Count && base.IsTechEvolved("Build_Monitoring_Stations"))
        {
            // Counts down the turns to the next intelligence spread. It is only reached while some
            // country still lacks intelligence and monitoring stations are built.
            if (--this.nextIntelSpread <= 0)
            {
                World.instance.AddAchievement(EAchievement.A_iwillfindyou);
                // Next delay is 8 to 10 turns less any reduction. Each of the two techs below
                // removes one more turn, for example 9 - 0 - 1 - 1 = 7.
                this.nextIntelSpread = ModelUtils.IntRand(8, 10) - this.intelTimeReduction;
                if (base.IsTechEvolved("Government_Partnerships"))
                {
                    this.nextIntelSpread--;
                }
                if (base.IsTechEvolved("Outbreak_Intelligence_Service"))
                {
                    this.nextIntelSpread--;
                }
                List<TravelRoute> possibleRoutes = new List<TravelRoute>();
                RandomPicker picker = new RandomPicker();
                for (int i = 0; i < instance.countries.Count; i++)
                {
                    Country country1 = instance.countries[i];
                    LocalDisease localDisease1 = country1.GetLocalDisease(this);
                    if (localDisease1.hasIntel || country1 == this.hqCountry)
                    {
                        // Collects candidate routes out of one country that already has
                        // intelligence. It is the headquarters country itself in the first turn.
                        // The bool argument, whether that route type is open, is not used in the
                        // weighting.
                        Action<List<TravelRoute>, bool> action1 = delegate (List<TravelRoute> routeList, bool border)
                        {
                            foreach (TravelRoute item3 in routeList)
                            {
                                Country destination = item3.destination;
                                if (destination == country1)
                                {
                                    UnityEngine.Debug.LogError("TARGET IS SOURCE? CHECK THIS! - KT");
                                    continue;
                                }
                                LocalDisease localDisease2 = destination.GetLocalDisease(this);
                                // Destinations that already have intelligence or an intel vehicle
                                // on its way are skipped. The same destination can still appear
                                // through several routes from different sources.
                                if (!localDisease2.hasIntel && !localDisease2.HasFlag(Country.EGenericCountryFlag.IntelVehicleDispatched))
                                {
                                    float num1 = item3.frequency;
                                    if (country1 == this.hqCountry)
                                    {
                                        // Routes from the headquarters weigh ten times more, so
                                        // early spread favours its neighbours.
                                        num1 *= 10f;
                                    }
                                    num1 *= destination.importance;
                                    if (!this.easyIntel)
                                    {
                                        if (destination.infectedPercent > 0f)
                                        {
                                            // The infected percentage is a fraction, so 0.01 (1%)
                                            // multiplies the weight by 1 + 100 = 101. This
                                            // strongly steers intelligence toward infected
                                            // countries.
                                            num1 *= 1f + destination.infectedPercent * 10000f;
                                        }
                                        // The origin country and, below, any infected country get
                                        // zero weight until intelligence covers 7 and 5 countries
                                        // respectively. This keeps the outbreak from being found
                                        // by the first few spreads.
                                        if (destination == this.nexus && this.numCountriesIntel < 7)
                                        {
                                            num1 = 0f;
                                        }
                                        if (destination.infectedPercent > 0f && this.numCountriesIntel < 5)
                                        {
                                            num1 = 0f;
                                        }
                                    }
                                    else
                                    {
                                        if (destination.infectedPercent > 0f)
                                        {
                                            this.intelInfectedFound = true;
                                            num1 *= 500f;
                                        }
                                        // In the easy mode the origin country is hidden only for
                                        // the first turns, and infected targets get a flat x500
                                        // weight instead of the scaled one.
                                        if (this.turnNumber < 3 && destination == this.nexus)
                                        {
                                            num1 = 0f;
                                        }
                                    }
                                    // The current team travel destination is never picked, so an
                                    // intel vehicle is not sent where a team is already heading.
                                    if (destination == this.teamTravelTarget)
                                    {
                                        num1 = 0f;
                                    }
                                    if (base.IsContinentAlert(destination.continentType))
                                    {
                                        num1 *= 100f;
                                    }
                                    if (num1 > 0f)
                                    {
                                        // Picker keys are indexes into possibleRoutes, so the
                                        // possibility must be added before the route is appended.
                                        // Only positive weights are added, so zeroed routes can
                                        // never be picked.
                                        picker.AddPossibility(possibleRoutes.Count, num1);
                                        possibleRoutes.Add(item3);
                                    }
                                }
                            }
                        };
                        action1(country1.landRoutes, localDisease1.AreBordersOpen());
                        action1(country1.airRoutes, localDisease1.AreAirportsOpen());
                        action1(country1.seaRoutes, localDisease1.ArePortsOpen());
                    }
                }
                List<Country> list = new List<Country>();
                int num = ModelUtils.IntRand(1, 3);
                if (this.easyIntel)
                {
                    num = 1;
                }
                if (base.IsTechEvolved("Government_Partnerships"))
                {
                    if (this.easyIntel)
                    {
                        num = ModelUtils.IntRand(1, 3);
                        num++;
                    }
                    else
                    {
                        num++;
                    }
                }
                if (base.IsTechEvolved("Outbreak_Intelligence_Service"))
                {
                    num++;
                }
                // In the easy mode, on the first spread only, one of the spreads is spent on a
                // guaranteed plane from headquarters to a random infected country. This ensures
                // the outbreak is found early.
                if (this.numCountriesIntel <= 1 && !this.intelInfectedFound && this.easyIntel)
                {
                    Country randomInfectedCountry = base.GetRandomInfectedCountry(this.nexus);
                    if (randomInfectedCountry != null)
                    {
                        num--;
                        Vehicle item = Vehicle.Create();
                        item.type = Vehicle.EVehicleType.Airplane;
                        item.subType = Vehicle.EVehicleSubType.Intel;
                        item.actingDisease = this;
                        item.SetRoute(this.hqCountry, randomInfectedCountry);
                        World.instance.AddVehicle(item);
                    }
                }
                // The loop also stops when the picker runs out. A destination already chosen this
                // turn rolls back j so another pick is tried. Removed possibilities keep the loop
                // finite.
                for (int j = 0; j < num && picker.Count() > 0; j++)
                {
                    int num2 = picker.Pick();
                    picker.RemovePossibility(num2);
                    if (num2 != -1)
                    {
                        TravelRoute travelRoute = possibleRoutes[num2];
                        Country source = travelRoute.source;
                        Country destination = travelRoute.destination;
                        Vehicle.EVehicleType type = Vehicle.EVehicleType.None;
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
                        if (list.Contains(destination))
                        {
                            j--;
                        }
                        else
                        {
                            list.Add(destination);
                            LocalDisease localDisease3 = base.GetLocalDisease(destination);
                            // The flag is set now so that later turns skip this destination while
                            // the vehicle is still travelling. The intelligence itself arrives
                            // with the vehicle.
                            base.GetLocalDisease(destination).AddFlag(Country.EGenericCountryFlag.IntelVehicleDispatched);
                            if (type != Vehicle.EVehicleType.None)
                            {
                                Vehicle item2 = Vehicle.Create();
                                item2.type = type;
                                item2.actingDisease = this;
                                item2.subType = Vehicle.EVehicleSubType.Intel;
                                item2.SetRoute(source, destination);
                                World.instance.AddVehicle(item2);
                            }
                            else
                            {
                                UnityEngine.Debug.LogError("This probably shouldn't be reached - vehicle type null!");
                                localDisease3.hasIntel = true;
                            }
                        }
                    }
                }
            }
        }
        // Every third turn in a row with an unchanged point total adds one to the boost, and the
        // streak counter starts again.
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
            // On the higher difficulties the development cost modifier grows with time since
            // knowledge, world priority or known infected countries, and is capped at 15.
            // Difficulty 2 adds a base of 7. For example, 25 turns since knowledge give 25*0.16 =
            // 4, so 7 + 4 = 11 when that term is the largest.
            base.SetTechCostMod(base.GetTechnology("Development"), (int)Mathf.Min(15f, (float)((this.difficulty == 2) ? 7 : 0) + Mathf.Max(this.turnsSinceKnowledge * 0.16f, Mathf.Max(this.globalPriority, (float)this.infectedCountriesIntel))));
            // Manufacturing gets cheaper the less of the cure is done: -5 - 10*(1 - 0.4) = -11 at
            // difficulty 2 with 40% complete.
            base.SetTechCostMod(base.GetTechnology("Prepare_Manufacturing"), -5 - Mathf.RoundToInt((((this.difficulty != 2) ? 15f : 10f) * (1f - this.cureCompletePerc))));
        }
        else
        {
            base.SetTechCostMod(base.GetTechnology("Development"), 15);
            base.SetTechCostMod(base.GetTechnology("Prepare_Manufacturing"), -5);
        }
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
        // Early in the game, while fewer than 121 are infected, there is a 10% chance each turn to
        // seed 1 to 5 extra infections in the origin country. This keeps the outbreak from dying
        // out.
        if (instance.DiseaseTurn < 40 && this.diseaseData.totalInfected < 121L)
        {
            if (ModelUtils.IntRand(0, 100) < 10)
            {
                this.nexus.TransferPopulation(ModelUtils.IntRand(1, 5), Country.EPopulationType.HEALTHY, this, Country.EPopulationType.INFECTED, 0.0);
            }
        }
        SPDiseaseExternal.DiseasePrepareTotals_Cure(this.diseaseData);
        this.infectedCountries.Clear();
        int num4 = 0;
        int num5 = 0;
        this.totalHealthyIntel = (long)0;
        for (int k = 0; k < World.instance.countries.Count; k++)
        {
            Country country2 = World.instance.countries[k];
            LocalDisease localDisease4 = this.GetLocalDisease(country2);
            if (localDisease4.hasIntel)
            {
                this.totalHealthyIntel += country2.healthyPopulation;
            }
            SPDiseaseExternal.DiseaseCountryUpdate_Cure(this.diseaseData, ((SPCountry)country2).mData, ((SPLocalDisease)localDisease4).mData);
            if (!localDisease4.AreBordersOpen())
            {
                this.globalBorderClosedNum++;
            }
            if (country2.hasAirports)
            {
                num4 += (country2.hasAirports ? 1 : 0);
                if (!localDisease4.AreAirportsOpen())
                {
                    this.globalAirportClosedNum += (country2.hasAirports ? 1 : 0);
                }
            }
            if (country2.hasPorts)
            {
                num5 += (country2.hasPorts ? 1 : 0);
                if (!localDisease4.ArePortsOpen())
                {
                    this.globalPortClosedNum += (country2.hasPorts ? 1 : 0);
                }
            }
            if (localDisease4.allInfected > 0)
            {
                this.infectedCountries.Add(country2);
                if (localDisease4.allInfected > 20L || country2.deadPopulation > 1L)
                {
                    this.spreadCountries++;
                }
            }
            if (localDisease4.HasTeams())
            {
                this.teamHighestInfectedPerc = Mathf.Max(localDisease4.infectedPercent, this.teamHighestInfectedPerc);
            }
        }
        this.diseaseData.infectedCountryCount = this.infectedCountries.Count;
        this.diseaseData.uninfectedCountryCount = World.instance.countries.Count - this.diseaseData.infectedCountryCount;
        // These sums are divided by the country count to make averages, so they must have been
        // accumulated over all countries earlier in the turn.
        this.globalAvgCompliance /= World.instance.countries.Count;
        this.averageCountryInfectedPerc /= World.instance.countries.Count;
        this.averageCountryDeadPerc /= World.instance.countries.Count;
        this.globalBorderClosedPerc = (float)this.globalBorderClosedNum / (float)World.instance.countries.Count;
        // Airport and port closure shares are taken only over countries that have them. They are
        // left unchanged when no country does, which avoids a division by zero.
        if (num4 > 0)
        {
            this.globalAirportClosedPerc = (float)this.globalAirportClosedNum / (float)num4;
        }
        if (num5 > 0)
        {
            this.globalPortClosedPerc = (float)this.globalPortClosedNum / (float)num5;
        }
        SPDiseaseExternal.DiseasePostCountryUpdate_Cure(this.diseaseData, World.instance.countries.Count, World.instance.totalPopulation);
        this.diseaseData.hiZombifiedPopulation = (float)((float)0);
        for (int l = 0; l < World.instance.countries.Count; l++)
        {
            Country country3 = World.instance.countries[l];
            LocalDisease localDisease5 = this.GetLocalDisease(country3);
            localDisease5.GameUpdate();
            World.instance.CheckGovernmentActions(country3);
            this.diseaseData.hiZombifiedPopulation += (float)(localDisease5.H2Z + localDisease5.I2Z + localDisease5.D2Z);
        }
        SPDiseaseExternal.DiseasePostLocalUpdate_Cure(this.diseaseData, World.instance.countries.Count, World.instance.totalPopulation);
        if (this.diseaseNoticed)
        {
            float num8 = this.understandingSpeed;
            if (base.HasFlag(Disease.EGenericDiseaseFlag.GeneMolecularBiologist))
            {
                num8 += 0.1f;
            }
            // Knowledge advances by 1/(months*30) per turn, scaled up to double by known infected
            // countries (capped at 15) and by the understanding speed. For example, 6 months, 15
            // countries and speed 1 give 2/180, about 0.011 per turn.
            this.vaccineKnowledge += 1f / (this.vaccineKnowledgeMonths * 30f) * (1f + 1f * Mathf.Min(1f, (float)this.infectedCountriesIntel / 15f)) * num8;
            if (this.turnNumber % 4 == 0 && (this.nexus.GetLocalDisease(this).hasTeam || this.nexus.GetLocalDisease(this).hasTeamExpansion))
            {
                this.vaccineKnowledge += 0.01f;
            }
            // A knowledge duration of zero counts as full knowledge at once.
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
            // Before the disease is noticed, the time needed for knowledge shrinks slowly, but
            // never below half its starting value.
            this.vaccineKnowledgeMonths -= 0.017f;
            this.vaccineKnowledgeMonths = Mathf.Max(this.vaccineKnowledgeMonthsStart * 0.5f, this.vaccineKnowledgeMonths);
        }
        // Only one stage step is taken per turn. Each case checks its own exit condition, and the
        // release stage has no case, so it is final.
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
        Technology technology = base.GetTechnology("Skip_Development");
        if (technology != null)
        {
            // Stage values of 5 and up lock the skip tech. This relies on the enum order of the
            // stages.
            if ((int)this.vaccineStage >= 5)
            {
                technology.padlocked = true;
            }
            // The skip gamble fires once per game. Its success chance equals the current progress
            // and it needs at least 10% progress. On success progress moves 20% of requirements
            // forward, otherwise backward, with a floor of zero.
            if (base.IsTechEvolved(technology) && !this.skipDevFired)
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
        // Entering development with no progress resets research to a fresh requirement built from
        // the development months.
        if (this.vaccineStage == Disease.EVaccineProgressStage.VACCINE_DEVELOPMENT && this.cureCompletePercent <= 0f)
        {
            this.globalCureResearch = 0f;
            this.cureBaseMultiplier = 0f;
            this.cureRequirements = this.ConvertMonthsToResearchRequirement(this.vaccineDevMonths);
        }
        if (this.vaccineStage == Disease.EVaccineProgressStage.VACCINE_MANUFACTURE && this.cureCompletePercent >= 1f && !this.manufactureSet)
        {
            this.cureBaseMultiplier = 0f;
            this.cureRequirements = this.ConvertMonthsToResearchRequirement(this.vaccineManMonths);
            // Manufacturing starts with progress carried over, but below 90% of the new
            // requirement. The manufactureSet flag makes this run only once.
            this.globalCureResearch = Mathf.Min(0.9f * this.cureRequirements, this.manufactureProgress);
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
            this.cureCompletePercent = ((this.cureRequirements == 0f) ? 0f : ((float)this.globalCureResearch / this.cureRequirements));
            // Held above zero so the development-stage reset above does not trigger on a freshly
            // started stage.
            this.cureCompletePercent = Mathf.Max(0.0001f, this.cureCompletePercent);
        }
        // Release setup runs once, guarded by cureFlag. It starts research from zero and locks the
        // techs that can no longer help.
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
        this.authLossInfectedList.Push(this.authLossInfectedActual);
        this.authLossDeadList.Push(this.authLossDeadActual);
        this.authLossOtherList.Push(this.authLossSpread);
        this.authLossComplianceList.Push(this.authLossCompliance);
        // Chance of a new death hotspot marker shrinks with the square of markers already placed,
        // and the divisor is held at 1 or more so early markers are not boosted. With 20 markers
        // placed the divisor is 20*20*0.01 = 4, so the raw chance is quartered before the fixed x4
        // below.
        this.deadBubbleChance = (this.estimatedDeathRate + 200f * this.globalDeadPerc) / Mathf.Max(1f, Mathf.Pow((float)this.numTotalDeadBubblesDNA, 2f) * 0.01f);
        this.deadBubbleChance *= 4f;
        if (this.preSimulate == 0 && this.deadBubbleChance > 0f)
        {
            this.turnsSinceDeadBubble++;
        }
        // A marker can appear only after 20 counted turns since the last attempt. The counter is
        // reset after any attempt, even if no country qualified.
        if (this.turnsSinceDeadBubble >= 20 && this.deadBubbleChance > ModelUtils.FloatRand(0f, 1f))
        {
            float num9 = 0f;
            LocalDisease localDisease6 = null;
            foreach (Country country4 in instance.countries)
            {
                LocalDisease localDisease5 = country4.GetLocalDisease(this);
                if (!localDisease5.IsColouredBubbleVisible())
                {
                    float num10 = localDisease5.deadPercWeeklyChange.Oldest();
                    // Relative growth of the death percentage against the oldest value in the
                    // weekly history. For example, an oldest value of 0.02 and a current 0.04 give
                    // 1.0, which passes the 0.5 threshold. An oldest value of zero yields 0, so
                    // countries with no past deaths never qualify.
                    float num11 = (num10 == 0f) ? 0f : ((localDisease5.deadPercent - num10) / num10);
                    // The lethality bar rises by 0.1 for each marker this country already has, so
                    // repeat markers need ever worse outbreaks. Checking current population above
                    // zero guards the division in the score below.
                    if (localDisease5.overflowLocalLethality > 0.4f + 0.1f * (float)localDisease5.numDeadBubbles && localDisease5.country.deadPopulation > 1000L && num11 > 0.5f && localDisease5.country.currentPopulation > 0L)
                    {
                        // Integer division of original by current population makes the weight step
                        // up only when a country has lost at least half its people. A ratio of 1.9
                        // still counts as 1, giving a factor of 2.
                        float num12 = localDisease5.overflowLocalLethality * (1f + (float)(localDisease5.country.originalPopulation / localDisease5.country.currentPopulation));
                        if (localDisease6 == null || num12 > num9)
                        {
                            localDisease6 = localDisease5;
                            num9 = num12;
                        }
                    }
                }
            }
            if (localDisease6 != null)
            {
                localDisease6.SpawnColoredBubble(Country.EGenericCountryFlag.DeadBubbleForCure);
                localDisease6.numDeadBubbles++;
                this.numTotalDeadBubbles++;
            }
            this.turnsSinceDeadBubble = 0;
        }
        if (this.preSimulate == 0)
        {
            foreach (Country country5 in instance.countries)
            {
                LocalDisease localDisease7 = this.GetLocalDisease(country5);
                if (!localDisease7.unrestActive)
                {
                    // Points come only from countries without unrest. They grow with public order
                    // above the government's level and fall as the share of recovered people
                    // rises. Countries without intelligence give 30% less.
                    float num13 = localDisease7.actualBaseInfluence * this.globalBaseInfluence * this.quarantineInfluence * Mathf.Pow(country5.publicOrder - country5.govPublicOrder, 0.3f) * (1f - country5.healthyRecoveredPercent);
                    if (base.HasFlag(Disease.EGenericDiseaseFlag.GeneStrategicFundraiser) && country5 == this.hqCountry && country5.infectedPercent <= 0f)
                    {
                        num13 *= 1.5f;
                    }
                    if (!localDisease7.hasIntel)
                    {
                        num13 *= 0.7f;
                    }
                    num13 *= 1f + 3f * Mathf.Max(this.globalDeadPerc, this.averageCountryDeadPerc);
                    num13 *= 0.8f;
                    this.influencePoints += num13;
                }
            }
        }
        // The payout turn is random: any turn number is divisible by 1, so a roll of 1 always
        // pays. Payouts stop once release is reached.
        if (this.preSimulate == 0 && this.turnNumber % ModelUtils.IntRand(1, 7) == 0 && this.vaccineStage != Disease.EVaccineProgressStage.VACCINE_RELEASE)
        {
            // A low infected share cuts stored points, down to 70% at most. The manufacturing
            // bonus and the later stages shrink them further. At least one point is always paid,
            // even from zero.
            float num14 = this.globalInfectedPerc / this.globalInfectedPercMAX;
            this.influencePoints *= Mathf.Min(1f, Mathf.Max(0.7f, num14));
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
        // Estimated fatality is dead / (dead + recovered) over countries with intelligence, capped
        // at 1. For example, 100 dead and 300 recovered give 0.25.
        float num15 = this.totalHealthyRecovered + this.totalDeadIntel;
        float num16 = this.totalDeadIntel;
        if (num16 > 0f)
        {
            this.estimatedDeathRate = Mathf.Min(1f, num16 / num15);
        }
        else
        {
            this.estimatedDeathRate = 0f;
        }
        // On-screen totals count only countries with intelligence, except the overall recovered
        // total.
        this.totalInfectedIntelGUI = (long)0;
        this.totalDeadIntelGUI = (long)0;
        this.totalHealthyRecoveredIntelGUI = (long)0;
        this.totalHealthyRecoveredGUI = (long)0;
        for (int m = 0; m < World.instance.countries.Count; m++)
        {
            Country country6 = World.instance.countries[m];
            LocalDisease localDisease8 = this.GetLocalDisease(country6);
            this.totalHealthyRecoveredGUI += country6.healthyRecoveredPopulation;
            if (localDisease8.hasIntel)
            {
                this.totalInfectedIntelGUI += localDisease8.infectedPopulation;
                this.totalHealthyRecoveredIntelGUI += country6.healthyRecoveredPopulation;
                this.totalDeadIntelGUI += country6.deadPopulation;
            }
        }
    }

    [GameEventFunction]
    public override void CreateInvestigationTeam()
    {
        Vampire vampire = Vampire.Create();
        vampire.actingDisease = this;
        vampire.currentCountry = this.hqCountry;
        vampire.vampireType = Vampire.VampireType.VT_TEAM;
        vampire.currentPosition = null;
        vampire.vampireHealth = 100f;
        if (this.vampHealthIncrease > 0f)
        {
            vampire.vampireHealthMax *= 1.1f;
        }
        vampire.vampireHealthMax = vampire.vampireHealth;
        Country country = this.hqCountry;
        // Falls back to the first country when there is no headquarters.
        if (country == null)
        {
            country = World.instance.countries[0];
        }
        LocalDisease localDisease = country.GetLocalDisease(this);
        localDisease.vampireBirthCount++;
        localDisease.hasTeam = true;
        this.vampires.Add(vampire);
        base.SetAbilityActive(EAbilityType.investigation_team.ToString());
        // In the cure tutorial, building the team completes step C10 once step C9 is done.
        if (CGameManager.IsTutorialGame && CGameManager.gameType == IGame.GameType.CureTutorial && TutorialSystem.IsModuleComplete("C9") && !TutorialSystem.IsModuleComplete("C10"))
        {
            TutorialSystem.CheckModule(() => true, "C10", false);
        }
    }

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

    [GameEventFunction]
    public override void CureAuthFallingPopup()
    {
        if (CGameManager.gameType == IGame.GameType.CureTutorial)
        {
            return;
        }
        string text;
        string text2;
        string category = "event_authority";
        int priority = 3;
        // Only the top authority loss reason is reported. Unknown reasons show no popup.
        Disease.AuthorityLoss authorityLoss = this.GetAuthorityLossReasons(0)[0];
        switch (authorityLoss.type)
        {
            case Disease.EAuthLoss.AUTH_LOSS_PANIC:
                text = "%s Panic hurts Authority";
                text2 = "Infected people are panicking about dying. Fund Response initiatives and lockdowns to reduce Infection";
                break;
            case Disease.EAuthLoss.AUTH_LOSS_DEATHS:
                text = "%s Fatality rate hurts Authority";
                text2 = "Too many dead people. Fund Response initiatives and lockdowns to reduce the Fatality rate";
                break;
            case Disease.EAuthLoss.AUTH_LOSS_SPREAD:
                text = "%s spread hurts Authority";
                text2 = "Too many countries infected. Use Quarantine measures to slow the spread";
                break;
            case Disease.EAuthLoss.AUTH_LOSS_COMPLIANCE:
                text = "Non-Compliance damaging Authority";
                text2 = "Too much Non-Compliance. Fund economic easing initiatives or disable Quarantine measures";
                break;
            default:
                return;
        }
        ParameterisedString message = new ParameterisedString(CLocalisationManager.GetText(text, CLocalisationManager.ETextType.EAllText, null), new string[]
        {
            "disease.name"
        });
        ParameterisedString description = new ParameterisedString(CLocalisationManager.GetText(text2, CLocalisationManager.ETextType.EAllText, null));
        World.instance.popupMessages.Add(new PopupMessage(category, message, CGameManager.GetDisplayDate(), description, this, null, PopupMessage.PopupType.Default));
        World.instance.AddNewsItem(new IGame.NewsItem(message, this, null, priority));
    }

    [GameEventFunction]
    public override void SetFungusInfectedFromCountry(Country c)
    {
        LocalDisease localDisease = this.GetLocalDisease(c);
        // Falls back to the origin country when no infected country is found.
        Country country = base.GetRandomInfectedCountry(c);
        if (country == null)
            country = this.nexus;

        localDisease.infectedFromCountry = country;
        localDisease.infectionMethod = Country.EInfectionMethod.IM_FUNGALSPORE;
    }

    [GameEventFunction]
    public override void CureVirusWarnDanger()
    {
        foreach (Country country in World.instance.countries)
        {
            LocalDisease localDisease = this.GetLocalDisease(country);
            localDisease.compliancePercMod += ModelUtils.FloatRand(0.09f, 0.11f);
        }
    }

    [GameEventFunction]
    public override void CureComboCooperation()
    {
        foreach (Country country in World.instance.countries)
        {
            LocalDisease localDisease = this.GetLocalDisease(country);
            localDisease.compliancePercMod += ModelUtils.FloatRand(0.01f, 0.05f);
        }
    }

    [GameEventFunction]
    public override void CureComboSnitches()
    {
        foreach (Country country in World.instance.countries)
        {
            LocalDisease localDisease = this.GetLocalDisease(country);
            float value = ModelUtils.FloatRand(0.01f, 0.05f);
            // The compliance cap rises by half the roll, at most 1. Compliance rises by the full
            // roll but stays within the new cap.
            localDisease.complianceMAX = Mathf.Min(localDisease.complianceMAX + value / 2f, 1f);
            localDisease.compliance = Mathf.Min(localDisease.compliance + value, localDisease.complianceMAX);
        }
    }
}
