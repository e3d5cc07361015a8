using UnityEngine;

/// <summary>The opponent's slot in the lobby; one of its panels shows what the opponent is doing.</summary>
public class LobbyPlayerOpponentSlotUI : LobbyPlayerBaseSlotUI
{
	public GameObject readyInfo;
	public GameObject editingInfo;
	public GameObject searchingInfo;
	public GameObject preFriendInfo;
}
