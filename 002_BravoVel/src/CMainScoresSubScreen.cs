/*
 * Leaderboard screen that filters scores by mode, disease, cure disease, official scenario,
 * ranking scope and co-op difficulty through dropdowns. Single-player modes load one leaderboard,
 * named from the mode plus the disease or scenario, through CGameManager.scores. Multiplayer modes
 * load numbered pages from MultiplayerRankings, and a separate page index is kept for versus play
 * and for each co-op difficulty. Results arrive in SetScores or SetGlobalScores, which store them
 * in highScores for RelistScores to draw with pooled row objects. GoToMyRank works out the page
 * and scroll fraction of the player's rank and keeps the fraction in jumpToScrollOnLoaded until
 * the rows are rebuilt.
 */
using System.Collections.Generic;
using System;
using System.Collections;
using UnityEngine;
using Accessibility;

public class CMainScoresSubScreen : CMainSubScreen
{
    public static CMainScoresSubScreen instance;

    public GameObject background;
    public GameObject backgroundCure;
    public UIDropdownPopupList modeList;
    public UIDropdownPopupList plagueList;
    public UIDropdownPopupList curePlagueList;
    public UIDropdownPopupList scenarioList;
    public UIDropdownPopupList rankList;
    public UIDropdownPopupList difficultyList;

    public GameObject modeParent;
    public GameObject rankingParent;
    public GameObject plagueParent;
    public GameObject curePlagueParent;
    public GameObject scenarioParent;
    public GameObject difficultyParent;

    public GameObject refreshing;
    public GameObject refreshingCure;

    public UITable scoreParent;
    public ScoreObject scoreTemplate;
    public UITable cureScoreParent;
    public ScoreObject cureScoreTemplate;

    [Header("Multiplayer")]
    public UITexture mpAvatarTexture;
    public UIButton mpRefreshButton;
    public GameObject mpPagesObject;
    public UILabel mpCurrentPageLabel;
    public UILabel mpTotalPagesLabel;
    public UIButton mpPrevPageButton;
    public UIButton mpNextPageButton;
    public GameObject mpViewerRankObject;
    public UILabel mpRankLabel;
    public UISprite mpBadgeSprite;
    public UIButton mpGoToRankButton;
    /// <summary>
    /// One page index per co-op difficulty value, filled in Initialise; a difficulty missing from
    /// GetCoopDifficulties would throw on lookup.
    /// </summary>
    Dictionary<int, int> mpCoopCurrentPageIndex;
    /// <summary>
    /// Starts at -1; SelectMode raises any negative index to 0 when a multiplayer mode is chosen.
    /// </summary>
    int mpVersusCurrentPageIndex = -1;

    /// <summary>
    /// -1 means no pending jump; any other value is a scroll fraction that RelistScores applies
    /// after the next rebuild.
    /// </summary>
    private float jumpToScrollOnLoaded = -1f;

    /// <summary>
    /// Row objects are reused between refreshes; extra rows are hidden, not destroyed.
    /// </summary>
    List<ScoreObject> scores = new List<ScoreObject>();
    List<ScoreObject> cureScores = new List<ScoreObject>();
    ERank rankType = ERank.Friends;
    IGame.GameType modeType = IGame.GameType.Classic;
    Disease.EDiseaseType plagueType;
    string scenarioType = "black_death";
    int difficulty = 1;  //For Coop
    /// <summary>
    /// Scratch lists shared by every dropdown fill in Initialise, so they are cleared after each
    /// one.
    /// </summary>
    List<string> names = new List<string>();
    List<string> vals = new List<string>();
    /// <summary>
    /// Set when the screen opens in a multiplayer mode; SelectMode checks it, jumps to the player's
    /// rank instead of doing a plain refresh, and clears it.
    /// </summary>
    bool isFromStartup = false;
    public UIScrollBar scrollBar;
    public UIScrollBar cureScrollBar;

    List<IScores.Score> highScores = new List<IScores.Score>();

    /// <summary>
    /// GetRankList offers only Friends and User; Global, with a null label, serves only as the
    /// fallback when SetScores gets no rows.
    /// </summary>
    public static Dictionary<ERank, string> RankNames = new Dictionary<ERank, string>()
    {
        { ERank.Global, null },
        { ERank.Friends, "FE_Ranking_Friends" },
        { ERank.User, "FE_Ranking_Global" },
    };
    
