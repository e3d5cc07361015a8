/*
 * Holds the settings of one multiplayer game and turns them into string key/value lobby data.
 * GetEmptyLobbyData supplies a placeholder set that uses -1 and the Invalid game type as sentinel
 * values.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using BravoVel;

[Serializable]
public class GameParameters
{
	public string hostPlayerID = string.Empty;
    public int multiplayerGameVersion = 0;
    public int numberOfPlayers = 2;
    public string lobbyID = string.Empty;
	public INetwork.FriendMode friendMode = INetwork.FriendMode.Private;
	public IGame.GameType gameType = IGame.GameType.VersusMP;
	/// <summary>
	/// NonSerialized keeps the search timeout out of serialized copies, and neither lobby
	/// dictionary carries it.
	/// </summary>
	[NonSerialized] public int gameSearchTimeout = 5;
    public int playerRating = 0;
    public int gameDifficulty = 0;
	
    public static IDictionary<string, string> GetEmptyLobbyData()
    {
		return new Dictionary<string, string>() {
            { "hostPlayerID", "" },
			{ "friendMode", INetwork.FriendMode.Private.ToString() },
			{ "multiplayerGameVersion", "-1" },
			{ "numberOfPlayers", "-1" },
			{ "multiplayerGameType", ((int)IGame.GameType.Invalid).ToString() },
            { "gameDifficulty", ((int)0).ToString() }
        };
    }
	
	/// <summary>
	/// The two enums are written differently: friendMode as its name and gameType as its integer
	/// value, so readers must parse each to match. playerRating appears here but not in the empty
	/// set.
	/// </summary>
	public IDictionary<string, string> GetLobbyData()
	{
		return new Dictionary<string, string>()
		{
			{ "hostPlayerID", hostPlayerID },
			{ "friendMode", friendMode.ToString() },
			{ "multiplayerGameVersion", multiplayerGameVersion.ToString() },
			{ "numberOfPlayers", numberOfPlayers.ToString() },
            { "playerRating", playerRating.ToString() },
			{ "multiplayerGameType", ((int)gameType).ToString() },
            { "gameDifficulty", ((int)gameDifficulty).ToString() }
		};
	}
}
