using UnityEngine;

/// <summary>The local player's slot in the lobby: the plague's name box and the button to edit the plague.</summary>
public class LobbyPlayerMySlotUI : LobbyPlayerBaseSlotUI
{
	public UIInput diseaseNameInput;
	public UIButton diseaseNameBtn;
	public UIButton editPlagueBtn;
}
