/*
 * Shows the rewards already chosen on one reward bar, chosen by the public rewardBar index set
 * before activation, as a display-only list. Activating it swaps in its own background
 * render-texture material, hides the continue button and calls Configure. Configure shows only
 * that bar's progress widgets, fills its slider, percentage and level text, and lists the matching
 * chosen rewards in a pooled set of buttons. Going back switches to the rewards sub-screen for the
 * bar.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CGSOutbreakRewardsListSubScreen : IGameSetupSubScreen
{
    public RewardButton rewardButtonPrefab;
    public UITable rewardButtonContainer;

    public UILabel titleLabel;
    public UILabel descriptionLabel;
    public UISlider[] progressSlider;
    public GameObject[] progressBarObjects;
    public UILabel[] progressCompletion;
    public UILabel[] progressLevel;
    /// <summary>
    /// -1 hides every progress bar and skips the list; 0 or more selects the bar and indexes the
    /// per-bar arrays.
    /// </summary>
    public int rewardBar = -1;
    public UIDraggablePanel draggablePanel;
    public Material backgroundRTMaterial;

    private CGSScreen gameSetupScreen;
    private CGSOutbreakRewardsSubScreen outbreakRewardsSubScreen;
    private List<RewardButton> buttons = new List<RewardButton>();


    public override void Initialise()
	{
		base.Initialise();

        gameSetupScreen = gameScreen as CGSScreen;
        // Passing true finds the sub-screen even while its object is inactive.
        outbreakRewardsSubScreen = gameSetupScreen.GetComponentInChildren<CGSOutbreakRewardsSubScreen>(true);
    }

    public override bool CheckClickPrevious()
    {
        // Going back switches the sub-screen here directly, then returns false.
        gameSetupScreen.SetActiveSubScreen(outbreakRewardsSubScreen);

        return false;
    }

    public override void SetActive(bool b)
    {
        Accessibility.AccessibilityMgr.OnScreenSetActive(this, b);

        if (isActiveAndEnabled)
        {
            if (!b)
            {
                // The material is restored only when an active screen is turned off, undoing
                // SetTemporaryRTMaterial from activation.
                gameSetupScreen.RestoreRTMaterial();
            }
        }

        base.SetActive(b);

        gameSetupScreen.SetHideContinueButton(b);

        if (b)
        {
            gameSetupScreen.SetTemporaryRTMaterial(backgroundRTMaterial);

            Configure();
            // The colour index is the bar plus one, so bar 0 uses colour 1; the outbreak map
            // screen uses colour 0.
            LevelSelectColourSwapper.Instance.SetColour(rewardBar + 1);
            
        }
    }

    private void Configure()
    {
        // The scroll position is reset both before and after the rebuild, so the list opens at its
        // start.
        draggablePanel.ResetPosition();

        for (int i = 0; i < progressBarObjects.Length; i++)
        {
            progressBarObjects[i].SetActive(rewardBar == i);
        }

        if (rewardBar >= 0)
        {
            RewardController rewardController = MissionController.Instance.rewards;
            // Element 1 of the result is the bar's current fraction: 0.456 sets the slider to
            // 0.456 and the text to "45%", as the int cast truncates.
            float[] percent = MissionController.Instance.rewards.CalculateRewardBarParams(rewardBar, -1);
            progressSlider[rewardBar].value = percent[1];
            progressCompletion[rewardBar].text = ((int)(percent[1] * 100.0f)) + "%";
            progressLevel[rewardBar].text = MissionController.Instance.rewards.CalculateRewardBarLevelText(rewardBar);

            titleLabel.text = rewardController.GetRewardBarMenuTitle(rewardBar);
            descriptionLabel.text = rewardController.GetRewardBarMenuDescription(rewardBar);

            List<Reward> chosenRewards = rewardController.GetChosen();
            // Only chosen rewards on this bar are listed.
            chosenRewards = chosenRewards.FindAll(a => a.bar == rewardBar);

            int i = 0;

            for (i = 0; i < chosenRewards.Count; i++)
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

                b1.Setup(chosenRewards[i], true);

                // The button component is disabled so the entries can't be clicked.
                b1.button.enabled = false;
                b1.gameObject.SetActive(true);
            }

            // Pool entries beyond the chosen rewards are hidden.
            for (; i < buttons.Count; i++)
            {
                buttons[i].gameObject.SetActive(false);
            }
        }

        rewardButtonContainer.ForceReposition();

        draggablePanel.ResetPosition();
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
