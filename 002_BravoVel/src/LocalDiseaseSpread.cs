using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Spread between countries, which the native libraries leave to managed code: vehicles along air
/// and sea routes, infection over land borders and the cure country's cure plane. Single player
/// and versus local diseases run it after their native country update.
/// </summary>
public static class LocalDiseaseSpread
{
    /// <summary>
    /// Turns the cure country waits between two cure planes.
    /// </summary>
    public const int BLUE_PLANE_INTERVAL = 21;

    /// <summary>A day's spread out of the local disease's country: routes, land, then the cure plane.</summary>
    public static void FromCountry(LocalDisease ld)
    {
        Country country = ld.country;
        if (country.hasAirports)
            AlongRoutes(ld, country.airRoutes, false);
        if (country.hasPorts)
            AlongRoutes(ld, country.seaRoutes, true);
        OverLand(ld);
        CurePlane(ld);
    }

    /// <summary>
    /// Each route builds up fractional departures from the source's living share and severity; a
    /// vehicle leaves for each whole unit and may carry 1 to 10 infected. Rare 1% and 5% rolls
    /// multiply the carry chance by 5000 and 100. Routes with a closed end send nothing.
    /// </summary>
    public static void AlongRoutes(LocalDisease ld, IList<TravelRoute> routes, bool sea)
    {
        Disease disease = ld.disease;
        for (int i = 0; i < routes.Count; i++)
        {
            TravelRoute r = routes[i];
            if (!r.initialised)
            {
                // A random start phase keeps routes from all firing on the same turn.
                r.currentTime = ModelUtils.FloatRand(-1f, 1f);
                r.forward = ModelUtils.IntRand(0, 10) > 5;
                r.initialised = true;
            }
            if (ModelUtils.IntRand(0, 100) < 80)
                r.forward = !r.forward;

            Country source = r.forward ? r.source : r.destination;
            Country destination = r.forward ? r.destination : r.source;
            if (source == null || destination == null)
                continue;
            LocalDisease lsr = source.GetLocalDisease(disease);
            LocalDisease lds = destination.GetLocalDisease(disease);
            bool open = sea ? lsr.ArePortsOpen() && lds.ArePortsOpen() : lsr.AreAirportsOpen() && lds.AreAirportsOpen();
            if (!open || source.originalPopulation <= 0)
                continue;

            r.currentTime += r.frequency * source.currentPopulation / source.originalPopulation * (1 - lsr.localSeverity / 100);
            if (r.currentTime < 1f)
                continue;
            r.currentTime -= 1f;

            Vehicle v = Vehicle.Create();
            v.type = sea ? Vehicle.EVehicleType.Boat : Vehicle.EVehicleType.Airplane;
            v.subType = Vehicle.EVehicleSubType.Normal;
            v.SetRoute(source, destination);
            float rate = sea ? disease.globalSeaRate * disease.seaTransmission : disease.globalAirRate * disease.airTransmission;
            float carry = 100f * ((float)lsr.infectedPopulation / source.originalPopulation) * rate * ModelUtils.FloatRand(0.1f, 2f) * (ModelUtils.IntRand(0, 100) < 1 ? 5000 : (ModelUtils.IntRand(0, 100) < 5 ? 100 : 1));
            if (carry >= Mathf.Max((sea ? 10f : 12f) - lds.localInfectiousness / 10, 1f))
                v.AddInfected(disease, ModelUtils.IntRand(1, 10));
            World.instance.AddVehicle(v);
        }
    }

    /// <summary>
    /// While nobody here is infected, each infected neighbour may pass on 1 to 10 infected. The
    /// chance grows with its infected share and both border values and falls as this country's
    /// infectiousness drops; World.landRoutesMult gates it.
    /// </summary>
    public static void OverLand(LocalDisease ld)
    {
        if (ld.infectedPopulation >= 1)
            return;
        Disease disease = ld.disease;
        Country.EPopulationType healthy = disease.diseaseType == Disease.EDiseaseType.SIMIAN_FLU ? Country.EPopulationType.HEALTHY_SUSCEPTIBLE : Country.EPopulationType.HEALTHY;
        foreach (Country n in ld.country.neighbours)
        {
            LocalDisease other = n.GetLocalDisease(disease);
            if (other.infectedPopulation < 1 || n.originalPopulation <= 0)
                continue;
            float borderFactor = other.borderStatusValue * ld.borderStatusValue;
            if (100f * ((float)other.infectedPopulation / n.originalPopulation) * borderFactor * ModelUtils.FloatRand(0f, 2f) * (ModelUtils.IntRand(0, 100) < 1 ? 1000 : 1) >= Mathf.Max(13f - ld.localInfectiousness, 1f)
                && World.instance.landRoutesMult > ModelUtils.IntRand(0, 100))
            {
                ld.country.TransferPopulation(ModelUtils.IntRand(1, 10), healthy, disease, Country.EPopulationType.INFECTED);
            }
        }
    }

    /// <summary>
    /// The cure country sends a cure plane to a random infected country at most once every
    /// BLUE_PLANE_INTERVAL turns, once awareness passes 0.5, more often the more people are
    /// infected or dead and the higher the global priority.
    /// </summary>
    public static void CurePlane(LocalDisease ld)
    {
        Disease disease = ld.disease;
        Country country = ld.country;
        if (country != disease.superCureCountry)
            return;
        ld.turnsSinceBluePlane++;
        World w = World.instance;
        if (ld.turnsSinceBluePlane > BLUE_PLANE_INTERVAL
            && disease.globalAwareness > 0.5f
            && country.publicOrder > 0f
            && ModelUtils.FloatRand(0f, 1.3f) < ((float)disease.totalInfected + (float)disease.totalDead * 2) / w.totalPopulation * disease.globalPriority / 100f)
        {
            ld.turnsSinceBluePlane = 0;
            Country target = disease.GetRandomInfectedCountry(country);
            if (target != null)
            {
                Vehicle v = Vehicle.Create();
                v.type = Vehicle.EVehicleType.Airplane;
                v.subType = Vehicle.EVehicleSubType.Cure;
                v.actingDisease = disease;
                v.SetRoute(country, target);
                w.AddVehicle(v);
            }
        }
    }
}
