// Stand-in for the Steam client API (Steamworks): SteamUGC, the Steam Workshop (user-generated content) service; every query finds nothing.
using System.Collections.Generic;

namespace Steamworks
{
    /// <summary>
    /// The workshop holds no items. Queries complete with <c>k_EResultOK</c> and zero results;
    /// requests about a particular item (subscribe, vote, submit an update) complete with
    /// <c>k_EResultFileNotFound</c>; creating an item completes with <c>k_EResultFail</c>.
    /// Nothing is subscribed, installed or downloading. Requests complete on the next
    /// <see cref="SteamAPI.RunCallbacks"/>.
    /// </summary>
    public static class SteamUGC
    {
        static readonly object s_lock = new object();
        static readonly HashSet<UGCQueryHandle_t> s_queries = new HashSet<UGCQueryHandle_t>();
        static readonly Dictionary<UGCUpdateHandle_t, PublishedFileId_t> s_updates = new Dictionary<UGCUpdateHandle_t, PublishedFileId_t>();
        static ulong s_lastHandle;

        // ---- Queries

        public static UGCQueryHandle_t CreateQueryUserUGCRequest(AccountID_t account, EUserUGCList listType, EUGCMatchingUGCType matchingType, EUserUGCListSortOrder sortOrder, AppId_t creatorAppID, AppId_t consumerAppID, uint page)
        {
            return NewQuery();
        }

        public static UGCQueryHandle_t CreateQueryAllUGCRequest(EUGCQuery queryType, EUGCMatchingUGCType matchingType, AppId_t creatorAppID, AppId_t consumerAppID, uint page)
        {
            return NewQuery();
        }

        public static UGCQueryHandle_t CreateQueryUGCDetailsRequest(PublishedFileId_t[] publishedFileIDs, uint count)
        {
            return NewQuery();
        }

        // Query options are accepted for a live query handle and change nothing.
        public static bool SetReturnMetadata(UGCQueryHandle_t handle, bool returnMetadata) => IsQuery(handle);
        public static bool SetReturnLongDescription(UGCQueryHandle_t handle, bool returnLongDescription) => IsQuery(handle);
        public static bool AddRequiredTag(UGCQueryHandle_t handle, string tagName) => IsQuery(handle);
        public static bool SetSearchText(UGCQueryHandle_t handle, string searchText) => IsQuery(handle);
        public static bool SetMatchAnyTag(UGCQueryHandle_t handle, bool matchAnyTag) => IsQuery(handle);
        public static bool SetRankedByTrendDays(UGCQueryHandle_t handle, uint days) => IsQuery(handle);

        /// <summary>
        /// Completes with <c>k_EResultOK</c> and no results for a live query handle; an unknown
        /// handle gives <see cref="SteamAPICall_t.Invalid"/> and nothing completes.
        /// </summary>
        public static SteamAPICall_t SendQueryUGCRequest(UGCQueryHandle_t handle)
        {
            if (!IsQuery(handle))
                return SteamAPICall_t.Invalid;
            return CallbackDispatcher.NewCall(new SteamUGCQueryCompleted_t
            {
                m_handle = handle,
                m_eResult = EResult.k_EResultOK,
                m_unNumResultsReturned = 0,
                m_unTotalMatchingResults = 0,
            });
        }

        public static bool GetQueryUGCResult(UGCQueryHandle_t handle, uint index, out SteamUGCDetails_t details)
        {
            details = default(SteamUGCDetails_t);
            return false;
        }

        public static bool GetQueryUGCMetadata(UGCQueryHandle_t handle, uint index, out string metadata, uint maxLength)
        {
            metadata = string.Empty;
            return false;
        }

        public static bool GetQueryUGCPreviewURL(UGCQueryHandle_t handle, uint index, out string url, uint maxLength)
        {
            url = string.Empty;
            return false;
        }

        public static bool ReleaseQueryUGCRequest(UGCQueryHandle_t handle)
        {
            lock (s_lock)
                return s_queries.Remove(handle);
        }

        // ---- Items on this machine

        /// <summary>Item state bits (<see cref="EItemState"/>); always none.</summary>
        public static uint GetItemState(PublishedFileId_t publishedFileID)
        {
            return (uint)EItemState.k_EItemStateNone;
        }

        public static bool GetItemInstallInfo(PublishedFileId_t publishedFileID, out ulong sizeOnDisk, out string folder, uint folderSize, out uint timeStamp)
        {
            sizeOnDisk = 0;
            folder = string.Empty;
            timeStamp = 0;
            return false;
        }

        /// <summary>False: there is no such item, so no download starts and nothing is posted.</summary>
        public static bool DownloadItem(PublishedFileId_t publishedFileID, bool highPriority)
        {
            return false;
        }

        public static bool GetItemDownloadInfo(PublishedFileId_t publishedFileID, out ulong bytesDownloaded, out ulong bytesTotal)
        {
            bytesDownloaded = 0;
            bytesTotal = 0;
            return false;
        }

        public static uint GetNumSubscribedItems()
        {
            return 0;
        }

        public static uint GetSubscribedItems(PublishedFileId_t[] publishedFileIDs, uint maxEntries)
        {
            return 0;
        }

