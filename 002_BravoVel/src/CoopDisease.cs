/// <summary>
/// One partner's disease in a co-op game. It runs on the multiplayer model (MPDisease); its
/// currentScore is its share of what the partners hold together, and playerName is the name of
/// the player it belongs to. Its local diseases are CoopLocalDiseases.
/// </summary>
public class CoopDisease : MPDisease
{
    public string playerName { get; set; }

    protected override MPLocalDisease NewLocalDisease() { return new CoopLocalDisease(); }
}
