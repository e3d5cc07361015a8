// Stand-in for the Steam client API (Steamworks): the small value types that identify apps, published files, requests and handles.
using System;

namespace Steamworks
{
    // Each is a plain number; the zero value means "none".
    public struct AppId_t : IEquatable<AppId_t>
    {
        public static readonly AppId_t Invalid = default(AppId_t);

        public uint m_AppId;

        public AppId_t(uint value)
        {
            m_AppId = value;
        }

        public bool Equals(AppId_t other) => m_AppId == other.m_AppId;
        public override bool Equals(object obj) => obj is AppId_t other && Equals(other);
        public override int GetHashCode() => m_AppId.GetHashCode();
        public override string ToString() => m_AppId.ToString();
        public static bool operator ==(AppId_t a, AppId_t b) => a.m_AppId == b.m_AppId;
        public static bool operator !=(AppId_t a, AppId_t b) => a.m_AppId != b.m_AppId;
    }

    public struct PublishedFileId_t : IEquatable<PublishedFileId_t>
    {
        public static readonly PublishedFileId_t Invalid = default(PublishedFileId_t);

        public ulong m_PublishedFileId;

        public PublishedFileId_t(ulong value)
        {
            m_PublishedFileId = value;
        }

        public bool Equals(PublishedFileId_t other) => m_PublishedFileId == other.m_PublishedFileId;
        public override bool Equals(object obj) => obj is PublishedFileId_t other && Equals(other);
        public override int GetHashCode() => m_PublishedFileId.GetHashCode();
        public override string ToString() => m_PublishedFileId.ToString();
        public static bool operator ==(PublishedFileId_t a, PublishedFileId_t b) => a.m_PublishedFileId == b.m_PublishedFileId;
        public static bool operator !=(PublishedFileId_t a, PublishedFileId_t b) => a.m_PublishedFileId != b.m_PublishedFileId;
    }

    public struct SteamAPICall_t : IEquatable<SteamAPICall_t>
    {
        public static readonly SteamAPICall_t Invalid = default(SteamAPICall_t);

        public ulong m_SteamAPICall;

        public SteamAPICall_t(ulong value)
        {
            m_SteamAPICall = value;
        }

        public bool Equals(SteamAPICall_t other) => m_SteamAPICall == other.m_SteamAPICall;
        public override bool Equals(object obj) => obj is SteamAPICall_t other && Equals(other);
        public override int GetHashCode() => m_SteamAPICall.GetHashCode();
        public override string ToString() => m_SteamAPICall.ToString();
        public static bool operator ==(SteamAPICall_t a, SteamAPICall_t b) => a.m_SteamAPICall == b.m_SteamAPICall;
        public static bool operator !=(SteamAPICall_t a, SteamAPICall_t b) => a.m_SteamAPICall != b.m_SteamAPICall;
    }

    public struct UGCHandle_t : IEquatable<UGCHandle_t>
    {
        /// <summary>
        /// Invalid is zero in this stub, unlike Steamworks, where the invalid UGC handle has all
        /// bits set (ulong.MaxValue).
        /// </summary>
        public static readonly UGCHandle_t Invalid = default(UGCHandle_t);

        public ulong m_UGCHandle;

        public UGCHandle_t(ulong value)
        {
            m_UGCHandle = value;
        }

        public bool Equals(UGCHandle_t other) => m_UGCHandle == other.m_UGCHandle;
        public override bool Equals(object obj) => obj is UGCHandle_t other && Equals(other);
        public override int GetHashCode() => m_UGCHandle.GetHashCode();
        public override string ToString() => m_UGCHandle.ToString();
        public static bool operator ==(UGCHandle_t a, UGCHandle_t b) => a.m_UGCHandle == b.m_UGCHandle;
        public static bool operator !=(UGCHandle_t a, UGCHandle_t b) => a.m_UGCHandle != b.m_UGCHandle;
    }

    public struct UGCQueryHandle_t : IEquatable<UGCQueryHandle_t>
    {
        /// <summary>
        /// Invalid is zero in this stub, unlike Steamworks, where the invalid UGC query handle has
        /// all bits set (ulong.MaxValue).
        /// </summary>
        public static readonly UGCQueryHandle_t Invalid = default(UGCQueryHandle_t);

        public ulong m_UGCQueryHandle;

        public UGCQueryHandle_t(ulong value)
        {
            m_UGCQueryHandle = value;
        }

        public bool Equals(UGCQueryHandle_t other) => m_UGCQueryHandle == other.m_UGCQueryHandle;
        public override bool Equals(object obj) => obj is UGCQueryHandle_t other && Equals(other);
        public override int GetHashCode() => m_UGCQueryHandle.GetHashCode();
        public override string ToString() => m_UGCQueryHandle.ToString();
        public static bool operator ==(UGCQueryHandle_t a, UGCQueryHandle_t b) => a.m_UGCQueryHandle == b.m_UGCQueryHandle;
        public static bool operator !=(UGCQueryHandle_t a, UGCQueryHandle_t b) => a.m_UGCQueryHandle != b.m_UGCQueryHandle;
    }

    public struct UGCUpdateHandle_t : IEquatable<UGCUpdateHandle_t>
    {
        /// <summary>
        /// Invalid is zero in this stub, unlike Steamworks, where the invalid UGC update handle has
        /// all bits set (ulong.MaxValue).
        /// </summary>
        public static readonly UGCUpdateHandle_t Invalid = default(UGCUpdateHandle_t);

        public ulong m_UGCUpdateHandle;

        public UGCUpdateHandle_t(ulong value)
        {
            m_UGCUpdateHandle = value;
        }

        public bool Equals(UGCUpdateHandle_t other) => m_UGCUpdateHandle == other.m_UGCUpdateHandle;
        public override bool Equals(object obj) => obj is UGCUpdateHandle_t other && Equals(other);
        public override int GetHashCode() => m_UGCUpdateHandle.GetHashCode();
        public override string ToString() => m_UGCUpdateHandle.ToString();
        public static bool operator ==(UGCUpdateHandle_t a, UGCUpdateHandle_t b) => a.m_UGCUpdateHandle == b.m_UGCUpdateHandle;
        public static bool operator !=(UGCUpdateHandle_t a, UGCUpdateHandle_t b) => a.m_UGCUpdateHandle != b.m_UGCUpdateHandle;
    }
}
