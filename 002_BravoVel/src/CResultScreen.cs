/*
 * Shows the end-of-game result for one disease. It picks the background by vampire type and
 * activates one ending sprite by endID. A priority chain of checks then chooses the title and
 * description: victory when the world is won and d is the winner, defeat otherwise. The continue
 * button and the controller's select or back action lead to MP_EndScreen in multiplayer, after an
 * interface cleanup, or to EndScreen otherwise.
 */
using UnityEngine;

public class CResultScreen : IGameScreen
{
    public UIButton continueButton;

    public GameObject[] endingSprites;

    public UILabel resultTitle;
    public UILabel resultDescription;

    public GameObject bgVamp;
    public GameObject bgStandard;

    public override void Initialise()
    {
        base.Initialise();

        if (continueButton != null)
        {
            EventDelegate.Set(continueButton.onClick, GoToEndScreen);
        }
    }

    /// <summary>
    /// Polled every frame, so either controller action leaves the screen at any moment while it is
    /// shown.
    /// </summary>
    private void Update()
    {
        var controller = CSteamControllerManager.instance;
        if (controller.GetActionDown(ESteamControllerDigitalAction.menu_select)
            || controller.GetActionDown(ESteamControllerDigitalAction.menu_back))
        {
            GoToEndScreen();
        }
    }

