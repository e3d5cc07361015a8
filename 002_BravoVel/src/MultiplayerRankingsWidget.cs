/*
 * Shows the local player's rank, name and badge for a game type and difficulty, plus the top rows
 * of the rankings. Refresh stores the type and difficulty, fills the player's own line, then
 * requests page 0 asynchronously; DrawEntries fills the pre-built rows when the page arrives, and
 * the leaderboard button opens the full scores screen for the stored type.
 */
using System.Collections.Generic;
using UnityEngine;

public class MultiplayerRankingsWidget : MonoBehaviour
{
    [Header("Settings")]
    public int entriesToShow;

    [Header("UI")]
    public MultiplayerRankingsEntryItem entryPrefab;
    public UILabel nameLabel;
    public UILabel rankLabel;
    public UISprite badgeSprite;
    public GameObject loadingObject;
    public UITable contentTable;
    public UIButton leaderboardButton;

    IGame.GameType gameType;
    int difficulty;

    /// <summary>
    /// Built once, entriesToShow long, on the first refresh; DrawEntries indexes it up to
    /// entriesToShow.
    /// </summary>
    List<MultiplayerRankingsEntryItem> entryItems = new List<MultiplayerRankingsEntryItem>();

    #region MonoBehaviour

    void Awake ()
    {
        EventDelegate.Set(leaderboardButton.onClick, OpenLeaderboard);
    }

    #endregion

    #region Entries

    void CreateEntries()
    {
        for (int i = 0; i < entriesToShow; i++)
        {
            MultiplayerRankingsEntryItem entry = Instantiate(entryPrefab);
            entry.transform.parent = contentTable.transform;
            entry.transform.localScale = entryPrefab.transform.localScale;
            entry.gameObject.SetActive(false);
            entryItems.Add(entry);
        }
    }

    void OpenLeaderboard()
    {
        CUIManager.instance.SaveBreadcrumbCurrent();
        // The lobby's main sub-screen is hidden and the scores screen preselected with the stored
        // game type before it is shown.
        MultiplayerLobbyScreen.instance.gameScreen.HideSubScreen("main");

        CMainScoresSubScreen.instance.PreselectMode(gameType);

        CUIManager.instance.SetSubScreen(MultiplayerLobbyScreen.instance.gameScreen.GetSubScreen("Main_Sub_Highscore"));
    }

    #endregion

    #region External Functions
    public void Refresh(IGame.GameType gameType, int difficulty)
    {
        this.gameType = gameType;
        this.difficulty = difficulty;
        MultiplayerRankingsEntry myEntry = MultiplayerRankings.instance.GetMyRankingEntry(gameType, difficulty);
        nameLabel.text = myEntry.name;

        // A rank of -1 or lower means the player has no ranking, shown as the unranked text.
        if (myEntry.rank > -1)
        {
            rankLabel.text = CLocalisationManager.GetText("FE_Rank") + ": " + myEntry.rank.ToString();
        }
        else
        {
            rankLabel.text = CLocalisationManager.GetText("MP_Unranked");
        }
        nameLabel.text = CUtils.CharacterLimit(nameLabel.text, 20, "...");

        badgeSprite.spriteName = CNetworkManager.network.LocalPlayerInfo.GetHighestMultiplayerBadge(gameType, difficulty);

        RefreshEntries();
    }
    #endregion

    #region Internal Functions

    void ClearEntries()
    {
        for (int i = entryItems.Count - 1; i >= 0; i--)
        {
            entryItems[i].gameObject.SetActive(false);
        }
    }

    void RefreshEntries()
    {
        ClearEntries();
        // Rows are created only when the list is empty, so later refreshes reuse them.
        if (entryItems.Count == 0)
            CreateEntries();

        loadingObject.SetActive(true);
        MultiplayerRankings.instance.GetPage(gameType, difficulty, 0, DrawEntries);
    }

    void DrawEntries(MultiplayerRankingsPage page)
    {
        loadingObject.SetActive(false);
        for (int i = 0; i < entriesToShow; i++)
        {
            // Shows as many rows as the page has entries, up to entriesToShow, and hides the rest;
            // with 5 rows and 3 entries, rows 3 and 4 are hidden.
            bool ok = i < page.entries.Count;
            entryItems[i].gameObject.SetActive(ok);
            if (ok)
            {
                entryItems[i].Populate(page.entries[i]);
            }
        }

        contentTable.Reposition();
    }

    #endregion
}