    /// <summary>
    /// With a controller, Back first closes an open dropdown and leaves the screen only when none
    /// is open.
    /// </summary>
    protected override void Back()
    {
        if (CSteamControllerManager.instance.controllerActive)
        {
            if (UIDropdownPopupList.activeList != null)
            {
                UIDropdownPopupList.activeList.SetActive(false);
                return;
            }
        }

        base.Back();
    }

    /// <summary>
    /// Fills each dropdown and selects the entry that matches the current field value, wires the
    /// selection handlers, builds the co-op page table and registers the gamepad shortcuts.
    /// </summary>
    public override void Initialise()
    {
        base.Initialise();

        instance = this;

        GetModeList(names, vals);
        modeList.AddListElements(null, names, vals);
        modeList.SetByValue(modeType.ToString());
        names.Clear();
        vals.Clear();

        GetDiseaseList(names, vals, false);
        plagueList.AddListElements(null, names, vals);
        plagueList.SetByValue(plagueType.ToString());
        names.Clear();
        vals.Clear();

        GetDiseaseList(names, vals, true);
        curePlagueList.AddListElements(null, names, vals);
        curePlagueList.SetByValue(plagueType.ToString());
        names.Clear();
        vals.Clear(); ;

        GetRankList(names, vals);
        rankList.AddListElements(null, names, vals);
        rankList.SetByValue(rankType.ToString());
        names.Clear();
        vals.Clear();

        GetScenarioList(names, vals);
        scenarioList.AddListElements(null, names, vals);
        scenarioList.SetByValue(scenarioType);
        names.Clear();
        vals.Clear();

        GetDifficultyList(names, vals);
        difficultyList.AddListElements(null, names, vals);
        difficultyList.SetByValue(difficulty.ToString());

        EventDelegate.Set(modeList.onSelect, SelectMode);
        EventDelegate.Set(plagueList.onSelect, SelectDisease);
        EventDelegate.Set(curePlagueList.onSelect, SelectDisease);
        EventDelegate.Set(scenarioList.onSelect, SelectScenario);
        EventDelegate.Set(rankList.onSelect, SelectRank);
        EventDelegate.Set(difficultyList.onSelect, SelectDifficulty);
        EventDelegate.Set(mpRefreshButton.onClick, RefreshMultiplayer);
        EventDelegate.Set(mpPrevPageButton.onClick, DoPreviousPage);
        EventDelegate.Set(mpNextPageButton.onClick, DoNextPage);
        EventDelegate.Set(mpGoToRankButton.onClick, () => { GoToMyRank(); });

        mpCoopCurrentPageIndex = new Dictionary<int, int>();
        // Every co-op difficulty starts on page 0.
        for (int i = 0; i < CGameManager.GetCoopDifficulties().Count; i++)
        {
            mpCoopCurrentPageIndex.Add(CGameManager.GetCoopDifficulties()[i], 0);
        }

        // All the filter dropdowns form one horizontal row inside a vertical controller for
        // gamepad navigation.
        FocusGroup leaderboardFilterGroup = new FocusGroup(EFocusGroupAxis.Horizontal, modeList, plagueList, curePlagueList, scenarioList, rankList, difficultyList);
        this.FocusGroupController = new FocusGroupController(EFocusGroupAxis.Vertical, leaderboardFilterGroup);

        CActionManager.instance.AddListener("INPUT_WORLD", GamepadRefresh, gameObject, (int)CActionManager.ActionType.BUTTON_DOWN);
        // The tab listeners take all input types, so their handlers respond only to BUTTON_DOWN.
        CActionManager.instance.AddListener("SC_INPUT_TAB_LEFT", GamepadPrevPage, gameObject, (int)CActionManager.ActionType.ALL_INPUT);
        CActionManager.instance.AddListener("SC_INPUT_TAB_RIGHT", GamepadNextPage, gameObject, (int)CActionManager.ActionType.ALL_INPUT);
    }

    /// <summary>
    /// Sending "OnClick" runs the button's normal click handlers; nothing happens while
    /// RefreshPageButtons has the button hidden.
    /// </summary>
    private void GamepadPrevPage(CActionManager.ActionType actionType)
    {
        if (actionType == CActionManager.ActionType.BUTTON_DOWN)
        {
            if (mpPrevPageButton.isActiveAndEnabled)
            {
                mpPrevPageButton.SendMessage("OnClick");
            }
        }
    }

