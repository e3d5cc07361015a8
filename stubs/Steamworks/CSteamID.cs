// Stand-in for the Steam client API (Steamworks): CSteamID, the 64-bit Steam account identifier, and AccountID_t, its 32-bit account part.
using System;

namespace Steamworks
{
    [Serializable]
    public struct CSteamID : IEquatable<CSteamID>
    {
        public static readonly CSteamID Nil = new CSteamID(0UL);

        public ulong m_SteamID;

        public CSteamID(ulong steamID)
        {
            m_SteamID = steamID;
        }

        /// <summary>The account number held in the low 32 bits.</summary>
        public AccountID_t GetAccountID()
        {
            return new AccountID_t((uint)(m_SteamID & 0xFFFFFFFFUL));
        }

        public bool Equals(CSteamID other) => m_SteamID == other.m_SteamID;
        public override bool Equals(object obj) => obj is CSteamID other && Equals(other);
        public override int GetHashCode() => m_SteamID.GetHashCode();
        public override string ToString() => m_SteamID.ToString();
        public static bool operator ==(CSteamID a, CSteamID b) => a.m_SteamID == b.m_SteamID;
        public static bool operator !=(CSteamID a, CSteamID b) => a.m_SteamID != b.m_SteamID;
    }

    [Serializable]
    public struct AccountID_t : IEquatable<AccountID_t>
    {
        public uint m_AccountID;

        public AccountID_t(uint accountID)
        {
            m_AccountID = accountID;
        }

        public bool Equals(AccountID_t other) => m_AccountID == other.m_AccountID;
        public override bool Equals(object obj) => obj is AccountID_t other && Equals(other);
        public override int GetHashCode() => m_AccountID.GetHashCode();
        public override string ToString() => m_AccountID.ToString();
        public static bool operator ==(AccountID_t a, AccountID_t b) => a.m_AccountID == b.m_AccountID;
        public static bool operator !=(AccountID_t a, AccountID_t b) => a.m_AccountID != b.m_AccountID;
    }
}
