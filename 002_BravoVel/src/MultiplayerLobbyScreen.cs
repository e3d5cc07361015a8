using System;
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

	/// <summary>Seconds a player has to edit their plague once an opponent is found; then they are readied.</summary>
	public const int EDITING_DURATION_SECS = 60;

	public static MultiplayerLobbyScreen instance;

	[Header("Panels")]
	public LobbyPlayerMySlotUI myPlayerSlotUI;
	public LobbyPlayerOpponentSlotUI opponentPlayerSlotUI;
	public LobbyGameModeStatusUI gameModeStatusUI;
	public LobbyPlagueEditorUI plagueEditorUI;
	public UILabel activeGamesLabel;

	private UIState currentUIState = UIState.Init;

	/// <summary>The settings of the lobby searched for or hosted.</summary>
	private GameParameters lobbyParams;

	private bool hasMeReadied;

	/// <summary>Whether the match waiting to start is a practice against the computer.</summary>
	private bool isAIGame;

	private DateTime startEditingCountdownTimeStamp = DateTime.MaxValue;

	/// <summary>Versus or co-op, as picked on the mode page.</summary>
	public IGame.GameType gameType = IGame.GameType.VersusMP;

	private static CNetworkSteam.SteamLobbyHandler LobbyHandler
	{
		get { return ((CNetworkSteam)CNetworkManager.network).LobbyHandler; }
	}

	public override void Initialise()
	{
		base.Initialise();
		instance = this;
		LobbyGameModeStatusUI status = gameModeStatusUI;
		EventDelegate.Add(status.quickMatchButton.onClick, PressQuickMatch);
		EventDelegate.Add(status.inviteFriendButton.onClick, InviteFriend);
		EventDelegate.Add(status.sendInviteButton.onClick, ShowInviteDialogue);
		EventDelegate.Add(status.cancelSearchButton.onClick, CancelFromLobby);
		EventDelegate.Add(status.quitGameButton.onClick, CancelFromLobby);
		EventDelegate.Add(status.backToMenuButton.onClick, PressGoBack);
		EventDelegate.Add(myPlayerSlotUI.editPlagueBtn.onClick, EditPlague);
		EventDelegate.Add(status.p1StatusToggle.onChange, () => hasMeReadied = status.p1StatusToggle.value);
		plagueEditorUI.gameObject.SetActive(false);
	}

	public void SetGameType(IGame.GameType type)
	{
		gameType = type;
	}

	/// <summary>Searches for an opponent of this game type; Steam hosts a public lobby to wait in meanwhile.</summary>
	public void PressQuickMatch()
	{
		lobbyParams = new GameParameters { gameType = gameType };
		LobbyHandler.FindLobby(lobbyParams);
		SetUIState(UIState.SearchingForPlayers);
	}

	/// <summary>Hosts a friends-only lobby and waits for a friend to be invited.</summary>
	public void InviteFriend()
	{
		lobbyParams = new GameParameters { gameType = gameType, friendMode = INetwork.FriendMode.Friends };
		LobbyHandler.CreateLobby(lobbyParams);
		SetUIState(UIState.WaitingForFriends);
	}

	/// <summary>Steam's invite dialog; with no friends to invite, the player is told so.</summary>
	public void ShowInviteDialogue()
	{
		if (((CNetworkSteam)CNetworkManager.network).GetAllFriends().Count == 0)
		{
			CUIManager.instance.redConfirmOverlay.ShowLocalised("MP_Invite_No_Friends_Title", "MP_Invite_No_Friends_Text", null, "OK");
			return;
		}
		LobbyHandler.ShowInviteDialog();
	}

	/// <summary>Stops the search or leaves the lobby, back at the lobby's entrance.</summary>
	public void CancelFromLobby()
	{
		LobbyHandler.Leave();
		SetUIState(UIState.LobbyEntrance);
	}

	/// <summary>Leaves the lobby page for the mode page.</summary>
	public void PressGoBack()
	{
		CUIManager.instance.GoBack();
	}

	/// <summary>Going back closes the plague editor, else leaves the lobby, else the page.</summary>
	protected override void Back()
	{
		if (plagueEditorUI.isActive)
		{
			FinishEditPlague();
		}
		else if (currentUIState == UIState.LobbyEntrance)
		{
			PressGoBack();
		}
		else
		{
			CancelFromLobby();
		}
	}

	/// <summary>Opens the plague editor over the lobby, for the lobby's game type.</summary>
	public void EditPlague()
	{
		plagueEditorUI.gameType = gameType;
		plagueEditorUI.SetActive(true);
	}

	/// <summary>Closes the plague editor, back to the lobby.</summary>
	public void FinishEditPlague()
	{
		plagueEditorUI.SetActive(false);
		Accessibility.AccessibilityMgr.OnScreenSetActive(this, true);
	}

	/// <summary>The name typed for the plague, else the name of its disease type.</summary>
	public string GetDiseaseName()
	{
		string typed = myPlayerSlotUI.diseaseNameInput.value;
		return string.IsNullOrEmpty(typed) ? CGameManager.GetDiseaseNameLoc(plagueEditorUI.insertedDiseaseType) : typed;
	}

	/// <summary>An opponent joining the lobby starts the editing time, whose end readies the player.</summary>
	private void Update()
	{
		CNetworkManager network = CNetworkManager.network;
		if ((currentUIState == UIState.SearchingForPlayers || currentUIState == UIState.WaitingForFriends)
			&& network.NetworkState == CNetworkManager.ENetworkState.InLobby && network.OpponentPlayerInfo != null)
		{
			opponentPlayerSlotUI.headerLabel.text = network.OpponentPlayerInfo.name;
			SetUIState(UIState.WaitingToStart);
			startEditingCountdownTimeStamp = DateTime.Now;
		}
		if (currentUIState == UIState.WaitingToStart && !hasMeReadied && (DateTime.Now - startEditingCountdownTimeStamp).TotalSeconds >= EDITING_DURATION_SECS)
		{
			gameModeStatusUI.p1StatusToggle.value = true;
		}
	}

	/// <summary>Moves the lobby on, showing the buttons and the opponent panel of that state.</summary>
	private void SetUIState(UIState state)
	{
		currentUIState = state;
		isAIGame = state == UIState.StartingPractice;
		bool entrance = state == UIState.LobbyEntrance;
		LobbyGameModeStatusUI status = gameModeStatusUI;
		status.quickMatchButton.gameObject.SetActive(entrance);
		status.inviteFriendButton.gameObject.SetActive(entrance);
		status.backToMenuButton.gameObject.SetActive(entrance);
		status.cancelSearchButton.gameObject.SetActive(state == UIState.SearchingForPlayers || state == UIState.WaitingForFriends);
		status.sendInviteButton.gameObject.SetActive(state == UIState.WaitingForFriends);
		status.p1StatusToggle.gameObject.SetActive(state == UIState.WaitingToStart);
		status.quitGameButton.gameObject.SetActive(state == UIState.WaitingToStart);
		myPlayerSlotUI.editPlagueBtn.gameObject.SetActive(!entrance);
		opponentPlayerSlotUI.searchingInfo.SetActive(state == UIState.SearchingForPlayers);
		opponentPlayerSlotUI.preFriendInfo.SetActive(state == UIState.WaitingForFriends);
		if (entrance)
		{
			status.p1StatusToggle.value = false;
			startEditingCountdownTimeStamp = DateTime.MaxValue;
			lobbyParams = null;
		}
	}

	public override void SetActive(bool b)
	{
		Accessibility.AccessibilityMgr.OnScreenSetActive(this, b);
		if (b)
		{
			instance = this;
			SetUIState(UIState.LobbyEntrance);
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
		SetUIState(UIState.StartingPractice);
	}

	/// <summary>
	/// Starts the practice game of the lobby's type offline, the player's disease (as the plague editor
	/// set it up) in the first slot and the computer's in the second, and opens the start country
	/// choice as single player does.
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
		game.AddDisease(GetDiseaseName(), plagueEditorUI.insertedDiseaseType);
		game.AddDisease(CLocalisationManager.GetText("MP_Practice_Computer_Plague"), Disease.EDiseaseType.BACTERIA);
		game.ConnectGameSession();
		((MultiplayerGame)game).ChooseGenes(game.GetMyDisease(), System.Array.FindAll(plagueEditorUI.insertedGenes, g => g != null && g.id != Gene.ID_EMPTY));
		CInterfaceManager.instance.SetupOnlineGame();
		CUIManager ui = CUIManager.instance;
		ui.SetupScreens();
		ui.ClearHistory();
		ui.SetActiveScreen(ui.GetModeScreen("CountrySelect"));
	}
}