    private void GamepadNextPage(CActionManager.ActionType actionType)
    {
        if (actionType == CActionManager.ActionType.BUTTON_DOWN)
        {
            if (mpNextPageButton.isActiveAndEnabled)
            {
                mpNextPageButton.SendMessage("OnClick");
            }
        }
    }

    private void GamepadRefresh(CActionManager.ActionType actionType)
    {
        if (actionType == CActionManager.ActionType.BUTTON_DOWN)
        {
            if (mpRefreshButton.isActiveAndEnabled)
            {
                mpRefreshButton.SendMessage("OnClick");
            }
        }
    }

    /// <summary>
    /// Multiplayer modes re-select the current mode and set isFromStartup so SelectMode can jump to
    /// the player's rank; other modes load scores directly.
    /// </summary>
    public override void SetActive(bool b)
    {
        AccessibilityMgr.OnScreenSetActive(this, b);
        base.SetActive(b);

        if (b)
        {
            MultiplayerRankings.instance.Init();
            if (IsMultiplayer())
            {
                isFromStartup = true;
                modeList.SetByValue(modeType.ToString());
            }
            else
            {
                RefreshScores();
            }

            SetDropdownsAndUI();
        }
    }

    /// <summary>
    /// Values are difficulty numbers as strings, which SelectDifficulty parses back; labels come
    /// from CGameManager.Difficulties indexed by that number.
    /// </summary>
    private void GetDifficultyList(List<string> names, IList<string> vals)
    {
        List<int> difficultyTypes = CGameManager.GetCoopDifficulties();
        for (int i = 0; i < difficultyTypes.Count; i++)
        {
            vals.Add(difficultyTypes[i].ToString());
            names.Add(CGameManager.Difficulties[difficultyTypes[i]]);
        }
    }

    /// <summary>
    /// Six modes in a fixed order; the values are enum names that SelectMode turns back into the
    /// enum.
    /// </summary>
    public void GetModeList(List<string> names, IList<string> vals)
    {
        vals.Add(IGame.GameType.Classic.ToString());
        vals.Add(IGame.GameType.SpeedRun.ToString());
        vals.Add(IGame.GameType.Official.ToString());
        vals.Add(IGame.GameType.Cure.ToString());
        vals.Add(IGame.GameType.VersusMP.ToString());
        vals.Add(IGame.GameType.CoopMP.ToString());

        names.Add(CGameManager.GameTypeNames[IGame.GameType.Classic]);
        names.Add(CGameManager.GameTypeNames[IGame.GameType.SpeedRun]);
        names.Add(CGameManager.GameTypeNames[IGame.GameType.Official]);
        names.Add(CGameManager.GameTypeNames[IGame.GameType.Cure]);
        names.Add(CGameManager.GameTypeNames[IGame.GameType.VersusMP]);
        names.Add(CGameManager.GameTypeNames[IGame.GameType.CoopMP]);
    }

    /// <summary>
    /// The cure flag selects ActiveDiseases_Cure in place of ActiveDiseases; values are enum names
    /// that SelectDisease parses.
    /// </summary>
    public void GetDiseaseList(IList<string> names, IList<string> vals, bool cure)
    {
        List<Disease.EDiseaseType> diseaseTypes = new List<Disease.EDiseaseType>(cure ? CGameManager.ActiveDiseases_Cure : CGameManager.ActiveDiseases);

        for (int i = 0; i < diseaseTypes.Count; i++)
        {
            names.Add(CGameManager.GetDiseaseName(diseaseTypes[i]));
            vals.Add(diseaseTypes[i].ToString());
        }
    }

    public void GetRankList(List<string> names, List<string> vals)
    {
        vals.Add(ERank.Friends.ToString());
        vals.Add(ERank.User.ToString());

        names.Add(RankNames[ERank.Friends]);
        names.Add(RankNames[ERank.User]);
    }

