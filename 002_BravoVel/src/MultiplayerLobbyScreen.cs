using UnityEngine;

/// <summary>
/// The multiplayer lobby page of the main menu, for the game type picked on the mode page. It
/// holds the lobby's state and its slot and status panels; a lobby opens at its entrance.
/// </summary>
public class MultiplayerLobbyScreen : IGameSubScreen
{
	/// <summary>The lobby's progress from entering to the game starting.</summary>
	public enum UIState
	{
		Init,
		LobbyEntrance,
		SearchingForPlayers,
		ConnectingToFriend,
		WaitingForFriends,
		PlayersReadied,
		WaitingToStart,
		StartingGame,
		StartingPractice
	}

	public static MultiplayerLobbyScreen instance;

	[Header("Panels")]
	public MonoBehaviour myPlayerSlotUI;
	public MonoBehaviour opponentPlayerSlotUI;
	public MonoBehaviour gameModeStatusUI;
	public UILabel activeGamesLabel;

	private UIState currentUIState = UIState.Init;

	/// <summary>Versus or co-op, as picked on the mode page.</summary>
	public IGame.GameType gameType { get; private set; } = IGame.GameType.VersusMP;

	public override void Initialise()
	{
		base.Initialise();
		instance = this;
	}

	public void SetGameType(IGame.GameType type)
	{
		gameType = type;
	}

	public override void SetActive(bool b)
	{
		Accessibility.AccessibilityMgr.OnScreenSetActive(this, b);
		if (b)
		{
			instance = this;
			currentUIState = UIState.LobbyEntrance;
		}
		base.SetActive(b);
		if (b && activeGamesLabel != null)
		{
			activeGamesLabel.text = CLocalisationManager.GetText(CGameManager.GetGameModeName(gameType));
		}
		if (!b)
		{
			currentUIState = UIState.Init;
		}
	}
}
