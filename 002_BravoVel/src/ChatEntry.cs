/// <summary>
/// Plain record of one chat message: id, sender, text, creation time.
/// </summary>
public class ChatEntry
{
    public int id;

    public IPlayerInfo player;

    public string message;

    public float createdAt;
}
