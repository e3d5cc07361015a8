/*
 * Lets the player spend progress on one reward bar, chosen by rewardBar before activation.
 * Configure shows that bar's progress widgets and asks the reward controller to generate the
 * offered rewards, filling a pool of buttons that join one vertical focus group; an empty offer
 * shows the all-rewards element. Clicking a reward opens a confirm popup if it can be afforded,
 * choosing it on confirm, or an information popup otherwise. The continue button reads "Show all
 * rewards" and opens the list sub-screen for the same bar, while going back returns to the
 * outbreak map sub-screen.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CGSOutbreakRewardsSubScreen : IGameSetupSubScreen
{
    public CConfirmOverlay popupConfirmOverlay;
    public RewardButton rewardButtonPrefab;
    public UITable rewardButtonContainer;

    public UILabel titleLabel;
    public UILabel descriptionLabel;
    public UIStretch[] stretch;
    public UILabel[] barTitle;
    public UISlider[] progressSlider;
    public GameObject[] progressBarObjects;
    public UILabel[] progressCompletion;
    public UILabel[] progressLevel;
    /// <summary>
    /// -1 leaves every progress bar hidden and the focus group empty.
    /// </summary>
    public int rewardBar = -1;
    public Material backgroundRTMaterial;
    public GameObject allRewardsElement;

    private CGSScreen gameSetupScreen;
    private CGSOutbreakSubScreen outbreakSubScreen; 
    private CGSOutbreakRewardsListSubScreen outbreakRewardsListSubScreen;
    private FocusGroup buttonFocusGroup;

    private List<RewardButton> buttons = new List<RewardButton>();


    public override void Initialise()
	{
		base.Initialise();

        gameSetupScreen = gameScreen as CGSScreen;
        outbreakSubScreen = gameSetupScreen.GetComponentInChildren<CGSOutbreakSubScreen>(true);
        outbreakRewardsListSubScreen = gameSetupScreen.GetComponentInChildren<CGSOutbreakRewardsListSubScreen>(true);

        // The popup is initialised once here and reused for both affordable and unaffordable
        // rewards.
        popupConfirmOverlay.Initialise();

        buttonFocusGroup = new FocusGroup(EFocusGroupAxis.Vertical);

        this.FocusGroupController = new FocusGroupController(EFocusGroupAxis.Horizontal, new FocusGroup[] { buttonFocusGroup });
    }

    public override bool ChooseOption()
    {
        // The bar is copied before switching so the list screen configures for this bar when it
        // activates.
        outbreakRewardsListSubScreen.rewardBar = rewardBar;
        gameSetupScreen.SetActiveSubScreen(outbreakRewardsListSubScreen);

        // Returns false after switching the sub-screen itself.
        return false;
    }

    public override bool CheckClickPrevious()
    {
        gameSetupScreen.SetActiveSubScreen(outbreakSubScreen);

        return false;
    }

    public void OnClickReward(Reward reward)
    {
        // Affordability is checked by reward id through the shared reward controller.
        if (MissionController.Instance.rewards.CanAffordReward(reward.id))
        {
            popupConfirmOverlay.SetupLocalised(
                reward.GetTitle(),
                reward.description,
                "Cancel",
                "Choose",
                delegate
                {
                    popupConfirmOverlay.SetActive(false);
                },
                delegate
                {
                    // After choosing, a bar with no rewards left available sends the player back
                    // to the map; otherwise the bar and offers are rebuilt from the updated
                    // controller state.
                    MissionController.Instance.rewards.ChooseReward(reward.id);

                    if (MissionController.Instance.rewards.CalculateAvailable(rewardBar) == 0)
                    {
                        gameSetupScreen.SetActiveSubScreen(outbreakSubScreen);
                    }
                    else
                    {
                        Configure();
                    }

                    popupConfirmOverlay.SetActive(false);
                },
                null,
                null,
                true
            );

            popupConfirmOverlay.SetActive(true);
        }
        else
        {
            // The key "s" maps to the localised bar name and is passed as the replacement map for
            // the not-enough-XP description.
            Dictionary<string, string> textReplaceMap = new Dictionary<string, string>();
            textReplaceMap.Add("s", CLocalisationManager.GetText(MissionController.Instance.rewards.GetRewardBarName(rewardBar)));

            popupConfirmOverlay.SetupLocalised(
                reward.GetTitle(),
                RewardController.notEnoughXpPopupDescription,
                "OK",
                null,
                delegate
                {
                    popupConfirmOverlay.SetActive(false);

                },
                delegate
                {
                    popupConfirmOverlay.SetActive(false);
                },
                null,
                textReplaceMap
            );

            popupConfirmOverlay.SetActive(true);
        }
    }

    public override void SetActive(bool b)
    {
        Accessibility.AccessibilityMgr.OnScreenSetActive(this, b);

        if (isActiveAndEnabled)
        {
            if (!b)
            {
                gameSetupScreen.RestoreRTMaterial();
            }
        }

        base.SetActive(b);

        // Passing null when hiding clears the custom continue text.
        gameSetupScreen.SetContinueButtonText(b ? "Show all rewards" : null);

        if (b)
        {
            // Continue is always allowed here because it opens the chosen-rewards list.
            gameSetupScreen.SetCanContinue(true);

            gameSetupScreen.SetTemporaryRTMaterial(backgroundRTMaterial);

            // Any popup left open from an earlier visit is closed.
            popupConfirmOverlay.SetActive(false);

            Configure();
            LevelSelectColourSwapper.Instance.SetColour(rewardBar + 1);
            
        }
    }

    private void Configure()
    {
        for (int i = 0; i < progressBarObjects.Length; i++)
        {
            progressBarObjects[i].SetActive(rewardBar == i);
        }

        // Focus is cleared before the rewardBar check, so with -1 the group stays empty.
        buttonFocusGroup.ClearFocus();
        buttonFocusGroup.Widgets.Clear();

        if (rewardBar >= 0)
        {
            RewardController rewardController = MissionController.Instance.rewards;

            float[] percent = MissionController.Instance.rewards.CalculateRewardBarParams(rewardBar, -1);
            progressSlider[rewardBar].value = percent[1];
            progressCompletion[rewardBar].text = ((int)(percent[1] * 100.0f)) + "%";
            progressLevel[rewardBar].text = MissionController.Instance.rewards.CalculateRewardBarLevelText(rewardBar);
            // The stretch and title geometry are refreshed for the bar just shown.
            stretch[rewardBar].UpdateStretch();
            barTitle[rewardBar].UpdateGeometry(barTitle[rewardBar].panel, false);

            titleLabel.text = rewardController.GetRewardBarMenuTitle(rewardBar);
            descriptionLabel.text = rewardController.GetRewardBarMenuDescription(rewardBar);

            // The offered rewards come from the controller each time, so the list follows its
            // current state.
            List<Reward> rewards = rewardController.GenerateRewards(rewardBar);

            if (rewards.Count == 0)
            {
                allRewardsElement.SetActive(true);
            }
            else
            {
                allRewardsElement.SetActive(false);
            }

            int i = 0;

            for (i = 0; i < rewards.Count; i++)
            {
                RewardButton b1 = null;

                if (i < buttons.Count)
                {
                    b1 = buttons[i];
                }
                else
                {
                    b1 = Instantiate(rewardButtonPrefab, rewardButtonContainer.transform);
                    buttons.Add(b1);
                }

                // Buttons join the focus group in reward order, reused or new.
                buttonFocusGroup.AddWidget(b1.button);

                b1.Setup(rewards[i], false);
                b1.gameObject.SetActive(true);
                // The click handler is set on every pass, for reused and new buttons alike.
                b1.OnClick = OnClickReward;
            }

            // Pool entries beyond the offered rewards are hidden.
            for (; i < buttons.Count; i++)
            {
                buttons[i].gameObject.SetActive(false);
            }

            rewardButtonContainer.Reposition();

            FocusGroupController.Refocus();
        }
    }

    public override bool CheckScreenLocked()
    {
        // The screen counts as locked whenever it is not active and enabled.
        return !isActiveAndEnabled;
    }

    public override void Setup()
    {
        base.Setup();
    }

    private void Update()
    {
	}
}
