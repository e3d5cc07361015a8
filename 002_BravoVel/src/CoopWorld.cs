/// <summary>
/// The world of a co-op game: two CoopDiseases against humanity. The days run as in versus, on
/// co-op country records (CoopCountryData) whose public order the partners set together; the
/// game is won together once humanity is gone and lost together once both diseases are wiped out.
/// </summary>
public class CoopWorld : MPWorld
{
    public override Disease CreateDisease() { return new CoopDisease(); }

    public override Country CreateCountry() { return new MPCountry { mData = new CoopCountryData() }; }

    /// <summary>The winner named is the partner with the larger share of the world.</summary>
    protected override void CheckGameEnd()
    {
        if (diseases.TrueForAll(IsWipedOut))
        {
            EndGame(null);
        }
        else if (GetTotalHealthy() < 1 && GetTotalInfected() < 3)
        {
            EndGame(Best((a, b) => ((MPDisease)a).currentScore > ((MPDisease)b).currentScore));
        }
    }
}
