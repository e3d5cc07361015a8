using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The world of a versus game: two MPDiseases race to wipe out humanity. Each day both diseases
/// update, their share of the world (currentScore) is worked out, and the end of the game is
/// checked (CheckGameEnd). allHistory logs every evolution and ability use of both players in order.
/// </summary>
public class MPWorld : World
{
    /// <summary>No end is checked before this day, so a slow start cannot end the game.</summary>
    protected const int FIRST_END_CHECK_DAY = 10;

    public List<History> allHistory = new List<History>();

    public override Disease CreateDisease() { return new MPDisease(); }

    public override Country CreateCountry() { return new MPCountry(); }

    /// <summary>
    /// Hands both diseases' data to the native library, applies the technologies evolved before
    /// that (they wait in preload), and finds each disease's super cure country.
    /// </summary>
    public override void StartSimulation()
    {
        List<MPDiseaseData> data = new List<MPDiseaseData>();
        foreach (Disease disease in diseases)
        {
            MPDisease mpDisease = disease as MPDisease;
            if (mpDisease != null)
            {
                data.Add(mpDisease.mData);
            }
        }
        MPDiseaseExternal.SetDiseases(data.ToArray());

        foreach (Disease disease in diseases)
        {
            List<Technology> waiting = new List<Technology>(disease.preload);
            disease.preload.Clear();
            foreach (Technology tech in waiting)
            {
                disease.ApplyEvolveTech(tech, true);
            }
            if (disease.diseaseType != Disease.EDiseaseType.VAMPIRE && disease.diseaseType != Disease.EDiseaseType.XENOLITH_TYPE)
            {
                disease.FindSuperCureCountry();
            }
        }
    }

    public override void DoGameUpdate(int turn)
    {
        DiseaseTurn = turn;
        if (gameEnded)
        {
            if (turnsUntilGameEnd > 0)
            {
                turnsUntilGameEnd--;
            }
            return;
        }
        foreach (Disease disease in diseases)
        {
            disease.turnNumber = turn;
            disease.GameUpdate();
            if (disease.mutatedThisTurn)
            {
                EvolveRandomTech(disease, null, null);
            }
            if (disease.Mission != null)
            {
                MapModsCommon.OnDiseaseSimulate(disease);
            }
        }
        UpdateScores();
        if (turn > FIRST_END_CHECK_DAY)
        {
            CheckGameEnd();
        }
    }

    /// <summary>
    /// Each disease's score is its share, in percent, of all the people the diseases control or
    /// have killed: 300 against 100 scores 75 and 25.
    /// </summary>
    protected void UpdateScores()
    {
        long total = 0;
        foreach (Disease disease in diseases)
        {
            total += Hold(disease);
        }
        foreach (Disease disease in diseases)
        {
            MPDisease mpDisease = disease as MPDisease;
            if (mpDisease != null)
            {
                mpDisease.currentScore = total > 0 ? Mathf.RoundToInt(100f * Hold(disease) / total) : 0;
            }
        }
    }

    private static long Hold(Disease disease)
    {
        return disease.GetCurrentTotalControlledInfected() + disease.GetCurrentTotalKilled();
    }

    /// <summary>A disease is out once it has nobody infected left and no zombies to carry on.</summary>
    protected static bool IsWipedOut(Disease disease)
    {
        return disease.totalInfected < 1 && disease.totalZombie < 1;
    }

    /// <summary>
    /// One disease wiped out: the other wins. Both wiped out (both cured, say): the one holding the
    /// larger share wins, as the end screen shows it. Nobody healthy and almost nobody infected:
    /// the disease that killed more wins.
    /// </summary>
    protected virtual void CheckGameEnd()
    {
        List<Disease> alive = diseases.FindAll(d => !IsWipedOut(d));
        if (alive.Count == 0)
        {
            EndGame(Best((a, b) => ((MPDisease)a).currentScore > ((MPDisease)b).currentScore));
        }
        else if (alive.Count == 1 && diseases.Count > 1)
        {
            EndGame(alive[0]);
        }
        else if (GetTotalHealthy() < 1 && GetTotalInfected() < 3)
        {
            EndGame(Best((a, b) => a.GetCurrentTotalKilled() > b.GetCurrentTotalKilled()));
        }
    }

    /// <summary>The disease that beats every other by better(candidate, best so far).</summary>
    protected Disease Best(System.Func<Disease, Disease, bool> better)
    {
        Disease best = null;
        foreach (Disease disease in diseases)
        {
            if (best == null || better(disease, best))
            {
                best = disease;
            }
        }
        return best;
    }

    protected void EndGame(Disease winningDisease)
    {
        winner = winningDisease;
        gameWon = winningDisease != null;
        gameEnded = true;
        turnsUntilGameEnd = 0;
        if (winningDisease != null)
        {
            ShowGameEndMessage(winningDisease);
        }
    }

