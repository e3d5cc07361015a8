// Stand-in for the Steam client API (Steamworks): SteamNetworking, peer-to-peer packets between users; there is nobody to exchange them with.
namespace Steamworks
{
    /// <summary>
    /// No other user is ever reachable: no session opens, nothing is sent and no packet arrives.
    /// No <see cref="P2PSessionRequest_t"/> or <see cref="P2PSessionConnectFail_t"/> is posted.
    /// </summary>
    public static class SteamNetworking
    {
        /// <summary>False: nobody to send to.</summary>
        public static bool SendP2PPacket(CSteamID steamIDRemote, byte[] data, uint dataSize, EP2PSend sendType, int channel)
        {
            return false;
        }

        /// <summary>False with size 0: no packet ever arrives.</summary>
        public static bool IsP2PPacketAvailable(out uint msgSize, int channel)
        {
            msgSize = 0;
            return false;
        }

        /// <summary>False, with nothing read and <see cref="CSteamID.Nil"/> as the sender.</summary>
        public static bool ReadP2PPacket(byte[] dest, uint destSize, out uint msgSize, out CSteamID steamIDRemote, int channel)
        {
            msgSize = 0;
            steamIDRemote = CSteamID.Nil;
            return false;
        }

        /// <summary>False: no user ever asks for a session.</summary>
        public static bool AcceptP2PSessionWithUser(CSteamID steamIDRemote)
        {
            return false;
        }

        /// <summary>False: no session is ever open.</summary>
        public static bool CloseP2PSessionWithUser(CSteamID steamIDRemote)
        {
            return false;
        }
    }
}
