using System.Collections.Generic;

/// <summary>
/// One page of a multiplayer leaderboard; isLoaded turns true once the web service has filled it.
/// </summary>
public class MultiplayerRankingsPage
{
    public int index;
    public bool isLoaded;
    public List<MultiplayerRankingsEntry> entries = new List<MultiplayerRankingsEntry>();
}
