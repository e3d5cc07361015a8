/// <summary>
/// Who receives an RPC: every player including the sender, every other player, or one player.
/// </summary>
public enum RPCTarget
{
    All,
    Others,
    Player
}
