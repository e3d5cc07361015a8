// Stand-in for the Steam client API (Steamworks): the result and callback payloads (the _t structs) the game receives.
namespace Steamworks
{
    /// <summary>One workshop item as returned by a query.</summary>
    public struct SteamUGCDetails_t
    {
        public PublishedFileId_t m_nPublishedFileId;
        public EResult m_eResult;
        public string m_rgchTitle;
        public string m_rgchDescription;
        public ulong m_ulSteamIDOwner;
        public uint m_rtimeCreated;
        public uint m_rtimeUpdated;
        public ERemoteStoragePublishedFileVisibility m_eVisibility;
        public bool m_bBanned;
        public string m_rgchTags;
        public UGCHandle_t m_hFile;
        public uint m_unVotesUp;
        public uint m_unVotesDown;
        public float m_flScore;
    }

    /// <summary>Result of SteamUGC.SendQueryUGCRequest.</summary>
    public struct SteamUGCQueryCompleted_t
    {
        public UGCQueryHandle_t m_handle;
        public EResult m_eResult;
        public uint m_unNumResultsReturned;
        public uint m_unTotalMatchingResults;
    }

    /// <summary>Result of SteamUGC.CreateItem.</summary>
    public struct CreateItemResult_t
    {
        public EResult m_eResult;
        public PublishedFileId_t m_nPublishedFileId;
        public bool m_bUserNeedsToAcceptWorkshopLegalAgreement;
    }

    /// <summary>Result of SteamUGC.SubmitItemUpdate.</summary>
    public struct SubmitItemUpdateResult_t
    {
        public EResult m_eResult;
        public bool m_bUserNeedsToAcceptWorkshopLegalAgreement;
        public PublishedFileId_t m_nPublishedFileId;
    }

    /// <summary>Posted when a download started by SteamUGC.DownloadItem ends.</summary>
    public struct DownloadItemResult_t
    {
        public AppId_t m_unAppID;
        public PublishedFileId_t m_nPublishedFileId;
        public EResult m_eResult;
    }

    /// <summary>Result of SteamUGC.SubscribeItem.</summary>
    public struct RemoteStorageSubscribePublishedFileResult_t
    {
        public EResult m_eResult;
        public PublishedFileId_t m_nPublishedFileId;
    }

    /// <summary>Result of SteamUGC.UnsubscribeItem.</summary>
    public struct RemoteStorageUnsubscribePublishedFileResult_t
    {
        public EResult m_eResult;
        public PublishedFileId_t m_nPublishedFileId;
    }

    /// <summary>Result of SteamRemoteStorage.DeletePublishedFile.</summary>
    public struct RemoteStorageDeletePublishedFileResult_t
    {
        public EResult m_eResult;
        public PublishedFileId_t m_nPublishedFileId;
    }

    /// <summary>Posted when a published file is deleted.</summary>
    public struct RemoteStoragePublishedFileDeleted_t
    {
        public PublishedFileId_t m_nPublishedFileId;
        public AppId_t m_nAppID;
    }

    /// <summary>Result of SteamUGC.GetUserItemVote.</summary>
    public struct GetUserItemVoteResult_t
    {
        public PublishedFileId_t m_nPublishedFileId;
        public EResult m_eResult;
        public bool m_bVotedUp;
        public bool m_bVotedDown;
        public bool m_bVoteSkipped;
    }

    /// <summary>Result of SteamUGC.SetUserItemVote.</summary>
    public struct SetUserItemVoteResult_t
    {
        public PublishedFileId_t m_nPublishedFileId;
        public EResult m_eResult;
        public bool m_bVoteUp;
    }

    /// <summary>Posted when information about a user (such as the name) changes or arrives.</summary>
    public struct PersonaStateChange_t
    {
        public ulong m_ulSteamID;
        public int m_nChangeFlags;
    }

    /// <summary>Posted when the gamepad text entry overlay closes.</summary>
    public struct GamepadTextInputDismissed_t
    {
        public bool m_bSubmitted;
        public uint m_unSubmittedText;
    }

    /// <summary>Posted in answer to SteamUserStats.RequestCurrentStats.</summary>
    public struct UserStatsReceived_t
    {
        public ulong m_nGameID;
        public EResult m_eResult;
        public CSteamID m_steamIDUser;
    }
}
