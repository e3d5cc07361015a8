/*
 * Fetches multiplayer leaderboard pages from a web ranking service and caches them per mode, with
 * one page list for versus and one for each co-op difficulty. Init must run first: it builds every
 * cached page object and the local player's own entries, then requests the player's own rank in
 * each mode. Each request runs as a coroutine that builds a query URL, parses the JSON reply,
 * records the total page count, fills the matching cached page and, when a player ID was sent,
 * builds a rank entry. GetPage serves a page from the cache when it is loaded and otherwise
 * fetches it, handing the result to a callback.
 */
using System;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;
using UnityEngine.Networking;

public class MultiplayerRankings : MonoBehaviour
{
    /// <summary>
    /// When true, a successful response's body is replaced by a locally built JSON string, so the
    /// parsing path runs without real server data.
    /// </summary>
    public static bool IS_TEST_DATA = false;

    /// <summary>
    /// Set in Awake to the most recently awoken component; other code reaches the rankings through
    /// this field.
    /// </summary>
    public static MultiplayerRankings instance = null;

    private string mpVersusGameRankingsURL = "https://rankings.example/plague/mpstats/ranktable";

    /// <summary>
    /// Number of entries requested per page. PopulatePage also uses it to turn a page index into
    /// absolute ranks.
    /// </summary>
    public int entriesPerPage;
    /// <summary>
    /// Number of cached page slots created per mode in Init. GetPage answers null at once for any
    /// index at or beyond it.
    /// </summary>
    private int pageCount = 250;

    /// <summary>
    /// Keyed by co-op difficulty. Init rebuilds it with one entry per difficulty from
    /// CGameManager.GetCoopDifficulties.
    /// </summary>
    public Dictionary<int, MultiplayerRankingsEntry> myCoopRankingEntries = new Dictionary<int, MultiplayerRankingsEntry>();
    public MultiplayerRankingsEntry myVersusRankingEntry;

    /// <summary>
    /// Last totalPages value received for versus. It stays 0 until a reply arrives.
    /// </summary>
    private int versusTotalPages;
    private Dictionary<int, int> coopTotalPages;

    private List<MultiplayerRankingsPage> versusPages;
    private Dictionary<int, List<MultiplayerRankingsPage>> coopPages;

    private bool hasInited = false;
    #region Unity

    protected virtual void Awake()
    {
        instance = this;
    }
    #endregion

    #region Public functions

    public void Init()
    {
        // Repeated calls return here, so the cached pages and the player's entries are built only
        // once per component.
        if (hasInited) return;
        hasInited = true;

        string myPlayerName = (CNetworkManager.network.LocalPlayerInfo as CPlayerInfoSteam).name;
        // Rank -1 marks the rank as unknown until the server answers. The same marker replaces a
        // server rank of 0.
        myVersusRankingEntry = new MultiplayerRankingsEntry() { rank = -1, name = myPlayerName };

        myCoopRankingEntries = new Dictionary<int, MultiplayerRankingsEntry>();
        List<int> coopDifficulties = CGameManager.GetCoopDifficulties();
        for (int i = 0; i < coopDifficulties.Count; i++)
        {
            myCoopRankingEntries.Add(coopDifficulties[i], new MultiplayerRankingsEntry() { rank = -1, name = myPlayerName });
        }

        versusPages = new List<MultiplayerRankingsPage>();

        for (int i = 0; i < pageCount; i++)
        {
            versusPages.Add(new MultiplayerRankingsPage() { index = i });
        }

        coopPages = new Dictionary<int, List<MultiplayerRankingsPage>>();
        coopTotalPages = new Dictionary<int, int>();

        for (int i = 0; i < coopDifficulties.Count; i++)
        {
            coopPages.Add(coopDifficulties[i], new List<MultiplayerRankingsPage>());
            coopTotalPages.Add(coopDifficulties[i], 0);
        }

        // Page j of every difficulty gets index j, so each list position equals the page number
        // stored in it.
        for (int j = 0; j < pageCount; j++)
        {
            for (int i = 0; i < coopDifficulties.Count; i++)
            {
                coopPages[coopDifficulties[i]].Add(new MultiplayerRankingsPage() { index = j });
            }
        }

        // Requests start only after every page list exists, because PopulatePage writes each reply
        // into those lists.
        LoadMyMultiplayerRanking(IGame.GameType.VersusMP, 0);
        for (int i = 0; i < coopDifficulties.Count; i++)
        {
            LoadMyMultiplayerRanking(IGame.GameType.CoopMP, coopDifficulties[i]);
        }
    }

    public MultiplayerRankingsEntry GetMyRankingEntry(IGame.GameType gameType, int difficulty)
    {
        // Any type other than versus is read as co-op. A difficulty missing from the dictionary
        // throws on lookup.
        if (gameType == IGame.GameType.VersusMP) return myVersusRankingEntry;

        return myCoopRankingEntries[difficulty];
    }

