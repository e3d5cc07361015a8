using UnityEngine;

/// <summary>
/// A two-player co-op game: both diseases fight humanity together, they win or lose together and
/// see each other's infection everywhere. Runs like the versus game; the partners also see each
/// other's start country while it is being picked.
/// </summary>
public class CooperativeGame : MultiplayerGame
{
    protected override World CreateWorld()
    {
        return new CoopWorld();
    }

    /// <summary>The partner's name goes with their disease, for texts that mention it.</summary>
    protected override void OnDiseaseAdded(Disease disease, IPlayerInfo player)
    {
        base.OnDiseaseAdded(disease, player);
        CoopDisease coopDisease = disease as CoopDisease;
        if (coopDisease != null)
        {
            coopDisease.playerName = player != null ? player.name : disease.name;
        }
    }

    /// <summary>Tells the partner which country this player is looking at as a start.</summary>
    public void SendIntentCountry(string countryID, Vector3 position)
    {
        Send("ReceiveIntentCountry", countryID, position);
    }

    /// <summary>Tells the partner where this player has placed their start.</summary>
    public void SendSelectedCountry(string countryID, Vector3 position)
    {
        Send("ReceiveSelectedCountry", countryID, position);
    }

    protected void ReceiveIntentCountry(string countryID, Vector3 position)
    {
        Country country = world.GetCountry(countryID);
        if (country != null && CCountrySelect.instance != null)
        {
            CCountrySelect.instance.OnP2PreselectCountry(country, position);
        }
    }

    protected void ReceiveSelectedCountry(string countryID, Vector3 position)
    {
        Country country = world.GetCountry(countryID);
        if (country != null && CCountrySelect.instance != null)
        {
            CCountrySelect.instance.OnP2FullySelectCountry(country, position);
        }
    }

    /// <summary>Partners share everything they know.</summary>
    public override bool CanSeeDots(Country country)
    {
        return true;
    }

    protected override bool IsWin(Disease mine)
    {
        return world.gameWon;
    }

    /// <summary>
    /// Co-op totals, quickest games and the best score on this difficulty (PlayerStats, stored
    /// first), then games played and, after a win, the next co-op gene and disease.
    /// </summary>
    protected override void RecordPlayerStats(IPlayerInfo me, Disease mine, bool won, CUIManager.Unlock unlock)
    {
        PlayerStats stats = me.playerStats;
        RecordTotals(mine, won, ref stats.MP_Coop_Lifetime_Infected, ref stats.MP_Coop_Lifetime_Killed, ref stats.MP_Coop_Lifetime_Cured, ref stats.MP_Coop_Lifetime_DNA_Spent,
            ref stats.MP_Coop_Lifetime_Bubbles_Popped, ref stats.MP_Coop_Lifetime_Games_Won, ref stats.MP_Coop_Quickest_Win, ref stats.MP_Coop_Quickest_Loss);
        int score = (int)Mathf.Min(int.MaxValue, mine.GetScore(won, false));
        switch ((int)Difficulty)
        {
            case 0:
                stats.MP_Coop_BestScore_v4_0 = Mathf.Max(stats.MP_Coop_BestScore_v4_0, score);
                break;
            case 1:
                stats.MP_Coop_BestScore_v4_1 = Mathf.Max(stats.MP_Coop_BestScore_v4_1, score);
                break;
            case 2:
                stats.MP_Coop_BestScore_v4_2 = Mathf.Max(stats.MP_Coop_BestScore_v4_2, score);
                break;
        }
        me.StorePlayerStats();
        me.IncrementStat("MP_Coop_GamesPlayed");
        if (won)
        {
            UnlockNextDisease(me, mine.diseaseType, IGame.GameType.CoopMP, unlock);
        }
    }
}
