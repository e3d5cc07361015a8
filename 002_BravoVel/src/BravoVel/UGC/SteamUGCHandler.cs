using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Steamworks;
using UnityEngine;
using System.IO;
using System.Globalization;

namespace BravoVel.UGC
{
	/// <summary>
	/// This class acts as a helper class for querying, downloading , uploading, subscribing and voting on UGC files using the Steam API
	/// </summary>
	
	public class SteamUGCHandler
	{
		/// <summary>
		/// Types of Published File Visibility that can be used when creating and updating UGC
		/// </summary>
		public enum PublishedFileVisibility
		{
			Public,
			FriendsOnly,
			Private,
			None,
		}

		//Delegates to emulate return callbacks for SteamAPI CallResult and Callback
		public delegate void OnUGCItemVoteTypeDownloaded (int vote, ulong forPublishFileID);
		public delegate void OnUGCSteamDetailsQueryCompleted (ulong[] publishedFileIDs, string[] titles,string[] descriptions,uint[] voteUps,uint[] voteDowns, float[] scores, bool[] subscriptionStatuses,uint totalResults);
		public delegate void OnUGCMetaDataQueryCompleted (ulong[] publishedFileIDs, string[] metaData,uint totalResults);
		public delegate void OnUGCSubscribeComplete (ulong forPublishFileID);
		public delegate void OnUGCUnsubscribeComplete (ulong forPublishFileID);
		public delegate void OnUGCItemDownloadComplete(string folderPath,ulong forPublishFileID, bool isLegacy);
		public delegate void OnUGCPreviewFileDownloadComplete(byte[] downloadedData, ulong forPublishFileID);
		public delegate void OnUGCWorkshopLegalAgreement (bool userNeedsToAcceptWorkshopLegalAgreement);
		public delegate void OnUGCItemUpdatedResult (ulong forPublishFileID,bool success);
		public delegate void OnUGCQueryError (string queryError);
		public delegate void OnUGCItemVoteAndScoreDetailsDownloaded (ulong publishID,int voteUps, int voteDowns,int reports,float score);
		public delegate void OnPersonaDetailsDownloaded (string authorName, ulong forPublishFileID);
		public delegate void OnItemVoteComplete (ulong forPublishFileID);



		//SteamWorks API delegates used for callbacks and results
		public OnUGCItemVoteTypeDownloaded onUGCItemVoteTypeDownloaded;
		public OnItemVoteComplete onItemVoteComplete;
		public OnUGCSubscribeComplete onUGCSubscribeComplete;
		public OnUGCUnsubscribeComplete onUGCUnsubscribeComplete;
		public OnUGCSteamDetailsQueryCompleted onUGCSteamDetailsQueryCompleted;
		public OnUGCMetaDataQueryCompleted onUGCMetaDataQueryCompleted;
		public OnUGCWorkshopLegalAgreement onUGCWorshopLegalAgreement;
		public OnUGCItemUpdatedResult onUGCDeleteItem;
		public OnUGCQueryError onUGCQueryError;




		//FileHandling params for making modifications to the UGC

		public class FileParams
		{
			public string folderPath;
			public string previewPath;
			public string title;
			public string description;
			public IList<string> tags;
			public string metaData;
			public PublishedFileVisibility visibility = PublishedFileVisibility.None;

			public OnUGCItemUpdatedResult onUploadCompleteCallback;

		}

		#region Private Class Data Structures

		//Data structures for Items in the Caches.
		private SteamUGCHandler.FileParams currentFileParams;
		private UGCFileUpdateDescriptor currentFileUpdateDescriptor;

		private class UGCMetaData
		{
			public ulong publishFileID;
			public string metaData;

			public UGCMetaData (ulong publishFileID, string metaData)
			{
				this.publishFileID = publishFileID;
				this.metaData = metaData;
			}
		}

		private class UGCPreviewItem
		{
			public ulong publishFileID;
			public string previewURL;
			public uint lastModified;

			public UGCPreviewItem(ulong publishFileID, string previewURL,uint lastModified)
			{
				this.publishFileID = publishFileID;
				this.previewURL = previewURL;
				this.lastModified = lastModified;
			}
		}

		private class UGCItemDownloadDescriptor
		{
			public UGCHandle_t ugcHandle;
			public ulong publishFileID;
			public uint lastModified;
			public OnUGCItemDownloadComplete onDownloadCompleteCallback;
			public Callback<DownloadItemResult_t> ugcItemDownloadCompletedCallback;
		}

		private class UGCFileUpdateDescriptor
		{
			public UGCUpdateHandle_t ugcHandle;
			public ulong publishFileID;
			public OnUGCItemUpdatedResult onUploadCompleteCallback;
			public CallResult<EItemUpdateStatus> ugcFileUploadStatusCallResult;
		}

		private class UGCPersonaDownloadDescriptor
		{
			public ulong publishFileID;
			public CSteamID steamUserID;
			public OnPersonaDetailsDownloaded onPersonaDetailsDownloaded;
		}

		private Callback<PersonaStateChange_t> personaStateChangeCallback;

		//Steam Callback/CallResult pairs

		private CallResult<SteamUGCQueryCompleted_t> ugcQueryCompletedCallResult;
		private CallResult<RemoteStorageSubscribePublishedFileResult_t> ugcSubscribeCompletedCallResult;
		private CallResult<RemoteStorageUnsubscribePublishedFileResult_t> ugcUnsubscribeCompletedCallResult;
		private CallResult<CreateItemResult_t> ugcItemCreatedCallResult;
		private CallResult<SubmitItemUpdateResult_t> ugcItemUpdatedCallResult;
		private CallResult<GetUserItemVoteResult_t> ugcUserVoteDownloadCallResult;
		private CallResult<SetUserItemVoteResult_t> ugcItemVoteUpdateCallResult;


		private Callback<RemoteStoragePublishedFileDeleted_t> ugcItemDeletedCallback;
		private CallResult<RemoteStorageDeletePublishedFileResult_t> ugcItemDeletedCallResult;

		//Local caches for accessing downloaded and queried data

		private IList<SteamUGCDetails_t> ugcSteamDetails;
		private IList<UGCMetaData> ugcMetaDatas;
		private IList<UGCPreviewItem> ugcPreviewItems;
		private IList<UGCItemDownloadDescriptor> ugcItemDownloadDescriptors;
		private IList<UGCPersonaDownloadDescriptor> ugcPersonaDownloadDescriptors;

		#endregion

		private DateTime epoch;
		private string localCacheDirectory;

		public string[] CachedUGCFileDescriptions
		{
			get
			{
				if (ugcSteamDetails != null && ugcSteamDetails.Count > 0) {
					return ugcSteamDetails.Select (x => x.m_rgchDescription).ToArray ();
				}
				return null;
			}
		}

		public string[] CachedUGCFileTitles
		{
			get
			{
				if (ugcSteamDetails != null && ugcSteamDetails.Count > 0) {
					return ugcSteamDetails.Select (x => x.m_rgchTitle).ToArray ();
				}
				return null;
			}
		}

		#region PublicAPI

