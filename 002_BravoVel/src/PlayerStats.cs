using System.Reflection;
using Steamworks;

/// <summary>
/// The local player's lifetime statistics. Every public field is a user stat of the same name:
/// whole numbers are stored as int stats, the large lifetime totals as float stats. Quickest
/// times are in seconds of game time. The SP_DISEASE_ fields count the games played with each
/// disease.
/// </summary>
public class PlayerStats
{
    public long SP_Lifetime_Infected;
    public long SP_Lifetime_Killed;
    public long SP_Lifetime_Cured;
    public long SP_Lifetime_Zombies;
    public long SP_Lifetime_Apes;
    public long SP_Lifetime_Games_Won;
    public long SP_Lifetime_DNA_Spent;
    public long SP_Lifetime_Bubbles_Popped;
    public int SP_Quickest_Win;
    public int SP_Quickest_Loss;

    public long MP_VS_Lifetime_Infected;
    public long MP_VS_Lifetime_Killed;
    public long MP_VS_Lifetime_Cured;
    public long MP_VS_Lifetime_Games_Won;
    public long MP_VS_Lifetime_DNA_Spent;
    public long MP_VS_Lifetime_Bubbles_Popped;
    public int MP_VS_Quickest_Win;
    public int MP_VS_Quickest_Loss;

    public long MP_Coop_Lifetime_Infected;
    public long MP_Coop_Lifetime_Killed;
    public long MP_Coop_Lifetime_Cured;
    public long MP_Coop_Lifetime_Games_Won;
    public long MP_Coop_Lifetime_DNA_Spent;
    public long MP_Coop_Lifetime_Bubbles_Popped;
    public int MP_Coop_Quickest_Win;
    public int MP_Coop_Quickest_Loss;
    public int MP_Coop_BestScore_v4_0;
    public int MP_Coop_BestScore_v4_1;
    public int MP_Coop_BestScore_v4_2;

    public int MP_HighestRating = PlayerStatsDefault.DEFAULT_MP_RATING;

    public int SP_DISEASE_BACTERIA;
    public int SP_DISEASE_VIRUS;
    public int SP_DISEASE_FUNGUS;
    public int SP_DISEASE_PARASITE;
    public int SP_DISEASE_PRION;
    public int SP_DISEASE_NANO_VIRUS;
    public int SP_DISEASE_BIO_WEAPON;
    public int SP_DISEASE_NEURAX;
    public int SP_DISEASE_NECROA;
    public int SP_DISEASE_SIMIAN_FLU;
    public int SP_DISEASE_VAMPIRE;
    public int SP_DISEASE_FROZEN_VIRUS;
    public int SP_DISEASE_FAKE_NEWS;
    public int SP_DISEASE_XENOLITH_TYPE;

    /// <summary>Reads every field from the user stats; stats never set keep the field as it is.</summary>
    public void Load()
    {
        foreach (FieldInfo field in typeof(PlayerStats).GetFields())
        {
            if (field.FieldType == typeof(int))
            {
                int value;
                if (SteamUserStats.GetStat(field.Name, out value) && value != 0)
                {
                    field.SetValue(this, value);
                }
            }
            else if (field.FieldType == typeof(long))
            {
                float value;
                if (SteamUserStats.GetStat(field.Name, out value) && value != 0f)
                {
                    field.SetValue(this, (long)value);
                }
            }
        }
    }

    /// <summary>Writes every field to the user stats and stores them.</summary>
    public void Store()
    {
        foreach (FieldInfo field in typeof(PlayerStats).GetFields())
        {
            if (field.FieldType == typeof(int))
            {
                SteamUserStats.SetStat(field.Name, (int)field.GetValue(this));
            }
            else if (field.FieldType == typeof(long))
            {
                SteamUserStats.SetStat(field.Name, (float)(long)field.GetValue(this));
            }
        }
        SteamUserStats.StoreStats();
    }
}
