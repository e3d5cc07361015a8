/*
 * Runs the end-of-match screen for a two-player game: it shows who won, the population totals and
 * a small population graph, and it replays the finished match on the map or in full graphs. Each
 * of those views can be shown from either player's side. SetActive is the entry point. It loads
 * the two diseases, caches the outcome by disease id, wires the button handlers and starts the
 * replay and the evolution history build. Update then refreshes the totals on a timer and feeds
 * the replay turn label and the per-player tech logs. A view switch rebuilds only the parts that
 * depend on the viewed side.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MultiplayerEndScreen : MultiPlayerGraphScreen
{
	[Header("Evolution History UI")]
	public GameObject techHistoryItemPrefab;

	public GameObject abilityHistoryItemPrefab;

	public UIGrid historyGrid;

	[Header("Chat")]
	public Transform chatHolder;

	public CChatOverlay chatOverlayPfb;

	/// <summary>
	/// Created once by Setup and kept across activations; stays null in AI games or when no prefab
	/// is assigned.
	/// </summary>
	public CChatOverlay chatOverlay { get; private set; }

	public CUIManager.Unlock Unlocked { get; set; }

	[Header("UI Elements")]
	public UILabel replayTurnLabel;

	public UILabel mainTitle;

	public UILabel resultTitle;

	public UILabel resultDescription;

	public UIButton retry;

	public UIButton exit;

	public UISprite background;

	public UILabel shareMessageLabel;

	public GameObject zombieParent;

	public UILabel p1_nameText;

	public UILabel p2_nameText;

	public UILabel p1_healthyText;

	public UILabel p1_infectedText;

	public UILabel p1_deadText;

	public UILabel zombieText;

	public UILabel p2_healthyText;

	public UILabel p2_infectedText;

	public UILabel p2_deadText;

	public UILabel p2_zombieText;

	public UIImageButton shareFacebook;

	public UIImageButton shareEmail;

	public UIImageButton shareTwitter;

	public UIImageButton restartReplay;

	public UIButton pauseReplay;

	public UIButton playReplay;

	public UIButton fastReplay;

	public UIButton superFastReplay;

	public UIToggle pauseReplayTgl;

	public UIToggle playReplayTgl;

	public UIToggle fastReplayTgl;

	public UIToggle superFastReplayTgl;

	public GameObject replayButtonContainer;

	public GameObject noReplayAvailableContainer;

	public GameObject graphParent;

	public GameObject graphButtons;

	public GameObject mapParent;

	public UIButton togglePlayerView;

	public UIButton switchReplayGraph;

	public UIButton switchReplayMiniGraph;

	public UILabel p1LogOverlay;

	public UILabel p2LogOverlay;

	public GraphRenderer miniGraphRenderer;

	private CConfirmOverlay confirm;

	/// <summary>
	/// Seconds between refreshes of the country state and the totals labels in Update.
	/// </summary>
	public float countryChangeSpeed = 1f;

	public string nonSimianShareLink = "http://www.game-studio.example/en/game";

	private bool replayStarted;

	private float countryChange;

	/// <summary>
	/// Starts at -1 so the first replay frame always writes the turn label.
	/// </summary>
	private int lastReplayTurn = -1;

	/// <summary>
	/// First event turn not yet written to the logs; -1 means the scan starts at turn -1 and
	/// catches every event from the start of the replay.
	/// </summary>
	private int lastEventTurn = -1;

	/// <summary>
	/// Index in the replay event list where the next per-turn scan begins, so each scan skips
	/// events already handled.
	/// </summary>
	private int lastEventFound;

	/// <summary>
	/// Real time of the last replay start or restart, used to ignore restarts closer together than
	/// one second.
	/// </summary>
	private float restartTime;

	private List<Disease> playerDiseases;

	private Disease disease_p1;

	private Disease disease_p2;

	private Coroutine process;

	/// <summary>
	/// Index into playerDiseases for the viewed side: 0 or 1.
	/// </summary>
	private int currentPlayerViewing;

	private Action<CActionManager.ActionType> inputSpeed1Action;

	private Action<CActionManager.ActionType> inputSpeed2Action;

	private Action<CActionManager.ActionType> inputSpeed3Action;

	private string socialTxt = string.Empty;

	/// <summary>
	/// Disease id, not a list index, so it stays valid when the viewed side is switched; -1 means
	/// none.
	/// </summary>
	private int dominantPlayer = -1;

	private int winningPlayer = -1;

	private bool bothDiseasesCured;

	/// <summary>
	/// Each value is the game speed passed straight to SetSpeed, which is why the OnClick speed
	/// handlers use the same numbers.
	/// </summary>
	private enum ReplaySpeed
	{
		PAUSED = 0,
		PLAY = 4,
		FAST = 8,
		SUPER_FAST = 15
	}

	/// <summary>
	/// Wires the retry and exit buttons and the keyboard speed actions. Retry stays disabled here;
	/// SetActive enables it only on the server.
	/// </summary>
	public override void Initialise()
	{
		base.Initialise();
		EventDelegate.Set(retry.onClick, OnClickRetry);
		retry.isEnabled = false;
		EventDelegate.Set(exit.onClick, OnClickExit);
		inputSpeed1Action = delegate
		{
			SetReplaySpeed(ReplaySpeed.PLAY);
		};
		inputSpeed2Action = delegate
		{
			SetReplaySpeed(ReplaySpeed.FAST);
		};
		inputSpeed3Action = delegate
		{
			SetReplaySpeed(ReplaySpeed.SUPER_FAST);
		};
		CActionManager.instance.AddListener("INPUT_SPEED1", inputSpeed1Action, base.gameObject, 0);
		CActionManager.instance.AddListener("INPUT_SPEED2", inputSpeed2Action, base.gameObject, 0);
		CActionManager.instance.AddListener("INPUT_SPEED3", inputSpeed3Action, base.gameObject, 0);
		CActionManager.instance.AddListener("INPUT_CONTINUE", PressContinue, base.gameObject, 10);
		CActionManager.instance.AddListener("INPUT_DISEASE", PressContinue, base.gameObject, 10);
		confirm = CUIManager.instance.redConfirmOverlay;
	}

	public override void Setup()
	{
		base.Setup();
		// Creates the chat overlay at most once, and only when a prefab is set and the game is not
		// against AI. It is parented under chatHolder with zero offset and unit scale so it takes
		// the holder's layout.
		if ((bool)chatOverlayPfb && chatOverlay == null && !CGameManager.IsAIGame)
		{
			chatOverlay = UnityEngine.Object.Instantiate(chatOverlayPfb);
			chatOverlay.transform.parent = chatHolder;
			chatOverlay.transform.localPosition = Vector3.zero;
			chatOverlay.transform.localScale = Vector3.one;
		}
	}

	public override void SetActive(bool b)
	{
		base.SetActive(b);
		// The steps in this branch must run in this order. playerDiseases must be filled before
		// anything indexes it. The view is reset to player 0 first, so the outcome is cached from
		// that side.
		if (b)
		{
			if (chatOverlay != null)
			{
				chatOverlay.Init(CGameManager.game);
				chatOverlay.Clear();
			}
			playerDiseases = GetPlayerDiseases();
			disease_p1 = playerDiseases[0];
			disease_p2 = playerDiseases[1];
			currentPlayerViewing = 0;
			graphParent.SetActive(false);
			graphButtons.SetActive(false);
			mapParent.SetActive(true);
			if (CNetworkManager.network.IsServer)
			{
				retry.isEnabled = true;
			}
			CacheGameOutcome();
			AddHandlers();
			UpdateDiseaseUI();
			UpdateGameOutcomeUI();
			Camera_Zoom.instance.SetCameraToDefault();
			UpdateReplayDataUI();
			// Any history build still running is stopped first, so two builds cannot both add
			// items to the grid.
			if (process != null)
			{
				StopCoroutine(process);
			}
			process = StartCoroutine(UpdateEvolutionHistoryUI());
			CUIManager.Unlock unlocked = Unlocked;
			// The unlock popup is shown when the unlock carries a disease value or a gene.
			if (unlocked.disease.HasValue || Unlocked.gene != null)
			{
				CUIManager.instance.ShowUnlockPopup(Unlocked);
			}
		}
		else
		{
			// Handlers are removed on hide because AddHandlers adds them again on every show.
			RemoveHandlers();
		}
	}

	private void Update()
	{
		// Nothing runs until SetActive has loaded the diseases.
		if (playerDiseases == null)
		{
			return;
		}
		Disease diseaseForCurrentPlayer = GetDiseaseForCurrentPlayer();
		Disease diseaseForOtherPlayer = GetDiseaseForOtherPlayer();
		// Adding the interval back, instead of resetting the timer, keeps the refresh cadence
		// steady. With a speed of 1, the labels update about once a second whatever the frame
		// rate.
		countryChange -= Time.deltaTime;
		if (countryChange < 0f)
		{
			countryChange += countryChangeSpeed;
			if ((bool)CInterfaceManager.instance)
			{
				CInterfaceManager.instance.UpdateCountryState();
			}
			p1_nameText.text = diseaseForCurrentPlayer.name;
			p1_healthyText.text = diseaseForCurrentPlayer.totalUninfected.ToString();
			p1_infectedText.text = diseaseForCurrentPlayer.totalInfected.ToString();
			p1_deadText.text = diseaseForCurrentPlayer.totalKilled.ToString();
			p2_nameText.text = diseaseForOtherPlayer.name;
			p2_healthyText.text = diseaseForOtherPlayer.totalUninfected.ToString();
			p2_infectedText.text = diseaseForOtherPlayer.totalInfected.ToString();
			p2_deadText.text = diseaseForOtherPlayer.totalKilled.ToString();
		}
		if (World.instance == null || !replayStarted)
		{
			return;
		}
		// The label is rewritten only when the replay turn changes, not on every frame.
		if (lastReplayTurn != World.instance.DiseaseTurn)
		{
			lastReplayTurn = World.instance.DiseaseTurn;
			replayTurnLabel.text = CLocalisationManager.GetText("FE_EndGame_Days").Replace("%days", lastReplayTurn.ToString());
		}
		// Turns from lastEventTurn up to one before eventTurn are processed. For example, with
		// lastEventTurn 3 and eventTurn 5, turns 3 and 4 are logged and lastEventTurn becomes 5.
		if (lastEventTurn >= World.instance.eventTurn)
		{
			return;
		}
		for (int idx = lastEventTurn; idx < World.instance.eventTurn; idx++)
		{
			List<ReplayData.ReplayEvent> replayEvents = CGameManager.game.ReplayData.replayEvents;
			List<ReplayData.ReplayEvent> turnEvents = null;
			// Collects this turn's events, starting from the last match found. lastEventFound
			// moves to the last match, so later scans start there.
			for (int eventIndex = lastEventFound; eventIndex < replayEvents.Count; eventIndex++)
			{
				if (replayEvents[eventIndex].eventTurn == idx)
				{
					if (turnEvents == null)
					{
						turnEvents = new List<ReplayData.ReplayEvent>();
					}
					turnEvents.Add(replayEvents[eventIndex]);
					lastEventFound = eventIndex;
				}
			}
			if (turnEvents == null)
			{
				continue;
			}
			{
				foreach (ReplayData.ReplayEvent item in turnEvents)
				{
					if (item.type == ReplayData.ReplayEventType.TECH_EVOLVED || item.type == ReplayData.ReplayEventType.TECH_DEEVOLVED)
					{
						// The tech is looked up on whichever disease raised the event. Any id that
						// does not match player 0 is treated as player 1's.
						string techName = ((item.diseaseID == playerDiseases[0].id) ? playerDiseases[0] : playerDiseases[1]).GetTechnology(item.param).name;
						string logKey = ((item.type != ReplayData.ReplayEventType.TECH_EVOLVED) ? "MP_Replay_Tech_Devolved" : "MP_Replay_Tech_Evolved");
						// The logs follow fixed player order, not the viewed side.
						if (item.diseaseID == playerDiseases[0].id)
						{
							UILabel p1Log = p1LogOverlay;
							p1Log.text = p1Log.text + CLocalisationManager.GetText(logKey).Replace("%tech", techName) + "\n";
						}
						else
						{
							UILabel p2Log = p2LogOverlay;
							p2Log.text = p2Log.text + CLocalisationManager.GetText(logKey).Replace("%tech", techName) + "\n";
						}
					}
				}
				continue;
			}
		}
		lastEventTurn = World.instance.eventTurn;
	}

	private void PressContinue(CActionManager.ActionType type)
	{
		// Acts only on the action type whose value is zero; every other type is ignored.
		if (type != 0)
		{
			return;
		}
		// With chat present and no Steam controller active, continue opens or closes chat instead
		// of leaving the screen.
		if (chatOverlay != null && !CSteamControllerManager.instance.controllerActive)
		{
			chatOverlay.Toggle();
		}
		else
		{
			OnClickExit();
		}
	}

	public void OnClickShareFacebook()
	{
		CSocialShare.instance.ShareMessageFacebook(GetMessage(), GetLink());
	}

	public void OnClickShareEmail()
	{
		CSocialShare.instance.ShareMessageEmail(GetMessage(), GetLink());
	}

	public void OnClickShareTwitter()
	{
		CSocialShare.instance.ShareMessageTwitter(GetMessage(), GetLink());
	}

	public void OnClickRetry()
	{
		StartCoroutine(RunRetrySequence());
	}

	public void OnClickExit()
	{
		// The scenario, game type and multiplayer flag are read before ClearGame runs, because the
		// game state is gone after the clear.
		IGameScreen screen = CUIManager.instance.GetScreen("MainMenuScreen");
		string subScreenName = null;
		if (CGameManager.game.CurrentLoadedScenario != null)
		{
			if (CGameManager.gameType == IGame.GameType.Official)
			{
				subScreenName = "Menu_Sub_Official";
			}
			else if (CGameManager.gameType == IGame.GameType.Custom)
			{
				subScreenName = "Menu_Sub_Custom";
			}
		}
		bool speedrun = false;
		if (CGameManager.gameType == IGame.GameType.SpeedRun)
		{
			speedrun = true;
		}
		bool isVersusMPGame = CGameManager.IsMultiplayerGame;
		CNetworkManager.network.TerminateAndReinitialise();
		CGameManager.ClearGame();
		DynamicMusic.instance.FadeOut();
		CUIManager.instance.SetupScreens();
		// A scenario sub-menu takes priority over the speedrun and multiplayer routes. The
		// breadcrumbs trail Main, then NewGame. The list passed to SetActiveScreen holds NewGame
		// followed by the chosen sub-screen.
		if (!string.IsNullOrEmpty(subScreenName))
		{
			CUIManager.instance.ClearHistory();
			List<IGameSubScreen> scenarioSubScreens = new List<IGameSubScreen>();
			scenarioSubScreens.Add(screen.GetSubScreen("Main_Sub_Main"));
			CUIManager.instance.SaveBreadcrumb(screen, scenarioSubScreens);
			scenarioSubScreens.Clear();
			scenarioSubScreens.Add(screen.GetSubScreen("Main_Sub_NewGame"));
			CUIManager.instance.SaveBreadcrumb(screen, scenarioSubScreens);
			scenarioSubScreens.Add(screen.GetSubScreen(subScreenName));
			CUIManager.instance.SetActiveScreen(screen, 0f, 0f, scenarioSubScreens);
			return;
		}
		if (speedrun)
		{
			CUIManager.instance.ClearHistory();
			List<IGameSubScreen> speedrunSubScreens = new List<IGameSubScreen>();
			speedrunSubScreens.Add(screen.GetSubScreen("Main_Sub_Main"));
			CUIManager.instance.SaveBreadcrumb(screen, speedrunSubScreens);
			speedrunSubScreens.Clear();
			speedrunSubScreens.Add(screen.GetSubScreen("Main_Sub_NewGame"));
			CUIManager.instance.SaveBreadcrumb(screen, speedrunSubScreens);
			speedrunSubScreens.Add(screen.GetSubScreen("Menu_Sub_Speedrun"));
			CUIManager.instance.SetActiveScreen(screen, 0f, 0f, speedrunSubScreens);
		}
		else if (isVersusMPGame)
		{
			CUIManager.instance.ClearHistory();
			List<IGameSubScreen> lobbySubScreens = new List<IGameSubScreen>();
			lobbySubScreens.Add(screen.GetSubScreen("Main_Sub_Main"));
			CUIManager.instance.SaveBreadcrumb(screen, lobbySubScreens);
			lobbySubScreens.Clear();
			lobbySubScreens.Add(screen.GetSubScreen("MultiplayerLobby"));
			CUIManager.instance.SetActiveScreen(screen, 0f, 0f, lobbySubScreens);
		}
		else
		{
			CUIManager.instance.SetActiveScreen(screen, 0f, 0f, null);
		}
	}

	public void OnClickPauseReplay()
	{
		CGameManager.game.SetSpeed(0);
	}

	public void OnClickPlayReplay()
	{
		CGameManager.game.SetSpeed(4);
	}

	public void OnClickFastReplay()
	{
		CGameManager.game.SetSpeed(8);
	}

	public void OnClickSuperFastReplay()
	{
		CGameManager.game.SetSpeed(15);
	}

	/// <summary>
	/// Sets the four toggles so exactly one matches the speed, then applies the speed. The keyboard
	/// actions use this path so the toggles follow them.
	/// </summary>
	private void SetReplaySpeed(ReplaySpeed speed)
	{
		pauseReplayTgl.value = speed == ReplaySpeed.PAUSED;
		playReplayTgl.value = speed == ReplaySpeed.PLAY;
		fastReplayTgl.value = speed == ReplaySpeed.FAST;
		superFastReplayTgl.value = speed == ReplaySpeed.SUPER_FAST;
		CGameManager.game.SetSpeed((int)speed);
	}

	public void OnClickRestartReplay()
	{
		// A restart needs replay data and a running replay that has passed turn 0. It also needs
		// at least one second since the last start, which stops rapid repeats.
		if (CGameManager.game.HasReplayData && Time.realtimeSinceStartup - restartTime > 1f && replayStarted && lastReplayTurn > 0)
		{
			// The event scan is reset and the logs are re-headed, so Update rebuilds them from the
			// first turn.
			lastEventTurn = -1;
			lastEventFound = 0;
			InitEvoLogs();
			// Clearing replayStarted pauses the replay part of Update until StartReplay runs.
			replayStarted = false;
			restartTime = Time.realtimeSinceStartup;
			CInterfaceManager.instance.Cleanup();
			replayTurnLabel.text = CLocalisationManager.GetText("FE_EndGame_Days").Replace("%days", "0");
			// Invoked by its method name as a string, so renaming StartReplay breaks this call and
			// the one in UpdateReplayDataUI.
			Invoke("StartReplay", 0.1f);
		}
	}

	/// <summary>
	/// Flips the view between 0 and 1 and rebuilds everything that depends on the viewed side. The
	/// outcome is not cached again, because it is stored by disease id. UpdateReplayDataUI also
	/// schedules StartReplay again when replay data exists, and it re-heads the logs.
	/// </summary>
	private void OnPlayerViewClicked()
	{
		currentPlayerViewing = ((currentPlayerViewing != 1) ? 1 : 0);
		UpdateDiseaseUI();
		UpdateGameOutcomeUI();
		UpdateReplayDataUI();
		if (process != null)
		{
			StopCoroutine(process);
		}
		process = StartCoroutine(UpdateEvolutionHistoryUI());
	}

	private void OnSwitchReplayGraphClicked()
	{
		ToggleGraph();
	}

	private void StartReplay()
	{
		CGameManager.game.ReplayGame();
		SetReplaySpeed(ReplaySpeed.PLAY);
		// The disease list is read again after ReplayGame.
		playerDiseases = GetPlayerDiseases();
		replayStarted = true;
		restartTime = Time.realtimeSinceStartup;
	}

	/// <summary>
	/// Switches from the map to the graphs. Going back to the map is refused with a dialog when
	/// there is no replay data, because the map view needs a replay.
	/// </summary>
	private void ToggleGraph()
	{
		if (mapParent.activeSelf)
		{
			RefreshData();
			graphParent.SetActive(true);
			graphButtons.SetActive(true);
			OpenAllAccordianGroups(true);
			mapParent.SetActive(false);
		}
		else if (!CGameManager.game.HasReplayData)
		{
			confirm.ShowLocalised("IG_Cloud_Save_Replay_Title", "IG_Cloud_Save_Replay_Text", "OK", null, delegate
			{
				confirm.Hide();
			});
		}
		else
		{
			graphParent.SetActive(false);
			graphButtons.SetActive(false);
			mapParent.SetActive(true);
		}
	}

	private Disease GetDiseaseForCurrentPlayer()
	{
		return playerDiseases[currentPlayerViewing];
	}

	/// <summary>
	/// Returns index 1 when viewing 0, and 0 otherwise. This relies on playerDiseases holding
	/// exactly the two players' diseases.
	/// </summary>
	private Disease GetDiseaseForOtherPlayer()
	{
		int otherIndex;
		if (currentPlayerViewing != 0)
		{
			otherIndex = 0;
		}
		else
		{
			int secondIndex = 1;
			otherIndex = secondIndex;
		}
		int index = otherIndex;
		return playerDiseases[index];
	}

	private void AddHandlers()
	{
		EventDelegate.Add(retry.onClick, OnClickRetry);
		EventDelegate.Add(exit.onClick, OnClickExit);
		EventDelegate.Add(shareFacebook.onClick, OnClickShareFacebook);
		EventDelegate.Add(shareTwitter.onClick, OnClickShareTwitter);
		EventDelegate.Add(shareEmail.onClick, OnClickShareEmail);
		EventDelegate.Add(restartReplay.onClick, OnClickRestartReplay);
		EventDelegate.Add(pauseReplay.onClick, OnClickPauseReplay);
		EventDelegate.Add(playReplay.onClick, OnClickPlayReplay);
		EventDelegate.Add(fastReplay.onClick, OnClickFastReplay);
		EventDelegate.Add(superFastReplay.onClick, OnClickSuperFastReplay);
		EventDelegate.Add(togglePlayerView.onClick, OnPlayerViewClicked);
		EventDelegate.Add(switchReplayGraph.onClick, OnSwitchReplayGraphClicked);
		EventDelegate.Add(switchReplayMiniGraph.onClick, OnSwitchReplayGraphClicked);
	}

	private void RemoveHandlers()
	{
		EventDelegate.Remove(retry.onClick, OnClickRetry);
		EventDelegate.Remove(exit.onClick, OnClickExit);
		EventDelegate.Remove(shareFacebook.onClick, OnClickShareFacebook);
		EventDelegate.Remove(shareTwitter.onClick, OnClickShareTwitter);
		EventDelegate.Remove(shareEmail.onClick, OnClickShareEmail);
		EventDelegate.Remove(restartReplay.onClick, OnClickRestartReplay);
		EventDelegate.Remove(pauseReplay.onClick, OnClickPauseReplay);
		EventDelegate.Remove(playReplay.onClick, OnClickPlayReplay);
		EventDelegate.Remove(fastReplay.onClick, OnClickFastReplay);
		EventDelegate.Remove(superFastReplay.onClick, OnClickSuperFastReplay);
		EventDelegate.Remove(togglePlayerView.onClick, OnPlayerViewClicked);
		EventDelegate.Remove(switchReplayGraph.onClick, OnSwitchReplayGraphClicked);
		EventDelegate.Remove(switchReplayMiniGraph.onClick, OnSwitchReplayGraphClicked);
	}

	private void UpdateDiseaseUI()
	{
		// The zombie panel is shown only when the viewed disease is of the NECROA type.
		bool active = GetDiseaseForCurrentPlayer().diseaseType == Disease.EDiseaseType.NECROA;
		zombieParent.SetActive(active);
	}

	private void CacheGameOutcome()
	{
		Disease diseaseForCurrentPlayer = GetDiseaseForCurrentPlayer();
		Disease diseaseForOtherPlayer = GetDiseaseForOtherPlayer();
		// The outcome is compared from the viewed side at call time. SetActive calls it with
		// player 0 viewed.
		bothDiseasesCured = diseaseForCurrentPlayer.cureFlag && diseaseForOtherPlayer.cureFlag;
		if (diseaseForCurrentPlayer is MPDisease)
		{
			// A tie goes to the viewed disease. For example, scores of 50 and 50 make the viewed
			// disease dominant. When the first test fails, the second always holds.
			if ((diseaseForCurrentPlayer as MPDisease).currentScore >= (diseaseForOtherPlayer as MPDisease).currentScore)
			{
				dominantPlayer = diseaseForCurrentPlayer.id;
			}
			else if ((diseaseForOtherPlayer as MPDisease).currentScore >= (diseaseForCurrentPlayer as MPDisease).currentScore)
			{
				dominantPlayer = diseaseForOtherPlayer.id;
			}
		}
		if (World.instance.winner != null)
		{
			winningPlayer = World.instance.winner.id;
		}
		else
		{
			winningPlayer = -1;
		}
	}

	private void UpdateGameOutcomeUI()
	{
		Disease diseaseForCurrentPlayer = GetDiseaseForCurrentPlayer();
		GetDiseaseForOtherPlayer();
		replayTurnLabel.text = CLocalisationManager.GetText("FE_EndGame_Days").Replace("%days", "0");
		bool isDominant = diseaseForCurrentPlayer.id == dominantPlayer;
		// The viewed side wins if it is the recorded winner, or if both diseases were cured and it
		// holds the higher score. For example, with both cured and scores of 120 against 80, the
		// side with 120 sees victory.
		if ((bothDiseasesCured && isDominant) || diseaseForCurrentPlayer.id == winningPlayer)
		{
			background.spriteName = "Red_Bg_01";
			mainTitle.text = CLocalisationManager.GetText("FE_EndGame_MainTitle_Victory");
			resultTitle.text = CLocalisationManager.GetText("FE_EndGame_Title_Victory");
			if (diseaseForCurrentPlayer.daysToGameWin <= 0)
			{
				// The social text key starts with "MP" for a versus game and "MP_Coop" otherwise.
				socialTxt = GetSocialText(((CGameManager.gameType == IGame.GameType.VersusMP) ? "MP" : "MP_Coop") + "_Social_End_Game_Win");
				resultDescription.text = CLocalisationManager.GetText("FE_EndGame_Victory_Default_2").Replace("%name", diseaseForCurrentPlayer.name);
				Scenario currentLoadedScenario = CGameManager.game.CurrentLoadedScenario;
				// A scenario tagline replaces the default description when it is set and is not
				// "0". The title check below uses the same rule.
				if (currentLoadedScenario != null && !string.IsNullOrEmpty(currentLoadedScenario.scenarioInformation.scenEndGameTagline) && currentLoadedScenario.scenarioInformation.scenEndGameTagline != "0")
				{
					resultDescription.text = CLocalisationManager.GetText(currentLoadedScenario.scenarioInformation.scenEndGameTagline).Replace("%@", diseaseForCurrentPlayer.name);
				}
				if (currentLoadedScenario != null && !string.IsNullOrEmpty(currentLoadedScenario.scenarioInformation.scenEndGameScreenTitlePc) && currentLoadedScenario.scenarioInformation.scenEndGameScreenTitlePc != "0")
				{
					mainTitle.text = CLocalisationManager.GetText(currentLoadedScenario.scenarioInformation.scenEndGameScreenTitlePc).Replace("%@", diseaseForCurrentPlayer.name);
				}
			}
			else
			{
				socialTxt = GetSocialText(((CGameManager.gameType == IGame.GameType.VersusMP) ? "MP" : "MP_Coop") + "_Social_End_Game_Win");
				resultDescription.text = CLocalisationManager.GetText("FE_EndGame_Victory_Default_2").Replace("%name", diseaseForCurrentPlayer.name);
			}
		}
		else
		{
			background.spriteName = "Blue_Bg_01";
			mainTitle.text = CLocalisationManager.GetText("FE_EndGame_MainTitle_Defeat");
			resultTitle.text = CLocalisationManager.GetText("FE_EndGame_Title_Defeat");
			socialTxt = GetSocialText(((CGameManager.gameType == IGame.GameType.VersusMP) ? "MP" : "MP_Coop") + "_Social_End_Game_Lose");
		}
		p1_healthyText.text = GetDiseaseForCurrentPlayer().totalUninfected.ToString();
		p1_infectedText.text = GetDiseaseForCurrentPlayer().totalInfected.ToString();
		p1_deadText.text = GetDiseaseForCurrentPlayer().totalDead.ToString();
		p2_healthyText.text = GetDiseaseForOtherPlayer().totalUninfected.ToString();
		p2_infectedText.text = GetDiseaseForOtherPlayer().totalInfected.ToString();
		p2_deadText.text = GetDiseaseForOtherPlayer().totalDead.ToString();
		shareMessageLabel.text = socialTxt;
		DrawGraph();
	}

	/// <summary>
	/// Rebuilds the small area graph from both histories. Every series uses player 0's turn scale.
	/// Healthy, dead and joint-infected come from player 0's stats, and only P2_Infected comes from
	/// player 1's.
	/// </summary>
	private void DrawGraph()
	{
		miniGraphRenderer.ResetGraphs();
		GraphRenderer graphRenderer = miniGraphRenderer;
		string name = "MP_Population_Small";
		AreaGraph areaGraphPrefab = miniGraphRenderer.areaGraphPrefab;
		Dictionary<string, Color> dictionary = new Dictionary<string, Color>();
		dictionary.Add("Dead", deadColor);
		dictionary.Add("P1_Infected", p1InfectedColor);
		dictionary.Add("Joint_Infected", jointInfectedColor);
		dictionary.Add("P2_Infected", p2InfectedColor);
		dictionary.Add("Healthy", healthyColor);
		graphRenderer.AddGraph(name, areaGraphPrefab, dictionary);
		Graph graph = miniGraphRenderer.Graphs["MP_Population_Small"];
		Disease p1Disease = playerDiseases[0];
		Disease p2Disease = playerDiseases[1];
		List<GameStats> p1History = CGameManager.game.GetHistory(p1Disease);
		List<GameStats> p2History = CGameManager.game.GetHistory(p2Disease);
		BaseGraphScreen.ProcessedStats p1Stats = new BaseGraphScreen.ProcessedStats();
		BaseGraphScreen.ProcessedStats p2Stats = new BaseGraphScreen.ProcessedStats();
		// Each container is sized to its history before ProcessStats writes into it by index.
		RecycleStatsContainer(ref p1Stats, p1History.Count);
		ProcessStats(ref p1Stats, p1History);
		RecycleStatsContainer(ref p2Stats, p2History.Count);
		ProcessStats(ref p2Stats, p2History);
		float[] p1Infected = p1Stats.infected.ToArray();
		float[] p2Infected = p2Stats.infected.ToArray();
		float[] jointInfected = p1Stats.shared.ToArray();
		float[] dead = p1Stats.dead.ToArray();
		graph.Datasets["Healthy"].XData = p1Stats.scale.ToArray();
		graph.Datasets["Healthy"].YData = p1Stats.healthy.ToArray();
		graph.Datasets["P2_Infected"].XData = p1Stats.scale.ToArray();
		graph.Datasets["P2_Infected"].YData = p2Infected;
		graph.Datasets["Joint_Infected"].XData = p1Stats.scale.ToArray();
		graph.Datasets["Joint_Infected"].YData = jointInfected;
		graph.Datasets["P1_Infected"].XData = p1Stats.scale.ToArray();
		graph.Datasets["P1_Infected"].YData = p1Infected;
		graph.Datasets["Dead"].XData = p1Stats.scale.ToArray();
		graph.Datasets["Dead"].YData = dead;
		graph.Valid = graph.Refresh();
	}

	/// <summary>
	/// Hides the base version. It reads each entry as MPGameStats, so any other stats type throws.
	/// The result lists must already be at least stats.Count long.
	/// </summary>
	private new void ProcessStats(ref BaseGraphScreen.ProcessedStats result, List<GameStats> stats)
	{
		if (stats.Count == 0)
		{
			return;
		}
		for (int i = 0; i < stats.Count; i++)
		{
			MPGameStats mpStats = (MPGameStats)stats[i];
			result.scale[i] = mpStats.turn;
			// The three trait values are clamped to the range 0 to 200.
			result.infectivity[i] = Mathf.Clamp(mpStats.infectiousness, 0, 200);
			result.severity[i] = Mathf.Clamp(mpStats.severity, 0, 200);
			result.lethality[i] = Mathf.Clamp(mpStats.lethality, 0, 200);
			result.geneticDomination[i] = mpStats.geneticDomination;
			Population population = new Population(mpStats, Population.Type.Multiplayer);
			result.healthy[i] = population.Fudged[Population.Demographic.Healthy];
			result.infected[i] = population.Fudged[Population.Demographic.Infected];
			result.dead[i] = population.Fudged[Population.Demographic.Dead];
			result.shared[i] = population.Fudged[Population.Demographic.Shared];
		}
	}

	/// <summary>
	/// Only grows the lists, padding every one with zeros to toSize; it never shrinks them. For
	/// example, empty lists with a toSize of 3 get three zeros each.
	/// </summary>
	private new void RecycleStatsContainer(ref BaseGraphScreen.ProcessedStats result, int toSize)
	{
		if (result == null)
		{
			result = new BaseGraphScreen.ProcessedStats();
		}
		while (result.scale.Count < toSize)
		{
			result.scale.Add(0f);
			result.cureProgressFullValues.Add(0f);
			result.cureProgressValues.Add(0f);
			result.cureRequirements.Add(0f);
			result.cureRequirementsFullValues.Add(0f);
			result.dead.Add(0f);
			result.healthy.Add(0f);
			result.infected.Add(0f);
			result.infectivity.Add(0f);
			result.lethality.Add(0f);
			result.severity.Add(0f);
			result.zombie.Add(0f);
			result.geneticDomination.Add(0f);
			result.shared.Add(0f);
		}
	}

	private void UpdateReplayDataUI()
	{
		WorldMapController.instance.SetSelectedCountry(null);
		// With replay data, the replay starts 0.1 seconds later through Invoke. Without replay
		// data, and while the map is shown, the screen switches to the graphs, since ToggleGraph
		// sees the map active.
		if (CGameManager.game.HasReplayData)
		{
			replayButtonContainer.SetActive(true);
			noReplayAvailableContainer.SetActive(false);
			Invoke("StartReplay", 0.1f);
		}
		else if (mapParent.activeSelf)
		{
			replayButtonContainer.SetActive(false);
			noReplayAvailableContainer.SetActive(true);
			RefreshData();
			ToggleGraph();
		}
		InitEvoLogs();
	}

	/// <summary>
	/// Writes a header with each player's network name to the two log overlays. It expects the
	/// network to be CNetworkSteam with at least one player. When only one player is known, the
	/// second log shows a fixed placeholder line.
	/// </summary>
	private void InitEvoLogs()
	{
		CNetworkSteam steamNetwork = CNetworkManager.network as CNetworkSteam;
		p1LogOverlay.text = CLocalisationManager.GetText("MP_Tech_Activity_Log_Header").Replace("%name", steamNetwork.PlayerInfos[0].name) + "\n-----------------\n";
		if (steamNetwork.PlayerInfos.Count > 1)
		{
			p2LogOverlay.text = CLocalisationManager.GetText("MP_Tech_Activity_Log_Header").Replace("%name", steamNetwork.PlayerInfos[1].name) + "\n-----------------\n";
		}
		else
		{
			p2LogOverlay.text = "In Dev test mode - second player is fake.";
		}
	}

	private IEnumerator UpdateEvolutionHistoryUI()
	{
		ClearEvolutionHistoryItems();
		List<History> allHistory = null;
		// The history is copied from whichever world type is running before it is sorted.
		if (World.instance is MPWorld)
		{
			allHistory = new List<History>((World.instance as MPWorld).allHistory);
		}
		else if (World.instance is CoopWorld)
		{
			allHistory = new List<History>((World.instance as CoopWorld).allHistory);
		}
		// Sorts in ascending order of the sort field.
		allHistory.Sort((History a, History b) => a.sort - b.sort);
		for (int i = 0; i < allHistory.Count; i++)
		{
			History history = allHistory[i];
			MPEndscreenTechHex techHex = null;
			// Tech entries use the tech prefab, and all other history entries use the ability
			// prefab.
			techHex = ((!(history is TechHistory)) ? NGUITools.AddChild(historyGrid.gameObject, abilityHistoryItemPrefab).GetComponent<MPEndscreenTechHex>() : NGUITools.AddChild(historyGrid.gameObject, techHistoryItemPrefab).GetComponent<MPEndscreenTechHex>());
			// An item is drawn as player one's when its disease is the viewed disease.
			techHex.SetHistory(history, history.disease == GetDiseaseForCurrentPlayer());
			techHex.name = i.ToString();
		}
		// Object.Destroy takes effect at the end of the frame, so cleared items are still children
		// at the first Reposition. The grid is laid out again one frame later, once they are gone.
		historyGrid.Reposition();
		yield return null;
		historyGrid.Reposition();
	}

	private void ClearEvolutionHistoryItems()
	{
		// Indexing forward while destroying works here because Destroy is deferred, so childCount
		// does not change during the loop.
		for (int i = 0; i < historyGrid.transform.childCount; i++)
		{
			UnityEngine.Object.Destroy(historyGrid.transform.GetChild(i).gameObject);
		}
	}

	private IEnumerator RunRetrySequence()
	{
		// The difficulty and both diseases are captured before ClearGame discards the old game.
		uint existingDifficulty = CGameManager.game.Difficulty;
		Disease p1Disease = playerDiseases[0];
		Disease p2Disease = playerDiseases[1];
		ResetGraphs(); // the graphs are the finished match's; the new game has no stats for them
		CGameManager.ClearGame();
		CGameManager.InitialiseGame(CGameManager.gameType);
		yield return null;
		IGame mpGame = CGameManager.game;
		// The new game is created after one frame and a one-second wait. It keeps the old
		// difficulty and adds the diseases in the same player order before connecting the session.
		yield return new WaitForSeconds(1f);
		mpGame.CreateGame();
		mpGame.Difficulty = existingDifficulty;
		mpGame.AddDisease(p1Disease.name, p1Disease.diseaseType);
		mpGame.AddDisease(p2Disease.name, p2Disease.diseaseType);
		mpGame.ConnectGameSession();
		yield return null;
		CInterfaceManager.instance.SetupOnlineGame();
		CInterfaceManager.instance.InitialiseCountryViews();
		yield return null;
		// The match starts again at the start country choice, as the practice start opens it.
		CUIManager ui = CUIManager.instance;
		ui.SetupScreens();
		ui.ClearHistory();
		ui.SetActiveScreen(ui.GetModeScreen("CountrySelect"));
	}

	/// <summary>
	/// Fills the player and plague placeholders from the viewed and other sides. %days is taken
	/// from the viewed disease's turn number.
	/// </summary>
	private string GetSocialText(string toLocalise)
	{
		return CLocalisationManager.GetText(toLocalise).Replace("%player1", GetDiseaseForCurrentPlayer().diseaseName).Replace("%player2", GetDiseaseForOtherPlayer().diseaseName)
			.Replace("%plague1", CGameManager.GetDiseaseName(GetDiseaseForCurrentPlayer().diseaseType))
			.Replace("%plague2", CGameManager.GetDiseaseName(GetDiseaseForOtherPlayer().diseaseType))
			.Replace("%days", GetDiseaseForCurrentPlayer().turnNumber.ToString());
	}

	private string GetMessage()
	{
		return socialTxt;
	}

	/// <summary>
	/// Returns the share link configured on the component.
	/// </summary>
	private string GetLink()
	{
		return nonSimianShareLink;
	}
}
