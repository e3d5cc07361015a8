/*
 * Builds and shows a help popup that lists the player's active abilities, one AbilityInformation
 * row cloned from a template per ability. AddAbility clones the row under the table and keeps it,
 * so Cleanup (run from Setup) can destroy every row when the screen is set up again. When the
 * popup is shown, SetActive lays out the table again, picks a title from the local disease type
 * and refreshes each row's cost. Update swaps the mouse close button for a controller glyph while
 * a Steam controller is active and reports a glyph for the back action. Closing hides the "popup"
 * sub screen and then calls the optional onClose callback.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public class CHUDAbilitiesHelpSubScreen : IGameSubScreen
{
    //UI Elements
    public UIButton close;
    /// <summary>
    /// Set by the opener before the popup is shown and called after the popup is hidden; it may be
    /// null.
    /// </summary>
    public OnClose onClose;
    public UITable abilityParent;
    public AbilityInformation abilityTemplate;
    public UILabel abilityTitle;
    public GameObject controllerClose;
    public UISprite controllerGlyph;

    /// <summary>
    /// Rows owned by this screen, in the order they were added; Cleanup destroys each one.
    /// </summary>
    private List<AbilityInformation> abilities = new List<AbilityInformation>();

    public delegate void OnClose();

    public override void Initialise()
    {
        base.Initialise();

        EventDelegate.Set(close.onClick, OnMessageClose);
    }

    public void Update()
    {
        if (controllerClose == null || controllerGlyph == null)
        {
            return;
        }

        CSteamControllerManager steamControllerManager = CSteamControllerManager.instance;
        if (steamControllerManager.controllerActive)
        {
            List<String> glyphs;
            // Only the first glyph is used, and only when the call reports at least one.
            if (steamControllerManager.GetGlyphNames(ESteamControllerDigitalAction.main_back_deselect, out glyphs, true) > 0)
            {
                controllerGlyph.spriteName = glyphs[0];
                close.gameObject.SetActive(false);
                controllerClose.SetActive(true);
                return;
            }
        }
        // Fallback when no controller is active or no glyph was found: the mouse close button is
        // shown again.
        controllerClose.SetActive(false);
        close.gameObject.SetActive(true);
    }

    public override void SetActive(Boolean b)
    {
        Accessibility.AccessibilityMgr.OnScreenSetActive(this, b);
        //intentionally ignoring texts
        base.SetActive(b);

        if (b)
        {
            abilityParent.Reposition();

            // Get the disease
            if (CGameManager.localPlayerInfo.disease.diseaseType == Disease.EDiseaseType.SIMIAN_FLU)
            {
                abilityTitle.text = CLocalisationManager.GetText("IG_Simian_Help_Box_Title");
            }
            else
            {
                abilityTitle.text = CLocalisationManager.GetText("IG_Necroa_Help_Box_Title");
            }
            for (int i = 0; i < abilities.Count; i++)
            {
                // Costs are recomputed each time the popup opens, not only when a row is added.
                abilities[i].UpdateCost();
            }
        }
    }

    public override void Setup()
    {
        base.Setup();
        Cleanup();
    }

    private void OnMessageClose()
    {
        gameScreen.HideSubScreen("popup");
        if (onClose != null)
            onClose();
    }

    public void AddAbility(EAbilityType type, ActiveAbility aa)
    {
        GameObject go = NGUITools.AddChild(abilityParent.gameObject, abilityTemplate.gameObject);
        var abilityInformation = go.GetComponent<AbilityInformation>();
        abilityInformation.SetAbility(type, aa);
        abilities.Add(abilityInformation);
        abilityParent.Reposition();
    }

    public void Cleanup()
    {
        // Removes entries from the front until the list is empty; Destroy removes the row object,
        // and the list entry is dropped as well.
        while (abilities.Count > 0)
        {
            GameObject.Destroy(abilities[0].gameObject);
            abilities.RemoveAt(0);
        }
    }
}
