using UnityEngine;

/// <summary>A player's slot in the multiplayer lobby; its header names the player.</summary>
public class LobbyPlayerBaseSlotUI : MonoBehaviour
{
	public UILabel headerLabel;
}
