/*
 * Lobby and match setup screen over Steam. Popup lists and a toggle write the chosen friend mode,
 * player count and random-start flag into gameParameters or the current MultiplayerGame. Each
 * frame Update reads the Steam network state to enable the lobby buttons and, on the server side,
 * starts the session once the lobby holds the chosen number of players. Friend rows are built from
 * the Steam friends list by a coroutine that recycles MPFriendTableCell objects, and clicking a
 * row invites that friend to the lobby.
 */
using Steamworks;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MultiplayerPrototypeScreen : IGameSubScreen {

    private CUIManager  uiManager;
    /// <summary>
    /// Settings collected from the popup lists; numberOfPlayers is compared with the connected
    /// player count in Update.
    /// </summary>
    private GameParameters gameParameters = new GameParameters();

    [Header("Buttons")]
    public UIButton         createLobbyButton;
    public UIButton         exitLobbyButton;
    public UIButton         findLobbyButton;
    public UIButton         cancelFindLobbyButton;
    public UIButton         startGameButton;

    public UIButton         backButton;

    [Header("Popup lists")]
    public UIPopupList      diseaseModePopupList;
    public UIPopupList      friendModePopupList;
    public UIPopupList      winConditionPopupList;
    public UIPopupList      countryStartChoicePopupList;
    public UIPopupList      numberOfPlayersPopupList;

    public UIToggle         randomCountryStatToggle;


    [Header("Tables")]
    public UITable          friendsTable;
    public MPFriendTableCell friendTableCell;


    /// <summary>
    /// Rows currently in friendsTable, in the same order as the friends list they were populated
    /// from.
    /// </summary>
    IList<MPFriendTableCell> friendButtons;


    public GameObject       creatingLobbyOverlayPrefab;




    public override void Initialise()
    {
        base.Initialise();

        uiManager = CUIManager.instance;

        // Set replaces any handler already on each event, so calling Initialise again does not
        // stack duplicates.
        EventDelegate.Set(createLobbyButton.onClick, OnCreateLobbyButtonClick);
        EventDelegate.Set(exitLobbyButton.onClick, OnExitLobbyButtonClick);
        EventDelegate.Set(findLobbyButton.onClick, OnSearchLobbyButtonClick);
        EventDelegate.Set(cancelFindLobbyButton.onClick, OnAbortLobbySearchButtonClick);

        EventDelegate.Set(backButton.onClick, OnGoBack);
        EventDelegate.Set(startGameButton.onClick, OnStartGameButtonClick);

        EventDelegate.Set(diseaseModePopupList.onChange, OnDiseaseModeSelection);
        EventDelegate.Set(friendModePopupList.onChange, OnFriendModeSelection);
        EventDelegate.Set(winConditionPopupList.onChange, OnWinConditionSelection);
        EventDelegate.Set(countryStartChoicePopupList.onChange, OnCountryChoiceSelection);
        EventDelegate.Set(numberOfPlayersPopupList.onChange, OnNumberOfPlayersSelection);

        EventDelegate.Set(randomCountryStatToggle.onChange, OnStartRandomValueChange);
 
       
        friendButtons = new List<MPFriendTableCell>();

    }

    public override void SetActive(bool b)
    {
        base.SetActive(b);
    }

    public void Update()
    {
        CNetworkSteam steam = CNetworkManager.network as CNetworkSteam;

        // Nothing is enabled or started unless the active network is the Steam one.
        if (steam != null)
        {
            // set the button states
            CNetworkManager.ENetworkState state = steam.NetworkState;
            createLobbyButton.isEnabled = (state == CNetworkManager.ENetworkState.Idle);
       
            exitLobbyButton.isEnabled = (state == CNetworkManager.ENetworkState.InLobby);
            cancelFindLobbyButton.isEnabled = (state == CNetworkManager.ENetworkState.SearchingLobbies);
            // Start is only offered to the server, while in a lobby, and when the connected count
            // equals the chosen player count, e.g. 2 of 2.
            startGameButton.isEnabled = ((state == CNetworkManager.ENetworkState.InLobby) && (steam.NumberOfConnectedPlayers == gameParameters.numberOfPlayers) && steam.IsServer);

            // Back is blocked only while in a game.
            backButton.isEnabled = !(state == CNetworkManager.ENetworkState.InGame);

            // The same condition also starts the session directly, so the host does not need to
            // press Start once the lobby is full.
            if (state == CNetworkManager.ENetworkState.InLobby && steam.NumberOfConnectedPlayers == gameParameters.numberOfPlayers && steam.IsServer)
            {
                OnStartGameButtonClick();
            }
  
        }
    }




    public void OnGoBack()
    {
        uiManager.GoBack();
    }
    public void OnCreateLobbyButtonClick()
    {
    }

    public void OnExitLobbyButtonClick()
    {
        Debug.Log("Exit lobby button clicked");
    }

    public void OnSearchLobbyButtonClick()
    {
        Debug.Log("Search lobby button clicked");
    }
    public void OnAbortLobbySearchButtonClick()
    {
        Debug.Log("Abort lobby search button clicked");
    }

    public void OnStartGameButtonClick()
    {
        Debug.Log("Start game button clicked");
        
        MultiplayerGame game = CGameManager.game as MultiplayerGame;
        // The current game is cast to MultiplayerGame, which performs the session connection.
        game.ConnectGameSession();



    }

    public void OnDiseaseModeSelection()
    {
    }

    public void OnFriendModeSelection()
    {
        Debug.Log("Friend mode selection selection made :" + friendModePopupList.value);
        try
        {
            // The popup's text must match an INetwork.FriendMode member name; Enum.Parse here is
            // case-sensitive.
            INetwork.FriendMode mode = (INetwork.FriendMode) Enum.Parse(typeof(INetwork.FriendMode), friendModePopupList.value);
            gameParameters.friendMode = mode;
        }
        catch (OverflowException e) { Debug.LogError(e.Message); }
    }
    public void OnWinConditionSelection()
    {
    }
    public void OnCountryChoiceSelection()
    {
    }
    public void OnNumberOfPlayersSelection()
    {
        Debug.Log("Number of players selection made :" + numberOfPlayersPopupList.value);
        try
        {
            // The popup text is the player count itself, e.g. "4" becomes 4.
            int nop = int.Parse(numberOfPlayersPopupList.value);
            gameParameters.numberOfPlayers = nop;
 
        }
        catch (OverflowException e) { Debug.LogError(e.Message); }
    }

    public void OnStartRandomValueChange()
    {
        INetwork network = CNetworkManager.network;
        bool randomValue = randomCountryStatToggle.value;

        (CGameManager.game as MultiplayerGame).WantRandomGame = randomValue;
    }




    void UpdateFriendsTable()
    {
        CNetworkSteam steam = CNetworkManager.network as CNetworkSteam;
        

        if (steam != null)
        {
            List<CPlayerInfoSteam> friends = steam.GetAllFriends();

            // Friends are fetched now, but rows are built over several frames by the coroutine.
            StartCoroutine(SpawnFriendsButtons(friends));
        }

    }

    public IEnumerator SpawnFriendsButtons(List<CPlayerInfoSteam> friends)
    {
        yield return new WaitForSeconds(0.25f);

        // Iterate through our friends list
        // If the length of the list does not match our owned textures, spawn or destroy some
        int count = 0;
        // Runs up to the longer of the two lists: indexes below friends.Count fill a row, the rest
        // pool surplus rows. With 5 friends and 2 rows, rows 0-1 are reused and 2-4 created; with
        // 1 friend and 3 rows, row 0 is refilled and rows 1 and 2 are pooled.
        for (int i = 0; i < friends.Count || i < friendButtons.Count; i++)
        {
            count++;
            // Every second pass the table is repositioned and the coroutine yields a frame,
            // spreading the work for long lists over several frames.
            if (count == 2)
            {
                count = 0;
                friendsTable.repositionNow = true;
                friendsTable.Reposition();
                yield return null;
            }

            // Destroy the proper objects in our list as we iterate through friends if we need to
            if (i >= friends.Count)
            {
                MPFriendTableCell.PoolObject(friendButtons[i]);
                friendButtons.RemoveAt(i);
                // RemoveAt shifts the next surplus row into index i, so i is stepped back to visit
                // it.
                i--;
            }
            else
            {
                
                MPFriendTableCell fbutton;
                if (i >= friendButtons.Count)
                {
                    // Create and configure our friendTableCell
                    fbutton = MPFriendTableCell.CreateObject(friendTableCell);
                    fbutton.name = "Friend_" + i;
                    fbutton.transform.parent = friendsTable.transform;
                    // Zero position and unit scale are set after reparenting, before the table
                    // lays the row out.
                    fbutton.transform.localPosition = Vector3.zero;
                    fbutton.transform.localScale = Vector3.one;
                    friendButtons.Add(fbutton);
                }
                else
                {
                    fbutton = friendButtons[i];
                }
                

                // Set the cells information
                CPlayerInfoSteam steamFriend = friends[i];
                fbutton.Populate(steamFriend.steamID, steamFriend.name, steamFriend.avatar, steamFriend.isOnline, OnFriendTableCellSelect);
            }
        }

        // A final reposition covers rows added or removed after the last periodic one.
        friendsTable.repositionNow = true;
        friendsTable.Reposition();
    }

    void OnFriendTableCellSelect(CSteamID selectedSteamID)
    {
        Debug.Log("Friend : " + selectedSteamID + " clicked");
        // Send an invite to this user to join this lobby -
        CNetworkSteam steam = CNetworkManager.network as CNetworkSteam;
        // Inviting needs both a Steam network and a lobby handler; otherwise the click does
        // nothing.
        if (steam != null && steam.LobbyHandler != null)
        {
            steam.LobbyHandler.InviteUserToLobby(selectedSteamID);
        }
    }
}