		public void Initialise(string localCacheDirectory)
		{
			
			ugcSteamDetails = new List<SteamUGCDetails_t> ();
			ugcMetaDatas = new List<UGCMetaData> ();
			ugcPreviewItems = new List<UGCPreviewItem> ();
			ugcItemDownloadDescriptors = new List<UGCItemDownloadDescriptor> ();
			ugcPersonaDownloadDescriptors =  new List<UGCPersonaDownloadDescriptor>();
			epoch = new DateTime (1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
			this.localCacheDirectory = localCacheDirectory;
		}

		/// <summary>
		/// Determines whether the item with the specified publishID is legacy.
		///  @note: isLegacy is not valid unless IsItemInstalled returns true and is obsolete since item state known since initial query
		/// </summary>
		/// <returns><c>true</c> if is item legacy; otherwise, <c>false</c>.</returns>
		/// <param name="publishID">Publish I.</param>
		public bool IsItemLegacy(ulong publishID)
		{
			// Item state is a bit field, so each check masks a single flag and an item can be in
			// several states at once.
			return (SteamUGC.GetItemState (new PublishedFileId_t(publishID)) & (uint)EItemState.k_EItemStateLegacyItem) != 0;
		}

		/// <summary>
		/// Determines whether the item with the specified publishID is downloading.
		/// </summary>
		/// <returns><c>true</c> if this instance item is downloading the specified publishID; otherwise, <c>false</c>.</returns>
		/// <param name="publishID">Publish I.</param>
		public bool IsItemDownloading(ulong publishID)
		{
			return (SteamUGC.GetItemState (new PublishedFileId_t(publishID)) & (uint)EItemState.k_EItemStateDownloading) != 0;
		}

		/// <summary>
		/// Determines whether the item with the specified publishID is download pending.
		/// </summary>
		/// <returns><c>true</c> if this instance item is download pending the specified publishID; otherwise, <c>false</c>.</returns>
		/// <param name="publishID">Publish I.</param>
		public bool IsItemDownloadPending(ulong publishID)
		{
			return (SteamUGC.GetItemState (new PublishedFileId_t(publishID)) & (uint)EItemState.k_EItemStateDownloadPending) != 0;
		}

		/// <summary>
		/// Determines whether the item with the specified publishID is subscribed.
		/// </summary>
		/// <returns><c>true</c> if this instance item is subscribed the specified publishID; otherwise, <c>false</c>.</returns>
		/// <param name="publishID">Publish I.</param>
		public bool IsItemSubscribed(ulong publishID)
		{
			return (SteamUGC.GetItemState (new PublishedFileId_t(publishID)) & (uint)EItemState.k_EItemStateSubscribed) != 0;
		}

		/// <summary>
		/// Determines whether the item with the specified publishID is installed.
		/// </summary>
		/// <returns><c>true</c> if this instance item is installed the specified publishID; otherwise, <c>false</c>.</returns>
		/// <param name="publishID">Publish I.</param>
		public bool IsItemInstalled(ulong publishID)
		{
			return (SteamUGC.GetItemState (new PublishedFileId_t(publishID)) & (uint)EItemState.k_EItemStateInstalled) != 0;
		}

		/// <summary>
		/// Determines whether the item with the specified publishID needs update.
		/// </summary>
		/// <returns><c>true</c> if this instance item needs update the specified publishID; otherwise, <c>false</c>.</returns>
		/// <param name="publishID">Publish I.</param>
		public bool DoesItemNeedUpdate(ulong publishID)
		{
			return (SteamUGC.GetItemState (new PublishedFileId_t(publishID)) & (uint)EItemState.k_EItemStateNeedsUpdate) != 0;
		}


		/// <summary>
		/// Gets the state of the item.
		/// </summary>
		/// <returns>The item state.</returns>
		/// <param name="publishID">Publish I.</param>
		public EItemState GetItemState(ulong publishID)
		{
			return (EItemState)SteamUGC.GetItemState (new PublishedFileId_t (publishID));
		}


		/// <summary>
		/// Gets the steam directory path for the UGC file. returns empty string if file doesn't exist
		/// </summary>
		/// <returns>The steam directory path.</returns>
		public string GetSteamDirectoryPath(ulong publishFileId)
		{
			ulong sizeOnDisk;
			string folderPath;
			const uint bufferLength = 2048;
			uint timeStamp;
			// The install path is limited to 2048 characters. An item that is not installed yields
			// an empty string.
			if (SteamUGC.GetItemInstallInfo (new PublishedFileId_t(publishFileId), out sizeOnDisk, out folderPath, bufferLength , out timeStamp)) {
				return folderPath;
			}
			return string.Empty;

		}


		/// <summary>
		/// Queries for the specific UGC content.
		/// </summary>
		/// <returns><c>true</c>, if selected UGC content returned true, <c>false</c> otherwise.</returns>
		/// <param name="forUGCPublishID">For UGC publish I.</param>
		public void QuerySelectedUGCContent(ulong forUGCPublishID)
		{
			List<ulong> newList = new List<ulong> ();
			newList.Add (forUGCPublishID);
			QuerySelectedUGCContent (newList);
			
		}


		/// <summary>
		/// Queries for the specific UGC content.
		/// </summary>
		/// <returns><c>true</c>, if selected UGC content returned true, <c>false</c> otherwise.</returns>
		/// <param name="isRemoteContent">If set to <c>true</c> is remote content.</param>
		/// <param name="forUGCPublishID">For UGC publish I.</param>
		public void QuerySelectedUGCContent(IList<ulong> forUGCPublishIDs)
		{
			var ugcDetailsRequest = SteamUGC.CreateQueryUGCDetailsRequest (forUGCPublishIDs.Select (x => new PublishedFileId_t (x)).ToArray(),(uint)forUGCPublishIDs.Count);
			SteamUGC.SetReturnMetadata (ugcDetailsRequest, true);
			SteamUGC.SetReturnLongDescription (ugcDetailsRequest, true);
			// Only one details query can be in flight. Starting a new one cancels the old one, so
			// its callback never fires.
			if (ugcQueryCompletedCallResult!=null && ugcQueryCompletedCallResult.IsActive()) {
				ugcQueryCompletedCallResult.Cancel ();
				Debug.Log ("Steam query already in process cancelling before new query");
			}
			ugcQueryCompletedCallResult = CallResult<SteamUGCQueryCompleted_t>.Create (SteamUGCQueryCompleted);
			SteamAPICall_t  sendQueryAPICallHandle = SteamUGC.SendQueryUGCRequest (ugcDetailsRequest);
		
			ugcQueryCompletedCallResult.Set (sendQueryAPICallHandle, null);
		}

		/// <summary>
		/// Queries for items which have tags only from the pool of ones specified
		/// </summary>
		/// <param name="listType">List type.</param>
		/// <param name="sortOrder">Sort order.</param>
		/// <param name="searchText">Search text.</param>
		/// <param name="tagTexts">Tag texts.</param>
		/// <param name="pageNumber">Page number.</param>
		/// <param name="accountID">Account I.</param>
		public void QueryFilteredUGCContent(EUserUGCList listType, EUserUGCListSortOrder sortOrder,string searchText = "" , IList<string> tagTexts = null, uint pageNumber = 1,AccountID_t accountID = default(AccountID_t))
		{
			//Null account id signifies current user filtering
			if (accountID == default (AccountID_t)) {
				accountID = SteamUser.GetSteamID ().GetAccountID ();
			}
			var AppId = SteamUtils.GetAppID ();
			// The running app ID is passed both as creator and as consumer app, so only this
			// game's items match.
			var ugcQueryRequest = SteamUGC.CreateQueryUserUGCRequest (accountID,listType,EUGCMatchingUGCType.k_EUGCMatchingUGCType_UsableInGame,sortOrder, AppId, AppId, pageNumber);
			if (!string.IsNullOrEmpty (searchText)) {
				SteamUGC.SetSearchText (ugcQueryRequest, searchText);
			}
			SteamUGC.SetReturnMetadata (ugcQueryRequest, true);
			SteamUGC.SetReturnLongDescription (ugcQueryRequest, true);
			if (tagTexts != null && tagTexts.Count > 0) {
				foreach (var tag in tagTexts) {
					// Each tag is required. This query sets no match-any flag.
					SteamUGC.AddRequiredTag (ugcQueryRequest, tag);
				}
			}

			Debug.Log ("Querying for filtered UGC Content : AccountID :"+accountID.m_AccountID+ " ListType :" + listType + " SortOrder :" + sortOrder + " SearchText :" + searchText + " Page Number :" + pageNumber);

			DoQueryInternal (ugcQueryRequest);


		}

		/// <summary>
		/// Queries for the UGC content which has the specified tags. Will return all public items irrespective of user if accountID left empty
		/// </summary>
		/// <returns><c>true</c>, if filtered UGC content returned true, <c>false</c> otherwise.</returns>
		/// <param name="ugcMatchingType">Ugc matching type.</param>
		/// <param name="sortAndFilterType">Sort and filter type.</param>
		/// <param name="tagsToSearch">Tags to search.</param>
		public void QueryAllUGCContent(EUGCQuery sortAndFilterType, string searchText = "" , IList<string> tagTexts = null,bool matchAnyTags = true, uint pageNumber = 1,uint rankedByTrendDays = 0)
		{
			var AppId = SteamUtils.GetAppID ();
			var ugcQueryRequest = SteamUGC.CreateQueryAllUGCRequest (sortAndFilterType,EUGCMatchingUGCType.k_EUGCMatchingUGCType_UsableInGame, AppId, AppId, pageNumber);
			// A value of 0 leaves Steam's default trend window in place.
			if (rankedByTrendDays != 0) {
				SteamUGC.SetRankedByTrendDays (ugcQueryRequest, rankedByTrendDays);
			}
			if (!string.IsNullOrEmpty (searchText)) {
				SteamUGC.SetSearchText (ugcQueryRequest, searchText);
			}
			// When true, items with any of the tags match; when false, items must have all of
			// them.
			SteamUGC.SetMatchAnyTag (ugcQueryRequest, matchAnyTags);
			SteamUGC.SetReturnMetadata (ugcQueryRequest, true);
			SteamUGC.SetReturnLongDescription (ugcQueryRequest, true);
			if (tagTexts != null && tagTexts.Count > 0) {
				foreach (var tag in tagTexts) {
					SteamUGC.AddRequiredTag (ugcQueryRequest, tag);
				}
			}
			Debug.Log ("Querying for All UGC Content : QueryType :"+sortAndFilterType+" SearchText :"+searchText+" Page Number :"+pageNumber);

			DoQueryInternal (ugcQueryRequest);
		}



		/// <summary>
		/// Queries for the meta data of the selected item.
		/// </summary>
		/// <param name="forPublishID">For publish I.</param>
		/// <param name="onMetaDataCallBack">On Meta Data Call back delegate.</param>
		public void QueryItemMetaData(ulong forPublishID,OnUGCMetaDataQueryCompleted onMetaDataCallBack = null)
		{
			List<ulong> newList = new List<ulong> ();
			newList.Add (forPublishID);
			QueryItemMetaData (newList, onMetaDataCallBack);
		}

		/// <summary>
		/// Queries for the meta data of the selected items
		/// </summary>
		/// <param name="forPublishIDs">For publish I ds.</param>
		/// <param name="onMetaDataCallBack">On Meta Data Call back delegate.</param>
		public void QueryItemMetaData(IList<ulong> forPublishIDs,OnUGCMetaDataQueryCompleted onMetaDataCallBack = null)
		{
			var pubFileIds = new PublishedFileId_t[forPublishIDs.Count];
			for (int i = 0; i < pubFileIds.Length; i++) {
				pubFileIds [i] = new PublishedFileId_t (forPublishIDs [i]);
			}

			var sendMetaDataQueryAPICallHandle = SteamUGC.CreateQueryUGCDetailsRequest (pubFileIds,(uint)pubFileIds.Length);

			SteamUGC.SetReturnMetadata (sendMetaDataQueryAPICallHandle, true);

			if (onMetaDataCallBack != null) {
				this.onUGCMetaDataQueryCompleted = onMetaDataCallBack;
			}

			DoQueryInternal (sendMetaDataQueryAPICallHandle);
		}

		private void DoQueryInternal(UGCQueryHandle_t queryHandle)
		{
			// All queries share this call result, so a new query always cancels the one still
			// pending.
			if (ugcQueryCompletedCallResult!=null && ugcQueryCompletedCallResult.IsActive()) {
				ugcQueryCompletedCallResult.Cancel ();
				Debug.Log ("Steam query already in process cancelling before new query");
			}
			ugcQueryCompletedCallResult = CallResult<SteamUGCQueryCompleted_t>.Create (SteamUGCQueryCompleted);
			SteamAPICall_t sendQueryAPICallHandle = SteamUGC.SendQueryUGCRequest (queryHandle);
			ugcQueryCompletedCallResult.Set (sendQueryAPICallHandle, null);
		}

		/// <summary>
		/// Downloads the preview file for the specific UGC item.
		/// </summary>
		/// <returns><c>true</c>, if preview file was downloaded, <c>false</c> otherwise.</returns>
		/// <param name="forPublishID">For publish I.</param>
		/// <param name="priority">Priority.</param>
		/// <param name="onDownloadCompleteCallback">On download complete callback.</param>
		public bool DownloadPreviewFile(ulong forPublishID,uint priority,OnUGCPreviewFileDownloadComplete onDownloadCompleteCallback)
		{
			if (this.ugcPreviewItems != null && this.ugcPreviewItems.Count < 1) {
				Debug.Log ("Unable to download preview image as no cached previe items detected");
				return false;
			}
			try {
				// Single throws when the ID is not among the cached previews. The catch below
				// turns that into a false return.
				var previewItem = this.ugcPreviewItems.Single (x => x.publishFileID == forPublishID);
				//Get last write time for a local cached file for the requested ID and check time represented in the time stamp. if the write time is greater the last modified time returns local file. if not it downloads.
				byte[] cachedData = GetLocalCachedFile(forPublishID,previewItem.lastModified, true);
				// A fresh cached copy is returned synchronously, before this method returns.
				if (cachedData != null) {
					onDownloadCompleteCallback(cachedData, forPublishID);
					return true;
				}
				//download the texture using unity networking, if we get issues we can use the steam API (FileShare.ShareFile) to do it natively
				if (previewItem != null && onDownloadCompleteCallback != null) {

					DownloadManager.GetBytes (previewItem.previewURL, data => {
						// An empty download is neither cached nor reported to the caller.
						if (data.Length != 0) {
							//Add it to the local cache for later reuse if needed. Use the timestamp to check on last write time by local user in later cache request attempts.
							CacheLocalFile(previewItem.publishFileID,data,previewItem.lastModified,true);
							onDownloadCompleteCallback(data,previewItem.publishFileID);
						}
					});
					
				}
				
				return true;
			}
			catch {
				Debug.Log ("Could not find ugcSteamDetail to obtain download handle");
				return false;
			}
		}

		/// <summary>
		/// Downloads the published file by its ID. Can download directly from steam or use web requests for hydrid so if form a custom webservice
		/// </summary>
		/// <returns><c>true</c>, if file was downloaded, <c>false</c> otherwise.</returns>
		/// <param name="forPublishID">For publish I.</param>
		/// <param name="remoteStorage">If set to <c>true</c> remote storage.</param>
		public bool DownloadFile(ulong forPublishID, uint priority,OnUGCItemDownloadComplete onDownloadCompleteCallback)
		{
			if (this.ugcSteamDetails != null && this.ugcSteamDetails.Count < 1) {
				Debug.Log ("Unable to download file as no cached steam details detected");
				return false;
			}
			try {
				var steamDetails = this.ugcSteamDetails.Single (x => x.m_nPublishedFileId.m_PublishedFileId == forPublishID);
				var handle = steamDetails.m_hFile;
				// Only one download descriptor is kept per item; an earlier one is unregistered
				// and replaced.
				var previousDownload = this.ugcItemDownloadDescriptors.SingleOrDefault (x => x.publishFileID == forPublishID);
				//Cancel existing download callbacks and results
				if (previousDownload != null) {
					if (previousDownload.ugcItemDownloadCompletedCallback != null) {
						previousDownload.ugcItemDownloadCompletedCallback.Unregister ();
						Debug.Log ("Steam query already in process for " + previousDownload.publishFileID + ", cancelling before new download query");
					}
					this.ugcItemDownloadDescriptors.Remove (previousDownload);
				}

				// DownloadItem returning false is treated as "nothing to download". If the item is
				// installed, the callback fires immediately with its folder.
				if (SteamUGC.DownloadItem (new PublishedFileId_t (forPublishID), false)) {
					var steamDownloadResult = Callback<DownloadItemResult_t>.Create (SteamUGCDownloadCompleted);
					UGCItemDownloadDescriptor downloadDescriptor = new UGCItemDownloadDescriptor ();
					downloadDescriptor.ugcHandle = handle;
					downloadDescriptor.publishFileID = forPublishID;
					downloadDescriptor.onDownloadCompleteCallback = onDownloadCompleteCallback;
					// The update time is kept so the download can be tied to the version that was
					// queried.
					downloadDescriptor.lastModified = steamDetails.m_rtimeUpdated;
					downloadDescriptor.ugcItemDownloadCompletedCallback = steamDownloadResult;

					this.ugcItemDownloadDescriptors.Add (downloadDescriptor);
					Debug.Log ("Downloading UGC item for publish ID:" + forPublishID + " with priority:" + priority);
					return true;
				} else {
					//If already downloaded return completed callback
					ulong sizeOnDisk;
					string folderPath;
					const uint bufferLength = 2048;
					uint timeStamp;
					if (SteamUGC.GetItemInstallInfo (new PublishedFileId_t (forPublishID), out sizeOnDisk, out folderPath, bufferLength, out timeStamp)) {
						onDownloadCompleteCallback (folderPath, forPublishID, IsItemLegacy(forPublishID));
						return true;
					}

					return false;
				}

			}
			catch {
				Debug.Log ("Could not find ugcSteamDetail to obtain download handle");
				return false;
			}
		}

		/// <summary>
		/// Creates the item.
		/// </summary>
		/// <returns><c>true</c>, if item was created, <c>false</c> otherwise.</returns>
		/// <param name="folderPath">Folder path.</param>
		/// <param name="previewPath">Preview path.</param>
		/// <param name="title">Title.</param>
		/// <param name="description">Description.</param>
		/// <param name="visibility">Visibility.</param>
		/// <param name="tags">Tags.</param>
		/// <param name="metaData">Meta data.</param>
		/// <param name="onUploadCompleteCallback">On upload complete callback.</param>
		public void CreateItem(SteamUGCHandler.FileParams itemCreationParams, OnUGCItemUpdatedResult onUploadCompleteCallback)
		{
			
			var apiCallHandle = SteamUGC.CreateItem (SteamUtils.GetAppID (), EWorkshopFileType.k_EWorkshopFileTypeCommunity);
			if (ugcItemCreatedCallResult!=null && ugcItemCreatedCallResult.IsActive()) {
				ugcItemCreatedCallResult.Cancel ();
				Debug.Log ("Steam query already in process cancelling before new query");
			}

			// The caller's parameters are copied into a fresh object that the creation callback
			// reads. A null itemCreationParams gives an item with only the callback set.
			currentFileParams = new SteamUGCHandler.FileParams();
			if (itemCreationParams != null) {
				currentFileParams.folderPath = itemCreationParams.folderPath;
				currentFileParams.previewPath = itemCreationParams.previewPath;
				currentFileParams.title = itemCreationParams.title;
				currentFileParams.description = itemCreationParams.description;
				currentFileParams.visibility = itemCreationParams.visibility;
				currentFileParams.tags = itemCreationParams.tags;
				currentFileParams.metaData = itemCreationParams.metaData;
			}
			currentFileParams.onUploadCompleteCallback = onUploadCompleteCallback;
			ugcItemCreatedCallResult = CallResult<CreateItemResult_t>.Create (SteamUGCItemCreated);
			ugcItemCreatedCallResult.Set(apiCallHandle);
		}

		private void SteamUGCItemCreated(CreateItemResult_t result, bool ioFailure)
		{
			if (!ioFailure && result.m_eResult == EResult.k_EResultOK) {
				//Do the update of the folder and metadata preview etc. (the params are cached so we can call update and create same way.).
				this.UpdateItem(result.m_nPublishedFileId.m_PublishedFileId,currentFileParams,"Initial upload",currentFileParams.onUploadCompleteCallback);
			}
			// The cached parameters are cleared whether or not creation succeeded. On failure the
			// upload callback is not called.
			currentFileParams = null;
		}

		/// <summary>
		/// Updates the item.
		/// </summary>
		/// <returns><c>true</c>, if item was updated, <c>false</c> otherwise.</returns>
		/// <param name="forPublishID">For publish I.</param>
		/// <param name="folderPath">Folder path.</param>
		/// <param name="previewPath">Preview path.</param>
		/// <param name="title">Title.</param>
		/// <param name="description">Description.</param>
		/// <param name="visibility">Visibility.</param>
		/// <param name="tags">Tags.</param>
		/// <param name="metaData">Meta data.</param>
		/// <param name="onUploadCompleteCallback">On upload complete callback.</param>
		public void UpdateItem(ulong forPublishID, SteamUGCHandler.FileParams itemUpdateParams,string updateNotes, OnUGCItemUpdatedResult onUploadCompleteCallback)
		{
			var updateHandle = SteamUGC.StartItemUpdate (SteamUtils.GetAppID (), new PublishedFileId_t(forPublishID));

			if (ugcItemUpdatedCallResult!=null && ugcItemUpdatedCallResult.IsActive()) {
				ugcItemUpdatedCallResult.Cancel ();
				Debug.Log ("Steam query already in process cancelling before new query");
			}

			// A trailing slash is appended to the content folder. This changes the caller's
			// FileParams object itself.
			if (!string.IsNullOrEmpty (itemUpdateParams.folderPath) && !itemUpdateParams.folderPath.EndsWith ("/")) {
				itemUpdateParams.folderPath += "/";
			}

			// The setters are applied in a chain; an empty or null field skips its setter. If any
			// setter returns false, nothing is submitted, no progress descriptor is created and
			// the caller's callback never fires.
			if (string.IsNullOrEmpty(itemUpdateParams.folderPath) || SteamUGC.SetItemContent (updateHandle, itemUpdateParams.folderPath)) {
				if (string.IsNullOrEmpty(itemUpdateParams.previewPath) || SteamUGC.SetItemPreview (updateHandle, itemUpdateParams.previewPath)) {

					if (string.IsNullOrEmpty (itemUpdateParams.title) || SteamUGC.SetItemTitle (updateHandle, itemUpdateParams.title)) {
						if (string.IsNullOrEmpty(itemUpdateParams.description) || SteamUGC.SetItemDescription (updateHandle, itemUpdateParams.description)) {
							// Public, FriendsOnly and Private are cast straight to Steam's
							// visibility enum, so their order must match it. None is never sent
							// and means "leave visibility unchanged".
							if (itemUpdateParams.visibility == PublishedFileVisibility.None || SteamUGC.SetItemVisibility (updateHandle, (ERemoteStoragePublishedFileVisibility)itemUpdateParams.visibility)) {
								// A null tag list leaves the tags unchanged. An empty list is
								// passed on to Steam.
								if (itemUpdateParams.tags == null || SteamUGC.SetItemTags (updateHandle, itemUpdateParams.tags, false)) {
									if (string.IsNullOrEmpty(itemUpdateParams.metaData) || SteamUGC.SetItemMetadata (updateHandle, itemUpdateParams.metaData)) {
										// Only one update is tracked at a time. A new update
										// replaces the descriptor used by ItemUpdateProgress and
										// SteamUGCItemUpdated.
										currentFileUpdateDescriptor = new UGCFileUpdateDescriptor ();
										currentFileUpdateDescriptor.ugcHandle = updateHandle;
										currentFileUpdateDescriptor.publishFileID = forPublishID;
										currentFileUpdateDescriptor.onUploadCompleteCallback = onUploadCompleteCallback;
										if (!String.IsNullOrEmpty (itemUpdateParams.folderPath)) {
											Debug.Log ("folderPath: " + itemUpdateParams.folderPath);
										}
										if (!String.IsNullOrEmpty (itemUpdateParams.previewPath)) {
											Debug.Log ("previewPath: " + itemUpdateParams.previewPath);
										}
										if (!String.IsNullOrEmpty (updateNotes)) {
											Debug.Log ("updateNotes: " + updateNotes);
										}


										// The call result is created before the submit so the
										// Steam call handle can be bound to it straight away.
										ugcItemUpdatedCallResult = CallResult<SubmitItemUpdateResult_t>.Create (SteamUGCItemUpdated);
										var submitAPICallHandle = SteamUGC.SubmitItemUpdate (updateHandle, updateNotes);
										ugcItemUpdatedCallResult.Set (submitAPICallHandle);
									}
								}
							}
						}
					}


				}

			}
		}


		/// <summary>
		/// Updates the contents of the UGC item.
		/// </summary>
		/// <param name="forPublishID">For publish I.</param>
		/// <param name="folderPath">Folder path.</param>
		/// <param name="onUploadCompleteCallback">On upload complete callback.</param>
		public void UpdateItemContents(ulong forPublishID, string folderPath, OnUGCItemUpdatedResult onUploadCompleteCallback)
		{
			string updateNotes = "Updated file";
			var parameters = new FileParams ();
			parameters.folderPath = folderPath;
			UpdateItem (forPublishID,parameters,updateNotes,onUploadCompleteCallback);
		}

		/// <summary>
		/// Updates the UGC item preview image.
		/// </summary>
		/// <param name="forPublishID">For publish I.</param>
		/// <param name="previewPath">Preview path.</param>
		/// <param name="onUploadCompleteCallback">On upload complete callback.</param>
		public void UpdateItemPreview(ulong forPublishID, string previewPath, OnUGCItemUpdatedResult onUploadCompleteCallback)
		{
			string updateNotes = "Updated preview icon";
			var parameters = new FileParams ();
			parameters.previewPath = previewPath;
			UpdateItem (forPublishID,parameters,updateNotes,onUploadCompleteCallback);
		}

		/// <summary>
		/// Updates the UGC item title.
		/// </summary>
		/// <param name="forPublishID">For publish I.</param>
		/// <param name="title">Title.</param>
		/// <param name="onUploadCompleteCallback">On upload complete callback.</param>
		public void UpdateItemTitle(ulong forPublishID, string title, OnUGCItemUpdatedResult onUploadCompleteCallback)
		{
			string updateNotes = "Updated title";
			var parameters = new FileParams ();
			parameters.title = title;
			UpdateItem (forPublishID,parameters,updateNotes,onUploadCompleteCallback);
		}

		/// <summary>
		/// Updates the UGC item description.
		/// </summary>
		/// <param name="forPublishID">For publish I.</param>
		/// <param name="description">Description.</param>
		/// <param name="onUploadCompleteCallback">On upload complete callback.</param>
		public void UpdateItemDescription(ulong forPublishID, string description, OnUGCItemUpdatedResult onUploadCompleteCallback)
		{
			string updateNotes = "Updated description";
			var parameters = new FileParams ();
			parameters.description = description;
			UpdateItem (forPublishID,parameters,updateNotes,onUploadCompleteCallback);
		}

		/// <summary>
		/// Updates the UGC item visibility.
		/// </summary>
		/// <param name="forPublishID">For publish I.</param>
		/// <param name="visibility">Visibility.</param>
		/// <param name="onUploadCompleteCallback">On upload complete callback.</param>
		public void UpdateItemVisibility(ulong forPublishID, SteamUGCHandler.PublishedFileVisibility visibility, OnUGCItemUpdatedResult onUploadCompleteCallback)
		{
			string updateNotes = "Visibility set to "+visibility.ToString ();
			var parameters = new FileParams ();
			parameters.visibility = visibility;
			UpdateItem (forPublishID,parameters,updateNotes,onUploadCompleteCallback);
		}

		/// <summary>
		/// Updates the UGC item meta data tag.
		/// </summary>
		/// <param name="forPublishID">For publish I.</param>
		/// <param name="metaData">Meta data.</param>
		/// <param name="onUploadCompleteCallback">On upload complete callback.</param>
		public void UpdateItemMetaData(ulong forPublishID, string metaData, OnUGCItemUpdatedResult onUploadCompleteCallback)
		{
			string updateNotes = "Updated meta data";
			var parameters = new FileParams ();
			parameters.metaData = metaData;
			UpdateItem (forPublishID,parameters,updateNotes,onUploadCompleteCallback);
		}

		/// <summary>
		/// Deletes the item.
		/// </summary>
		/// <param name="forPublishID">For publish I.</param>
		/// <param name="onDeleteItemCallback">On delete item callback.</param>
		public void DeleteItem(ulong forPublishID, OnUGCItemUpdatedResult onDeleteItemCallback)
		{
			//Unsubscribe. then change visibility to private then submit change to app ID 0 (this deletes from steamcloud but we need to do via portal as well)
			this.UnsubscribeUGC(forPublishID, _forPublishId => {
				this.UpdateItemVisibility(forPublishID, PublishedFileVisibility.Private,(__forPublishId,success) =>{
					// The delete callbacks are installed only at this point, once the item has
					// been made private.
					this.onUGCDeleteItem = onDeleteItemCallback;
					this.ugcItemDeletedCallback = Callback<RemoteStoragePublishedFileDeleted_t>.Create(OnDeleteItemCallback);
					this.ugcItemDeletedCallResult = CallResult<RemoteStorageDeletePublishedFileResult_t>.Create(OnDeleteItemResult);
					this.ugcItemDeletedCallResult.Set(SteamRemoteStorage.DeletePublishedFile(new PublishedFileId_t(forPublishID)));
						
				});
			});
		}

		/// <summary>
		/// Cancels the downloads.
		/// </summary>
		public void CancelDownloads()
		{
			foreach (var dD in this.ugcItemDownloadDescriptors) {
				if (dD.ugcItemDownloadCompletedCallback != null) {
					dD.ugcItemDownloadCompletedCallback.Unregister ();
				}
			}
			this.ugcItemDownloadDescriptors.Clear ();
		}

		public float? ItemDownloadProgress(ulong withPublishID)
		{
			var state = (EItemState)SteamUGC.GetItemState (new PublishedFileId_t (withPublishID));
			ulong bytesDownloaded = 0;
			ulong totalBytes = 0;
			if (SteamUGC.GetItemDownloadInfo (new PublishedFileId_t (withPublishID), out bytesDownloaded, out totalBytes)) {
				if (totalBytes > 0) {
					Debug.Log (state+"  download: " + bytesDownloaded + " total:" + totalBytes);
					// Progress is a fraction from 0 to 1. For example, 512 of 2048 bytes gives
					// 0.25.
					return ((float)bytesDownloaded / (float)totalBytes);
				}
			}
			// Null means no download info is available or the size is still unknown.
			return null;
		}

		public float? ItemUpdateProgress()
		{
			ulong bytesProcessed = 0;
			ulong bytesTotal = 0;
			if(this.currentFileUpdateDescriptor != null )
			{
				var state = SteamUGC.GetItemUpdateProgress (this.currentFileUpdateDescriptor.ugcHandle, out bytesProcessed, out bytesTotal);
				// While Steam does not yet know the total size, progress reads 0 instead of
				// dividing by zero.
				return bytesTotal > 0 ? (float)bytesProcessed / (float)bytesTotal : 0f;
			}
			return null;
		}

		/// <summary>
		/// Subscribes to UGC Item
		/// </summary>
		/// <param name="forPublishID">For publish I.</param>
		public void SubscribeUGC(ulong forPublishID,OnUGCSubscribeComplete onSubscribeCompleteCallback)
		{
			onUGCSubscribeComplete = onSubscribeCompleteCallback;

			if (ugcSubscribeCompletedCallResult!=null && ugcSubscribeCompletedCallResult.IsActive()) {
				ugcSubscribeCompletedCallResult.Cancel ();
				Debug.Log ("Steam query already in process cancelling before new query");
			}
			ugcSubscribeCompletedCallResult = CallResult<RemoteStorageSubscribePublishedFileResult_t>.Create (SteamUGCSubscribeCompleted);
			SteamAPICall_t sendSubscribeAPICallHandle = SteamUGC.SubscribeItem (new PublishedFileId_t (forPublishID));
			ugcSubscribeCompletedCallResult.Set (sendSubscribeAPICallHandle, null);
		}

		/// <summary>
		/// Unsubscribes to UGC Item
		/// </summary>
		/// <param name="forPublishID">For publish I.</param>
		public void UnsubscribeUGC(ulong forPublishID,OnUGCUnsubscribeComplete onUnsubscribeCompleteCallback)
		{
			onUGCUnsubscribeComplete = onUnsubscribeCompleteCallback;

			if (ugcUnsubscribeCompletedCallResult!=null && ugcUnsubscribeCompletedCallResult.IsActive()) {
				ugcUnsubscribeCompletedCallResult.Cancel ();
				Debug.Log ("Steam query already in process cancelling before new query");
			}
			ugcUnsubscribeCompletedCallResult = CallResult<RemoteStorageUnsubscribePublishedFileResult_t>.Create (SteamUGCUnsubscribeCompleted);
			SteamAPICall_t sendSubscribeAPICallHandle = SteamUGC.UnsubscribeItem (new PublishedFileId_t (forPublishID));
			ugcUnsubscribeCompletedCallResult.Set (sendSubscribeAPICallHandle, null);
		}

		/// <summary>
		/// Votes up or down on UGC Steam Item
		/// </summary>
		/// <param name="forPublishFileID">For publish file I.</param>
		/// <param name="isUp">If set to <c>true</c> is up.</param>
		public void SetItemVote(ulong forPublishID, int vote, OnItemVoteComplete onFileVoteCompleteCallback)
		{
			// A vote of 0 sends nothing and no callback fires. Any positive value votes up and any
			// negative value votes down.
			if (vote == 0) {
				return;
			}

			this.onItemVoteComplete = onFileVoteCompleteCallback;

			ugcItemVoteUpdateCallResult = CallResult<SetUserItemVoteResult_t>.Create (SteamUGCFileVoteCompleted);
			SteamAPICall_t setVote = SteamUGC.SetUserItemVote (new PublishedFileId_t (forPublishID), vote > 0 ? true : false);
			ugcItemVoteUpdateCallResult.Set (setVote, null);
		}

		/// <summary>
		/// Gets the cached UGC file meta data.
		/// </summary>
		/// <returns>The cached UGC file meta data.</returns>
		public string GetCachedUGCMetaData(ulong forPublishID)
		{
			// Metadata comes from the last query only. Items without metadata return an empty
			// string.
			var metaData = this.ugcMetaDatas.FirstOrDefault (x => x.publishFileID == forPublishID);
			if (metaData != null) {
				return metaData.metaData;
			}
			return string.Empty;
		}

		public string GetCachedUGCFileDescription(ulong forPublishID)
		{
			if (this.ugcSteamDetails != null && this.ugcSteamDetails.Count > 0) {
				try {
					var title = this.ugcSteamDetails.Single (x => x.m_nPublishedFileId.m_PublishedFileId == forPublishID);
					return title.m_rgchDescription;
				} catch {
					return String.Empty;
				}
			}
			return string.Empty;
		}

		public IList<string> GetCachedUGCTags(ulong forPublishID)
		{
			if (this.ugcSteamDetails != null && this.ugcSteamDetails.Count > 0) {
				try {
					var title = this.ugcSteamDetails.Single (x => x.m_nPublishedFileId.m_PublishedFileId == forPublishID);
					// Steam returns tags as one comma-separated string. An item without tags gives
					// a list holding one empty string.
					return new List<string>(title.m_rgchTags.Split (','));
				} catch {
					return null;
				}
			}
			return null;
		}

		public string GetCachedUGCFileTitle(ulong forPublishID)
		{
			if (this.ugcSteamDetails != null && this.ugcSteamDetails.Count > 0) {
				try {
					var title = this.ugcSteamDetails.Single (x => x.m_nPublishedFileId.m_PublishedFileId == forPublishID);
					return title.m_rgchTitle;
				} catch {
					return String.Empty;
				}
			}
			return string.Empty;
		}

		public AccountID_t GetCachedUGCFileOwnerSteamID(ulong forPublishID)
		{
			if (this.ugcSteamDetails != null && this.ugcSteamDetails.Count > 0) {
				try {
					var steamID = new CSteamID(this.ugcSteamDetails.Single (x => x.m_nPublishedFileId.m_PublishedFileId == forPublishID).m_ulSteamIDOwner);
					return steamID.GetAccountID();
				} catch {
					return new AccountID_t();
				}
			}
			return new AccountID_t();

		}

		public ERemoteStoragePublishedFileVisibility GetCachedUGCFileVisibility(ulong forPublishID)
		{
			if (this.ugcSteamDetails != null && this.ugcSteamDetails.Count > 0) {
				try {
					var visibility = this.ugcSteamDetails.Single (x => x.m_nPublishedFileId.m_PublishedFileId == forPublishID).m_eVisibility;
					return visibility;
				} catch {
					// Private is returned when the item is not in the cache.
					return ERemoteStoragePublishedFileVisibility.k_ERemoteStoragePublishedFileVisibilityPrivate;
				}
			}
			return ERemoteStoragePublishedFileVisibility.k_ERemoteStoragePublishedFileVisibilityPrivate;
		}


		public string GetCachedUGCFileCreatedDate(ulong forPublishID)
		{
			if (this.ugcSteamDetails != null && this.ugcSteamDetails.Count > 0) {
				try {
					var createdDateSeconds = this.ugcSteamDetails.Single (x => x.m_nPublishedFileId.m_PublishedFileId == forPublishID).m_rtimeCreated;
					return UnixTimeToDateTime(createdDateSeconds.ToString());
				} catch {
					return String.Empty;
				}
			} 
			return string.Empty;

		}


		public string GetCachedUGCFileUpdatedDate(ulong forPublishID)
		{
			if (this.ugcSteamDetails != null && this.ugcSteamDetails.Count > 0) {
				try {
					var updatedDateSeconds = this.ugcSteamDetails.Single (x => x.m_nPublishedFileId.m_PublishedFileId == forPublishID).m_rtimeUpdated;
					return UnixTimeToDateTime(updatedDateSeconds.ToString());
				} catch {
					return String.Empty;
				}
			} 
			return string.Empty;

		}

		private string UnixTimeToDateTime(string text) {
			// The timestamp is seconds since 1970-01-01 UTC. For example, 86400 becomes
			// 1970-01-02. The result is formatted with the current culture.
			double seconds = double.Parse (text, CultureInfo.InvariantCulture);
			return epoch.AddSeconds (seconds).ToString();
		}

		public bool GetCachedUGCFileIsMine(ulong forPublishID)
		{
			if (this.ugcSteamDetails != null && this.ugcSteamDetails.Count > 0) {
				try {
					// Ownership is decided by comparing the item's owner with the signed-in user's
					// full Steam ID.
					return this.ugcSteamDetails.Single (x => x.m_nPublishedFileId.m_PublishedFileId == forPublishID).m_ulSteamIDOwner == SteamUser.GetSteamID().m_SteamID;
				} catch {
					return false;
				}
			} else {
				return false;
			}

		}

		/// <summary>
		/// Gets the current user's vote type for the UGC item
		/// </summary>
		/// <param name="forPublishID">For publish I.</param>
		public void GetUGCUserPublishedItemVoteType (ulong forPublishID, OnUGCItemVoteTypeDownloaded onItemVoteDetailsDownloadedCallback)
		{
			try {
				this.onUGCItemVoteTypeDownloaded = onItemVoteDetailsDownloadedCallback;

				if (ugcUserVoteDownloadCallResult!=null && ugcUserVoteDownloadCallResult.IsActive()) {
					ugcUserVoteDownloadCallResult.Cancel ();
					Debug.Log ("Steam query already in process cancelling before new query");
				}
				ugcUserVoteDownloadCallResult = CallResult<GetUserItemVoteResult_t>.Create (SteamUGCGetUserVoteTypeDownloaded);
				SteamAPICall_t isCurrentUserSubscribedAPICallHandle = SteamUGC.GetUserItemVote (new PublishedFileId_t (forPublishID));
				ugcUserVoteDownloadCallResult.Set (isCurrentUserSubscribedAPICallHandle, null);
			} catch {
				//failed to find requested persistent item in cache
			}
		}

		public void GetUGCPublishedItemVoteAndScoreDetails (ulong forPublishID, OnUGCItemVoteAndScoreDetailsDownloaded onUGCFileVoteAndScoreDetailsDownloadedCallback)
		{
			try {

				//Cache teh onSteamDetialsCallback and replace with a specific callback we swap back afterwards
				var cacheOnUGCSteamDetailsQueryCompleted = onUGCSteamDetailsQueryCompleted;
				// The shared details callback is swapped for a one-shot wrapper and the original
				// is restored after the first result. Index 0 is read because the query below asks
				// for a single item. Any other query finishing first would receive this wrapper
				// instead of the original callback.
				onUGCSteamDetailsQueryCompleted = delegate(ulong[] publishFileIds, string[] titles, string[] descriptions, uint[] voteUps, uint[] voteDowns, float[] scores, bool[] subscriptionStatus,uint totalResults){
					if(onUGCFileVoteAndScoreDetailsDownloadedCallback != null)
					{
						// Reports are not part of the details query, so 0 is passed for them.
						onUGCFileVoteAndScoreDetailsDownloadedCallback(publishFileIds[0],(int)voteUps[0],(int)voteDowns[0],0,scores[0]);
					}
					//reverse the reference to the orginal callback when we got our specific callback
					onUGCSteamDetailsQueryCompleted = cacheOnUGCSteamDetailsQueryCompleted;

				};
				//Call a query to refresh the thing and call back on the refreshed data in the SteamDetailsQueryComplete class
				this.QuerySelectedUGCContent(forPublishID);
				
			} catch {
				//failed to find requested persistent item in cache
			}
		}

		/// <summary>
		/// Gets the name of the cached UGC file author. Sadly the API doesn't provide a localised Steam username for the id in the details query so have to request it from Steam yet another time
		/// but its cheap as that is a local DB query
		/// </summary>
		/// <returns>The cached UGC file author name.</returns>
		/// <param name="forPublishID">For publish I.</param>
		public void GetCachedUGCFileAuthorName(ulong forPublishID, OnPersonaDetailsDownloaded onPersonaDetailsDownloadedCallback)
		{
			//Steam API integration still sucks a bit has members don't line up directly
			if (this.ugcSteamDetails != null && this.ugcSteamDetails.Count > 0) {
				try {
					var details = this.ugcSteamDetails.Single (x => x.m_nPublishedFileId.m_PublishedFileId == forPublishID);
					var personaName = new CSteamID(details.m_ulSteamIDOwner);
					if (this.personaStateChangeCallback != null) {
						this.personaStateChangeCallback.Unregister ();
					}
					//return a callback with the persona name set after its downloaded
					this.personaStateChangeCallback = Callback<PersonaStateChange_t>.Create(SteamPersonaDownloadCompleted);
					this.personaStateChangeCallback.Register(SteamPersonaDownloadCompleted);
					var descriptor = new UGCPersonaDownloadDescriptor();
					descriptor.onPersonaDetailsDownloaded = onPersonaDetailsDownloadedCallback;
					descriptor.steamUserID = personaName;
					descriptor.publishFileID = forPublishID;
					this.ugcPersonaDownloadDescriptors.Add(descriptor);

					//IF we already got the information cached return as callback. otherwise do it later
					if (!SteamFriends.RequestUserInformation (personaName, true)) {
						var result = new PersonaStateChange_t ();
						result.m_ulSteamID = personaName.m_SteamID;
						SteamPersonaDownloadCompleted (result);
					}
				} catch {
					//failed to find requested persistent item in cache
				}
			}
		}
		#endregion
		#region PrivateAPI
		private void SteamUGCQueryCompleted(SteamUGCQueryCompleted_t result, bool ioFailure){
			
			if (!ioFailure && result.m_eResult == EResult.k_EResultOK) { 
				uint totalResults = result.m_unTotalMatchingResults;
				// Every successful query replaces all three caches. The cached getters and
				// download methods therefore only see items from the most recent query.
				this.ugcSteamDetails.Clear ();
				this.ugcMetaDatas.Clear ();
				this.ugcPreviewItems.Clear ();

				// Only the results of the current page are walked; m_unTotalMatchingResults can be
				// larger than the number returned.
				for (uint i = 0; i < result.m_unNumResultsReturned; i++) {
					SteamUGCDetails_t details;
					if (SteamUGC.GetQueryUGCResult (result.m_handle, i, out details)) {
						if (details.m_eResult == EResult.k_EResultOK && !details.m_bBanned) {
							this.ugcSteamDetails.Add (details);

							string metaData = String.Empty;
							// Metadata is read into a buffer of at most 5000 characters. Items
							// without metadata get no cache entry; the array handed to callbacks
							// still lines up with publishFileIds.
							if (SteamUGC.GetQueryUGCMetadata (result.m_handle, i, out metaData, 5000)) {
								this.ugcMetaDatas.Add (new UGCMetaData (details.m_nPublishedFileId.m_PublishedFileId, metaData));
							}

							string previewURL = string.Empty;
							// Preview URLs are limited to 1024 characters. The item's update time
							// is stored with the URL so the preview cache can be checked against
							// it later.
							if (SteamUGC.GetQueryUGCPreviewURL (result.m_handle, i, out previewURL,1024)) {
								this.ugcPreviewItems.Add (new UGCPreviewItem (details.m_nPublishedFileId.m_PublishedFileId, previewURL,details.m_rtimeUpdated));
							}

						} else {
							// Items that fail or are banned are left out of the caches, so the
							// total handed to callbacks is reduced to match. For example, 10
							// matching results with 2 banned report 8.
							totalResults--;
						}
					}
				}

				Debug.Log ("Querying complete. Metadata downloaded for " + result.m_unNumResultsReturned + " out of " + result.m_unTotalMatchingResults);

				var publishFileIds = this.ugcSteamDetails.Select (x => x.m_nPublishedFileId.m_PublishedFileId).ToArray ();
				var titles = this.ugcSteamDetails.Select (x => x.m_rgchTitle).ToArray ();
				var descriptions = this.ugcSteamDetails.Select (x => x.m_rgchDescription).ToArray ();
				var voteUps = this.ugcSteamDetails.Select (x => x.m_unVotesUp).ToArray ();
				var voteDowns = this.ugcSteamDetails.Select (x => x.m_unVotesDown).ToArray ();
				var scores = this.ugcSteamDetails.Select (x => x.m_flScore).ToArray ();
				var metaDatas = publishFileIds.Select (x => GetCachedUGCMetaData (x)).ToArray ();



				//subscribed ids
				var subscribedItemssCount = SteamUGC.GetNumSubscribedItems();
				// The array is sized from the subscription count so GetSubscribedItems fills it
				// exactly. A count of zero gives an empty array, and every item is then reported
				// as not subscribed.
				var subscribedItems = new PublishedFileId_t[(int)subscribedItemssCount];
				SteamUGC.GetSubscribedItems(subscribedItems, subscribedItemssCount);

				// The subscribed flags line up index for index with publishFileIds.
				var subscribed = new bool[publishFileIds.Length];
				for (int i = 0; i < publishFileIds.Length; i++) {
					if (subscribedItems.Contains(new PublishedFileId_t (publishFileIds [i]))) {
						subscribed [i] = true;
					}
				}
		
				if (onUGCSteamDetailsQueryCompleted != null) {

					onUGCSteamDetailsQueryCompleted (publishFileIds, titles,descriptions, voteUps, voteDowns, scores, subscribed, totalResults);
				}
				if (onUGCMetaDataQueryCompleted != null) {
					onUGCMetaDataQueryCompleted (publishFileIds, metaDatas, totalResults);
				}

				// The metadata callback lasts for one query only, while the details callback stays
				// set until it is replaced.
				onUGCMetaDataQueryCompleted = null;
				// The query handle is released only after all results have been read from it.
				SteamUGC.ReleaseQueryUGCRequest (result.m_handle);
			} else { 
				// On failure the caches keep the data from the previous successful query.
				if (onUGCQueryError != null) {
					onUGCQueryError (result.m_eResult.ToString ());
				}
			}

		}


		private void SteamUGCDownloadCompleted(DownloadItemResult_t result)
		{
			Debug.Log (result.m_eResult.ToString ());
			if (result.m_eResult == EResult.k_EResultOK) {
				try {
					var descriptor = this.ugcItemDownloadDescriptors.FirstOrDefault (x => x.publishFileID == result.m_nPublishedFileId.m_PublishedFileId);

					if (descriptor != null) {
						ulong sizeOnDisk;
						string folderPath;
						const uint bufferLength = 2048;
						uint timeStamp;
						// The install folder is read again after the download because the path is
						// only known once Steam has installed the item.
						if (SteamUGC.GetItemInstallInfo (result.m_nPublishedFileId, out sizeOnDisk, out folderPath, bufferLength, out timeStamp)) {
							if (descriptor.onDownloadCompleteCallback != null) {

								Debug.Log (GetItemState(result.m_nPublishedFileId.m_PublishedFileId)+" "+folderPath);
								descriptor.onDownloadCompleteCallback (folderPath, result.m_nPublishedFileId.m_PublishedFileId,IsItemLegacy(result.m_nPublishedFileId.m_PublishedFileId));
							} else {
								Debug.Log ("Null callback when downloading file ID: " + result.m_nPublishedFileId);
							}
						} else {
							Debug.Log ("Could not get item install info for UGC file ID: " + result.m_nPublishedFileId);
						}

					} else {
						Debug.Log ("empty download descriptor for UGC file ID: " + result.m_nPublishedFileId);
						// The throw sends control to the catch below, which logs the failure. The
						// unregister step is skipped in that case.
						throw new ArgumentNullException ();
					}

					// After a handled completion, the callback and descriptor are removed, so a
					// second completion for this item finds no descriptor.
					descriptor.ugcItemDownloadCompletedCallback.Unregister ();
					this.ugcItemDownloadDescriptors.Remove (descriptor);
				} catch (Exception ex) {
					Debug.Log ("Could not process downloaded ugc file" + ex.Message);
				}
			} else {
				if(this.onUGCQueryError != null)
				{
					Debug.LogError ("UGC query error for UGC id: "+result.m_nPublishedFileId+" result: "+result.m_eResult);
					this.onUGCQueryError (result.m_eResult.ToString ());		
				}else{
					Debug.LogError ("Could not process downloaded ugc file ID: "+result.m_nPublishedFileId+" result: "+result.m_eResult);		

				}
			}
		}

		private void SteamUGCItemUpdated(SubmitItemUpdateResult_t result, bool ioFailure)
		{
			var completedDescriptor = currentFileUpdateDescriptor;
			if (!ioFailure && result.m_eResult == EResult.k_EResultOK) {
				if (onUGCWorshopLegalAgreement != null) {
					onUGCWorshopLegalAgreement (result.m_bUserNeedsToAcceptWorkshopLegalAgreement);
				}

				// The upload result is reported through the descriptor saved when the update was
				// submitted.
				if (currentFileUpdateDescriptor.onUploadCompleteCallback != null) {
					currentFileUpdateDescriptor.onUploadCompleteCallback (currentFileUpdateDescriptor.publishFileID,true);
				}
				Debug.Log ("Item submitted OK");
			} else {

				if (currentFileUpdateDescriptor.onUploadCompleteCallback != null) {
					currentFileUpdateDescriptor.onUploadCompleteCallback (currentFileUpdateDescriptor.publishFileID,false);
				}

				Debug.LogError (result.m_eResult.ToString ());
			}
		
			if (currentFileUpdateDescriptor == completedDescriptor) {
				currentFileUpdateDescriptor = null;
			}
		}

		void OnDeleteItemCallback(RemoteStoragePublishedFileDeleted_t pCallback) 
		{
			Debug.Log(String.Format("[{0} - RemoteStoragePublishedFileDeleted] - {1} -- {2}", 1323, pCallback.m_nPublishedFileId, pCallback.m_nAppID));
		}

		void OnDeleteItemResult(RemoteStorageDeletePublishedFileResult_t result, bool ioFailure)
		{
			if (!ioFailure)
			{
				if (this.onUGCDeleteItem != null) {
					this.onUGCDeleteItem(result.m_nPublishedFileId.m_PublishedFileId,result.m_eResult == EResult.k_EResultOK);
				}
			} else if (this.onUGCQueryError != null)
			{
				this.onUGCQueryError(result.m_eResult.ToString());
			}
		}

		private void SteamPersonaDownloadCompleted(PersonaStateChange_t result)
		{
			var personaDescriptors = this.ugcPersonaDownloadDescriptors.Where (x => x.steamUserID.m_SteamID == result.m_ulSteamID).ToList ();
			foreach (var personaDescriptor in personaDescriptors) {
				var authorName = SteamFriends.GetFriendPersonaName (new CSteamID (result.m_ulSteamID));
				if(personaDescriptor.onPersonaDetailsDownloaded != null)
				{
					personaDescriptor.onPersonaDetailsDownloaded(authorName,personaDescriptor.publishFileID);
				}
				// The descriptor is dropped once handled.
				this.ugcPersonaDownloadDescriptors.Remove (personaDescriptor);
			}
		}

		private void SteamUGCSubscribeCompleted(RemoteStorageSubscribePublishedFileResult_t result, bool ioFailure)
		{
			if (!ioFailure && result.m_eResult == EResult.k_EResultOK) {
				if(this.onUGCSubscribeComplete != null)
				{
					this.onUGCSubscribeComplete(result.m_nPublishedFileId.m_PublishedFileId);
					// Subscribe, unsubscribe and vote callbacks are cleared after their first
					// success. Errors go to onUGCQueryError and leave them set.
					this.onUGCSubscribeComplete = null;
				}
			} else 
			if(this.onUGCQueryError != null)
			{
				this.onUGCQueryError(result.m_eResult.ToString());
			}
		}

		private void SteamUGCUnsubscribeCompleted(RemoteStorageUnsubscribePublishedFileResult_t result, bool ioFailure)
		{
			if (!ioFailure && result.m_eResult == EResult.k_EResultOK) {
				if(this.onUGCUnsubscribeComplete != null)
				{
					this.onUGCUnsubscribeComplete(result.m_nPublishedFileId.m_PublishedFileId);
					this.onUGCUnsubscribeComplete = null;
				}
			} else 
			if(this.onUGCQueryError != null)
			{
				this.onUGCQueryError(result.m_eResult.ToString());
			}
		}

		private void SteamUGCFileVoteCompleted(SetUserItemVoteResult_t result, bool ioFailure)
		{

			if (!ioFailure && result.m_eResult == EResult.k_EResultOK) {
				if(this.onItemVoteComplete != null)
				{
					this.onItemVoteComplete(result.m_nPublishedFileId.m_PublishedFileId);
					this.onItemVoteComplete = null;
				}
			} else {
				if(this.onUGCQueryError != null)
				{
					this.onUGCQueryError(result.m_eResult.ToString());
				}
			}
		}


		private void SteamUGCGetUserVoteTypeDownloaded(	GetUserItemVoteResult_t result, bool ioFailure)
		{
			if (!ioFailure && result.m_eResult == EResult.k_EResultOK) {
				if(this.onUGCItemVoteTypeDownloaded != null)
				{		
					// The vote is reported as -1 for down, 1 for up and 0 for no vote. Down is
					// checked first.
					int vote = 0;
					if(result.m_bVotedDown)
					{
						vote = -1;	
					}else 
						if(result.m_bVotedUp)
					{
						vote = 1;
					}
					this.onUGCItemVoteTypeDownloaded(vote,result.m_nPublishedFileId.m_PublishedFileId);
					this.onUGCItemVoteTypeDownloaded = null;
				}
			} else {
				if(this.onUGCQueryError != null)
				{
					this.onUGCQueryError(result.m_eResult.ToString());
				}
			}
		}

		#endregion
		#region HybridAPIExtension

		//File downloading common code

		/// <summary>
		/// Gets the local cache directory.
		/// </summary>
		/// <returns>The local cache directory.</returns>
		public string GetLocalCacheDirectory()
		{
			if (!Directory.Exists (localCacheDirectory)) {
				Directory.CreateDirectory (localCacheDirectory);
			}
			return localCacheDirectory;
		}

		private void CacheLocalFile(ulong publishedFileID, byte[] data, uint updatedTime, bool isPreview)
		{
			// The cache file is named "<id>_preview" or "<id>_data", for example "42_preview", so
			// previews and data for one item never overwrite each other.
			string path = Path.Combine(GetLocalCacheDirectory(),publishedFileID+"_"+(isPreview ? "preview" : "data"));
			File.WriteAllBytes (path,data);
			System.DateTime dtDateTime = new DateTime(1970, 1, 1);
			DateTime modDate = dtDateTime.AddSeconds(updatedTime);
			// The write time is set to the item's Steam update time, not to the moment of writing,
			// so GetLocalCachedFile can compare it directly. For example, updatedTime 86400 gives
			// 1970-01-02 00:00 UTC as the file's write time.
			File.SetLastWriteTimeUtc (path, modDate);
		}

		private byte [] GetLocalCachedFile(ulong publishedFileID, uint updatedTime, bool isPreview)
		{
			// This must build the same name as CacheLocalFile, or cached files will never be
			// found.
			string path = Path.Combine(GetLocalCacheDirectory(),publishedFileID+"_"+(isPreview ? "preview" : "data"));
			if (File.Exists (path)) {
				System.DateTime dtDateTime = new DateTime(1970, 1, 1);
				DateTime modDate = dtDateTime.AddSeconds(updatedTime);
				var lastWriteDate = File.GetLastWriteTimeUtc (path);
				// The cached copy is reused only when its write time is not older than the item's
				// last update on Steam. CacheLocalFile stamps that write time with the update
				// time, so an unchanged item compares equal and is served from disk. A later
				// update makes modDate greater, so null is returned and the preview is downloaded
				// again.
				if (modDate > lastWriteDate) {
					return null;				
				}else 
					return File.ReadAllBytes (path);
			}
			else {
				return null;
			}
			
		}

		  
		private class DownloadManager : MonoBehaviour
		{
			private static DownloadManager _instance;
			private static DownloadManager instance
			{
				get
				{
					if (_instance == null)
					{
						// A hidden GameObject is created on first use so the coroutines below have
						// a MonoBehaviour to run on.
						_instance = new GameObject("Download Manager").AddComponent<DownloadManager>();
					}
					return _instance;
				}
			}

			public static void GetBytes(string url, Action<byte[]> callBack)
			{
				if (String.IsNullOrEmpty(url))
				{
					Debug.LogError("url is null");
					return;
				}
				instance.StartCoroutine(instance.GetBytesCo(url, callBack));
			}

			public IEnumerator GetBytesCo(string url, Action<byte[]> callBack)
			{
				var www = new WWW(url);
				// Yielding the WWW object suspends the coroutine until the request has finished.
				yield return www;
				if (callBack != null)
				{
					callBack(www.bytes);
				}
			}
		}

		#endregion

		/// <summary>
		/// Copies a directory including its directories and files.
		/// </summary>
		/// <param name="sourcePath">Source path.</param>
		/// <param name="destinationPath">Destination path.</param> 
		private void CopyDirectory(string sourcePath, string destinationPath) {
			Directory.CreateDirectory(destinationPath);
			//Now Create all of the directories
			foreach (string dirPath in Directory.GetDirectories(sourcePath, "*", SearchOption.AllDirectories))
			{
				// Destination paths are made by replacing the source prefix, so files keep their
				// relative layout.
				Directory.CreateDirectory(dirPath.Replace(sourcePath, destinationPath));
			}

			//Copy all the files & Replaces any files with the same name
			foreach (string newPath in Directory.GetFiles(sourcePath, "*.*", SearchOption.AllDirectories))
				File.Copy(newPath, newPath.Replace(sourcePath, destinationPath), true);
		}

	}
}
