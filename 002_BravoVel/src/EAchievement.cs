/// <summary>Achievements; the names are the user-stat achievement ids.</summary>
public enum EAchievement
{
    A_BottleSmasher,
    A_iwillfindyou,
    A_onTheFence,
    A_luckofthedevil,
    A_thetraveller,
    A_heartofdarkness,
    A_batmobile,
    A_OutbreakSurvivor,
    A_OutbreakVeteran,
    A_OutbreakLegend
}
