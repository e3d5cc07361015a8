using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// End-of-game screen for a single-player game, opened by the result screen's Continue: the
/// outcome and the final figures, the graphs or the map, a replay of the recorded days' figures
/// at the chosen speed, sharing, Retry (a new game of the same setup) and Exit (the main menu).
/// </summary>
public class CEndGameScreen : SinglePlayerGraphScreen
{
	[Header("UI Elements")]
	public UILabel replayTurnLabel;

	public UILabel mainTitle;

	public UILabel shareMessageLabel;

	public UILabel healthyText;

	public UILabel infectedText;

	public UILabel deadText;

	public UIButton retry;

	public UIButton exit;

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

	public GameObject mapParent;

	public string shareLink = "http://www.game-studio.example/en/game";

	/// <summary>Whether the ended game was won by the player's disease.</summary>
	public bool gameWasWon;

	private string socialTxt = string.Empty;

	/// <summary>The replay's place in the recorded days, in days from the first.</summary>
	private float replayDay;

	private float restartTime;

	/// <summary>
	/// Each value is passed straight to SetSpeed as an int, as the OnClick speed handlers below.
	/// </summary>
	private enum ReplaySpeed
	{
		PAUSED = 0,
		PLAY = 4,
		FAST = 8,
		SUPER_FAST = 15
	}

	public override void Initialise()
	{
		base.Initialise();
		EventDelegate.Set(retry.onClick, OnClickRetry);
		EventDelegate.Set(exit.onClick, OnClickExit);
		EventDelegate.Set(shareFacebook.onClick, OnClickShareFacebook);
		EventDelegate.Set(shareTwitter.onClick, OnClickShareTwitter);
		EventDelegate.Set(shareEmail.onClick, OnClickShareEmail);
		EventDelegate.Set(restartReplay.onClick, OnClickRestartReplay);
		EventDelegate.Set(pauseReplay.onClick, OnClickPauseReplay);
		EventDelegate.Set(playReplay.onClick, OnClickPlayReplay);
		EventDelegate.Set(fastReplay.onClick, OnClickFastReplay);
		EventDelegate.Set(superFastReplay.onClick, OnClickSuperFastReplay);
	}

	public override void SetActive(bool b)
	{
		base.SetActive(b);
		if (!b)
		{
			return;
		}
		Disease d = CGameManager.game.GetMyDisease();
		gameWasWon = World.instance.gameWon && World.instance.winner == d;
		mainTitle.text = CLocalisationManager.GetText(gameWasWon ? "FE_EndGame_MainTitle_Victory" : "FE_EndGame_MainTitle_Defeat");
		socialTxt = CLocalisationManager.GetText(gameWasWon ? "SP_Social_End_Game_Win" : "SP_Social_End_Game_Lose")
			.Replace("%name", d.name).Replace("%plague", CGameManager.GetDiseaseNameLoc(d.diseaseType)).Replace("%days", d.turnNumber.ToString());
		shareMessageLabel.text = socialTxt;
		graphParent.SetActive(false);
		mapParent.SetActive(true);
		ShowDay(History().Count - 1);
		// The replay starts from the first recorded day; without one the graphs are shown instead.
		bool replay = CGameManager.game.HasReplayData;
		replayButtonContainer.SetActive(replay);
		noReplayAvailableContainer.SetActive(!replay);
		if (replay)
		{
			replayDay = 0f;
			restartTime = Time.realtimeSinceStartup;
			SetReplaySpeed(ReplaySpeed.PLAY);
		}
		else
		{
			ToggleGraph();
		}
	}

	/// <summary>The replay moves through the recorded days at the game's speed (days a second).</summary>
	private void Update()
	{
		if (CGameManager.game == null || !CGameManager.game.HasReplayData)
		{
			return;
		}
		List<GameStats> history = History();
		if (history.Count == 0 || replayDay >= history.Count - 1)
		{
			return;
		}
		int shown = Mathf.FloorToInt(replayDay);
		replayDay = Mathf.Min(replayDay + CGameManager.game.DeltaGameTime, history.Count - 1);
		if (Mathf.FloorToInt(replayDay) != shown)
		{
			ShowDay(Mathf.FloorToInt(replayDay));
		}
	}

