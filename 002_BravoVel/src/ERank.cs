/// <summary>
/// Which leaderboard entries are asked for: everybody, the player's friends, or around the player.
/// </summary>
public enum ERank
{
	Global,
	Friends,
	User
}