        // ---- Requests about one item

        public static SteamAPICall_t SubscribeItem(PublishedFileId_t publishedFileID)
        {
            return CallbackDispatcher.NewCall(new RemoteStorageSubscribePublishedFileResult_t
            {
                m_eResult = EResult.k_EResultFileNotFound,
                m_nPublishedFileId = publishedFileID,
            });
        }

        public static SteamAPICall_t UnsubscribeItem(PublishedFileId_t publishedFileID)
        {
            return CallbackDispatcher.NewCall(new RemoteStorageUnsubscribePublishedFileResult_t
            {
                m_eResult = EResult.k_EResultFileNotFound,
                m_nPublishedFileId = publishedFileID,
            });
        }

        public static SteamAPICall_t GetUserItemVote(PublishedFileId_t publishedFileID)
        {
            return CallbackDispatcher.NewCall(new GetUserItemVoteResult_t
            {
                m_eResult = EResult.k_EResultFileNotFound,
                m_nPublishedFileId = publishedFileID,
            });
        }

        public static SteamAPICall_t SetUserItemVote(PublishedFileId_t publishedFileID, bool voteUp)
        {
            return CallbackDispatcher.NewCall(new SetUserItemVoteResult_t
            {
                m_eResult = EResult.k_EResultFileNotFound,
                m_nPublishedFileId = publishedFileID,
                m_bVoteUp = voteUp,
            });
        }

        // ---- Publishing

        /// <summary>Completes with <c>k_EResultFail</c>: this stand-in keeps no workshop to publish to.</summary>
        public static SteamAPICall_t CreateItem(AppId_t consumerAppId, EWorkshopFileType fileType)
        {
            return CallbackDispatcher.NewCall(new CreateItemResult_t
            {
                m_eResult = EResult.k_EResultFail,
            });
        }

        public static UGCUpdateHandle_t StartItemUpdate(AppId_t consumerAppId, PublishedFileId_t publishedFileID)
        {
            lock (s_lock)
            {
                var handle = new UGCUpdateHandle_t(++s_lastHandle);
                s_updates[handle] = publishedFileID;
                return handle;
            }
        }

        // Item changes are accepted for a live update handle; nothing is stored.
        public static bool SetItemTitle(UGCUpdateHandle_t handle, string title) => IsUpdate(handle);
        public static bool SetItemDescription(UGCUpdateHandle_t handle, string description) => IsUpdate(handle);
        public static bool SetItemMetadata(UGCUpdateHandle_t handle, string metadata) => IsUpdate(handle);
        public static bool SetItemContent(UGCUpdateHandle_t handle, string contentFolder) => IsUpdate(handle);
        public static bool SetItemPreview(UGCUpdateHandle_t handle, string previewFile) => IsUpdate(handle);
        public static bool SetItemVisibility(UGCUpdateHandle_t handle, ERemoteStoragePublishedFileVisibility visibility) => IsUpdate(handle);
        public static bool SetItemTags(UGCUpdateHandle_t handle, IList<string> tags, bool allowAdminTags = false) => IsUpdate(handle);

        /// <summary>
        /// Completes with <c>k_EResultFileNotFound</c> for the item the update was started for; an
        /// unknown handle gives <see cref="SteamAPICall_t.Invalid"/>.
        /// </summary>
        public static SteamAPICall_t SubmitItemUpdate(UGCUpdateHandle_t handle, string changeNote)
        {
            PublishedFileId_t item;
            lock (s_lock)
            {
                if (!s_updates.TryGetValue(handle, out item))
                    return SteamAPICall_t.Invalid;
            }
            return CallbackDispatcher.NewCall(new SubmitItemUpdateResult_t
            {
                m_eResult = EResult.k_EResultFileNotFound,
                m_nPublishedFileId = item,
            });
        }

        public static EItemUpdateStatus GetItemUpdateProgress(UGCUpdateHandle_t handle, out ulong bytesProcessed, out ulong bytesTotal)
        {
            bytesProcessed = 0;
            bytesTotal = 0;
            return EItemUpdateStatus.k_EItemUpdateStatusInvalid;
        }

        // ---- Handles

        static UGCQueryHandle_t NewQuery()
        {
            lock (s_lock)
            {
                var handle = new UGCQueryHandle_t(++s_lastHandle);
                s_queries.Add(handle);
                return handle;
            }
        }

        static bool IsQuery(UGCQueryHandle_t handle)
        {
            lock (s_lock)
                return s_queries.Contains(handle);
        }

        static bool IsUpdate(UGCUpdateHandle_t handle)
        {
            lock (s_lock)
                return s_updates.ContainsKey(handle);
        }
    }

    /// <summary>Older workshop calls; only deleting a file is used.</summary>
    public static class SteamRemoteStorage
    {
        /// <summary>Completes with <c>k_EResultFileNotFound</c>: there is no such file.</summary>
        public static SteamAPICall_t DeletePublishedFile(PublishedFileId_t publishedFileID)
        {
            return CallbackDispatcher.NewCall(new RemoteStorageDeletePublishedFileResult_t
            {
                m_eResult = EResult.k_EResultFileNotFound,
                m_nPublishedFileId = publishedFileID,
            });
        }
    }
}
