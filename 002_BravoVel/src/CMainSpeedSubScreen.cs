/*
 * Drives the speed-run selection screen. It builds one select button per active disease from a
 * template, tracks which disease is chosen, and shows that disease's personal best and lock state.
 * It also loads a leaderboard for the chosen disease, filtered by the current rank category.
 * Focus, click and activation all route through SetCurrentDisease, which updates the labels and
 * the Continue state and requests leaderboard data that arrives in SetTopScores. Initialise must
 * run before SetActive, because SetActive walks the button list that Initialise fills.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Accessibility;

public class CMainSpeedSubScreen : CMainSubScreen
{
    public UIPanel listPanel;
    public UILabel diseaseTypeText;
    public UISprite diseaseTypeSprite;
    public UITable diseaseParent;

    /// <summary>
    /// Filled once in Initialise in the order of allDiseases, so index 0 is the disease selected
    /// whenever the screen is activated.
    /// </summary>
    private List<CMainDiseaseSelectButton> buttons = new List<CMainDiseaseSelectButton>();
    public CMainDiseaseSelectButton diseaseTemplate;
    public UIScrollBar diseaseScroll;

    public UITable scoreParent;
    public UIDraggablePanel dragPanel;
    public UIButton rankPrev;
    public UIButton rankNext;
    public UIButton continueButton;
    public OptionsSelector rankSelector;


    public Disease.EDiseaseType[] allDiseases
    {
        get
        {
            return CGameManager.ActiveDiseases;
        }
    }
    /// <summary>
    /// The selected disease; Continue, the leaderboard key and SetButtonScores all read it.
    /// </summary>
    Disease.EDiseaseType diseaseType;

    /// <summary>
    /// Starts at Friends and is not reset in SetActive, so the chosen category carries over between
    /// visits.
    /// </summary>
    private ERank rankType = ERank.Friends;

    /// <summary>
    /// Fixed leaderboard rows; SetTopScores fills as many as it has scores for and blanks the rest.
    /// </summary>
    public SpeedRankObject[] ranks;

    public UILabel bestScoreText;
    public GameObject bestScoreInfo;
    public GameObject bestScoreLocked;

    public GameObject continueLockedIcon;
    public GameObject continueReadyIcon;
    public GameObject continueGamepadGlyph;

    public CControllerCursorAnchor backButtonCursorAnchor;

    public override void Initialise()
    {
        base.Initialise();

        EventDelegate.Set(continueButton.onClick, Continue);
        rankSelector.AddCallbackDelegate(ChangeRank);

        bestScoreText.text = string.Empty;

        FocusGroup diseases = new FocusGroup(EFocusGroupAxis.Vertical);
        // The zero-padded counter prefix (for example "000002" for the third button) makes the
        // object names sort in creation order.
        int i = 0;
        for (int j = 0; j < allDiseases.Length; j++)
        {
            Disease.EDiseaseType itemToAdd = allDiseases[j];

            CMainDiseaseSelectButton child = diseaseTemplate;
            GameObject go = NGUITools.AddChild(diseaseParent.gameObject, child.gameObject);
            go.name = i++.ToString("D6") + ".Disease Select button - " + allDiseases[j];
            CMainDiseaseSelectButton button = go.GetComponent<CMainDiseaseSelectButton>();
            button.SetDisease(allDiseases[j]);
            // Ties each button's controller cursor to the list panel and makes the back button its
            // left neighbour.
            button.cursorAnchor.panel = listPanel;
            button.cursorAnchor.left = backButtonCursorAnchor;
            buttons.Add(button);

            // Every button shares one handler, which finds the pressed button through
            // UIButton.current.
            EventDelegate.Add(button.uiButton.onClick, new EventDelegate.Callback(OnDiseaseClick));
            diseases.AddWidget(button.uiButton);
        }
        CActionManager.instance.AddListener("SC_INPUT_TAB_LEFT", TabLeft, gameObject);
        CActionManager.instance.AddListener("SC_INPUT_TAB_RIGHT", TabRight, gameObject);

        FocusGroupController = new FocusGroupController(EFocusGroupAxis.Horizontal, new FocusGroup[] { diseases });

        // Focusing a button selects its disease, so stepping through the list with a gamepad
        // updates the details without a click.
        diseases.OnFocus += OnFocusLeftMenu;
    }

    private void TabRight(CActionManager.ActionType actionType)
    {
        // Only BUTTON_DOWN acts, so one press steps once. Sending OnClick to the selector's arrow
        // reuses the mouse path, which ends in ChangeRank.
        if (actionType == CActionManager.ActionType.BUTTON_DOWN)
            rankSelector.optionNext.SendMessage("OnClick", SendMessageOptions.RequireReceiver);
    }

    private void TabLeft(CActionManager.ActionType actionType)
    {
        if (actionType == CActionManager.ActionType.BUTTON_DOWN){
            rankSelector.optionPrev.SendMessage("OnClick", SendMessageOptions.RequireReceiver);
        }
    }

    private void OnFocusLeftMenu(UIWidgetContainer btn)
    {
        CMainDiseaseSelectButton button = btn.GetComponent<CMainDiseaseSelectButton>();
        SetCurrentDisease(button);
        dragPanel.ScrollToShowElement(btn.transform);
    }

    // Overrides
    public override void SetActive(bool b)
    {
        AccessibilityMgr.OnScreenSetActive(this, b);

        base.SetActive(b);

        if (b)
        {
            // Rows are cleared before new data is requested, so stale names don't linger while
            // loading.
            for (int i = 0; i < ranks.Length; i++)
                ranks[i].SetText("", "", "");

            for (int i = 0; i < buttons.Count; i++)
            {
                // Lock state is recomputed on each activation from the player's unlocked diseases.
                bool isLocked = !CNetworkManager.network.LocalPlayerInfo.GetUnlockedDiseases().Contains(buttons[i].diseaseType);
                buttons[i].SetLocked(isLocked);
            }

            // With no buttons nothing is selected, and diseaseType keeps its previous value.
            CMainDiseaseSelectButton firstButton = buttons.Count > 0 ? buttons[0] : null;
            if (firstButton != null)
            {
                SetCurrentDisease(firstButton);
            }

            diseaseParent.Reposition();

            scoreParent.Reposition();

            // Loads personal bests for all active diseases in one request; SetButtonScores
            // receives them.
            CGameManager.scores.LoadPersonalData(IGame.GameType.SpeedRun, allDiseases, SetButtonScores);
        }
    }

    void OnDiseaseClick()
    {
        CMainDiseaseSelectButton curButton = UIButton.current.GetComponent<CMainDiseaseSelectButton>();
        if (curButton != null)
        {
            SetCurrentDisease(curButton);
            // With a controller active, clicking an unlocked disease starts the game at once;
            // otherwise a click only selects it.
            if (CSteamControllerManager.instance.controllerActive && !curButton.locked)
            {
                Continue();
            }
        }
    }

    void SetCurrentDisease(CMainDiseaseSelectButton button)
    {
        diseaseType = button.diseaseType;

        diseaseTypeText.text = CGameManager.GetDiseaseNameLoc(diseaseType);

        string diseaseNameForSprite = diseaseType.ToString();
        // Makes the sprite name from the enum name with the first letter upper-case and the rest
        // lower-case, e.g. ABC becomes Abc.
        diseaseNameForSprite = diseaseNameForSprite.Substring(0, 1).ToUpper() + diseaseNameForSprite.Substring(1).ToLower();

        diseaseTypeSprite.spriteName = diseaseNameForSprite;

        // Setting the toggle marks this button as the chosen one.
        button.GetComponent<UIToggle>().value = true;

        continueButton.isEnabled = !button.locked;
        continueGamepadGlyph.gameObject.SetActive(!button.locked);

        SetPersonalScore(button.score, button.locked);

        // The board key is the lower-case game type, an underscore and the upper-case disease,
        // e.g. "speedrun_ABC".
        CGameManager.scores.LoadLeaderboardData(IGame.GameType.SpeedRun.ToString().ToLower() + "_" + diseaseType.ToString().ToUpper(), rankType, SetTopScores);
    }

    void Continue()
    {
        CUIManager.instance.SaveBreadcrumbCurrent();
        CGameManager.gameType = IGame.GameType.SpeedRun;
        CGameManager.CreateGame(null, diseaseType);
    }

    protected void ChangeRank(bool isNext)
    {
        // Move returns the new option's text, which must be an ERank name or Enum.Parse throws.
        rankType = (ERank)Enum.Parse(typeof(ERank), rankSelector.Move(isNext));
        CGameManager.scores.LoadLeaderboardData(IGame.GameType.SpeedRun.ToString().ToLower() + "_" + diseaseType.ToString().ToUpper(), rankType, SetTopScores);
    }

    private void SetTopScores(List<IScores.Score> scores)
    {
        for (int i = 0; i < ranks.Length; i++)
        {
            // Ranks are 1-based. With 3 scores and 5 rows, rows 0–2 show "1" to "3" and rows 3–4
            // are blank.
            if (i >= scores.Count)
            {
                ranks[i].SetText("", "", "");
            }
            else
            {
                ranks[i].SetScore(scores[i], (i + 1).ToString());
            }
        }
    }

    private void SetPersonalScore(long score, bool locked)
    {
        // When locked the text is left as is; it is hidden anyway because bestScoreInfo is
        // deactivated below.
        if (!locked)
        {
            if (score > 0)
            {
                bestScoreText.text = score.ToString();
            }
            else
            {
                // A score of zero or less means no run is recorded.
                bestScoreText.text = "---";
            }
        }

        bestScoreLocked.gameObject.SetActive(locked);
        bestScoreInfo.gameObject.SetActive(!locked);

        continueLockedIcon.gameObject.SetActive(locked);
        continueReadyIcon.gameObject.SetActive(!locked);
    }

    protected void SetButtonScores(List<IScores.Score> scores)
    {
        foreach (IScores.Score score in scores)
        {
            // Skips empty scores and other game types; scores for diseases without a button are
            // dropped by the null check.
            if (score.score > 0 && score.game == IGame.GameType.SpeedRun)
            {
                CMainDiseaseSelectButton button = buttons.Find(
                    delegate(CMainDiseaseSelectButton b) { return b.diseaseType == score.disease; }
                );

                if (button != null)
                {
                    // Passes both the raw score and the value CGameManager.GetSpeedrunScore
                    // derives from it.
                    button.SetScore(score.score, CGameManager.GetSpeedrunScore(score.disease, score.score));

                    // The data can arrive after SetCurrentDisease showed an older button score, so
                    // the selected disease's panel is refreshed here.
                    if (button.diseaseType == diseaseType)
                    {
                        SetPersonalScore(score.score, button.locked);
                    }
                }
            }
        }
    }
}
