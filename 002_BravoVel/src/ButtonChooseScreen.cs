/*
 * Handles a click that switches the UI to the screen named in screenName, and acts only when the
 * attached UIButton exists and is enabled. In the cure tutorial, the HUD, world and disease
 * screens must first pass CheckTutorialButtonRestrictions. In the standard tutorial, some pairs of
 * screen and active module advance the tutorial and open the screen at the end of the frame, while
 * other pairs swallow the click. Outside that tutorial, a multiplayer pause opens its own screen;
 * every other allowed click saves a breadcrumb if asked and then sets the active screen.
 */
using UnityEngine;
using System.Collections;

public class ButtonChooseScreen : MonoBehaviour
{
    public bool saveBreadcrumb = false;
    public string screenName = "";
    private UIButton button;

    void Awake()
    {
        button = GetComponent<UIButton>();
    }

    public void OnClick()
    {
        if (button != null)
        {
            if (button.isEnabled)
            {
                if (CGameManager.IsTutorialGame && CGameManager.gameType == IGame.GameType.CureTutorial)
                {
                    if (screenName == "HUDScreen" || screenName == "WorldScreen" || screenName == "DiseaseScreen")
                    {
                        if (!CheckTutorialButtonRestrictions(screenName))
                            return;
                    }
                    else
                    {
                        Debug.Log("SCREEN NAME: " + screenName);
                    }
                }
                if (CGameManager.IsTutorialGame && CGameManager.gameType == IGame.GameType.Tutorial)
                {
                    // These pairs advance the tutorial instead of blocking it, and the later
                    // checks are never reached for them. So 14B opens the HUD here while 14B on
                    // the world screen is refused below, and 18F and 21D split the same way.
                    if ((screenName == "DiseaseScreen" && BravoVel.TutorialSystem.IsModuleActive("6A"))
                    || (screenName == "HUDScreen" && (BravoVel.TutorialSystem.IsModuleActive("14B") || BravoVel.TutorialSystem.IsModuleActive("18F") || BravoVel.TutorialSystem.IsModuleActive("21D")))
                    || (screenName == "WorldScreen" && BravoVel.TutorialSystem.IsModuleActive("19B"))
                    || (screenName == "DiseaseScreen" && BravoVel.TutorialSystem.IsModuleActive("11B")))
                    {
                        BravoVel.PIETutorialSystem tutSys = (BravoVel.PIETutorialSystem) BravoVel.TutorialSystem.Instance;
                        // The tutorial coroutine runs on the tutorial system's object.
                        // StopAllCoroutines drops any launch queued by an earlier click, so only
                        // one delayed switch is pending.
                        tutSys.StartCoroutine(tutSys.UpdateTutorial());
                        StopAllCoroutines();
                        StartCoroutine(DelayedScreenLaunch());
                        return;
                    }
                    // Block WorldScreen and HUDScreen opening for  modules 12A,12B, 13A
                    if ((screenName == "WorldScreen" || screenName == "HUDScreen")
                    && (BravoVel.TutorialSystem.IsModuleActive("12A") || BravoVel.TutorialSystem.IsModuleActive("12B")
                    || BravoVel.TutorialSystem.IsModuleActive("13A") || BravoVel.TutorialSystem.IsModuleActive("13B")
                    || BravoVel.TutorialSystem.IsModuleActive("13C") || BravoVel.TutorialSystem.IsModuleActive("14A")))
                            return;

                    // WorldScreen
                    if (screenName == "WorldScreen" && BravoVel.TutorialSystem.IsModuleActive("14B"))
                            return;

                    // DiseaseScreen and WorldScreen and HUDScreen - Modules 18A, 18B, 18C, 18D
                    if ((screenName == "DiseaseScreen" || screenName == "WorldScreen" || screenName == "HUDScreen")
                    && (BravoVel.TutorialSystem.IsModuleActive("18A") || BravoVel.TutorialSystem.IsModuleActive("18B")
                    || BravoVel.TutorialSystem.IsModuleActive("18C") || BravoVel.TutorialSystem.IsModuleActive("18D")
                    || BravoVel.TutorialSystem.IsModuleActive("18E")))
                            return;

                    // DiseaseScreen and WorldScreen - Modules 18F
                    if ((screenName == "DiseaseScreen" || screenName == "WorldScreen")
                    && BravoVel.TutorialSystem.IsModuleActive("18F"))
                            return;

                    //DiseaseScreen, CountryScreen and HUDScreen - Modules 20A, 20B, 21A, 21B, 21C
                    if ((screenName == "DiseaseScreen" || screenName == "CountryScreen" || screenName == "HUDScreen")
                    && (BravoVel.TutorialSystem.IsModuleActive("20A") || BravoVel.TutorialSystem.IsModuleActive("20B")
                    || BravoVel.TutorialSystem.IsModuleActive("21A") || BravoVel.TutorialSystem.IsModuleActive("21B")
                    || BravoVel.TutorialSystem.IsModuleActive("21C")))
                        return;

                    // DiseaseScreen and CountryScreen - Modules 21D
                    if ((screenName == "DiseaseScreen" || screenName == "CountryScreen")
                    && BravoVel.TutorialSystem.IsModuleActive("21D"))
                            return;

                }
                else if (screenName == "PauseScreen" && CGameManager.IsMultiplayerGame)
                {
                    // This else pairs with the standard tutorial test, so the multiplayer pause
                    // path applies only outside that tutorial. The breadcrumb flag is handed over
                    // here instead of being saved.
                    CUIManager.instance.OpenMultiplayerPauseScreen(saveBreadcrumb);
                    return;
                }

                // Saving before the switch records the screen being left.
                if (saveBreadcrumb)
                {
                    CUIManager.instance.SaveBreadcrumbCurrent();
                }

                CUIManager.instance.SetActiveScreen(screenName, 0, 0, null);
            }
        }
    }

    IEnumerator DelayedScreenLaunch()
    {
        // Defers the switch to the end of the frame, after the tutorial update started by the same
        // click has taken its first step.
        yield return new WaitForEndOfFrame();
        if (saveBreadcrumb)
        {
            CUIManager.instance.SaveBreadcrumbCurrent();
        }

        CUIManager.instance.SetActiveScreen(screenName, 0, 0, null);
    }

    /// <summary>
    /// Returns true to let the click through. Example: HUD with last completed module C42 calls
    /// CheckModule for C43 with an always-true condition and allows the click. DiseaseScreen with
    /// active module C13 allows it. WorldScreen with active module C3 returns false, and OnClick
    /// ignores the click.
    /// </summary>
    bool CheckTutorialButtonRestrictions(string screen)
    {
        string lastMod = BravoVel.TutorialSystem.GetLastCompletedModule();
        if (screen == "HUDScreen")
        {
            switch (lastMod)
            {
                case "C9":
                case "C19":
                case "C29":
                case "C50":
                return true;
                case "C42": 
                    BravoVel.TutorialSystem.CheckModule(() => { return true; }, "C43", false);
                return true;
                case "C55":
                    BravoVel.TutorialSystem.CheckModule(() => { return true; }, "C56", false);
                return true;
            }
        }
        // A HUD click whose last module matched no case falls through to these active-module
        // tests. They read the field screenName, and OnClick passes that same field as screen, so
        // the two agree.
        string curMod = BravoVel.TutorialSystem.GetActiveModuleName();
        if (screenName == "DiseaseScreen" && (curMod == "C3" || curMod == "C13" || curMod == "C21" || curMod == "C34" || curMod == "C51"))
        {
            return true;
        }
        if (screenName == "WorldScreen" && curMod == "C48")
        {
            return true;
        }
        return false;
    }
}
