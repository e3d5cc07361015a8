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

    /// <summary>Posted, and the request's result, in answer to SteamUserStats.RequestGlobalStats.</summary>
    public struct GlobalStatsReceived_t
    {
        public EResult m_eResult;
    }

    /// <summary>Result of SteamMatchmaking.CreateLobby.</summary>
    public struct LobbyCreated_t
    {
        public EResult m_eResult;
        public ulong m_ulSteamIDLobby;
    }

    /// <summary>Result of SteamMatchmaking.RequestLobbyList.</summary>
    public struct LobbyMatchList_t
    {
        public uint m_nLobbiesMatching;
    }

    /// <summary>Result of SteamMatchmaking.JoinLobby; the response is an <see cref="EChatRoomEnterResponse"/> value.</summary>
    public struct LobbyEnter_t
    {
        public ulong m_ulSteamIDLobby;
        public uint m_EChatRoomEnterResponse;
    }

    /// <summary>Posted when someone enters or leaves a lobby the local user is in (never here: nobody else can).</summary>
    public struct LobbyChatUpdate_t
    {
        public ulong m_ulSteamIDLobby;
    }

    /// <summary>Posted when the user accepts a lobby invite in Steam (never here: there are no invites).</summary>
    public struct GameLobbyJoinRequested_t
    {
        public CSteamID m_steamIDLobby;
    }

    /// <summary>Posted when another user wants a peer-to-peer session (never here: nobody else exists).</summary>
    public struct P2PSessionRequest_t
    {
        public CSteamID m_steamIDRemote;
    }

    /// <summary>Posted when a peer-to-peer session fails (never here: no session opens).</summary>
    public struct P2PSessionConnectFail_t
    {
        public CSteamID m_steamIDRemote;
    }
}
