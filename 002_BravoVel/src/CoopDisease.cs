/// <summary>
/// One partner's disease in a co-op game. It runs on the multiplayer model (MPDisease); its
/// currentScore is its share of what the partners hold together, and playerName is the name of
/// the player it belongs to.
/// </summary>
public class CoopDisease : MPDisease
{
    public string playerName { get; set; }
}