    public virtual void SetEnding(Disease d, int endID)
    {
        if (d.diseaseType == Disease.EDiseaseType.VAMPIRE)
        {
            // Backgrounds are switched only when bgVamp is assigned; otherwise both are left as
            // they are.
            if (bgVamp)
            {
                bgVamp.SetActive(true);
                bgStandard.SetActive(false);
            }
        }
        else if (bgVamp)
        {
            bgVamp.SetActive(false);
            bgStandard.SetActive(true);
        }

        UpdateEndingSprite(endID);

        if (World.instance.gameWon && World.instance.winner == d)
        {
            resultTitle.text = CLocalisationManager.GetText("FE_EndGame_Title_Victory");

            // scenario may be null; the branches that read it check first.
            Scenario scenario = CGameManager.game.CurrentLoadedScenario;

            // Text set on the disease itself wins over every other victory message.
            if (CUtils.IsValidScenarioText(d.winLossScreenText))
            {
                resultDescription.text = CLocalisationManager.GetText(d.winLossScreenText).Replace("%s", d.name);
            }
            else if (d.diseaseType == Disease.EDiseaseType.CURE)
            {
                if (d.cureFlag)
                {
                    resultDescription.text = CLocalisationManager.GetText("%s has been eradicated by your vaccine. The world is saved!").Replace("%s", d.name);
                }
                else
                {
                    resultDescription.text = CLocalisationManager.GetText("%s has been eradicated without the use of a vaccine. The world is saved!").Replace("%s", d.name);
                }
            }
            else if (scenario != null && CUtils.IsValidScenarioText(scenario.scenarioInformation.scenEndMessageTitle))
            {
                resultDescription.text = CLocalisationManager.GetText(scenario.scenarioInformation.scenEndMessageText).Replace("%s", d.name);
                resultTitle.text = CLocalisationManager.GetText(scenario.scenarioInformation.scenEndMessageTitle).Replace("%s", d.name);
            }
            else if (d.diseaseType == Disease.EDiseaseType.VAMPIRE && d.totalZombie > 0L)
            {
                resultDescription.text = CLocalisationManager.GetText("%@ has corrupted humanity.\\nVampires rule the world now!").Replace("%@", d.name);
            }
            else if (d.diseaseType == Disease.EDiseaseType.VAMPIRE)
            {
                resultDescription.text = CLocalisationManager.GetText("%@ has corrupted humanity.\\nThe world falls into shadow.").Replace("%@", d.name);
            }
            else if (d.zdayOrDone)
            {
                resultDescription.text = CLocalisationManager.GetText("FE_EndGame_Victory_Necroa_2").Replace("%name", d.name);
            }
            else if (d.daysToGameWin <= 0)
            {
                if (d.diseaseType == Disease.EDiseaseType.NEURAX)
                {
                    resultDescription.text = CLocalisationManager.GetText("FE_EndGame_Victory_Neurax_Enslaved").Replace("%name", d.name);
                }
                else if (d.diseaseType == Disease.EDiseaseType.SIMIAN_FLU)
                {
                    resultDescription.text = CLocalisationManager.GetText("%@ has created The Planet of the Apes").Replace("%@", d.name);
                }
                else
                {
                    resultDescription.text = CLocalisationManager.GetText("FE_EndGame_Victory_Default_2").Replace("%name", d.name);
                }

                if (scenario != null && CUtils.IsValidScenarioText(scenario.scenarioInformation.scenEndGameTagline))
                {
                    resultDescription.text = CLocalisationManager.GetText(scenario.scenarioInformation.scenEndGameTagline).Replace("%@", d.name);
                }
            }
            else if (d.diseaseType == Disease.EDiseaseType.SIMIAN_FLU
                && d.apeTotalInfected > 100f)
            {
                resultDescription.text = CLocalisationManager.GetText("%@ has destroyed all of humanity.\\nThe planet belongs to the apes now!").Replace("%@", d.name);
            }
            else if (d.winInfectWorld)
            {
                resultDescription.text = CLocalisationManager.GetText("%@ has successfully infected all life on Earth").Replace("%@", d.name);
            }
            else
            {
                resultDescription.text = CLocalisationManager.GetText("FE_EndGame_Victory_Default_2").Replace("%name", d.name);
            }
        }
        else
        {
            resultTitle.text = CLocalisationManager.GetText("FE_EndGame_Title_Defeat");

            if (CUtils.IsValidScenarioText(d.winLossScreenText))
            {
                resultDescription.text = CLocalisationManager.GetText(d.winLossScreenText).Replace("%s", d.name);
            }
            else if (d.diseaseType == Disease.EDiseaseType.CURE)
            {
                // Only the type of the first authority-loss reason picks the message. A type not
                // listed leaves the description as it was before.
                switch (d.GetAuthorityLossReasons(0)[0].type)
                {
                    case Disease.EAuthLoss.AUTH_LOSS_PANIC:
                        resultDescription.text = CLocalisationManager.GetText("Your Authority collapsed, primarily from infected people panicking about dying from %s").Replace("%s", d.name);
                        break;
                    case Disease.EAuthLoss.AUTH_LOSS_COMPLIANCE:
                        resultDescription.text = CLocalisationManager.GetText("Your Authority collapsed, primarily from too much Non-Compliance").Replace("%@", d.name);
                        // This return ends the method, so the final %@ pass below does not run for
                        // this case; the Replace here does the same job.
                        return;
                    case Disease.EAuthLoss.AUTH_LOSS_DEATHS:
                        resultDescription.text = CLocalisationManager.GetText("Your Authority collapsed, primarily from too many people dying of %s").Replace("%s", d.name);
                        break;
                    case Disease.EAuthLoss.AUTH_LOSS_SPREAD:
                        resultDescription.text = CLocalisationManager.GetText("Your Authority collapsed, primarily from too many countries being infected by %s").Replace("%s", d.name);
                        break;
                }
            }
            else if (d.shadowPlagueActive)
            {
                resultDescription.text = CLocalisationManager.GetText("The Vampires and %@ have been eradicated").Replace("%@", d.name);
            }
            else if (d.diseaseType == Disease.EDiseaseType.VAMPIRE)
            {
                resultDescription.text = CLocalisationManager.GetText("Humanity defeats the Vampires");
            }
            else if (d.zdayOrDone)
            {
                resultDescription.text = CLocalisationManager.GetText("FE_EndGame_Defeat_Necroa_5").Replace("%name", d.name);
            }
            else if (d.diseaseType == Disease.EDiseaseType.SIMIAN_FLU 
                && d.apeTotalInfected > 100f
                && d.cureCompletePercent < 0.99f)
            {
                resultDescription.text = CLocalisationManager.GetText("%@ has killed all its hosts!\\nApes and humans face an uncertain future").Replace("%@", d.name);
            }
            else if (!d.cureFlag)
            {
                resultDescription.text = CLocalisationManager.GetText("FE_EndGame_Defeat_Neurax").Replace("%name", d.name);
            }
            else if (d.diseaseType == Disease.EDiseaseType.SIMIAN_FLU
                && d.apeTotalInfected > 100f)
            {
                resultDescription.text = CLocalisationManager.GetText("%@ has been eradicated.\\nApes and humans face an uncertain future").Replace("%@", d.name);
            }
            else
            {
                resultDescription.text = CLocalisationManager.GetText("FE_EndGame_Defeat").Replace("%name", d.name);
            }
        }

        // Last pass for any %@ left in texts whose branch substituted %s or %name instead.
        resultDescription.text = resultDescription.text.Replace("%@", d.name);
    }

    private void UpdateEndingSprite(int endID)
    {
        // An out-of-range ID becomes -1, which matches no index: with 3 sprites, endID 5 hides all
        // three.
        if (endID < 0 || endID >= endingSprites.Length)
        {
            // 防止传入错误ending导致报错
            endID = -1;
            Debug.LogError("Incorrect Ending ID");
        }
        for (int i = 0; i < endingSprites.Length; i++)
        {
            endingSprites[i].SetActive(i == endID);
        }
    }

    public void GoToEndScreen()
    {
        if (CGameManager.IsMultiplayerGame)
        {
            // Multiplayer cleans up the in-game interface before moving to its own end screen.
            CInterfaceManager.instance.Cleanup();
            CUIManager.instance.SetActiveScreen("MP_EndScreen");
        }
        else
        {
            CUIManager.instance.SetActiveScreen("EndScreen");
        }
    }
}