    /// <summary>
    /// Abilities cost DNA and are logged; a horde walks zombies to a neighbour. The worm plane (the versus unscheduled flight) carries
    /// infected between two countries; immune shock, benign mimic and the flight start their
    /// effect counters in the target country; the boosts act at once; a nuke flies a missile.
    /// </summary>
    public override void UseActiveAbility(EAbilityType abilityType, Disease disease, IList<Vector3> positions, IList<Country> targetCountries, long presetInt = -1)
    {
        MPDisease mpDisease = disease as MPDisease;
        bool used = true;
        Country target = targetCountries.Count > 0 ? targetCountries[targetCountries.Count - 1] : null;
        MPLocalDisease local = target != null ? target.GetLocalDisease(disease) as MPLocalDisease : null;
        switch (abilityType)
        {
            case EAbilityType.neurax:
            {
                Vehicle plane = Vehicle.Create();
                plane.type = Vehicle.EVehicleType.Airplane;
                plane.subType = Vehicle.EVehicleSubType.Neurax;
                plane.actingDisease = disease;
                plane.SetRoute(targetCountries[0], targetCountries[1], positions[0], positions[1]);
                LocalDisease from = targetCountries[0].GetLocalDisease(disease);
                int carried = presetInt >= 0 ? (int)Mathf.Min(presetInt, int.MaxValue)
                    : Mathf.FloorToInt(Mathf.Min(from.infectedPercent * ModelUtils.IntRand(5, 1000) + 4, from.infectedPopulation / 4));
                plane.AddInfected(disease, carried);
                if (local != null && mpDisease != null)
                {
                    local.mData.unscheduledFlightCounter = mpDisease.unscheduledCounterMax;
                }
                if (!CGameManager.game.IsReplayActive)
                {
                    CGameManager.game.ReplayData.AddEvent(ReplayData.ReplayEventType.NEURAX_PLANE, DiseaseTurn, eventTurn, disease, targetCountries[0].id + ":" + targetCountries[1].id + ":" + carried);
                }
                AddVehicle(plane);
                break;
            }
            case EAbilityType.immune_shock:
                if (local != null && mpDisease != null)
                {
                    local.mData.immuneShockCounter = mpDisease.immuneShockCounterMax;
                }
                break;
            case EAbilityType.benign_mimic:
                if (local != null && mpDisease != null)
                {
                    local.mData.benignMimicCounter = mpDisease.benignCounterMax;
                }
                break;
            case EAbilityType.infect_boost:
                // A tenth of the country's healthy people are infected at once.
                if (target != null)
                {
                    target.TransferPopulation(Mathf.Floor(target.healthyPopulation * 0.1f), Country.EPopulationType.HEALTHY, disease, Country.EPopulationType.INFECTED);
                }
                break;
            case EAbilityType.lethal_boost:
                // A tenth of the disease's infected in the country die at once.
                if (local != null)
                {
                    target.TransferPopulation(Mathf.Floor(local.infectedPopulation * 0.1f), Country.EPopulationType.INFECTED, disease, Country.EPopulationType.DEAD);
                }
                break;
            case EAbilityType.zombie_horde:
                LaunchZombieHorde(disease, positions, targetCountries, presetInt).actingDisease = disease;
                break;
            case EAbilityType.nuke:
            {
                Vehicle missile = Vehicle.Create();
                missile.type = Vehicle.EVehicleType.Missile;
                missile.subType = Vehicle.EVehicleSubType.Nuke;
                missile.actingDisease = disease;
                missile.SetRoute(targetCountries[0], targetCountries[targetCountries.Count - 1], positions[0], positions[positions.Count - 1]);
                AddVehicle(missile);
                // The next launch needs a new countdown.
                disease.nukeTimer = -1;
                break;
            }
            case EAbilityType.create_colony:
                target.GetLocalDisease(disease).CreateApeColony(positions[0]);
                break;
            case EAbilityType.rampage:
                target.GetLocalDisease(disease).UseApeRampage();
                break;
            case EAbilityType.castle:
                target.GetLocalDisease(disease).CreateCastle(positions[0]);
                break;
            default:
                used = false;
                Debug.LogWarning("Ability " + abilityType + " has no effect in a multiplayer game");
                break;
        }
        if (used)
        {
            // The HUD launches the unscheduled flight as the worm plane.
            EAbilityType paidType = abilityType == EAbilityType.neurax ? EAbilityType.unscheduled_flight : abilityType;
            disease.SpendEvoPoints(CGameManager.GetActiveAbilityCost(paidType, disease));
            disease.RecordActiveAbilityUse(paidType);
        }
    }

    public override void Clear()
    {
        base.Clear();
        allHistory.Clear();
        MPDiseaseExternal.SetDiseases(null);
    }
}
