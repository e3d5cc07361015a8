/*
 * Load-game sub-screen built on the shared load/save list. On activation it selects the last row
 * and enables the load and delete buttons, or disables them all when there are no saves.
 * Confirming, by button or by double-click, first asks to leave the game if one is running. It
 * then shows a loading overlay and loads the selected slot in a coroutine. An error is shown on
 * failure unless the loader reports that a load was already under way.
 */
using UnityEngine;
using System.Collections;

public class CMainLoadSubScreen : CLoadSaveSubScreen 
{
    /// <summary>
    /// Stops a second load from starting while DoLoadGame runs; it is cleared when the coroutine
    /// ends, whether the load succeeded or not.
    /// </summary>
    private bool isLoading = false;

    public override void Initialise ()
	{
		base.Initialise ();

        EventDelegate.Add(deleteGameButton.onClick, OnClickDelete);
    }

    public override void SetActive(bool active)
    {
        Accessibility.AccessibilityMgr.OnScreenSetActive(this, active);

        base.SetActive(active);

        if (active)
        {
            if (buttons.Count > 0)
            {
                SelectSave(buttons[buttons.Count - 1]);
                loadGameButton.isEnabled = true;
                loadGameButtonCure.isEnabled = true;
                deleteGameButton.isEnabled = true;
				loadGameButtonOutbreak.isEnabled = true;
            }
            else
            {
                loadGameButton.isEnabled = false;
                loadGameButtonCure.isEnabled = false;
                deleteGameButton.isEnabled = false;
				loadGameButtonOutbreak.isEnabled = false;
			}    
        }
    }

    public override void OnDoubleClick()
    {
        OnClickConfirm();
    }

    public override void OnClickConfirm()
    {
        if (CGameManager.game != null)
        {
            GetConfirmOverlay(CGameManager.gameType).ShowLocalised(
                "IG_Confirm_Exit_Title",
                "IG_Confirm_Exit_Text",
                "No",
                "Yes",
                null,
                new CConfirmOverlay.PressDelegate(ConfirmSelection),
                null,
                null,
                true);
        }
        else
        {
            ConfirmSelection();
        }
    }
    
    public override void ConfirmSelection()
    {
        if (!isLoading)
        {
            GetConfirmOverlay(selectedSave.gameType).ShowLocalised(
                "IG_Loading_Title",
                "IG_Loading_Text",
                null,
                null,
                null,
                null,
                null,
                null,
                true);
            isLoading = true;
            StartCoroutine(DoLoadGame());
        }
    }

    IEnumerator DoLoadGame()
    {
        yield return null; // give overlay a frame to show

        // Set by LoadGame through ref; when a failed load leaves it true, no error message is
        // shown.
        bool wasLoading = false;

        CConfirmOverlay overlay = GetConfirmOverlay(selectedSave.gameType);

        if (!CGameManager.LoadGame(selectedSave.saveSlot, ref wasLoading))
        {
            if (!wasLoading)
            {
                overlay.ShowLocalised(
                    "IG_Error_Loading_Title",
                    "IG_Error_Loading_Text",
                    null,
                    "OK",
                    null,
                    null,
                    null,
                    null,
                    true);
            }
        }
        else
        {
            // Uses the same lookup by the selected save's game type that ConfirmSelection used to
            // show the loading message.
            CUIManager.instance.HideOverlay(overlay);
        }

        // finished loading.
        isLoading = false;

		// Tutorial state is reset after every load attempt, failed ones included.
		BravoVel.TutorialSystem.Instance.ResetAndRewind();
	}
}
