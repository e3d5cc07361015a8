/*
 * Keeps lobby state for a menu. On Start it loads the disconnected-game key and the saved-game
 * list, subscribes to network chat, and scans command-line arguments for a lobby to join. Chat
 * from other players and incoming invites arrive through callbacks that fill lobbyChat, inviteID
 * and inviteSender. DrawInviteWindow shows the pending invite and clears inviteID on either
 * button, and ACCEPT also initializes the network. QuickStart sets up a test game in steps spread
 * over several frames.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TestNetwork : MonoBehaviour
{
	private bool multiplayer;

	private bool chosen;

	public string disconnectedGame;

	private bool invites;

	private Vector2 friendScroll;

	private Vector2 messageScroll;

	private List<ISaves.SaveMetaData> saves = new List<ISaves.SaveMetaData>();

	private List<IPlayerInfo> friendList;

	private Rect inviteWindow = new Rect(100f, 100f, 200f, 200f);

	private int highScoreMode;

	private string inviteID;

	private IPlayerInfo inviteSender;

	public List<IScores.Score> highScores;

	private string sendMessage = "";

	public List<string> lobbyChat = new List<string>();

	private void Start()
	{
		disconnectedGame = PlayerPrefs.GetString("disconnectedGame");
		saves = CGameManager.saves.GetSavedGames();
		CNetworkManager.network.chatMessageReceived += LobbyChatReceived;
		string[] commandLineArgs = Environment.GetCommandLineArgs();
		// The loop stops one short of the end so that args[i + 1] exists. For example, [game,
		// +connect_lobby, 42] starts TriggerInvite with 42, while a trailing +connect_lobby is
		// ignored.
		for (int i = 0; i < commandLineArgs.Length - 1; i++)
		{
			if (commandLineArgs[i] == "+connect_lobby")
			{
				StartCoroutine(TriggerInvite(commandLineArgs[i + 1]));
			}
		}
	}

	private IEnumerator TriggerInvite(string inviteID)
	{
		Debug.LogError("Unimplemented");
		yield return null;
	}

	public void OnGUI()
	{
	}

	public void DrawInviteWindow(int window)
	{
		GUILayout.BeginVertical();
		if (inviteSender != null)
		{
			GUILayout.Label(inviteSender.avatar);
			GUILayout.Label(inviteSender.name);
			GUILayout.Label("Has invited you to a game.");
		}
		GUILayout.BeginHorizontal();
		if (GUILayout.Button("ACCEPT"))
		{
			chosen = true;
			multiplayer = true;
			CNetworkManager.network.Initialize();
			inviteID = null;
		}
		if (GUILayout.Button("IGNORE"))
		{
			inviteID = null;
		}
		GUILayout.EndHorizontal();
		GUILayout.EndVertical();
	}

	public void ScoresLoaded(List<IScores.Score> scores)
	{
		highScores = scores;
	}

	public void LobbyChatReceived(string msg, IPlayerInfo player)
	{
		// The player's own messages are skipped, compared by reference with LocalPlayerInfo.
		if (player != CNetworkManager.network.LocalPlayerInfo)
		{
			lobbyChat.Add(player.name + ": " + msg);
		}
	}

	public void LobbyInviteReceived(string id, IPlayerInfo sender)
	{
		// Invites are dropped while in game or waiting to reconnect, so any pending invite is kept
		// instead of replaced.
		if (CNetworkManager.network.NetworkState == CNetworkManager.ENetworkState.InGame || CNetworkManager.network.NetworkState == CNetworkManager.ENetworkState.WaitingForReconnect)
		{
			return;
		}
		inviteID = id;
		inviteSender = sender;
	}

	private IEnumerator QuickStart()
	{
		yield return null;
		yield return null;
		uint num = 0u;
		StandardGame game = CGameManager.game as StandardGame;
		// Difficulty 0 is cast through the Difficulty enum and back to uint.
		game.Difficulty = (uint)(Difficulty)num;
		game.ChooseDisease("Test", Disease.EDiseaseType.BACTERIA);
		game.ChooseGenes(new Gene[0]);
		yield return null;
		game.ChooseCountry("usa", false);
	}
}