    /// <summary>
    /// Skips ids equal to "cure" or starting with "cure_", ignoring case: "Cure_Extra" is skipped,
    /// "curely" is kept. A null id is still listed.
    /// </summary>
    public void GetScenarioList(List<string> names, List<string> vals)
    {
        foreach (ScenarioInformation si in CGameManager.OfficialScenarios)
        {
            if (si.id != null && (si.id.ToLowerInvariant() == "cure" || si.id.ToLowerInvariant().StartsWith("cure_")))
            {
                continue;
            }

            vals.Add(si.id);
            names.Add(si.scenTitle);
        }
    }

    private bool IsMultiplayer()
    {
        return modeType == IGame.GameType.VersusMP || modeType == IGame.GameType.CoopMP;
    }

    /// <summary>
    /// The page controls stay hidden until the multiplayer load callback shows them. Multiplayer
    /// hides the single-player filters and shows difficulty for co-op only; otherwise the disease
    /// list appears unless the mode is Official or Cure, Cure gets its own disease list, and
    /// Official gets the scenario list.
    /// </summary>
    public void SetDropdownsAndUI()
    {
        mpRefreshButton.gameObject.SetActive(IsMultiplayer());

        mpPagesObject.gameObject.SetActive(false);
        mpViewerRankObject.gameObject.SetActive(IsMultiplayer());

        if (IsMultiplayer())
        {
            rankingParent.SetActive(false);
            plagueParent.SetActive(false);
            scenarioParent.SetActive(false);
            curePlagueParent.SetActive(false);
            difficultyParent.SetActive(modeType == IGame.GameType.CoopMP);

            mpAvatarTexture.mainTexture = CNetworkManager.network.LocalPlayerInfo.largeAvatar;

            RefreshMyRank();

            mpBadgeSprite.spriteName = CNetworkManager.network.LocalPlayerInfo.GetHighestMultiplayerBadge(modeType, difficulty);
        }
        else
        {
            rankingParent.gameObject.SetActive(true);
            bool isOfficial = modeType == IGame.GameType.Official;
            bool isCure = modeType == IGame.GameType.Cure;
            plagueParent.SetActive(!isOfficial && !isCure);
            curePlagueParent.SetActive(isCure);
            scenarioParent.SetActive(isOfficial);
            difficultyParent.SetActive(false);
        }
    }

    /// <summary>
    /// Lowercase mode name, an underscore, then the uppercase scenario for Official or the
    /// uppercase disease for every other mode. With the default scenario, Official gives
    /// "official_BLACK_DEATH".
    /// </summary>
    public string GetLeaderboardName()
    {
        string leaderboardName = null;

        if (modeType == IGame.GameType.Official)
        {
            leaderboardName = modeType.ToString().ToLower() + "_" + scenarioType.ToUpper();
        }
        else
        {
            leaderboardName = modeType.ToString().ToLower() + "_" + plagueType.ToString().ToUpper();
        }

        return leaderboardName;
    }

    /// <summary>
    /// Returns 0 outside the multiplayer modes; co-op reads the entry for the current difficulty.
    /// </summary>
    int GetCurrentPageIndex()
    {
        int ci = 0;
        if (modeType == IGame.GameType.VersusMP)
        {
            ci = mpVersusCurrentPageIndex;
        }
        else if (modeType == IGame.GameType.CoopMP)
        {
            ci = mpCoopCurrentPageIndex[difficulty];
        }
        return ci;
    }

    /// <summary>
    /// Does nothing outside the multiplayer modes.
    /// </summary>
    void SetCurrentPageIndex(int val)
    {
        if (modeType == IGame.GameType.VersusMP)
        {
            mpVersusCurrentPageIndex = val;
        }
        else if (modeType == IGame.GameType.CoopMP)
        {
            mpCoopCurrentPageIndex[difficulty] = val;
        }
    }

    /// <summary>
    /// Parses the chosen mode and switches between the cure and normal backgrounds. Multiplayer
    /// raises an unset (-1) page to 0 before the page buttons are drawn.
    /// </summary>
    private void SelectMode()
    {
        IGame.GameType newModeType = (IGame.GameType)Enum.Parse(typeof(IGame.GameType), UIDropdownPopupList.current.value);
        modeType = newModeType;
        background.SetActive(modeType != IGame.GameType.Cure);
        backgroundCure.SetActive(modeType == IGame.GameType.Cure);

        if (IsMultiplayer())
        {
            if (GetCurrentPageIndex() < 0)
            {
                SetCurrentPageIndex(0);
            }

            RefreshPageButtons();
        }
        else
        {
            SetCurrentPageIndex(-1);
        }

        SetDropdownsAndUI();

        if (isFromStartup && IsMultiplayer())
        {
            GoToMyRank(true);
            isFromStartup = false;
        }
        else
        {
            RefreshScores();
        }
    }

