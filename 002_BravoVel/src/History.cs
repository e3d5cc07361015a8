/// <summary>
/// One entry of a multiplayer match's evolution log: what a disease did on which day. sort is the
/// entry's position in the world's log, so sorting by it restores the order things happened in.
/// </summary>
public abstract class History
{
    public Disease disease { get; private set; }
    public int turn { get; private set; }
    public int sort { get; private set; }

    protected History(int turn, int sort, Disease disease)
    {
        this.turn = turn;
        this.sort = sort;
        this.disease = disease;
    }
}
