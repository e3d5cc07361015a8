/*
 * Drives the outbreak map. On activation it places a button for each daily mission that should
 * show and a marker for each completed mission position, and it sets up the three reward bars with
 * levels and notices. Clicking a playable mission stores its seed, fills the overview panel,
 * previews reward gains on the sliders and allows continue. Clicking an unplayable one shows its
 * details but keeps continue off. ChooseOption writes the seed and disease type to the setup
 * screen. The bar buttons open the rewards sub-screen for bars 0, 1 and 2, and CheckClickPrevious
 * steps back from those sub-screens to this one. Mission buttons and completed markers are pooled
 * across activations.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CGSOutbreakSubScreen : IGameSetupSubScreen
{
    public CConfirmOverlay popupConfirmOverlay;
    public CConfirmOverlay popupRewardOverlay;
    public UISprite popupRewardSprite;
    public CompletedMissionWidget completedMissionWidgetPrefab;
    public MissionButton missionButtonPrefab;
    public UILabel generalDescription;
    public UILabel outbreakOverviewTitle;
    public UILabel outbreakOverviewHeader;
    public UILabel outbreakOverviewText;
    public UILabel outbreakOverviewTime;
    public UISprite outbreakOverviewTimeSprite;
    public UILabel outbreakScoreText1;
    public UILabel outbreakScoreText2;
    public UISprite outbreakScoreIcon1;
    public UISprite outbreakScoreIcon2;
    public GameObject outbreakSelectedContainer;
    public UIButton emergenceRewardsButton;
    public UIButton genotypeRewardsButton;
    public UIButton pathogenesisRewardsButton;
    public UIButton backgroundClickButton;
    public UISlider emergenceSlider;
    public UISlider genotypeSlider;
    public UISlider pathogenesisSlider;
    public UISlider emergencePreviewSlider;
    public UISlider genotypePreviewSlider;
    public UISlider pathogenesisPreviewSlider;
    public UILabel emergenceLevel;
    public UILabel genotypeLevel;
    public UILabel pathogenesisLevel;
    public UIButton scoreButton;
    public GameObject emergenceRewardsNotice;
    public GameObject genotypeRewardsNotice;
    public GameObject pathogenesisRewardsNotice;
    public GameObject missionWidgetContainer;
    /// <summary>
    /// When true, activation shows a one-time popup for the bar index stored under
    /// KeyLastMissionXpBar.
    /// </summary>
    public bool DisplayRewardPopup { get; set; }
    public UISprite diseaseTypeIcon;
    public List<MissionModButton> modButtons;

    /// <summary>
    /// Indexed by reward bar 0 to 2, in the same order as the bar buttons wired in Setup.
    /// </summary>
    private string[] rewardBarIcons = new string[] { "Outbreak_RewardLevel_Emergence_Icon", "Outbreak_RewardLevel_Genotype_Icon", "Outbreak_RewardLevel_Pathogenesis_Icon" };

    /// <summary>
    /// -1 means no playable mission is selected; ChooseOption and the continue button depend on it.
    /// </summary>
    private int selectedSeed = -1;

    private List<MissionButton> missionButtons = new List<MissionButton>();
    private List<CompletedMissionWidget> completedMissions = new List<CompletedMissionWidget>();

    /// <summary>
    /// Map positions are fractions scaled by these sizes: (0.5, 0.25) lands at (600, -225).
    /// </summary>
    public float missionContainerWidth = 1200.0f;
    public float missionContainerHeight = 900.0f;

    private int selectedMod = -1;
    /// <summary>
    /// Holds the last clicked mission even when unplayable; the mod toggles read their mods from
    /// it.
    /// </summary>
    Mission displayMission;

    private CGSScreen gameSetupScreen;
    private CGSOutbreakRewardsSubScreen rewardsSubScreen;

    public override void Initialise()
	{
		base.Initialise();

        gameSetupScreen = gameScreen as CGSScreen;
        rewardsSubScreen = gameSetupScreen.GetComponentInChildren<CGSOutbreakRewardsSubScreen>(true);

        foreach (var modButton in modButtons)
        {
            // Handlers are subscribed once here, not on each activation.
            modButton.OnToggle += OnToggleModButton;
        }

        popupConfirmOverlay.Initialise();
        popupRewardOverlay.Initialise();
    }

    public override bool CheckScreenLocked()
    {
        return false;
    }

    private void OnClickDeselectMission()
    {
        // Deselecting only acts while the details panel is showing.
        if (outbreakSelectedContainer.activeSelf)
        {
            HideMissionDetails();

            for (int i = 0; i < missionButtons.Count; i++)
            {
                missionButtons[i].SetSelected(false);
            }
        }
    }

    private void HideMissionDetails()
    {
        // Clearing the seed and disabling continue puts the screen back to having no selection.
        selectedSeed = -1;
        gameSetupScreen.SetCanContinue(false);

        outbreakOverviewTitle.text = CLocalisationManager.GetText("Outbreak Overview");

        outbreakOverviewTime.text = "";
        outbreakOverviewTimeSprite.enabled = false;

        generalDescription.text = CLocalisationManager.GetText("Get ready - every 24 hours, a novel new disease emerges. Unlock permanent rewards, experience Mutators which radically change the game and see how your disease compares to other players worldwide.\n\nSelect an Outbreak to get started - good luck!");

        diseaseTypeIcon.spriteName = "Outbreak_GameIcon";

        generalDescription.gameObject.SetActive(true);

        outbreakSelectedContainer.SetActive(false);

        List<string> sList = MissionController.Instance.GetTable();

        // Entries 1 and 2, then 4 and 5, of the global table form the two score lines.
        outbreakScoreText1.text = sList[1] + " " + sList[2];
  
        outbreakScoreText2.text = sList[4] + " " + sList[5];
  
        // With seed -1 the preview sliders are zeroed.
        UpdateRewardSliders(selectedSeed);

        scoreButton.isEnabled = false;

        outbreakScoreIcon1.spriteName = "experiment_x_people_white";
        outbreakScoreIcon2.spriteName = "experiment_x_outbreak_icon_white@3x";

        darkOverlay.enabled = false;
    }

    private void OnClickMission(int seed)
    {
        // Only playable missions set selectedSeed and enable the score button; unplayable ones
        // reset it to -1 and hide the second icon.
        if (MissionController.Instance.GetMission(seed).IsPlayable())
        {
            selectedSeed = seed;
            scoreButton.isEnabled = true;
            outbreakScoreIcon1.spriteName = "experiment_x_infected";
            outbreakScoreIcon2.spriteName = "experiment_x_trophy_icon_white@3x";
        }
        else
        {
            selectedSeed = -1;
            outbreakScoreIcon1.spriteName = "shorten_incubation";
            outbreakScoreIcon2.enabled = false;
            scoreButton.isEnabled = false;
        }

        outbreakSelectedContainer.SetActive(true);

        displayMission = MissionController.Instance.GetMission(seed);

        List<string> sList = displayMission.GetTable();
        
        outbreakScoreText1.text = sList[1] + " " + sList[2];
        // A table longer than three entries fills the second score line and re-shows its icon;
        // otherwise the second line is blank.
        if (sList.Count > 3)
        {
            outbreakScoreIcon2.enabled = true;
            outbreakScoreText2.text = sList[4] + " " + sList[5];
        }
        else
            outbreakScoreText2.text = "";

        generalDescription.gameObject.SetActive(false);

        outbreakSelectedContainer.SetActive(true);

        outbreakOverviewText.text = displayMission.GenerateDescription();
        outbreakOverviewTime.text = MissionController.Instance.GetTimeRemainingForSeedAsText(seed, true);
        outbreakOverviewTimeSprite.enabled = true;
        outbreakOverviewTitle.text = displayMission.name;

        outbreakOverviewHeader.text = CLocalisationManager.GetText(CGameManager.GetDiseaseName(displayMission.GetDiseaseType()));
        diseaseTypeIcon.spriteName = CGameManager.GetDiseaseSprite(displayMission.GetDiseaseType());

        // selectedSeed is -1 for an unplayable mission, so its reward gain is not previewed.
        UpdateRewardSliders(selectedSeed);

        int i = 0;

        // i counts buttons in use, while modIt is the mod's real index. Mods [A hidden, B, C] give
        // button 0 mod B with index 1 and button 1 mod C with index 2, so toggles find the right
        // mod.
        for (int modIt = 0; modIt < displayMission.mapmods.Count; modIt++)
        {
            if (!displayMission.mapmods[modIt].display_hide)
            {
                modButtons[i].Setup(displayMission.mapmods[modIt], modIt);
                i++;
            }
        }

        // Mod buttons past the shown mods are hidden.
        for (; i < modButtons.Count; i++)
        {
            modButtons[i].Hide();
        }

        // Continue is only allowed when a playable mission was picked.
        gameSetupScreen.SetCanContinue(selectedSeed != -1);

        for (int i2 = 0; i2 < missionButtons.Count; i2++)
        {
            // Only the button whose seed matches is marked selected.
            missionButtons[i2].SetSelected(missionButtons[i2].seed == seed);
        }

        darkOverlay.enabled = true;
    }

    private void OnToggleModButton(int modIndex, bool isOn)
    {
        if (isOn)
        {
            // Toggling on shows the mod's title and text; toggling off restores the disease header
            // and mission description.
            outbreakOverviewHeader.text = displayMission.mapmods[modIndex].GetTitle();
            outbreakOverviewText.text = displayMission.mapmods[modIndex].GetDescription();
        }
        else
        {
            outbreakOverviewHeader.text = CLocalisationManager.GetText(CGameManager.GetDiseaseName(displayMission.GetDiseaseType()));
            outbreakOverviewText.text = displayMission.GenerateDescription();
        }
    }

    public override void Setup()
	{
		base.Setup();

        // EventDelegate.Set replaces existing handlers, so repeated Setup calls don't stack them;
        // each lambda fixes its bar index.
        EventDelegate.Set(emergenceRewardsButton.onClick, new EventDelegate.Callback(() => OnClickRewards(0)));
        EventDelegate.Set(genotypeRewardsButton.onClick, new EventDelegate.Callback(() => OnClickRewards(1)));
        EventDelegate.Set(pathogenesisRewardsButton.onClick, new EventDelegate.Callback(() => OnClickRewards(2)));
        EventDelegate.Set(backgroundClickButton.onClick, new EventDelegate.Callback(OnClickDeselectMission));
        EventDelegate.Set(scoreButton.onClick, new EventDelegate.Callback(OnClickScore));
	}

    public void OnClickScore()
    {
        // The popup describes the selected seed; the score button is only enabled when a playable
        // mission is selected.
        popupConfirmOverlay.SetupLocalised(
                MissionController.Instance.percentilePopupTitle,
                MissionController.Instance.GetPercentilePopupDescription(selectedSeed),
                null,
                "OK",
                null,
                delegate
                {
                    popupConfirmOverlay.SetActive(false);
                },
                null,
                null,
                true,
                false,
                false,
                true,
                true
            );

        popupConfirmOverlay.SetActive(true);
    }

    public void OnClickRewards(int rewardType)
    {
        // The bar is set before switching so the rewards screen configures for it on activation.
        rewardsSubScreen.rewardBar = rewardType;
        gameSetupScreen.SetActiveSubScreen(rewardsSubScreen);
    }

    public override void SetActive(bool b)
    {
        Accessibility.AccessibilityMgr.OnScreenSetActive(this, b);

        if (isActiveAndEnabled)
        {
            if (!b)
            {
                // When an active screen turns off, the vignette objects are switched on (!b is
                // true); on activation they are switched off.
                foreach (GameObject obj in outerVignetteDisable)
                {
                    obj.SetActive(!b);
                }

                CSteamControllerManager.instance.ClearControllerCursor();
            }
        }

        base.SetActive(b);

        if (b)
        {
            CSteamControllerManager.instance.EnableControllerCursor();

            popupConfirmOverlay.SetActive(false);
            popupRewardOverlay.SetActive(false);
            // Continue starts off until a playable mission is chosen.
            gameSetupScreen.SetCanContinue(false);

            foreach (GameObject obj in outerVignetteDisable)
            {
                obj.SetActive(!b);
            }

            // The panel is reset on each activation, so no mission stays selected.
            HideMissionDetails();

            LevelSelectColourSwapper.Instance.SetColour(0);

            // Mod buttons stay hidden until a mission is clicked.
            foreach (MissionModButton modButton in modButtons)
            {
                modButton.gameObject.SetActive(false);
            }
        
            List<int> dailyMissions = MissionController.Instance.GetDailySeeds();

            // The current daily seeds are passed to RemoveOldMissions before any mission is looked
            // up.
            MissionController.Instance.RemoveOldMissions(dailyMissions);

            int missionIt = 0;
            // Missions failing ShouldMissionShow take no button: seeds [a, b, c] with b not shown
            // use buttons 0 and 1.
            for (int i = 0; i < dailyMissions.Count; i++)
            {
                MissionButton mw = null;
                Mission m = MissionController.Instance.GetMission(dailyMissions[i]);
                if (m.ShouldMissionShow())
                {
                    // Pool lookup and hiding of leftover buttons both use missionIt, the count of
                    // shown missions.
                    if (missionButtons.Count > missionIt)
                    {
                        mw = missionButtons[missionIt];
                    }
                    else
                    {
                        mw = Instantiate(missionButtonPrefab, missionWidgetContainer.transform);
                        missionButtons.Add(mw);
                        // The click handler is set only at creation; reused buttons keep it.
                        mw.OnClick = OnClickMission;
                    }

                    mw.Setup(m);

                    // Y is negated so larger fractions place a button lower on the map.
                    mw.transform.localPosition = new Vector3(m.position.x * missionContainerWidth, -m.position.y * missionContainerHeight, 0);

                    missionIt++;
                }
            }
            for (; missionIt < missionButtons.Count; missionIt++)
            {
                missionButtons[missionIt].Hide();
            }
        
            int completeMissionIt = 0;
            // A new generator with the same seed is made on every activation, and each marker
            // draws cover type 0, 1 or 2 from it in visiting order.
            IRand r = new FixedSeedRand(1987);
            int[] missionCoverTypes = new int[] { 0, 1, 2 };
            // Four categories, 0 to 3, are fetched, and each category index is also passed to the
            // marker's Setup.
            for (int i = 0; i < 4; i++)
            {
                List<float> completedMissions = MissionController.Instance.GetCompletedPositions(i);

                // Positions come as a flat x,y list: [0.1, 0.2, 0.3, 0.4] gives markers at (0.1,
                // 0.2) and (0.3, 0.4); an odd trailing value is dropped by the integer division.
                for (int j2 = 0; j2 < completedMissions.Count / 2; j2++)
                {
                    Vector2 missionPosition = new Vector2(completedMissions[j2 * 2], completedMissions[1 + j2 * 2]);

                    CompletedMissionWidget cmw = null;

                    if (completeMissionIt < this.completedMissions.Count)
                    {
                        cmw = this.completedMissions[completeMissionIt];
                    }
                    else
                    {
                        cmw = Instantiate(completedMissionWidgetPrefab, missionWidgetContainer.transform);
                        this.completedMissions.Add(cmw);
                    }

                    completeMissionIt++;

                    cmw.Setup(i, r.RandomItem(missionCoverTypes));

                    cmw.transform.localPosition = new Vector3(missionPosition.x * missionContainerWidth, -missionPosition.y * missionContainerHeight, 0);
                }
            }
            // Markers beyond those placed this time are hidden.
            for (; completeMissionIt < this.completedMissions.Count; completeMissionIt++)
            {
                this.completedMissions[completeMissionIt].Hide();
            }

            // With no selection, the bars show current progress with no preview.
            UpdateRewardSliders(-1);

            // A bar's notice shows only when it has rewards available.
            emergenceRewardsNotice.SetActive(MissionController.Instance.rewards.CalculateAvailable(0) > 0);
            genotypeRewardsNotice.SetActive(MissionController.Instance.rewards.CalculateAvailable(1) > 0);
            pathogenesisRewardsNotice.SetActive(MissionController.Instance.rewards.CalculateAvailable(2) > 0);

            emergenceLevel.text = MissionController.Instance.rewards.CalculateRewardBarLevelText(0);
            genotypeLevel.text = MissionController.Instance.rewards.CalculateRewardBarLevelText(1);
            pathogenesisLevel.text = MissionController.Instance.rewards.CalculateRewardBarLevelText(2);

            if (DisplayRewardPopup)
            {
                // A missing key reads as bar 0; -1 marks the popup as already shown.
                int xpBarIndex = MissionController.Instance.OutbreakSettings.GetInt(RewardController.KeyLastMissionXpBar, 0);

                if (xpBarIndex != -1)
                {
                    // The key is reset before the popup opens, so it appears once per stored bar.
                    MissionController.Instance.OutbreakSettings.SetInt(RewardController.KeyLastMissionXpBar, -1);
                    popupRewardSprite.spriteName = rewardBarIcons[xpBarIndex];

                    popupRewardOverlay.SetupLocalised(
                        "Reward Available",
                        MissionController.Instance.xpEarnedPopupDescription.Replace("%s", MissionController.Instance.rewards.GetRewardBarName(xpBarIndex)),
                        null,
                        MissionController.Instance.xpEarnedPopupButton1,
                        null,
                        delegate
                        {
                            // Confirming opens the rewards sub-screen for the bar that earned XP.
                            OnClickRewards(xpBarIndex);
                            popupRewardOverlay.SetActive(false);
                        },
                        null,
                        null,
                        true,
                        false,
                        false,
                        false,
                        true
                    );
                    popupRewardOverlay.SetActive(true);
                }
            }
        }
    }

    /// <summary>
    /// Element 1 of each bar's result is the current fraction and element 2 the gain for the seed.
    /// The preview slider shows their sum, so 0.4 + 0.15 gives 0.55; seed -1 zeroes the previews.
    /// </summary>
    private void UpdateRewardSliders(int seed)
    {
        float[][] percentages = new float[][]{
            MissionController.Instance.rewards.CalculateRewardBarParams(0, seed),
            MissionController.Instance.rewards.CalculateRewardBarParams(1, seed),
            MissionController.Instance.rewards.CalculateRewardBarParams(2, seed)
        };

        emergenceSlider.value = percentages[0][1];
        genotypeSlider.value = percentages[1][1];
        pathogenesisSlider.value = percentages[2][1];

        if (seed == -1)
        {
            emergencePreviewSlider.value = 0;
            genotypePreviewSlider.value = 0;
            pathogenesisPreviewSlider.value = 0;
        }
        else
        {
            emergencePreviewSlider.value = percentages[0][1] + percentages[0][2];
            genotypePreviewSlider.value = percentages[1][1] + percentages[1][2];
            pathogenesisPreviewSlider.value = percentages[2][1] + percentages[2][2];
        }
    }

    public override bool ChooseOption()
    {
        // The mission is only accepted when a playable seed is selected.
        if (selectedSeed >= 0)
        {
            gameSetupScreen.outbreakMissionSeed = selectedSeed;

            Mission mission = MissionController.Instance.GetMission(selectedSeed);

            gameSetupScreen.DiseaseType = mission.GetDiseaseType();

            // The interface disease geometry is switched to the mission's disease type before
            // continuing.
            CInterfaceManager.instance.SetDiseaseGeometry(gameSetupScreen.DiseaseType);
           
            return base.ChooseOption();
        }

        return false;
    }

    public override bool CheckClickPrevious()
    {
        // While another sub-screen is active, back goes from the list to the rewards screen and
        // from anything else to this screen, and returns false.
        if (gameSetupScreen.GetActiveSubScreen() != this)
        {
            if (gameSetupScreen.GetActiveSubScreen() is CGSOutbreakRewardsListSubScreen)
            {
                gameSetupScreen.SetActiveSubScreen(rewardsSubScreen);
            }
            else
            {
                gameSetupScreen.SetActiveSubScreen(this);
            }

            return false;
        }
        else
        {
            // With a controller and a selection, the first back only deselects; a later back
            // clears the seed and returns true.
            if (CSteamControllerManager.instance.controllerActive && selectedSeed != -1)
            {
                OnClickDeselectMission();

                return false;
            }

            selectedSeed = -1;
            gameSetupScreen.outbreakMissionSeed = -1;

            return true;
        }
    }
    

    private void Update()
    {
	}

    /// <summary>
    /// Enabled while mission details are shown and disabled when they are hidden.
    /// </summary>
    public UISprite darkOverlay;

    /// <summary>
    /// Objects switched off while this screen is active and on again when it is deactivated.
    /// </summary>
    public List<GameObject> outerVignetteDisable;
}