    /// <summary>
    /// Shows the loading state, then loads either the current multiplayer page or the single-player
    /// leaderboard; both paths end in SetScores.
    /// </summary>
    void RefreshScores()
    {
        RefreshPageButtons();
        SetRefreshing();

        if (IsMultiplayer())
        {
            // Co-op passes its difficulty and page; versus passes difficulty 0 and its own page
            // index.
            int ci = (modeType == IGame.GameType.CoopMP) ? mpCoopCurrentPageIndex[difficulty] : mpVersusCurrentPageIndex;
            MultiplayerRankings.instance.LoadMultiplayerRankings(modeType,
                (modeType == IGame.GameType.CoopMP) ? difficulty : 0,
                CNetworkManager.network.LocalPlayerInfo.PlayerID,
                ci,
                (MultiplayerRankingsPage page, MultiplayerRankingsEntry entry) =>
                {
                    RefreshMyRank();
                    List<IScores.Score> scores = new List<IScores.Score>();
                    for (int i = 0; i < page.entries.Count; i++)
                    {
                        MultiplayerRankingsEntry mrEntry = page.entries[i];
                        // Each entry becomes a score with game set to VersusMP in both modes and
                        // the rating as the score. A row is marked as the user when its rank
                        // equals the player's own ranking entry.
                        scores.Add(new IScores.Score { game = IGame.GameType.VersusMP, rank = mrEntry.rank, name = mrEntry.name, score = mrEntry.rating, isUser = mrEntry.rank == MultiplayerRankings.instance.GetMyRankingEntry(modeType, difficulty).rank });
                    }
                    SetScores(scores);
                    mpPagesObject.gameObject.SetActive(true);
                });
        }
        else
        {
            CGameManager.scores.LoadLeaderboardData(GetLeaderboardName(), rankType, SetScores);
        }
    }

    /// <summary>
    /// Only stores the mode; nothing refreshes until the screen is next activated.
    /// </summary>
    public void PreselectMode(IGame.GameType gameMode)
    {
        modeType = gameMode;
    }

    /// <summary>
    /// Hides only the non-cure rows and shows both loading indicators until SetScores or
    /// SetGlobalScores hides them.
    /// </summary>
    private void SetRefreshing()
    {
        for (int i = 0; i < scores.Count; i++)
        {
            scores[i].gameObject.SetActive(false);
        }

        refreshing.SetActive(true);
        refreshingCure.SetActive(true);
    }

    /// <summary>
    /// The disease, scenario and rank handlers store the new filter and reload the single-player
    /// leaderboard with the current rankType.
    /// </summary>
    private void SelectDisease()
    {
        plagueType = (Disease.EDiseaseType)Enum.Parse(typeof(Disease.EDiseaseType), UIDropdownPopupList.current.value);
        CGameManager.scores.LoadLeaderboardData(GetLeaderboardName(), rankType, SetScores);
        SetRefreshing();
    }

    private void SelectScenario()
    {
        scenarioType = UIDropdownPopupList.current.value;
        CGameManager.scores.LoadLeaderboardData(GetLeaderboardName(), rankType, SetScores);
        SetRefreshing();
    }

    private void SelectRank()
    {
        rankType = (ERank)Enum.Parse(typeof(ERank), UIDropdownPopupList.current.value);
        CGameManager.scores.LoadLeaderboardData(GetLeaderboardName(), rankType, SetScores);
        SetRefreshing();
    }

    /// <summary>
    /// The dropdown value is the difficulty number from GetDifficultyList; the change goes through
    /// RefreshMultiplayer so cached pages are dropped.
    /// </summary>
    private void SelectDifficulty()
    {
        difficulty = int.Parse(UIDropdownPopupList.current.value);
        RefreshMultiplayer();
    }

    /// <summary>
    /// Clears every cached ranking page before reloading the current one.
    /// </summary>
    private void RefreshMultiplayer()
    {
        MultiplayerRankings.instance.ClearAllPages();
        RefreshPageButtons();
        RefreshScores();
    }