    public int GetTotalPages(IGame.GameType gameType, int difficulty)
    {
        if (gameType == IGame.GameType.CoopMP) return coopTotalPages[difficulty];
        if (gameType == IGame.GameType.VersusMP) return versusTotalPages;

        return 0;
    }

    public void LoadMyMultiplayerRanking(IGame.GameType gameType, int difficulty)
    {
        // Sends the local player's ID with page index -1, so the URL names no page. The reply's
        // page field then decides which cached page gets filled.
        LoadMultiplayerRankings(gameType, difficulty, (CNetworkManager.network.LocalPlayerInfo as CPlayerInfoSteam).PlayerID, -1);
    }

    public void LoadMultiplayerRankings(IGame.GameType gameType, int difficulty, int pageId, Action<MultiplayerRankingsPage, MultiplayerRankingsEntry> ReturnComplete = null)
    {
        // This overload sends no player ID, so no entry is built for the callback and it receives
        // null.
        StartCoroutine(LoadMultiplayerRankingsCo(gameType, difficulty, "", pageId, ReturnComplete));
    }
    public void LoadMultiplayerRankings(IGame.GameType gameType, int difficulty, string playerID, int pageIndex = -1, Action<MultiplayerRankingsPage, MultiplayerRankingsEntry> ReturnComplete = null)
    {
        StartCoroutine(LoadMultiplayerRankingsCo(gameType, difficulty, playerID, pageIndex, ReturnComplete));
    }

    private IEnumerator<UnityWebRequestAsyncOperation> LoadMultiplayerRankingsCo(IGame.GameType gameType, int difficulty, string playerID, int pageIndex, Action<MultiplayerRankingsPage, MultiplayerRankingsEntry> ReturnComplete = null)
    {
        // Example: versus, no player, page 3 and entriesPerPage 50 give
        // ?rnd=<random>&page=3&count=50&v=2. Co-op appends &type=coop&difficulty=<difficulty>. The
        // random rnd value makes each request URL differ.
        UnityWebRequest www = UnityWebRequest.Get(mpVersusGameRankingsURL
            + "?rnd=" + UnityEngine.Random.Range(0, 9999999)
            + (playerID.Length > 0 ? "&steamID=" + playerID : "")
            + (pageIndex > -1 ? "&page=" + pageIndex : "")
            + "&count=" + entriesPerPage
            + "&v=2"
            + (gameType == IGame.GameType.CoopMP ? "&type=coop&difficulty=" + difficulty : ""));

        yield return www.SendWebRequest();

        // On an error only a log line is written and ReturnComplete is not called, so a caller
        // waiting on it gets no answer.
        if (www.isDone && string.IsNullOrEmpty(www.error))
        {
            string data;
            if (IS_TEST_DATA)
            {
                data = "{\"page\":" + (pageIndex > -1 ? pageIndex : 0) + ",\"scores\":{\"Alex\":1252,\"alex-devA\":1045,\"alex-devB\":1045";
                for (int n = 0; n < 97; n++)
                {
                    data += ",\"alex-dev" + n + "\":" + (1045 - n);
                }
                data += "},\"totalPages\":5}";
            }
            else
            {
                data = www.downloadHandler.text;
            }

            JSONNode rankData = JSON.Parse(data);
            // Recorded before the page is filled, so GetTotalPages reflects the latest reply.
            UpdateTotalPages(gameType, difficulty, rankData["totalPages"].AsInt);
            int pageId = rankData["page"].AsInt;

            // The page written is the one named in the reply's page field. This can differ from
            // the requested index when no index was sent.
            MultiplayerRankingsPage page = PopulatePage(gameType, difficulty, pageId, rankData["scores"].AsArray);
            MultiplayerRankingsEntry entry = null;

            if (playerID.Length > 0)
            {
                int rank = rankData["rank"].AsInt;
                // The reply's rank and score describe the player whose ID was sent. A rank of 0
                // becomes -1, the unknown marker set in Init.
                entry = new MultiplayerRankingsEntry() { name = "", rank = rank == 0 ? -1 : rank, rating = rankData["score"].AsInt };

                if (playerID == (CNetworkManager.network.LocalPlayerInfo as CPlayerInfoSteam).PlayerID)
                {
                    // For the local player, the cached entry is updated in place and that same
                    // object is returned, so holders of GetMyRankingEntry see the new rank.
                    entry = SetMyRank(gameType, difficulty, entry);
                    if (entry.rank > 100)
                    {
                        // Calls the int overload, so page 0 is requested with no player ID and no
                        // callback.
                        LoadMultiplayerRankings(gameType, difficulty, 0);
                    }
                }
            }

            if (ReturnComplete != null) ReturnComplete(page, entry);
        }
        else
        {
            Debug.LogError("Error game info: " + www.error);
        }
    }

