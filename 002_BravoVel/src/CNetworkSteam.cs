/*
 * Runs multiplayer over Steam. SteamLobbyHandler creates, searches for and joins matchmaking
 * lobbies, and turns lobby membership into the network's connected players, server flag and state.
 * CNetworkSteam owns the player list, the P2P sessions and the session callbacks. SendRPC packs an
 * RPCData into a tagged binary packet and sends it reliably to the other members on the RPC's
 * channel. PollSteamNetwork reads the packets, unpacks them and hands them to Receive, which finds
 * the method by name on the view's components through reflection. Every lobby and session callback
 * is delivered only by SteamAPI.RunCallbacks in Update.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.NetworkInformation;
using System.Reflection;
using Steamworks;
using UnityEngine;

/// <summary>
/// The Steam network backend: lobbies through Steam matchmaking (LobbyHandler), game messages as
/// P2P packets between the lobby's members, and the local Steam user as the local player. RPCs are
/// packed into packets by SendRPC and run on arrival by PollSteamNetwork, on the components of the
/// network view they were sent from.
/// </summary>
public class CNetworkSteam : CNetworkManager
{
    /// <summary>
    /// Lobby matchmaking: creating, finding, joining and leaving a lobby, and inviting friends.
    /// Lobby members are the network's connected players.
    /// </summary>
    public class SteamLobbyHandler
    {
        /// <summary>
        /// The owning network, whose players, server flag and state this handler sets.
        /// </summary>
        private readonly CNetworkSteam network;
        /// <summary>
        /// Each CallResult delivers the answer to one asynchronous Steam request. Leave cancels all
        /// three, so a late answer no longer arrives.
        /// </summary>
        private CallResult<LobbyCreated_t> lobbyCreated;
        private CallResult<LobbyMatchList_t> lobbyMatchList;
        private CallResult<LobbyEnter_t> lobbyEntered;
        /// <summary>
        /// Registered for the handler's whole life and removed only by Release.
        /// </summary>
        private Callback<LobbyChatUpdate_t> lobbyChatUpdate;
        /// <summary>Lobbies found by a quick match search, tried in order.</summary>
        private readonly List<CSteamID> candidates = new List<CSteamID>();
        /// <summary>A quick match keeps searching until its lobby is full.</summary>
        private bool quickMatch;

        public CSteamID LobbyID { get; private set; }
        public GameParameters Parameters { get; private set; }

        public bool InLobby
        {
            // Nil marks "no lobby"; Leave sets it back.
            get { return LobbyID != CSteamID.Nil; }
        }

        public bool IsOwner
        {
            // Asked of Steam each time rather than stored; RefreshMembers copies it into IsServer.
            get { return InLobby && SteamMatchmaking.GetLobbyOwner(LobbyID) == SteamUser.GetSteamID(); }
        }

        public SteamLobbyHandler(CNetworkSteam network)
        {
            this.network = network;
            LobbyID = CSteamID.Nil;
            Parameters = new GameParameters();
            lobbyCreated = CallResult<LobbyCreated_t>.Create(OnLobbyCreated);
            lobbyMatchList = CallResult<LobbyMatchList_t>.Create(OnLobbyMatchList);
            lobbyEntered = CallResult<LobbyEnter_t>.Create(OnLobbyEntered);
            lobbyChatUpdate = Callback<LobbyChatUpdate_t>.Create(OnLobbyChatUpdate);
        }

        /// <summary>Hosts a lobby with these settings; friendMode decides who may join.</summary>
        public void CreateLobby(GameParameters parameters)
        {
            // Leaving first cancels any search or join in progress and drops an existing lobby.
            Leave();
            Parameters = parameters;
            quickMatch = false;
            // numberOfPlayers is also the lobby's member limit.
            lobbyCreated.Set(SteamMatchmaking.CreateLobby(LobbyType(parameters.friendMode), parameters.numberOfPlayers));
        }

        /// <summary>
        /// Quick match: joins an open public lobby of the same game type and network version, or
        /// hosts one and waits in it for an opponent.
        /// </summary>
        public void FindLobby(GameParameters parameters)
        {
            Leave();
            Parameters = parameters;
            // Quick match lobbies are always public. Parameters is the caller's object, so the
            // caller's friendMode changes too.
            Parameters.friendMode = INetwork.FriendMode.Public;
            quickMatch = true;
            network.NetworkState = ENetworkState.SearchingLobbies;
            lobbyMatchList.Set(SteamMatchmaking.RequestLobbyList());
        }

        public void CancelSearch()
        {
            // Only a quick match that is still searching is cancelled; a hosted lobby or a running
            // game stays.
            if (quickMatch && network.NetworkState == ENetworkState.SearchingLobbies)
            {
                Leave();
            }
        }

        public void JoinLobby(CSteamID lobby)
        {
            lobbyEntered.Set(SteamMatchmaking.JoinLobby(lobby));
        }

        public void Leave()
        {
            lobbyCreated.Cancel();
            lobbyMatchList.Cancel();
            lobbyEntered.Cancel();
            candidates.Clear();
            quickMatch = false;
            if (InLobby)
            {
                SteamMatchmaking.LeaveLobby(LobbyID);
                LobbyID = CSteamID.Nil;
            }
            // An empty member list leaves only the local player connected and closes the sessions
            // with everyone else.
            network.SetMembers(new List<CSteamID>());
            network.IsServer = false;
            network.NetworkState = ENetworkState.Idle;
        }

        /// <summary>Stops listening to Steam; the handler is not used again.</summary>
        public void Release()
        {
            Leave();
            lobbyChatUpdate.Unregister();
        }

        public bool InviteUserToLobby(CSteamID user)
        {
            return InLobby && SteamMatchmaking.InviteUserToLobby(LobbyID, user);
        }

        /// <summary>Opens Steam's own invite dialog for this lobby.</summary>
        public void ShowInviteDialog()
        {
            if (InLobby)
            {
                SteamFriends.ActivateGameOverlayInviteDialog(LobbyID);
            }
        }

        private static ELobbyType LobbyType(INetwork.FriendMode mode)
        {
            switch (mode)
            {
                case INetwork.FriendMode.Public:
                    return ELobbyType.k_ELobbyTypePublic;
                case INetwork.FriendMode.Friends:
                    return ELobbyType.k_ELobbyTypeFriendsOnly;
                default:
                    // Any other mode gives a private lobby.
                    return ELobbyType.k_ELobbyTypePrivate;
            }
        }

        private void OnLobbyCreated(LobbyCreated_t result, bool ioFailure)
        {
            // A failed creation resets everything to idle, including a quick match that fell back
            // to hosting.
            if (ioFailure || result.m_eResult != EResult.k_EResultOK)
            {
                Debug.LogWarning("Lobby creation failed: " + result.m_eResult);
                Leave();
                return;
            }
            LobbyID = new CSteamID(result.m_ulSteamIDLobby);
            // These fields are filled before the lobby data is written, so joining clients can
            // read the host, version and settings under the keys that Suits and ReadParameters
            // use.
            Parameters.lobbyID = LobbyID.ToString();
            Parameters.hostPlayerID = network.LocalPlayerInfo.PlayerID;
            Parameters.multiplayerGameVersion = network.GameNetworkVersion;
            foreach (KeyValuePair<string, string> entry in Parameters.GetLobbyData())
            {
                SteamMatchmaking.SetLobbyData(LobbyID, entry.Key, entry.Value);
            }
            // The new host is usually the only member. A quick match below its player count
            // therefore stays in SearchingLobbies while it waits.
            RefreshMembers();
        }

        private void OnLobbyMatchList(LobbyMatchList_t result, bool ioFailure)
        {
            candidates.Clear();
            // After an I/O failure no candidates are kept, so the quick match goes straight to
            // hosting.
            if (!ioFailure)
            {
                for (int i = 0; i < result.m_nLobbiesMatching; i++)
                {
                    CSteamID lobby = SteamMatchmaking.GetLobbyByIndex(i);
                    if (Suits(lobby))
                    {
                        candidates.Add(lobby);
                    }
                }
            }
            TryNextCandidate();
        }

        private bool Suits(CSteamID lobby)
        {
            // Compares the lobby data strings: the friend mode's enum name, and the game type and
            // version as integers. A lobby that already holds numberOfPlayers members is skipped,
            // so for a 2-player match a lobby with 1 member suits and one with 2 does not.
            return SteamMatchmaking.GetLobbyData(lobby, "friendMode") == INetwork.FriendMode.Public.ToString()
                && SteamMatchmaking.GetLobbyData(lobby, "multiplayerGameType") == ((int)Parameters.gameType).ToString()
                && SteamMatchmaking.GetLobbyData(lobby, "multiplayerGameVersion") == network.GameNetworkVersion.ToString()
                && SteamMatchmaking.GetNumLobbyMembers(lobby) < Parameters.numberOfPlayers;
        }

        /// <summary>With no lobby left to try, the quick match hosts its own public lobby.</summary>
        private void TryNextCandidate()
        {
            if (candidates.Count > 0)
            {
                CSteamID lobby = candidates[0];
                // Candidates are tried one at a time in Steam's order; each failed join returns
                // here through OnLobbyEntered.
                candidates.RemoveAt(0);
                JoinLobby(lobby);
                return;
            }
            // Hosting uses the public quick match settings that FindLobby put into Parameters.
            lobbyCreated.Set(SteamMatchmaking.CreateLobby(ELobbyType.k_ELobbyTypePublic, Parameters.numberOfPlayers));
        }

        private void OnLobbyEntered(LobbyEnter_t result, bool ioFailure)
        {
            if (ioFailure || result.m_EChatRoomEnterResponse != (uint)EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess)
            {
                if (quickMatch)
                {
                    // A quick match moves on to the next candidate, or hosts once none remain; a
                    // direct join gives up and leaves.
                    TryNextCandidate();
                }
                else
                {
                    Debug.LogWarning("Could not join lobby " + result.m_ulSteamIDLobby);
                    Leave();
                }
                return;
            }
            LobbyID = new CSteamID(result.m_ulSteamIDLobby);
            // Parameters are read before RefreshMembers, which compares the member count with
            // numberOfPlayers.
            ReadParameters();
            RefreshMembers();
        }

        /// <summary>A joining player takes the host's settings from the lobby data.</summary>
        private void ReadParameters()
        {
            int value;
            Parameters.lobbyID = LobbyID.ToString();
            Parameters.hostPlayerID = SteamMatchmaking.GetLobbyData(LobbyID, "hostPlayerID");
            // A missing or unparsable entry leaves the current value, and the player count must
            // also be positive.
            if (int.TryParse(SteamMatchmaking.GetLobbyData(LobbyID, "numberOfPlayers"), out value) && value > 0)
            {
                Parameters.numberOfPlayers = value;
            }
            if (int.TryParse(SteamMatchmaking.GetLobbyData(LobbyID, "multiplayerGameType"), out value))
            {
                Parameters.gameType = (IGame.GameType)value;
            }
            if (int.TryParse(SteamMatchmaking.GetLobbyData(LobbyID, "gameDifficulty"), out value))
            {
                Parameters.gameDifficulty = value;
            }
            if (int.TryParse(SteamMatchmaking.GetLobbyData(LobbyID, "multiplayerGameVersion"), out value))
            {
                Parameters.multiplayerGameVersion = value;
            }
            INetwork.FriendMode mode;
            // friendMode is stored as the enum's name, so it is parsed by name.
            if (Enum.TryParse(SteamMatchmaking.GetLobbyData(LobbyID, "friendMode"), out mode))
            {
                Parameters.friendMode = mode;
            }
        }

        private void OnLobbyChatUpdate(LobbyChatUpdate_t update)
        {
            // Updates that belong to other lobbies are ignored.
            if (InLobby && update.m_ulSteamIDLobby == LobbyID.m_SteamID)
            {
                RefreshMembers();
            }
        }

        /// <summary>
        /// The members become the connected players. A game that loses a player waits for them to
        /// come back; a quick match searches on until the lobby is full.
        /// </summary>
        private void RefreshMembers()
        {
            List<CSteamID> members = new List<CSteamID>();
            int count = SteamMatchmaking.GetNumLobbyMembers(LobbyID);
            for (int i = 0; i < count; i++)
            {
                members.Add(SteamMatchmaking.GetLobbyMemberByIndex(LobbyID, i));
            }
            network.SetMembers(members);
            network.IsServer = IsOwner;

            // With 2 players, both present means full. One leaving during a game gives
            // WaitingForReconnect, and their return restores InGame.
            bool full = members.Count >= Parameters.numberOfPlayers;
            ENetworkState state = network.NetworkState;
            if (state == ENetworkState.InGame || state == ENetworkState.WaitingForReconnect)
            {
                network.NetworkState = full ? ENetworkState.InGame : ENetworkState.WaitingForReconnect;
            }
            else
            {
                // Outside a game, a quick match lobby below the player count stays in
                // SearchingLobbies; every other case is InLobby.
                network.NetworkState = quickMatch && !full ? ENetworkState.SearchingLobbies : ENetworkState.InLobby;
            }
        }
    }

    /// <summary>Parameter type tags of a packed RPC.</summary>
    private enum ArgType : byte
    {
        /// <summary>
        /// Each argument is preceded by one of these as a byte. The numeric values form the wire
        /// format, so both ends need the same list in the same order.
        /// </summary>
        Null,
        Bool,
        Byte,
        Int,
        Long,
        Float,
        Double,
        String,
        Vector3,
        IntArray,
        FloatArray,
        StringArray
    }

    /// <summary>
    /// Version of the game's network messages. Lobbies carry it, and a quick match only joins
    /// lobbies of the same version.
    /// </summary>
    public int GameNetworkVersion = 1;

    public SteamLobbyHandler LobbyHandler { get; private set; }

    private Callback<P2PSessionRequest_t> p2pSessionRequest;
    private Callback<P2PSessionConnectFail_t> p2pSessionConnectFail;
    private Callback<GameLobbyJoinRequested_t> gameLobbyJoinRequested;

    public override bool IsInternetAvailable
    {
        // Needs both a running Steam client and an available network interface.
        get { return SteamAPI.IsSteamRunning() && NetworkInterface.GetIsNetworkAvailable(); }
    }

    public override void OnInitialize()
    {
        // An existing local player is kept; otherwise one is made from the signed-in Steam user.
        if (localPlayerInfo == null)
        {
            localPlayerInfo = new CPlayerInfoSteam(SteamUser.GetSteamID());
        }
        // The local player is the first connected player, and SetMembers keeps it first.
        connectedPlayerInfos.Add(localPlayerInfo);
        IsServer = false;
        IsOfflineGame = false;
        NetworkState = ENetworkState.Idle;
        LobbyHandler = new SteamLobbyHandler(this);
        // These fire only while Update calls SteamAPI.RunCallbacks.
        p2pSessionRequest = Callback<P2PSessionRequest_t>.Create(OnP2PSessionRequest);
        p2pSessionConnectFail = Callback<P2PSessionConnectFail_t>.Create(OnP2PSessionConnectFail);
        gameLobbyJoinRequested = Callback<GameLobbyJoinRequested_t>.Create(OnGameLobbyJoinRequested);
    }

    public override void OnTerminate()
    {
        // Closes the P2P sessions with every other connected player, then leaves any lobby and
        // stops the lobby callback.
        CloseSessions();
        if (LobbyHandler != null)
        {
            LobbyHandler.Release();
            LobbyHandler = null;
        }
        // The three callbacks are created together, so one null check covers them.
        if (p2pSessionRequest != null)
        {
            p2pSessionRequest.Unregister();
            p2pSessionConnectFail.Unregister();
            gameLobbyJoinRequested.Unregister();
        }
        IsServer = false;
        IsOfflineGame = false;
        NetworkState = ENetworkState.Idle;
    }

    /// <summary>Steam answers requests and reports events from here, once a frame.</summary>
    protected override void Update()
    {
        SteamAPI.RunCallbacks();
    }

    private void OnApplicationQuit()
    {
        SaveLocalPlayerData();
    }

    public override void SaveLocalPlayerData()
    {
        if (localPlayerInfo != null)
        {
            localPlayerInfo.Save();
        }
    }

    /// <summary>An offline game (against the computer) runs everything on this machine.</summary>
    public override void SetIsOfflineGame(bool offline)
    {
        IsOfflineGame = offline;
        if (offline)
        {
            // Setting offline to false leaves IsServer as it was; for online play, RefreshMembers
            // and Leave set it.
            IsServer = true;
        }
    }

    /// <summary>The lobby's players start exchanging game messages.</summary>
    public override void ConnectGameSession()
    {
        if (!IsOfflineGame)
        {
            foreach (IPlayerInfo player in connectedPlayerInfos)
            {
                CPlayerInfoSteam steamPlayer = player as CPlayerInfoSteam;
                if (steamPlayer != null && player != localPlayerInfo)
                {
                    // Accepts a session with each other player so their packets get through;
                    // OnP2PSessionRequest does the same for a player who opens one first.
                    SteamNetworking.AcceptP2PSessionWithUser(steamPlayer.steamID);
                }
            }
        }
        // The state becomes InGame even for an offline game.
        NetworkState = ENetworkState.InGame;
    }

    public override IPlayerInfo GetPlayerInfo(string playerID)
    {
        // Matches on the PlayerID string; callers look up Steam peers by the decimal form of their
        // SteamID.
        return connectedPlayerInfos != null ? connectedPlayerInfos.Find(p => p.PlayerID == playerID) : null;
    }

    /// <summary>The local user's Steam friends.</summary>
    public List<CPlayerInfoSteam> GetAllFriends()
    {
        List<CPlayerInfoSteam> friends = new List<CPlayerInfoSteam>();
        // Only immediate friends are listed.
        int count = SteamFriends.GetFriendCount(EFriendFlags.k_EFriendFlagImmediate);
        for (int i = 0; i < count; i++)
        {
            friends.Add(new CPlayerInfoSteam(SteamFriends.GetFriendByIndex(i, EFriendFlags.k_EFriendFlagImmediate)));
        }
        return friends;
    }

    /// <summary>
    /// A game started from a Steam invite gets "+connect_lobby &lt;id&gt;" on its command line; that
    /// lobby is joined once the menus are up.
    /// </summary>
    public void CheckForPreStartupLobyInvite()
    {
        string[] args = Environment.GetCommandLineArgs();
        // Stops one short of the end because the lobby id is the argument after the flag.
        for (int i = 0; i < args.Length - 1; i++)
        {
            ulong lobby;
            if (args[i] == "+connect_lobby" && ulong.TryParse(args[i + 1], out lobby))
            {
                LobbyHandler.JoinLobby(new CSteamID(lobby));
                return;
            }
        }
    }

    /// <summary>Lobby members become the connected players; the local player always stays.</summary>
    private void SetMembers(List<CSteamID> members)
    {
        List<IPlayerInfo> players = new List<IPlayerInfo>();
        players.Add(localPlayerInfo);
        foreach (CSteamID member in members)
        {
            // The local user is already first in the list and is not added twice.
            if (member == SteamUser.GetSteamID())
            {
                continue;
            }
            // Existing player objects are reused rather than recreated on each refresh.
            IPlayerInfo player = GetPlayerInfo(member.m_SteamID.ToString()) ?? new CPlayerInfoSteam(member);
            players.Add(player);
        }
        foreach (IPlayerInfo player in connectedPlayerInfos)
        {
            CPlayerInfoSteam steamPlayer = player as CPlayerInfoSteam;
            if (steamPlayer != null && !players.Contains(player))
            {
                // Anyone no longer in the lobby loses their P2P session before the list is
                // replaced.
                SteamNetworking.CloseP2PSessionWithUser(steamPlayer.steamID);
            }
        }
        connectedPlayerInfos.Clear();
        connectedPlayerInfos.AddRange(players);
    }

    private void CloseSessions()
    {
        if (connectedPlayerInfos == null)
        {
            return;
        }
        foreach (IPlayerInfo player in connectedPlayerInfos)
        {
            CPlayerInfoSteam steamPlayer = player as CPlayerInfoSteam;
            if (steamPlayer != null && player != localPlayerInfo)
            {
                SteamNetworking.CloseP2PSessionWithUser(steamPlayer.steamID);
            }
        }
    }

    private void OnP2PSessionRequest(P2PSessionRequest_t request)
    {
        // Only players in the lobby may open a session.
        if (GetPlayerInfo(request.m_steamIDRemote.m_SteamID.ToString()) != null)
        {
            SteamNetworking.AcceptP2PSessionWithUser(request.m_steamIDRemote);
        }
    }

    private void OnP2PSessionConnectFail(P2PSessionConnectFail_t failure)
    {
        Debug.LogWarning("Lost connection to " + failure.m_steamIDRemote);
        if (NetworkState == ENetworkState.InGame)
        {
            // Losing a peer during a game switches to WaitingForReconnect; RefreshMembers returns
            // to InGame once the lobby is full again.
            NetworkState = ENetworkState.WaitingForReconnect;
        }
    }

    /// <summary>The player accepted a friend's invite in Steam while the game was running.</summary>
    private void OnGameLobbyJoinRequested(GameLobbyJoinRequested_t request)
    {
        // An invite is followed only outside a game; during a game it is ignored.
        if (NetworkState == ENetworkState.Idle || NetworkState == ENetworkState.InLobby || NetworkState == ENetworkState.SearchingLobbies)
        {
            LobbyHandler.Leave();
            LobbyHandler.JoinLobby(request.m_steamIDLobby);
        }
    }

    #region RPC
    /// <summary>
    /// Everyone but this machine gets the packet; All also runs the call here, and a Player target
    /// that is the local player runs only here. An offline game has no one to send to.
    /// </summary>
    public override void SendRPC(RPCData rpcData, IPlayerInfo targetPlayerInfo = null, bool flush = false)
    {
        // Tracing the targets: All sends to every other player and runs here. Others only sends.
        // Player aimed at the local player runs only here and sends nothing. Player aimed at
        // someone else is sent to that one player only.
        bool runHere = rpcData.target == RPCTarget.All || (rpcData.target == RPCTarget.Player && targetPlayerInfo == localPlayerInfo);
        if (!IsOfflineGame && !(rpcData.target == RPCTarget.Player && targetPlayerInfo == localPlayerInfo))
        {
            byte[] packet = Pack(rpcData);
            foreach (IPlayerInfo player in connectedPlayerInfos)
            {
                CPlayerInfoSteam steamPlayer = player as CPlayerInfoSteam;
                if (steamPlayer == null || player == localPlayerInfo)
                {
                    continue;
                }
                if (rpcData.target == RPCTarget.Player && player != targetPlayerInfo)
                {
                    continue;
                }
                // Reliable delivery on the RPC's channel number, so the receiver picks it up only
                // when it polls that same channel.
                if (!SteamNetworking.SendP2PPacket(steamPlayer.steamID, packet, (uint)packet.Length, EP2PSend.k_EP2PSendReliable, (int)rpcData.channel))
                {
                    Debug.LogWarning("Could not send " + rpcData.method + " to " + player.name);
                }
            }
        }
        if (runHere)
        {
            Receive(rpcData, localPlayerInfo);
        }
    }

    /// <summary>Runs every RPC that has arrived on the channel.</summary>
    public void PollSteamNetwork(NetworkChannel channel)
    {
        uint size;
        while (SteamNetworking.IsP2PPacketAvailable(out size, (int)channel))
        {
            // The buffer is sized to the packet that is waiting.
            byte[] packet = new byte[size];
            uint read;
            CSteamID remote;
            if (!SteamNetworking.ReadP2PPacket(packet, size, out read, out remote, (int)channel))
            {
                // A failed read ends this round of polling; any remaining packets wait for the
                // next call.
                break;
            }
            IPlayerInfo sender = GetPlayerInfo(remote.m_SteamID.ToString());
            if (sender == null)
            {
                // Packets from anyone who is not a connected player are dropped.
                continue;
            }
            RPCData rpcData;
            try
            {
                // A malformed packet is logged and skipped, so the loop goes on with the next
                // packet.
                rpcData = Unpack(packet, (int)read);
            }
            catch (Exception e)
            {
                Debug.LogWarning("Unreadable packet from " + sender.name + ": " + e.Message);
                continue;
            }
            // The channel is not part of the packet, so it is taken from where the packet arrived.
            rpcData.channel = channel;
            Receive(rpcData, sender);
        }
    }

    /// <summary>
    /// Runs the method on a component of the view's object. A method with one parameter more than
    /// was sent, of type IPlayerInfo, is also given the sender.
    /// </summary>
    private void Receive(RPCData rpcData, IPlayerInfo sender)
    {
        INetworkView view = FindNetworkView(rpcData.viewID);
        if (view == null)
        {
            Debug.LogWarning("RPC " + rpcData.method + " for unknown view " + rpcData.viewID);
            return;
        }
        object[] args = rpcData.parameters ?? new object[0];
        // Searches every MonoBehaviour on the view and every instance method of any visibility.
        // The first method whose name and parameter count fit is called, so overloads with the
        // same count are not told apart.
        foreach (MonoBehaviour behaviour in view.GetComponents<MonoBehaviour>())
        {
            foreach (MethodInfo method in behaviour.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (method.Name != rpcData.method)
                {
                    continue;
                }
                ParameterInfo[] parameters = method.GetParameters();
                // Example: two arguments sent to a method taking (int, float, IPlayerInfo) match
                // withSender, and the sender fills the third slot.
                bool withSender = parameters.Length == args.Length + 1 && parameters[args.Length].ParameterType == typeof(IPlayerInfo);
                if (parameters.Length != args.Length && !withSender)
                {
                    continue;
                }
                object[] callArgs = new object[parameters.Length];
                for (int i = 0; i < args.Length; i++)
                {
                    // Sent values are adapted to the parameter types; for example, an Int-tagged
                    // value becomes the enum the method expects.
                    callArgs[i] = ConvertArg(args[i], parameters[i].ParameterType);
                }
                if (withSender)
                {
                    callArgs[args.Length] = sender;
                }
                method.Invoke(behaviour, callArgs);
                // Only the first matching method runs.
                return;
            }
        }
        Debug.LogWarning("No receiver for RPC " + rpcData.method);
    }

    private static object ConvertArg(object value, Type type)
    {
        // Null and values already of the right type pass unchanged; anything else goes through
        // Convert.ChangeType.
        if (value == null || type.IsInstanceOfType(value))
        {
            return value;
        }
        if (type.IsEnum)
        {
            // Enums travel as Int, so the int is turned back into the parameter's enum type here.
            return Enum.ToObject(type, value);
        }
        return Convert.ChangeType(value, type);
    }

    private static byte[] Pack(RPCData rpcData)
    {
        using (MemoryStream stream = new MemoryStream())
        using (BinaryWriter writer = new BinaryWriter(stream))
        {
            // Layout: view id, method name, argument count, then each tagged argument.
            writer.Write(rpcData.viewID);
            writer.Write(rpcData.method);
            object[] args = rpcData.parameters ?? new object[0];
            writer.Write(args.Length);
            foreach (object arg in args)
            {
                WriteArg(writer, arg);
            }
            writer.Flush();
            return stream.ToArray();
        }
    }

    private static void WriteArg(BinaryWriter writer, object arg)
    {
        if (arg == null) { writer.Write((byte)ArgType.Null); }
        else if (arg is bool) { writer.Write((byte)ArgType.Bool); writer.Write((bool)arg); }
        else if (arg is byte) { writer.Write((byte)ArgType.Byte); writer.Write((byte)arg); }
        else if (arg is Enum || arg is int) { writer.Write((byte)ArgType.Int); writer.Write(Convert.ToInt32(arg)); }
        else if (arg is long) { writer.Write((byte)ArgType.Long); writer.Write((long)arg); }
        else if (arg is float) { writer.Write((byte)ArgType.Float); writer.Write((float)arg); }
        else if (arg is double) { writer.Write((byte)ArgType.Double); writer.Write((double)arg); }
        else if (arg is string) { writer.Write((byte)ArgType.String); writer.Write((string)arg); }
        else if (arg is Vector3)
        {
            Vector3 v = (Vector3)arg;
            writer.Write((byte)ArgType.Vector3);
            writer.Write(v.x);
            writer.Write(v.y);
            writer.Write(v.z);
        }
        else if (arg is int[])
        {
            int[] values = (int[])arg;
            writer.Write((byte)ArgType.IntArray);
            writer.Write(values.Length);
            foreach (int value in values) writer.Write(value);
        }
        else if (arg is float[])
        {
            float[] values = (float[])arg;
            writer.Write((byte)ArgType.FloatArray);
            writer.Write(values.Length);
            foreach (float value in values) writer.Write(value);
        }
        else if (arg is string[])
        {
            string[] values = (string[])arg;
            writer.Write((byte)ArgType.StringArray);
            writer.Write(values.Length);
            // Null entries become empty strings, since BinaryWriter cannot write a null string.
            foreach (string value in values) writer.Write(value ?? string.Empty);
        }
        else
        {
            // Any other type throws, so SendRPC stops before sending anything.
            throw new ArgumentException("RPC argument of type " + arg.GetType() + " cannot be sent");
        }
    }

    private static RPCData Unpack(byte[] packet, int length)
    {
        using (BinaryReader reader = new BinaryReader(new MemoryStream(packet, 0, length)))
        {
            RPCData rpcData = RPCData.Create();
            rpcData.viewID = reader.ReadByte();
            rpcData.method = reader.ReadString();
            // The target is not carried in the packet; a received call is marked Others.
            rpcData.target = RPCTarget.Others;
            object[] args = new object[reader.ReadInt32()];
            for (int i = 0; i < args.Length; i++)
            {
                args[i] = ReadArg(reader);
            }
            rpcData.parameters = args;
            return rpcData;
        }
    }

    private static object ReadArg(BinaryReader reader)
    {
        switch ((ArgType)reader.ReadByte())
        {
            case ArgType.Null: return null;
            case ArgType.Bool: return reader.ReadBoolean();
            case ArgType.Byte: return reader.ReadByte();
            case ArgType.Int: return reader.ReadInt32();
            case ArgType.Long: return reader.ReadInt64();
            case ArgType.Float: return reader.ReadSingle();
            case ArgType.Double: return reader.ReadDouble();
            case ArgType.String: return reader.ReadString();
            case ArgType.Vector3: return new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
            case ArgType.IntArray:
            {
                int[] values = new int[reader.ReadInt32()];
                for (int i = 0; i < values.Length; i++) values[i] = reader.ReadInt32();
                return values;
            }
            case ArgType.FloatArray:
            {
                float[] values = new float[reader.ReadInt32()];
                for (int i = 0; i < values.Length; i++) values[i] = reader.ReadSingle();
                return values;
            }
            case ArgType.StringArray:
            {
                string[] values = new string[reader.ReadInt32()];
                for (int i = 0; i < values.Length; i++) values[i] = reader.ReadString();
                return values;
            }
            default:
                // An unknown tag throws, and PollSteamNetwork catches and logs it.
                throw new InvalidDataException("Unknown argument type");
        }
    }
    #endregion
}