    /// <summary>
    /// Co-op shows the stored best score for difficulty 0, 1 or 2, and any other difficulty shows
    /// 0; versus shows the highest rating. The go-to-rank button appears only when the player has a
    /// rank above -1.
    /// </summary>
    private void RefreshMyRank()
    {
        MultiplayerRankingsEntry mrEntry = MultiplayerRankings.instance.GetMyRankingEntry(modeType, difficulty);
        IPlayerInfo me = CNetworkManager.network.LocalPlayerInfo;
        int score = 0;
        if (modeType == IGame.GameType.CoopMP)
        {
            switch (difficulty)
            {
                case 0:
                    score = me.playerStats.MP_Coop_BestScore_v4_0;
                    break;
                case 1:
                    score = me.playerStats.MP_Coop_BestScore_v4_1;
                    break;
                case 2:
                    score = me.playerStats.MP_Coop_BestScore_v4_2;
                    break;
            }
        }
        else
        {
            score = me.playerStats.MP_HighestRating;
        }
        mpRankLabel.text = CLocalisationManager.GetText("FE_Top_Score") + ": " + score;
        mpGoToRankButton.gameObject.SetActive(mrEntry.rank > -1);
    }

    private void DoPreviousPage()
    {
        ChangePageIndex(-1);
    }

    private void DoNextPage()
    {
        ChangePageIndex(+1);
    }

    /// <summary>
    /// Sets the index, then runs a change of 0 so the same clamping and reload apply.
    /// </summary>
    private void SetPageIndex(int pageIndex)
    {
        SetCurrentPageIndex(pageIndex);
        ChangePageIndex(0);
    }

    /// <summary>
    /// Clamps the new index to 0..total-1, then reloads. With 5 pages, index 4 plus 1 gives 5,
    /// clamped to 4. With 0 pages the second clamp leaves -1.
    /// </summary>
    private void ChangePageIndex(int change)
    {
        SetCurrentPageIndex(GetCurrentPageIndex() + change);

        if (GetCurrentPageIndex() < 0)
        {
            SetCurrentPageIndex(0);
        }
        if (GetCurrentPageIndex() >= MultiplayerRankings.instance.GetTotalPages(modeType, difficulty))
        {
            SetCurrentPageIndex(MultiplayerRankings.instance.GetTotalPages(modeType, difficulty) - 1);
        }

        RefreshPageButtons();
        RefreshScores();
    }

    /// <summary>
    /// Prev shows only after the first page and Next only before the last; the label is one-based,
    /// so index 0 shows "1".
    /// </summary>
    private void RefreshPageButtons()
    {
        mpPrevPageButton.gameObject.SetActive(GetCurrentPageIndex() > 0);
        mpNextPageButton.gameObject.SetActive(GetCurrentPageIndex() < MultiplayerRankings.instance.GetTotalPages(modeType, difficulty) - 1);
        if (mpCurrentPageLabel != null)
        {
            mpCurrentPageLabel.text = (GetCurrentPageIndex() + 1).ToString();
        }
        if (mpTotalPagesLabel != null)
        {
            mpTotalPagesLabel.text = MultiplayerRankings.instance.GetTotalPages(modeType, difficulty).ToString();
        }
    }

    /// <summary>
    /// Rank divided by page size gives the page and the position within it. Rank 250 with 100 per
    /// page gives 2.5: page 2 and scroll 0.49. On the same page without isForce the scrollbar moves
    /// now; otherwise the page loads and the scroll waits for RelistScores. IS_TEST_DATA swaps in a
    /// fixed rank of 240.
    /// </summary>
    private void GoToMyRank(bool isForce = false)
    {
        if (MultiplayerRankings.instance.GetMyRankingEntry(modeType, difficulty).rank > -1)
        {
            float pageIndexFloat = (float)MultiplayerRankings.instance.GetMyRankingEntry(modeType, difficulty).rank / (float)MultiplayerRankings.instance.entriesPerPage;
            if (MultiplayerRankings.IS_TEST_DATA)
            {
                pageIndexFloat = 240f / MultiplayerRankings.instance.entriesPerPage;
            }
            int pageIndex = Mathf.FloorToInt(pageIndexFloat);
            float scroll = (pageIndexFloat % 1) - 0.01f;
            if (pageIndex != GetCurrentPageIndex() || isForce)
            {
                SetPageIndex(pageIndex);
                jumpToScrollOnLoaded = scroll;
            }
            else
            {
                scrollBar.value = scroll;
            }
        }
        else if (isForce)
        {
            SetPageIndex(0);
        }
    }