	private List<GameStats> History()
	{
		return CGameManager.game.GetHistory(CGameManager.game.GetMyDisease());
	}

	private void ShowDay(int index)
	{
		List<GameStats> history = History();
		if (index < 0 || index >= history.Count)
		{
			return;
		}
		GameStats day = history[index];
		replayTurnLabel.text = CLocalisationManager.GetText("FE_EndGame_Days").Replace("%days", day.turn.ToString());
		healthyText.text = day.totalHealthy.ToString();
		infectedText.text = day.totalInfected.ToString();
		deadText.text = day.totalDead.ToString();
	}

	public void OnClickShareFacebook()
	{
		CSocialShare.instance.ShareMessageFacebook(socialTxt, shareLink);
	}

	public void OnClickShareEmail()
	{
		CSocialShare.instance.ShareMessageEmail(socialTxt, shareLink);
	}

	public void OnClickShareTwitter()
	{
		CSocialShare.instance.ShareMessageTwitter(socialTxt, shareLink);
	}

	/// <summary>A new game of the same setup, from the choice of the start country.</summary>
	public void OnClickRetry()
	{
		CGameManager.RestartGame();
	}

	/// <summary>
	/// Ends the game and returns to the main menu: to the scenario list or the speedrun page the
	/// game came from, with Main then New game as the breadcrumbs Back walks up.
	/// </summary>
	public void OnClickExit()
	{
		IGameScreen screen = CUIManager.instance.GetScreen("MainMenuScreen");
		string subScreenName = null;
		if (CGameManager.game.CurrentLoadedScenario != null && CGameManager.gameType == IGame.GameType.Official)
		{
			subScreenName = "Menu_Sub_Official";
		}
		else if (CGameManager.game.CurrentLoadedScenario != null && CGameManager.gameType == IGame.GameType.Custom)
		{
			subScreenName = "Menu_Sub_Custom";
		}
		else if (CGameManager.gameType == IGame.GameType.SpeedRun)
		{
			subScreenName = "Menu_Sub_Speedrun";
		}
		CGameManager.ClearGame();
		DynamicMusic.instance.FadeOut();
		CUIManager.instance.SetupScreens();
		if (subScreenName == null)
		{
			CUIManager.instance.SetActiveScreen(screen, 0f, 0f, null);
			return;
		}
		CUIManager.instance.ClearHistory();
		List<IGameSubScreen> subScreens = new List<IGameSubScreen>();
		subScreens.Add(screen.GetSubScreen("Main_Sub_Main"));
		CUIManager.instance.SaveBreadcrumb(screen, subScreens);
		subScreens.Clear();
		subScreens.Add(screen.GetSubScreen("Main_Sub_NewGame"));
		CUIManager.instance.SaveBreadcrumb(screen, subScreens);
		subScreens.Add(screen.GetSubScreen(subScreenName));
		CUIManager.instance.SetActiveScreen(screen, 0f, 0f, subScreens);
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

	/// <summary>Exactly one toggle ends up on, matching the speed that is set.</summary>
	private void SetReplaySpeed(ReplaySpeed speed)
	{
		pauseReplayTgl.value = speed == ReplaySpeed.PAUSED;
		playReplayTgl.value = speed == ReplaySpeed.PLAY;
		fastReplayTgl.value = speed == ReplaySpeed.FAST;
		superFastReplayTgl.value = speed == ReplaySpeed.SUPER_FAST;
		CGameManager.game.SetSpeed((int)speed);
	}

	/// <summary>Back to the first recorded day, at most once a second.</summary>
	public void OnClickRestartReplay()
	{
		if (CGameManager.game.HasReplayData && Time.realtimeSinceStartup - restartTime > 1f)
		{
			restartTime = Time.realtimeSinceStartup;
			replayDay = 0f;
			ShowDay(0);
			SetReplaySpeed(ReplaySpeed.PLAY);
		}
	}

	/// <summary>Swaps the map for the graphs and back.</summary>
	private void ToggleGraph()
	{
		bool toGraph = mapParent.activeSelf;
		if (toGraph)
		{
			RefreshData();
		}
		graphParent.SetActive(toGraph);
		mapParent.SetActive(!toGraph);
	}
}
