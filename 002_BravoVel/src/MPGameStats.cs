/*
 * Computes multiplayer end-of-game counts for one disease against a rival, and in co-op games
 * takes genetic domination from the disease's score.
 */
using UnityEngine;

public class MPGameStats : GameStats
{
    public ulong totalUninfected;

    public ulong totalShared;

    public ulong totalSingleInfected;

    public ulong totalUncontrolledInfected;

    public MPGameStats(Disease disease, Disease other = null) : base(disease, other)
    {
        // Without a rival, the base stats still stand but all four counts here stay at zero.
        if (other == null)
        {
            Debug.LogError("other disease is null");
            return;
        }
        ulong otherUncontrolledInfected = (ulong)other.GetCurrentTotalUncontrolledInfected();
        // Clamping keeps the unsigned subtraction below from wrapping. For example, a rival count
        // of 1500 against 1000 controlled becomes 1000, leaving zero single-infected.
        if (otherUncontrolledInfected > (ulong)disease.totalControlledInfected)
        {
            otherUncontrolledInfected = (ulong)disease.totalControlledInfected;
        }
        totalUninfected = (ulong)disease.totalUninfected;
        totalUncontrolledInfected = (ulong)disease.GetCurrentTotalUncontrolledInfected();
        totalShared = totalUncontrolledInfected + otherUncontrolledInfected;
        totalSingleInfected = (ulong)disease.totalControlledInfected - otherUncontrolledInfected;
        if (CGameManager.IsCoopMPGame)
        {
            geneticDomination = ((CoopDisease)disease).currentScore;
        }
    }
}
