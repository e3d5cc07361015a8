/// <summary>
/// A technology evolved (evolved true) or devolved by a disease.
/// </summary>
public class TechHistory : History
{
    public string id { get; private set; }
    public bool evolved { get; set; }

    public TechHistory(string id, bool evolved, int turn, int sort, Disease disease) : base(turn, sort, disease)
    {
        this.id = id;
        this.evolved = evolved;
    }
}
