// Stand-in for the Steam client API (Steamworks): SteamUser and SteamFriends, the one local user and a friends list with nobody on it.
using System;

namespace Steamworks
{
    public static class SteamUser
    {
        // An individual account in the public universe (universe 1, account type 1, instance 1)
        // with account number 1.
        internal static readonly CSteamID LocalUser = new CSteamID((1UL << 56) | (1UL << 52) | (1UL << 32) | 1UL);

        /// <summary>The one local user.</summary>
        public static CSteamID GetSteamID()
        {
            return LocalUser;
        }
    }

    public static class SteamFriends
    {
        /// <summary>The local user's name: the name of the operating-system account running the game.</summary>
        public static string GetPersonaName()
        {
            return Environment.UserName ?? string.Empty;
        }

        /// <summary>The local user's name for the local user; empty for anyone else (nobody else is known).</summary>
        public static string GetFriendPersonaName(CSteamID steamIDFriend)
        {
            return steamIDFriend == SteamUser.LocalUser ? GetPersonaName() : string.Empty;
        }

        /// <summary>
        /// False, meaning nothing will be fetched and no <see cref="PersonaStateChange_t"/> will be
        /// posted: what is known about the user is already all there is.
        /// </summary>
        public static bool RequestUserInformation(CSteamID steamIDUser, bool requireNameOnly)
        {
            return false;
        }

        /// <summary>0: the friends list is empty.</summary>
        public static int GetFriendCount(EFriendFlags friendFlags)
        {
            return 0;
        }

        /// <summary><see cref="CSteamID.Nil"/>: there is no friend at any index.</summary>
        public static CSteamID GetFriendByIndex(int friend, EFriendFlags friendFlags)
        {
            return CSteamID.Nil;
        }

        /// <summary>Online for the local user; offline for anyone else.</summary>
        public static EPersonaState GetFriendPersonaState(CSteamID steamIDFriend)
        {
            return steamIDFriend == SteamUser.LocalUser ? EPersonaState.k_EPersonaStateOnline : EPersonaState.k_EPersonaStateOffline;
        }

        /// <summary>Does nothing: there is no overlay.</summary>
        public static void ActivateGameOverlayInviteDialog(CSteamID steamIDLobby)
        {
        }
    }
}