    /// <summary>
    /// Copies only rank and rating and keeps the name set in Init. Returns null for game types
    /// other than versus and co-op.
    /// </summary>
    private MultiplayerRankingsEntry SetMyRank(IGame.GameType gameType, int difficulty, MultiplayerRankingsEntry targetRankingEntry)
    {
        if (gameType == IGame.GameType.VersusMP)
        {
            myVersusRankingEntry.rank = targetRankingEntry.rank;
            myVersusRankingEntry.rating = targetRankingEntry.rating;

            return myVersusRankingEntry;
        }
        else if (gameType == IGame.GameType.CoopMP)
        {
            myCoopRankingEntries[difficulty].rank = targetRankingEntry.rank;
            myCoopRankingEntries[difficulty].rating = targetRankingEntry.rating;

            return myCoopRankingEntries[difficulty];
        }

        return null;
    }

    private void UpdateTotalPages(IGame.GameType gameType, int difficulty, int totalPages)
    {
        if (gameType == IGame.GameType.CoopMP)
        {
            coopTotalPages[difficulty] = totalPages;
        }
        else if (gameType == IGame.GameType.VersusMP)
        {
            versusTotalPages = totalPages;
        }
    }

    /// <summary>
    /// Marks the cached page as loaded, drops its old entries and fills it from the reply's scores
    /// array. It returns that same cached object.
    /// </summary>
    private MultiplayerRankingsPage PopulatePage(IGame.GameType gameType, int difficulty, int pageId, JSONArray dataList)
    {
        MultiplayerRankingsPage page = null;
        if (gameType == IGame.GameType.VersusMP)
        {
            page = versusPages[pageId];
        }
        else if (gameType == IGame.GameType.CoopMP)
        {
            page = coopPages[difficulty][pageId];
        }
        page.isLoaded = true;
        page.entries.Clear();
        // Ranks are absolute: with entriesPerPage 50 and pageId 2, startId is 100 and the first
        // row gets rank 101.
        int startId = entriesPerPage * pageId;
        for (int i = 0; i < dataList.Count; i++)
        {
            // Each score row is itself an array. Versus rows hold a name then a rating; co-op rows
            // hold two names then a rating.
            JSONArray jsonEntry = dataList[i].AsArray;

            int rating = 0;
            if (gameType == IGame.GameType.VersusMP)
            {                
                // A rating that fails to parse leaves the value at 0.
                int.TryParse(jsonEntry[1], out rating);
                page.entries.Add(new MultiplayerRankingsEntry()
                {
                    rank = startId + i + 1,
                    name = jsonEntry[0],
                    rating = rating
                });
            }
            else if (gameType == IGame.GameType.CoopMP)
            {                
                int.TryParse(jsonEntry[2], out rating);
                page.entries.Add(new MultiplayerRankingsEntry()
                {
                    rank = startId + i + 1,
                    name = (string)jsonEntry[0] + " & " + (string)jsonEntry[1],
                    rating = rating
                });
            }
        }

        return page;
    }

    public void GetPage(IGame.GameType gameType, int difficulty, int pageIndex, Action<MultiplayerRankingsPage> returnPage)
    {
        // For game types other than versus and co-op this empty list stays, so the index check
        // fails and the callback receives null.
        List<MultiplayerRankingsPage> pages = new List<MultiplayerRankingsPage>();

        if (gameType == IGame.GameType.VersusMP)
        {
            pages = versusPages;
        }
        else if (gameType == IGame.GameType.CoopMP)
        {
            pages = coopPages[difficulty];
        }

        if (pageIndex < pages.Count)
        {
            MultiplayerRankingsPage savedPage = pages[pageIndex];
            if (savedPage.isLoaded)
            {
                returnPage(savedPage);
            }
            else
            {
                // The callback's entry argument is dropped and only the page is handed on.
                LoadMultiplayerRankings(gameType, difficulty, "", pageIndex, (resPage, resEntry) => { returnPage(resPage); });
            }
        }
        else
        {
            returnPage(null);
        }
    }

    public void ClearPage(int pageIndex)
    {
        // Resets only versus pages. Clearing isLoaded makes the next GetPage call fetch the page
        // again instead of serving cached entries.
        if (pageIndex < versusPages.Count) versusPages[pageIndex].isLoaded = false;
    }

    public void ClearAllPages()
    {
        for (int i = 0; i < versusPages.Count; i++)
        {
            ClearPage(i);
        }
    }
    #endregion
}

/// <summary>
/// One leaderboard row, or the local player's own standing. A rank of -1 means the rank is unknown.
/// </summary>
public class MultiplayerRankingsEntry
{
    public int rank;
    public string name;
    public int rating;
}