    /// <summary>
    /// An empty or null result starts a Global reload into SetGlobalScores, and the loading
    /// indicators stay up until it answers.
    /// </summary>
    public void SetScores(List<IScores.Score> scores)
    {
        highScores.Clear();
        if (scores == null || scores.Count < 1)
        {
            Debug.Log("Zero scores found, defaulting to global");
            CGameManager.scores.LoadLeaderboardData(GetLeaderboardName(), ERank.Global, SetGlobalScores);
            return;
        }

        refreshing.SetActive(false);
        refreshingCure.SetActive(false);

        highScores = scores;

        RelistScores();
    }

    public void SetGlobalScores(List<IScores.Score> scores)
    {
        highScores.Clear();

        refreshing.SetActive(false);
        refreshingCure.SetActive(false);

        // A null result becomes an empty list, so RelistScores hides every row.
        if (scores == null || scores.Count < 1)
        {
            Debug.Log("Zero scores found");

            highScores = scores ?? new List<IScores.Score>();
            RelistScores();

            return;
        }

        Debug.Log("FOUND: " + scores.Count + " scores");

        highScores = scores;

        RelistScores();
    }

    /// <summary>
    /// Cure mode fills the cure table and the other modes fill the normal table. Each fill reuses
    /// pooled rows, creates missing ones from the template, repositions, resets the scroll to 0 and
    /// hides leftover rows.
    /// </summary>
    private void RelistScores()
    {
        if (modeType == IGame.GameType.Cure)
        {
            ScoreObject so = null;

            int i = 0;
            for (; i < highScores.Count; i++)
            {
                if (i < cureScores.Count)
                {
                    so = cureScores[i];
                    so.gameObject.SetActive(true);
                }
                else
                {
                    so = NGUITools.AddChild(cureScoreParent.gameObject, cureScoreTemplate.gameObject).GetComponent<ScoreObject>();
                    cureScores.Add(so);
                }

                IScores.Score s = highScores[i];
                so.SetData(s);
            }

            cureScoreParent.Reposition();
            cureScrollBar.value = 0f;

            for (; i < cureScores.Count; i++)
            {
                cureScores[i].gameObject.SetActive(false);
            }

            // A pending jump is used only above 0.15: 0.49 scrolls after a frame, while 0.09
            // leaves the list at the top. Either way the pending value is cleared.
            if (jumpToScrollOnLoaded > -1f)
            {
                if (jumpToScrollOnLoaded > 0.15f)
                {
                    StartCoroutine(DoDelayedScrollbar(jumpToScrollOnLoaded, cure: true));
                }
                jumpToScrollOnLoaded = -1f;
            }
        }
        else
        {
            ScoreObject so = null;

            int i = 0;
            for (; i < highScores.Count; i++)
            {
                if (i < scores.Count)
                {
                    so = scores[i];
                    so.gameObject.SetActive(true);
                }
                else
                {
                    so = NGUITools.AddChild(scoreParent.gameObject, scoreTemplate.gameObject).GetComponent<ScoreObject>();
                    scores.Add(so);
                }

                IScores.Score s = highScores[i];
                so.SetData(s);
            }

            scoreParent.Reposition();
            scrollBar.value = 0f;

            for (; i < scores.Count; i++)
            {
                scores[i].gameObject.SetActive(false);
            }

            if (jumpToScrollOnLoaded > -1f)
            {
                if (jumpToScrollOnLoaded > 0.15f)
                {
                    StartCoroutine(DoDelayedScrollbar(jumpToScrollOnLoaded, cure: false));
                }
                jumpToScrollOnLoaded = -1f;
            }
        }
    }

    /// <summary>
    /// Waits one frame, so the value is set in the frame after the rows were repositioned and the
    /// scroll reset to 0.
    /// </summary>
    private IEnumerator DoDelayedScrollbar(float amount, bool cure)
    {
        yield return null;
        if (cure)
        {
            cureScrollBar.value = amount;
        }
        else
        {
            scrollBar.value = amount;
        }
    }
}
