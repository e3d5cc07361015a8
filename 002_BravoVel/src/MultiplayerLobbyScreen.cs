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

	/// <summary>Practice against the computer: the lobby waits for the player to start the match.</summary>
	public void ClickPracticeMatch()
	{
		currentUIState = UIState.StartingPractice;
	}

	/// <summary>
	/// Starts the practice game of the lobby's type offline, the player's disease in the first slot
	/// and the computer's in the second, and opens the start country choice as single player does.
	/// </summary>
	public void StartPracticeMatch()
	{
		if (currentUIState != UIState.StartingPractice)
		{
			return;
		}
		currentUIState = UIState.StartingGame;
		CNetworkManager.CreateNetwork().SetIsOfflineGame(true);
		CGameManager.InitialiseGame(gameType);
		IGame game = CGameManager.game;
		game.CreateGame();
		game.AddDisease(CLocalisationManager.GetText("MP_Practice_Your_Plague"), Disease.EDiseaseType.BACTERIA);
		game.AddDisease(CLocalisationManager.GetText("MP_Practice_Computer_Plague"), Disease.EDiseaseType.BACTERIA);
		game.ConnectGameSession();
		CInterfaceManager.instance.SetupOnlineGame();
		CUIManager ui = CUIManager.instance;
		ui.SetupScreens();
		ui.ClearHistory();
		ui.SetActiveScreen(ui.GetModeScreen("CountrySelect"));
	}
}
