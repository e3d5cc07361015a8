// Stand-in for the Steam client API (Steamworks): SteamMatchmaking, lobbies; only lobbies created here exist, and they hold only the local user.
using System.Collections.Generic;

namespace Steamworks
{
    /// <summary>
    /// The only lobbies are the ones created here, kept for the rest of the run. The local user is
    /// their owner and their only possible member: in a lobby from creating or joining it until
    /// leaving it. A search finds no lobbies, and joining any lobby not created here answers
    /// <c>k_EChatRoomEnterResponseDoesntExist</c>. Requests complete on the next
    /// <see cref="SteamAPI.RunCallbacks"/>.
    /// </summary>
    public static class SteamMatchmaking
    {
        sealed class Lobby
        {
            public bool LocalUserIn;
            public readonly Dictionary<string, string> Data = new Dictionary<string, string>();
        }

        static readonly object s_lock = new object();
        static readonly Dictionary<CSteamID, Lobby> s_lobbies = new Dictionary<CSteamID, Lobby>();
        static uint s_lastLobby;

        /// <summary>
        /// Completes with <c>k_EResultOK</c> and a new lobby, which the local user is already in.
        /// The lobby type and member limit are accepted and change nothing.
        /// </summary>
        public static SteamAPICall_t CreateLobby(ELobbyType lobbyType, int maxMembers)
        {
            CSteamID id;
            lock (s_lock)
            {
                // A lobby chat account in the public universe (universe 1, account type 8, lobby
                // instance flag), numbered from 1.
                id = new CSteamID((1UL << 56) | (8UL << 52) | (0x40000UL << 32) | ++s_lastLobby);
                s_lobbies[id] = new Lobby { LocalUserIn = true };
            }
            return CallbackDispatcher.NewCall(new LobbyCreated_t
            {
                m_eResult = EResult.k_EResultOK,
                m_ulSteamIDLobby = id.m_SteamID,
            });
        }

        /// <summary>Completes with no lobbies found.</summary>
        public static SteamAPICall_t RequestLobbyList()
        {
            return CallbackDispatcher.NewCall(new LobbyMatchList_t
            {
                m_nLobbiesMatching = 0,
            });
        }

        /// <summary><see cref="CSteamID.Nil"/>: a search never finds a lobby.</summary>
        public static CSteamID GetLobbyByIndex(int lobby)
        {
            return CSteamID.Nil;
        }

        /// <summary>
        /// For a lobby created here the local user is (back) in it and the answer is
        /// <c>k_EChatRoomEnterResponseSuccess</c>; any other lobby answers
        /// <c>k_EChatRoomEnterResponseDoesntExist</c>.
        /// </summary>
        public static SteamAPICall_t JoinLobby(CSteamID steamIDLobby)
        {
            EChatRoomEnterResponse response;
            lock (s_lock)
            {
                Lobby lobby;
                if (s_lobbies.TryGetValue(steamIDLobby, out lobby))
                {
                    lobby.LocalUserIn = true;
                    response = EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess;
                }
                else
                {
                    response = EChatRoomEnterResponse.k_EChatRoomEnterResponseDoesntExist;
                }
            }
            return CallbackDispatcher.NewCall(new LobbyEnter_t
            {
                m_ulSteamIDLobby = steamIDLobby.m_SteamID,
                m_EChatRoomEnterResponse = (uint)response,
            });
        }

        /// <summary>The local user is no longer in the lobby; its data stays.</summary>
        public static void LeaveLobby(CSteamID steamIDLobby)
        {
            lock (s_lock)
            {
                Lobby lobby;
                if (s_lobbies.TryGetValue(steamIDLobby, out lobby))
                    lobby.LocalUserIn = false;
            }
        }

        /// <summary>False: there is nobody to invite.</summary>
        public static bool InviteUserToLobby(CSteamID steamIDLobby, CSteamID steamIDInvitee)
        {
            return false;
        }

        /// <summary>1 while the local user is in a lobby created here; 0 otherwise.</summary>
        public static int GetNumLobbyMembers(CSteamID steamIDLobby)
        {
            lock (s_lock)
            {
                Lobby lobby;
                return s_lobbies.TryGetValue(steamIDLobby, out lobby) && lobby.LocalUserIn ? 1 : 0;
            }
        }

        /// <summary>The local user at index 0 of a lobby created here that they are in; otherwise <see cref="CSteamID.Nil"/>.</summary>
        public static CSteamID GetLobbyMemberByIndex(CSteamID steamIDLobby, int member)
        {
            return member >= 0 && member < GetNumLobbyMembers(steamIDLobby) ? SteamUser.LocalUser : CSteamID.Nil;
        }

        /// <summary>The local user for a lobby created here; <see cref="CSteamID.Nil"/> for any other.</summary>
        public static CSteamID GetLobbyOwner(CSteamID steamIDLobby)
        {
            lock (s_lock)
                return s_lobbies.ContainsKey(steamIDLobby) ? SteamUser.LocalUser : CSteamID.Nil;
        }

        /// <summary>Stores the value under the key for a lobby created here; false for any other lobby or a null key.</summary>
        public static bool SetLobbyData(CSteamID steamIDLobby, string key, string value)
        {
            if (key == null) return false;
            lock (s_lock)
            {
                Lobby lobby;
                if (!s_lobbies.TryGetValue(steamIDLobby, out lobby))
                    return false;
                lobby.Data[key] = value ?? string.Empty;
                return true;
            }
        }

        /// <summary>The value stored under the key; empty when there is none.</summary>
        public static string GetLobbyData(CSteamID steamIDLobby, string key)
        {
            if (key == null) return string.Empty;
            lock (s_lock)
            {
                Lobby lobby;
                string value;
                if (s_lobbies.TryGetValue(steamIDLobby, out lobby) && lobby.Data.TryGetValue(key, out value))
                    return value;
                return string.Empty;
            }
        }
    }
}
